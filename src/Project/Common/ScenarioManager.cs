using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The scenario screen: plays a scenario (ScenarioData as JSON, the text NAME of the bundle
    /// scenario/story/NAME) a line at a time: the speaker, the English and Japanese texts, the voice. The next
    /// button goes on; after the last line the scenario ends (EndConnect); the retire button gives it up
    /// (RetireConnect). A subclass starts it in ScenarioInit and reports the end and the retire.
    /// </summary>
    public abstract class ScenarioManager : MonoBehaviour
    {
        [SerializeField] private Text _nameText = default;
        [SerializeField] private Text _englishText = default;
        [SerializeField] private Text _japaneseText = default;
        [SerializeField] private Button _nextButton = default;
        [SerializeField] private Button _retireButton = default;

        private ScenarioData m_scenario;
        private int m_line;
        private bool m_isEnd;
        private AudioSource m_audio;

        private void Start()
        {
            m_audio = gameObject.AddComponent<AudioSource>();
            _nextButton.onClick.AddListener(NextLine);
            _retireButton.onClick.AddListener(() =>
            {
                if (!m_isEnd)
                {
                    StartCoroutine(RetireConnect(new RetireRequest { retirePart = m_line + 1, lpt = (int)PlayData.Instance.LPTMode }));
                }
            });
            ScenarioInit();
        }

        protected virtual void ScenarioInit()
        {
        }

        protected virtual IEnumerator RetireConnect(RetireRequest request)
        {
            yield break;
        }

        protected virtual IEnumerator EndConnect()
        {
            yield break;
        }

        /// <summary>Loads the scenario and shows its first line; without one, a popup leads back to the home.</summary>
        public void StartScenario(string scenarioName)
        {
            string bundleName = "scenario/" + DataManager.ScenarioType.Story.ToString().ToLowerInvariant() + "/" + scenarioName;
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(bundleName);
            TextAsset text = bundle != null ? bundle.LoadAsset<TextAsset>(scenarioName) : null;
            if (text == null)
            {
                PopupManager.ShowErrorPopup("シナリオデータの読込に失敗しました。", () =>
                {
                    PopupManager.ReleasePopup();
                    SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
                });
                return;
            }
            m_scenario = JsonUtility.FromJson<ScenarioData>(text.text);
            m_line = 0;
            ShowLine();
        }

        private void NextLine()
        {
            if (m_scenario == null || m_isEnd)
            {
                return;
            }
            if (m_line + 1 < m_scenario.ScenarioList.Count)
            {
                m_line++;
                ShowLine();
                return;
            }
            m_isEnd = true;
            StartCoroutine(EndConnect());
        }

        private void ShowLine()
        {
            ScenarioData.ScenarioDetails details = m_scenario.ScenarioList[m_line];
            _nameText.text = details.Name;
            _englishText.text = details.EnglishText;
            _japaneseText.text = details.JapaneseText;
            StartCoroutine(VoiceManager.PlayVoice(details.Name, details.VoiceText, m_audio));
        }
    }
}
