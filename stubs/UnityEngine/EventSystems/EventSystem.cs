// Stand-in for the Unity engine's event system (UnityEngine.EventSystems): UIBehaviour, the EventSystem that
// must be enabled for input to reach the UI, the event data and the pointer and drag handler interfaces.
// The host's input (PointerInput) plays the input module's part.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        /// <summary>The enabled event system of the scene; null when it is switched off (then input does nothing).</summary>
        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => !IsAlive(s));
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
        }

        void OnEnable() { if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        void OnDisable() => s_Systems.Remove(this);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        /// <summary>Always null: the UI is a screen overlay.</summary>
        public Camera pressEventCamera => null;
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
