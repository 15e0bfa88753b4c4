/*
 * Lets a button sit inside a ScrollRect without blocking scrolling. A pointer down arms a press,
 * and the press fires onButtonPress on pointer up unless the pointer has left the object or a drag
 * has scrolled the view vertically past the boundary. Begin-drag, drag and end-drag events are
 * forwarded to the nearest parent ScrollRect so the list still scrolls. The scroll position
 * captured at drag start is the reference for the distance check.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// スクロール中のボタンタッチを判定する
    /// </summary>
    public class ButtonOnScroll : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Armed on pointer down and cleared on exit, on an over-boundary drag and after each
        /// pointer up, so one touch can fire the event at most once.
        /// </summary>
        private bool m_isTouch;
        private Vector2 m_OnPointerNormPos = Vector2.zero;
        /// <summary>
        /// Measured in ScrollRect normalized units, where 0 to 1 spans the whole scrollable range.
        /// The default 0.1 cancels the press once a drag has scrolled a tenth of that range.
        /// </summary>
        private float m_boundaryHeight = 0.1f;

        public UnityEvent onButtonPress = new UnityEvent();

        /// <summary>
        /// 境界値
        /// </summary>
        public float boundaryHeight
        {
            set { m_boundaryHeight = value; }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            m_isTouch = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (m_isTouch)
            {
                onButtonPress.Invoke();
            }

            m_isTouch = false;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_isTouch = false;
        }

        /// <summary>
        /// Searched again on every drag event, without caching. When no ancestor has a ScrollRect,
        /// the drag handlers do nothing and a drag never cancels the press.
        /// </summary>
        private bool findScrollRect(out ScrollRect scroll)
        {
            scroll = GetComponentInParent<ScrollRect>();
            if (scroll != null)
                return true;
            return false;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            ScrollRect scr;
            if (findScrollRect(out scr))
            {
                //  スクロールする（イベントをスクロールに渡す）
                scr.OnBeginDrag(eventData);
                // Recorded after forwarding the event, and used as the start point by OnDrag.
                // Without a ScrollRect it keeps its previous value.
                m_OnPointerNormPos = scr.normalizedPosition;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            ScrollRect scr;
            if (findScrollRect(out scr))
            {
                //  スクロールする（イベントをスクロールに渡す）
                scr.OnDrag(eventData);

                // Example: start y 0.50, current y 0.38, difference 0.12 > 0.1, so the press is
                // cancelled. Only the y axis is compared, so horizontal scrolling never cancels
                // it.
                if (m_boundaryHeight < Mathf.Abs(m_OnPointerNormPos.y - scr.normalizedPosition.y))
                {
                    m_isTouch = false;
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            ScrollRect scr;
            if (findScrollRect(out scr))
            {
                //  スクロールする（イベントをスクロールに渡す）
                scr.OnEndDrag(eventData);
            }
        }

        /// <summary>
        /// Method form of the boundaryHeight setter; it writes the same field.
        /// </summary>
        public void setBoundary(float boundary)
        {
            m_boundaryHeight = boundary;
        }
    }
}
