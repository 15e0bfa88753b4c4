// Stand-in for the Julius speech recogniser plug-in: it listens to the microphone (MicrophoneFeed, fed by the
// host) and moves through its statuses as the callers poll it, frame by frame on the simulated clock:
// Initialize → Start (listening, a frame after StartJulius) → Recognition (speech heard) → ToEnd → End (the
// result and the recording are ready). Stop ends a recognition (End for one frame, then Initialize); in auto
// mode it ends by itself once the speech is followed by the tail margin's silence, stamping the end of speech
// (SpeechStop), and waits at End until Exit or the next start. Dictionaries are word lists in the data folder
// (data/Julius/SayIt/PACK/DICT.txt, data/Julius/ORG/QUEST/N.txt, data/Julius/TYPE/SCENARIO/DICT.txt, one
// accepted sentence a line); while any is enabled, only their words are recognised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Project.Common
{
    public class JuliusManager
    {
        public enum Status
        {
            Non,
            Initialize,
            Start,
            Recognition,
            ToEnd,
            End,
            Disposed,
            /// <summary>The older spelling of Non.</summary>
            NONE = Non,
        }

        /// <summary>The status of a plug-in not yet initialised, which Clear returns it to.</summary>
        public static readonly Status FRUN = Status.Non;

        private const float VOLUME_SPEAKING = 600f;
        private const float TAIL_MARGIN_AUTO = 0.5f;
        private const float TAIL_MARGIN_PUSH = 3.0f;
        private const float REJECT_LONG_SECONDS = 10f;
        private const float REJECT_LONG_AI_SECONDS = 30f;

        private static JuliusManager s_instance;
        public static JuliusManager Instance => s_instance ??= new JuliusManager();

        /// <summary>Called when the plug-in ends a recognition by itself (not through Stop).</summary>
        public Action StopJuliusAction;

        private readonly List<string> m_loaded = new List<string>();
        private readonly HashSet<string> m_enabled = new HashSet<string>();
        private readonly Dictionary<string, List<string>> m_sentences = new Dictionary<string, List<string>>();
        private readonly List<(string text, float start, float length)> m_heard = new List<(string, float, float)>();

        private Status m_status = Status.Non;
        private int m_startFrame = -1;
        private int m_endFrame = -1;
        private int m_idleFrame = -1;
        private int m_nonFrame = -1;
        private float m_speechEnd;
        private float m_tailMargin = TAIL_MARGIN_AUTO;
        private float m_rejectLongSeconds;

        static JuliusManager()
        {
            MicrophoneFeed.Listener = (text, start, length) => Instance.Hear(text, start, length);
            MicrophoneFeed.Cleared += () =>
            {
                s_instance = null;
                JuliusResult.Forget();
            };
        }

        public static Status GetStatus()
        {
            Instance.Advance();
            return Instance.m_status;
        }

        /// <summary>True while speech is being recognised.</summary>
        public static bool IsRecording() => GetStatus() == Status.Recognition;

        /// <summary>The dictionaries loaded, by name.</summary>
        public List<string> GetLoadDictionarys => m_loaded;

        public JuliusResult GetResult()
        {
            Advance();
            return JuliusResult.GetInstance();
        }

        /// <summary>Readies the plug-in with no dictionary; a recognition in progress is dropped.</summary>
        public void Initialize()
        {
            Advance();
            m_loaded.Clear();
            m_enabled.Clear();
            m_sentences.Clear();
            Idle();
        }

        /// <summary>Starts listening (status Start from the next frame); false while it is already listening.</summary>
        public bool StartJulius(bool withAudioOutput = false)
        {
            Advance();
            if (m_status == Status.Start || m_status == Status.Recognition || m_status == Status.ToEnd || m_status == Status.Disposed)
            {
                return false;
            }
            JuliusResult.GetInstance().Initialize();
            m_heard.Clear();
            m_status = Status.Initialize;
            m_endFrame = m_idleFrame = -1;
            m_startFrame = Time.frameCount + 1;
            return true;
        }

        /// <summary>Stops listening: a recognition goes ToEnd, then End for one frame, then Initialize.</summary>
        public void Stop(bool isAbort = false)
        {
            Advance();
            if (m_status == Status.Start || m_status == Status.Recognition)
            {
                BeginEnd(false, Time.frameCount);
            }
            else if (m_status == Status.End || m_status == Status.Initialize)
            {
                Idle();
            }
            else if (m_status == Status.ToEnd)
            {
                m_idleFrame = m_endFrame + 1;
            }
        }

        /// <summary>Leaves a finished (or running) recognition: back to Initialize, the result kept as it is.</summary>
        public void Exit()
        {
            Advance();
            if (m_status != Status.Non && m_status != Status.Disposed)
            {
                Idle();
            }
        }

        /// <summary>Releases the plug-in: Disposed now, Non (FRUN) from the next frame.</summary>
        public void Clear()
        {
            Advance();
            m_loaded.Clear();
            m_enabled.Clear();
            m_sentences.Clear();
            m_heard.Clear();
            JuliusResult.GetInstance().Initialize();
            m_startFrame = m_endFrame = m_idleFrame = -1;
            m_status = Status.Disposed;
            m_nonFrame = Time.frameCount + 1;
        }

        /// <summary>The microphone's level (0 to about 1200) while it listens.</summary>
        public float GetVolume()
        {
            Advance();
            if (m_status != Status.Start && m_status != Status.Recognition) return 0f;
            float now = Time.time;
            return m_heard.Any(h => now >= h.start && now < h.start + h.length) ? VOLUME_SPEAKING : 0f;
        }

        // ---- dictionaries ----

        public bool ExistsDictionaryFile(int packId, int dictionaryId) => File.Exists(DictionaryPath("SayIt", packId.ToString(), dictionaryId.ToString()));
        public bool ExistsDictionaryFileORG(int questId, int number) => File.Exists(DictionaryPath("ORG", questId.ToString(), number.ToString()));
        public bool ExistsDictionaryFile(string scenarioName, string dictionaryName, Enum scenarioType) => File.Exists(DictionaryPath(scenarioType.ToString(), scenarioName, dictionaryName));

        public void SetDictionary(int packId, int dictionaryId) => Load("SayIt", packId.ToString(), dictionaryId.ToString());
        public void SetDictionaryORG(int questId, int number) => Load("ORG", questId.ToString(), number.ToString());
        public void SetDictionary(string scenarioName, string dictionaryName, Enum scenarioType) => Load(scenarioType.ToString(), scenarioName, dictionaryName);

        /// <summary>Lets the loaded dictionary's words be recognised; false when it is not loaded.</summary>
        public bool EnableDictionary(string name)
        {
            if (!m_loaded.Contains(name)) return false;
            m_enabled.Add(name);
            return true;
        }

        public void DisableDictionary(string name) => m_enabled.Remove(name);

        // ---- how recognition ends ----

        /// <summary>Auto mode ends a recognition after a short silence; push mode waits far longer (for the release).</summary>
        public void ChangeTailmargin(bool isAutoMode) => SetMode(isAutoMode);

        /// <summary>As ChangeTailmargin(bool); the stand-in's margin does not depend on the expected answer.</summary>
        public void ChangeTailmargin(string answer, bool isAutoMode) => SetMode(isAutoMode);

        /// <summary>Rejects speech longer than 10 seconds when on.</summary>
        public void ChangeRejectLong(bool isReject) => m_rejectLongSeconds = isReject ? REJECT_LONG_SECONDS : 0f;

        /// <summary>Rejects speech longer than 30 seconds (the AI conversation's turns) when on.</summary>
        public void ChangeRejectLongAI(bool isReject) => m_rejectLongSeconds = isReject ? REJECT_LONG_AI_SECONDS : 0f;

        private void SetMode(bool isAutoMode)
        {
            m_tailMargin = isAutoMode ? TAIL_MARGIN_AUTO : TAIL_MARGIN_PUSH;
        }

        // ---- the plug-in's work ----

        /// <summary>The microphone heard the text; kept when listening.</summary>
        private bool Hear(string text, float start, float length)
        {
            Advance();
            if (m_status != Status.Start && m_status != Status.Recognition) return false;
            m_heard.Add((text, start, length));
            m_speechEnd = Math.Max(m_speechEnd, start) + length;
            m_status = Status.Recognition;
            return true;
        }

        /// <summary>Carries out the transitions due by this frame.</summary>
        private void Advance()
        {
            int frame = Time.frameCount;
            if (m_startFrame >= 0 && frame >= m_startFrame)
            {
                m_startFrame = -1;
                m_status = Status.Start;
                m_speechEnd = 0f;
                JuliusResult.GetInstance().AddEventTime(JuliusResult.EventTime.SpeechReady, DateTime.Now);
            }
            float selfEnd = m_speechEnd + m_tailMargin;
            if (m_status == Status.Recognition && Time.time >= selfEnd)
            {
                JuliusResult.GetInstance().AddEventTime(JuliusResult.EventTime.SpeechStop, DateTime.Now);
                BeginEnd(true, (int)Math.Ceiling(selfEnd * EngineHost.FramesPerSecond - 0.001f));
                StopJuliusAction?.Invoke();
            }
            if (m_status == Status.ToEnd && frame >= m_endFrame)
            {
                Finish();
                m_status = Status.End;
            }
            if (m_status == Status.End && m_idleFrame >= 0 && frame >= m_idleFrame)
            {
                Idle();
            }
            if (m_status == Status.Disposed && frame >= m_nonFrame)
            {
                m_status = Status.Non;
            }
        }

        /// <summary>ToEnd from the frame the end was due; End the frame after, and Initialize the next one when stopped.</summary>
        private void BeginEnd(bool bySelf, int frame)
        {
            m_status = Status.ToEnd;
            m_endFrame = frame + 1;
            m_idleFrame = bySelf ? -1 : frame + 2;
            m_speechEnd = Math.Min(m_speechEnd, (float)frame / EngineHost.FramesPerSecond);
        }

        private void Idle()
        {
            m_startFrame = m_endFrame = m_idleFrame = -1;
            m_status = Status.Initialize;
        }

        /// <summary>The result of what was heard: the words the enabled dictionaries know (all when none is enabled),
        /// nothing for speech longer than the reject limit; the recording of what was said; RecEnd.</summary>
        private void Finish()
        {
            string said = string.Join(" ", m_heard.Select(h => h.text));
            float recorded = m_heard.Count == 0 ? 0f : m_speechEnd - m_heard[0].start;
            float speaking = Math.Min(m_heard.Sum(h => h.length), recorded);

            string sentence = said;
            if (m_enabled.Count > 0)
            {
                var known = new HashSet<string>(m_enabled.SelectMany(d => m_sentences[d]).SelectMany(JuliusResult.Words));
                sentence = string.Join(" ", said.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Where(w => JuliusResult.Words(w).Count > 0 && JuliusResult.Words(w).All(known.Contains)));
            }
            if (m_rejectLongSeconds > 0f && speaking > m_rejectLongSeconds)
            {
                sentence = "";
            }

            JuliusResult result = JuliusResult.GetInstance();
            result.SetRecognition(sentence, speaking);
            result.WriteRecording(said, recorded);
            result.AddEventTime(JuliusResult.EventTime.RecEnd, DateTime.Now);
            m_heard.Clear();
        }

        private static string DictionaryPath(string kind, string folder, string name) => Path.Combine(Application.dataPath, "Julius", kind, folder, name + ".txt");

        private void Load(string kind, string folder, string name)
        {
            Advance();
            string path = DictionaryPath(kind, folder, name);
            if (!File.Exists(path))
            {
                Debug.Log("Julius: no dictionary " + path);
                return;
            }
            string key = kind + "/" + folder + "/" + name;
            m_sentences[key] = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).ToList();
            if (!m_loaded.Contains(key)) m_loaded.Add(key);
            m_enabled.Add(key);
            if (m_status == Status.Non) m_status = Status.Initialize;
        }
    }
}
