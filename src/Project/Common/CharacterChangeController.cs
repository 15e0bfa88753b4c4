using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The AI conversation popup's page of characters: a button for each character of the conversation
    /// (PlayData.m_selectCharacterName and m_selectCharacterID); the one tapped is the character talked with
    /// (PlayData.m_playCharacterID). The popup's back button leaves the page.
    /// </summary>
    public class CharacterChangeController : MonoBehaviour
    {
        [SerializeField] private Transform m_content;
        /// <summary>The template of a character's button (inactive), with its name (Text child "Name").</summary>
        [SerializeField] private Button m_characterButton;

        /// <summary>Builds the page's buttons anew from the conversation's characters.</summary>
        public IEnumerator CreatePanel()
        {
            foreach (Transform child in m_content)
            {
                if (child != m_characterButton.transform)
                {
                    Destroy(child.gameObject);
                }
            }
            yield return null;
            for (int i = 0; i < PlayData.Instance.m_selectCharacterID.Count; i++)
            {
                int id = PlayData.Instance.m_selectCharacterID[i];
                string name = PlayData.Instance.m_selectCharacterName[i];
                Button button = Instantiate(m_characterButton, m_content);
                button.gameObject.SetActive(true);
                button.name = "Chara_" + name;
                button.transform.Find("Name").GetComponent<Text>().text = PlayData.GetCharName(name);
                button.onClick.AddListener(() => PlayData.Instance.m_playCharacterID = id);
            }
        }
    }
}
