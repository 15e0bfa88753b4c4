// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): UguiInfoComponent, the component that ties
// an object of the UI to its view in the layout, and UguiInfoImageComponent, the one on an image view.
using System;
using UnityEngine;

namespace ToolSystem.Gfx
{
    public class UguiInfoComponent : MonoBehaviour
    {
        [NonSerialized] AbsoluteLayout m_View;

        /// <summary>The object's view; made on first use, one per component.</summary>
        public AbsoluteLayout View => m_View ?? (m_View = new AbsoluteLayout(gameObject));
        public RectTransform RectTrans => transform as RectTransform;
    }

    public class UguiInfoImageComponent : UguiInfoComponent
    {
    }
}
