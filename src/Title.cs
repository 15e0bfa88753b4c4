using System.Collections;
using Project.Common;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Root of the Title scene: logs in with the account saved on the device and goes on where that leads;
/// without one, leads to the two ways in, the organisation's QR code and the login ID and password.
/// </summary>
public class Title : MonoBehaviour
{
    [SerializeField] private Button _qrLoginButton = default;
    [SerializeField] private Button _idPasswordLoginButton = default;

    private void Start()
    {
        // The ways in are the organisation's: its mode (the study home, the lessons' start and end) starts here.
        PlayData.Instance.InitOrganization();
        _qrLoginButton.onClick.AddListener(() => SceneChanger.LoadScene(SceneChanger.Scene.OrganizationRegistTitle, SceneChanger.TransType.Loading));
        _idPasswordLoginButton.onClick.AddListener(() => SceneChanger.LoadScene(SceneChanger.Scene.InputLogin, SceneChanger.TransType.Loading));
        if (!UserDataSave.Instance.IsAccountCountNone())
        {
            StartCoroutine(LoginWithSavedAccount());
        }
    }

    /// <summary>Restores the latest saved account into PlayData, as the logout does it, and logs in with it.</summary>
    private IEnumerator LoginWithSavedAccount()
    {
        UserData account = UserDataSave.Instance.GetUserDataList()[0];
        PlayData playData = PlayData.Instance;
        playData.LoginId = account.IsQR ? account.LoginID : "";
        playData.OrganizationCode = account.OrganizationCode;
        playData.SaveAccountID = account.UserCode;
        playData.SaveAccountPW = account.Password;
        playData.UserCode = account.UserCode;
        playData.LoginStatus = account.LoginStatus;
        playData.IsLoginAccountType = account.LoginAccountType;
        playData.MailOrganizationName = account.OrganizationName;
        playData.MailOrganizationID = account.OrganizationID;
        playData.SessionId = account.SessionId;
        playData.DeviceID = account.DeviceID;
        playData.accountLoginResponseData = null;
        if (account.IsQR)
        {
            yield return WebApiManager.Instance.AccountLogin_QR(account.OrganizationCode, account.LoginID);
        }
        else
        {
            yield return WebApiManager.Instance.AccountLogin_IDPW(account.UserCode, account.Password);
        }
        if (playData.accountLoginResponseData != null)
        {
            yield return WebApiManager.Instance.GoOnAfterLogin();
        }
    }
}
