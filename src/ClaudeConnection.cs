/*
 * Sends conversation turns and feedback requests to the Bedrock runtime invoke endpoint, signs
 * each HTTPS POST itself with AWS Signature Version 4, and turns the model's JSON replies into
 * game responses. One constructor prepares a conversation session with decrypted credentials,
 * settings, guardrail, word lists and filler lines. The other prepares a feedback session with
 * feedback prompts and a separate feedback model. RequestAsync appends the user turn, calls
 * InvokeClaudeWithHistoryAsync with retries, checks the guardrail and the word lists, and then
 * either returns a canned line or parses the reply text and optional emotion; before that it can
 * run a feedback delegate such as RequestFeedback, which chains EnglishFeedbackResponse and
 * TranslationFeedbackResponse through ApiSend. These methods share retryCount,
 * dataMissingRetryCount and _allFeedbackData, and exhausted retries end in ShowRetryPopupAsync or
 * InterruptionPopup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Project.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Threading.Tasks;
using static ChatGPTConnection;
using static Project.Common.WebApiManager;


/// <summary>
/// Holds one session's state. The two constructors fill different fields, so the conversation
/// methods need the first constructor and the feedback methods need the second; for example,
/// RequestFeedback does nothing unless the feedback prompts were set.
/// </summary>
public class ClaudeConnection : MonoBehaviour
{


    private static readonly HttpClient _httpClient = new HttpClient();
    /// <summary>
    /// Transport-failure counter shared by RequestAsync and ApiSend and reset by the feedback
    /// loops. It is compared with MAX_RETRIES using &lt;=, so starting from 0 a call gets 5
    /// attempts (counts 0 to 4) before the retry popup appears.
    /// </summary>
    private int retryCount = 0;
    /// <summary>
    /// Counts missing-data rounds in the feedback loops. With DATA_MISSING_MAX_RETRIES at 2, the
    /// count goes 0, 1, 2, which allows three attempts; the third failure raises it to 3 and leads
    /// to InterruptionPopup.
    /// </summary>
    private int dataMissingRetryCount = 0;

    [System.Serializable]
    public class ClaudeMessageModel
    {
        public string role;
        public string content;
    }

    [System.Serializable]
    public class ClaudeReturnResponseModel
    {
        public string text;
        public bool isCheck;
        public int emotion = -1;
    }

    /// <summary>
    /// Serves twice in part 0: as the system prompt, and as the seeded first user message when
    /// RequestAsync is called without a user message.
    /// </summary>
    string firstPromptMessage = "";
    /// <summary>
    /// isChangePrompt switches to part 1 when a reply contains this text.
    /// </summary>
    public string lastQuestion = "";
    /// <summary>
    /// System prompt used once part has become 1.
    /// </summary>
    string secondPromptMessage = "";
    /// <summary>
    /// isCheckFinish reports the final turn once _count reaches this value; a negative value never
    /// finishes.
    /// </summary>
    public int maxCount = 0;
    /// <summary>
    /// Raised by one for each non-null user message in RequestAsync and reset to 0 by both
    /// constructors.
    /// </summary>
    int _count = 0;
    /// <summary>
    /// 0 selects firstPromptMessage and 1 selects secondPromptMessage as the system prompt; only
    /// isChangePrompt or outside code through Part moves it.
    /// </summary>
    public int part = 0;
    public float _temperature = 0f;
    public int Count
    {
        get { return _count; }
        set { _count = value; }
    }

    public int Part
    {
        get { return part; }
        set { part = value; }
    }

    private readonly string _encryptedApiKey = "";
    private string _apiKey = "";
    private readonly int MAX_RETRIES = 4;
    private readonly int TIME_OUT = 5000; // 5秒

    private readonly int DATA_MISSING_MAX_RETRIES = 2;

    /// <summary>
    /// Full model id sent in the request path, built as prefix + "." + modelId; for example, "jp"
    /// and "m1" give "jp.m1".
    /// </summary>
    private string _model = "";
    private string _feedbackModel = "";
    /// <summary>
    /// Raw response of the last English feedback call; RequestFeedback runs the translation step
    /// only when this is non-empty.
    /// </summary>
    private string _feedbackData = "";
    private string _feedbackJPData = "";
    /// <summary>
    /// Supplies anthropic_version and max_tokens to every request body, and the guardrail id and
    /// version.
    /// </summary>
    ClaudeSettings _claudeSettings;
    /// <summary>
    /// Sent only when _isGuardrail was true at construction; the feedback constructor never builds
    /// it.
    /// </summary>
    GuardrailConfig _guildrailConfig;
    /// <summary>
    /// English list matched whole-word by IsNgWordCheck(string); null or empty disables that check.
    /// </summary>
    ForbiddenWord _forbiddenWord;
    /// <summary>
    /// Lines shown when a turn is blocked; when absent, a single empty string is used instead.
    /// </summary>
    ContentsFilterMessage _contentsFilterMessage;
    /// <summary>
    /// Entries are joined into one unanchored regex by IsJapaneseNgWordCheck.
    /// </summary>
    ProhibitedWord _prohibitedWord;
    //フィードバック関連のシステムプロンプトなど
    string _feedbackSystemPrompt = "";
    /// <summary>
    /// Template with _AI_SPEECH_TEXT_ and _USER_SPEECH_TEXT_ placeholders, filled by
    /// EnglishFeedbackResponse.
    /// </summary>
    string _feedbackUserPrompt = "";
    /// <summary>
    /// Template with __AI_TEXT__, __USER_TEXT__, __FB_TEXT__, __CR_TEXT__ and __OE_TEXT__
    /// placeholders for the translation request.
    /// </summary>
    string _feedbackUserPromptJP = "";
    //デバック用の変数
    private string _characterSpeechLLM = "";
    /// <summary>
    /// These three debug strings are joined, in this order, by DebugErrorTextOutput.
    /// </summary>
    private string _evaluationPromptLLM = "";
    private string _japaneseTranslationLLM = "";

    public Dictionary<int, int> logitBias;
    /// <summary>
    /// Temperatures for the English feedback call and the translation call; both stay 0 unless the
    /// feedback prompts provide them.
    /// </summary>
    float _promptTemperature = 0f;
    float _promptJPTemperature = 0f;
    //フィードバックのみ
    private Dictionary<string, string> _allFeedbackData = new Dictionary<string, string>();
    /// <summary>
    /// Parsed translation reply, expected to hold USER, AI and FB, and optionally CR and OE.
    /// </summary>
    private Dictionary<string, string> _feedbackTranslationData = new Dictionary<string, string>();
    /// <summary>
    /// Filler lines picked at random when the model's reply is blank or cannot be parsed.
    /// </summary>
    private List<string> _emptyResponseList = new List<string>();
    /// <summary>
    /// Result of the last turn's block check, read through IsNgWordCheck().
    /// </summary>
    private bool _isNgWordCheck = false;
    /// <summary>
    /// Conversation-session constructor. It decrypts the access and secret keys from the login
    /// response with AES key/IV pairs loaded through DataManager, loads settings, the guardrail,
    /// the filter messages and the word lists, and copies maxCount into PlayData.AITalk_MaxSpeech.
    /// </summary>
    public ClaudeConnection(string first_prompt, string second_prompt, string last_question, Dictionary<int, int> logit_bias, int max_count, float temperature, string region = "", string modelId = "", string prefix = "")
    {
        firstPromptMessage = first_prompt;
        secondPromptMessage = second_prompt;
        lastQuestion = last_question;
        maxCount = max_count;
        _temperature = temperature;
        logitBias = logit_bias;
        //JSON化された暗号キー
        string jsonAESKey = DataManager.Instance.GetChatGPTAESKey().ToString();
        //JSONデータ
        AESKey aesKey = JsonUtility.FromJson<AESKey>(jsonAESKey);
        Debug.Log($"aesKey:{aesKey}");
        //AESキー（アクセス）
        byte[] accessKey = System.Text.Encoding.UTF8.GetBytes(aesKey.access_key.key);
        //AESIV（アクセス）
        byte[] accessIV = System.Text.Encoding.UTF8.GetBytes(aesKey.access_key.iv);
        //AESキー（シークレット）
        byte[] secretKey = System.Text.Encoding.UTF8.GetBytes(aesKey.secret_access_key.key);
        //AESIV（シークレット）
        byte[] secretIV = System.Text.Encoding.UTF8.GetBytes(aesKey.secret_access_key.iv);

        // Each key has its own key/IV pair. When the main LLM type is not CLAUDE, GetResponse
        // returns "", and that empty string is what gets decrypted.
        _accessKey = AES.MyDecrypt(GetResponse(), accessKey, accessIV);
        _secretKey = AES.MyDecrypt(GetSecretKeyResponse(), secretKey, secretIV);
        _region = region;
        _model = prefix + "." + modelId;
        Debug.Log("リージョン：" + _region);

        //JSONスキーマからクラスにデシリアライズする
        TextAsset claudeSettingsJsonFile = DataManager.Instance.GetClaudeSettings();
        // Newtonsoft maps the settings file onto ClaudeSettings by field name.
        _claudeSettings = claudeSettingsJsonFile != null ? JsonConvert.DeserializeObject<ClaudeSettings>(claudeSettingsJsonFile.ToString()) : null;
        Debug.Log($"バージョン：{_claudeSettings.anthropic_version} 最大トークン：{_claudeSettings.max_tokens} ガードレールID：{_claudeSettings.guardrail_id} バージョン番号：{_claudeSettings.guardrail_version}");

        // Read once here, so later changes to PlayData do not affect this instance.
        _isGuardrail = PlayData.Instance.UseBedrockGuardrail;

        // Trace stays null, so no trace header is added to requests.
        _guildrailConfig = new GuardrailConfig
        {
            GuardrailIdentifier = _claudeSettings.guardrail_id,
            GuardrailVersion = _claudeSettings.guardrail_version
        };

        TextAsset getContentsFilterJsonFile = DataManager.Instance.GeAzureContentsFilter();
        if (getContentsFilterJsonFile != null)
        {
            _contentsFilterMessage = JsonConvert.DeserializeObject<ContentsFilterMessage>(getContentsFilterJsonFile.ToString());
        }

        TextAsset jsonFile = DataManager.Instance.GetNGWord();
        // A missing file leaves the list null, and IsNgWordCheck(string) then always returns
        // false.
        _forbiddenWord = jsonFile != null ? JsonConvert.DeserializeObject<ForbiddenWord>(jsonFile.ToString()) : null;

        TextAsset getJapaneseNGWordJsonFile = DataManager.Instance.GetJapaneseNGWord();
        _prohibitedWord = getJapaneseNGWordJsonFile != null ? JsonConvert.DeserializeObject<ProhibitedWord>(getJapaneseNGWordJsonFile.ToString()) : null;

        // Replaces the field's empty initial list.
        _emptyResponseList = new List<string>()
        {
            "I see. How do you feel?",
            "Oh, what do you think about it?",
            "Please tell me more.",
            "Okay. I'm listening.",
        };

        _count = 0;
        // Only the maximum is published here; RequestAsync raises PlayData.AITalk_SpeechCount for
        // each accepted turn.
        PlayData.Instance.AITalk_MaxSpeech = maxCount;
        Debug.Log("Claude Model: " + _model);
    }

    /// <summary>
    /// Feedback-session constructor. It uses the talk-feedback AES key and the FB credential
    /// getters, builds _feedbackModel from fbPrefix and PlayData's feedback model, and stores the
    /// prompt texts. It loads no guardrail, word lists or filter messages, and it leaves the
    /// maxCount field at 0.
    /// </summary>
    public ClaudeConnection(int max_count, float temperature, EnvisionAITalkMainController.FeedbackPrompt feedback_prompt = null, EnvisionAITalkMainController.FeedbackPrompt feedback_prompt_jp = null, string region = "", string modelId = "", string prefix = "",string fbPrefix = "")
    {

        //JSON化された暗号キー
        string jsonAESKey = DataManager.Instance.GetTalkFeedbackAESKey().ToString();
        //JSONデータ
        AESKey aesKey = JsonUtility.FromJson<AESKey>(jsonAESKey);
        Debug.Log($"aesKey:{aesKey}");
        //AESキー（アクセス）
        byte[] accessKey = System.Text.Encoding.UTF8.GetBytes(aesKey.access_key.key);
        //AESIV（アクセス）
        byte[] accessIV = System.Text.Encoding.UTF8.GetBytes(aesKey.access_key.iv);
        //AESキー（シークレット）
        byte[] secretKey = System.Text.Encoding.UTF8.GetBytes(aesKey.secret_access_key.key);
        //AESIV（シークレット）
        byte[] secretIV = System.Text.Encoding.UTF8.GetBytes(aesKey.secret_access_key.iv);

        _accessKey = AES.MyDecrypt(GetResponseFB(), accessKey, accessIV);
        _secretKey = AES.MyDecrypt(GetSecretKeyResponseFB(), secretKey, secretIV);
        _region = region;
        _model = prefix + "." + modelId;
        Debug.Log("リージョン：" + _region);

        //メインのモデルのIDを保存
        _feedbackModel = fbPrefix + "." + PlayData.Instance.GetTalkFeedbackLLMModel();
        Debug.Log(_feedbackModel);


        //JSONスキーマからクラスにデシリアライズする
        TextAsset claudeSettingsJsonFile = DataManager.Instance.GetClaudeSettings();
        _claudeSettings = claudeSettingsJsonFile != null ? JsonConvert.DeserializeObject<ClaudeSettings>(claudeSettingsJsonFile.ToString()) : null;
        Debug.Log($"バージョン：{_claudeSettings.anthropic_version} 最大トークン：{_claudeSettings.max_tokens} ガードレールID：{_claudeSettings.guardrail_id} バージョン番号：{_claudeSettings.guardrail_version}");

        //フィードバックプロンプトの設定
        if (feedback_prompt != null)
        {
            _feedbackSystemPrompt = feedback_prompt.system_prompt;
            _feedbackUserPrompt = feedback_prompt.user_prompt;
            _promptTemperature = feedback_prompt.temperature;
        }

        if (feedback_prompt_jp != null)
        {
            _feedbackUserPromptJP = feedback_prompt_jp.user_prompt;
            _promptJPTemperature = feedback_prompt_jp.temperature;
        }
        _count = 0;

        // max_count goes only to PlayData; the maxCount field is not set.
        PlayData.Instance.AITalk_MaxSpeech = max_count;
        Debug.Log("Claude Model: " + _model);
    }

    private readonly string _accessKey;
    private readonly string _secretKey;
    private readonly string _region;
    private readonly string _service = "bedrock";

    private bool _isGuardrail = false;
    private readonly string debugConversationModelName = "jp.anthropic.claude-haiku-4-5-20251001-v1:0";
    private readonly string debugFeedBackModelName = "jp.anthropic.claude-sonnet-4-5-20250929-v1:0";

    /// <summary>
    /// Returns the login response's encrypted access key only when the main LLM type is CLAUDE, and
    /// "" otherwise.
    /// </summary>
    public string GetResponse()
    {
        if (PlayData.Instance.GetLLMType() == PlayData.LLMMODEL.CLAUDE)
        {
            return PlayData.Instance.accountLoginResponseData.ClaudeAccessKey;
        }
        else
        {
            return "";
        }
    }

    public string GetSecretKeyResponse()
    {
        if (PlayData.Instance.GetLLMType() == PlayData.LLMMODEL.CLAUDE)
        {
            return PlayData.Instance.accountLoginResponseData.ClaudeSecretKey;
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Same as GetResponse, but gated on the talk-feedback LLM type, so a feedback session can have
    /// credentials while the main conversation uses another model.
    /// </summary>
    private string GetResponseFB()
    {
        if (PlayData.Instance.GetTalkFeedBackLLMType() == PlayData.TalkFeedBackLLMMODEL.CLAUDE)
        {
            return PlayData.Instance.accountLoginResponseData.ClaudeAccessKey;
        }
        else
        {
            return "";
        }
    }

    private string GetSecretKeyResponseFB()
    {
        if (PlayData.Instance.GetTalkFeedBackLLMType() == PlayData.TalkFeedBackLLMMODEL.CLAUDE)
        {
            return PlayData.Instance.accountLoginResponseData.ClaudeSecretKey;
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// フィードバックのリクエスト
    /// </summary>
    /// <param name="userMessage"></param>
    /// <param name="msgList"></param>
    /// <returns></returns>
    public async UniTask<List<ChatGPTMessageModel>> RequestFeedback(string userMessage, List<ChatGPTMessageModel> msgList)
    {

        //メッセージがあるのとフィードバックのプロンプトが設定できた時
        if (string.IsNullOrEmpty(userMessage) == false && string.IsNullOrEmpty(_feedbackSystemPrompt) == false)
        {
            //英語評価がされているとき
            if (string.IsNullOrEmpty(_feedbackUserPrompt) == false)
            {
                // The English step swaps the last message's content for the filled prompt and
                // restores the user's text once it succeeds.
                msgList = await EnglishFeedbackResponse(userMessage, msgList);

            }
            //日本語訳の評価がされているとき
            if (string.IsNullOrEmpty(_feedbackUserPromptJP) == false && string.IsNullOrEmpty(_feedbackData) == false)
            {
                await TranslationFeedbackResponse(userMessage, msgList);
            }
        }

        return msgList;
    }


    /// <summary>
    /// Runs one conversation turn and returns the response together with the updated history. It
    /// adds the user turn, calls the model with up to 5 transport attempts per retry-popup round,
    /// and decides whether the turn is blocked, blank or usable. Feedback runs only for turns that
    /// are not blocked. It returns a canned line when the turn is blocked or blank, a parsed text
    /// and emotion when the reply carries an emotion, and plain text otherwise. When the model
    /// returns no content text it returns (null, msgList) at once.
    /// </summary>
    public async UniTask<(ChatGPTReturnResponseModel response, List<ChatGPTMessageModel> msgList)> RequestAsync(
        string userMessage = null,
        List<ChatGPTMessageModel> msgList = null,
        Func<string, List<ChatGPTMessageModel>, UniTask<List<ChatGPTMessageModel>>> requestFeedback = null)
    {
        //フィードバックデータの初期化
        _feedbackData = "";
        //日本語訳の初期化
        _feedbackJPData = "";
        _isNgWordCheck = false;
        _allFeedbackData = new Dictionary<string, string>();
        _feedbackTranslationData = new Dictionary<string, string>();
        dataMissingRetryCount = 0;

        // A null history starts a new list, which is also the list returned.
        msgList ??= new List<ChatGPTMessageModel>();
        if (userMessage != null)
        {
            _count++;
            msgList.Add(new ChatGPTMessageModel()
            {
                role = "user",
                content = userMessage,
            });
        }
        else
        {
            // With no user message, part 0 seeds the first prompt as a user turn; part 1 adds
            // nothing.
            if (part == 0)
            {
                msgList.Add(new ChatGPTMessageModel()
                {
                    role = "user",
                    content = firstPromptMessage
                });
            }
        }
        string currentSystemPrompt = part == 0 ? firstPromptMessage : secondPromptMessage;
        Debug.Log("自分: " + userMessage);
        Debug.Log($"モデル (Claude): {_model}");

        // Anthropic message lists carry only user and assistant roles, and the system text goes in
        // the body's separate system field. This is a filtered copy, so entries added to msgList
        // later do not reach it.
        List<ChatGPTMessageModel> messageList = msgList.Where(m => m.role != "system").ToList();

        bool isContentCheck = false;
        bool isBlankControl = false;
        string responseString = "";

        while (retryCount <= MAX_RETRIES)
        {
            float startTime = Time.time;
            try
            {
                // The guardrail headers are sent only when guardrails were enabled at
                // construction.
                responseString = await InvokeClaudeWithHistoryAsync(messageList, currentSystemPrompt, _model, _temperature, _isGuardrail ? _guildrailConfig : null);
                // デバッグでタイムアウト発生
                if (PlayData.Instance.isDebugBuild)
                {
                    // Debug state 2 throws after a successful call so that the retry path can be
                    // exercised.
                    if (PlayData.Instance.raiseExceptionCurrentState == 2)
                    {
                        throw new TimeoutException("デバッグでタイムアウト発生");
                    }
                }

                //ガードレールセラピーがされていないか
                try
                {
                    // A reply without the guardrail field makes the indexer return null and
                    // ToString throw; the empty catch swallows that, so normal replies pass
                    // through.
                    var jsonResult = JObject.Parse(responseString);
                    string guardrailAction = jsonResult["amazon-bedrock-guardrailAction"].ToString();
                    //バリデータによって出力が停止されたかどうか
                    if (guardrailAction == "INTERVENED")
                    {
                        isContentCheck = true;
                        Debug.LogWarning("\nガードレールによりレスポンスがブロックされました");
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception e)
            {
                //ガードレールが介入した場合の例外ハンドリング
                Debug.LogWarning("Request Error: " + e.Message);
                // InvokeClaudeWithHistoryAsync puts the response body in the exception message, so
                // a guardrail intervention reported with an error status is treated as a block and
                // is not retried.
                if (e.Message.Contains("\"amazon-bedrock-guardrailAction\"") && e.Message.Contains("\"INTERVENED\""))
                {
                    isContentCheck = true;
                    Debug.LogWarning("\nガードレールによりレスポンスがブロックされました");
                }
                else
                {
                    // Any other failure is retried; after the 5th failed attempt the retry popup
                    // decides whether the count restarts at 0.
                    retryCount++;
                    if (retryCount <= MAX_RETRIES)
                    {
                        continue;
                    }
                    else if (await ShowRetryPopupAsync())
                    {
                        retryCount = 0;
                        continue;
                    }
                }

            }

            // Reset here so the next call, including the feedback calls through ApiSend, starts
            // with a full set of attempts.
            retryCount = 0;
            //ガードレールでキャッチできなかったら、よくないワードが出ていないか検索する
            if (isContentCheck == false)
            {
                //NGワードの検知は英単語のみ。
                isContentCheck = IsNgWordCheck(userMessage) || IsJapaneseNgWordCheck(userMessage);
            }

            _isNgWordCheck = isContentCheck;

            //デバック
            if (PlayData.Instance.isDebugBuild)
            {
                // Debug state 6 blanks the reply to force the blank fallback.
                if (PlayData.Instance.raiseExceptionCurrentState == 6)
                {
                    responseString = "";
                }
            }

            Debug.Log("Claudeキャラ返答:" + responseString);
            if (isContentCheck == false && string.IsNullOrEmpty(responseString) == false)
            {
                try
                {
                    var jsonResult = JObject.Parse(responseString);
                    string text = jsonResult["content"]?[0]?["text"]?.ToString();
                    // No content text means the turn ends here: the user turn stays in msgList, no
                    // feedback runs and the response is null.
                    if (string.IsNullOrEmpty(text))
                    {
                        return (null, msgList);
                    }

                    Debug.Log("抽出前: " + text);

                    text = text.Trim();
                    // Strips a fenced block; for example "```json\n{...}\n```" splits into 3 lines
                    // and keeps only the middle one. Text of two lines or fewer is left as it is.
                    if (text.StartsWith("```"))
                    {
                        var lines = text.Split('\n').ToList();
                        if (lines.Count > 2)
                            text = string.Join("\n", lines.Skip(1).Take(lines.Count - 2));
                    }
                    Debug.Log("Claude Raw Content: " + text);

                    //返答に何もなかったら、あれれあれれうるさいモードに切り替える
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        isBlankControl = true;
                    }
                    else
                    {
                        // JSON ならパースして text だけを抜く
                        if (text.Trim().StartsWith("{"))
                        {
                            var obj = JObject.Parse(text);
                            isBlankControl = string.IsNullOrWhiteSpace(obj["text"]?.ToString());
                        }
                        else
                        {
                            isBlankControl = string.IsNullOrWhiteSpace(text);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Parse Error: " + e.Message);
                    // Malformed JSON inside the text also takes the blank fallback and does not
                    // throw.
                    isBlankControl = true;
                }
            }

            if (PlayData.Instance.isDebugBuild)
            {
                _characterSpeechLLM = 
                            "Claude Response:"
                            + Environment.NewLine + responseString;
            }
            // PlayData receives the raw response even for blocked or blank turns.
            PlayData.Instance.FeedbackResponseUpdate(responseString);

            if (!isContentCheck)
            {
                // Only accepted turns that carry a user message raise the speech count.
                if (!string.IsNullOrEmpty(userMessage))
                {
                    PlayData.Instance.AITalk_SpeechCount++;
                }
            }

            var endTime = Time.time;
            var timer = endTime - startTime;
            Debug.Log($"キャラの返答にかかった時間: {timer}秒");

            // The loop is left after the first pass that was not retried.
            break;
        }

        // Feedback runs before the reply is added to msgList, so the last assistant entry the
        // feedback sees is the previous turn's line, the one the user was answering. Blank turns
        // reach this too.
        if (isContentCheck == false)
        {
            if (requestFeedback != null)
            {
                msgList = await requestFeedback(userMessage, msgList);
            }
        }

        if (isContentCheck)
        {
            Debug.Log("コンテンツフィルターに引っかかった");
            // Drops the last history entry, which is the user turn added above when one was added,
            // so blocked input is not resent.
            msgList.RemoveAt(msgList.Count - 1);

            List<string> errorMsgList = new List<string>();
            int num = 0;
            if (_contentsFilterMessage != null)
            {
                errorMsgList = _contentsFilterMessage.error_messages;
                // Random.Range with int arguments excludes the maximum; with 3 messages it returns
                // 0, 1 or 2, and with an empty list it returns 0.
                num = UnityEngine.Random.Range(0, _contentsFilterMessage.error_messages.Count);
            }

            if (errorMsgList == null || errorMsgList.Count == 0)
            {
                // A single empty message keeps index 0 valid.
                errorMsgList = new List<string>() { "" };
            }
            Debug.Log("ClaudeNGWord: " + errorMsgList[num]);

            // Canned lines still go through the prompt switch and the final-turn handling, so a
            // closing line can be appended on the last turn.
            msgList = isChangePrompt(errorMsgList[num], msgList);
            bool isCheck = isCheckFinish(errorMsgList[num]);
            string text = getResponseText(isCheck, errorMsgList[num], msgList);
            text = ConvertToHalfWidth(text);

            // Both canned paths use the fixed emotion value 10.
            ChatGPTReturnResponseModel endResponse = new ChatGPTReturnResponseModel
            {
                text = text,
                isCheck = isCheck,
                emotion = 10,
            };


            return (endResponse, msgList);
        }

        if (isBlankControl)
        {

            Debug.Log("中身が空白もしくは中身がない");

            List<string> errorMsgList = new List<string>();
            int num = 0;
            if (_emptyResponseList != null)
            {
                errorMsgList = _emptyResponseList;
                num = UnityEngine.Random.Range(0, _emptyResponseList.Count);
            }

            if (errorMsgList == null || errorMsgList.Count == 0)
            {
                errorMsgList = new List<string>() { "" };
            }
            Debug.Log("Claude: " + errorMsgList[num]);

            // The filler is stored as the assistant turn, so user and assistant entries keep
            // alternating.
            msgList.Add(new ChatGPTMessageModel()
            {
                role = "assistant",
                content = errorMsgList[num],
            });

            msgList = isChangePrompt(errorMsgList[num], msgList);
            bool isCheck = isCheckFinish(errorMsgList[num]);
            string text = getResponseText(isCheck, errorMsgList[num], msgList);
            text = ConvertToHalfWidth(text);

            ChatGPTReturnResponseModel endResponse = new ChatGPTReturnResponseModel
            {
                text = text,
                isCheck = isCheck,
                emotion = 10,
            };


            return (endResponse, msgList);

        }

        // Emotion replies are detected by substring on the raw envelope: the inner JSON sits
        // inside the text string, so its quotes appear escaped, as \"emotion\":, in the raw body.
        if (responseString.Contains("\\\"emotion\\\":") || responseString.Contains("\"emotion\":"))
        {
            //カッコ区切りがおかしいので、解析
            string cleanText = ((JObject.Parse(responseString))["content"][0]["text"]).ToString();

            //  ---- クリーン処理 ----
            cleanText = cleanText.Trim();

            if (cleanText.StartsWith("```"))
            {
                var lines = cleanText.Split('\n').ToList();
                if (lines.Count > 2)
                    cleanText = string.Join("\n", lines.Skip(1).Take(lines.Count - 2));
            }


            Debug.Log("Claude: " + cleanText);
            // The cleaned text must be a JSON object with emotion and text fields; the whole
            // object is stored as the assistant turn, so the model sees its own format in the
            // history.
            JObject json = JObject.Parse(cleanText);
            string emotion = (json["emotion"]).ToString();
            string text = (json["text"]).ToString();


            msgList.Add(new ChatGPTMessageModel()
            {
                role = "assistant",
                content = cleanText,
            });

            msgList = isChangePrompt(text, msgList);
            bool isCheck = isCheckFinish(text);
            string responseText = getResponseText(isCheck, text, msgList);
            responseText = ConvertToHalfWidth(responseText);

            Debug.Log("レスポンス:" + responseText);
            ChatGPTReturnResponseModel endResponse = new ChatGPTReturnResponseModel
            {
                text = responseText,
                isCheck = isCheck,
                emotion = int.Parse(emotion),
            };

            return (endResponse, msgList);
        }

        {
            //カッコ区切りがおかしいので、解析
            string text = ((JObject.Parse(responseString))["content"][0]["text"]).ToString();

            //  ---- クリーン処理 ----
            text = text.Trim();

            if (text.StartsWith("```"))
            {
                var lines = text.Split('\n').ToList();
                if (lines.Count > 2)
                    text = string.Join("\n", lines.Skip(1).Take(lines.Count - 2));
            }


            Debug.Log("Claude: " + text);
            msgList.Add(new ChatGPTMessageModel()
            {
                role = "assistant",
                content = text,
            });

            msgList = isChangePrompt(text, msgList);
            bool isCheck = isCheckFinish(text);
            string responseText = getResponseText(isCheck, text, msgList);
            responseText = ConvertToHalfWidth(responseText);

            ChatGPTReturnResponseModel endResponse = new ChatGPTReturnResponseModel
            {
                text = responseText,
                isCheck = isCheck
            };

            return (endResponse, msgList);
        }

    }

    /// <summary>
    /// Derives the SigV4 signing key by chaining HMAC-SHA256 over the date stamp, region, service
    /// and "aws4_request", starting from "AWS4" plus the secret key. It then signs the string to
    /// sign and returns 64 lowercase hex characters.
    /// </summary>
    private string ComputeSignature(string dateStamp, string stringToSign)
    {
        byte[] kDate = HmacSha256(Encoding.UTF8.GetBytes("AWS4" + _secretKey), dateStamp);
        byte[] kRegion = HmacSha256(kDate, _region);
        byte[] kService = HmacSha256(kRegion, _service);
        byte[] kSigning = HmacSha256(kService, "aws4_request");
        byte[] signature = HmacSha256(kSigning, stringToSign);
        return BitConverter.ToString(signature).Replace("-", "").ToLowerInvariant();
    }

    /// <summary>
    /// The key is used as raw bytes and the data as UTF-8; each step's output is the next step's
    /// key.
    /// </summary>
    private byte[] HmacSha256(byte[] key, string data)
    {
        using (var hmac = new HMACSHA256(key))
        {
            return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
        }
    }

    /// <summary>
    /// Lowercase hex SHA-256, used for the payload hash and the canonical-request hash.
    /// </summary>
    private string ComputeSha256Hash(byte[] data)
    {
        using (var sha256 = SHA256.Create())
        {
            byte[] hash = sha256.ComputeHash(data);
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }
    }
    /// <summary>
    /// Keeps the SigV4 unreserved characters and percent-encodes the rest with the character's
    /// value in uppercase hex. For example, "/model/jp.m-v1:0/invoke" with encodeSlash false
    /// becomes "/model/jp.m-v1%3A0/invoke".
    /// </summary>
    private string UriEncode(string input, bool encodeSlash = true)
    {
        StringBuilder result = new StringBuilder();
        foreach (char ch in input)
        {
            if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')
                || ch == '_' || ch == '-' || ch == '~' || ch == '.')
            {
                result.Append(ch);
            }
            else if (ch == '/')
            {
                if (encodeSlash)
                    result.Append("%2F");
                else
                    result.Append(ch);
            }
            else
            {
                result.Append('%');
                result.Append(((int)ch).ToString("X2"));
            }
        }
        return result.ToString();
    }


    //LLMへのリクエスト
    private async UniTask<string> InvokeClaudeWithHistoryAsync(List<ChatGPTMessageModel> messages, string systemPrompt = null, string modelId = "jp.anthropic.claude-sonnet-4-5-20250929-v1:0", float temperature = 1, GuardrailConfig guardrail = null)
    {
        string endpoint = "https://bedrock-runtime." + _region + ".amazonaws.com";
        string host = "bedrock-runtime." + _region + ".amazonaws.com";
        string path = "/model/" + modelId + "/invoke";

        var requestBody = new
        {
            anthropic_version = _claudeSettings.anthropic_version,
            max_tokens = _claudeSettings.max_tokens,
            system = systemPrompt,
            temperature = temperature,
            messages = messages
        };

        // Ignoring nulls drops the system field when no system prompt is given.
        string jsonBody = JsonConvert.SerializeObject(requestBody, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        });

        Debug.Log("Request Body:");
        Debug.Log(jsonBody);

        byte[] requestBodyBytes = Encoding.UTF8.GetBytes(jsonBody);
        // One timestamp feeds both amzDate and dateStamp, so the header and the credential scope
        // always agree.
        DateTime now = DateTime.UtcNow;
        string amzDate = now.ToString("yyyyMMddTHHmmssZ");
        string dateStamp = now.ToString("yyyyMMdd");

        string payloadHash = ComputeSha256Hash(requestBodyBytes);
        string canonicalUri = UriEncode(path, false);
        string canonicalQueryString = "";
        // Header names are lowercase and kept sorted, as SigV4's canonical headers require; the
        // guardrail headers are added here so they are signed.
        var headers = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"host", host},
            {"x-amz-date", amzDate}
        };
        if (guardrail != null)
        {
            headers["x-amzn-bedrock-guardrailidentifier"] = guardrail.GuardrailIdentifier;
            headers["x-amzn-bedrock-guardrailversion"] = guardrail.GuardrailVersion;
            if (!string.IsNullOrEmpty(guardrail.Trace))
            {
                headers["x-amzn-bedrock-trace"] = guardrail.Trace;
            }
        }
        // Without a guardrail the signed headers are "host;x-amz-date"; with one they are
        // "host;x-amz-date;x-amzn-bedrock-guardrailidentifier;x-amzn-bedrock-guardrailversion".
        var canonicalHeaders = string.Join("", headers.Select(h => h.Key + ":" + h.Value + "\n"));
        var signedHeaders = string.Join(";", headers.Keys);
        // The canonical headers end with a newline, so joining produces the blank line SigV4
        // expects before the signed-header list. The query string is empty.
        string canonicalRequest = string.Join("\n", new[] {
            "POST",
            canonicalUri,
            canonicalQueryString,
            canonicalHeaders,
            signedHeaders,
            payloadHash
        });
        Debug.Log("=== Canonical Request ===");
        Debug.Log(canonicalRequest);

        string algorithm = "AWS4-HMAC-SHA256";
        // Scope in the form date/region/bedrock/aws4_request; the Authorization header repeats it
        // after the access key.
        string credentialScope = dateStamp + "/" + _region + "/" + _service + "/aws4_request";
        string canonicalRequestHash = ComputeSha256Hash(Encoding.UTF8.GetBytes(canonicalRequest));
        string stringToSign = string.Join("\n", new[] { algorithm, amzDate, credentialScope, canonicalRequestHash });

        string signature = ComputeSignature(dateStamp, stringToSign);

        string authorizationHeader = algorithm + " Credential=" + _accessKey + "/" + credentialScope +", SignedHeaders=" + signedHeaders + ", Signature=" + signature;

        // Each call creates and disposes its own client.
        using (HttpClient client = new HttpClient())
        {
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint + path);
            request.Content = new ByteArrayContent(requestBodyBytes);
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // These header values must match the signed ones exactly, or the service rejects the
            // signature.
            request.Headers.TryAddWithoutValidation("Host", host);
            request.Headers.TryAddWithoutValidation("X-Amz-Date", amzDate);
            request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
            if (guardrail != null)
            {
                request.Headers.TryAddWithoutValidation("X-Amzn-Bedrock-GuardrailIdentifier", guardrail.GuardrailIdentifier);
                request.Headers.TryAddWithoutValidation("X-Amzn-Bedrock-GuardrailVersion", guardrail.GuardrailVersion);
                if (!string.IsNullOrEmpty(guardrail.Trace))
                    request.Headers.TryAddWithoutValidation("X-Amzn-Bedrock-Trace", guardrail.Trace);
            }

            var response = await client.SendAsync(request);
            string responseContent = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Debug.Log($"Status Code: {response.StatusCode}");
                throw new Exception($"Error: {response.StatusCode} - {responseContent}");
            }
            else
            {
                return responseContent;
            }
        }
    }

    //最大文字数に満たしてるかどうか
    private bool isCheckFinish(string currentMessage)
    {
        // Ignores the message. With maxCount 5 it turns true once the 5th user turn has been
        // counted; a maxCount of -1 never finishes.
        return _count >= maxCount && maxCount >= 0;
    }

    //最後の返答かどうか
    private string getResponseText(bool isCheck, string text, List<ChatGPTMessageModel> msgList)
    {
        //最後の返答の時
        if (isCheck == true)
        {
            // Final-turn text. If the last user message contains "?", the reply is cut after its
            // last '.' or '!' (only when the reply has a '?') and the closing line is appended.
            // Otherwise only the closing line is returned. For example, "Nice. What next?" gives
            // "Nice." plus a space and the closing line. If the reply has neither '.' nor '!', the
            // cut leaves "" and the result starts with the space.
            string aiResponse = msgList.Last(item => item.role == "user").content;

            //AIの質問が「？」が含まれていたら「？」を取る。
            string lastText = PlayData.Instance.m_japaneseConversation ? "話してくれてありがとう！" : ("Thank you for chatting with me!");

            if (aiResponse.Contains("?"))
            {
                if (text.Contains("?"))
                {
                    int lastCharPosition = 0;
                    if (text.LastIndexOf(".") > text.LastIndexOf("!"))
                        lastCharPosition = text.LastIndexOf(".");
                    else
                    {
                        lastCharPosition = text.LastIndexOf("!");
                    }
                    text = text.Substring(0, lastCharPosition + 1);
                }
                return text + " " + lastText;
            }
            else
            {

                return lastText;
            }
        }
        else
        {
            return text;
        }
    }

    //プロンプトを書き換えるのかどうか
    private List<ChatGPTMessageModel> isChangePrompt(string currentMessage, List<ChatGPTMessageModel> msgList)
    {
        //lastQuestionに設定された言葉が返ってきたら遷移させる。
        //lastQuestionがflaseの時はisCheckFinishで遷移させる
        if (currentMessage.Contains(lastQuestion))
        {
            msgList.RemoveAt(0);
            part = 1;
        }
        return msgList;
    }

    //フィードバックがされている場合
    private async UniTask<List<ChatGPTMessageModel>> EnglishFeedbackResponse(string userMessage, List<ChatGPTMessageModel> msgList)
    {
        dataMissingRetryCount = 0;

        if (PlayData.Instance.isDebugBuild)
        {
            for (int i = 0; i < msgList.Count; i++)
            {
                Debug.Log("現在の中身" + msgList[i].content);
            }
        }
        //プロンプト用に文章置換
        string replaceString = _feedbackUserPrompt;
        string _aiReplaceFeedbackUserPrompt = "";
        string _userReplaceFeedbackUserPrompt = "";

        //プロンプト置換処理
        _aiReplaceFeedbackUserPrompt = replaceString.Replace("_AI_SPEECH_TEXT_", msgList.LastOrDefault(m => m.role == "assistant").content);
        Debug.Log("AI置換" + _aiReplaceFeedbackUserPrompt);
        _userReplaceFeedbackUserPrompt = _aiReplaceFeedbackUserPrompt.Replace("_USER_SPEECH_TEXT_", userMessage);
        Debug.Log("プレイヤー置換" + _userReplaceFeedbackUserPrompt);

        //フィードバックプロンプトの送信
        msgList[msgList.Count - 1].content = _userReplaceFeedbackUserPrompt;

        while (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
        {
            try
            {
                var startTime = Time.time;
                string responseContent = await ApiSend(msgList, _feedbackModel, _feedbackSystemPrompt, _promptTemperature);
                _feedbackData = responseContent;
                Debug.Log("フィードバックの中身" + _feedbackData);

                // An empty reply parses to null, becomes an empty dictionary, fails the key check
                // and is retried.
                _allFeedbackData = ConvertingDictionary(_feedbackData) ?? new Dictionary<string, string>();

                if (PlayData.Instance.isDebugBuild)
                {
                    _evaluationPromptLLM =
                        "フィードバックの結果"
                        + Environment.NewLine + _feedbackData;

                    // In debug state 5, DebugResponse removes FB, which forces the missing-data
                    // retry.
                    DebugResponse(_allFeedbackData);
                }

                if (IsNotMissingFeedback() == false)
                {
                    Debug.Log("必要なデータが足りません");
                    throw new KeyNotFoundException("必要なデータが欠損しています");
                }

                //プロンプトをユーザーの返答に戻す
                msgList[msgList.Count - 1].content = userMessage;
                var endTime = Time.time;
                var timer = endTime - startTime;
                Debug.Log($"評価にかかった時間: {timer}秒");

                // Resets the shared transport counter so the translation step starts with full
                // attempts.
                retryCount = 0;
                break;
            }

            catch (KeyNotFoundException e)
            {
                dataMissingRetryCount++;
                if (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
                {
                    //フィードバックをリセット
                    Debug.Log("再度");

                    // Drops partial results before the next attempt.
                    _allFeedbackData = new Dictionary<string, string>();
                    retryCount = 0;
                }
                else
                {
                    await InterruptionPopup();
                    break;
                }

            }
        }

        return msgList;
    }
    //フィードバックの訳がされている場合
    private async UniTask TranslationFeedbackResponse(string userMessage, List<ChatGPTMessageModel> msgList)
    {
        if (string.IsNullOrEmpty(userMessage))
        {
            return;
        }

        dataMissingRetryCount = 0;

        List<ChatGPTMessageModel> messageList = new List<ChatGPTMessageModel>();

        //プロンプト用に文章置換
        string jpTranslationReplaceStr = _feedbackUserPromptJP.Replace("__AI_TEXT__", msgList.LastOrDefault(m => m.role == "assistant").content)
            .Replace("__USER_TEXT__", userMessage);
        // FB must exist; the English step's check required it.
        jpTranslationReplaceStr = jpTranslationReplaceStr.Replace("__FB_TEXT__", _allFeedbackData["FB"]?.ToString() ?? "");

        // When CR or OE is absent, its placeholder stays in the prompt as is.
        if (_allFeedbackData.ContainsKey("CR"))
        {
            jpTranslationReplaceStr = jpTranslationReplaceStr.Replace("__CR_TEXT__", _allFeedbackData["CR"]?.ToString() ?? "");
        }
        if (_allFeedbackData.ContainsKey("OE"))
        {
            jpTranslationReplaceStr = jpTranslationReplaceStr.Replace("__OE_TEXT__", _allFeedbackData["OE"]?.ToString() ?? "");
        }

        Debug.Log("FB:" + jpTranslationReplaceStr);

        messageList.Add(new ChatGPTMessageModel()
        {
            role = "user",
            content = jpTranslationReplaceStr,
        });

        while (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
        {

            try
            {
                float startTime = Time.time;
                //フィードバック日本語プロンプトの送信
                string responseContent = await ApiSend(messageList, _feedbackModel, _feedbackSystemPrompt, _promptJPTemperature);
                _feedbackJPData = responseContent;

                // An empty reply skips the merge and ends the loop without a retry.
                if (string.IsNullOrEmpty(_feedbackJPData) == false)
                {
                    _feedbackTranslationData = ConvertingDictionary(_feedbackJPData);

                    if (PlayData.Instance.isDebugBuild)
                    {
                        _japaneseTranslationLLM =
                            "フィードバックの日本語訳の結果"
                            + Environment.NewLine + _feedbackJPData;

                        DebugResponse(_feedbackTranslationData);
                    }

                    // Besides validating FB, this blanks CR and OE translations that contain no
                    // Japanese, so the merge below skips them.
                    if (IsNotMissingTranslation() == false)
                    {
                        Debug.Log("必要なデータが足りません");

                        throw new KeyNotFoundException("必要なデータが欠損しています");
                    }

                    //本体のFBの日本語訳を上書きする。
                    if (_allFeedbackData.ContainsKey("U_JP"))
                    {
                        // A missing USER or AI key makes the indexer throw KeyNotFoundException,
                        // which the catch below treats as missing data and retries.
                        _allFeedbackData["U_JP"] = _feedbackTranslationData["USER"]?.ToString() ?? "";
                    }
                    else
                    {
                        _allFeedbackData.Add("U_JP", _feedbackTranslationData["USER"]?.ToString() ?? "");
                    }

                    if (_allFeedbackData.ContainsKey("AI_JP"))
                    {
                        _allFeedbackData["AI_JP"] = _feedbackTranslationData["AI"]?.ToString() ?? "";
                    }
                    else
                    {
                        _allFeedbackData.Add("AI_JP", _feedbackTranslationData["AI"]?.ToString() ?? "");
                    }

                    // After this, FB holds the Japanese text; the English feedback remains only in
                    // the raw _feedbackData.
                    _allFeedbackData["FB"] = _feedbackTranslationData["FB"]?.ToString() ?? "";

                    //訳を付け合わせる
                    if (_allFeedbackData.ContainsKey("CR") && string.IsNullOrEmpty(_allFeedbackData["CR"]) == false)
                    {

                        // CR_JP is written only when the English CR is non-empty and its
                        // translation survived the Japanese check.
                        string crJPStr = _feedbackTranslationData.TryGetValue("CR", out string value) ? value?.ToString() : "";
                        if (string.IsNullOrEmpty(crJPStr) == false)
                        {
                            if (_allFeedbackData.ContainsKey("CR_JP"))
                            {
                                _allFeedbackData["CR_JP"] = crJPStr;
                            }
                            else
                            {
                                _allFeedbackData.Add("CR_JP", crJPStr);
                            }
                        }
                    }

                    if (_allFeedbackData.ContainsKey("OE") && string.IsNullOrEmpty(_allFeedbackData["OE"]) == false)
                    {
                        string oeJPStr = _feedbackTranslationData.TryGetValue("OE", out string value) ? value?.ToString() : "";
                        if (string.IsNullOrEmpty(oeJPStr) == false)
                        {
                            if (_allFeedbackData.ContainsKey("OE_JP"))
                            {
                                _allFeedbackData["OE_JP"] = oeJPStr;
                            }
                            else
                            {
                                _allFeedbackData.Add("OE_JP", oeJPStr);
                            }
                        }
                    }
                }

                retryCount = 0;

                var endTime = Time.time;
                var timer = endTime - startTime;
                Debug.Log($"翻訳にかかった時間: {timer}秒");

                break;
            }

            catch (KeyNotFoundException e)
            {
                dataMissingRetryCount++;
                if (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
                {
                    //フィードバックをリセット
                    Debug.Log("再度");

                    retryCount = 0;
                }
                else
                {
                    await InterruptionPopup();
                    break;
                }

            }
        }
    }

    /// <summary>
    /// 外部リクエスト
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public async UniTask TranslationFeedbackResponseForExternal(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        dataMissingRetryCount = 0;

        List<ChatGPTMessageModel> messageList = new List<ChatGPTMessageModel>();

        //プロンプト用に文章置換
        string jpTranslationReplaceStr = _feedbackUserPromptJP.Replace("__AI_TEXT__", message)
        .Replace("__USER_TEXT__", message)
        .Replace("__FB_TEXT__", message)
        .Replace("__CR_TEXT__", "")
        .Replace("__OE_TEXT__", "");

        Debug.Log("FB:" + jpTranslationReplaceStr);

        messageList.Add(new ChatGPTMessageModel()
        {
            role = "user",
            content = jpTranslationReplaceStr,
        });

        while (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
        {

            try
            {

                //フィードバック日本語プロンプトの送信
                string responseContent = await ApiSend(messageList, _feedbackModel, _feedbackSystemPrompt, _promptJPTemperature);
                _feedbackJPData = responseContent;

                if (string.IsNullOrEmpty(_feedbackJPData) == false)
                {
                    _feedbackTranslationData = ConvertingDictionary(_feedbackJPData);

                    if (PlayData.Instance.isDebugBuild)
                    {
                        _japaneseTranslationLLM =
                            "フィードバックの日本語訳の結果"
                            + Environment.NewLine + _feedbackJPData;
                    }

                    if (_feedbackTranslationData.ContainsKey("AI") == false
                        || string.IsNullOrEmpty(_feedbackTranslationData["AI"]) == true
                        || IsContainJapanese(_feedbackTranslationData["AI"]) == false)
                    {
                        Debug.Log("必要なデータが足りません");
                        throw new KeyNotFoundException("必要なデータが欠損しています");
                    }

                    //本体のFBの日本語訳を上書きする。
                    if (_allFeedbackData.ContainsKey("AI_JP"))
                    {
                        _allFeedbackData["AI_JP"] = _feedbackTranslationData["AI"]?.ToString() ?? "";
                    }
                    else
                    {
                        _allFeedbackData.Add("AI_JP", _feedbackTranslationData["AI"]?.ToString() ?? "");
                    }
                }

                retryCount = 0;
                break;
            }

            catch (KeyNotFoundException e)
            {
                dataMissingRetryCount++;
                if (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
                {
                    //フィードバックをリセット
                    Debug.Log("再度");

                    retryCount = 0;
                }
                else
                {
                    await InterruptionPopup();
                    break;
                }

            }
        }

    }
    //レスポンス
    private async UniTask<string> ApiSend(List<ChatGPTMessageModel> messages, string _model, string systemPrompt, float temperature)
    {
        //レスポンスを返すやつ
        string responseContent = "";

        while (retryCount <= MAX_RETRIES)
        {
            try
            {
                responseContent = await InvokeClaudeWithHistoryAsync(messages, systemPrompt, _model, temperature);
                if (PlayData.Instance.isDebugBuild)
                {
                    //デバッグでフィードバック発生
                    if (PlayData.Instance.raiseExceptionCurrentState == 3)
                    {
                        Debug.Log("FBをリトライ");

                        throw new TimeoutException("デバッグでFBをタイムアウトさせました");
                    }
                    //デバッグで、FB日本語訳をリトライ
                    else if (PlayData.Instance.raiseExceptionCurrentState == 4)
                    {
                        Debug.Log("翻訳をリトライ");

                        throw new TimeoutException("デバッグでFBの翻訳をタイムアウトさせました");
                    }
                }
                Debug.Log("FBの中身: " + responseContent);


                return responseContent; // 成功したらループを抜ける
            }
            catch (Exception e)
            {
                Debug.LogWarning("エラーメッセージ：" + e);
                retryCount++;
                if (retryCount > MAX_RETRIES)
                {
                    Debug.LogError("Error Messege: " + e.Message);

                    if (await ShowRetryPopupAsync())
                    {
                        retryCount = 0;
                        continue;
                    }
                }
            }
        }

        return responseContent;

    }

    /// <summary>
    /// Pulls content[0].text from the envelope, strips code fences, and parses a flat
    /// string-to-string JSON object. Empty input or missing text returns null, and any failure is
    /// rethrown as KeyNotFoundException so the feedback loops retry.
    /// </summary>
    private Dictionary<string, string> ConvertingDictionary(string feedbackStr)
    {
        if (string.IsNullOrEmpty(feedbackStr))
        {
            return null;
        }

        var jsonResult = JObject.Parse(feedbackStr);
        string text = "";

        try
        {
            text = jsonResult["content"]?[0]?["text"]?.Value<string>();

            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            Debug.Log("抽出前: " + text);

            // ⭐ ```json〜``` を除去
            text = text.Trim();
            if (text.StartsWith("```"))
            {
                var lines = text.Split('\n').ToList();
                if (lines.Count > 2)
                    text = string.Join("\n", lines.Skip(1).Take(lines.Count - 2));
            }
            //文字列解析の前にjsonとパッククォートを消す
            text = text.Replace(@"```json", "")
            .Replace(@"```", "")
            .Trim();

            // ⭐ 確認ログ
            Debug.Log("綺麗にした後: " + text);

            // ⭐ パースを試みる
            try
            {
                var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
                return dict.ToDictionary(kv => kv.Key, kv => kv.Value);
            }
            catch
            {
                // 通常のパースで失敗した場合（カンマなど）
                string[] removeArray = { "{", "}" };
                foreach (string removeStr in removeArray)
                {
                    if (text.Contains(removeStr))
                    {
                        text = text.Replace(removeStr, "");
                    }
                }
                // Fallback for JSON that does not parse: the braces are removed, the text is split
                // on ,", and each part is cut at its first ':'. For example, "SG":"3","FB":"Good"
                // gives SG=3 and FB=Good. A value containing ':' keeps only its text before the
                // colon, and duplicate keys throw.
                return text.Split(",\"")
                    .ToDictionary(x => x.Split(":")[0].Replace("\"", "").Trim(), y => y.Split(":")[1].Replace("\"", "").Trim());
            }
        }
        catch (Exception e)
        {
            Debug.LogError("パースエラー: " + e.Message);
            // Every parse failure becomes KeyNotFoundException, the one type the feedback loops
            // retry.
            throw new KeyNotFoundException("必要なデータが欠損しています");
        }
    }

    /// <summary>
    /// NGワードに引っかかったか検知する
    /// </summary>
    /// <returns></returns>
    public bool IsNgWordCheck()
    {
        // Set by the last RequestAsync for guardrail or word-list blocks.
        return _isNgWordCheck;
    }

    /// <summary>
    /// フィードバックの全てのデータを取得
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, string> GetAllFeedbackData()
    {
        // Returns the field itself, so callers see later merges until the next RequestAsync
        // replaces it.
        return _allFeedbackData;
    }

    /// <summary>
    /// 対象のキー文字列を取得
    /// </summary>
    /// <param name="keyName"></param>
    /// <returns></returns>
    public string GetFeedbackFetchKeyContentString(string keyName)
    {
        // Missing keys and null values both give "".
        if (_allFeedbackData.ContainsKey(keyName) && _allFeedbackData[keyName] != null)
        {
            return _allFeedbackData[keyName];
        }

        return "";
    }

    /// <summary>
    /// 対象のキー数値を取得
    /// </summary>
    /// <param name="keyName"></param>
    /// <returns></returns>
    public int GetFeedbackFetchKeyContentint(string keyName)
    {
        if (_allFeedbackData.ContainsKey(keyName) && _allFeedbackData[keyName] != null)
        {
            // 空白文字を含める
            string rStr = System.Text.RegularExpressions.Regex.Replace(_allFeedbackData[keyName], @"\s+", "");
            // Whitespace is stripped before parsing, so " 8 " gives 8. A missing key gives 0, and
            // text such as "8/10" throws FormatException.
            return int.Parse(rStr);
        }

        return 0;
    }

    /// <summary>
    /// フィードバックが欠損がないか
    /// </summary>
    /// <returns></returns>
    private bool IsNotMissingFeedback()
    {
        // Only checks that SG, SC and FB exist; their values may be empty.
        return _allFeedbackData.ContainsKey("SG") && _allFeedbackData.ContainsKey("SC") && _allFeedbackData.ContainsKey("FB");
    }

    /// <summary>
    /// フィードバック日本語訳が欠損していないか
    /// </summary>
    /// <returns></returns>
    private bool IsNotMissingTranslation()
    {
        if (_allFeedbackData.ContainsKey("FB") == false || _feedbackTranslationData.ContainsKey("FB") == false || string.IsNullOrEmpty(_feedbackTranslationData["FB"]))
        {
            return false;
        }

        //FBが無かったらフィードバック日本語訳のレスポンスもおかしい
        string feedBackJPStr = _feedbackTranslationData["FB"];
        Debug.Log("FBの訳：" + feedBackJPStr);

        if (IsContainJapanese(feedBackJPStr) == false)
        {
            Debug.Log("FBに日本語が含まれていません");
            return false;
        }

        // CR と OE をまとめてチェック
        foreach (var key in new[] { "CR", "OE" })
        {
            if (_allFeedbackData.ContainsKey(key))
            {
                Debug.Log("Keyは：" + key);
                string youtaiStr = _allFeedbackData[key];
                string yakuStr = _feedbackTranslationData.ContainsKey(key) ? _feedbackTranslationData[key] : "";

                Debug.Log("英文は：" + youtaiStr);
                Debug.Log("訳は：" + yakuStr);

                if (string.IsNullOrEmpty(youtaiStr) == false && IsContainJapanese(yakuStr) == false && _feedbackTranslationData.ContainsKey(key) )
                {
                    _feedbackTranslationData[key] = "";
                }
            }
        }

        return true;
    }


    /// <summary>
    /// NGワードチェック
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public bool IsNgWordCheck(string message)
    {
        if (string.IsNullOrEmpty(message) == false)
        {
            if (_forbiddenWord != null && _forbiddenWord.forbidden_word.Count > 0)
            {
                // メッセージの内容を文字で区切る
                string[] splitWord = message.Split(" ");

                // 区切った文字に含まれていたら尚且つ検出したキーワードを置き換えて文の状態が維持できていたら置き換え
                string wordCheckParam = string.Join("|", _forbiddenWord.forbidden_word);
                Debug.Log("NGワード一覧: " + wordCheckParam);

                for (int i = 0; i < splitWord.Length; ++i)
                {
                    // 小文字化
                    string checkStr = splitWord[i];
                    // 小文字にしてから判定を行う
                    checkStr = checkStr.ToLower();


                    // を含んでいたら末尾を除去
                    if (System.Text.RegularExpressions.Regex.IsMatch(checkStr, @",|\.|\?"))
                    {
                        checkStr = checkStr.Substring(0, checkStr.Length - 1);
                    }

                    if (System.Text.RegularExpressions.Regex.IsMatch(checkStr, "^(" + wordCheckParam + ")$"))
                    {
                        Debug.Log("NGWordの完全一致を検知");
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Fullwidth characters from U+FF01 to U+FF5E map to ASCII by subtracting 65248; for example,
    /// 'Ａ' (65313) becomes 'A' (65). The range also covers fullwidth punctuation. Runs of two or
    /// more whitespace characters, newlines included, collapse to one space.
    /// </summary>
    public string ConvertToHalfWidth(string input)
    {
        // 全角スペースを半角スペースに変換
        input = input.Replace("　", " ");

        // 全角英数字を半角英数字に変換
        input = System.Text.RegularExpressions.Regex.Replace(input, @"[！-～]", m =>
            ((char)(m.Value[0] - 65248)).ToString());

        // 複数の半角スペースを1つに変換
        input = System.Text.RegularExpressions.Regex.Replace(input, @"\s{2,}", " ");

        return input;
    }

    /// <summary>
    /// Entries form one unanchored, case-sensitive regex, so a match anywhere in the message
    /// counts.
    /// </summary>
    public bool IsJapaneseNgWordCheck(string message)
    {
        if (string.IsNullOrEmpty(message) == false)
        {
            if (_prohibitedWord != null && _prohibitedWord.prohibited_words.Count > 0)
            {
                // 禁止ワード判定
                string wordCheckParam = string.Join("|", _prohibitedWord.prohibited_words);
                Debug.Log("NGワード一覧: " + wordCheckParam);

                if (System.Text.RegularExpressions.Regex.IsMatch(message, wordCheckParam))
                {
                    Debug.Log("NGWordを検知");
                    return true;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// True when any hiragana, katakana or CJK unified ideograph appears; for example, "OK です" is
    /// true and "OK" is false.
    /// </summary>
    bool IsContainJapanese(string message)
    {
        // 空文字・null のときは含まれていないとみなす
        if (string.IsNullOrEmpty(message))
            return false;

        // ひらがな or カタカナ or 漢字 がどこかに含まれているか
        string pattern =
            @"[\p{IsHiragana}|"             // ひらがな
          + @"\p{IsKatakana}|"              // カタカナ
          + @"\p{IsCJKUnifiedIdeographs}]"; // 漢字（CJK Unified Ideographs）

        // 部分一致で判定したいので IsMatch
        return System.Text.RegularExpressions.Regex.IsMatch(message, pattern);
    }

    /// <summary>
    /// ポップアップで練習が中止されたことを伝える
    /// </summary>
    /// <returns></returns>
    public async UniTask InterruptionPopup()
    {
        Debug.Log("チケット返却ポップアップの表示");
        PopupManager.ShowErrorPopup(
           "システムで一時的な問題が発生いたしました。" + Environment.NewLine +
           "チケットをお返しいたしますので、" + Environment.NewLine +
           "恐れ入りますが再度お試しください。", async () =>
           {
               PopupManager.ReleasePopup();

               //チケット返却リクエスト
               OrganizationChatgptCancelRequest request = new OrganizationChatgptCancelRequest
               {
                   uuid = PlayData.Instance.uuID
               };

               await WebApiManager.Instance.AiTalkCancel(request, (OrganizationChatgptCancelResponse res, ApiConnection apiRet) =>
               {
                   Debug.Log("正常にレスポンスが返ってきました");
                   PlayData.Instance.DeleteBackUpData(PlayData.Instance.isAffiliationID, PlayData.Instance.isTeachingMaterialsID, PlayData.Instance.PlayGameInfo.smallItem.id);
                   PlayData.Instance.uuID = "";
                   SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);

               }, (Error error) =>
               {
                   Debug.LogWarning("チケット返却リクエストに失敗しました");
                   SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
               });
           }, null);

        if (PlayData.Instance.isDebugBuild)
        {
            DebugErrorTextOutput();
        }

        await Task.Delay(100);
    }

    /// <summary>
    /// Polls every 100 ms until the retry button sets the flag, then returns true. The cancel
    /// button releases the popup and loads StudyHome without setting the flag, so only the retry
    /// button ends the wait.
    /// </summary>
    public async UniTask<bool> ShowRetryPopupAsync()
    {
        bool isContinue = false;
        bool isPushOKBtn = false;
        string modeText = "接続が混雑しているようです。"
                        + Environment.NewLine
                         + "少し時間をおいてから再度お試しください。";
        var pop = PopupManager.GetEnvision_OkCancelMiddleBluePopup(null).GetComponent<Envision_PopupController>();
        pop.SetBlackFilterNotClose();
        pop.DataRepair("通知", null,
            modeText,
            () =>
            {
                pop.Release();
                isContinue = true;
                isPushOKBtn = true;
            }, () =>
            {
                pop.Release();
                SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
            }, "リトライ", "中断", false, false);

        while (isPushOKBtn == false)
        {
            await Task.Delay(100);
        }

        return isContinue;
    }

    /// <summary>
    /// Debug state 0 does nothing. State 5 removes FB from the given dictionary, which makes the
    /// English or translation check fail and exercises the missing-data retry.
    /// </summary>
    private void DebugResponse(Dictionary<string, string> feedbackData = null)
    {
        if (PlayData.Instance.raiseExceptionCurrentState == 0)
        {
            return;
        }

        //AIのデータに対して「欠損」付与
        if (PlayData.Instance.raiseExceptionCurrentState == 5)
        {
            if (feedbackData != null && feedbackData.ContainsKey("FB"))
            {
                feedbackData.Remove("FB");
            }
        }
    }

    /// <summary>
    /// Overwrites AITalkError.txt in the temporary cache path with the last reply, feedback and
    /// translation debug texts.
    /// </summary>
    public void DebugErrorTextOutput()
    {

        string text =
                    _characterSpeechLLM + Environment.NewLine
            + _evaluationPromptLLM + Environment.NewLine
            + _japaneseTranslationLLM + Environment.NewLine;

        string path = Path.Combine(
            FileUtil.GetTemporaryCachePath(), "AITalkError.txt");

        // ディレクトリが無ければ作成
        Directory.CreateDirectory(Path.GetDirectoryName(path));

        File.WriteAllText(path, text);
    }

    //AES
    [Serializable]
    public class AESKey
    {
        public AccessKey access_key;
        public SecretAccessKey secret_access_key;
    }

    [Serializable]
    public class AccessKey
    {
        public string key;
        public string iv;
    }

    [Serializable]
    public class SecretAccessKey
    {
        public string key;
        public string iv;
    }

    //claudeの設定値
    [Serializable]
    public class ClaudeSettings
    {
        public string anthropic_version;
        public int max_tokens;
        public string guardrail_id;
        public string guardrail_version;
    }

    /// <summary>
    /// When Trace is non-empty, the trace header is also signed and sent.
    /// </summary>
    [Serializable]
    public class GuardrailConfig
    {
        public string GuardrailIdentifier;
        public string GuardrailVersion;
        public string Trace; // オプション
    }


    //NGワードチェック
    [Serializable]
    public class ForbiddenWord
    {
        public List<string> forbidden_word;
    }

    [Serializable]
    public class ContentsFilterMessage
    {
        public List<string> error_messages;  // ガードレール検知時のメッセージ
    }

    /// <summary>
    /// Read only with Newtonsoft, which does not need [Serializable]; each entry is a regex
    /// fragment.
    /// </summary>
    public class ProhibitedWord
    {
        public List<string> prohibited_words;
    }
}
