/*
 * Runs a popup with a code field and a nickname field, each framed by an Image whose sprite marks
 * its state. Any edit to a field resets its frame to sprite 0. `SetErrorCode` and
 * `SetErrorNickname` switch the frame to sprite 1, so an error mark stays until the user next
 * types in that field. The getters hand back the fields' raw text.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrganizationUserInputPopUp : Envision_PopupController
{
    [SerializeField] private RectTransform _body = default;
    [SerializeField] private InputField _inputCodeField = default;
    [SerializeField] private Image _inputCodeFieldImage = default;
    [SerializeField] private InputField _inputNicknameField = default;
    [SerializeField] private Image _inputNicknameFieldImage = default;
    /// <summary>
    /// Index 0 is the normal frame and index 1 the error frame, so the array needs at least two
    /// entries.
    /// </summary>
    [SerializeField] private Sprite[] _inputfieldSprites = default;
    [SerializeField] private GameObject[] _errorTexts = default;

    private bool _isInputOver;
    public bool IsInputOver { set => _isInputOver = value; }

    public override void Start()
    {
        // The base popup setup runs before the field listeners are added.
        base.Start();
        _inputCodeField.onValueChanged.AddListener((string value) =>
        {
            Debug.LogWarning("入力:" + value);
            _inputCodeFieldImage.sprite = _inputfieldSprites[0];
        });

        _inputNicknameField.onValueChanged.AddListener((string value) =>
        {
            _inputNicknameFieldImage.sprite = _inputfieldSprites[0];
        });
    }

    public string GetCode()
    {
        // No trimming or checking happens here. An empty field gives an empty string.
        return _inputCodeField.text;
    }

    public string GetNickname()
    {
        return _inputNicknameField.text;
    }

    public void SetErrorCode()
    {
        _inputCodeFieldImage.sprite = _inputfieldSprites[1];
    }

    public void SetErrorNickname()
    {
        _inputNicknameFieldImage.sprite = _inputfieldSprites[1];
    }
}
