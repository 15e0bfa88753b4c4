// Stand-in for the Unity engine's UnityWebRequest: the request is carried out by .NET's HTTP client inside
// SendWebRequest, so its operation is already done when the caller first looks (runs stay repeatable);
// file:// addresses read the local file. A failure sets `error` with Unity's wording, and the body stays readable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        // No cookie jar shared between requests (or between runs in one process), so each answer depends only on its request.
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        static UnityWebRequest() { s_Client.DefaultRequestHeaders.ExpectContinue = false; }

        readonly string m_Url;
        readonly string m_Method;
        readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
        UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest(string url, string method)
        {
            m_Url = url;
            m_Method = string.IsNullOrEmpty(method) ? "GET" : method.ToUpperInvariant();
        }

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>Seconds before the request gives up; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name");
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its headers cannot be altered");
            m_Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            m_Headers.Add(new KeyValuePair<string, string>(name, value ?? ""));
        }

        /// <summary>
        /// Unlike Unity, where the request runs in the background and isDone turns true on a later
        /// frame, this blocks the calling thread until the whole answer has arrived or failed, so
        /// the operation it returns is already done.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Operation = new UnityWebRequestAsyncOperation(this);
            byte[] body = null;
            try
            {
                body = IsFile(m_Url, out var path) ? ReadFile(path) : Task.Run(() => SendHttp()).GetAwaiter().GetResult();
            }
            catch (WebRequestFailure f) { error = f.Message; body = f.Body; }
            catch (Exception e) { error = ConnectionError(e); }
            downloadHandler?.Receive(body ?? new byte[0], m_Url, error == null);
            isDone = true;
            m_Operation.m_IsDone = true;
            return m_Operation;
        }

        /// <summary>
        /// This releases nothing. In Unity, Dispose frees the native request and by default also
        /// disposes its upload and download handlers; here the handlers and their data stay
        /// readable after it.
        /// </summary>
        public void Dispose() { }

        // ---- carrying the request out ----

        sealed class WebRequestFailure : Exception
        {
            internal readonly byte[] Body;
            internal WebRequestFailure(string message, byte[] body = null) : base(message) { Body = body; }
        }

        static bool IsFile(string url, out string path)
        {
            path = null;
            if (url == null || !url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return false;
            var rest = url.Substring("file://".Length);
            if (rest.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase)) rest = rest.Substring("localhost".Length);
            path = Uri.UnescapeDataString(rest);
            return true;
        }

        byte[] ReadFile(string path)
        {
            if (m_Method != "GET") throw new WebRequestFailure("Cannot connect to destination host");
            if (!File.Exists(path)) throw new WebRequestFailure("Cannot connect to destination host");
            return File.ReadAllBytes(path);
        }

        async Task<byte[]> SendHttp()
        {
            if (!Uri.TryCreate(m_Url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new WebRequestFailure("Malformed URL");
            var request = new HttpRequestMessage(new HttpMethod(m_Method), uri);
            var upload = uploadHandler?.m_Data;
            if (upload != null)
            {
                request.Content = new ByteArrayContent(upload);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
            }
            foreach (var h in m_Headers)
            {
                if (request.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                if (request.Content == null) continue;
                request.Content.Headers.Remove(h.Key);
                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            using (var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
            {
                HttpResponseMessage response;
                byte[] body;
                try
                {
                    response = await s_Client.SendAsync(request, cts.Token).ConfigureAwait(false);
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException) { throw new WebRequestFailure("Request timeout"); }
                catch (HttpRequestException e) { throw new WebRequestFailure(ConnectionError(e)); }
                catch (WebException e) { throw new WebRequestFailure(ConnectionError(e)); }
                using (response)
                {
                    int status = (int)response.StatusCode;
                    if (status >= 400) throw new WebRequestFailure($"HTTP/1.1 {status} {ReasonPhrase(response)}", body);
                    return body;
                }
            }
        }

        static string ConnectionError(Exception e)
        {
            for (var x = e; x != null; x = x.InnerException)
            {
                if (x is System.Net.Sockets.SocketException s && (s.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound || s.SocketErrorCode == System.Net.Sockets.SocketError.NoData))
                    return "Cannot resolve destination host";
                if (!(x is WebException w)) continue;
                switch (w.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure: return "Cannot resolve destination host";
                    case WebExceptionStatus.Timeout: return "Request timeout";
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.SecureChannelFailure: return "Unable to complete SSL connection";
                    case WebExceptionStatus.ReceiveFailure:
                    case WebExceptionStatus.ConnectionClosed: return "Failed to receive data";
                }
            }
            return "Cannot connect to destination host";
        }

        static string ReasonPhrase(HttpResponseMessage response)
        {
            if (!string.IsNullOrEmpty(response.ReasonPhrase)) return response.ReasonPhrase;
            var name = response.StatusCode.ToString();
            return System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal readonly UnityWebRequest m_WebRequest;
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest) { m_WebRequest = webRequest; }
    }
}
