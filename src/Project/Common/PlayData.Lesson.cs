namespace Project.Common
{
    /// <summary>What a content's start grants and its end reports.</summary>
    public partial class PlayData
    {
        public string uuID = "";
        public bool isisChildCheckEnabled;
        public bool isMicBoostEnabled;
        public bool isVoiceRecognitionSwitchingEnabled;
        /// <summary>The voice recognition setting when the content started, to tell at its end whether it changed.</summary>
        public bool isVoiceRecognitionSwitchingEnabledTemp;
        public bool IsUseWhisper;
        public int remainingTicket;
        public int exTicket;
        public bool isEternal;
        public ORGEndRequest ORGEndRequest = new ORGEndRequest();
        public StudyEnd StudyEnd = new StudyEnd();
        /// <summary>The lesson popups' silent-mode warning is not shown again (its "don't show again" toggle), kept on the device.</summary>
        public bool IsSilentModeHeadsUpHidden
        {
            get => UnityEngine.PlayerPrefs.GetInt("SilentModeHeadsUpHidden", 0) == 1;
            set => UnityEngine.PlayerPrefs.SetInt("SilentModeHeadsUpHidden", value ? 1 : 0);
        }
    }
}
