/*
 * Sends API calls to the game server and turns the replies into typed results. APIConnect is a
 * coroutine that builds headers, posts the body and waits with a timeout. It wraps the finished
 * request in an ApiResult, which parses a JSON array whose first element is the response code. On
 * failure it adds the call to an encrypted log of recent failures. It then retries, redirects,
 * shows a popup or stays silent according to the error's ClientBehavior, calls the caller's error
 * handler, and finally reports the last attempt through the result callback. Each ParseResult
 * method reads positional elements from index 1 of a successful ApiResult and returns null on
 * failure or on any exception.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using BestHTTP;
using BestHTTP.JSON.LitJson;
using ToolSystem;

namespace Project.Common
{
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>
		/// APIConnect switches PlayData's connection type to Staging when a -232 redirect arrives;
		/// the other values are not chosen in this code.
		/// </summary>
		public enum ConnectionType
		{
			Development,
			Staging,
			Production,
			Local,
			Container,
			DevelopmentOld,
			StagingOld,
			ProductionOld,
			MAX
		}

		/// <summary>
		/// APIConnect reuses one instance for all attempts of a call, so after its retry loop the
		/// fields describe only the last attempt.
		/// </summary>
		public class ApiConnection
		{
			public BaseWebConnector.Request request;
			public string url;
			public byte[] postData;
			public Dictionary<string, string> headers;
			public ApiResult result;

			/// <summary>
			/// Appends each header as key/value text after the URL; headers must be non-null, and
			/// postData.ToString() on a byte array yields its type name rather than its bytes.
			/// </summary>
			public string GetDebugString()
			{
				string debugData = this.url;
				string baseData = "";
        
				foreach (KeyValuePair<string, string> kv in headers)
				{
					baseData += " [Key]:" + kv.Key + " [Value]:" + kv.Value;
				}
        
				debugData += baseData;
				debugData += "[Data]::" + this.postData.ToString();

				return debugData; 
			}
		}

		/// <summary>
		/// Error identity is errorCode alone: Equals and GetHashCode ignore message and behavior,
		/// so two errors with the same code string compare equal.
		/// </summary>
		public class Error
		{
			public string errorCode { get; set; }
			public string errorMessage { get; set; }
			public ResponseCode errorResponseCode { get; private set; }
			private bool toStringWithoutErrorCode { get; set; }
			public bool isInternalError { get; set; }
			public enum ClientBehavior
			{
				Non,
				Title,
				ErrorDialog,
				Stop,
				Special,
			}

			public ClientBehavior isClientBehavior { get; set; }

			/// <summary>
			/// This overload always records errorResponseCode as ERROR_SERVER_ERROR, whatever
			/// string code is given.
			/// </summary>
			public Error(string errorCode, string errorMessage, ClientBehavior inBehavior, bool toStringWithoutErrorCode = false, bool internalError = false)
			{
				this.errorCode = errorCode;
				this.errorMessage = errorMessage;
				this.errorResponseCode = ResponseCode.ERROR_SERVER_ERROR;
				this.toStringWithoutErrorCode = toStringWithoutErrorCode;
				this.isInternalError = internalError;

				this.isClientBehavior = inBehavior;
			}

			/// <summary>
			/// Stores the enum's numeric value as a decimal string, so a value of -101 becomes
			/// errorCode "-101" and compares equal to a server error built from that text.
			/// </summary>
			public Error(ResponseCode errorCode, string errorMessage, ClientBehavior inBehavior, bool toStringWithoutErrorCode = false, bool internalError = false)
			{
				this.errorCode = ((int)errorCode).ToString();
				this.errorMessage = errorMessage;
				this.errorResponseCode = errorCode;
				this.toStringWithoutErrorCode = toStringWithoutErrorCode;
				this.isInternalError = internalError;

				this.isClientBehavior = inBehavior;
			}

			public override string ToString()
			{
				// Example: message "Failed" with code "-101" gives "Failed\n(-101)"; the suffix is
				// dropped when toStringWithoutErrorCode is set or the code is empty.
				return this.errorMessage + ((!this.toStringWithoutErrorCode && !string.IsNullOrEmpty(this.errorCode)) ? "\n(" + this.errorCode + ")" : "");
			}

			/// <summary>
			/// The HTTP status becomes the code string, e.g. 503 gives "503", and behavior is
			/// always Title.
			/// </summary>
			public static Error CreateHttpError(long responseCode, string errorMessage)
			{
				return new Error((responseCode).ToString() ?? "", errorMessage ?? "", ClientBehavior.Title);
			}

			/// <summary>
			/// Order matters: an unfinished request counts as a timeout before any error or status
			/// is looked at, then a transport error, then any status other than -1.
			/// </summary>
			public static Error CreateHttpError(BaseWebConnector.Request request)
			{
				if (!request.isDone)
				{
					return WebApiManager.ERROR_TIMEOUT;
				}
				else if (request.isError)
				{ //ネットワークエラー、　SSL失敗？
					return WebApiManager.ERROR_SYSTEM_ERROR;
				}
				else if (request.responseCode != -1)
				{ //不正エラー
					return CreateHttpError(request.responseCode, MultilingualString.GetString(MultilingualString.StringType.error_network));
				}
				return WebApiManager.ERROR_UNKNOWN;
			}

			public override bool Equals(object obj)
			{
				if (obj == null || !(obj is Error))
				{
					return false;
				}
				return this.errorCode == ((Error)obj).errorCode;
			}
			public override int GetHashCode()
			{
				return this.errorCode.GetHashCode();
			}
		}
		/// <summary>
		/// One failed call as written to the failure log: last URL segment, raw post body and local
		/// time of the failure.
		/// </summary>
		[Serializable]
		private class ProblemRequiredData
		{
			public string APIName = "";
			public string PostData;
			public string Time;
		}
		public class ApiResult
		{
			private int[] errorSendIds = new[] {
				-1011,
				-2001
		  };
			public ResponseCode? responseCode;
			public string responseRawData;
			public List<JsonData> responseData;
			public Error error;

			/// <summary>
			/// A null code, left by transport failures and non-array bodies, counts as failure just
			/// like a non-success code.
			/// </summary>
			public bool isSuccess
			{
				get
				{
					return this.responseCode.HasValue && this.responseCode.Value == ResponseCode.SUCCESSFUL;
				}
			}

			public ApiResult(BaseWebConnector.Request request)
			{
				Init(request);
			}

			private void InitVars()
			{ //初期化
				this.responseCode = null;
				this.responseRawData = null;
				this.responseData = null;
				this.error = null;
			}

			/// <summary>
			/// InitVars runs first so that every exit path leaves the fields it does not set at
			/// null.
			/// </summary>
			private void Init(BaseWebConnector.Request request)
			{
				this.InitVars();

				if (request == null)
				{
					this.error = ERROR_UNKNOWN;
					return;
				}

				//通信が正常に完了していることを確認(全体)
				if (request.error == null && request.isDone && request.text != null)
				{
					// The body is read only when the request completed with no error and has text;
					// anything else is classified by CreateHttpError.
					this.responseRawData = request.text;

					//json系として正規化した後にparseを実施
					try
					{
						// The reply must be a top-level JSON array: element 0 is the response code
						// and, on failure, element 1 is the message.
						JsonData jsonData = JsonMapper.ToObject(this.responseRawData);
						if (jsonData.IsArray)
						{
							this.responseData = new List<JsonData>();
							for (int i = 0; i < jsonData.Count; ++i)
							{
								this.responseData.Add(jsonData[i]);
							}

							if (this.responseData.Count > 0)
							{
								this.responseCode = (ResponseCode)(int)this.responseData[0];
								if (this.responseCode.Value != ResponseCode.SUCCESSFUL)
								{
									// Behavior comes from the last decimal digit of the code: -232
									// ends in 2 and gives Special, -101 gives Title, -10000 gives
									// ErrorDialog, and any other digit stays Non.
									Error.ClientBehavior inBehavior = Error.ClientBehavior.Non;
									if (((int)this.responseData[0]).ToString().EndsWith("2"))
									{
										inBehavior = Error.ClientBehavior.Special;
									}
									else if (((int)this.responseData[0]).ToString().EndsWith("1"))
									{
										inBehavior = Error.ClientBehavior.Title;
									}
									else if (((int)this.responseData[0]).ToString().EndsWith("0"))
									{
										inBehavior = Error.ClientBehavior.ErrorDialog;
									}
									// A failure array with only one element throws here; the catch
									// below then turns it into an HTTP-level error.
									this.error = new Error(((int)this.responseData[0]).ToString(), (string)this.responseData[1], inBehavior);
								}
							}
							else
							{
								// An empty array or a non-array body has no code, so the result is
								// the generic unknown error.
								this.error = ERROR_UNKNOWN;
							}
						}
						else
						{
							this.error = ERROR_UNKNOWN;
						}
					}
					catch
					{
						// Any parse or cast failure, including a body that is not JSON, is
						// reclassified from the request state instead of from the body.
						this.error = Error.CreateHttpError(request);
					}
				}
				else
				{
					this.error = Error.CreateHttpError(request);
				}
			}
		}

		/// <summary>
		/// Used for calls whose success reply carries nothing beyond the response code.
		/// </summary>
		public class ApiResponse
		{
			public int responseCode;

			public static ApiResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				try
				{
					return new ApiResponse
					{
						responseCode = (int)result.responseCode.Value,
					};
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
		}

		public partial class StoryScenelistResponse
		{
			public List<SceneInfo> topicLists = new List<SceneInfo>();
			public string responseRawData = "";

			/// <summary>
			/// Element 1 is an array of scene rows, each a positional array; a missing or mistyped
			/// field throws, is logged, and the whole list is returned as null.
			/// </summary>
			public static StoryScenelistResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				try
				{
					StoryScenelistResponse response = new StoryScenelistResponse();
					response.responseCode = (int)result.responseCode.Value;
					int index = 1;

          // storyNo numbers scenes 1, 2, 3… in the order the server lists them, independent of
          // storyId.
          int storyNo = 1;
					foreach (JsonData d in result.responseData[index++].OfType<JsonData>())
					{
						int i = 0;
            var scene = new SceneInfo();
            scene.storyNo = storyNo;
						// Row layout: 0 lock, 1 story id, 2 name, 3 battery, 4 level, 5 open flag,
						// 6 scene name, 7 comment, 8 clear data, 9–11 the three clear flags, then
						// reward data.
						scene.isPremiumLock = ((int)d[i++] == 1); //プレミアムロック(0：開放、1：ロックする)
						scene.storyId = (int)d[i++]; //シナリオID
						scene.storyName = (string)d[i++]; //シナリオ名
						scene.battery = (int)d[i++]; //シナリオに必要なバッテリー量
						scene.level = (int)d[i++]; //必要なレベル
						scene.isUnLock = ((int)d[i++] == 0); //開放フラグ ※未開放はこれが0
						scene.sceneName = ((string)d[i++]);	//シーン名(ex:marry_worry_01)
						scene.comment = ((string)d[i++]);	//ユーザに対するアニメーション
            // Turns the two-character sequence backslash-n sent by the server into real line
            // breaks for display.
            scene.comment = scene.comment.Replace("\\n", "\n");
            // cleardata is read before the clear flags but decides below which reward layout
            // follows index 11.
            var cleardata = (int)d[i++];
						scene.isLearnClear = ((int)d[i++] == 1); //学ぶクリアフラグ
						scene.isPracticeClear = ((int)d[i++] == 1); //練習クリアフラグ
						scene.isTryClear = ((int)d[i++] == 1); //挑戦クリアフラグ

						// With cleardata 0, index 12 is a single five-integer reward; a list of
						// any other length leaves FirstReward unchanged.
						if (cleardata == 0)
						{
							//初回報酬なし
							scene.isClear = false;
              List<JsonData> rewardData = ((JsonData)d[i++]).OfType<JsonData>().ToList();

							if (rewardData.Count == 5)
							{
								int j = 0;
								scene.FirstReward.itemType = (int)rewardData[j++];
								scene.FirstReward.itemId = (int)rewardData[j++];
								scene.FirstReward.itemNum = (int)rewardData[j++];
								scene.FirstReward.pointType = (int)rewardData[j++];
								scene.FirstReward.pointNum = (int)rewardData[j++];
							}
						}
						else
						{
							//初回クリア報酬あり
							scene.isClear = true;
							// Otherwise index 12 is skipped and index 13 lists reward rows
							// assigned in order to Learn, Practice and Try; rows after the third
							// are ignored, and rows whose length is not five give a default
							// Reward.
							++i;//スキップ
              var i2 = 0;
              foreach (var value in ((JsonData)d[i++]).OfType<JsonData>())
              {
                Debug.Log(value.IsArray + value.ToJson());

                Reward reward = new Reward();

                List<JsonData> rewardData = value.OfType<JsonData>().ToList();

                if (value.Count == 5)
                {
                  int k = 0;
                  reward.itemType = (int)rewardData[k++];
                  reward.itemId = (int)rewardData[k++];
                  reward.itemNum = (int)rewardData[k++];
                  reward.pointType = (int)rewardData[k++];
                  reward.pointNum = (int)rewardData[k++];
                }
                switch (i2)
                {
                  case 0:
                    scene.LearnReward = reward;
                    break;
                  case 1:
                    scene.PracticeReward = reward;
                    break;
                  case 2:
                    scene.TryReward = reward;
                    break;
                }
                ++i2;
              }
            }
						response.topicLists.Add(scene);
            storyNo++;
					}
					
					response.responseRawData = result.responseRawData;
					return response;
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
		}

		[Serializable]
		public class StoryStartResponse
		{
			public int responseCode;
			public bool isKJE;

			public string responseRawData = "";
			/// <summary>
			/// Element 1 equal to 1 sets isKJE; any other integer clears it, and a missing element
			/// throws and returns null.
			/// </summary>
			public static StoryStartResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				try
				{
					StoryStartResponse response = new StoryStartResponse { responseCode = (int)result.responseCode.Value };
					int index = 1;
					response.isKJE = ((int)result.responseData[index++] == 1);
					response.responseRawData = result.responseRawData;
					return response;
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
		}

		[Serializable]
		public class StudyMapMajorResponse
		{
			public int responseCode;
			public int totalClearRate;       //全体クリア率
			public int questClearRate;       //クエストクリア率
			public int storyClearRate;       //シナリオクリア率
			public int trainingClearRate;    //トレーニングクリア率
			public int specialClearRate;     //特殊シナリオクリア率
			public string responseRawData = "";
			/// <summary>
			/// Elements 1 to 5 are read in order as total, quest, story, training and special
			/// rates; a shorter array throws, is logged, and yields null.
			/// </summary>
			public static StudyMapMajorResponse ParseResult(ApiResult result)
			{

				if (result == null || !result.isSuccess)
				{
					return null;
				}
				try
				{
					StudyMapMajorResponse response = new StudyMapMajorResponse { responseCode = (int)result.responseCode.Value };
					int index = 1;

					response.totalClearRate = (int)result.responseData[index++];
					response.questClearRate = (int)result.responseData[index++];
					response.storyClearRate = (int)result.responseData[index++];
					response.trainingClearRate = (int)result.responseData[index++];
					response.specialClearRate = (int)result.responseData[index++];

					response.responseRawData = result.responseRawData;
					return response;
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
		}

		[Serializable]
		public class StudyMapMediumResponse
		{
			public int responseCode;
			public List<StudyChartMediumItem> mediumItemList;
			public string responseRawData = "";
			/// <summary>
			/// Element 1 is a list of four-integer rows: content id, sub-content id, clear rate,
			/// next view.
			/// </summary>
			public static StudyMapMediumResponse ParseResult(ApiResult result)
			{

				if (result == null || !result.isSuccess)
				{
					return null;
				}
				try
				{
					StudyMapMediumResponse response = new StudyMapMediumResponse();
					response.responseCode = (int)result.responseCode.Value;
					int index = 1;

					response.mediumItemList = new List<StudyChartMediumItem>();

					foreach (JsonData d in result.responseData[index++].OfType<JsonData>())
					{
						int i = 0;
						StudyChartMediumItem mItem = new StudyChartMediumItem();
						mItem.contentsId = (int)d[i++];
						mItem.subContentsId = (int)d[i++];
						mItem.clearRate = (int)d[i++];
						mItem.nextView = (int)d[i++];

						response.mediumItemList.Add(mItem);
					}

					response.responseRawData = result.responseRawData;
					return response;
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
		}

		[Serializable]
		public class StudyMapSmallResponse
		{
			public int responseCode;
			public List<StudyChartSmallItem> smallItemList;
			public string responseRawData = "";
			/// <summary>
			/// Element 1 is a list of rows: map index, label text, denominator, molecule.
			/// </summary>
			public static StudyMapSmallResponse ParseResult(ApiResult result)
			{

				if (result == null || !result.isSuccess)
				{
					return null;
				}
				try
				{
					StudyMapSmallResponse response = new StudyMapSmallResponse();
					response.responseCode = (int)result.responseCode.Value;
					int index = 1;
					response.smallItemList = new List<StudyChartSmallItem>();

					foreach (JsonData d in result.responseData[index++].OfType<JsonData>())
					{
						int i = 0;
						StudyChartSmallItem sItem = new StudyChartSmallItem();
						sItem.mapIndex = (int)d[i++];
						sItem.labelName = (string)d[i++];
						sItem.denominator = (int)d[i++];
						sItem.molecule = (int)d[i++];

						response.smallItemList.Add(sItem);
					}

					response.responseRawData = result.responseRawData;
					return response;
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
		}

		/// <summary>
		/// APIConnect calls errorHandler once per failed attempt that does not retry, after any
		/// popup has closed.
		/// </summary>
		public class ErrorHandler
		{
			public Action<Error> errorHandler;
			public bool shouldShowFatalErrorDialog;

			public ErrorHandler(Action<Error> errorHandler, bool shouldShowFatalErrorDialog = true)
			{
				this.errorHandler = errorHandler;
				this.shouldShowFatalErrorDialog = shouldShowFatalErrorDialog;
			}
		}

		/// <summary>
		/// Coroutine; the boolean flags are handed to CreateHeader to pick header fields, and
		/// result is invoked exactly once, after the retry loop ends.
		/// </summary>
		private IEnumerator APIConnect(string inPostData, bool protver, bool spos, bool sesid, bool uid, bool inReqcnt, bool inReqsig, bool inDevid, string url, ErrorHandler errorHandler, Action<ApiResult, ApiConnection> result)
		{
			// inPostData must not be null, since UTF8.GetBytes throws on null.
			byte[] postData = Encoding.UTF8.GetBytes(inPostData);
			ApiConnection connection = new ApiConnection();
			bool isRetry = false;
			int retryCount = 0;
			do
			{
				// The request counter rises on every attempt, retries included, before that
				// attempt's headers are built.
				++m_ReqCnt;
				//カウンター設定
				var headers = CreateHeader(protver, spos, sesid, uid, inReqcnt, inReqsig, inDevid, inPostData);

				// retryCount counts attempts: after the sixth it is 6, so the retryCount < 6
				// checks allow at most six attempts for timeouts and -102.
				int work = retryCount++;

				//URL情報の保持
				connection.url = url;
				connection.postData = postData;
				connection.headers = headers;

				// Cleared each pass so that only a branch below that explicitly asks for a retry
				// repeats the loop.
				isRetry = false;
				if (postData != null)
				{
					connection.request = BaseWebConnector.Post(connection.url, postData);
				}
				else
				{
					connection.request = BaseWebConnector.Get(connection.url);
				}
				foreach(KeyValuePair<string, string> kv in headers)
				{
					connection.request.SetRequestHeader(kv.Key, kv.Value);
				}

				// The connect indicator is created before the wait and released right after it, so
				// it spans exactly one attempt.
				FadeManager.CreateConnectObject();
				UnityEngine.Debug.Log("StartConnection:" + connection.request.url + "\nData:" + (postData == null ? "" : Encoding.UTF8.GetString(postData)));
				UnityEngine.Debug.Log("Headers:" + (headers == null ? "" : string.Join(",", headers.Keys.ToArray())));

				// URLs ending in "/chatgpt_end" or "/end" get 30 instead of API_TIME_OUT, in
				// whatever unit WaitForResponse uses.
				float timeout = API_TIME_OUT;

				if(url.EndsWith("/chatgpt_end") 
				|| url.EndsWith("/end"))
				{
					timeout = 30;
				}

				yield return WaitForResponse(connection.request, timeout);
				FadeManager.ReleaseConnectObject();

				// Last path segment, e.g. ".../story/start" gives "start"; it is read before
				// Dispose releases the request.
				var APIName = connection.request.url.Split('/').LastOrDefault();
				
				// ApiResult reads the request's state, so it must be built before Dispose.
				connection.result = new ApiResult(connection.request);
				connection.request.Dispose();

				{
					string work2 = "ConnectResponse:" + connection.result.responseRawData;

					// Logs the reply in chunks of at most 1023 UTF-8 bytes, cut only between
					// characters; a 2500-byte ASCII reply logs as 1023, 1023 and 454 bytes.
					int n = 1023;
					while (Encoding.UTF8.GetByteCount(work2) > n)
					{
						string str = new string(work2.TakeWhile((c, i) => Encoding.UTF8.GetByteCount(work2.Substring(0, i + 1)) <= n).ToArray());
						UnityEngine.Debug.Log(str);
						work2 = work2.Substring(str.Length);
					}
					UnityEngine.Debug.Log(work2);
				}


				if (connection.result.error != null)
				{
					UnityEngine.Debug.Log(connection.result.error);
					UnityEngine.Debug.Log("responseRawData:" + connection.result.responseRawData);
					UnityEngine.Debug.Log("errorCode:" + connection.result.error.errorCode);
					UnityEngine.Debug.Log("isClientBehavior:" + connection.result.error.isClientBehavior);
					// m_Error may be replaced below by ERROR_UNKNOWN, and that replacement is what
					// the popup and error handler receive.
					Error m_Error = connection.result.error;

					// Keeps the five most recent failures: adding a sixth removes the oldest
					// entry.
					var tempProblemRequiredData = new ProblemRequiredData();
					try
					{
						tempProblemRequiredData.APIName = APIName;
						tempProblemRequiredData.PostData = inPostData;
						tempProblemRequiredData.Time = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
						this._problemRequiredDatas.Add(tempProblemRequiredData);

						if (_problemRequiredDatas.Count > 5)
						{
							this._problemRequiredDatas.RemoveAt(0);
						}

						// The whole list is rewritten encrypted on every failure; exceptions here
						// are only logged so they cannot interrupt the error handling that
						// follows.
						string path = Path.Combine(FileUtil.GetTemporaryCachePath() + "/AppLog/", "AppLog.txt");

						UnityEngine.Debug.Log("FilePath :" + path);

						// ディレクトリのパスを作成
						if (!Directory.Exists(Path.GetDirectoryName(path)))
						{
							Directory.CreateDirectory(Path.GetDirectoryName(path));
						}

						string jsonString = JsonConvert.SerializeObject(this._problemRequiredDatas, Formatting.Indented);

						{
							jsonString = CryptographyUtil.AesEncrypt(jsonString);
							UnityEngine.Debug.Log("暗号化：" + jsonString);
						}

						// ファイルにテキストを書き込む
						File.WriteAllText(path, jsonString);
					}
					catch (Exception ex)
					{
						// エラーが発生した場合、エラーログを出力
						UnityEngine.Debug.LogError("エラー時ログをテキストにする際に問題が発生:" + ex.Message);
					}

					// The EventSystem is forced on so popups accept input, then restored to its
					// prior state after handling.
					var es = FindObjectOfType<EventSystem>();
					bool esBackup = es.enabled;
					es.enabled = true;
					// In general play mode, any failed call clears the stored QR-code login ID.
					if (PlayData.Instance.isTitleSelectedPlayMode == PlayData.TttleSelectedPlayMode.GeneralMode)
					{
						PlayData.Instance.isQRCodeLoginID = "";
					}
					// A timeout retries silently, with no popup and no handler call, until the
					// attempt limit; the sixth timeout falls through to the behavior handling
					// below.
					if (connection.result.error.errorCode.Equals("ERROR_TIMEOUT"))
					{
						//タイムアウトであるならリトライ
						if (retryCount < 6)
						{
							isRetry = true;
							continue;
						}
						else
						{
							isRetry = false;
						}
					}

					//サーバーで利用しているエラーは2の箇所にあるため2のコードを取得する
					if (m_Error.isClientBehavior == Error.ClientBehavior.Special)
					{
						bool retButton = false;

						switch (connection.result.error.errorCode)
						{
							//api用証明書が正しくないエラー
							case "-102":
								// When -102 exhausts the attempt limit, the call ends with no
								// popup, and the handler still runs.
								if (retryCount < 6)
								{
									isRetry = true;
									continue;
								}
								break;
							case "-232":
								// -232 carries a host name in its message: the URL's g_ServerUri
								// prefix is replaced by https plus that host, the type becomes
								// Staging, the counter resets, and the call retries without an
								// attempt-limit check.
								m_ReqCnt = 0;
								string domain = WebApiManager.g_ServerUri;
								url = connection.url.Replace(domain, "https://" + m_Error.errorMessage);
								PlayData.Instance.isConnectionType = ConnectionType.Staging;
								UnityEngine.Debug.Log("stagingData : " + WebApiManager.stagingData);
								UnityEngine.Debug.Log("url : " + url);
								UnityEngine.Debug.Log("stagingData : " + WebApiManager.stagingData);
								UnityEngine.Debug.Log("url : " + url);
								isRetry = true;
								continue;
							//アップデートエラー:クライアント側でアップデートに対応する必要があるエラー
							case "-202":
								// Both popup variants reload the Boot scene; the coroutine yields
								// each frame until the button sets retButton, so the handler runs
								// only afterwards.
								retButton = false;
								if (PlayData.Instance.IsEnvisionFlag)
								{
									Envision_PopupController controller = PopupManager.GetEnvision_OkMediumPopup().GetComponent<Envision_PopupController>();
									controller.SetOkButtonName("ストアへ");
									controller.DataRepair("アップデート", "", "新しいバージョンがあります。\nアップデートしてください。", () =>
									 {
										 retButton = true;
										 SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
									 });
								}
								else
								{
									ApiPopupController.Instance.ShowOkPopup("新しいバージョンのアプリにアップデートしてください。", () =>
									{
										retButton = true;
										SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
									});
								}
								do
								{
									yield return null;
								} while (!retButton);
								break;
							// These two codes show no popup and go straight to the error handler.
							case "-50002":
							case "-50012":
								break;
							//ログイン前に搭乗券リストが必要なエラー
							case "-11042":
								retButton = false;
								// Tabs and spaces are stripped from the message and escaped
								// newlines become real ones before the login popup shows it.
								var title = m_Error.errorMessage;
								title = title.Replace("\t", "");
								title = title.Replace(" ", "");
								title = title.Replace("\\n\n", "\\n");
								title = title.Replace("\\n", Environment.NewLine);
								ApiPopupController.Instance.ShowLoginBeforePopup(title, () =>
								{
									retButton = true;
									SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
								});
								do
								{
									yield return null;
								} while (!retButton);
								break;
							// Any other Special code is replaced by the generic unknown error for
							// both the popup and the handler.
							default:
								m_Error = ERROR_UNKNOWN;
								yield return ShowErrorPopup(m_Error, url, headers);
								break;
						}
					}
					else if (m_Error.isClientBehavior == Error.ClientBehavior.Title)
					{
						// Leaves isRetry false and shows no popup; only the handler reacts to this
						// code.
						if (connection.result.error.errorCode.Equals("-11991"))
						{ //同一アカウント(MemberId)が端末に紐づいていてリストア不可
							isRetry = false;
						}
						else if (connection.result.error.errorCode.Equals("-90021"))
						{ //受け取っている搭乗券が多すぎる
							// This popup is shown without waiting for it to close.
							DuplicationReceiptErrorPopup();
						}
						else if (connection.result.error.errorCode.Equals("-101") && url.EndsWith("/logout"))
						{ //ログアウトAPIの未ログインを無視
						}
						else if(connection.result.error.errorCode.Equals("-11011") && url.EndsWith("/login"))
						{
							//注意事項
						}
						else
						{
							yield return ShowErrorPopup(m_Error, url, headers);
						}
					}
					else
					{
						// With the Envision flag set, -10000 is passed to the handler without a
						// popup.
						if(PlayData.Instance.IsEnvisionFlag && connection.result.error.errorCode.Equals("-10000"))
						{
							//エンビジョンのステージ情報は使用不可まで破棄
						}
						else
						{
							yield return ShowErrorPopup(m_Error, url, headers);
						}
					}
					es.enabled = esBackup;
					// A handler is optional; its absence leaves the error visible only through the
					// result callback.
					if (errorHandler != null && errorHandler.errorHandler != null)
					{
						errorHandler.errorHandler(m_Error);
					}
				}

			} while (isRetry);

			// Reports the final attempt; its request is already disposed, so callers must read the
			// result and the stored fields, not the request.
			result(connection.result, connection);
		}


		#region Encrypt エンクリプト
		///-----DESCBC -------------------------------------
		public static class DESCBC
		{
			//! @param data バイナリデータを暗号化
			public static byte[] Encrypt(string key, string iv, byte[] data)
			{
				// DES needs 8-byte key and IV, so key and iv must encode to exactly 8 UTF-8 bytes;
				// setting any other length throws.
				using (DESCryptoServiceProvider DES = new DESCryptoServiceProvider())
				{
					DES.Padding = PaddingMode.PKCS7;
					DES.Mode = CipherMode.CBC;
					DES.Key = Encoding.UTF8.GetBytes(key);
					DES.IV = Encoding.UTF8.GetBytes(iv);
					using (ICryptoTransform encryptor = DES.CreateEncryptor())
					{
						return encryptor.TransformFinalBlock(data, 0, data.Length);
					}
				}
			}

			//data 暗号化されたバイナリデータを復号化
			public static byte[] Decrypt(string key, string iv, byte[] data)
			{
				// Must use the same key and iv as Encrypt; otherwise removing the PKCS7 padding
				// usually throws instead of returning wrong bytes.
				using (DESCryptoServiceProvider DES = new DESCryptoServiceProvider())
				{
					DES.Padding = PaddingMode.PKCS7;
					DES.Mode = CipherMode.CBC;
					DES.Key = Encoding.UTF8.GetBytes(key);
					DES.IV = Encoding.UTF8.GetBytes(iv);
					using (ICryptoTransform decryptor = DES.CreateDecryptor())
					{
						return decryptor.TransformFinalBlock(data, 0, data.Length);
					}
				}
			}
		}

		#endregion Encrypt
	}
}
