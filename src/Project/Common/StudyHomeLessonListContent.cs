/*
 * Fills one content row of a lesson list and wires its tap. SetInfo must run before the row is
 * used, since it stores the content that GetContentsId and IsNext read. It picks the medal from
 * the medal history by content id. The tap either hands the content's variations to the
 * onVariation callback, or records the content in PlayData and loads PortalModal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Project.Common.WebApiManager;

namespace Project.Common
{
    /// <summary>
    /// A content's row in a lesson's list: its number, title, medal and clear mark. Tapping it opens the
    /// content's start popup (PortalModal); a variation content opens its list of variations instead.
    /// </summary>
    public class StudyHomeLessonListContent : MonoBehaviour
    {
        [SerializeField] private Text _numberText = default;
        [SerializeField] private Text _titleText = default;
        [SerializeField] private Image _medalImage = default;
        [SerializeField] private Sprite[] _medalSprites = default;
        [SerializeField] private GameObject _clearMark = default;
        [SerializeField] private GameObject _continuationMark = default;
        [SerializeField] private Button _button = default;

        private OrganizationLessonListResponse.ContentList _content;
        private bool _isCleared;

        public int GetContentsId => _content.contentID;

        /// <summary>A content not yet cleared is one to do next.</summary>
        public bool IsNext()
        {
            return !_isCleared;
        }

        public float GetHeight()
        {
            // The cast needs the row's transform to be a RectTransform.
            return ((RectTransform)transform).rect.height;
        }

        public IEnumerator SetInfo(OrganizationLessonListResponse.ContentList content, List<OrganizationLessonListResponse.MedalHistoryList> medalhist, int index,
            Action<string, List<OrganizationLessonListResponse.VariationContentList>, List<OrganizationLessonListResponse.MedalHistoryList>> onVariation,
            bool isContinuation, bool isCleared)
        {
            _content = content;
            _isCleared = isCleared;
            name = "Content" + content.contentNo;
            _numberText.text = content.contentNo.ToString();
            _titleText.text = content.title;
            OrganizationLessonListResponse.MedalHistoryList medal = medalhist.FirstOrDefault(x => x.contentID == content.contentID);
            _medalImage.gameObject.SetActive(medal != null);
            if (medal != null)
            {
                // Medal 1 picks sprite 0, and the clamp keeps any medal value inside the sprite
                // array: 0 or below maps to the first sprite, and values past the end map to the
                // last. For example, with 4 sprites, medal 5 gives index 3.
                _medalImage.sprite = _medalSprites[Mathf.Clamp(medal.medal - 1, 0, _medalSprites.Length - 1)];
            }
            _clearMark.SetActive(isCleared);
            _continuationMark.SetActive(isContinuation);
            // Clearing the listeners first lets a reused row be set again without the old
            // content's tap also firing.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() =>
            {
                if (content.contentCase == (int)OrganizationLessonListResponse.ContentCase.VARIATION)
                {
                    onVariation(content.title, content.variationContentLists, medalhist);
                    return;
                }
                PlayData.Instance.SetPlayGameInfoEnvision(content);
                PlayData.Instance.isPageTopORG = true;
                SceneChanger.LoadScene(SceneChanger.Scene.PortalModal, SceneChanger.TransType.Loading);
            });
            // Nothing is awaited here; the coroutine form only lets callers yield on it.
            yield break;
        }
    }
}
