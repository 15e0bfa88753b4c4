/*
 * Drives a popup for editing up to three account fields: user name, student code and nickname.
 * Which rows appear and how tall the popup is depend on the login-response flags. SetValue fills
 * the input fields, shows or hides each row, counts the shown rows to pick a body height from
 * settingNums, and attaches a character filter to the student-code field. Callers report problems
 * through the IsInputOver* and IsNG* setters. Update reads those flags every frame to switch each
 * row's error text and frame sprite, and ErrorSize grows the body once to make room for an error
 * line.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Project.Common;
using UnityEngine.UI;

public class Envision_StudentCodeChangeController : Envision_PopupController
{
    /// <summary>
    /// Body whose sizeDelta.y is set from settingNums by the layout code and later grown by
    /// ErrorSize.
    /// </summary>
    [SerializeField] private RectTransform _bodyRect = default;
    [SerializeField] private GameObject _inputAreaUseName = default;
    [SerializeField] private GameObject _inputAreaStudentCode = default;
    [SerializeField] private GameObject _inputAreaNickName = default;

    [SerializeField] private InputField _inputFieldUserName = default;
    [SerializeField] private InputField _inputFieldStudentCode = default;
    [SerializeField] private InputField _inputFieldNickName = default;
    [SerializeField] private GameObject _errorTextUserName = default;
    [SerializeField] private GameObject _errorTextStudentCode = default;
    [SerializeField] private GameObject _errorTextNickName = default;

    [SerializeField] private Image _inputFieldImageUserName = default;
    [SerializeField] private Image _inputFieldImageStudentCode = default;
    [SerializeField] private Image _inputFieldImageNickName = default;
    /// <summary>
    /// Frame sprites are indexed by state in Update: 0 idle, 1 focused, 2 error, so at least three
    /// entries are needed.
    /// </summary>
    [SerializeField] private Sprite[] _inputfieldSprites = default;

    [SerializeField] private Text _userNameTitleText = default;
    [SerializeField] private Text _errorTextUserNameText = default;
    [SerializeField] private Text _errorTextStudentCodeText = default;
    [SerializeField] private Text _errorTextNickNameText = default;

    /// <summary>
    /// These are set through the write-only IsInputOver* properties. In Update an input-over flag
    /// takes priority over the matching NG flag for the same row.
    /// </summary>
    private bool _isInputOverUserName;
    private bool _isInputOverStudentCode;
    private bool _isInputOverNickName;
    private bool _isNGUserName;
    private bool _isNGStudentCode;
    private bool _isNGNickName;
    /// <summary>
    /// Holds the number of shown rows minus one and is used as the index into settingNums. It
    /// starts at -1 so that the first shown row maps to index 0.
    /// </summary>
    int settingNum = -1;
    /// <summary>
    /// Body heights for one, two and three shown rows.
    /// </summary>
    int[] settingNums = new int[] { 328, 525, 720 };
    /// <summary>
    /// Extra height that ErrorSize adds when a row first shows an error.
    /// </summary>
    int settingErrorSize = 40;

    /// <summary>
    /// ErrorSize latches this flag so the extra height is added at most once; nothing in this class
    /// clears it.
    /// </summary>
    private bool isError = default;

    /// <summary>
    /// ユーザー名テキスト
    /// </summary>
    public string InputFieldUserNameText
    {
        get
        {
            return _inputFieldUserName.text;
        }
    }

    /// <summary>
    /// 生徒コードテキスト
    /// </summary>
    public string InputFieldStudentCode
    {
        get
        {
            return _inputFieldStudentCode.text;
        }
    }

    /// <summary>
    /// ニックネームテキスト
    /// </summary>
    public string InputFieldNickName
    {
        get
        {
            return _inputFieldNickName.text;
        }
    }

    /// <summary>
    /// ユーザー名の入力エラー
    /// </summary>
    public bool IsInputOverUserName
    {
        // Write-only. The value is read only by Update, so the error appears on the next frame.
        set
        {
            _isInputOverUserName = value;
        }
    }

    /// <summary>
    /// 生徒コードの入力エラー
    /// </summary>
    public bool IsInputOverStudentCode
    {
        set
        {
            _isInputOverStudentCode = value;
        }
    }

    /// <summary>
    /// ニックネームの入力エラー
    /// </summary>
    public bool IsInputOverNickName
    {
        set
        {
            _isInputOverNickName = value;
        }
    }

    /// <summary>
    /// Marks the user name as rejected by the NG-word check. Update shows the localized NG-word
    /// message only when no input-over error is set for the same row.
    /// </summary>
    public bool IsNGUserName
    {
        set
        {
            _isNGUserName = value;
        }
        get
        {
            return _isNGUserName;
        }
    }

    public bool IsNGStudentCode
    {
        set
        {
            _isNGStudentCode = value;
        }
        get
        {
            return _isNGStudentCode;
        }
    }

    public bool IsNGNickName
    {
        set
        {
            _isNGNickName = value;
        }
        get
        {
            return _isNGNickName;
        }
    }

    /// <summary>
    /// The order of steps matters. The texts are written first, then exactly one of the local
    /// layout functions shows the rows and sets the height from the shown-row count, and finally
    /// the filter is hooked. A null userName hides the user-name row in both layouts.
    /// </summary>
    public void SetValue(string userName, string studentCode, string nickName,bool isCompulsion = false)
    {
        // Normal layout: the student-code and nickname rows follow the isStudentCode and
        // isNickName flags and ignore the values passed in. Example: with userName given,
        // isStudentCode true and isNickName false, settingNum goes -1, 0, 1 and the height becomes
        // 525.
        void SetBodySize()
        {
            var _bodySize = _bodyRect.sizeDelta;

            if (userName != null)
            {
                _inputAreaUseName.SetActive(true);

                // When the user name is the only row, its title shows the length-limit text
                // instead of the plain label. Update uses the same test to pick the matching error
                // message.
                if (PlayData.Instance.accountLoginResponseData.isStudentCode == false && PlayData.Instance.accountLoginResponseData.isNickName == false)
                {
                    _userNameTitleText.text = "10文字以内";
                }
                else
                {
                    _userNameTitleText.text = "ユーザー名";
                }

                settingNum++;
            }
            else
            {
                _inputAreaUseName.SetActive(false);
            }

            if (PlayData.Instance.accountLoginResponseData.isStudentCode)
            {
                _inputAreaStudentCode.SetActive(true);
                settingNum++;
            }
            else
            {
                _inputAreaStudentCode.SetActive(false);
            }
            if (PlayData.Instance.accountLoginResponseData.isNickName)
            {
                _inputAreaNickName.SetActive(true);
                settingNum++;
            }
            else
            {
                _inputAreaNickName.SetActive(false);
            }

            _bodySize.y = settingNums[settingNum];
            _bodyRect.sizeDelta = _bodySize;
        }

        // Forced layout: a student-code or nickname row appears only when its *Input flag is set
        // and the value passed for it is null, so only missing values are asked for. The user-name
        // title is left unchanged here.
        void SetBodySizeCompulsion()
        {
            var _bodySize = _bodyRect.sizeDelta;

            if (userName != null)
            {
                _inputAreaUseName.SetActive(true);
                settingNum++;
            }
            else
            {
                _inputAreaUseName.SetActive(false);
            }
            
            if (PlayData.Instance.accountLoginResponseData.isStudentCodeInput && studentCode == null)
            {
                _inputAreaStudentCode.SetActive(true);
                settingNum++;
            }
            else
            {
                _inputAreaStudentCode.SetActive(false);
            }
            if (PlayData.Instance.accountLoginResponseData.isNickNameInput && nickName == null)
            {
                _inputAreaNickName.SetActive(true);
                settingNum++;
            }
            else
            {
                _inputAreaNickName.SetActive(false);
            }

            _bodySize.y = settingNums[settingNum];
            _bodyRect.sizeDelta = _bodySize;
        }

        _inputFieldUserName.text = userName;
        _inputFieldStudentCode.text = studentCode;
        _inputFieldNickName.text = nickName;

        if (isCompulsion == false)
        {
            SetBodySize();
        }
        else
        {
            SetBodySizeCompulsion();
        }

        // In this class only the student-code field gets a filter; the user-name and nickname
        // fields get none here.
        _inputFieldStudentCode.onValidateInput += OnValidateInput;
    }

    /// <summary>
    /// ポップアップサイズ
    /// </summary>
    public void DebugSizeChange(bool isDebugOn, int index)
    {
        if (isDebugOn == false)
        {
            return;
        }

        var _bodySize = _bodyRect.sizeDelta;

        // Previews the four row combinations without reading the login flags: 0 shows neither row,
        // 1 student code only, 2 nickname only, 3 both. Cases 1 and 2 share the two-row height.
        // The user-name row is left as it is, and any other index keeps the current height.
        switch (index)
        {
            case 0:
                _inputAreaStudentCode.SetActive(false);
                _inputAreaNickName.SetActive(false);
                _bodySize.y = settingNums[0];
                break;
            case 1:
                _inputAreaStudentCode.SetActive(true);
                _inputAreaNickName.SetActive(false);
                _bodySize.y = settingNums[1];
                break;
            case 2:
                _inputAreaStudentCode.SetActive(false);
                _inputAreaNickName.SetActive(true);
                _bodySize.y = settingNums[1];
                break;
            case 3:
                _inputAreaStudentCode.SetActive(true);
                _inputAreaNickName.SetActive(true);
                _bodySize.y = settingNums[2];
                break;
        }

        _bodyRect.sizeDelta = _bodySize;
    }

    /// <summary>
    /// 文字制限
    /// </summary>
    private char OnValidateInput(string text, int index, char addedChar)
    {
        Debug.LogWarning(string.Format("入力:{0}", addedChar));
        // This first test removes symbols and spaces but still lets any Unicode letter or digit
        // through, such as full-width or kana characters, so the ASCII checks below are still
        // needed. Returning '\0' makes the InputField drop the typed character.
        if (!char.IsLetterOrDigit(addedChar))
        {
            Debug.LogWarning(string.Format("削除:{0}", addedChar));
            return '\0';
        }

        // 半角数字、半角英字以外は削除
        string inputValue = addedChar.ToString();
        // Example: a full-width digit passes IsLetterOrDigit but matches none of the three ASCII
        // patterns, so it is removed.
        if (!Regex.IsMatch(inputValue, "[0-9]") &&
            !Regex.IsMatch(inputValue, "[a-z]") &&
            !Regex.IsMatch(inputValue, "[A-Z]"))
        {
            Debug.LogWarning(string.Format("削除:{0}", addedChar));
            return '\0';
        }

        return addedChar;
    }

    /// <summary>
    /// エラー文
    /// </summary>
    public void Update()
    {
        // Each of the three blocks below applies the same priority for its row: input-over error
        // first, then NG-word error, then the focused or idle frame. Everything is recomputed
        // every frame from the flags, so clearing a flag restores the normal look on the next
        // frame. The height added by ErrorSize stays.
        if (_isInputOverUserName)
        {
            _errorTextUserName.SetActive(true);
            _inputFieldImageUserName.sprite = _inputfieldSprites[2];
            ErrorSize();
            // Uses the same single-row test as the title in SetBodySize, so the error text matches
            // the length-limit title.
            if (PlayData.Instance.accountLoginResponseData.isStudentCode == false && PlayData.Instance.accountLoginResponseData.isNickName == false)
            {
                _errorTextUserNameText.text = "※10文字以内にしてください";
            }
            else
            {
                _errorTextUserNameText.text = "※正しく入力してください";
            }
        }
        else if (_isNGUserName)
        {
            _errorTextUserName.SetActive(true);
            _inputFieldImageUserName.sprite = _inputfieldSprites[2];
            ErrorSize();
            _errorTextUserNameText.text = "※" + MultilingualString.GetString(MultilingualString.StringType.error_auth_ngword);
        }
        else
        {
            if (_inputFieldUserName.isFocused)
            {
                _errorTextUserName.SetActive(false);
                _inputFieldImageUserName.sprite = _inputfieldSprites[1];
            }
            else
            {
                _errorTextUserName.SetActive(false);
                _inputFieldImageUserName.sprite = _inputfieldSprites[0];
            }
        }

        if (_isInputOverStudentCode)
        {
            _errorTextStudentCode.SetActive(true);
            _inputFieldImageStudentCode.sprite = _inputfieldSprites[2];
            ErrorSize();
            _errorTextStudentCodeText.text = "※正しく入力してください";
        }
        else if (_isNGStudentCode)
        {
            _errorTextStudentCode.SetActive(true);
            _inputFieldImageStudentCode.sprite = _inputfieldSprites[2];
            ErrorSize();
            _errorTextStudentCodeText.text = "※" + MultilingualString.GetString(MultilingualString.StringType.error_auth_ngword);
        }
        else
        {
            if (_inputFieldStudentCode.isFocused)
            {
                _errorTextStudentCode.SetActive(false);
                _inputFieldImageStudentCode.sprite = _inputfieldSprites[1];
            }
            else
            {
                _errorTextStudentCode.SetActive(false);
                _inputFieldImageStudentCode.sprite = _inputfieldSprites[0];
            }
        }

        if (_isInputOverNickName)
        {
            _errorTextNickName.SetActive(true);
            _inputFieldImageNickName.sprite = _inputfieldSprites[2];
            ErrorSize();
            _errorTextNickNameText.text = "※正しく入力してください";
        }
        else if (_isNGNickName)
        {
            _errorTextNickName.SetActive(true);
            _inputFieldImageNickName.sprite = _inputfieldSprites[2];
            ErrorSize();
            _errorTextNickNameText.text = "※" + MultilingualString.GetString(MultilingualString.StringType.error_auth_ngword);
        }
        else
        {
            if (_inputFieldNickName.isFocused)
            {
                _errorTextNickName.SetActive(false);
                _inputFieldImageNickName.sprite = _inputfieldSprites[1];
            }
            else
            {
                _errorTextNickName.SetActive(false);
                _inputFieldImageNickName.sprite = _inputfieldSprites[0];
            }
        }
    }

    /// <summary>
    /// エラー文表示時のポップアップのサイズ変更
    /// </summary>
    private void ErrorSize()
    {
        // Example: a body at 525 grows to 565 on the first error. Later calls from any row change
        // nothing because isError is already true.
        if (isError == false)
        {
            var _bodySize = _bodyRect.sizeDelta;
            _bodySize.y = _bodySize.y + settingErrorSize;
            _bodyRect.sizeDelta = _bodySize;
            isError = true;
        }
    }
}
