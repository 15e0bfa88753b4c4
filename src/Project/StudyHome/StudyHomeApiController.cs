/*
 * Fetches the unit list and the lesson list for the current affiliation from the server, keeping
 * each successful response in a public field. Both coroutines reset their field to null first and
 * set it only when the response has code 0, so callers yield on a coroutine and then treat null as
 * failure.
 */
using System.Collections;
using Project.Common;
using UnityEngine;

namespace Project.StudyHome
{
    public class StudyHomeApiController : MonoBehaviour
    {
        public WebApiManager.OrganizationUnitListResponse isOrganizationUnitListResponse;
        public WebApiManager.OrganizationLessonListResponse isOrganizationLessonListResponse;

        public IEnumerator UnitList()
        {
            isOrganizationUnitListResponse = null;
            WebApiManager.OrganizationUnitListResponse webApiManagerRespons = null;
            WebApiManager.ApiConnection apiConnection = null;
            WebApiManager.Error webApiManagerError = null;
            int tempAffiliationID = PlayData.Instance.isAffiliationID;
            // The unit list request always passes 0 as the game ID, next to the affiliation and
            // organization IDs from PlayData.
            int tempGameID = 0;
            int teacherOrganizationID = PlayData.Instance.isOrganizationID;
            yield return WebApiManager.Instance.OrganizationUnitList2(
                tempAffiliationID,
                tempGameID,
                teacherOrganizationID,
                (WebApiManager.OrganizationUnitListResponse res, WebApiManager.ApiConnection apiRet) =>
                {
                    webApiManagerRespons = res;
                    apiConnection = apiRet;
                },
                (WebApiManager.Error error) =>
                {
                    webApiManagerError = error;
                }
                );
            // Errors are caught by the callback but not surfaced; the null field is the only sign
            // of failure.
            if (webApiManagerRespons != null && webApiManagerRespons.responseCode == 0)
            {
                isOrganizationUnitListResponse = webApiManagerRespons;
            }
        }

        public IEnumerator LessonList(int unitId, int classroomID = 0, int materialId = 0)
        {
            isOrganizationLessonListResponse = null;
            WebApiManager.OrganizationLessonListResponse webApiManagerRespons = null;
            WebApiManager.ApiConnection apiConnection = null;
            WebApiManager.Error webApiManagerError = null;
            // The lesson list is keyed by unitId plus the affiliation and teaching materials IDs
            // read from PlayData at call time.
            yield return WebApiManager.Instance.OrganizationLessonList(
                unitId,
                PlayData.Instance.isAffiliationID,
                PlayData.Instance.isTeachingMaterialsID,
                (WebApiManager.OrganizationLessonListResponse res, WebApiManager.ApiConnection apiRet) =>
                {
                    webApiManagerRespons = res;
                    apiConnection = apiRet;
                },
                (WebApiManager.Error error) =>
                {
                    webApiManagerError = error;
                });
            // Same success rule as UnitList: a null response or a nonzero code leaves the field
            // null.
            if (webApiManagerRespons != null && webApiManagerRespons.responseCode == 0)
            {
                isOrganizationLessonListResponse = webApiManagerRespons;
            }
        }
    }
}
