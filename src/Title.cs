using Project.Common;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Root of the Title scene: leads to the two ways in, the organisation's QR code and the login ID and password.
/// </summary>
public class Title : MonoBehaviour
{
    [SerializeField] private Button _qrLoginButton = default;
    [SerializeField] private Button _idPasswordLoginButton = default;

    private void Start()
    {
        _qrLoginButton.onClick.AddListener(() => SceneChanger.LoadScene(SceneChanger.Scene.OrganizationRegistTitle, SceneChanger.TransType.Loading));
        _idPasswordLoginButton.onClick.AddListener(() => SceneChanger.LoadScene(SceneChanger.Scene.InputLogin, SceneChanger.TransType.Loading));
    }
}
