using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.JSON.LitJson;
using UnityEngine;

namespace Project.Common
{
	/// <summary>The web API of a lesson: its start (questions, tickets, a uuid), its end (the result), speech use, voice setting.</summary>
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>Starts a content of the chosen material: the server hands out its questions and a uuid (an AI conversation spends a ticket).</summary>
		public IEnumerator OrganizationStart(int contentCase, int contentID, int affiliationId, int teachingMaterialsId, Action<OrganizationStartResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/organization/start", new object[] { contentCase, contentID, affiliationId, teachingMaterialsId }, OrganizationStartResponse.ParseResult, result, errorHandler);
		}

		/// <summary>Ends the content started last (the request carries its uuid and results); the reply is the study's result.</summary>
		public IEnumerator OrganizationEnd(int affiliationId, int teachingMaterialsId, ORGEndRequest request, Action<OrganizationEndResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { affiliationId, teachingMaterialsId, request.contentCase, request.contentID, request.uuid, request.lpt,
				request.scoreList.Select(x => (double)x).ToArray(), request.pronunciation, request.impression, request.fluency };
			yield return SessionRequest("/api/organization/end", requestParams, OrganizationEndResponse.ParseResult, result, errorHandler);
		}

		/// <summary>Reports how many lines were synthesized since the last report.</summary>
		public IEnumerator AzureTTSCounter(Action<AzureTTSCounterResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/organization/azure_tts_counter", new object[] { AzureSpeechServiceManager.SynthesisCount }, AzureTTSCounterResponse.ParseResult, result, errorHandler);
		}

		/// <summary>Saves the learner's voice recognition setting (1: auto, 0: push to talk).</summary>
		public IEnumerator SettingVoice(int value, Action<SettingVoiceResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/setting/voice", new object[] { value }, SettingVoiceResponse.ParseResult, result, errorHandler);
		}

		public class AzureTTSCounterResponse : CodeOnlyResponse<AzureTTSCounterResponse> { }
		public class SettingVoiceResponse : CodeOnlyResponse<SettingVoiceResponse> { }

		/// <summary>
		/// A content's start: [code, uuid, isKJE, isMicBoost, isVoiceRecognition, isWhisper, remainingTicket,
		/// exRemainingTicket, eternalFlag, [question, ...]]; flags are 0/1; a question is [IsNo, dictionaryId,
		/// answerSentence, tryAnswer, isString, isVoiceText, isVoiceFile, isCorrect, isSelect, [isIncorrect, ...]].
		/// </summary>
		public class OrganizationStartResponse
		{
			public int responseCode;
			public string uuid;
			public bool isKJE;
			public bool isMicBoost;
			public bool isVoiceRecognition;
			public bool isWhisper;
			public int remainingTicket;
			public int exRemainingTicket;
			public bool eternalFlag;
			public QuestionInfo questionInfo = new QuestionInfo();

			public static OrganizationStartResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				try
				{
					List<JsonData> d = result.responseData;
					return new OrganizationStartResponse
					{
						responseCode = (int)result.responseCode.Value,
						uuid = (string)d[1],
						isKJE = (int)d[2] == 1,
						isMicBoost = (int)d[3] == 1,
						isVoiceRecognition = (int)d[4] == 1,
						isWhisper = (int)d[5] == 1,
						remainingTicket = (int)d[6],
						exRemainingTicket = (int)d[7],
						eternalFlag = (int)d[8] == 1,
						questionInfo = new QuestionInfo
						{
							questionList = d[9].OfType<JsonData>().Select(q => new Question
							{
								IsNo = (int)q[0],
								dictionaryId = (int)q[1],
								answerSentence = (string)q[2],
								tryAnswer = (string)q[3],
								isString = (string)q[4],
								isVoiceText = (string)q[5],
								isVoiceFile = (string)q[6],
								isCorrect = (int)q[7],
								isSelect = (int)q[8],
								isIncorrect = q[9].OfType<JsonData>().Select(x => (int)x).ToList(),
							}).ToList(),
						},
					};
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
		}

		/// <summary>
		/// A content's end: [code, [questionsNum, correctNum, pronunciationEval, impressionEval, fluencyEval,
		/// talkEval, judgement, medal, middleItemName]]; an evaluation runs from 1 (best) to 6, a medal from 1 (gold)
		/// to 4 (none).
		/// </summary>
		public class OrganizationEndResponse
		{
			public int responseCode;
			public StudyEnd studyEnd;

			public static OrganizationEndResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				JsonData s = result.responseData[1];
				return new OrganizationEndResponse
				{
					responseCode = (int)result.responseCode.Value,
					studyEnd = new StudyEnd
					{
						questionsNum = (int)s[0],
						correctNum = (int)s[1],
						pronunciationEval = (int)s[2],
						impressionEval = (int)s[3],
						fluencyEval = (int)s[4],
						talkEval = (int)s[5],
						judgement = (int)s[6],
						medal = (int)s[7],
						middleItemName = (string)s[8],
					},
				};
			}
		}
	}
}
