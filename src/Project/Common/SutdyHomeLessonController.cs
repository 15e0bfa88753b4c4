/*
 * Builds the lesson page on each SetContent call: one button per lesson with its progress as
 * cleared/total. It also links the lesson list's back and variation callbacks to this page.
 * OpenLesson and CloseLesson swap between the lesson top and the lesson list, and tell the caller
 * through setTabActive whether the tabs should show. SetContent must run before either of them, as
 * both use the stored callback and OpenLesson also uses the stored response.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Project.Common.WebApiManager;

namespace Project.Common
{
    /// <summary>
    /// The study home's lesson page: the unit's lessons, each with how many of its contents are cleared; a
    /// lesson opens its contents' list (SutdyHomeLessonListController). Back from the lessons leads to the
    /// lesson top action (the material list or Title).
    /// </summary>
    public class SutdyHomeLessonController : MonoBehaviour
    {
        [SerializeField] private GameObject _top = default;
        [SerializeField] private Text _unitTitleText = default;
        [SerializeField] private Transform _lessonListContent = default;
        [SerializeField] private Button _lessonButtonPrefab = default;
        [SerializeField] private Button _backButton = default;
        [SerializeField] private SutdyHomeLessonListController _lessonList = default;
        [SerializeField] private StudyHomeVariationList _variationList = default;

        private OrganizationLessonListResponse _response;
        private Action<bool> _setTabActive;

        /// <summary>
        /// Shows the unit's lessons. With isPageTop (back from a lesson), the list of the lesson that holds the
        /// content played last opens again.
        /// </summary>
        public void SetContent(OrganizationLessonListResponse response, UnityAction lessonTop, Action<bool> setTabActive, bool isPageTop)
        {
            _response = response;
            _setTabActive = setTabActive;
            _unitTitleText.text = PlayData.Instance.teachingMaterialName;
            _backButton.onClick.RemoveAllListeners();
            _backButton.onClick.AddListener(lessonTop);
            _lessonList.BackAction = CloseLesson;
            _lessonList.VariationListOpenAction = _variationList.Open;

            foreach (OrganizationLessonListResponse.LessonList lesson in response.lists)
            {
                Button button = Instantiate(_lessonButtonPrefab, _lessonListContent);
                button.gameObject.SetActive(true);
                button.name = "Lesson" + lesson.lessonNo;
                button.transform.Find("Title").GetComponent<Text>().text = lesson.title;
                // The progress text reads cleared over total; for example, 3 of 5 contents gives
                // "3/5".
                button.transform.Find("Progress").GetComponent<Text>().text = string.Format("{0}/{1}", lesson.progressMolecule, lesson.progressDenominator);
                // The lambda captures the loop's own lesson variable, so each button opens its own
                // lesson.
                button.onClick.AddListener(() => OpenLesson(lesson, false));
            }

            if (isPageTop)
            {
                // The content to reopen is the continuation content when its id is above 0, else
                // the content last played. For example, continuationContentsId 0 and a played item
                // id 42 look for 42.
                int contentId = PlayData.Instance.continuationContentsId > 0 ? PlayData.Instance.continuationContentsId : PlayData.Instance.PlayGameInfo.smallItem.id;
                // The first lesson whose contents include that id is opened; if none does, the
                // page stays on the lesson top.
                OrganizationLessonListResponse.LessonList lesson = response.lists.FirstOrDefault(l => l.contens.Any(c => c.contentID == contentId));
                if (lesson != null)
                {
                    OpenLesson(lesson, true);
                }
            }
        }

        private void OpenLesson(OrganizationLessonListResponse.LessonList lesson, bool isContinue)
        {
            // The lesson and its title are stored in PlayData before the list is filled.
            PlayData.Instance.isOrganizationLessonLists = lesson;
            PlayData.Instance.unitName = lesson.title;
            _top.SetActive(false);
            _lessonList.gameObject.SetActive(true);
            _setTabActive(false);
            // isContinue passes on whether the list was opened by the return to the page top.
            StartCoroutine(_lessonList.SetInfo(lesson.title, PlayData.Instance.teachingMaterialName, lesson.contens, _response.medalHistoryLists, isContinue));
        }

        private void CloseLesson()
        {
            _lessonList.gameObject.SetActive(false);
            _top.SetActive(true);
            _setTabActive(true);
        }
    }
}
