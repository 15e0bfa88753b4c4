// Stand-in for the Unity engine's UI InputField: it keeps its text and fires onValueChanged when the text
// changes; the host's typing (PointerInput.Type) sends each char through onValidateInput, then ends the edit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] OnValidateInput m_OnValidateInput;
        [NonSerialized] bool m_Focused;

        /// <summary>Setting a different text fires onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set { value ??= ""; if (m_Text == value) return; m_Text = value; m_OnValueChanged.Invoke(value); }
        }
        /// <summary>By default the Graphic on the child named "Placeholder" (as Unity's new InputField has).</summary>
        public Graphic placeholder
        {
            get { if (m_Placeholder == null) m_Placeholder = transform.Find("Placeholder")?.GetComponent<Graphic>(); return m_Placeholder; }
            set => m_Placeholder = value;
        }
        public bool isFocused => m_Focused;
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }

        /// <summary>The user selects the whole text and types <paramref name="input"/>, then leaves the field.</summary>
        internal void TypeText(string input)
        {
            m_Focused = true;
            try
            {
                bool hadText = m_Text.Length > 0, typed = false;
                m_Text = "";
                foreach (char c in input)
                {
                    char added = m_OnValidateInput != null ? m_OnValidateInput(m_Text, m_Text.Length, c) : c;
                    if (added == '\0') continue;
                    typed = true;
                    m_Text += added;
                    m_OnValueChanged.Invoke(m_Text);
                }
                if (hadText && !typed) m_OnValueChanged.Invoke(m_Text);
            }
            finally { m_Focused = false; }
            m_OnEndEdit.Invoke(m_Text);
        }
    }
}
