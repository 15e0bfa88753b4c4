/*
 * Rebuilds the variation list each time Open runs. It shows the panel, destroys the previous
 * buttons and makes one button per variation from the prefab, marking with a star those that have
 * any medal in the history. A variation's button records it in PlayData and loads PortalModal.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Project.Common.WebApiManager;

namespace Project.Common
{
    /// <summary>The list of a variation content's variations; choosing one opens its start popup (PortalModal).</summary>
    public class StudyHomeVariationList : MonoBehaviour
    {
        [SerializeField] private Text _titleText = default;
        [SerializeField] private Transform _listContent = default;
        [SerializeField] private Button _variationButtonPrefab = default;
        [SerializeField] private Button _closeButton = default;

        private void Start()
        {
            _closeButton.onClick.AddListener(() => gameObject.SetActive(false));
        }

        public void Open(string title, List<OrganizationLessonListResponse.VariationContentList> variations, List<OrganizationLessonListResponse.MedalHistoryList> medalhist)
        {
            gameObject.SetActive(true);
            _titleText.text = title;
            foreach (Transform child in _listContent)
            {
                // Destroy takes effect at the end of the frame, so the old children are still
                // under the list while the new buttons are added.
                Destroy(child.gameObject);
            }
            foreach (OrganizationLessonListResponse.VariationContentList variation in variations)
            {
                Button button = Instantiate(_variationButtonPrefab, _listContent);
                // Each copy is made active, whatever the prefab's own state.
                button.gameObject.SetActive(true);
                // Any medal entry for the variation counts, whatever its value.
                bool hasMedal = medalhist.Any(x => x.contentID == variation.contentID);
                button.GetComponentInChildren<Text>().text = variation.title + (hasMedal ? " ★" : "");
                button.onClick.AddListener(() =>
                {
                    PlayData.Instance.SetPlayGameInfoEnvisionVariation(variation);
                    PlayData.Instance.isPageTopORG = true;
                    SceneChanger.LoadScene(SceneChanger.Scene.PortalModal, SceneChanger.TransType.Loading);
                });
            }
        }
    }
}
