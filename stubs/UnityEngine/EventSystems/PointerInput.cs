// Stand-in for the Unity engine's input module: the host's input (the player's tap, type and swipe commands,
// tests), not a Unity name. It presses the screen at an object's position (Input shows the finger) and sends
// the pointer and drag events as Unity's input module does: each event goes to the first object, from the
// target up its parents, with an active and enabled component that handles it, and to all such components
// there. While the scene's EventSystem is switched off, nothing reaches the UI.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public static class PointerInput
    {
        /// <summary>How many Drag events (one a frame) a swipe sends.</summary>
        public const int SwipeSteps = 5;

        /// <summary>A click: PointerDown, PointerUp, PointerClick. True if a handler took any of them (a non-interactable Selectable doesn't count).</summary>
        public static bool Tap(GameObject target)
        {
            if (!Usable(target)) return false;
            var data = Data(target);
            Input.Press(data.position);
            bool ran = Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Input.Release();
            ran |= Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            ran |= Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return ran;
        }

        /// <summary>Puts the finger down on the object and sends PointerDown; it stays down until Release (hold-to-talk).</summary>
        public static bool Press(GameObject target)
        {
            if (!Usable(target)) return false;
            var data = Data(target);
            Input.Press(data.position);
            return Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
        }

        /// <summary>Lifts the finger (always), then sends PointerUp and PointerClick to the object.</summary>
        public static bool Release(GameObject target)
        {
            Input.Release();
            if (!Usable(target)) return false;
            var data = Data(target);
            bool ran = Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            ran |= Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return ran;
        }

        /// <summary>Types into the InputField on the object: from an empty text, char by char through onValidateInput
        /// (a '\0' drops the char), firing onValueChanged, then onEndEdit with the final text. False when there is
        /// no InputField there or it isn't interactable.</summary>
        public static bool Type(GameObject target, string text)
        {
            if (!Usable(target)) return false;
            var field = target.GetComponent<UI.InputField>();
            if (field == null || !field.IsActive() || !field.interactable) return false;
            EngineHost.Guard(() => field.TypeText(text ?? ""));
            return true;
        }

        /// <summary>A drag across frames: the finger goes down on the object (PointerDown), a frame runs; BeginDrag
        /// at the press point, then <see cref="SwipeSteps"/> Drag events, each moving the finger dx/SwipeSteps to the
        /// right (and dy/SwipeSteps up) and followed by a frame; the finger lifts (PointerUp, EndDrag) and a last frame
        /// runs. The frames let the app's Update see the finger (Input) move. True if a handler took any of the events.</summary>
        public static bool Swipe(GameObject target, float dx, float dy = 0f)
        {
            if (!Usable(target)) return false;
            var data = Data(target);
            Input.Press(data.position);
            bool ran = Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            EngineHost.Frame();
            if (Usable(target)) ran |= Send<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
            var step = new Vector2(dx / SwipeSteps, dy / SwipeSteps);
            for (int i = 0; i < SwipeSteps && Usable(target); i++)
            {
                data.position += step;
                data.delta = step;
                Input.Move(data.position);
                ran |= Send<IDragHandler>(target, h => h.OnDrag(data));
                EngineHost.Frame();
            }
            Input.Release();
            data.delta = Vector2.zero;
            if (Usable(target))
            {
                ran |= Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
                ran |= Send<IEndDragHandler>(target, h => h.OnEndDrag(data));
            }
            EngineHost.Frame();
            return ran;
        }

        /// <summary>False when the target is gone or inactive, or when the scene has an EventSystem and none is enabled.</summary>
        static bool Usable(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            return EventSystem.current != null || Object.FindObjectsOfType(typeof(EventSystem), true).Length == 0;
        }

        static PointerEventData Data(GameObject target)
        {
            Vector2 at = target.transform.position;
            return new PointerEventData(EventSystem.current) { position = at, pressPosition = at };
        }

        /// <summary>Sends an event to the first object up the chain that handles it; exceptions are logged, as in Unity.</summary>
        static bool Send<T>(GameObject target, Action<T> call) where T : class
        {
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).ToList();
                if (handlers.Count == 0) continue;
                bool ran = false;
                foreach (var c in handlers)
                {
                    if (!Object.IsAlive(c) || c is Behaviour b && !b.isActiveAndEnabled) continue;
                    ran |= !(c is UI.Selectable s && !s.interactable);
                    EngineHost.Guard(() => call((T)(object)c));
                }
                return ran;
            }
            return false;
        }
    }
}
