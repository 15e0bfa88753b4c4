// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): LayoutUGUIButton, the layout's button. It
// is a UI Button (so a click from the host's pointer input fires onClick while it is valid, and it shows as a
// button), that also knows whether the finger is down on it (IsPress).
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ToolSystem.Gfx
{
    public class LayoutUGUIButton : Button, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [NonSerialized] bool m_Press;

        /// <summary>True from a press on the valid button until the finger lifts or leaves it.</summary>
        public bool IsPress => m_Press && IsActive() && interactable;

        /// <summary>A valid button takes clicks; an invalid one doesn't.</summary>
        public void SetValid(bool valid) => interactable = valid;

        /// <summary>The second argument is about how an invalid button looks; nothing is drawn here, so only
        /// the validity counts.</summary>
        public void SetValid(bool valid, bool keepLook) => interactable = valid;

        public virtual void OnPointerDown(PointerEventData eventData) { if (IsActive() && interactable) m_Press = true; }
        public virtual void OnPointerUp(PointerEventData eventData) => m_Press = false;
        public virtual void OnPointerExit(PointerEventData eventData) => m_Press = false;
        void OnDisable() => m_Press = false;
    }
}
