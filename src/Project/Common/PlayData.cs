using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The session's state that the screens read and write: account, mode flags, the chosen lesson and its
    /// results. Boot creates it once; it is kept across scene loads.
    /// </summary>
    public class PlayData : MonoBehaviour
    {
        public static PlayData Instance { get; private set; }

        /// <summary>Which kind of page a lesson was started from; Non when it was not started from a page top.</summary>
        public enum Category { Non, Quest, Special, Story, Training }

        public Category isPageTop = Category.Non;
        public LanguageType Language = LanguageType.Japanese;
        public bool isOrganization;
        public bool IsEnvisionFlag;
        public bool isGeneralMode;
        public bool isCreateGeneral;

        private void Awake()
        {
            Instance = this;
        }
    }
}
