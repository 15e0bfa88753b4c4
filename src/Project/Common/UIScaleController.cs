/*
 * Scales this RectTransform so its size fills the nearest CanvasScaler's reference resolution,
 * e.g. a 540x960 rect under a 1080x1920 reference gets scale (2, 2, 1).
 */
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    public class UIScaleController : MonoBehaviour
    {
        void Start()
        {
            Vector2 canvasScaler = this.gameObject.GetComponentInParent<CanvasScaler>().referenceResolution;
            RectTransform thisRect = this.gameObject.GetComponent<RectTransform>();
            Vector2 thisScaler = thisRect.sizeDelta;

            thisRect.localScale = new Vector3(
                canvasScaler.x / thisScaler.x,
                canvasScaler.y / thisScaler.y,
                1.0f);
        }
    }
}
