// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): ScrollRectEx, a ScrollRect with a
// scrollbar setting and a manual-inertia mode. The engine's ScrollRect has no inertia and no scrollbars, so both
// are only kept.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ToolSystem.Gfx
{
    public class ScrollRectEx : ScrollRect
    {
        [SerializeField] ScrollbarVisibility m_VerticalScrollbarVisibility;
        [NonSerialized] internal bool m_ManualInertia;

        public ScrollbarVisibility verticalScrollbarVisibility { get => m_VerticalScrollbarVisibility; set => m_VerticalScrollbarVisibility = value; }

        public void SetManualInertia() => m_ManualInertia = true;
    }
}
