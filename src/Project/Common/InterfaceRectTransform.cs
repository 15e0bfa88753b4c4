/*
 * Sets a RectTransform's anchors, pivot, and either its edge offsets or its position and size,
 * from one of three placements.
 */
using UnityEngine;

namespace Project.Common
{
    /// <summary>Places a UI element in its parent by an InterfaceRectTransformType.</summary>
    public static class InterfaceRectTransform
    {
        public static void SetType(RectTransform rt, InterfaceRectTransformType type, Vector2 position, Vector2 size)
        {
            switch (type)
            {
                case InterfaceRectTransformType.Free:
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.pivot = new Vector2(0.5f, 0.5f);
                    rt.offsetMin = position;
                    // Size is negated because offsetMax measures outward from the upper right. For
                    // example, size (10,20) leaves 10 units free at the right and 20 at the top.
                    rt.offsetMax = -size;
                    break;
                case InterfaceRectTransformType.UpperLeft:
                    // The pivot sits on the anchored corner, so position moves that corner
                    // directly.
                    rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
                    rt.anchoredPosition = position;
                    rt.sizeDelta = size;
                    break;
                case InterfaceRectTransformType.UpperRight:
                    rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(1f, 1f);
                    rt.anchoredPosition = position;
                    rt.sizeDelta = size;
                    break;
            }
        }
    }
}
