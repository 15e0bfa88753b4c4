using System.Collections;
using ToolSystem.Gfx;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The choices panel of the practice screen: one layout for one, two or three choices. A choice chosen is
    /// marked by its name ("non" for none); ChoiceOut plays the layout's exit and waits for it. In the debug build
    /// a tapped choice's sentence waits in DebugSelectSentence to be judged as if spoken.
    /// </summary>
    public class EnvisionChoiceControl : MonoBehaviour
    {
        public enum CHOICE_TYPE
        {
            TYPE_1P,
            TYPE_2P,
            TYPE_3P,
        }

        /// <summary>The layouts of one, two and three choices, in CHOICE_TYPE order.</summary>
        [SerializeField]
        private UguiInfoComponent[] m_choiceLayouts;

        /// <summary>The sentence of the choice tapped in the debug build, to judge as if spoken; empty when none waits.</summary>
        [HideInInspector]
        public string DebugSelectSentence = "";

        private string m_selected = "non";

        /// <summary>Plays the exit of the choices' layout and waits until it has played.</summary>
        public IEnumerator ChoiceOut(CHOICE_TYPE type)
        {
            if (m_choiceLayouts == null || (int)type >= m_choiceLayouts.Length)
            {
                yield break;
            }
            AbsoluteLayout layout = m_choiceLayouts[(int)type].View;
            layout.StartAllAnimGoStop("go_out", "st_out");
            while (layout.IsPlayingAll())
            {
                yield return null;
            }
        }

        /// <summary>Marks the choice of that name as the one chosen ("non": none).</summary>
        public void ChoiceSelect(string choiceName)
        {
            m_selected = choiceName;
        }
    }
}
