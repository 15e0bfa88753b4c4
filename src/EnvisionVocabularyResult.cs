/*
 * Fills a scroll list with one VocabularyEnvisionResultPanel per entry in the game result's
 * orgPlayError and wires the next button to an optional callback; Start passes null, so the button
 * then does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EnvisionVocabularyResult : MonoBehaviour
{
    [SerializeField] private Button _next;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private VocabularyEnvisionResultPanel _baseContent;

    void Start()
    {
        SetInfo(null);
    }

    public void SetInfo(Action onClick)
    {
        _next.onClick.AddListener(() => onClick?.Invoke());
        foreach (var answerData in Project.Common.PlayData.Instance.GameResult.orgPlayError)
        {
            var temp = Instantiate(_baseContent, _scrollRect.content);
            temp.SetInfo(answerData);
        }
    }
}
