using System;
using System.IO;
using System.Linq;

namespace Project.Common
{
    /// <summary>The support menu's and the subscription's state: the inquiry mail's template, the store's subscription, clearing the account.</summary>
    public partial class PlayData
    {
        /// <summary>Where the in-app purchase stands.</summary>
        public enum IAPRunStatus { non }

        /// <summary>The start of the inquiry mail's body, above the account's details.</summary>
        public readonly string MAIL_TEMPLATE = "お問い合わせ内容をご記入ください。";

        public bool GeneralModeControlFlag;
        public bool isAfterApiErrorCommunicating;

        // ---- the store's subscription (none until the store reports one) ----
        public bool isIAPInitRun;
        public IAPRunStatus isIAPRun = IAPRunStatus.non;
        public string isIAPSignature = "";
        public string isIAPPayload = "";
        /// <summary>The expiry of the store's subscription; null while there is none.</summary>
        public DateTime? m_dateIapExpire;

        /// <summary>Forgets the device's account: the accounts saved on the device and the one in PlayData.</summary>
        public void ResetAccount()
        {
            foreach (UserData userData in UserDataSave.Instance.GetUserDataList().ToList())
            {
                UserDataSave.Instance.DataDelete(userData.UserCode);
            }
            UserID = 0;
            UserCode = "";
            SessionId = "";
            DeviceID = "";
            LoginId = "";
            OrganizationCode = "";
            SaveAccountID = "";
            SaveAccountPW = "";
            IsLoginID_PW = false;
            LoginStatus = false;
            IsLoginAccountType = LoginAccountType.None.ToString();
            MailOrganizationID = 0;
            MailOrganizationName = "";
            accountLoginResponseData = null;
            isQRReaderControllerReadResult = null;
            IsPaidAccount = false;
            isIAP = false;
        }

        /// <summary>Deletes the backups of every unfinished AI conversation.</summary>
        public void AllDeleteBackUpData()
        {
            foreach (string file in Directory.GetFiles(BackUpFolder))
            {
                File.Delete(file);
            }
        }
    }
}
