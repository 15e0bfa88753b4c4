// Stand-in for the maker's in-house web connector (ToolSystem.BaseWebConnector): a GET or a JSON POST built on
// the engine's UnityWebRequest. Headers are set first; the request goes out when Send() is called.
using UnityEngine.Networking;

namespace ToolSystem
{
    public static class BaseWebConnector
    {
        public static Request Post(string url, byte[] data)
        {
            var r = new Request(new UnityWebRequest(url, "POST") { uploadHandler = new UploadHandlerRaw(data), downloadHandler = new DownloadHandlerBuffer() }, url);
            r.SetRequestHeader("Content-Type", "application/json");
            return r;
        }

        public static Request Get(string url) => new Request(new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() }, url);

        public sealed class Request
        {
            readonly UnityWebRequest m_Www;
            internal Request(UnityWebRequest www, string url) { m_Www = www; this.url = url; }

            public string url { get; }
            public bool isDone => m_Www.isDone;
            public string error => m_Www.error;
            /// <summary>The HTTP status; -1 before an answer or when none came. The engine stand-in reports a
            /// status of 400 or more only in its error text ("HTTP/1.1 404 Not Found"); any other answer counts as 200.</summary>
            public long responseCode
            {
                get
                {
                    if (!m_Www.isDone) return -1;
                    var e = m_Www.error;
                    if (e == null) return 200;
                    return e.StartsWith("HTTP/1.1 ") && e.Length >= 12 && long.TryParse(e.Substring(9, 3), out var code) ? code : -1;
                }
            }
            /// <summary>A network-level failure: the request finished without an HTTP answer.</summary>
            public bool isError => m_Www.isDone && m_Www.error != null && responseCode == -1;
            public string text => m_Www.downloadHandler?.text;

            public void SetRequestHeader(string name, string value) => m_Www.SetRequestHeader(name, value);
            public UnityWebRequestAsyncOperation Send() => m_Www.SendWebRequest();
            public void Dispose() => m_Www.Dispose();
        }
    }
}
