using ToolSystem.Gfx;
using UnityEngine;

namespace Project.Quest
{
    /// <summary>The "good work" animation at a quest's end: it plays its in and out once it is shown.</summary>
    public class QuestEndAnimation : MonoBehaviour
    {
        [SerializeField]
        private UguiInfoComponent m_layout;

        private void Start()
        {
            m_layout.View.StartAllAnimGoStop("go_in", "st_out");
        }

        public bool IsPlaying()
        {
            return m_layout.View.IsPlayingAll();
        }
    }
}
