// Stand-in for the Unity engine: AudioClip, AudioSource and AudioType. There is no sound: a source "plays" a
// clip for the clip's length of simulated time, and every clip played is recorded for the host to show.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioType { MPEG = 13, WAV = 20 }

    public class AudioClip : Object
    {
        /// <summary>Interleaved samples; null is silence of m_Samples frames.</summary>
        internal float[] m_Data;
        internal int m_Samples, m_Channels, m_Frequency;

        /// <summary>A blank clip: one second of silence, 44100 Hz mono.</summary>
        internal AudioClip() { m_Samples = 44100; m_Channels = 1; m_Frequency = 44100; }
        /// <summary>A clip of interleaved samples (the WAV decoder makes clips through this).</summary>
        internal AudioClip(string name, float[] samples, int channels, int frequency)
        {
            this.name = name;
            m_Channels = Math.Max(1, channels);
            m_Frequency = Math.Max(1, frequency);
            m_Data = samples ?? new float[0];
            m_Samples = m_Data.Length / m_Channels;
        }

        /// <summary>A clip of lengthSamples frames of silence, to fill with SetData.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(name, new float[Math.Max(0, lengthSamples) * Math.Max(1, channels)], channels, frequency);
        }

        /// <summary>Writes interleaved samples from the frame offsetSamples on (those past the end are dropped).</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            if (m_Data == null) m_Data = new float[m_Samples * m_Channels];
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length && start + i < m_Data.Length; i++)
            {
                if (start + i >= 0) m_Data[start + i] = data[i];
            }
            return true;
        }

        public float length => (float)m_Samples / m_Frequency;
        public int samples => m_Samples;
        public int channels => m_Channels;
        public int frequency => m_Frequency;

        /// <summary>Fills data with the interleaved samples from the frame offsetSamples on (silence past the end).</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length; i++)
            {
                int j = start + i;
                data[i] = m_Data != null && j >= 0 && j < m_Data.Length ? m_Data[j] : 0f;
            }
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>The name of every clip played (Play, PlayOneShot), oldest first; the host and tests read it.</summary>
        public static List<string> Played { get; } = new List<string>();

        [SerializeField] internal AudioClip m_Clip;
        [SerializeField] internal float m_Volume = 1f;
        [NonSerialized] internal float m_Start, m_Until;
        [NonSerialized] internal bool m_Playing;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        /// <summary>True from Play until the clip's length (or the longest one-shot's) has passed on the simulated clock.</summary>
        public bool isPlaying => m_Playing && Elapsed(m_Start) < m_Until;

        public void Play()
        {
            if (m_Clip == null || !CanPlay()) return;
            Begin(m_Clip, false);
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            Begin(clip, true);
        }
        public void Stop() => m_Playing = false;

        void Begin(AudioClip c, bool oneShot)
        {
            float left = isPlaying && oneShot ? m_Until - Elapsed(m_Start) : 0f;
            m_Start = Time.time;
            m_Until = Math.Max(c.length, left);
            m_Playing = true;
            Played.Add(c.name);
        }
        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }
        void OnDisable() => Stop();

        /// <summary>Seconds since a time on the simulated clock, rounded so that 30 frames make exactly one second.</summary>
        internal static float Elapsed(float since) => (float)Math.Round(Time.time - since, 4);
    }
}
