using System.Collections;
using Project.Common;
using UnityEngine;

namespace Project.Home
{
    /// <summary>Saves the learner's settings to the server.</summary>
    public class SettingApiData : MonoBehaviour
    {
        /// <summary>Saves the voice recognition setting (1: auto, 0: push to talk); on success it is the one in force.</summary>
        public IEnumerator SettingVoice(int value)
        {
            bool isSuccess = false;
            yield return WebApiManager.Instance.SettingVoice(value, (res, api) => isSuccess = true);
            if (isSuccess)
            {
                PlayData.Instance.isVoiceRecognitionSwitchingEnabledTemp = value == 1;
            }
        }
    }
}
