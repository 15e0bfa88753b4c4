/*
 * Wraps the server calls that open and close a lesson and copies their results into the shared
 * PlayData singleton. LessonStart may apply speech settings and remembers doing so in a flag that
 * LessonEnd reads to decide whether to report text-to-speech usage. Each coroutine clears its
 * public response field first and fills it only on responseCode 0, so a caller checks it for null
 * after yielding on the coroutine.
 */
using System.Collections;
using Project.Common;
using Project.Home;
using UnityEngine;

namespace Project.StudyHome
{
    public class LessonApiData : MonoBehaviour
    {
        /// <summary>
        /// Set by LessonStart and never reset in this class, so every later LessonEnd on this
        /// component sends the usage counter.
        /// </summary>
        private bool isSettedAzure = false;
        private SettingApiData isSettingApiData;
        public WebApiManager.OrganizationStartResponse isOrganizationStartResponse;
        public WebApiManager.OrganizationEndResponse isOrganizationEndResponse;

        public IEnumerator LessonStart(int contentCase, int contentID, bool setAzure = true)
        {
            if (setAzure)
            {
                AzureSpeechServiceManager.SetSetting();
                isSettedAzure = true;
            }

            isOrganizationStartResponse = null;
            WebApiManager.OrganizationStartResponse webApiManagerRespons = null;
            WebApiManager.ApiConnection apiConnection = null;
            WebApiManager.Error webApiManagerError = null;
            yield return WebApiManager.Instance.OrganizationStart(
                contentCase,
                contentID,
                PlayData.Instance.isAffiliationID,
                PlayData.Instance.isTeachingMaterialsID,
                (WebApiManager.OrganizationStartResponse res, WebApiManager.ApiConnection apiRet) =>
                {
                    webApiManagerRespons = res;
                    apiConnection = apiRet;
                },
                (WebApiManager.Error error) =>
                {
                    webApiManagerError = error;
                });
            // A missing response and a nonzero code both count as failure, and PlayData then keeps
            // its earlier values.
            if (webApiManagerRespons != null && webApiManagerRespons.responseCode == 0)
            {
                isOrganizationStartResponse = webApiManagerRespons;
                // PlayDataの初期化
                PlayData.Instance.isisChildCheckEnabled = webApiManagerRespons.isKJE;
                PlayData.Instance.isMicBoostEnabled = webApiManagerRespons.isMicBoost;
                PlayData.Instance.isVoiceRecognitionSwitchingEnabled = webApiManagerRespons.isVoiceRecognition;
                // Ticket counts are copied only for the AI talk content case; for other cases
                // PlayData keeps whatever tickets it already held.
                if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK)
                {
                    PlayData.Instance.remainingTicket = webApiManagerRespons.remainingTicket;
                    PlayData.Instance.exTicket = webApiManagerRespons.exRemainingTicket;
                    PlayData.Instance.isEternal = webApiManagerRespons.eternalFlag;
                }
                PlayData.Instance.uuID = webApiManagerRespons.uuid;
                PlayData.Instance.IsUseWhisper = webApiManagerRespons.isWhisper;
            }
        }

        public IEnumerator LessonEnd()
        {
            if (isSettedAzure)
            {
                yield return WebApiManager.Instance.AzureTTSCounter(
                    (WebApiManager.AzureTTSCounterResponse res, WebApiManager.ApiConnection apiRet) =>
                    {
                        // The count is cleared only in the success callback; the error callback
                        // does nothing, so a failed report keeps the count for the next one.
                        AzureSpeechServiceManager.ClearCount();
                    },
                    (WebApiManager.Error error) =>
                    {

                    });
            }

            isOrganizationEndResponse = null;
            WebApiManager.OrganizationEndResponse webApiManagerRespons = null;
            WebApiManager.ApiConnection apiConnection = null;
            WebApiManager.Error webApiManagerError = null;
            // Sends whatever PlayData.ORGEndRequest holds at this moment.
            yield return WebApiManager.Instance.OrganizationEnd(
                PlayData.Instance.isAffiliationID,
                PlayData.Instance.isTeachingMaterialsID,
                PlayData.Instance.ORGEndRequest,
                (WebApiManager.OrganizationEndResponse res, WebApiManager.ApiConnection apiRet) =>
                {
                    webApiManagerRespons = res;
                    apiConnection = apiRet;
                },
                (WebApiManager.Error error) =>
                {
                    webApiManagerError = error;
                });
            if (webApiManagerRespons != null && webApiManagerRespons.responseCode == 0)
            {
                isOrganizationEndResponse = webApiManagerRespons;
                // PlayDataの初期化
                PlayData.Instance.StudyEnd = webApiManagerRespons.studyEnd;
            }

            // A new SettingApiData component is added on each call, whether or not the voice
            // setting is then sent.
            isSettingApiData = gameObject.AddComponent<Home.SettingApiData>();
            // 音声認識の選択を切り替えている場合は終了時の設定に切り替える
            if (PlayData.Instance.isVoiceRecognitionSwitchingEnabled != PlayData.Instance.isVoiceRecognitionSwitchingEnabledTemp)
            {
              // The flag is sent as 1 for enabled and 0 for disabled; for example, a lesson that
              // ends with it true while the Temp copy is false sends 1.
              yield return isSettingApiData.SettingVoice(PlayData.Instance.isVoiceRecognitionSwitchingEnabled ? 1 : 0);
            }
        }
    }
}
