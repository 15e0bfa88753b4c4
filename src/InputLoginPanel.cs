using System.Collections;
using Project.Common;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The login panel of the InputLogin screen: reads a login ID and password, logs in with them, saves the
/// account on the device and goes on where the login leads.
/// </summary>
public class InputLoginPanel : MonoBehaviour
{
    [SerializeField] private InputField _loginIdField = default;
    [SerializeField] private InputField _passwordField = default;
    [SerializeField] private Button _loginButton = default;
    [SerializeField] private Button _backButton = default;

    private bool _isLogin;

    private void Start()
    {
        _loginButton.onClick.AddListener(() => StartCoroutine(Login()));
        _backButton.onClick.AddListener(() => SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading));
    }

    private IEnumerator Login()
    {
        if (_isLogin)
        {
            yield break;
        }
        string loginId = _loginIdField.text;
        string password = _passwordField.text;
        if (string.IsNullOrEmpty(loginId) || string.IsNullOrEmpty(password))
        {
            ApiPopupController.Instance.ShowOkPopup("ログインIDとパスワードを入力してください。", null);
            yield break;
        }
        _isLogin = true;
        PlayData.Instance.accountLoginResponseData = null;
        yield return WebApiManager.Instance.AccountLogin_IDPW(loginId, password);
        if (PlayData.Instance.accountLoginResponseData == null)
        {
            _isLogin = false;
            yield break;
        }
        UserDataSave.Instance.SaveLogin("", password);
        yield return WebApiManager.Instance.GoOnAfterLogin();
    }
}
