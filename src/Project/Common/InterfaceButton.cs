using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>Makes a button in code (the debug buttons).</summary>
    public static class InterfaceButton
    {
        /// <summary>A new button named name with the label text, placed by type; the caller parents it.</summary>
        public static RectTransform Make(string name, InterfaceRectTransformType type, Vector2 position, Vector2 size, string text)
        {
            GameObject obj = new GameObject(name);
            RectTransform rt = obj.AddComponent<RectTransform>();
            InterfaceRectTransform.SetType(rt, type, position, size);
            obj.AddComponent<Image>();
            obj.AddComponent<Button>();

            RectTransform label = InterfaceUI.CreateUI(rt, "Text");
            InterfaceRectTransform.SetType(label, InterfaceRectTransformType.Free, Vector2.zero, Vector2.zero);
            Text labelText = label.gameObject.AddComponent<Text>();
            labelText.text = text;
            labelText.alignment = TextAnchor.MiddleCenter;
            labelText.color = Color.black;
            return rt;
        }
    }
}
