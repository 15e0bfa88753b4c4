using UnityEngine;

namespace Project.Common
{
    public partial class PlayData
    {
        // ---- voice ----
        /// <summary>The voice cache's limit in KB; the oldest synthesized voices go once it is reached.</summary>
        public int VoiceMaxCacheSize = 102400;

        // ---- debug build switches ----
        public bool isDebugBuild = UnityEngine.Debug.isDebugBuild;
        /// <summary>In a debug build, whether lines with a recorded voice file play it (else they are synthesized).</summary>
        public bool IsDebugUseMp3;
        public bool isDebugVoiceLog;
        public bool isDebugVoiceCacheLog;
        public Vector2 debugVoiceLogPosition;

        /// <summary>
        /// The speech-to-text API's URL: the transcription endpoint of the app's server, so it follows the server
        /// setting (ServerSettings, or APP_SERVER_URI) like the web API.
        /// </summary>
        public string GetApiNameSTT()
        {
            return WebApiManager.g_ServerUri + "/v1/audio/transcriptions";
        }
    }
}
