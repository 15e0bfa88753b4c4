// Stand-in for the Unity engine's UI ScrollRect: it keeps its content, axes and normalized position (0..1,
// (0, 1) = top left); a drag moves the position by the pointer's movement over the part of the content that
// doesn't fit in the view. Nothing is drawn, and there is no inertia.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum ScrollbarVisibility { Permanent, AutoHide }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        [NonSerialized] bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public Vector2 normalizedPosition { get => m_NormalizedPosition; set => m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); }
        public float verticalNormalizedPosition { get => m_NormalizedPosition.y; set => m_NormalizedPosition.y = Mathf.Clamp01(value); }

        public virtual void OnBeginDrag(PointerEventData eventData) { if (IsActive()) m_Dragging = true; }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive() || m_Content == null) return;
            var view = ((RectTransform)transform).rect.size;
            var size = m_Content.rect.size;
            if (m_Horizontal && size.x > view.x) m_NormalizedPosition.x = Mathf.Clamp01(m_NormalizedPosition.x - eventData.delta.x / (size.x - view.x));
            if (m_Vertical && size.y > view.y) m_NormalizedPosition.y = Mathf.Clamp01(m_NormalizedPosition.y - eventData.delta.y / (size.y - view.y));
        }
        public virtual void OnEndDrag(PointerEventData eventData) => m_Dragging = false;
    }
}
