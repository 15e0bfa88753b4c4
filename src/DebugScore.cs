/*
 * Debug panel holding three score overrides and a hidden-choice flag on PlayData. Start wires the
 * three sliders, the toggle and the close button. It then sets the three debug scores to 100, the
 * flag to false and the answer count to 0, and only after that assigns the sliders. Each slider
 * handler shows the value times 100, truncated, and stores the value truncated to two decimals.
 * Closing only destroys the panel, so every stored value stays in effect afterwards.
 */
using UnityEngine;
using Project.Common;
using UnityEngine.UI;
using System;

/// <summary>
/// Debug panel whose slider values replace the Julius scores whenever the debug answer count is not
/// -1; opening it turns that path on (count 0).
/// </summary>
public class DebugScore : MonoBehaviour
{
    /// <summary>
    /// スコアのスライダー
    /// </summary>
    [SerializeField] Slider m_pronunciationSlider;
    [SerializeField] Slider m_impressionSlider;
    [SerializeField] Slider m_fluencySlider;
    /// <summary>
    /// Feeds PlayData.DebugHiddenChoice through HiddenChoice_OnValueChanged.
    /// </summary>
    [SerializeField] Toggle m_hiddenChoice;


    /// <summary>
    /// 閉じるボタン
    /// </summary>
    [SerializeField] Button m_closeButton;

    /// <summary>
    /// The listeners are added before any value is assigned, so the assignments below reach the
    /// handlers.
    /// </summary>
    void Start()
    {
        // スライダのイベント登録
        m_pronunciationSlider.onValueChanged.AddListener((value) => { PronunciationSlider_OnValueChanged(value); });
        m_impressionSlider.onValueChanged.AddListener((value) => { ImpressionSlider_OnValueChanged(value); });
        m_fluencySlider.onValueChanged.AddListener((value) => { FluencySlider_OnValueChanged(value); });

        m_hiddenChoice.onValueChanged.AddListener((value) => { HiddenChoice_OnValueChanged(value); });
        
        m_closeButton.onClick.AddListener(()=> { CloseButton_OnClick(); });

        // These PlayData values are set before the sliders are assigned. When an assignment
        // changes a slider, Unity clamps it to the slider's range and fires its handler, which
        // overwrites the stored 100 with the slider's own value.
        PlayData.Instance.DebugPronunciation = 100.0f;
        PlayData.Instance.DebugImpression = 100.0f;
        PlayData.Instance.DebugFluency = 100.0f;
        PlayData.Instance.DebugHiddenChoice = false;
        PlayData.Instance.isDebugSayItAnswerCount = 0;
        // This fires HiddenChoice_OnValueChanged only if the toggle was on; PlayData is already
        // false either way.
        m_hiddenChoice.isOn = false;
        // スライダー初期化
        m_pronunciationSlider.value = PlayData.Instance.DebugPronunciation;
        m_impressionSlider.value = PlayData.Instance.DebugImpression;
        m_fluencySlider.value = PlayData.Instance.DebugFluency;

        // テキストのエフェクト適応
        var texts = transform.GetComponentsInChildren<Text>(true);
        foreach (var text in texts)
        {
            var outline = text.gameObject.AddComponent<Outline>();
            outline.effectColor = text.color;
            outline.effectDistance = new Vector2(0.5f, -0.5f);
        }
    }

    /// <summary>
    /// 発音スライダ変動時処理
    /// </summary>
    public void PronunciationSlider_OnValueChanged(float value)
    {
        // スライダー値を変動
        m_pronunciationSlider.transform.Find("ValueText").GetComponent<Text>().text = Math.Truncate((double)value * (double)100).ToString();
        // A value of 0.8567 becomes 85.67, which truncates to 85, so the label shows 85 and 0.85
        // is stored. Truncation always rounds toward zero, never up.
        PlayData.Instance.DebugPronunciation = (float)(Math.Truncate((double)value * (double)100) / (double)100);
    }

    /// <summary>
    /// 印象スライダ変動時処理
    /// </summary>
    public void ImpressionSlider_OnValueChanged(float value)
    {
        // スライダー値を変動
        m_impressionSlider.transform.Find("ValueText").GetComponent<Text>().text = Math.Truncate((double)value * (double)100).ToString();
        // Uses the same truncation as the pronunciation slider: label at value times 100, stored
        // value at two decimals.
        PlayData.Instance.DebugImpression = (float)(Math.Truncate((double)value * (double)100) / (double)100);
    }

    /// <summary>
    /// 流ちょうスライダ変動時処理
    /// </summary>
    public void FluencySlider_OnValueChanged(float value)
    {
        // スライダー値を変動
        m_fluencySlider.transform.Find("ValueText").GetComponent<Text>().text = Math.Truncate((double)value * (double)100).ToString();
        // Uses the same truncation as the other two sliders.
        PlayData.Instance.DebugFluency = (float)(Math.Truncate((double)value * (double)100) / (double)100);
    }

    public void HiddenChoice_OnValueChanged(bool value)
    {
        // Stored directly; nothing else in this panel reads the toggle.
        PlayData.Instance.DebugHiddenChoice = value;
    }

    /// <summary>
    /// closeボタンの処理
    /// </summary>
    public void CloseButton_OnClick()
    {
        // The debug scores and the answer count of 0 are left set, so scoring keeps using the
        // overrides after the panel is gone.
        Destroy(gameObject);
    }
}
