/*
 * Drives one row of a teaching-material list. SetData fills in the name, an end date and a lock
 * state from nullable dates, and it stores a click callback that OnClickOk runs through the
 * listener added in Start. When PlayData's IsEnvisionFlag is set, the row also works as an
 * expandable panel, and OpenCloseChange runs one open or close coroutine at a time. The first open
 * fetches the unit list through WebApiManager and builds one unit row per entry; each frame the
 * layout spacing and the panel height then change together. Start must run before the first
 * OpenCloseChange, because it caches the collapsed size and spacing that both animations return
 * to.
 */
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Project.Common;
using System;
public class TeachingMaterialListContentController : MonoBehaviour
{
    [SerializeField]
    private Button m_button = null;
    [SerializeField]
    private RectTransform m_materialNameTextParent = null;
    [SerializeField]
    private Text m_materialNameText = null;
    [SerializeField]
    private Text m_endDateText = null;
    //envision
    [SerializeField]
    private GameObject m_envArraowIconDown = null;
    [SerializeField]
    private GameObject m_envArraowIconUp = null;
    [SerializeField]
    private Image m_envBgImage = null;
    [SerializeField]
    private Sprite m_envBgOpen = null;
    [SerializeField]
    private Sprite m_envBgClose = null;
    [SerializeField]
    private RectTransform m_envRect = null;
    [SerializeField]
    private VerticalLayoutGroup m_envUnitContentLayoutGroup = null;
    [SerializeField]
    private GameObject m_envUnitPrefab = null;
    [SerializeField]
    private GameObject m_lockCover = null;
    [SerializeField]
    private Text m_lockText = null;

    /// <summary>
    /// Set by SetData only when a non-null action is given, so a later null leaves the earlier
    /// action in place. OnClickOk reads it at click time.
    /// </summary>
    private UnityEngine.Events.UnityAction m_okAction = null;

    //envsion
    private int openCloseSpd = 25;
    /// <summary>
    /// Collapsed spacing; a negative value makes the unit rows overlap. Opening adds openCloseSpd
    /// per frame until the spacing passes maxSpace: -129, -104, -79, -54, -29, -4, 21, which is
    /// clamped to 1 on the sixth frame.
    /// </summary>
    private int minSpace = -129;
    private int maxSpace = 1;
    /// <summary>
    /// Collapsed panel size, cached in Start. Every animation frame builds its height on this
    /// value, and closing restores it exactly.
    /// </summary>
    private Vector2 sizeDelta;
    /// <summary>
    /// Guards OpenCloseChange, so a call during an animation is ignored instead of starting a
    /// second coroutine.
    /// </summary>
    private bool isOpeningorClosing = false;
    private bool isOpen = false;
    /// <summary>
    /// Set only in the success callback of the unit-list request, so units are fetched and built
    /// once. A failed request leaves it false, and the next open tries again.
    /// </summary>
    private bool isUnitListConnectFinish = false;
    private int unitContentNum = 0;
    /// <summary>
    /// Last built unit row, read by LastUnitOffset; it stays null when the list is empty.
    /// </summary>
    private RectTransform unitContentLastIndexRectTransform;

