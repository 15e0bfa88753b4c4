// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): LayoutUGUIToggle, the layout's on/off
// button. It is a UI Toggle (Toggle gives its on/off state): a click on the valid toggle flips it, then fires
// onClick.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ToolSystem.Gfx
{
    public class LayoutUGUIToggle : Toggle
    {
        [SerializeField] Button.ButtonClickedEvent m_OnClick = new Button.ButtonClickedEvent();

        public Button.ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        public Toggle Toggle => this;

        public void SetValid(bool valid) => interactable = valid;

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !interactable) return;
            base.OnPointerClick(eventData);
            m_OnClick.Invoke();
        }
    }
}
