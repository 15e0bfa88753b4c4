/*
 * Shows the subscription status popup, whose body text comes from the data manager's
 * subscription-cancel entries. SetExpire must be called before Start, because Start reads that
 * flag once to choose between the dated text and the no-expiry text. The OK button gets a second
 * listener. With the flag set, it opens a large confirmation popup offering the store's
 * subscription page; otherwise it jumps straight to that page, while the base listener closes this
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// アイテム購入ポップアップクラス
/// </summary>
public class Envision_PopupPurchase : Envision_PopupController
{
    /// <summary>
    /// リストアボタン
    /// </summary>
    [SerializeField]
    private Button m_restoreButton;

    private bool m_isExpire;

    /// <summary>
    /// 有効期限状態フラグ設定
    /// </summary>
    public void SetExpire(bool isExpire)
    {
        m_isExpire = isExpire;
    }

    /// <summary>
    /// Start
    /// </summary>
    override public void Start()
    {
        base.Start();
        if (m_okButton != null)
        {
            m_okButton.onClick.AddListener(PurchaseCancelButton_OnClick);
        }
        if (m_isExpire)
        {
            PurchaseCheckPopup(Project.Common.PlayData.Instance.m_dateIapExpire);
        }
        else
        {
            PurchaseCheckPopup_NotExpire();
        }
    }

    /// <summary>
    /// 購入確認ポップアップ(有効期限有り)
    /// </summary>
    private void PurchaseCheckPopup(System.DateTime? updateTime, UnityEngine.Events.UnityAction reStore = null)
    {
        if(reStore != null)
        {
            if (m_restoreButton != null)
            {
                m_restoreButton.onClick.AddListener(reStore);
            }
        }

        var periodNotes = "";
        if (updateTime != null)
        {
            // Year, month, day, hour and minute are format arguments 0 to 4 of the period
            // template; with no time the note stays empty.
            periodNotes = string.Format(Project.Common.DataManager.Instance.GetSubscriptionCancel(Project.Common.DataManager.PurchaseCheckType.PeriodText).text, updateTime.Value.Year, updateTime.Value.Month, updateTime.Value.Day, updateTime.Value.Hour, updateTime.Value.Minute);
        }

        var bodyText = "";
        // isIAP picks the contract or no-contract body, and the period note is then inserted as
        // argument 0 of that template.
        if (Project.Common.PlayData.Instance.isIAP)
        {
            bodyText = Project.Common.DataManager.Instance.GetSubscriptionCancel(Project.Common.DataManager.PurchaseCheckType.ContractDialogText).text;
        }
        else
        {
            bodyText = Project.Common.DataManager.Instance.GetSubscriptionCancel(Project.Common.DataManager.PurchaseCheckType.NoContractDialogText).text;
        }

        m_bodyText.text = string.Format(bodyText, periodNotes);
    }

    /// <summary>
    /// 購入確認ポップアップ(有効期限無し)
    /// </summary>
    private void PurchaseCheckPopup_NotExpire(UnityEngine.Events.UnityAction reStore = null)
    {
        if (reStore != null)
        {
            if (m_restoreButton != null)
            {
                m_restoreButton.onClick.AddListener(reStore);
            }
        }
        m_bodyText.text = Project.Common.DataManager.Instance.GetSubscriptionCancel(Project.Common.DataManager.PurchaseCheckType.NotExpireText).text;
    }

    /// <summary>
    /// ポップアップの解約ボタン
    /// </summary>
    private void PurchaseCancelButton_OnClick()
    {
        if (m_isExpire)
        {
            Debug.Log("解約ボタン押下");
            // The confirmation popup gets no title, so its title keeps whatever its prefab holds;
            // both of its actions release it, and OK first opens the subscription deep link.
            Project.Common.PopupManager.GetEnvision_HomeOkCancelLargePopup(null).GetComponent<Envision_PopupController>().DataRepair(
                subTitleText: "プレミアムプラン",
                bodyText: Project.Common.DataManager.Instance.GetSubscriptionCancel(Project.Common.DataManager.PurchaseCheckType.PurchaseCancel).text,
                okAction: () =>
                {
                    Project.Common.WebApiManager.Instance.JumpSubscriptionDeepLink();
                    Project.Common.PopupManager.ReleasePopupEnvision_HomeOkCancelLarge();
                },
                cancelAction: () =>
                {
                    Project.Common.PopupManager.ReleasePopupEnvision_HomeOkCancelLarge();
                }
                );
        }
        else
        {
            Debug.Log("確認ボタン押下");
            Project.Common.WebApiManager.Instance.JumpSubscriptionDeepLink();
        }
    }
}
