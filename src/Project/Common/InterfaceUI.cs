using UnityEngine;

namespace Project.Common
{
    /// <summary>Makes UI elements in code.</summary>
    public static class InterfaceUI
    {
        /// <summary>A new, empty UI element named name under parent.</summary>
        public static RectTransform CreateUI(RectTransform parent, string name)
        {
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            return obj.AddComponent<RectTransform>();
        }
    }
}
