// Stand-in for the Unity engine: Animator, AnimatorStateInfo, Animation, AnimationClip and
// RuntimeAnimatorController. Nothing moves: a state's normalizedTime grows with the simulated clock at one per
// clip length (the clip named like the state, else one second) times speed; an Animation plays for a second.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; internal set; } = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
        internal RuntimeAnimatorController() { }
        public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal float m_NormalizedTime;
        public float normalizedTime => m_NormalizedTime;
    }

    public class Animator : Behaviour
    {
        /// <summary>A placed Animator has a controller; a blank one (no clips) stands in for it.</summary>
        [SerializeField] internal RuntimeAnimatorController m_Controller = new RuntimeAnimatorController();
        [SerializeField] internal bool m_KeepStateOnDisable;
        [NonSerialized] internal string m_State = "";
        [NonSerialized] internal float m_Speed = 1f, m_StartNormalized, m_StartTime = Time.time;
        [NonSerialized] internal bool m_Paused;
        [NonSerialized] internal readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }
        public bool keepAnimatorStateOnDisable { get => m_KeepStateOnDisable; set => m_KeepStateOnDisable = value; }
        public float speed { get => m_Speed; set { Rebase(); m_Speed = value; } }

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = stateName ?? "";
            m_StartNormalized = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
            m_StartTime = Time.time;
        }
        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_NormalizedTime = NormalizedTime() };

        float NormalizedTime() => m_Paused ? m_StartNormalized : m_StartNormalized + AudioSource.Elapsed(m_StartTime) * m_Speed / ClipLength();
        float ClipLength()
        {
            if (m_Controller != null && m_Controller.animationClips != null)
                foreach (var c in m_Controller.animationClips)
                    if (c != null && c.name == m_State && c.length > 0f) return c.length;
            return 1f;
        }
        void Rebase() { m_StartNormalized = NormalizedTime(); m_StartTime = Time.time; }

        void OnEnable()
        {
            if (!m_KeepStateOnDisable) { m_State = ""; m_StartNormalized = 0f; }
            m_StartTime = Time.time;
            m_Paused = false;
        }
        void OnDisable() { Rebase(); m_Paused = true; }
    }

    public class Animation : Behaviour
    {
        [NonSerialized] internal float m_Start;
        [NonSerialized] internal bool m_Playing;

        /// <summary>Plays the default clip: one second of simulated time.</summary>
        public bool Play() { m_Start = Time.time; m_Playing = true; return true; }
        public bool isPlaying => m_Playing && AudioSource.Elapsed(m_Start) < 1f;
        void OnDisable() => m_Playing = false;
    }
}
