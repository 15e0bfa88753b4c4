// Stand-in for the app's web API server: the state it keeps in memory (organisations with their affiliations,
// teaching materials and issued QR login IDs; accounts; sessions; notifications), seeded from data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace StandIn.Server
{
    public sealed class SeedData
    {
        public int MinAppVersion;
        public List<Organization> Organizations = new List<Organization>();
        public List<Account> Accounts = new List<Account>();
        public List<Notification> Notifications = new List<Notification>();
        public List<Character> Characters = new List<Character>();
        public AiApi AiApi = new AiApi();
    }

    /// <summary>A character of the AI conversations: its id and its names.</summary>
    public sealed class Character
    {
        public int Id;
        public string NameEn, NameJp;
    }

    /// <summary>
    /// The AI services' key: what the chat completion endpoint takes as the bearer token, and as the login hands it
    /// out, encrypted with the app's key data (the model key; the access and secret keys of the CLAUDE type).
    /// </summary>
    public sealed class AiApi
    {
        public string Key, EncryptedKey, EncryptedAccessKey, EncryptedSecretKey;
    }

    public sealed class Organization
    {
        public int Id;
        public string Code, Name;
        public int IsSchool;
        public List<Affiliation> Affiliations = new List<Affiliation>();
        public List<IssuedLoginId> LoginIds = new List<IssuedLoginId>();
        public List<MaterialCode> MaterialCodes = new List<MaterialCode>();
        public Affiliation Affiliation(string code) => Affiliations.FirstOrDefault(a => a.Code == code);
    }

    /// <summary>Dates are "yyyy-MM-dd HH:mm:ss" or null.</summary>
    public sealed class Affiliation
    {
        public int Id;
        public string Code, Name, StartDate, EndDate;
        public List<Material> Materials = new List<Material>();
    }

    public sealed class Material
    {
        public int Id;
        public string Name, StartDate, EndDate, BedrockRegion;
        public List<Unit> Units = new List<Unit>();
    }

    public sealed class Unit
    {
        public int Id;
        public string Title;
        public List<Lesson> Lessons = new List<Lesson>();
    }

    public sealed class Lesson
    {
        public int LessonNo;
        public string Title;
        public List<Content> Contents = new List<Content>();
    }

    /// <summary>A lesson's content: Case is its content case number; a content may stand twice, once for each lpt.</summary>
    public sealed class Content
    {
        public int Id, Case, Lpt, Mode, ExContents;
        public string Title, BandContents;
        public List<int> Characters = new List<int>();
        public List<QuestionData> Questions = new List<QuestionData>();
    }

    /// <summary>A question a content's start hands out (see OrganizationStartResponse).</summary>
    public sealed class QuestionData
    {
        public int No, DictionaryId, IsCorrect, IsSelect;
        public string AnswerSentence, TryAnswer, IsString, IsVoiceText, IsVoiceFile;
        public List<int> IsIncorrect = new List<int>();
    }

    /// <summary>A content started and not yet ended: the uuid its start handed out.</summary>
    public sealed class Study
    {
        public string Uuid;
        public Content Content;
    }

    /// <summary>An AI conversation started: its content and the ticket its start spent ("regular", "ex" or "" for none).</summary>
    public sealed class AiTalkStudy
    {
        public Content Content;
        public string Ticket;
    }

    /// <summary>An account's results on a content: how often cleared, and the best medal (1 best … 4 none; 0 never played).</summary>
    public sealed class Progress
    {
        public int ClearCnt, Medal;
        /// <summary>A general user's best score of a mini game.</summary>
        public int HighScore;
    }

    /// <summary>The hash of a material QR code an organisation issued, and the teaching materials it adds.</summary>
    public sealed class MaterialCode
    {
        public string Hash;
        public List<Material> Materials = new List<Material>();
    }

    /// <summary>A QR login ID an organisation issued for one of its affiliations; Shared for the code with empty org and aff.</summary>
    public sealed class IssuedLoginId
    {
        public string LoginId, Affiliation;
        public bool Shared;
    }

    public sealed class Notification
    {
        public int Type;
        public string Title, Body;
        public int GroupStudentNoticeFlg;
        public string StartDate, EndDate;
    }

    /// <summary>An account: of a QR login ID (LoginId) or of an ID and password (the ID is its UserCode).</summary>
    public sealed class Account
    {
        public int UserId;
        public string UserCode, LoginId, Password, Organization, StudentCode, NickName;
        public List<string> Affiliations = new List<string>();
        public int TermVer;
        public string DevId = "";
        public int IsWhisper, KjeAcousticModelFlag, PhonemeSendProbability, AgeConfirmationFlag, AgeSetting, UseBedrockGuardrail;
        public int IsStudentCode, IsStudentCodeInput, IsNickName, IsNickNameInput;
        public Dictionary<int, Progress> Progress = new Dictionary<int, Progress>();
        /// <summary>The part each story was last given up at.</summary>
        public Dictionary<int, int> StoryRetireParts = new Dictionary<int, int>();
        /// <summary>AI conversation tickets: regular and extra; Eternal needs none.</summary>
        public int Tickets, ExTickets;
        public bool Eternal;
        public int VoiceRecognition = 1;
        public int SynthesizedLines;
        [JsonIgnore] public Study Study;
        /// <summary>The AI conversations started and not yet ended or cancelled, by uuid.</summary>
        [JsonIgnore] public Dictionary<string, AiTalkStudy> AiTalks = new Dictionary<string, AiTalkStudy>();

        /// <summary>Paid (the wire's isAzureTTS). Never read from the data file or set by a request: only ServerState.SetPaid sets it.</summary>
        [JsonIgnore] public bool IsAzureTTS { get; internal set; }
    }

    public sealed class ServerState
    {
        private readonly SeedData data;
        private readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();

        /// <summary>Held while a request is answered; hold it too when reading the state from another thread.</summary>
        public object Sync { get; } = new object();

        private ServerState(SeedData data) { this.data = data; }

        public static ServerState Load(string dataFile)
        {
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            return new ServerState(JsonConvert.DeserializeObject<SeedData>(File.ReadAllText(dataFile), settings));
        }

        public int MinAppVersion => data.MinAppVersion;
        public IReadOnlyList<Organization> Organizations => data.Organizations;
        public IReadOnlyList<Account> Accounts => data.Accounts;
        public IReadOnlyList<Notification> Notifications => data.Notifications;
        public AiApi AiApi => data.AiApi;
        public Character Character(int id) => data.Characters.FirstOrDefault(c => c.Id == id);

        public Organization Organization(string code) => data.Organizations.FirstOrDefault(o => !string.IsNullOrEmpty(code) && o.Code == code);
        public Account Account(string userCode) => data.Accounts.FirstOrDefault(a => a.UserCode == userCode);
        public Account AccountOfLoginId(string loginId) => data.Accounts.FirstOrDefault(a => !string.IsNullOrEmpty(loginId) && a.LoginId == loginId);

        public Account AccountOfPassword(string accountId, string password) =>
            data.Accounts.FirstOrDefault(a => !string.IsNullOrEmpty(a.Password) && a.UserCode == accountId && a.Password == password);

        /// <summary>The unit of an id, with its material, among the materials of the account's affiliations.</summary>
        public (Material, Unit) UnitOf(Account account, int unitId)
        {
            Organization org = Organization(account.Organization);
            foreach (Affiliation aff in org?.Affiliations.Where(f => account.Affiliations.Contains(f.Code)) ?? Enumerable.Empty<Affiliation>())
                foreach (Material m in aff.Materials)
                    foreach (Unit u in m.Units)
                        if (u.Id == unitId) return (m, u);
            return (null, null);
        }

        /// <summary>A content of the materials of the account's affiliations, by id and content case.</summary>
        public Content ContentOf(Account account, int contentId, int contentCase)
        {
            Organization org = Organization(account.Organization);
            return org?.Affiliations.Where(f => account.Affiliations.Contains(f.Code)).SelectMany(f => f.Materials)
                .SelectMany(m => m.Units).SelectMany(u => u.Lessons).SelectMany(l => l.Contents)
                .FirstOrDefault(c => c.Id == contentId && c.Case == contentCase);
        }

        /// <summary>The organisation that issued a QR login ID, and the issue; (null, null) when none did.</summary>
        public (Organization, IssuedLoginId) Issued(string loginId)
        {
            foreach (Organization o in data.Organizations)
                foreach (IssuedLoginId id in o.LoginIds)
                    if (id.LoginId == loginId) return (o, id);
            return (null, null);
        }

        /// <summary>Creates the account of an issued QR login ID under an organisation and affiliation.</summary>
        public Account Register(Organization org, Affiliation aff, string loginId)
        {
            int userId = data.Accounts.Select(a => a.UserId).DefaultIfEmpty(0).Max() + 1;
            var account = new Account { UserId = userId, UserCode = "Q" + userId.ToString("D4"), LoginId = loginId, Organization = org.Code };
            account.Affiliations.Add(aff.Code);
            data.Accounts.Add(account);
            return account;
        }

        /// <summary>Starts a new session of the account (its previous one ends) and returns its id.</summary>
        public string OpenSession(Account account)
        {
            foreach (string old in sessions.Where(s => s.Value == account).Select(s => s.Key).ToList()) sessions.Remove(old);
            string id = Guid.NewGuid().ToString();
            sessions[id] = account;
            return id;
        }

        public Account SessionAccount(string sessionId) =>
            sessionId != null && sessions.TryGetValue(sessionId, out Account a) ? a : null;

        public bool CloseSession(string sessionId) => sessionId != null && sessions.Remove(sessionId);

        /// <summary>Deletes the account and ends its sessions.</summary>
        public void Delete(Account account)
        {
            foreach (string id in sessions.Where(s => s.Value == account).Select(s => s.Key).ToList()) sessions.Remove(id);
            data.Accounts.Remove(account);
        }

        private readonly Dictionary<string, Queue<ApiError>> failures = new Dictionary<string, Queue<ApiError>>();

        /// <summary>For tests only: the next request of the path is answered [code, message] instead (on a raw route: the service's error, status 503).</summary>
        public void FailNext(string path, int code, string message)
        {
            lock (Sync)
            {
                if (!failures.TryGetValue(path, out Queue<ApiError> queue)) failures[path] = queue = new Queue<ApiError>();
                queue.Enqueue(new ApiError(code, message));
            }
        }

        internal ApiError TakeFailure(string path) =>
            failures.TryGetValue(path, out Queue<ApiError> queue) && queue.Count > 0 ? queue.Dequeue() : null;

        /// <summary>For tests only: makes an account paid or unpaid. Nothing else makes an account paid.</summary>
        public void SetPaid(string userCode, bool paid)
        {
            lock (Sync)
            {
                Account account = Account(userCode) ?? throw new ArgumentException("no account " + userCode);
                account.IsAzureTTS = paid;
            }
        }
    }
}
