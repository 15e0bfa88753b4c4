/*
 * Keeps at most one open popup per slot name. Get destroys whatever the slot holds, instantiates
 * the named prefab under the given parent or the uGuiCanvas, and records the instance in a static
 * dictionary. The public Get wrappers each pair a slot with a prefab, and the Release wrappers
 * destroy a slot's instance by the same key. Several prefabs share the generic slot, so opening
 * any of them closes the others. A flag marks when that slot holds the error popup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Project.Common
{
    /// <summary>
    /// Opens the popups over the screen's canvas and closes them again. Each kind of popup is one prefab
    /// (Prefabs/UI/Popup/NAME) and one slot: opening a kind closes the one of that kind still open.
    /// </summary>
    public static class PopupManager
    {
        /// <summary>
        /// Joined with ResourceAccessor's own prefix, a name such as popup_small loads from
        /// Prefabs/UI/Popup/popup_small.
        /// </summary>
        private const string PATH = "Popup/";
        /// <summary>The slot of the generic popups (the empty middle one, the small OK one, the error, the practice screen's quit confirmation), which ReleasePopup closes.</summary>
        private const string GENERIC = "Popup";

        /// <summary>
        /// Static, so entries outlive a scene load that destroys their objects; the lookups below
        /// therefore test each instance for null.
        /// </summary>
        private static readonly Dictionary<string, GameObject> m_popups = new Dictionary<string, GameObject>();
        /// <summary>
        /// Marks the generic slot's content as the error popup, for IsExistErrorPopUp.
        /// </summary>
        private static bool m_isError;

        private static GameObject Get(string slot, string prefab, Transform parent = null)
        {
            // Closing the slot first keeps one instance per slot: opening HowToPlay twice leaves
            // one popup, not two stacked.
            Release(slot);
            if (parent == null)
            {
                // GameObject.Find sees only active objects, so a call without a parent needs an
                // active object named uGuiCanvas in the scene.
                parent = GameObject.Find("uGuiCanvas").transform;
            }
            // ResourceAccessor keeps each loaded prefab, so only the first open of a kind reads
            // from Resources.
            GameObject popup = ResourceAccessor.GetPrefab(PATH + prefab, parent);
            m_popups[slot] = popup;
            if (slot == GENERIC)
            {
                // An OK or empty popup opened in the generic slot has replaced any error popup
                // there, so the error state is dropped.
                m_isError = false;
            }
            return popup;
        }

        private static void Release(string slot)
        {
            // An unknown or already closed slot is a no-op, so Release may be called when nothing
            // is open.
            if (m_popups.TryGetValue(slot, out GameObject popup))
            {
                Object.Destroy(popup);
                m_popups.Remove(slot);
            }
        }

        public static GameObject GetEnvision_HomeInquiryPopup() => Get("HomeInquiry", "envision_home_inquiry_popup");
        public static GameObject GetEnvision_HomeOkCancelLargePopup(Transform parent = null) => Get("HomeOkCancelLarge", "envision_home_okcancel_large_popup", parent);
        public static GameObject GetEnvision_HomeOkCancelMediumPopup() => Get("HomeOkCancelMedium", "envision_home_okcancel_medium_popup");
        public static GameObject GetEnvision_HomeOkCancelSmall2Popup() => Get("HomeOkCancelSmall2", "envision_home_okcancel_small2_popup");
        public static GameObject GetEnvision_HomeOkMedium2Popup() => Get("HomeOkMedium2", "envision_home_ok_medium2_popup");
        public static GameObject GetEnvision_HomeOkSmallPopup() => Get("HomeOkSmall", "envision_home_ok_small_popup");
        public static GameObject GetEnvision_NewsPopup(Transform parent) => Get("News", "envision_news_popup", parent);
        public static GameObject GetEnvision_OkCancelMiddleBluePopup(Transform parent = null) => Get("OkCancelMiddleBlue", "envision_okcancel_middle_blue_popup", parent);
        public static GameObject GetEnvision_OkCancelSmallBluePopup(Transform parent = null) => Get("OkCancelSmallBlue", "envision_okcancel_small_blue_popup", parent);
        public static GameObject GetEnvision_OkCancelSmallPopup() => Get("OkCancelSmall", "envision_okcancel_small_popup");
        public static GameObject GetEnvision_OkMediumPopup() => Get("OkMedium", "envision_ok_medium_popup");
        public static GameObject GetEnvision_PurchasePopup() => Get("Purchase", "envision_purchase_popup");
        public static GameObject GetEnvision_StudentCodeChangePopup() => Get("StudentCodeChange", "envision_mypage_studentcodechange_popup");
        public static GameObject GetEnvision_UserNameChangePopup() => Get("UserNameChange", "envision_mypage_usernamechange_popup");
        public static GameObject GetEnvision_HomeUserRegistrationPopup() => Get("HomeUserRegistration", "envision_home_user_registration_popup");
        public static GameObject GetOrganizationUserInputPopup() => Get("OrganizationUserInput", "organization_user_input_popup");
        /// <summary>
        /// Shares the generic slot with the empty middle, small OK and error popups, so opening it
        /// closes whichever of those is open, and ReleasePopup closes it.
        /// </summary>
        public static GameObject GetEnvision_SpeechOkCancelSmallPopup() => Get(GENERIC, "envision_speech_okcancel_small_popup");
        public static GameObject GetEnvision_StudyRetirePopup() => Get("StudyRetire", "envision_study_retire_popup");
        public static GameObject GetEnvision_TutorialPopup(Transform parent) => Get("Tutorial", "envision_tutorial_popup", parent);
        public static GameObject GetLogOutPopup() => Get("LogOut", "envision_logout_popup");
        public static GameObject GetPopupAgeConfirmation(Transform parent = null) => Get("AgeConfirmation", "envision_age_confirmation_popup", parent);
        public static GameObject GetPopupEmptyMidium() => Get(GENERIC, "popup_empty_midium");
        /// <summary>
        /// Its own slot S lets it stay open over a generic popup; ReleasePopupS closes it.
        /// </summary>
        public static GameObject GetPopupSmall() => Get("S", "popup_small");

        /// <summary>The how-to-play slides of a page, opened over parent.</summary>
        public static GameObject GetHowToPlayPopup(int page, bool isEnvision, Transform parent)
        {
            // The flag only chooses between the two prefabs; both fill the one HowToPlay slot.
            return Get("HowToPlay", isEnvision ? "envision_howtoplay_popup" : "howtoplay_popup", parent);
        }

        /// <summary>A small popup with a message and an OK button.</summary>
        public static GameObject GetOkPopupSmall(string message, UnityAction okAction)
        {
            GameObject popup = Get(GENERIC, "popup_ok_small");
            popup.GetComponent<Envision_PopupController>().DataRepair(null, null, message, okAction);
            return popup;
        }

        /// <summary>An error message; OK runs negativePressEvent, or closes the popup when there is none; a cancel button, where the popup has one, runs positivePressEvent.</summary>
        public static void ShowErrorPopup(string bodyText, UnityAction negativePressEvent = null, UnityAction positivePressEvent = null)
        {
            GameObject popup = Get(GENERIC, "popup_error");
            // Must come after Get, which clears the flag whenever it fills the generic slot.
            m_isError = true;
            // With no negative action, OK calls ReleasePopup, which closes the generic slot: the
            // error itself unless another generic popup has taken the slot since.
            popup.GetComponent<Envision_PopupController>().DataRepair("エラー", null, bodyText, negativePressEvent ?? ReleasePopup, positivePressEvent);
        }

        public static bool IsExistPopUp()
        {
            // Unity's == reports a destroyed object as null, so a slot left over from an unloaded
            // scene does not count as open.
            return m_popups.Values.Any(popup => popup != null);
        }

        public static bool IsExistErrorPopUp()
        {
            // The flag, a generic entry and a live object must all hold; after ReleasePopup
            // removes the entry, the result is false though the flag stays set.
            return m_isError && m_popups.TryGetValue(GENERIC, out GameObject popup) && popup != null;
        }

        public static void ReleasePopup() => Release(GENERIC);
        /// <summary>
        /// Both names close the one generic slot; there is no separate medium slot.
        /// </summary>
        public static void ReleasePopupM() => Release(GENERIC);
        public static void ReleasePopupS() => Release("S");
        public static void ReleasePopupEnvision_HomeInquiry() => Release("HomeInquiry");
        public static void ReleasePopupEnvision_HomeOkCancelLarge() => Release("HomeOkCancelLarge");
        public static void ReleasePopupEnvision_HomeOkCancelMedium() => Release("HomeOkCancelMedium");
        public static void ReleasePopupEnvision_HomeOkCancelSmall2() => Release("HomeOkCancelSmall2");
        public static void ReleasePopupEnvision_HomeOkMedium2() => Release("HomeOkMedium2");
        public static void ReleasePopupEnvision_HomeOkSmall() => Release("HomeOkSmall");
        public static void ReleasePopupEnvision_OkCancelSmall() => Release("OkCancelSmall");
        /// <summary>
        /// Closes the slot GetEnvision_OkCancelSmallBluePopup fills; the key, not the method's
        /// name, has to match.
        /// </summary>
        public static void ReleasePopupEnvision_OkcancelBlueSmall() => Release("OkCancelSmallBlue");
        public static void ReleasePopupEnvision_OkMedium() => Release("OkMedium");
        public static void ReleasePopupEnvision_Tutorial() => Release("Tutorial");
        public static void ReleasePopupEnvision_Purchase() => Release("Purchase");
        public static void ReleasePopupEnvision_StudentCodeChange() => Release("StudentCodeChange");
        public static void ReleasePopupEnvision_UserNameChange() => Release("UserNameChange");
        public static void ReleasePopupEnvision_HomeUserRegistration() => Release("HomeUserRegistration");
        /// <summary>
        /// News, OkCancelMiddleBlue, HowToPlay, LogOut, AgeConfirmation and StudyRetire have no
        /// Release method here; opening the same kind again destroys the previous instance.
        /// </summary>
        public static void ReleasePopupOrganizationUserInput() => Release("OrganizationUserInput");
    }
}
