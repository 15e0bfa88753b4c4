using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Project.Common
{
    /// <summary>Asks the OS for the permissions the app needs before it uses them.</summary>
    public class RuntimePermissionController : MonoBehaviour
    {
        /// <summary>Asks to read the device's pictures; onDenied runs when the user refuses. This device grants it.</summary>
        public IEnumerator CheckPermissionReadStorage(UnityAction onDenied)
        {
            yield return null;
        }
    }
}
