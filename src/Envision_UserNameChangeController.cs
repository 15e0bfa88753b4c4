/*
 * Shows an editable user name in a popup and redraws its error state every frame. A caller reports
 * bad input through IsInputOver. Update then shows the error text, the error frame sprite and a
 * body 40 units taller, or otherwise the focused or idle sprite at normal size. SetUserName and
 * GetUserName write and read the input field directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class Envision_UserNameChangeController : Envision_PopupController
{
    [SerializeField] private RectTransform _body = default;
    [SerializeField] private InputField _inputField = default;
    [SerializeField] private Image _inputFieldImage = default;
    /// <summary>
    /// Indexed by state: 0 idle, 1 focused, 2 error.
    /// </summary>
    [SerializeField] private Sprite[] _inputfieldSprites = default;
    [SerializeField] private GameObject _errorText = default;

    private bool _isInputOver;
    private readonly Vector2 _normalSize = new Vector2(622, 256);
    private readonly Vector2 _errorSize = new Vector2(622, 296);

    /// <summary>
    /// 入力エラー
    /// </summary>
    public bool IsInputOver
    {
        set
        {
            _isInputOver = value;
        }
    }

    public override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        if (_isInputOver)
        {
            _errorText.SetActive(true);
            _inputFieldImage.sprite = _inputfieldSprites[2];
            _body.sizeDelta = _errorSize;
        }
        else
        {
            if (_inputField.isFocused)
            {
                _errorText.SetActive(false);
                _inputFieldImage.sprite = _inputfieldSprites[1];
                _body.sizeDelta = _normalSize;
            }
            else
            {
                _errorText.SetActive(false);
                _inputFieldImage.sprite = _inputfieldSprites[0];
                _body.sizeDelta = _normalSize;
            }
        }
    }

    /// <summary>
    /// ユーザー名取得
    /// </summary>
    public string GetUserName()
    {
        return _inputField.text;
    }

    /// <summary>
    /// ユーザー名セット
    /// </summary>
    public void SetUserName(string userName)
    {
        // The placeholder also receives the name, so the current name still shows when the field
        // is cleared.
        _inputField.text = userName;
        (_inputField.placeholder as Text).text = userName;
    }
}
