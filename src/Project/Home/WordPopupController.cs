using UnityEngine;
using UnityEngine.UI;

namespace Project.Home
{
    /// <summary>
    /// The letters of the small popup, for the vocabulary book's jump: a button for each of A to Z and one for
    /// the words of other initials. They show once SetupInfo opens the choice; the letter tapped last is the
    /// one chosen.
    /// </summary>
    public class WordPopupController : MonoBehaviour
    {
        /// <summary>A to Z, then the other initials (VocabularyData.AlphabetData order).</summary>
        [SerializeField] private Button[] _alphabetButtons = default;
        [SerializeField] private Text _currentText = default;

        private VocabularyData.AlphabetData m_current = VocabularyData.AlphabetData.A;

        private void Awake()
        {
            for (int i = 0; i < _alphabetButtons.Length; i++)
            {
                VocabularyData.AlphabetData alphabet = (VocabularyData.AlphabetData)i;
                _alphabetButtons[i].onClick.AddListener(() => Select(alphabet));
                _alphabetButtons[i].gameObject.SetActive(false);
            }
            _currentText.gameObject.SetActive(false);
        }

        /// <summary>Shows the letters with the one chosen before.</summary>
        public void SetupInfo(VocabularyData.AlphabetData current)
        {
            foreach (Button button in _alphabetButtons)
            {
                button.gameObject.SetActive(true);
            }
            _currentText.gameObject.SetActive(true);
            Select(current);
        }

        /// <summary>The letter chosen, as its VocabularyData.AlphabetData number.</summary>
        public int GetCurrentAlphabet()
        {
            return (int)m_current;
        }

        private void Select(VocabularyData.AlphabetData alphabet)
        {
            m_current = alphabet;
            _currentText.text = alphabet == VocabularyData.AlphabetData.Otherwise ? "その他" : alphabet.ToString();
        }
    }
}
