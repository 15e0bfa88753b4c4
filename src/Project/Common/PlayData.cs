using System;
using UnityEngine;
using Project.OrganizationRegist;
using static Project.Common.WebApiManager;

namespace Project.Common
{
    /// <summary>
    /// The session's state that the screens read and write: account, mode flags, the chosen lesson and its
    /// results. Boot creates it once; it is kept across scene loads.
    /// </summary>
    public partial class PlayData : MonoBehaviour
    {
        public static PlayData Instance { get; private set; }

        /// <summary>Which kind of page a lesson was started from; Non when it was not started from a page top.</summary>
        public enum Category { Non, Quest, Special, Story, Training }

        /// <summary>How the device's account is used; kept as its name in PlayData and the saved accounts.</summary>
        public enum LoginAccountType
        {
            None,
            DedicatedTerminal,
            SharedTerminalPersonal,
            SharedTerminalNoPersonal,
            SharedTerminalPersonalOLD,
        }

        /// <summary>The play mode chosen on the title screen.</summary>
        public enum TttleSelectedPlayMode { Non, GeneralMode }

        public Category isPageTop = Category.Non;
        public LanguageType Language = LanguageType.Japanese;
        /// <summary>The organisation's learning (study home, ResultORG); no code sets it back, and InitOrganization restores it.</summary>
        public bool isOrganization;
        public bool IsEnvisionFlag;
        public bool isGeneralMode;
        public bool isCreateGeneral;
        public TttleSelectedPlayMode isTitleSelectedPlayMode = TttleSelectedPlayMode.Non;
        public ConnectionType isConnectionType = ConnectionType.Local;
        /// <summary>A debug switch: the study map asks the server nothing.</summary>
        public bool isConnectDebug;

        // ---- account ----
        public int DataVersion = 1;
        public int UserID;
        public string UserCode = "";
        public string SessionId = "";
        public string DeviceID = "";
        public string LoginId = "";
        public string OrganizationCode = "";
        public string SaveAccountID = "";
        public string SaveAccountPW = "";
        public bool IsLoginID_PW;
        public bool LoginStatus;
        public string IsLoginAccountType = LoginAccountType.None.ToString();
        public int MailOrganizationID;
        public string MailOrganizationName = "";
        public int TermVer;
        public bool bRegistrationScene;
        public bool isLogOut;
        public bool IsLogOutError;
        public bool isDeviceUnlink;
        public string isQRCodeLoginID = "";
        public QRReaderController.ReadResult isQRReaderControllerReadResult;
        public string EnvisionQRReaderOrganizationName = "";
        public string EnvisionQRReaderAffiliationName = "";
        public AccountLoginResponse accountLoginResponseData;

        // ---- the chosen material, unit and lesson ----
        public int isAffiliationID;
        public string affiliationName = "";
        public int isTeachingMaterialsID;
        public string teachingMaterialName = "";
        public int PlayGameId;
        public GameInfo PlayGameInfo = new GameInfo();
        public int AITalk_SpeechSize = -1;
        public AiTalkGameEndApiRequest AiTalkGameEndApiRequest;

        /// <summary>The lesson content being played.</summary>
        public partial class GameInfo
        {
            public OrganizationLessonListResponse.ContentCase isOrgCase;
            public SmallItem smallItem = new SmallItem();
            public QuestionInfo questionInfo = new QuestionInfo();
        }

        // ---- what the login grants ----
        public bool isIAP;
        public bool IsPaidAccount;
        public bool IsWhisperAccount;
        public bool KJEAcousticModelControlFlag;
        public int PhonemeSendProbability;
        public bool AgeConfirmationFlag;
        public int AgeSetting;
        public bool UseBedrockGuardrail;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>The app's version as a number (1.2.3 is 10203), sent with each login.</summary>
        public static int GetAppVersion()
        {
            int version = 0;
            foreach (string part in Application.version.Split('.'))
            {
                version = version * 100 + int.Parse(part);
            }
            return version;
        }

        /// <summary>Whether the app runs on a Chromebook (Android apps on Chrome OS).</summary>
        public static bool IsChromeBook()
        {
            return SystemInfo.operatingSystem.Contains("Chrome OS");
        }

        /// <summary>The push notification token; empty while the device has none.</summary>
        public static string GetPushToken()
        {
            return "";
        }

        /// <summary>Starts the organisation mode: the home is the study home of the organisation's lessons.</summary>
        public void InitOrganization()
        {
            isOrganization = true;
            isGeneralMode = false;
        }
    }
}
