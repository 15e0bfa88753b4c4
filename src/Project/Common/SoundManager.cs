using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// Plays the sound effects and the background music. Boot creates it once; it is kept across scene loads.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        public static SoundManager Instance { get; private set; }

        /// <summary>The sound effects; each plays the clip Sound/SE/&lt;name&gt;.</summary>
        public enum AudioData
        {
            ButtonSelect,
            QuestionCorrect,
            QuestionCorrect_P1,
            QuestionCorrect_P3,
            QuestionIncorrect,
        }

        private AudioSource m_seSource;
        private AudioSource m_bgmSource;

        private void Awake()
        {
            Instance = this;
            m_seSource = gameObject.AddComponent<AudioSource>();
            m_bgmSource = gameObject.AddComponent<AudioSource>();
        }

        /// <summary>Plays a sound effect; with stopOther, the one playing is stopped first.</summary>
        public void PlaySE(AudioData data, bool stopOther = false)
        {
            if (stopOther)
            {
                m_seSource.Stop();
            }
            m_seSource.PlayOneShot(Resources.Load<AudioClip>("Sound/SE/" + data));
        }

        public void StopBGM()
        {
            m_bgmSource.Stop();
        }
    }
}
