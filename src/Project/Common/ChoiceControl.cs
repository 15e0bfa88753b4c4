using ToolSystem.Gfx;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The choices panel of the older say-it screens: one layout for one, two or three choices, each choice an
    /// object holding its texts. Once a choice is judged, the others are hidden.
    /// </summary>
    public class ChoiceControl : MonoBehaviour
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

        /// <summary>Hides every choice of the layout but the one whose text is the English or Japanese answer.</summary>
        public void HideOtherChoice(CHOICE_TYPE type, string answerEn, string answerJp)
        {
            if (m_choiceLayouts == null || (int)type >= m_choiceLayouts.Length)
            {
                return;
            }
            foreach (Transform choice in m_choiceLayouts[(int)type].transform)
            {
                bool isAnswer = false;
                foreach (Text text in choice.GetComponentsInChildren<Text>(true))
                {
                    if (text.text == answerEn || text.text == answerJp)
                    {
                        isAnswer = true;
                    }
                }
                choice.gameObject.SetActive(isAnswer);
            }
        }
    }
}
