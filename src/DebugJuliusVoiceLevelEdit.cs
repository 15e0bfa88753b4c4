/*
 * Debug panel for editing the two Julius level values stored on PlayData as integers. Init stores
 * the close callback, runs the open callback, wires the close button, fills both input fields from
 * PlayData and outlines every child Text. The two OnValueChanged handlers parse the fields back
 * into PlayData. Closing runs the stored callback and then destroys the panel, so the close button
 * does nothing until Init has run.
 */
using UnityEngine;
using Project.Common;
using UnityEngine.UI;
using System;

public class DebugJuliusVoiceLevelEdit : MonoBehaviour
{
    /// <summary>
    /// LV・ZCの入力欄
    /// </summary>
    [SerializeField] InputField m_lvInputField;
    /// <summary>
    /// Both handlers read their field with int.Parse, so the text must be a plain integer when they
    /// run; an empty or non-numeric field throws a FormatException.
    /// </summary>
    [SerializeField] InputField m_zcInputField;

    /// <summary>
    /// 閉じるボタン
    /// </summary>
    [SerializeField] Button m_closeButton;

    /// <summary>
    /// 閉じる時のコールバック
    /// </summary>
    Action Close_callback = null;

    /// <summary>
    /// Int16.MaxValue, so LV is held in the range 0 to 32767.
    /// </summary>
    const int MAX_LV_VALUE = Int16.MaxValue; // LV最大値

    const int LV_VALUE = 2; // デフォルトLV値

    const int ZC_VALUE = 4; // デフォルトZC値

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init(System.Action open_callback, System.Action close_callback)
    {
        // Kept for CloseButton_OnClick, which checks it for null, so passing null is allowed.
        Close_callback = close_callback;

        if (open_callback != null)
            open_callback();

        // ボタンのイベント登録
        m_closeButton.onClick.AddListener(() => { CloseButton_OnClick(); });

        Debug.Log(m_lvInputField.text == null);
        Debug.Log(PlayData.Instance.DebugJuliusSoundLv);
        Debug.Log(m_zcInputField.text == null);
        Debug.Log(PlayData.Instance.DebugJuliusSoundZc);

        // 入力欄初期化
        m_lvInputField.text = PlayData.Instance.DebugJuliusSoundLv.ToString();
        m_zcInputField.text = PlayData.Instance.DebugJuliusSoundZc.ToString();

        // テキストのエフェクト適応
        var texts = transform.GetComponentsInChildren<Text>(true);
        // The true argument includes inactive children, and each Text gets an Outline in its own
        // colour offset half a unit right and down, which thickens the glyphs.
        foreach (var text in texts)
        {
            var outline = text.gameObject.AddComponent<Outline>();
            outline.effectColor = text.color;
            outline.effectDistance = new Vector2(0.5f, -0.5f);
        }
    }

    /// <summary>
    /// LVポイントスライダ変動時処理
    /// </summary>
    public void LVPointSlider_OnValueChanged()
    {
        // The text '40000' is clamped to 32767 and '-5' to 0. The clamped value is stored and also
        // written back, so the field shows what was saved.
        int intValue = Mathf.Clamp(int.Parse(m_lvInputField.text), 0, MAX_LV_VALUE); 
		PlayData.Instance.DebugJuliusSoundLv = intValue;
        m_lvInputField.text = intValue.ToString(); // 値を表示 // スライダーを調整中、数値をいれてエンター押すと末端の値(下から3つ目)がランダムに変わるのを防止	
    }

    /// <summary>
    /// ZCポイントスライダ変動時処理
    /// </summary>
    public void ZCPointSlider_OnValueChanged()
    {
        // Unlike LV, the parsed ZC value is stored as it is, with no range limit, and the field is
        // left as typed.
        PlayData.Instance.DebugJuliusSoundZc = int.Parse(m_zcInputField.text); // 値を表示
    }

    /// <summary>
    /// closeボタンの処理
    /// </summary>
    public void CloseButton_OnClick()
    {

        if (Close_callback != null)
            Close_callback();

        // The callback runs first, while the panel still exists; Destroy takes effect at the end
        // of the frame.
        Destroy(gameObject);
    }
}
