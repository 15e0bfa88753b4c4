using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The accounts saved on the device (UserData.json under persistentDataPath), the latest first.
    /// </summary>
    public class UserDataSave
    {
        [Serializable]
        public class UserDataList
        {
            public List<UserData> list = new List<UserData>();
        }

        private static UserDataSave m_instance;

        /// <summary>The saved accounts of this device's data folder.</summary>
        public static UserDataSave Instance
        {
            get
            {
                if (m_instance == null || m_instance.m_path != FilePath)
                {
                    m_instance = new UserDataSave();
                }
                return m_instance;
            }
        }

        private static string FilePath => Path.Combine(Application.persistentDataPath, "UserData.json");

        private readonly string m_path = FilePath;
        private UserDataList m_data;

        private UserDataSave()
        {
            m_data = File.Exists(m_path) ? JsonUtility.FromJson<UserDataList>(File.ReadAllText(m_path)) : new UserDataList();
        }

        /// <summary>Puts the account first in the list, replacing the saved one of the same user code.</summary>
        public void SetUserData(UserData userData, bool isQR)
        {
            userData.IsQR = isQR;
            m_data.list.RemoveAll(x => x.UserCode == userData.UserCode);
            m_data.list.Insert(0, userData);
        }

        /// <summary>Saves the account just logged in (the login's reply and PlayData), as the registration does.</summary>
        public void SaveLogin(string loginId, string password)
        {
            WebApiManager.AccountLoginResponse response = PlayData.Instance.accountLoginResponseData;
            var userData = new UserData
            {
                UserCode = response.userCode,
                LoginStatus = response.accountType == 3,
                LoginID = loginId,
                Password = password,
                OrganizationName = response.organizationName,
                OrganizationCode = PlayData.Instance.OrganizationCode,
                OrganizationID = response.organizationID,
                SessionId = response.sessionId,
                DeviceID = response.devId,
                LoginAccountType = PlayData.Instance.IsLoginAccountType,
            };
            SetUserData(userData, string.IsNullOrEmpty(password));
            SaveData(GetUserData());
        }

        public UserDataList GetUserData()
        {
            return m_data;
        }

        public List<UserData> GetUserDataList()
        {
            return m_data.list;
        }

        /// <summary>Writes the accounts to the device.</summary>
        public void SaveData(UserDataList data)
        {
            m_data = data;
            File.WriteAllText(m_path, JsonUtility.ToJson(data));
        }

        /// <summary>Saves the current session ID to the account of that user code, if it is saved.</summary>
        public void SessionIdChange(string userCode)
        {
            UserData userData = m_data.list.Find(x => x.UserCode == userCode);
            if (userData != null)
            {
                userData.SessionId = PlayData.Instance.SessionId;
                SaveData(m_data);
            }
        }

        public void DataDelete(string userCode)
        {
            m_data.list.RemoveAll(x => x.UserCode == userCode);
            SaveData(m_data);
        }

        public bool IsAccountCountNone()
        {
            return m_data.list.Count == 0;
        }
    }
}
