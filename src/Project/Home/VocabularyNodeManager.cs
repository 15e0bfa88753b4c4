using ToolSystem.Gfx;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Home
{
    /// <summary>
    /// A row of the vocabulary book's list: a letter's label, or a word with its meaning. Tapping a word opens it
    /// to its reading; its speaker plays the word's voice through the book.
    /// </summary>
    public class VocabularyNodeManager : MonoBehaviour, IReuseScrollItem
    {
        [SerializeField] private GameObject _label = default;
        [SerializeField] private Text _labelText = default;
        [SerializeField] private GameObject _word = default;
        [SerializeField] private Text _enText = default;
        [SerializeField] private Text _jpText = default;
        [SerializeField] private GameObject _details = default;
        [SerializeField] private Text _soundText = default;
        [SerializeField] private Button _openButton = default;
        [SerializeField] private Button _voiceButton = default;

        private VocabularyNodeNodeData m_data;

        private void Awake()
        {
            _openButton.onClick.AddListener(OpenButton_OnClick);
            _voiceButton.onClick.AddListener(VoiceButton_OnClick);
        }

        /// <summary>Shows a row's data; the row is named after its word (a label after its letter).</summary>
        public void SetItemData(int index, object data)
        {
            m_data = (VocabularyNodeNodeData)data;
            bool isLabel = m_data.isStatus == VocabularyNodeNodeData.Status.lavel;
            gameObject.name = isLabel ? "Label" + m_data.isJp : m_data.isEn;
            _label.SetActive(isLabel);
            _word.SetActive(!isLabel);
            _labelText.text = isLabel ? m_data.isJp : "";
            _enText.text = isLabel ? "" : m_data.isEn;
            _jpText.text = isLabel ? "" : m_data.isJp;
            _soundText.text = isLabel ? "" : m_data.isEnSound;
            _details.SetActive(m_data.isStatus == VocabularyNodeNodeData.Status.NormalOn);
        }

        /// <summary>Lets the row's buttons take taps (true) or not, as while a voice plays.</summary>
        public void ChangeTouchButton(bool isActive)
        {
            _openButton.interactable = isActive;
            _voiceButton.interactable = isActive;
        }

        private void OpenButton_OnClick()
        {
            m_data.isStatus = m_data.isStatus == VocabularyNodeNodeData.Status.NormalOn ? VocabularyNodeNodeData.Status.NormalOff : VocabularyNodeNodeData.Status.NormalOn;
            _details.SetActive(m_data.isStatus == VocabularyNodeNodeData.Status.NormalOn);
        }

        private void VoiceButton_OnClick()
        {
            string moji = VocabularyData.GetInitials(m_data.isEn).ToString().ToLowerInvariant();
            GetComponentInParent<VocabularyBookController>().PlayVocabularyVoice(moji, m_data.fileName);
        }
    }
}
