// Stand-in for the Unity engine's WAV decoding (what a clip download does with a WAV body): reads a RIFF/WAVE
// file's PCM samples (8, 16, 24 or 32-bit integer, or 32-bit float) into a clip of floats.
using System;
using System.Text;

namespace UnityEngine
{
    internal static class WavDecoder
    {
        /// <summary>The clip a WAV file holds; null when the bytes are not a WAV file this can read.</summary>
        internal static AudioClip Decode(byte[] wav, string name)
        {
            if (wav == null || wav.Length < 12 || Tag(wav, 0) != "RIFF" || Tag(wav, 8) != "WAVE") return null;
            int format = 0, channels = 0, frequency = 0, bits = 0;
            int dataStart = -1, dataLength = 0;
            for (int pos = 12; pos + 8 <= wav.Length;)
            {
                string id = Tag(wav, pos);
                int size = BitConverter.ToInt32(wav, pos + 4);
                int body = pos + 8;
                if (size < 0 || size > wav.Length - body) size = wav.Length - body;
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToUInt16(wav, body);
                    channels = BitConverter.ToUInt16(wav, body + 2);
                    frequency = BitConverter.ToInt32(wav, body + 4);
                    bits = BitConverter.ToUInt16(wav, body + 14);
                    if (format == 0xFFFE && size >= 26) format = BitConverter.ToUInt16(wav, body + 24);
                }
                else if (id == "data") { dataStart = body; dataLength = size; break; }
                pos = body + size + (size & 1);
            }
            bool pcm = format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32);
            bool ieee = format == 3 && bits == 32;
            if (dataStart < 0 || channels <= 0 || frequency <= 0 || !(pcm || ieee)) return null;

            int bytesPerSample = bits / 8;
            int frames = dataLength / (bytesPerSample * channels);
            var samples = new float[frames * channels];
            for (int i = 0; i < samples.Length; i++)
            {
                int at = dataStart + i * bytesPerSample;
                samples[i] = ieee ? BitConverter.ToSingle(wav, at)
                    : bits == 8 ? (wav[at] - 128) / 128f
                    : bits == 16 ? BitConverter.ToInt16(wav, at) / 32768f
                    : bits == 24 ? ((wav[at] | wav[at + 1] << 8 | (sbyte)wav[at + 2] << 16)) / 8388608f
                    : BitConverter.ToInt32(wav, at) / 2147483648f;
            }
            return new AudioClip(name ?? "", samples, channels, frequency);
        }

        static string Tag(byte[] b, int at) => Encoding.ASCII.GetString(b, at, 4);
    }
}
