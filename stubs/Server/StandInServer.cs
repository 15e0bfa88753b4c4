// Stand-in for the app's web API server: the HTTP side. An HttpListener on 127.0.0.1 hands each request to
// its own background thread, which finds the handler of the path in the route table and answers with a JSON
// array: [0, values...] on success, [code, message] on an error (the last digit of a negative code decides
// the app's reaction: ...2 special, ...1 back to title, ...0 an error dialog).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    /// <summary>A request: its path, headers and JSON array body, and the server's state.</summary>
    public sealed class Request
    {
        public string Method { get; }
        public string Path { get; }
        public NameValueCollection Headers { get; }
        public JArray Body { get; }
        public ServerState State { get; }

        public Request(string method, string path, NameValueCollection headers, JArray body, ServerState state)
        {
            Method = method; Path = path; Headers = headers; Body = body; State = state;
        }

        public string Header(string name) => Headers[name] ?? "";

        /// <summary>Body item i as a string; "" when missing or null.</summary>
        public string Str(int i) =>
            i < Body.Count && Body[i].Type != JTokenType.Null ? (Body[i].Type == JTokenType.String ? (string)Body[i] : Body[i].ToString(Formatting.None)) : "";

        /// <summary>Body item i as an int; 0 when missing or not a number.</summary>
        public int Int(int i) => int.TryParse(Str(i), out int v) ? v : 0;

        /// <summary>The account of the X-Session-Id header's session (and of X-User-Code when sent); else error -101.</summary>
        public Account Account()
        {
            Account account = State.SessionAccount(Header("X-Session-Id"));
            string userCode = Header("X-User-Code");
            if (account == null || (userCode != "" && userCode != account.UserCode)) throw Errors.NotLoggedIn;
            return account;
        }
    }

    /// <summary>An answer: the HTTP status and the JSON array.</summary>
    public sealed class Reply
    {
        public int Status { get; }
        public JArray Body { get; }

        public Reply(int status, JArray body) { Status = status; Body = body; }

        /// <summary>[0, values...]; null becomes JSON null, nested JArrays stay arrays.</summary>
        public static Reply Ok(params object[] values)
        {
            var body = new JArray(0);
            foreach (object v in values) body.Add(v == null ? JValue.CreateNull() : v is JToken t ? t : new JValue(v));
            return new Reply(200, body);
        }

        public static Reply Error(ApiError error, int status = 200) => new Reply(status, new JArray(error.Code, error.Message));
    }

    /// <summary>Thrown by a handler to answer [code, message].</summary>
    public sealed class ApiError : Exception
    {
        public int Code { get; }
        public ApiError(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>The error answers, each [code, message].</summary>
    public static class Errors
    {
        public static ApiError ServerError => new ApiError(-1, "サーバーエラーが発生しました。");
        public static ApiError NotLoggedIn => new ApiError(-101, "ログインしていません。");
        public static ApiError UnknownApi => new ApiError(-10000, "unknown API");
        public static ApiError BadRequest => new ApiError(-10010, "リクエストが正しくありません。");
        public static ApiError OtherDevice => new ApiError(-11011, "他の端末で利用中のアカウントです。");
        public static ApiError WrongPassword => new ApiError(-11020, "ログインIDまたはパスワードが正しくありません。");
        public static ApiError UnknownLoginId => new ApiError(-11030, "このQRコードのアカウントは登録されていません。");
        public static ApiError UnknownOrganization => new ApiError(-12010, "団体コードまたは所属コードが正しくありません。");
        public static ApiError NotRegistrable => new ApiError(-12020, "このQRコードは登録できません。");
        public static ApiError UnknownMaterial => new ApiError(-13020, "教材またはユニットが見つかりません。");
        public static ApiError NoTicket => new ApiError(-14010, "チケットがありません。");
        public static ApiError NoStudy => new ApiError(-14020, "学習が開始されていません。");
        public static ApiError UnknownMaterialCode => new ApiError(-13010, "教材の二次元コードが正しくありません。");
    }

    public sealed class StandInServer : IDisposable
    {
        /// <summary>The route table: path → handler. Add an endpoint by adding a line.</summary>
        private static readonly Dictionary<string, Func<Request, Reply>> Routes = new Dictionary<string, Func<Request, Reply>>
        {
            ["/api/account/login"] = AccountApi.Login,
            ["/api/account/device_unlink"] = AccountApi.DeviceUnlink,
            ["/api/account/logout"] = AccountApi.Logout,
            ["/api/account/my_page"] = AccountApi.MyPage,
            ["/api/account/update_profile"] = ProfileApi.UpdateProfile,
            ["/api/auth/delete_account"] = ProfileApi.DeleteAccount,
            ["/api/auth/agreement"] = AccountApi.Agreement,
            ["/api/organization/check_qr"] = OrganizationApi.CheckQr,
            ["/api/organization/confirm"] = OrganizationApi.Confirm,
            ["/api/organization/confirm2"] = OrganizationApi.Confirm2,
            ["/api/material/qr_info"] = MaterialApi.QrInfo,
            ["/api/material/add"] = MaterialApi.Add,
            ["/api/material/unit_list"] = StudyApi.MaterialUnitList,
            ["/api/organization/unit_list"] = StudyApi.OrganizationUnitList,
            ["/api/organization/lesson_list"] = StudyApi.LessonList,
            ["/api/organization/start"] = LessonApi.Start,
            ["/api/organization/end"] = LessonApi.End,
            ["/api/organization/azure_tts_counter"] = LessonApi.AzureTtsCounter,
            ["/api/setting/voice"] = LessonApi.SettingVoice,
            ["/api/story/end"] = StoryApi.End,
            ["/api/story/retire"] = StoryApi.Retire,
            ["/api/organization/chatgpt_end"] = AiTalkApi.End,
            ["/api/organization/chatgpt_cancel"] = AiTalkApi.Cancel,
            ["/api/setting/age_verification"] = AiTalkApi.AgeVerification,
            ["/api/studymap/major"] = StudyMapApi.Major,
            ["/api/studymap/medium"] = StudyMapApi.Medium,
            ["/api/studymap/small"] = StudyMapApi.Small,
            ["/api/minigame/end2_org"] = VocabularyApi.End2Org,
            ["/api/minigame/end2"] = VocabularyApi.End2,
            ["/api/minigame/retire"] = VocabularyApi.Retire,
        };

        /// <summary>The routes whose requests and answers are not the app's JSON arrays (see RawExchange).</summary>
        private static readonly Dictionary<string, Func<RawRequest, RawReply>> RawRoutes = new Dictionary<string, Func<RawRequest, RawReply>>
        {
            ["/v1/audio/transcriptions"] = TranscriptionApi.Transcribe,
            ["/v1/chat/completions"] = ChatCompletionApi.Complete,
            ["/store/subscriptions"] = StoreApi.Subscriptions,
        };

        private readonly HttpListener listener;
        private readonly Thread acceptThread;
        private readonly object logLock = new object();
        private volatile bool disposed;

        public int Port { get; }
        /// <summary>"http://127.0.0.1:PORT", without a trailing slash, as the app's server URI.</summary>
        public string Uri => "http://127.0.0.1:" + Port;
        public ServerState State { get; }
        /// <summary>Where the one line per request goes; null for none.</summary>
        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>data.json beside the server's assembly.</summary>
        public static string DefaultDataFile =>
            System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "data.json");

        private StandInServer(HttpListener listener, int port, ServerState state)
        {
            this.listener = listener;
            Port = port;
            State = state;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "StandInServer accept" };
            acceptThread.Start();
        }

        /// <summary>Starts the server on the port (0 = a free port) with the state seeded from dataFile (null = data.json).</summary>
        public static StandInServer Start(int port = 0, string dataFile = null)
        {
            ServerState state = ServerState.Load(dataFile ?? DefaultDataFile);
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    listener.Start();
                    return new StandInServer(listener, p, state);
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10)
                {
                    listener.Close();
                }
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) when (disposed || !listener.IsListening) { return; }
                catch (Exception) { continue; }
                new Thread(() => Handle(context)) { IsBackground = true, Name = "StandInServer request" }.Start();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest http = context.Request;
            string path = http.Url.AbsolutePath;
            if (RawRoutes.TryGetValue(path, out Func<RawRequest, RawReply> raw))
            {
                int status = RawExchange.Handle(context, raw, State);
                lock (logLock) Log?.WriteLine($"{http.HttpMethod} {path} {status}");
                return;
            }
            Reply reply;
            try
            {
                reply = Answer(http.HttpMethod, path, http.Headers, ReadBody(http));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                reply = Reply.Error(Errors.ServerError, 500);
            }
            lock (logLock) Log?.WriteLine($"{http.HttpMethod} {path} {reply.Status} {reply.Body[0]}");
            try
            {
                RawExchange.WriteJson(context, reply.Status, reply.Body);
            }
            catch (Exception) when (disposed) { }
        }

        private static string ReadBody(HttpListenerRequest http)
        {
            using (var reader = new StreamReader(http.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        /// <summary>Finds the handler of the path and runs it on the parsed body, holding the state's lock.</summary>
        private Reply Answer(string method, string path, NameValueCollection headers, string text)
        {
            if (!Routes.TryGetValue(path, out Func<Request, Reply> handler)) return Reply.Error(Errors.UnknownApi, 404);
            JArray body;
            try { body = string.IsNullOrWhiteSpace(text) ? new JArray() : JArray.Parse(text); }
            catch (JsonException) { return Reply.Error(Errors.BadRequest, 400); }
            lock (State.Sync)
            {
                if (State.TakeFailure(path) is ApiError failure) return Reply.Error(failure);
                try { return handler(new Request(method, path, headers, body, State)); }
                catch (ApiError e) { return Reply.Error(e); }
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
            acceptThread.Join(2000);
        }
    }
}
