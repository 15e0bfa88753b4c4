/*
 * Builds the word learning result list: each orgPlayError entry gets a WordLearningResultPanel
 * under the learned container if marked correct, or under the not-learned one otherwise, and the
 * next button runs an optional callback that is null when called from Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WordLearningResult : MonoBehaviour
{
    [SerializeField] private Button _next;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private WordLearningResultPanel _baseContent;
    [SerializeField] private RectTransform _generatingLocationLearnedObject;
    [SerializeField] private RectTransform _generatingLocationNotLearnedObject;

    void Start()
    {
        SetInfo(null);
    }

    public void SetInfo(Action onClick)
    {
        _next.onClick.AddListener(() => onClick?.Invoke());
        foreach (var data in Project.Common.PlayData.Instance.GameResult.orgPlayError)
        {
            var trans = data.crrect == true ? _generatingLocationLearnedObject : _generatingLocationNotLearnedObject;

            var temp = Instantiate(_baseContent);
            temp.SetInfo(data);
            // Parented after creation while keeping world position, so the local scale is set back
            // to 1 afterwards.
            temp.transform.SetParent(trans.transform);
            temp.transform.localScale = new Vector3(1, 1, 1);
        }
    }
}