    public void Start()
    {
        //envision
        void Init()
        {
            // Outside Envision mode, sizeDelta stays unset and the spacing is left alone;
            // OpenCloseChange returns early in that mode too, so neither is used.
            if (!PlayData.Instance.IsEnvisionFlag)
            {
                return;
            }

            m_envBgImage.sprite = m_envBgClose;
            sizeDelta = m_envRect.sizeDelta;
            m_envUnitContentLayoutGroup.spacing = minSpace;
        }

        // The listener reads m_okAction only when clicked, so SetData may run before or after
        // Start.
        void SetOkButton()
        {
            m_button.onClick.AddListener(() =>
            {
                OnClickOk();

            }
            );
        }

        Init();
        SetOkButton();
    }
    /// <summary>
    /// データを設定
    /// </summary>
    public void SetData(string name, DateTime? startDate, DateTime? endDate, DateTime? affiliationStartDate, DateTime? affiliationEndDate, UnityEngine.Events.UnityAction okAction)
    {
        void SetData()
        {
            m_materialNameText.text = name;

            // Shows the earlier of the two end dates when both exist, otherwise whichever one
            // exists, and hides the date text when neither does. For example, if the affiliation
            // ends before the material, the affiliation's end date is shown.
            if (endDate != null)
            {
                if (affiliationEndDate != null)
                {
                    DateTime? calcDate;
                    calcDate = endDate < affiliationEndDate ? endDate : affiliationEndDate;
                    m_endDateText.text = string.Format("{0}年{1}月{2}日まで", calcDate?.Year, calcDate?.Month, calcDate?.Day);
                }
                else
                {
                    m_endDateText.text = string.Format("{0}年{1}月{2}日まで", endDate?.Year, endDate?.Month, endDate?.Day);
                }
            }
            else if (affiliationEndDate != null)
            {
                m_endDateText.text = string.Format("{0}年{1}月{2}日まで", affiliationEndDate?.Year, affiliationEndDate?.Month, affiliationEndDate?.Day);
            }
            else
            {
                m_endDateText.gameObject.SetActive(false);
            }
        }

        void TextPositionAdjust()
        {
            // Compares the width the name text would need with the width of its rect. A longer
            // name is reflowed with tighter line spacing and a resized rect, using values that
            // differ by mode; a name that fits leaves the layout unchanged.
            RectTransform rect = m_materialNameText.GetComponent<RectTransform>();
            float nameboxWidth = m_materialNameText.preferredWidth;
            float rectWidth = rect.rect.width;

            if (PlayData.Instance.IsEnvisionFlag)
            {
                //幅を超えていたら名前の下にずらす
                if (nameboxWidth > rectWidth)
                {
                    m_materialNameText.lineSpacing = 0.9f;
                    m_materialNameText.GetComponent<RectTransform>().sizeDelta = new Vector2(488, 88);
                    
                    m_materialNameTextParent.anchoredPosition = new Vector2(m_materialNameTextParent.anchoredPosition.x, 59);
                }
            }
            else
            {
                //幅を超えていたら名前の下にずらす
                if (nameboxWidth > rectWidth)
                {
                    m_materialNameText.lineSpacing = 0.7f;
                    RectTransform rectTransform = m_materialNameText.GetComponent<RectTransform>();
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 9);
                    rectTransform.sizeDelta = new Vector2(600, 97);
                    RectTransform dateTextTransform = m_endDateText.GetComponent<RectTransform>();
                    dateTextTransform.anchoredPosition = new Vector2(dateTextTransform.anchoredPosition.x, 12);
                }
            }
        }

        void SetOkButton()
        {
            if (okAction != null)
            {
                m_okAction = okAction;
            }
        }

        void SetLock()
        {
            bool isAffilisateLock;
            // The row is locked when either start date is still in the future, compared against
            // local DateTime.Now. The text then names the later of the two start dates, the first
            // day on which both conditions hold.
            isAffilisateLock = (affiliationStartDate != null && affiliationStartDate > DateTime.Now) ? true : false;
            bool isStartLock;
            isStartLock = (startDate != null && startDate > DateTime.Now) ? true : false;
            if (isAffilisateLock || isStartLock)
            {
                //開始日付がtoday以降
                m_lockCover.SetActive(true);

                if (startDate != null)
                {
                    if (affiliationStartDate != null)
                    {
                        //ここでどちらの日付が遅いか確認する
                        DateTime? date = startDate > affiliationStartDate ? startDate : affiliationStartDate;
                        m_lockText.text = string.Format("{0}年{1}月{2}日からご利用いただけます", date?.Year, date?.Month, date?.Day);
                    }
                    else
                    {
                        m_lockText.text = string.Format("{0}年{1}月{2}日からご利用いただけます", startDate?.Year, startDate?.Month, startDate?.Day);
                    }
                }
                else if (affiliationStartDate != null)
                {
                    m_lockText.text = string.Format("{0}年{1}月{2}日からご利用いただけます", affiliationStartDate?.Year, affiliationStartDate?.Month, affiliationStartDate?.Day);
                }
                else
                {
                    m_lockText.gameObject.SetActive(false);
                }
                // Disabling the Button component blocks clicks on a locked row while the cover is
                // shown.
                m_button.enabled = false;
            }
            else
            {
                m_lockCover.SetActive(false);
            }
        }

        SetData();
        TextPositionAdjust();

