using System;
using System.Collections;
using System.Text.RegularExpressions;
using Project.StudyHome;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The study home's my page: the learner's user code, student code and nickname from the server, the
    /// support menu, the subscription, and the profile: changing the student code and nickname (or, for an
    /// account without them, the name), and entering those the login asks for before studying; and the way into the vocabulary book.
    /// </summary>
    public class SutdyHomeMyPageController : MonoBehaviour
    {
        /// <summary>The longest nickname (the user name popup's "10文字以内").</summary>
        private const int NAME_MAX = 10;

        [SerializeField] private GameObject _top = default;
        [SerializeField] private Text _userCodeText = default;
        [SerializeField] private Text _studentCodeText = default;
        [SerializeField] private Text _nickNameText = default;
        [SerializeField] private Button _supportButton = default;
        [SerializeField] private Button _purchaseButton = default;
        [SerializeField] private Button _profileButton = default;
        [SerializeField] private Button _userNameButton = default;
        [SerializeField] private Button _vocabularyBookButton = default;

        private Action<bool> _changeTabAction;
        private string _studentCode = "";
        private string _nickName = "";

        private void Start()
        {
            _supportButton.onClick.AddListener(OpenSupport);
            _purchaseButton.onClick.AddListener(OpenPurchase);
            _profileButton.onClick.AddListener(OpenProfile);
            _userNameButton.onClick.AddListener(OpenUserName);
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

        /// <summary>
        /// Reads the learner's codes and nickname from the server; when the login asks for a student code or a
        /// nickname the account has not entered yet, waits until it is entered and saved.
        /// </summary>
        public IEnumerator GetUserInfo()
        {
            WebApiManager.GetMyPage myPage = null;
            yield return WebApiManager.Instance.MyPage((res, api) => myPage = res);
            if (myPage != null)
            {
                _userCodeText.text = myPage.userCode;
                SetProfile(myPage.studentCode, myPage.nickName);
                yield return InputRequiredProfile();
            }
        }

        private void SetProfile(string studentCode, string nickName)
        {
            _studentCode = studentCode ?? "";
            _nickName = nickName ?? "";
            _studentCodeText.text = _studentCode;
            _nickNameText.text = _nickName;
            // The student code and nickname rows follow the login; an account with neither changes its name alone.
            WebApiManager.AccountLoginResponse login = PlayData.Instance.accountLoginResponseData;
            bool hasRows = login != null && (login.isStudentCode || login.isNickName);
            _profileButton.gameObject.SetActive(hasRows);
            _userNameButton.gameObject.SetActive(!hasRows);
        }

        /// <summary>A student code is half-width letters and digits only.</summary>
        private static bool IsStudentCode(string code)
        {
            return !string.IsNullOrEmpty(code) && Regex.IsMatch(code, "^[0-9A-Za-z]+$");
        }

        /// <summary>A nickname is 1 to NAME_MAX characters.</summary>
        private static bool IsNickName(string nickName)
        {
            return !string.IsNullOrEmpty(nickName) && nickName.Length <= NAME_MAX;
        }

        /// <summary>Saves the profile on the server (null leaves a value as it is); on success shows it and runs onSaved.</summary>
        private IEnumerator SaveProfile(string studentCode, string nickName, Action onSaved)
        {
            WebApiManager.AccountProfileUpdateResponse response = null;
            yield return WebApiManager.Instance.AccountProfileUpdate(studentCode, nickName, (res, api) => response = res);
            if (response != null)
            {
                SetProfile(response.studentCode, response.nickName);
                onSaved();
            }
        }

        #region 初回入力
        /// <summary>
        /// The entry the login asks for (isStudentCodeInput, isNickNameInput) while the account lacks it: a
        /// student code, with the nickname, in the organisation's input popup; a nickname alone in the user
        /// registration popup. Neither popup can be closed without entering. The study home is faded out while
        /// it reads the page, so the screen comes back for the entry and goes dark again after it.
        /// </summary>
        private IEnumerator InputRequiredProfile()
        {
            WebApiManager.AccountLoginResponse login = PlayData.Instance.accountLoginResponseData;
            if (login == null)
            {
                yield break;
            }
            bool isCodeMissing = login.isStudentCodeInput && string.IsNullOrEmpty(_studentCode);
            bool isNickNameMissing = login.isNickNameInput && string.IsNullOrEmpty(_nickName);
            if (!isCodeMissing && !isNickNameMissing)
            {
                yield break;
            }
            FadeManager.FadeIn();
            while (FadeManager.IsFade()) yield return null;
            if (isCodeMissing)
            {
                yield return InputOrganizationUser(isNickNameMissing);
            }
            else
            {
                yield return RegisterNickName();
            }
            FadeManager.FadeOut();
            while (FadeManager.IsFade()) yield return null;
        }

        private IEnumerator InputOrganizationUser(bool isNickNameRequired)
        {
            OrganizationUserInputPopUp popup = PopupManager.GetOrganizationUserInputPopup().GetComponent<OrganizationUserInputPopUp>();
            bool isOk = false;
            popup.SetBlackFilterNotClose();
            popup.SetOkNotClose();
            popup.DataRepair(okAction: () => isOk = true);
            bool isSaved = false;
            while (!isSaved)
            {
                while (!isOk)
                {
                    yield return null;
                }
                isOk = false;
                string code = popup.GetCode();
                string nickName = popup.GetNickname();
                bool isCodeOk = IsStudentCode(code);
                // A nickname not asked for may be left empty.
                bool isNickNameOk = IsNickName(nickName) || (!isNickNameRequired && string.IsNullOrEmpty(nickName));
                if (!isCodeOk)
                {
                    popup.SetErrorCode();
                }
                if (!isNickNameOk)
                {
                    popup.SetErrorNickname();
                }
                if (isCodeOk && isNickNameOk)
                {
                    yield return SaveProfile(code, string.IsNullOrEmpty(nickName) ? null : nickName, () => isSaved = true);
                }
            }
            PopupManager.ReleasePopupOrganizationUserInput();
        }

        private IEnumerator RegisterNickName()
        {
            bool isSaved = false;
            while (!isSaved)
            {
                Envision_PopupHomeUserRegistration popup = PopupManager.GetEnvision_HomeUserRegistrationPopup().GetComponent<Envision_PopupHomeUserRegistration>();
                bool isOk = false;
                popup.SetBlackFilterNotClose();
                popup.DataRepair(okAction: () => isOk = true);
                while (!isOk)
                {
                    yield return null;
                }
                // A name that is too long opens the popup again.
                if (IsNickName(popup.Nickname))
                {
                    yield return SaveProfile(null, popup.Nickname, () => isSaved = true);
                }
            }
            PopupManager.ReleasePopupEnvision_HomeUserRegistration();
        }
        #endregion

        #region ボタン
        private void OpenSupport()
        {
            PopupManager.GetEnvision_HomeInquiryPopup().GetComponent<Envision_PopupController>().DataRepair(
                okAction: PopupManager.ReleasePopupEnvision_HomeInquiry,
                cancelAction: PopupManager.ReleasePopupEnvision_HomeInquiry);
        }

        /// <summary>The subscription: with a store subscription's expiry, its period and the way to cancel; else the store's page.</summary>
        private void OpenPurchase()
        {
            Envision_PopupPurchase popup = PopupManager.GetEnvision_PurchasePopup().GetComponent<Envision_PopupPurchase>();
            popup.SetExpire(PlayData.Instance.m_dateIapExpire != null);
            popup.DataRepair(okAction: PopupManager.ReleasePopupEnvision_Purchase, cancelAction: PopupManager.ReleasePopupEnvision_Purchase);
        }

        /// <summary>Changes the student code and nickname, the rows the login gives.</summary>
        private void OpenProfile()
        {
            WebApiManager.AccountLoginResponse login = PlayData.Instance.accountLoginResponseData;
            Envision_StudentCodeChangeController popup = PopupManager.GetEnvision_StudentCodeChangePopup().GetComponent<Envision_StudentCodeChangeController>();
            popup.SetValue(null, _studentCode, _nickName);
            popup.SetOkNotClose();
            popup.DataRepair(okAction: () =>
            {
                string code = login.isStudentCode ? popup.InputFieldStudentCode : null;
                string nickName = login.isNickName ? popup.InputFieldNickName : null;
                bool isCodeOk = code == null || IsStudentCode(code);
                bool isNickNameOk = nickName == null || IsNickName(nickName);
                popup.IsInputOverStudentCode = !isCodeOk;
                popup.IsInputOverNickName = !isNickNameOk;
                if (isCodeOk && isNickNameOk)
                {
                    StartCoroutine(SaveProfile(code, nickName, PopupManager.ReleasePopupEnvision_StudentCodeChange));
                }
            }, cancelAction: PopupManager.ReleasePopupEnvision_StudentCodeChange);
        }

        /// <summary>Changes the name of an account without a student code or nickname row: the nickname the page shows.</summary>
        private void OpenUserName()
        {
            Envision_UserNameChangeController popup = PopupManager.GetEnvision_UserNameChangePopup().GetComponent<Envision_UserNameChangeController>();
            popup.SetUserName(_nickName);
            popup.SetOkNotClose();
            popup.DataRepair(okAction: () =>
            {
                string userName = popup.GetUserName();
                popup.IsInputOver = !IsNickName(userName);
                if (IsNickName(userName))
                {
                    StartCoroutine(SaveProfile(null, userName, PopupManager.ReleasePopupEnvision_UserNameChange));
                }
            }, cancelAction: PopupManager.ReleasePopupEnvision_UserNameChange);
        }
        #endregion
    }
}
