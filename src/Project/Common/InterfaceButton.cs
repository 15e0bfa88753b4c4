using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>Makes buttons in code (the debug builds' buttons).</summary>
    public static class InterfaceButton
    {
        /// <summary>A new button named name with its label, placed by type; the caller puts it under a parent.</summary>
        public static RectTransform Make(string name, InterfaceRectTransformType type, Vector2 position, Vector2 size, string label)
        {
            GameObject obj = new GameObject(name);
            RectTransform rect = obj.AddComponent<RectTransform>();
            obj.AddComponent<Image>();
            obj.AddComponent<Button>();
            InterfaceRectTransform.SetType(rect, type, position, size);

            Text text = new GameObject("Text").AddComponent<Text>();
            text.transform.SetParent(obj.transform, false);
            text.text = label;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = Color.black;
            return rect;
        }
    }
}
