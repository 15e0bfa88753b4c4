// Stand-in for the app's web API server: the routes whose requests and answers are not the app's JSON arrays
// (the AI services' endpoints: a multipart upload, a JSON object answer). The handler gets the raw request and
// answers with a status and a JSON value, holding the state's lock.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    /// <summary>A raw request: its method, path, headers and body bytes, and the server's state.</summary>
    public sealed class RawRequest
    {
        public string Method { get; }
        public string Path { get; }
        public NameValueCollection Headers { get; }
        public byte[] Body { get; }
        public ServerState State { get; }

        public RawRequest(string method, string path, NameValueCollection headers, byte[] body, ServerState state)
        {
            Method = method; Path = path; Headers = headers; Body = body; State = state;
        }

        public string Header(string name) => Headers[name] ?? "";
    }

    /// <summary>A raw answer: the HTTP status and a JSON value.</summary>
    public sealed class RawReply
    {
        public int Status { get; }
        public JToken Body { get; }

        public RawReply(int status, JToken body) { Status = status; Body = body; }

        /// <summary>An error in the AI services' shape: {"error": {"message": ...}}.</summary>
        public static RawReply Error(int status, string message) =>
            new RawReply(status, new JObject { ["error"] = new JObject { ["message"] = message } });
    }

    public static class RawExchange
    {
        /// <summary>Reads the request, runs the handler under the state's lock, writes its answer; returns the status.</summary>
        public static int Handle(HttpListenerContext context, Func<RawRequest, RawReply> handler, ServerState state)
        {
            HttpListenerRequest http = context.Request;
            RawReply reply;
            try
            {
                byte[] body;
                using (var memory = new MemoryStream())
                {
                    http.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                lock (state.Sync)
                {
                    // A failure queued for the path (ServerState.FailNext) answers as the service's own errors do.
                    reply = state.TakeFailure(http.Url.AbsolutePath) is ApiError failure
                        ? RawReply.Error(503, failure.Message)
                        : handler(new RawRequest(http.HttpMethod, http.Url.AbsolutePath, http.Headers, body, state));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                reply = RawReply.Error(500, "server error");
            }
            try
            {
                WriteJson(context, reply.Status, reply.Body);
            }
            catch (ObjectDisposedException) { }
            return reply.Status;
        }

        /// <summary>Answers with the status and the JSON value; a client that has gone is no error.</summary>
        public static void WriteJson(HttpListenerContext context, int status, JToken body)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (HttpListenerException) { }
            catch (IOException) { }
        }
    }
}
