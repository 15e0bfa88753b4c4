using System;
using System.Collections;
using Project.StudyHome;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The study home's my page: the learner's user code, student code and nickname from the server, the
    /// support menu and the way into the vocabulary book.
    /// </summary>
    public class SutdyHomeMyPageController : MonoBehaviour
    {
        [SerializeField] private GameObject _top = default;
        [SerializeField] private Text _userCodeText = default;
        [SerializeField] private Text _studentCodeText = default;
        [SerializeField] private Text _nickNameText = default;
        [SerializeField] private Button _supportButton = default;
        [SerializeField] private Button _vocabularyBookButton = default;

        private Action<bool> _changeTabAction;

        private void Start()
        {
            _supportButton.onClick.AddListener(() => PopupManager.GetEnvision_HomeInquiryPopup());
            _vocabularyBookButton.onClick.AddListener(OpenVocabularyBook);
        }

        /// <summary>The action that shows (true) or hides the study home's tabs while a page of its own is open.</summary>
        public void SetChangeTabAction(Action<bool> changeTabAction)
        {
            _changeTabAction = changeTabAction;
        }

        /// <summary>Shows the my page's top, with the tabs.</summary>
        public void ActiveTop()
        {
            _top.SetActive(true);
            _changeTabAction?.Invoke(true);
        }

        /// <summary>Opens the vocabulary book over the my page, without the tabs; its back button comes back to the top.</summary>
        private void OpenVocabularyBook()
        {
            _top.SetActive(false);
            _changeTabAction?.Invoke(false);
            StudyHomeController.Instance().OpenPage("vocabulary_book", ActiveTop);
        }

        /// <summary>Reads the learner's codes and nickname from the server.</summary>
        public IEnumerator GetUserInfo()
        {
            WebApiManager.GetMyPage myPage = null;
            yield return WebApiManager.Instance.MyPage((res, api) => myPage = res);
            if (myPage != null)
            {
                _userCodeText.text = myPage.userCode;
                _studentCodeText.text = myPage.studentCode;
                _nickNameText.text = myPage.nickName;
            }
        }
    }
}
