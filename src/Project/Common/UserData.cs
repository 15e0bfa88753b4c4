using System;

namespace Project.Common
{
    /// <summary>An account saved on the device, so that the app can log in with it again.</summary>
    [Serializable]
    public class UserData
    {
        public string UserCode = "";
        public string LoginID = "";
        public string Password = "";
        public string OrganizationName = "";
        public string OrganizationCode = "";
        public int OrganizationID;
        public string SessionId = "";
        public string DeviceID = "";
        public string LoginAccountType = "";
        public bool LoginStatus;
        /// <summary>Logged in with an organisation's QR code (no password).</summary>
        public bool IsQR;
    }
}
