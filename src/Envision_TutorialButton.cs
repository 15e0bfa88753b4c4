/*
 * Opens the tutorial popup from a button and adjusts the button's own placement depending on the
 * screen it is on. Start wires the click handler and moves or hides the button by checking the
 * parent's name and named scene objects. The click handler picks the slide set, loads it into the
 * popup, and then shows the popup with that set's title.
 */
using UnityEngine;

public class Envision_TutorialButton : MonoBehaviour
{
    [SerializeField] private Transform m_popupParent = default;
    /// <summary>
    /// Slide set shown on click. Any value other than LoginGuid can be overwritten by the current
    /// lesson's content case, and the overwrite persists for later clicks.
    /// </summary>
    [SerializeField] private Envision_TutorialPopup.SlideContents m_slideContents = default;

    // Start is called before the first frame update
    void Start()
    {
        this.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(onClickTutorialButton);

        // Moves the button to a fixed spot only in the registration-confirm popup, and only when
        // none of the three named login objects exists in the scene.
        if (this.transform.parent.gameObject.name.Contains("envision_registconfirm_popup") 
            && GameObject.Find("envision_group_login_comp_popup(Clone)") == null
            && GameObject.Find("root_group_login_layout_root(Clone)") == null
            && GameObject.Find("root_id_pw_input") == null)
        {
            GetComponent<RectTransform>().anchoredPosition = new Vector2(367, -500);
        }

        if (transform.parent.gameObject.name.Contains("envision_mypage_studentcodechange")
            && GameObject.Find("root_envision_home_layout_root(Clone)") == true)
        {
            gameObject.SetActive(false);
        }
    }

    private void onClickTutorialButton()
    {
        GameObject popup = Project.Common.PopupManager.GetEnvision_TutorialPopup(m_popupParent);
        // 個別カリキュラムである場合の処理
        if (m_slideContents != Envision_TutorialPopup.SlideContents.LoginGuid)
        {
            if(Project.Common.PlayData.Instance.PlayGameInfo.isOrgCase == Project.Common.WebApiManager.OrganizationLessonListResponse.ContentCase.PRACTICE)
            {
                m_slideContents = Envision_TutorialPopup.SlideContents.Practice;
            }
            else if (Project.Common.PlayData.Instance.PlayGameInfo.isOrgCase == Project.Common.WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION)
            {
                m_slideContents = Envision_TutorialPopup.SlideContents.Variation;
            }
        }

        // SetTutorialInfo must run before GetTutorialTitle, because the title comes from the info
        // it selects and is null until then. Both callbacks passed below release the tutorial
        // popup.
        popup.GetComponent<Envision_TutorialPopup>().SetTutorialInfo(m_slideContents);
        string title = popup.GetComponent<Envision_TutorialPopup>().GetTutorialTitle();
        popup.GetComponent<Envision_PopupController>().DataRepair(title, null, null, 
            () => Project.Common.PopupManager.ReleasePopupEnvision_Tutorial(),
            () => Project.Common.PopupManager.ReleasePopupEnvision_Tutorial());
    }
}
