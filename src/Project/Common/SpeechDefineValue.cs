using UnityEngine;

namespace Project.Common
{
    /// <summary>The fixed values of the speaking screens: the colours of the mic mode button while it can be used and while it waits.</summary>
    public static class SpeechDefineValue
    {
        public static readonly Color MIC_MODE_BUTTON_ACTIVE_COLOR = Color.white;
        public static readonly Color MIC_MODE_BUTTON_WAIT_COLOR = new Color(0.5f, 0.5f, 0.5f, 1f);
    }
}
