/*
 * Enlarges a confirmation popup's frame by 50 units when its subtitle text needs more width than
 * its rect provides, shifting the top and bottom pieces to match.
 */
using Project.Common;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 教材確認確認ポップアップ
/// </summary>
public class Envision_PopupTeachingMaterialConfirm : Envision_PopupController
{
    [SerializeField] private RectTransform m_top = null;
    [SerializeField] private RectTransform m_framemiddle = null;
    [SerializeField] private RectTransform m_bottom = null;

    /// <summary>
    /// ポップアップの枠の大きさを拡張処理を行うメソッド
    /// </summary>
    public void PopupExpansion()
    {
        var subTtileLength = LayoutUtility.GetPreferredWidth(m_subTitleText.rectTransform);
        var width = m_subTitleText.rectTransform.rect.width;

        // Example: a preferred width of 420 against a rect width of 400 triggers the growth; equal
        // widths do not.
        if (subTtileLength > width)
        {
            var topOffsetMax = m_top.offsetMax;
            topOffsetMax.y = 25;
            m_top.offsetMax = topOffsetMax;

            var framemiddleSizeDelta = m_framemiddle.sizeDelta;
            // The 50 added here matches the top offset of 25 plus the bottom offset of -25.
            framemiddleSizeDelta.y += 50;
            m_framemiddle.sizeDelta = framemiddleSizeDelta;

            var bottomOffsetMin = m_bottom.offsetMin;
            bottomOffsetMin.y = -25;
            m_bottom.offsetMin = bottomOffsetMin;
        }
    }
}
