/*
 * Collects a user name in a popup. OK stays disabled until the input field has text, a random
 * button fills the field from a fixed list, and pressing OK copies the field into Nickname. This
 * OK listener is added after the base one, so it runs second within the same click.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ユーザー登録ポップアップクラス
/// </summary>
public class Envision_PopupHomeUserRegistration : Envision_PopupController
{
    /// <summary>
    /// ユーザー名入力欄
    /// </summary>
    [SerializeField]
    private InputField m_usernameInputfield;

    /// <summary>
    /// ランダムボタン
    /// </summary>
    [SerializeField]
    private Button m_randomButton;
    private string m_nickname;

    /// <summary>
    /// ユーザー名
    /// </summary>
    public string Nickname
    {
        get { return m_nickname; }
    }

    /// <summary>
    /// Start
    /// </summary>
    override public void Start()
    {
        base.Start();
        m_okButton.onClick.AddListener(OkButton_OnClick);
        m_randomButton.onClick.AddListener(RandomButton_OnClick);
        m_usernameInputfield.onValueChanged.AddListener(InputField_OnValueChanged);
        // Starts disabled because the field's value-changed event fires only on later edits.
        m_okButton.interactable = false;
    }

    /// <summary>
    /// ユーザー名入力時のイベント
    /// </summary>
    private void InputField_OnValueChanged(string value)
    {
        var isInteractable = true;

        // Reads the field rather than the argument; whitespace-only text still enables OK.
        if (string.IsNullOrEmpty(m_usernameInputfield.text))
        {
            isInteractable = false;
        }

        m_okButton.interactable = isInteractable;
    }

    /// <summary>
    /// Okを押した時のイベント
    /// </summary>
    private void OkButton_OnClick()
    {
        // By now the base coroutine has run up to its first yield; when a close animation plays,
        // the OK action runs frames later and sees this nickname.
        m_nickname = m_usernameInputfield.text;
    }

    /// <summary>
    /// ランダム生成ボタンを押した時
    /// </summary>
    public void RandomButton_OnClick()
    {
        Debug.Log("Random押下");
        // Range with int bounds excludes the maximum, so indexes 0 to 19 cover all twenty names;
        // setting the text also fires onValueChanged and enables OK.
        m_usernameInputfield.text = randomNameList[Random.Range(0, 20)];
    }

    private string[] randomNameList = { "ジェイコブ", "ソフィア", "メイソン", "エマ", "イーサン", "イザベラ", "ノア", "オリビア", "ウィリアム", "アヴァ", "リアム", "エミリー", "ジェイデン", "アビゲイル", "マイケル", "ミア", "アレクサンダー", "マディソン", "エイデン", "エリザベス" };
}