        SetOkButton();
        SetLock();
    }
    /// <summary>
    ///  Envision_UnitContentを開閉する
    /// </summary>
    public void OpenCloseChange(int materialId, string materialName, int affiliationId, UnityEngine.UI.VerticalLayoutGroup verticalLayoutGroup, Action contentUpdateAction)
    {
        // Returns with no effect outside Envision mode or while an animation runs; otherwise the
        // current isOpen value picks opening or closing.
        if (!PlayData.Instance.IsEnvisionFlag)
        {
            return;
        }
        if (isOpeningorClosing) { return; }
        //envision専用
        if (!isOpen)
        {
            StartCoroutine(_Open());
            return;
        }
        else
        {
            StartCoroutine(_Close());
            return;

        }

        #region メソッド
        IEnumerator _Open()
        {
            isOpeningorClosing = true;
            // The request runs only until it first succeeds. On error the guard flag is cleared
            // and the coroutine ends before any icon, sprite or size changes, so the panel stays
            // fully closed.
            if (!isUnitListConnectFinish)
            {
                bool isError = false;

                WebApiManager.MaterialUnitListResponse materialUnitListResponse = new WebApiManager.MaterialUnitListResponse();
                yield return WebApiManager.Instance.MaterialUnitList(materialId, affiliationId, (WebApiManager.MaterialUnitListResponse res, WebApiManager.ApiConnection apiRet) =>
                {
                    materialUnitListResponse = res;
                    isUnitListConnectFinish = true;
                },
                (WebApiManager.Error error) =>
                {
                    isError = true;
                    return;
                });
                if (isError)
                {
                    isOpeningorClosing = false;
                    yield break;
                }
                SetUnitList(materialUnitListResponse, materialName);
            }
            m_envArraowIconDown.SetActive(false);
            m_envArraowIconUp.SetActive(true);
            m_envBgImage.sprite = m_envBgOpen;

            isOpen = true;


                
            // The 1000-frame bound caps the loop; with a step of 25, the spacing crosses maxSpace
            // in six frames, as traced at minSpace.
            for (int i = 0; i < 1000; i++)
            {
                m_envUnitContentLayoutGroup.spacing += openCloseSpd;
                // Sizes the outer rect each frame from the last unit's local y, so the panel grows
                // as the spacing widens. SetUnitList sets unitContentLastIndexRectTransform; with
                // zero units it stays null and no offset is added.
                m_envRect.sizeDelta = new Vector2(sizeDelta.x, sizeDelta.y + LastUnitOffset());
                if (m_envUnitContentLayoutGroup.spacing > maxSpace)
                {
                    m_envUnitContentLayoutGroup.spacing = maxSpace;
                    // The final height adjustment grows with the unit count: 5 units give -38 + 30
                    // = -8, and 7 units give +4.
                    int addSpace = ((-38) + (unitContentNum * 6));
                    m_envRect.sizeDelta = new Vector2(sizeDelta.x, sizeDelta.y + LastUnitOffset() + addSpace);
                    // Forces the outer list layout to recompute now, so neighbouring rows fit the
                    // new height before contentUpdateAction lets the caller react.
                    verticalLayoutGroup.CalculateLayoutInputVertical();
                    verticalLayoutGroup.SetLayoutVertical();
                    contentUpdateAction();
                    isOpeningorClosing = false;
                    isOpen = true;
                    yield break;

                }
                // Repositions the outer list every frame, so rows below follow the changing panel
                // height.
                verticalLayoutGroup.SetLayoutVertical();
                yield return null;
            }
        }

        void SetUnitList(WebApiManager.MaterialUnitListResponse teachingMaterialdata, string materialName)
        {
            // Stores the count for the final height adjustment in _Open.
            unitContentNum = teachingMaterialdata.unitDatas.Count;
            for (int i = 0; i < teachingMaterialdata.unitDatas.Count; i++)
            {
                WebApiManager.MaterialUnitListResponse.UnitData data = teachingMaterialdata.unitDatas[i];

                var _contentObject = Instantiate(m_envUnitPrefab);
                // Passing false for worldPositionStays keeps the prefab's local values under the
                // layout group instead of converting them from world space.
                _contentObject.transform.SetParent(m_envUnitContentLayoutGroup.transform, false);
                Envision_TeachingMaterialUnitContentController envTeachingMaterialUnitContentController = _contentObject.GetComponent<Envision_TeachingMaterialUnitContentController>();
                envTeachingMaterialUnitContentController.SetData(data.unitTitle, ()=> 
                {
                    // Checked when the unit is clicked, not when it is built, so a change to
                    // IsPaidAccount after the list is built still applies.
                    if (!PlayData.Instance.IsPaidAccount)
                    {
                        OpenIsNotPaidAccountPopup();
                        return;
                    }

                    var _popup = PopupManager.GetEnvision_OkCancelSmallPopup().GetComponent<Envision_PopupTeachingMaterialConfirm>();
                    _popup.DataRepair("教材選択", materialName + "\n" + data.unitTitle, "この教材の内容を学びますか？",

                        () =>
                        {
                            //教材、ユニットの選択
                            var teachingMaterialsList = PlayData.Instance.accountLoginResponseData.affiliationList?.FirstOrDefault(x => x.id == PlayData.Instance.isAffiliationID).teachingMaterialClassList;
                            var teachingMaterial = teachingMaterialsList.FirstOrDefault(y => y.teachingMaterialName == materialName);
                            PlayData.Instance.isTeachingMaterialsID = teachingMaterial.teachingMaterialID;
                            PopupManager.ReleasePopupEnvision_OkCancelSmall();
                            SceneChanger.LoadScene(SceneChanger.Scene.Download, SceneChanger.TransType.Loading);
                            PlayData.Instance.teachingMaterialName = materialName;
                            PlayData.Instance.unitID = data.unitId;
                            PlayData.Instance.continuationTeachingMaterialsId = 0;
                            PlayData.Instance.continuationUnitId = 0;
                            PlayData.Instance.continuationContentsId = 0;
                        }, () =>
                        {
                            PopupManager.ReleasePopupEnvision_OkCancelSmall();
                        });
                    _popup.PopupExpansion();
                });
                
                // Only the last row gets SetEndContent and becomes the reference for
                // LastUnitOffset.
                if (i == teachingMaterialdata.unitDatas.Count - 1)
                {
                    envTeachingMaterialUnitContentController.SetEndContent();
                    unitContentLastIndexRectTransform = _contentObject.GetComponent<RectTransform>();
                }
            }
        }

        IEnumerator _Close()
        {
            // State switches to closed at the start, so the icons and sprite show closed for the
            // whole animation.
            isOpeningorClosing = true;
            m_envArraowIconDown.SetActive(true);
            m_envArraowIconUp.SetActive(false);
            m_envBgImage.sprite = m_envBgClose;

            isOpen = false;
            // Mirrors the open loop: from 1 the spacing goes -24, -49, -74, -99, -124, -149, so
            // the sixth frame crosses minSpace and is clamped to -129.
            for (int i = 0; i < 1000; i++)
            {
                m_envUnitContentLayoutGroup.spacing -= openCloseSpd;
                m_envRect.sizeDelta = new Vector2(sizeDelta.x, sizeDelta.y + LastUnitOffset());
                if (m_envUnitContentLayoutGroup.spacing < minSpace)
                {
                    m_envUnitContentLayoutGroup.spacing = minSpace;
                    // Restores the cached collapsed size instead of computing it, so no addSpace
                    // or unit offset remains.
                    m_envRect.sizeDelta = sizeDelta;
                    verticalLayoutGroup.CalculateLayoutInputVertical();
                    verticalLayoutGroup.SetLayoutVertical();
                    contentUpdateAction();
                    isOpeningorClosing = false;
                    isOpen = false;
                    yield break;
                }
                verticalLayoutGroup.SetLayoutVertical();
                yield return null;
            }
        }
        #endregion
    }

    /// <summary>
    /// OkButtonクリック時
    /// </summary>
    private void OnClickOk()
    {
        // The button sound plays only outside Envision mode; the stored callback runs in both
        // modes when one was set.
        if (!PlayData.Instance.IsEnvisionFlag)
        {
            SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect, false);
        }

        if (m_okAction != null)
            m_okAction();
    }

    private float LastUnitOffset()
    {
        // A last unit at local y -300 returns 300, which the animations add to the collapsed
        // height; with no units it returns 0.
        return unitContentLastIndexRectTransform != null ? -unitContentLastIndexRectTransform.localPosition.y : 0f;
    }

    /// <summary>
    /// 有料アカウントではない時のポップアップ
    /// </summary>
    private static void OpenIsNotPaidAccountPopup()
    {
        // Static because it uses no row state; the OK button only releases the popup.
        PopupManager.GetEnvision_OkMediumPopup().GetComponent<Envision_PopupController>()
            .DataRepair("教材選択", "教材をダウンロードできません", "この教材はご利用の端末に対応しておりません。iOSもしくはAndroid端末にアプリをインストールしてご利用ください。",
            () =>
            {
                Project.Common.PopupManager.ReleasePopupEnvision_OkMedium();
            }
            );
    }
}
