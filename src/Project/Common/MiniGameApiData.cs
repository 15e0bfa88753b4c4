using System.Collections;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The end and the retire of a vocabulary game, reported to the server from what PlayData gathered; isSuccess
    /// tells whether the last call went through. An organisation's end leaves the study's result in
    /// PlayData.StudyEnd for the result screen.
    /// </summary>
    public class MiniGameApiData : MonoBehaviour
    {
        public bool isSuccess;

        /// <summary>Ends an organisation's game: its questions (AddORGameInfo) and total time (AddMinigameTotalTime).</summary>
        public IEnumerator MiniGameEnd2ORG()
        {
            isSuccess = false;
            PlayData playData = PlayData.Instance;
            WebApiManager.OrganizationEndResponse response = null;
            yield return WebApiManager.Instance.MiniGameEnd2ORG(
                playData.isAffiliationID,
                playData.isTeachingMaterialsID,
                (int)playData.PlayGameInfo.isOrgCase,
                playData.PlayGameInfo.smallItem.id,
                playData.uuID,
                playData.PlayGameInfo.bkLptMode,
                playData.GameResult.miniGameTotalTime,
                playData.GameResult.orGameInfo,
                (res, apiRet) => response = res);
            if (response != null && response.responseCode == 0)
            {
                playData.StudyEnd = response.studyEnd;
                isSuccess = true;
            }
        }

        /// <summary>Ends a general user's game with its score: its questions (AddGameInfo) and total time.</summary>
        public IEnumerator MiniGameEnd2(int totalScore)
        {
            isSuccess = false;
            PlayData playData = PlayData.Instance;
            WebApiManager.MiniGameEnd2Response response = null;
            yield return WebApiManager.Instance.MiniGameEnd2(
                playData.PlayGameInfo.smallItem.id,
                totalScore,
                playData.GameResult.miniGameTotalTime,
                playData.GameResult.gameInfo,
                (res, apiRet) => response = res);
            if (response != null && response.responseCode == 0)
            {
                playData.MiniGameEnd.questionsNum = response.questionsNum;
                playData.MiniGameEnd.correctNum = response.correctNum;
                isSuccess = true;
            }
        }

        /// <summary>Gives up the game of a content.</summary>
        public IEnumerator MiniGameRetire(int contentID)
        {
            isSuccess = false;
            WebApiManager.MiniGameRetireResponse response = null;
            yield return WebApiManager.Instance.MiniGameRetire(contentID, (res, apiRet) => response = res);
            isSuccess = response != null && response.responseCode == 0;
        }
    }
}
