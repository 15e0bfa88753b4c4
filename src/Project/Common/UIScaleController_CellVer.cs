/*
 * Scales this cell relative to a base size of 500x85, taking 0.03 off the x scale when it is wider
 * than 500: a 600x85 rect gets x = 600/500 - 0.03 = 1.17 and y = 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    public class UIScaleController_CellVer : MonoBehaviour
    {
        float m_defaultHeight = 85;
        float m_defaultWidth = 500;

        void Start()
        {
            RectTransform thisRect = this.gameObject.GetComponent<RectTransform>();
            Vector2 thisScaler = thisRect.sizeDelta;
            float plusMinus = thisScaler.x > m_defaultWidth ? 0.03f : 0;
            thisRect.localScale = new Vector3(
                thisScaler.x / m_defaultWidth - plusMinus,
                thisScaler.y / m_defaultHeight,
                1.0f);
        }
    }
}
