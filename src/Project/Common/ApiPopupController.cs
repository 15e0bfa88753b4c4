using UnityEngine;
using UnityEngine.Events;

namespace Project.Common
{
    /// <summary>The messages the web API's error handling shows outside the Envision popups.</summary>
    public class ApiPopupController
    {
        private static ApiPopupController m_instance;
        public static ApiPopupController Instance => m_instance ??= new ApiPopupController();

        /// <summary>A message with an OK button; OK closes it and runs okAction. With isBlackFilterNotClose, tapping outside does nothing.</summary>
        public void ShowOkPopup(string message, UnityAction okAction, bool isBlackFilterNotClose = false)
        {
            Envision_PopupController popup = PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>();
            if (isBlackFilterNotClose)
            {
                popup.SetBlackFilterNotClose();
            }
            popup.DataRepair(null, null, message, () =>
            {
                PopupManager.ReleasePopup();
                okAction?.Invoke();
            });
        }

        /// <summary>The notice that something must be done before logging in; OK runs okAction.</summary>
        public void ShowLoginBeforePopup(string title, UnityAction okAction)
        {
            Envision_PopupController popup = PopupManager.GetPopupEmptyMidium().GetComponent<Envision_PopupController>();
            popup.SetBlackFilterNotClose();
            popup.DataRepair(title, null, null, () =>
            {
                PopupManager.ReleasePopup();
                okAction?.Invoke();
            });
        }
    }
}
