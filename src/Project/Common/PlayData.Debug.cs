using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>The debug build's buttons that the lessons and games put on their screens.</summary>
    public partial class PlayData
    {
        /// <summary>A button that shows how many lines were synthesized since the last report.</summary>
        public void DebugAzureTTSLogButton(Vector2 position)
        {
            RectTransform button = MakeDebugButton("DebugAzureTTSLog", position, "TTS\n" + AzureSpeechServiceManager.SynthesisCount);
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                button.GetComponentInChildren<Text>().text = "TTS\n" + AzureSpeechServiceManager.SynthesisCount;
            });
        }

        /// <summary>A button that switches the voice log on and off; the log shows at logPosition.</summary>
        public void DebugVoiceLogButton(Vector2 position, Vector2 logPosition)
        {
            debugVoiceLogPosition = logPosition;
            RectTransform button = MakeDebugButton("DebugVoiceLog", position, VoiceLogLabel());
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                isDebugVoiceLog = !isDebugVoiceLog;
                button.GetComponentInChildren<Text>().text = VoiceLogLabel();
            });
        }

        /// <summary>A button that switches the voice cache log on and off.</summary>
        public void DebugVoiceCacheLogButton(Vector2 position)
        {
            RectTransform button = MakeDebugButton("DebugVoiceCacheLog", position, VoiceCacheLogLabel());
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                isDebugVoiceCacheLog = !isDebugVoiceCacheLog;
                button.GetComponentInChildren<Text>().text = VoiceCacheLogLabel();
            });
        }

        private string VoiceLogLabel() => "Voice\n" + (isDebugVoiceLog ? "ON" : "OFF");

        private string VoiceCacheLogLabel() => "Cache\n" + (isDebugVoiceCacheLog ? "ON" : "OFF");

        private static RectTransform MakeDebugButton(string name, Vector2 position, string text)
        {
            RectTransform button = InterfaceButton.Make(name, InterfaceRectTransformType.UpperLeft, position, new Vector2(100f, 100f), text);
            button.SetParent(GameObject.Find("uGuiCanvas").transform, false);
            return button;
        }
    }
}
