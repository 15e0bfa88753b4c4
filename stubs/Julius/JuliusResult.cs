// Stand-in for the Julius speech recogniser plug-in's result: what the last recognition heard (its second
// pass), the times of its events, the recording, and the scores worked out from what was heard against the
// expected answer (word overlap) and the speaking time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Project.Common
{
    public class JuliusResult
    {
        public enum EventTime
        {
            SpeechReady,
            SpeechStop,
            RecEnd,
        }

        /// <summary>One sentence of the second pass.</summary>
        public class Sentence
        {
            private readonly string m_text;
            internal Sentence(string text) { m_text = text; }
            public string GetStrResult() => m_text;
        }

        private static JuliusResult s_instance;

        /// <summary>The second pass: the sentence recognised, or none when nothing was heard.</summary>
        public List<Sentence> isPass2 = new List<Sentence>();

        private readonly Dictionary<EventTime, DateTime> m_eventTimes = new Dictionary<EventTime, DateTime>();
        private float m_speakingSeconds;
        private string m_answer;
        private string m_base64;

        public static JuliusResult GetInstance() => s_instance ??= new JuliusResult();

        internal static void Forget() => s_instance = null;

        /// <summary>Forgets the last recognition: its sentence, event times and scores' answer (the recording stays).</summary>
        public void Initialize()
        {
            isPass2.Clear();
            m_eventTimes.Clear();
            m_speakingSeconds = 0f;
            m_answer = null;
        }

        /// <summary>Keeps what the recogniser heard and how long it was spoken for.</summary>
        internal void SetRecognition(string sentence, float speakingSeconds)
        {
            isPass2.Clear();
            if (!string.IsNullOrEmpty(sentence)) isPass2.Add(new Sentence(sentence));
            m_speakingSeconds = speakingSeconds;
            m_answer = null;
        }

        public void AddEventTime(EventTime eventTime, DateTime time) => m_eventTimes[eventTime] = time;

        /// <summary>When the event happened; DateTime.MinValue when it has not.</summary>
        public DateTime GetEventTime(EventTime eventTime) => m_eventTimes.TryGetValue(eventTime, out DateTime time) ? time : DateTime.MinValue;

        /// <summary>The index of the first expected answer that is what was heard (letters and digits, case and
        /// spacing aside); -1 when none is.</summary>
        public int CheckAnser(List<string> answers)
        {
            string heard = Normalize(Heard());
            if (heard.Length == 0 || answers == null) return -1;
            for (int i = 0; i < answers.Count; i++)
            {
                if (Normalize(answers[i]) == heard)
                {
                    m_answer = answers[i];
                    return i;
                }
            }
            return -1;
        }

        /// <summary>How much of the answer was said: the share of its words that were heard, 0 to 1.</summary>
        public float GetPronunciation(string answer)
        {
            m_answer = answer;
            return Overlap(Words(answer), Words(Heard()));
        }

        /// <summary>How much of what was said belongs to the answer last scored or matched: the share of the heard
        /// words that are in it, 0 to 1.</summary>
        public float GetImpression() => m_answer == null ? 0f : Overlap(Words(Heard()), Words(m_answer));

        /// <summary>How close the speaking time came to the model voice's length (seconds), 0 to 1.</summary>
        public float GetFluency(float modelSeconds)
        {
            if (m_speakingSeconds <= 0f || modelSeconds <= 0f) return 0f;
            return Math.Min(m_speakingSeconds, modelSeconds) / Math.Max(m_speakingSeconds, modelSeconds);
        }

        /// <summary>The phonemes of what was heard. The stand-in has no acoustic model: it gives the heard words
        /// in lower case, separated by spaces.</summary>
        public IEnumerator GetPhoneme(Action<string> callback)
        {
            yield return null;
            callback?.Invoke(string.Join(" ", Words(Heard())).ToLowerInvariant());
        }

        /// <summary>Where the last recording is (a WAV file); it may not exist.</summary>
        public string GetRecordingFilePath() => Path.Combine(Application.temporaryCachePath, "Julius", "record.wav");

        public void ClearWaveFile()
        {
            string path = GetRecordingFilePath();
            if (File.Exists(path)) File.Delete(path);
        }

        /// <summary>The recording as base64 text (kept until ClearConvertWaveToBase64); "" when there is none.</summary>
        public string GetConvertWaveToBase64()
        {
            if (m_base64 == null)
            {
                string path = GetRecordingFilePath();
                m_base64 = File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : "";
            }
            return m_base64;
        }

        public void ClearConvertWaveToBase64() => m_base64 = null;

        /// <summary>Writes a recording kept as base64 text back to the recording's file.</summary>
        public void ConvertBase64ToWav(string base64)
        {
            string path = GetRecordingFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Convert.FromBase64String(base64 ?? ""));
        }

        /// <summary>Writes the recording: silent 16 kHz 16-bit mono samples for its length, and what was said in
        /// the file's LIST/INFO comment (ICMT), as the stand-in's speech.</summary>
        internal void WriteRecording(string said, float seconds)
        {
            const int rate = 16000;
            int dataBytes = (int)(Math.Max(0f, seconds) * rate) * 2;
            byte[] comment = Encoding.UTF8.GetBytes((said ?? "") + "\0");
            int commentSize = comment.Length + (comment.Length & 1);
            int listSize = 4 + 8 + commentSize;

            string path = GetRecordingFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(4 + (8 + 16) + (8 + listSize) + (8 + dataBytes));
                w.Write(Encoding.ASCII.GetBytes("WAVE"));
                w.Write(Encoding.ASCII.GetBytes("fmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("LIST"));
                w.Write(listSize);
                w.Write(Encoding.ASCII.GetBytes("INFO"));
                w.Write(Encoding.ASCII.GetBytes("ICMT"));
                w.Write(commentSize);
                w.Write(comment);
                if ((comment.Length & 1) == 1) w.Write((byte)0);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(dataBytes);
                w.Write(new byte[dataBytes]);
            }
            m_base64 = null;
        }

        private string Heard() => isPass2.Count > 0 ? isPass2[0].GetStrResult() : "";

        /// <summary>Upper-case letters, digits and single spaces only.</summary>
        internal static string Normalize(string text) => string.Join(" ", Words(text));

        internal static List<string> Words(string text)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            foreach (char c in (text ?? "").ToUpperInvariant())
            {
                if (char.IsLetterOrDigit(c)) word.Append(c);
                else if (char.IsWhiteSpace(c) && word.Length > 0) { words.Add(word.ToString()); word.Clear(); }
            }
            if (word.Length > 0) words.Add(word.ToString());
            return words;
        }

        /// <summary>The share of the words of one list that the other holds, each word counted as often as it appears.</summary>
        private static float Overlap(List<string> of, List<string> inOther)
        {
            if (of.Count == 0) return 0f;
            var left = inOther.ToList();
            int found = 0;
            foreach (string w in of)
            {
                if (left.Remove(w)) found++;
            }
            return (float)found / of.Count;
        }
    }
}
