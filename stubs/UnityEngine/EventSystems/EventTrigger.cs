// Stand-in for the Unity engine's EventTrigger: a list of entries, each an event type and a callback, called
// when the pointer or drag event of that type reaches the object.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Each handler method runs every entry whose eventID matches, in list order, with the event
    /// data. This stub knows only seven event types, unlike Unity, whose EventTriggerType also has
    /// enter, scroll, drop, select and submit events among others.
    /// </summary>
    public enum EventTriggerType { PointerExit, PointerDown, PointerUp, PointerClick, Drag, BeginDrag, EndDrag }

    public class EventTrigger : MonoBehaviour, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] List<Entry> m_Delegates = new List<Entry>();
        public List<Entry> triggers { get => m_Delegates; set => m_Delegates = value; }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in m_Delegates.ToArray())
                if (entry != null && entry.eventID == id) entry.callback?.Invoke(eventData);
        }

        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
    }
}
