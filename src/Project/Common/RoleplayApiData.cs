using System.Collections;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The role-play web API of the general (non-organisation) mode: the end and the giving up of a role-play.
    /// The app runs in organisation mode, whose lessons end through LessonApiData; the general mode's role-play
    /// endpoints are not served, so these report no success and the screen stays where it is.
    /// </summary>
    public class RoleplayApiData : MonoBehaviour
    {
        public bool isSuccess;

        public IEnumerator RoleplayEnd()
        {
            isSuccess = false;
            Debug.LogError("RoleplayApiData: the general mode's role-play end is not served");
            yield break;
        }

        public IEnumerator RoleplayRetire(RetireRequest request)
        {
            isSuccess = false;
            Debug.LogError("RoleplayApiData: the general mode's role-play retire is not served");
            yield break;
        }
    }
}
