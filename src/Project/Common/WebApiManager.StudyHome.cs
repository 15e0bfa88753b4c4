using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.JSON.LitJson;
using UnityEngine;

namespace Project.Common
{
	/// <summary>The web API of the study home: a material's units, a unit's lessons and their contents.</summary>
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>The units of a teaching material in an affiliation.</summary>
		public IEnumerator MaterialUnitList(int materialId, int affiliationId, Action<MaterialUnitListResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { materialId, affiliationId };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/material/unit_list", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			MaterialUnitListResponse response = MaterialUnitListResponse.ParseResult(apiResult);
			if (response != null)
			{
				// The units' titles are kept: the unit studied is known by its id (PlayData.bookName).
				foreach (MaterialUnitListResponse.UnitData unit in response.unitDatas)
				{
					PlayData.Instance.m_unitTitles[unit.unitId] = unit.unitTitle;
				}
			}
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>The units of an affiliation (the older study home).</summary>
		public IEnumerator OrganizationUnitList2(int affiliationId, int gameId, int organizationId, Action<OrganizationUnitListResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/organization/unit_list", new object[] { affiliationId, gameId, organizationId }, OrganizationUnitListResponse.ParseResult, result, errorHandler);
		}

		/// <summary>The lessons of a unit, with their contents and the learner's medals.</summary>
		public IEnumerator OrganizationLessonList(int unitId, int affiliationId, int teachingMaterialsId, Action<OrganizationLessonListResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/organization/lesson_list", new object[] { unitId, affiliationId, teachingMaterialsId }, OrganizationLessonListResponse.ParseResult, result, errorHandler);
		}

		/// <summary>A material's units: [code, [[unitId, unitTitle], ...]].</summary>
		public class MaterialUnitListResponse
		{
			public int responseCode;
			public List<UnitData> unitDatas = new List<UnitData>();

			public class UnitData
			{
				public int unitId;
				public string unitTitle;
			}

			public static MaterialUnitListResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				return new MaterialUnitListResponse
				{
					responseCode = (int)result.responseCode.Value,
					unitDatas = result.responseData[1].OfType<JsonData>().Select(u => new UnitData { unitId = (int)u[0], unitTitle = (string)u[1] }).ToList(),
				};
			}
		}

		/// <summary>An affiliation's units: [code, [[unitId, unitTitle], ...]].</summary>
		public class OrganizationUnitListResponse
		{
			public int responseCode;
			public List<UnitList> unitLists = new List<UnitList>();

			public class UnitList
			{
				public int unitId;
				public string unitTitle;
			}

			public static OrganizationUnitListResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				return new OrganizationUnitListResponse
				{
					responseCode = (int)result.responseCode.Value,
					unitLists = result.responseData[1].OfType<JsonData>().Select(u => new UnitList { unitId = (int)u[0], unitTitle = (string)u[1] }).ToList(),
				};
			}
		}

		/// <summary>
		/// A unit's lessons: [code, [lesson, ...], [medal, ...]]. A lesson is [lessonNo, title, progressMolecule,
		/// progressDenominator, [content, ...]]; a content is [contentID, contentCase, contentNo, title, lpt, mode,
		/// status, clearCnt, maxCnt, bandContents, exContents, [characterId, ...], [variation, ...]]; a variation is
		/// [contentID, contentCase, title]; a medal is [contentID, medal].
		/// </summary>
		public class OrganizationLessonListResponse
		{
			/// <summary>The kind of a lesson's content; each value is the content case number the server sends.</summary>
			public enum ContentCase
			{
				READING = 403,
				PICTURE = 504,
				NUMBER = 505,
				PRONUNCIATION = 506,
				GIVEEXAMPLE = 507,
				TRANSLATION_Words = 508,
				TRANSLATION_Sentences = 509,
				TOEICQUIZ1 = 510,
				TOEICQUIZ2 = 511,
				PRACTICE = 612,
				INTERVIEW = 613,
				INTRODUCTION = 614,
				AITALK = 619,
				ROLEPLAYING = 620,
				VARIATION = 621,
				LIGHTNING = 714,
				LIGHTNINGPICTURE = 716,
				SENTENCESCRAMBLE = 717,
				WORDLEARNING = 722,
			}

			public int responseCode;
			public List<LessonList> lists = new List<LessonList>();
			public List<MedalHistoryList> medalHistoryLists = new List<MedalHistoryList>();

			public class LessonList
			{
				public int lessonNo;
				public string title;
				public float progressMolecule;
				public float progressDenominator;
				public List<ContentList> contens = new List<ContentList>();
			}

			public class ContentList
			{
				public int contentID;
				public int contentCase;
				public int contentNo;
				public string title;
				public int lpt;
				public int mode;
				public int status;
				public int clearCnt;
				public int maxCnt;
				public string bandContents;
				public int exContents;
				public List<CharacterList> characterList = new List<CharacterList>();
				public List<VariationContentList> variationContentLists = new List<VariationContentList>();
			}

			/// <summary>A character the learner can talk with in an AI conversation: [characterId, characterNameEn, characterNameJp].</summary>
			[Serializable]
			public class CharacterList
			{
				public int characterId;
				public string characterNameEn;
				public string characterNameJp;
			}

			public class VariationContentList
			{
				public int contentID;
				public int contentCase;
				public string title;
				/// <summary>The content this variation extends (0: none).</summary>
				public int exContents;
			}

			/// <summary>The best medal the learner has won on a content.</summary>
			public class MedalHistoryList
			{
				public int contentID;
				public int medal;
			}

			public static OrganizationLessonListResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				try
				{
					List<JsonData> d = result.responseData;
					return new OrganizationLessonListResponse
					{
						responseCode = (int)result.responseCode.Value,
						lists = d[1].OfType<JsonData>().Select(l => new LessonList
						{
							lessonNo = (int)l[0],
							title = (string)l[1],
							progressMolecule = (int)l[2],
							progressDenominator = (int)l[3],
							contens = l[4].OfType<JsonData>().Select(c => new ContentList
							{
								contentID = (int)c[0],
								contentCase = (int)c[1],
								contentNo = (int)c[2],
								title = (string)c[3],
								lpt = (int)c[4],
								mode = (int)c[5],
								status = (int)c[6],
								clearCnt = (int)c[7],
								maxCnt = (int)c[8],
								bandContents = (string)c[9],
								exContents = (int)c[10],
								characterList = c[11].OfType<JsonData>().Select(ch => new CharacterList { characterId = (int)ch[0], characterNameEn = (string)ch[1], characterNameJp = (string)ch[2] }).ToList(),
								variationContentLists = c[12].OfType<JsonData>().Select(v => new VariationContentList { contentID = (int)v[0], contentCase = (int)v[1], title = (string)v[2] }).ToList(),
							}).ToList(),
						}).ToList(),
						medalHistoryLists = d[2].OfType<JsonData>().Select(m => new MedalHistoryList { contentID = (int)m[0], medal = (int)m[1] }).ToList(),
					};
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
		}
	}
}
