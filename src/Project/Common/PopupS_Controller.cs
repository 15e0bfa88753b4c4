using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>The small popup: an OK/Cancel question, or the choice of a word's first letter.</summary>
    public class PopupS_Controller : MonoBehaviour
    {
        /// <summary>The popup's title.</summary>
        public enum TitleType { Empty }

        /// <summary>How serious the message is.</summary>
        public enum InfoLevel { Normal }

        [SerializeField] private Text _titleText = default;
        [SerializeField] private Text _messageText = default;
        [SerializeField] private Button _okButton = default;
        [SerializeField] private Button _cancelButton = default;

        /// <summary>Asks the message; OK and Cancel run their actions.</summary>
        public void OkCancelPopup(TitleType titleType, InfoLevel infoLevel, string message, UnityAction okAction, UnityAction cancelAction)
        {
            _titleText.text = "";
            _messageText.text = message;
            SetButtons(okAction, cancelAction);
        }

        /// <summary>The choice of a letter (the WordPopupController beside it); OK and back run their actions.</summary>
        public void WordSelectPopup(UnityAction okAction, UnityAction backAction)
        {
            _titleText.text = "";
            _messageText.text = "";
            SetButtons(okAction, backAction);
        }

        private void SetButtons(UnityAction okAction, UnityAction cancelAction)
        {
            _okButton.onClick.RemoveAllListeners();
            _okButton.onClick.AddListener(okAction);
            _cancelButton.onClick.RemoveAllListeners();
            _cancelButton.onClick.AddListener(cancelAction);
        }
    }
}
