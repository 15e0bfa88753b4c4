// Stand-in for the cloud speech SDK's synthesis names (namespace Microsoft.CognitiveServices.Speech): the
// synthesizer makes the audio in-process, with no key, region or network: a WAV of silent 16 kHz 16-bit mono
// samples whose length follows the text (SecondsPerCharacter a character); the config's host and voice are kept
// but make no difference.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public enum ResultReason
    {
        Canceled,
        SynthesizingAudioCompleted,
    }

    public sealed class SpeechConfig
    {
        public Uri Host { get; private set; }
        public string SpeechSynthesisVoiceName { get; set; } = "";

        private SpeechConfig() { }

        /// <summary>A config for the speech service at that host; no key is needed.</summary>
        public static SpeechConfig FromHost(Uri host) => new SpeechConfig { Host = host };
    }

    public sealed class SpeechSynthesisResult : IDisposable
    {
        public ResultReason Reason { get; }
        /// <summary>The audio as a WAV file's bytes.</summary>
        public byte[] AudioData { get; }

        internal SpeechSynthesisResult(ResultReason reason, byte[] audioData)
        {
            Reason = reason;
            AudioData = audioData;
        }

        public void Dispose() { }
    }

    public sealed class SpeechSynthesizer : IDisposable
    {
        /// <summary>How long the synthesized voice takes to say one character, in seconds.</summary>
        public const float SecondsPerCharacter = 0.06f;
        internal const int RATE = 16000;
        internal const int HEADER_BYTES = 44;

        private readonly SpeechConfig m_config;
        private bool m_disposed;

        /// <summary>A synthesizer; with a null audio config the audio goes only into the result.</summary>
        public SpeechSynthesizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            m_config = speechConfig ?? throw new ArgumentNullException(nameof(speechConfig));
        }

        /// <summary>Synthesizes the text; a null text or a disposed synthesizer is canceled.</summary>
        public Task<SpeechSynthesisResult> SpeakTextAsync(string text)
        {
            if (m_disposed || text == null)
            {
                return Task.FromResult(new SpeechSynthesisResult(ResultReason.Canceled, new byte[0]));
            }
            int dataBytes = (int)(text.Length * SecondsPerCharacter * RATE) * 2;
            return Task.FromResult(new SpeechSynthesisResult(ResultReason.SynthesizingAudioCompleted, Wave(new byte[dataBytes])));
        }

        public void Dispose() => m_disposed = true;

        /// <summary>A WAV file of the 16 kHz 16-bit mono samples.</summary>
        internal static byte[] Wave(byte[] samples)
        {
            using (var memory = new MemoryStream())
            using (var w = new BinaryWriter(memory))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(HEADER_BYTES - 8 + samples.Length);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(RATE);
                w.Write(RATE * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(samples.Length);
                w.Write(samples);
                w.Flush();
                return memory.ToArray();
            }
        }
    }

    /// <summary>A result's audio samples, read from the start on.</summary>
    public sealed class AudioDataStream : IDisposable
    {
        private readonly byte[] m_samples;
        private int m_position;

        private AudioDataStream(byte[] samples) { m_samples = samples; }

        public static AudioDataStream FromResult(SpeechSynthesisResult result)
        {
            byte[] wave = result?.AudioData ?? new byte[0];
            int length = Math.Max(0, wave.Length - SpeechSynthesizer.HEADER_BYTES);
            var samples = new byte[length];
            Array.Copy(wave, Math.Min(wave.Length, SpeechSynthesizer.HEADER_BYTES), samples, 0, length);
            return new AudioDataStream(samples);
        }

        /// <summary>Copies the next samples into the buffer; the number of bytes copied, 0 at the end.</summary>
        public uint ReadData(byte[] buffer)
        {
            int count = Math.Min(buffer.Length, m_samples.Length - m_position);
            Array.Copy(m_samples, m_position, buffer, 0, count);
            m_position += count;
            return (uint)count;
        }

        /// <summary>Writes the samples not read yet as a WAV file.</summary>
        public Task SaveToWaveFileAsync(string fileName)
        {
            var rest = new byte[m_samples.Length - m_position];
            Array.Copy(m_samples, m_position, rest, 0, rest.Length);
            File.WriteAllBytes(fileName, SpeechSynthesizer.Wave(rest));
            return Task.CompletedTask;
        }

        public void Dispose() { }
    }
}
