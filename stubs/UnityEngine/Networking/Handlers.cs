// Stand-in for the Unity engine's UnityWebRequest handlers: the upload handler carries the request body, the
// download handlers keep the response body (as bytes and UTF-8 text) or decode it to an AudioClip (WAV).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] m_Data;
        internal UploadHandler() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class DownloadHandler
    {
        internal byte[] m_Data;
        internal DownloadHandler() { }

        public byte[] data => m_Data;
        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);

        /// <summary>Takes the response body when the request has finished.</summary>
        internal virtual void Receive(byte[] body, string url, bool ok) => m_Data = body;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioClip m_Clip;
        internal DownloadHandlerAudioClip(string url, AudioType audioType) { }

        internal override void Receive(byte[] body, string url, bool ok)
        {
            base.Receive(body, url, ok);
            string name;
            try { name = Path.GetFileNameWithoutExtension(url ?? ""); } catch (ArgumentException) { name = ""; }
            m_Clip = ok && body != null && body.Length > 0 ? WavDecoder.Decode(body, name) : null;
        }

        /// <summary>The clip the finished request's WAV body decoded to; null when it didn't decode.</summary>
        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (www == null) throw new ArgumentNullException(nameof(www));
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (!(www.downloadHandler is DownloadHandlerAudioClip handler)) throw new InvalidOperationException("Cannot get an AudioClip from a UnityWebRequest without a DownloadHandlerAudioClip");
            return handler.m_Clip;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }
}
