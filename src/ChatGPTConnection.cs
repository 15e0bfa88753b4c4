/*
 * Sends a spoken English conversation and scored per-turn feedback to a chat-completion HTTP
 * endpoint. One constructor prepares a conversation client with prompts, a turn limit, sampling
 * settings and word filters. The other prepares a feedback client with prompt templates and its
 * own headers; both decrypt an API key with an AES key and IV taken from DataManager. RequestAsync
 * appends the user turn, posts the history with retries, and returns one of four kinds of reply:
 * filtered, filler, emotion-tagged or plain. Before the reply is appended it can run a callback
 * such as RequestFeedback, which makes an English feedback request and then a Japanese translation
 * and merges both into one string dictionary. The fields retryCount, part and the feedback
 * dictionaries are shared across these calls, and repeated failures end in popups that either
 * restart the attempts or leave the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Project.Common;
using static Project.Common.WebApiManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using System.Text.RegularExpressions;

public class ChatGPTConnection : MonoBehaviour
{
    // 暗号化された API キーを保持する変数
    private readonly string _encryptedApiKey = "";
    // 復号後の API キーを保持する変数
    private string _apiKey = "";


    // 試行回数をカウントするための変数
    private int retryCount = 0;
    // 最大試行回数を設定
    private readonly int MAX_RETRIES = 4;
    /// <summary>
    /// Seconds assigned to each request's timeout. With MAX_RETRIES at 4 and retryCount starting at
    /// 0, a request is tried up to five times (counts 0 through 4) before the retry popup.
    /// retryCount is one field shared by RequestAsync and ApiSend.
    /// </summary>
    private readonly int TIME_OUT = 5;

    //英語フィードバックの試行回数を保持する変数
    private int dataMissingRetryCount = 0;
    //英語フィードバックの最大試行回数
    private readonly int DATA_MISSING_MAX_RETRIES = 2;

    /// <summary>
    /// Opening instructions that RequestAsync adds as the first message when a conversation starts
    /// in part 0.
    /// </summary>
    private ChatGPTMessageModel firstPromptMessage;
    /// <summary>
    /// Marker text: once a reply contains it, isChangePrompt swaps the first message for
    /// secondPromptMessage and moves part to 1.
    /// </summary>
    public string lastQuestion;
    /// <summary>
    /// Replacement instructions that setSecondPrompt places at index 0 of the history.
    /// </summary>
    private ChatGPTMessageModel secondPromptMessage;
    /// <summary>
    /// Model name sent in conversation payloads; ApiSend also falls back to it when it gets no
    /// feedback model name.
    /// </summary>
    private string _model = "";
    /// <summary>
    /// Raw response body of the latest English feedback request. RequestFeedback runs the
    /// translation only when it is non-empty, and RequestAsync clears it each turn.
    /// </summary>
    private string _feedbackData = "";
    /// <summary>
    /// Raw response body of the latest translation request, cleared by RequestAsync each turn.
    /// </summary>
    private string _feedbackJPData = "";
    /// <summary>フィードバック生成時に使用するプロンプト</summary>
    private string _feedbackSystemPrompt = "";
    /// <summary>フィードバック生成時に使用するプロンプト</summary>
    private string _feedbackUserPrompt = "";
    /// <summary>フィードバック翻訳時に使用するプロンプト</summary>
    private string _feedbackUserPromptJP = "";
    /// <summary>
    /// Turn limit compared with _count in isCheckFinish; a negative value means the end check never
    /// fires.
    /// </summary>
    public int maxCount = 0;
    /// <summary>
    /// Token-to-bias map, sent as logit_bias only in part 1 and only when the model's flags allow
    /// it.
    /// </summary>
    public Dictionary<int, int> logitBias;
    /// <summary>
    /// Conversation phase: 0 until lastQuestion has appeared in a reply, 1 afterwards. It selects
    /// the payload shape in both RequestAsync and ApiSend.
    /// </summary>
    public int part;
    /// <summary>
    /// Sampling temperature for conversation requests; feedback requests use _promptTemperature or
    /// _promptJPTemperature instead.
    /// </summary>
    public float _temperature;

    /// <summary>キャラの発話を生成する時に使用したプロンプト</summary>
    private string _characterSpeechLLM = "";
    /// <summary>英語フィードバックを生成する時に使用したプロンプト</summary>
    private string _evaluationPromptLLM = "";
    /// <summary>日本語訳をフィードバック時に使用したプロンプト</summary>
    private string _japaneseTranslationLLM = "";

    //NGWord
    private ForbiddenWord _forbiddenWord = null;
    private ProhibitedWord _prohibitedWord = null;

    /// <summary>
    /// Number of user turns sent through RequestAsync; the opening call with a null message is not
    /// counted.
    /// </summary>
    private int _count = 0;
    public int Count
    {
        get { return _count; }
        set { _count = value; }
    }

    /// <summary>
    /// Setting Part to 1 directly makes the next payloads use the part-1 shapes without swapping
    /// the prompt at index 0.
    /// </summary>
    public int Part
    {
        get { return part; }
        set
        {
            part = value;
        }
    }

    /// <summary>
    /// Both flags default to true and keep that value unless CheckUseParameter finds a matching
    /// model line.
    /// </summary>
    private bool _isUseTemperature = true;
    private bool _isUseLogitBias = true;

    /// <summary>
    /// Merged feedback for the current turn. It holds the English keys such as SG, SC, FB, CR and
    /// OE, plus U_JP, AI_JP, CR_JP and OE_JP added by the translation step, whose translated FB
    /// replaces the English FB.
    /// </summary>
    private Dictionary<string, string> _allFeedbackData = new Dictionary<string, string>();

    //JPデータ
    private Dictionary<string, string> _feedbackTranslationData = new Dictionary<string, string>();

    /// <summary>
    /// _headers carries the key decrypted in the constructor and is used by RequestAsync and
    /// TranslationFeedbackResponseForExternal. _feedbackHeaders is built only when a feedback
    /// prompt is supplied, and RequestFeedback passes it to ApiSend.
    /// </summary>
    private Dictionary<string, string> _headers = new Dictionary<string, string>();
    private Dictionary<string, string> _feedbackHeaders = new Dictionary<string, string>();
    /// <summary>
    /// Filler replies picked at random when the model's reply comes back blank.
    /// </summary>
    private List<string> _emptyResponseList = new List<string>();

    /// <summary>
    /// Replies substituted when the content filter or the word lists flag a turn; stays null when
    /// the asset is missing.
    /// </summary>
    private ContentsFilterMessage _contentsFilterMessage = null;

    /// <summary>
    /// フィードバック生成時の入力に使用するプロンプトのtemperatureを保持する変数
    /// </summary>
    private float _promptTemperature;
    /// <summary>
    /// フィードバック日本語翻訳時の入力に使用するプロンプトのtemperatureを保持する変数
    /// </summary>
    private float _promptJPTemperature;

    /// <summary>NGWord判定の有無(キャラレスポンス時のフィードバック)</summary>
    private bool _isNgWordCheck = false;

    /// <summary>
    /// GPTConnection初期化用
    /// </summary>
    /// <param name="first_prompt"></param>
    /// <param name="second_prompt"></param>
    /// <param name="last_question"></param>
    /// <param name="logit_bias"></param>
    /// <param name="max_count"></param>
    /// <param name="temperature"></param>
    public ChatGPTConnection(string first_prompt, string second_prompt, string last_question, Dictionary<int, int> logit_bias, int max_count, float temperature)
    {
        // The encrypted key is chosen by the conversation LLM type, while the roles of both
        // prompts below are chosen by the feedback LLM type.
        _encryptedApiKey = GetResponse();
        // CLAUDE as the feedback LLM type gives both prompts the role "user"; any other value
        // gives "system".
        firstPromptMessage = new ChatGPTMessageModel { role = Project.Common.PlayData.Instance.GetTalkFeedBackLLMType() == PlayData.TalkFeedBackLLMMODEL.CLAUDE ? "user" : "system", content = first_prompt };
        secondPromptMessage = new ChatGPTMessageModel { role = Project.Common.PlayData.Instance.GetTalkFeedBackLLMType() == PlayData.TalkFeedBackLLMMODEL.CLAUDE ? "user" : "system", content = second_prompt };
        lastQuestion = last_question;
        maxCount = max_count;
        logitBias = logit_bias;
        _temperature = temperature;
        // AESKeyのパース
        AESKey tmpKeys = JsonUtility.FromJson<AESKey>(Project.Common.DataManager.Instance.GetChatGPTAESKey().ToString());
        //JsonからFileを取得

        TextAsset failedMessage = Project.Common.DataManager.Instance.GeAzureContentsFilter();
        // The filter-message asset is optional and, when present, is read with Newtonsoft into
        // ContentsFilterMessage.
        if (failedMessage != null)
        {
            this._contentsFilterMessage = JsonConvert.DeserializeObject<ContentsFilterMessage>(failedMessage.ToString());
        }

        // AESKeyから文字データを取得
        string aesKey = tmpKeys.key;  // 16文字の任意の文字列
        string aesIV = tmpKeys.iv;  // 16文字の任意の文字列
        // 文字データのエンコード
        byte[] encryptedKeyData = System.Text.Encoding.UTF8.GetBytes(aesKey);
        // The key and IV strings are turned into raw UTF-8 bytes, so AES.MyDecrypt receives their
        // byte length, not their character count.
        byte[] encryptedIVData = System.Text.Encoding.UTF8.GetBytes(aesIV);
        // API keyの復号化
        _apiKey = AES.MyDecrypt(_encryptedApiKey, encryptedKeyData, encryptedIVData);
        // OpenAIモデルを指定
        _model = Project.Common.PlayData.Instance.GetLLMModel();

        // カウント
        this._count = 0;

        Debug.Log("モデル:" + _model);

        // Must run after _model is assigned, because it looks up the parameter flags by that model
        // name.
        CheckUseParameter(_model);

        TextAsset ng_words = DataManager.Instance.GetNGWord();

        // Both word lists are optional; with an asset missing, the matching filter stays null and
        // its check returns false.
        _forbiddenWord = ng_words != null ? JsonConvert.DeserializeObject<ForbiddenWord>(ng_words.ToString()) : null;

        TextAsset japanese_ng_words = DataManager.Instance.GetJapaneseNGWord();

        _prohibitedWord = japanese_ng_words != null ? JsonConvert.DeserializeObject<ProhibitedWord>(japanese_ng_words.ToString()) : null;

        //キャラが発言しない際利用する文章
        this._emptyResponseList = new List<string>()
        {
            "I see. How do you feel?",
            "Oh, what do you think about it?",
            "Please tell me more.",
            "Okay. I'm listening.",
        };

        // HTTPヘッダーに必要な情報をセット
        _headers = new Dictionary<string, string>
        {
            { "Authorization", "Bearer " + _apiKey },
            { "Content-type", "application/json; charset=utf-8" },
            { "X-Slack-No-Retry", "1" }
        };

        // Copies the turn limit into PlayData.AITalk_MaxSpeech, alongside the AITalk_SpeechCount
        // that RequestAsync increments.
        Project.Common.PlayData.Instance.AITalk_MaxSpeech = max_count;
    }

    /// <summary>
    /// フィードバック初期化用
    /// </summary>
    /// <param name="logit_bias"></param>
    /// <param name="max_count"></param>
    /// <param name="feedback_prompt"></param>
    public ChatGPTConnection(Dictionary<int, int> logit_bias, int max_count, EnvisionAITalkMainController.FeedbackPrompt feedback_prompt = null, EnvisionAITalkMainController.FeedbackPrompt feedback_prompt_jp = null)
    {
        // Feedback client: the key, the AES key and the model all come from the talk-feedback
        // settings. firstPromptMessage, lastQuestion and the word lists stay unset;
        // RequestFeedback and TranslationFeedbackResponseForExternal need only what this
        // constructor sets.
        _encryptedApiKey = GetResponseFB();
        this.logitBias = logit_bias;
        // AESKeyのパース
        AESKey tmpKeys = JsonUtility.FromJson<AESKey>(Project.Common.DataManager.Instance.GetTalkFeedbackAESKey().ToString());

        TextAsset failedMessage = Project.Common.DataManager.Instance.GeAzureContentsFilter();
        if (failedMessage != null)
        {
            this._contentsFilterMessage = JsonConvert.DeserializeObject<ContentsFilterMessage>(failedMessage.ToString());
        }

        // AESKeyから文字データを取得
        string aesKey = tmpKeys.key;  // 16文字の任意の文字列
        string aesIV = tmpKeys.iv;  // 16文字の任意の文字列
        // 文字データのエンコード
        byte[] encryptedKeyData = System.Text.Encoding.UTF8.GetBytes(aesKey);
        byte[] encryptedIVData = System.Text.Encoding.UTF8.GetBytes(aesIV);
        // API keyの復号化
        _apiKey = AES.MyDecrypt(_encryptedApiKey, encryptedKeyData, encryptedIVData);
        // OpenAIモデルを指定
        _model = Project.Common.PlayData.Instance.GetTalkFeedbackLLMModel();

        CheckUseParameter(_model);
        Debug.Log("モデル:" + _model);
        // HTTPヘッダーに必要な情報をセット
        _headers = new Dictionary<string, string>
        {
            { "Authorization", "Bearer " + _apiKey },
            { "Content-type", "application/json; charset=utf-8" },
            { "X-Slack-No-Retry", "1" }
        };

        // Sets the same PlayData turn limit as the conversation constructor.
        Project.Common.PlayData.Instance.AITalk_MaxSpeech = max_count;

        // isSet records whether either prompt was given, and only then are _feedbackHeaders built.
        // With only the Japanese prompt, _feedbackSystemPrompt stays empty and RequestFeedback
        // skips both requests.
        bool isSet = false;
        if (feedback_prompt != null)
        {
            _feedbackSystemPrompt = feedback_prompt.system_prompt;
            _feedbackUserPrompt = feedback_prompt.user_prompt;
            // Temperatures come from the prompt objects; when a prompt is null, its temperature
            // field keeps the float default of 0.
            _promptTemperature = feedback_prompt.temperature;

            isSet = true;
        }


        if (feedback_prompt_jp != null)
        {
            _feedbackUserPromptJP = feedback_prompt_jp.user_prompt;
            _promptJPTemperature = feedback_prompt_jp.temperature;

            isSet = true;
        }

        if (isSet)
        {
            // Uses the same talk-feedback LLM type and AES key as above, so _feedbackHeaders end
            // up with the same credentials that _headers holds here.
            string encryptedApiKey = GetFeedBackResponse();
            // AESKeyのパース
            AESKey tmpAesKeys = JsonUtility.FromJson<AESKey>(Project.Common.DataManager.Instance.GetTalkFeedbackAESKey().ToString());

            // AESKeyから文字データを取得
            string aesFeedbackKey = tmpAesKeys.key;  // 16文字の任意の文字列
            string aesFeedbackIV = tmpAesKeys.iv;  // 16文字の任意の文字列
            // 文字データのエンコード
            byte[] encryptedFeedbackKeyData = System.Text.Encoding.UTF8.GetBytes(aesFeedbackKey);
            byte[] encryptedFeedbackIVData = System.Text.Encoding.UTF8.GetBytes(aesFeedbackIV);
            // API keyの復号化
            string feedbackApiKey = AES.MyDecrypt(encryptedApiKey, encryptedFeedbackKeyData, encryptedFeedbackIVData);

            // HTTPヘッダーに必要な情報をセット
            _feedbackHeaders = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + feedbackApiKey },
                { "Content-type", "application/json; charset=utf-8" },
                { "X-Slack-No-Retry", "1" }
            };
        }

        Debug.Log("FBsystem:" + _feedbackSystemPrompt);
        Debug.Log("FBUser" + _feedbackUserPrompt);
        Debug.Log("FBTemperature" + _promptTemperature);
        Debug.Log("FBUserJp" + _feedbackUserPromptJP);
        Debug.Log("FBTemperatureJp" + _promptJPTemperature);
    }

    /// <summary>
    /// JSONからモデルに対応したパラメータを使うか判定する取得
    /// </summary>
    /// <param name="model"></param>
    private void CheckUseParameter(string model = null)
    {
        // Reads the OpenAI parameter asset line by line as comma-separated text and skips any line
        // containing '#'. The first line whose first column equals the model name, ignoring case,
        // sets the flags from columns 2 and 3, where only "1" means on. For example,
        // "modelname,1,0" keeps temperature and drops logit_bias. Without a match both flags stay
        // true.
        if (model == null || string.IsNullOrEmpty(model))
            return;

        StringReader reader = new StringReader(Project.Common.DataManager.Instance.GetOpenAIParam().text);

        while (reader.Peek() != -1)
        {
            string line = reader.ReadLine();
            if (!line.Contains("#"))
            {
                string[] elements = line.Split(",");
                if (elements != null && elements.Length > 0)
                {
                    if (elements[0].ToLower().Equals(model.ToLower()))
                    {
                        _isUseTemperature = elements[1] == "1";
                        _isUseLogitBias = elements[2] == "1";
                        Debug.Log($"Model : {model}, temperature : {_isUseTemperature}, logit_bias : {_isUseLogitBias}");
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// フィードバックを取得するAPIのリクエストを行う
    /// </summary>
    /// <param name="userMessage">ユーザーの発言</param>
    /// <param name="msgList">発話に含まれる全ての会話内容</param>
    /// <returns>会話内容のリスト</returns>
    /// <exception cref="JsonException">JsonのPasseに失敗した場合に発生</exception>
    public async UniTask<List<ChatGPTMessageModel>> RequestFeedback(string userMessage, List<ChatGPTMessageModel> msgList)
    {
        // 変更後のテキスト
        string messageAfterReplace = userMessage;
        // ハイフンが四つ以上使われていれば置換処理を行う
        if (messageAfterReplace != null && Regex.Matches(userMessage, "-").Count >= 4)
        {
            // Runs only when the message has four or more hyphens. A hyphen standing between two
            // single letters becomes a space, so "h-e-l-l-o" turns into "h e l l o". In
            // "well-known" the letters around the hyphen sit inside words, so it would be left
            // alone.
            string pattern = @"(?<=\b[a-zA-Z])-(?=[a-zA-Z]\b)";
            messageAfterReplace = Regex.Replace(userMessage, pattern, " ");
        }

        // 発話できた場合かつフィードバック用プロンプトが入っていた場合、プロンプトを入れ替える
        if (!string.IsNullOrEmpty(messageAfterReplace) && !string.IsNullOrEmpty(_feedbackSystemPrompt))
        {
            // Both feedback steps need a non-empty message and a configured system prompt, and
            // they send _feedbackHeaders rather than _headers.
            string feedBackModle = Project.Common.PlayData.Instance.GetTalkFeedbackLLMModel();

            // フィードバック生成用プロンプトが入っていたらフィードバックAPI作動
            if (!string.IsNullOrEmpty(_feedbackUserPrompt))
            {
                // The English step edits message contents in place and returns the same list. The
                // translation then reads the _feedbackData and _allFeedbackData that the English
                // step leaves behind.
                msgList = await EnglishFeedbackResponse(messageAfterReplace, feedBackModle, _feedbackHeaders, msgList);
            }

            // フィードバック生成用プロンプトが入っていたらフィードバックAPI作動
            if (!string.IsNullOrEmpty(_feedbackUserPromptJP) && !string.IsNullOrEmpty(_feedbackData))
            {
                await TranslationFeedbackResponse(messageAfterReplace, feedBackModle, _feedbackHeaders, msgList);
            }
        }

        return msgList;
    }

    /// <summary>
    /// ChatGPTにAPIリクエストを行う
    /// </summary>
    /// <param name="userMessage">ユーザーの発言</param>
    /// <param name="msgList">発話に含まれる全ての会話内容</param>
    /// <param name="requestFeedback">使用しなくて良い</param>
    /// <returns>ChatGPTReturnResponseModel クラスのオブジェクトと会話内容のリスト</returns>
    /// <exception cref="JsonException">JsonのPasseに失敗した場合に発生</exception>
    public async UniTask<(ChatGPTReturnResponseModel, List<ChatGPTMessageModel>)> RequestAsync(string userMessage = null, List<ChatGPTMessageModel> msgList = null, System.Func<string, List<ChatGPTMessageModel>, UniTask<List<ChatGPTMessageModel>>> requestFeedback = null)
    {
        // モデルを取得
        var selectedApi = PlayData.Instance.GetApiNameLLM();

        // Per-turn state is cleared first: the debug capture strings only in debug builds, and the
        // feedback strings, dictionaries and NG flag always. retryCount is not reset here and
        // carries whatever the previous request left.
        if (Project.Common.PlayData.Instance.isDebugBuild)
        {
            _characterSpeechLLM = "";
            _evaluationPromptLLM = "";
            _japaneseTranslationLLM = "";
        }

        _feedbackData = "";
        _feedbackJPData = "";

        _isNgWordCheck = false;
        //初期化
        _allFeedbackData = new Dictionary<string, string>();
        _feedbackTranslationData = new Dictionary<string, string>();

        //フィードバック生成リトライ回数を初期化
        dataMissingRetryCount = 0;

        string messageAfterReplace = userMessage;
        // A null list starts a new history.
        if (msgList == null)
            msgList = new List<ChatGPTMessageModel>();

        // A non-null message is normalized, counted in _count and appended as a user turn. A null
        // message marks the opening call: it adds firstPromptMessage only in part 0 and sends the
        // history without a user turn.
        if (userMessage != null)
        {
            // ハイフンが四つ以上使われていれば置換処理を行う
            if (userMessage != null && Regex.Matches(userMessage, "-").Count >= 4)
            {
                string pattern = @"(?<=\b[a-zA-Z])-(?=[a-zA-Z]\b)";
                messageAfterReplace = Regex.Replace(userMessage, pattern, " ");
            }

            Debug.Log("置換後:" + messageAfterReplace);
            // やりとりの回数をカウント
            _count += 1;
            // リクエストメッセージにユーザーのメッセージを追加
            msgList.Add(new ChatGPTMessageModel { role = "user", content = messageAfterReplace });
        }
        else
        {
            // 最初の回答はcontent部分が空なのでfirstPromptより最初のプロンプトを取得し、メッセージリストに追加
            if (part == 0)
            {
                msgList.Add(firstPromptMessage);
            }

        }

        // ペイロードを設定
        string payload = "";

        // Payload shape follows part and the model flags. Part 0 never sends logit_bias, because
        // ChatGPTCompletionRequestModel goes through JsonUtility, which does not serialize
        // Dictionary fields. Part 1 picks one of four request classes so that disallowed fields
        // are absent, and uses JsonConvert wherever logit_bias must be written. Any other part
        // value leaves the payload empty.
        if (this.part == 0)
        {
            if (_isUseTemperature)
            {
                // ChatGPTCompletionRequestModelを使用してオブジェクトを作成し、JSON形式でシリアライズ
                ChatGPTCompletionRequestModel chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModel { model = _model, messages = msgList, temperature = _temperature };
                payload = JsonUtility.ToJson(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : all Param");
            }
            else
            {
                ChatGPTCompletionRequestModelNonParam chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModelNonParam { model = _model, messages = msgList };
                payload = JsonUtility.ToJson(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : non param");
            }
        }
        else if (this.part == 1) // システムプロンプトを変更する条件
        {
            if (_isUseTemperature && _isUseLogitBias)
            {
                ChatGPTCompletionRequestModel chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModel { model = _model, messages = msgList, temperature = _temperature, logit_bias = this.logitBias };
                payload = JsonConvert.SerializeObject(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : all Param");
            }
            else if (_isUseTemperature)
            {
                ChatGPTCompletionRequestModelOnlyTemp chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModelOnlyTemp { model = _model, messages = msgList, temperature = _temperature };
                payload = JsonUtility.ToJson(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : only Temp");
            }
            else if (_isUseLogitBias)
            {
                ChatGPTCompletionRequestModelOnlyLogit chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModelOnlyLogit { model = _model, messages = msgList, logit_bias = this.logitBias };
                payload = JsonConvert.SerializeObject(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : only Logit");
            }
            else
            {
                ChatGPTCompletionRequestModelNonParam chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModelNonParam { model = _model, messages = msgList };
                payload = JsonUtility.ToJson(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : non param");
            }
        }

        Debug.Log("自分: " + messageAfterReplace);

        Debug.Log("モデル:" + _model);


        // APIキーの設定やその他の設定方法は、OpenAIのドキュメントや利用可能なライブラリに従ってください。

        //2023/6/22 PI-7571への対応 生成結果が空になることがあるのでリトライ処理を追加
        //最大5回生成を試みます。生成された回答がFilterに引っかからないか判定
        bool isNgWord = false;
        bool isEmptyText = false;
        string responseJson = "";
        // Each pass builds a fresh UnityWebRequest. An exception whose message contains an error
        // object with code content_filter marks the turn as flagged, with no retry. Any other
        // exception increments retryCount and retries until the count exceeds MAX_RETRIES; after
        // that ShowRetryPopupAsync is awaited.
        while (retryCount <= MAX_RETRIES)
        {
            // UnityWebRequestを使用してAPIリクエストを行う
            using (UnityWebRequest webRequest = new UnityWebRequest(selectedApi, "POST"))
            {
                foreach (var header in _headers)
                {
                    webRequest.SetRequestHeader(header.Key, header.Value);
                }

                webRequest.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(payload));
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                // タイムアウトを設定
                webRequest.timeout = TIME_OUT; // 秒単位
                try
                {
                    // In debug builds the CharaSpeechTimeOut state throws after the request
                    // completes, sending every attempt down the retry path.
                    await webRequest.SendWebRequest();
                    //デバッグでリトライをさせる場合
                    if (PlayData.Instance.isDebugBuild)
                    {
                        if (PlayData.Instance.raiseExceptionCurrentState == PlayData.Debug.CharaSpeechTimeOut)
                        {
                            Debug.Log("キャラ発話をリトライ");
                            throw new System.TimeoutException($"デバッグでキャラ発話生成をタイムアウトさせました");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.Log(ex.Message);
                    // 特定のエラーで判定
                    if (ex.Message.Contains("\"error\"") && ex.Message.Contains("\"code\":\"content_filter\""))
                    {
                        isNgWord = true;
                    }
                    else
                    {
                        retryCount++;
                        if (retryCount <= MAX_RETRIES)
                        {
                            continue;
                        }

                        Debug.LogError("Error Messege: " + ex.Message);
                        // 最大試行回数に達した場合、ポップアップを表示し再送信or中断を選択させる
                        bool result = await ShowRetryPopupAsync();
                        // 再送信
                        if (result)
                        {
                            // ShowRetryPopupAsync returns only through its Retry button, which
                            // lands here, clears the count and restarts the attempts.
                            retryCount = 0;
                            continue;
                        }
                    }
                }

                // Reached once a request has completed or been flagged. The counter is cleared so
                // the next request starts from zero, and the pass ends at the break below.
                retryCount = 0;

                // Besides the content filter, the user's own message is checked against the
                // English whole-word list and the Japanese substring list. The result is kept for
                // IsNgWordCheck().
                if (!isNgWord)
                    isNgWord = IsNgWordCheck(messageAfterReplace) || IsJapaneseNgWordCheck(messageAfterReplace);

                _isNgWordCheck = isNgWord;

                responseJson = webRequest.downloadHandler.text;

                if (Project.Common.PlayData.Instance.isDebugBuild)
                {
                    // Blanking the body here makes the parse below fail, so the filler-reply path
                    // runs.
                    if (Project.Common.PlayData.Instance.raiseExceptionCurrentState == PlayData.Debug.EmptyCharaSpeech)
                    {
                        Debug.Log("デバッグでキャラ発話を空白にします");
                        responseJson = "";
                    }
                }

                // Check if response is null or empty only
                if (!string.IsNullOrEmpty(messageAfterReplace) && !isNgWord)
                {
                    // Only turns with a user message are tested. The reply counts as blank when
                    // choices[0].message.content is whitespace, when that content parses as JSON
                    // whose "text" field is missing or blank, or when any step throws, for example
                    // on content that is not JSON.
                    try
                    {
                        var content = JsonUtility.FromJson<ChatGPTResponseModel>(responseJson).choices[0].message.content;
                        UnityEngine.Debug.Log("contentの中身： " + content);
                        if (string.IsNullOrWhiteSpace(content))
                        {
                            Debug.Log("contentがnullまたは空白のみ");
                            isEmptyText = true;
                        }
                        else
                        {
                            // JObjectとしてパースすることで非構造化データにも対応
                            JObject json = JsonConvert.DeserializeObject<JObject>(content);

                            // JSONデータの表示
                            var textContent = json["text"]?.ToString();
                            Debug.Log("textの中身： " + textContent);
                            isEmptyText = string.IsNullOrWhiteSpace(textContent);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.Log($"キャラの発話の判定で例外が発生しました： " + ex.Message);
                        isEmptyText = true;
                    }
                }

                if (Project.Common.PlayData.Instance.isDebugBuild)
                    _characterSpeechLLM = "キャラ発話の結果" + Environment.NewLine + responseJson;

                // The raw body goes to PlayData.FeedbackResponseUpdate on every processed attempt,
                // including flagged and blank ones.
                Project.Common.PlayData.Instance.FeedbackResponseUpdate(responseJson);
                Debug.Log("AIの返答" + responseJson);

                //NGWordに引っかからなかった場合加算
                if (!isNgWord && !string.IsNullOrEmpty(messageAfterReplace))
                {
                    // AITalk_SpeechCount grows only for unflagged turns that carry a user message;
                    // blank replies still count.
                    Project.Common.PlayData.Instance.AITalk_SpeechCount++;
                }

                // After this, the optional feedback callback runs before any reply is appended.
                // Inside it the user message is therefore the last entry and the previous
                // assistant reply the second-last, which is what EnglishFeedbackResponse reads.
                // Flagged turns skip the callback.
                break; // レスポンスを処理したらループを終了
            }
        }

        // フィードバック結果を返してMAX_SPEECHと会話内容のリストをセット
        // これをやるとgame2Modelへ遷移できてしまう
        if (!isNgWord && requestFeedback != null)
            msgList = await requestFeedback(userMessage, msgList);


        if (isNgWord)
        {
            // The last history entry (the flagged user turn) is removed. A random filter message
            // is returned with emotion 10 and is not added to the history.
            Debug.Log("コンテンツフィルターに引っかかった");
            msgList.RemoveAt(msgList.Count - 1);
            List<string> failedMessages = new List<string>();
            int selectedMessageIndex = 0;
            //ここでResourcesフォルダからリストを取得
            if (_contentsFilterMessage != null)
            {
                failedMessages = this._contentsFilterMessage.error_messages;
                // Random.Range with integer bounds excludes the upper bound, so the index falls in
                // 0 to Count-1.
                selectedMessageIndex = UnityEngine.Random.Range(0, _contentsFilterMessage.error_messages.Count);
            }
            //念のためnullの場合、空白を追加
            if (failedMessages == null)
                failedMessages.Add("");

            Debug.Log("ChatGPT: " + failedMessages[selectedMessageIndex]);
            // Every branch ends the same way: isChangePrompt may switch to the second prompt,
            // isCheckFinish tests the turn limit, getResponseText adds the closing line, and
            // ConvertToHalfWidth normalizes full-width characters.
            msgList = isChangePrompt(failedMessages[selectedMessageIndex], msgList);
            bool isCheck = isCheckFinish(failedMessages[selectedMessageIndex]);
            string text = getResponseText(isCheck, failedMessages[selectedMessageIndex], msgList);
            text = ConvertToHalfWidth(text);
            return (new ChatGPTReturnResponseModel { text = text, isCheck = isCheck, emotion = 10 }, msgList);
        } else if (isEmptyText)
        {
            // Blank reply: a random filler line is appended as the assistant turn and returned
            // with emotion 10.
            Debug.Log("中身が空白もしくは中身がない");
            List<string> emptyMessages = new List<string>();
            int selectedMessageIndex = 0;

            if (this._emptyResponseList != null)
            {
                emptyMessages = this._emptyResponseList;
                selectedMessageIndex = UnityEngine.Random.Range(0, _emptyResponseList.Count);
            }

            if (emptyMessages == null)
                emptyMessages.Add("");

            Debug.Log("ChatGPT: " + emptyMessages[selectedMessageIndex]);
            msgList.Add(new ChatGPTMessageModel { role = "assistant", content = emptyMessages[selectedMessageIndex] });
            msgList = isChangePrompt(emptyMessages[selectedMessageIndex], msgList);
            bool isCheck = isCheckFinish(emptyMessages[selectedMessageIndex]);
            string text = getResponseText(isCheck, emptyMessages[selectedMessageIndex], msgList);
            text = ConvertToHalfWidth(text);
            return (new ChatGPTReturnResponseModel { text = text, isCheck = isCheck, emotion = 10 }, msgList);
        }
        else if (responseJson.Contains("\\\"emotion\\\":"))
        {
            // Taken when the raw body contains the escaped key \"emotion\":, which happens when
            // the assistant content is itself a JSON object with an emotion key. That inner JSON
            // is parsed: its text is shown to the player, the full JSON string goes into the
            // history, and emotion is converted with int.Parse.
            ChatGPTResponseModel responseModel = JsonUtility.FromJson<ChatGPTResponseModel>(responseJson);
            UnityEngine.Debug.Log("ChatGPT: " + responseModel.choices[0].message.content);
            // 辞書をパース
            var parseObject = Newtonsoft.Json.Linq.JObject.Parse(responseModel.choices[0].message.content);
            // 発話文だけを抽出
            var emotion = parseObject["emotion"].ToString();
            var text = parseObject["text"].ToString();
            msgList.Add(new ChatGPTMessageModel { role = responseModel.choices[0].message.role, content = responseModel.choices[0].message.content }); msgList = isChangePrompt(text, msgList);
            bool isCheck = isCheckFinish(text);
            string responseString = getResponseText(isCheck, text, msgList);
            responseString = ConvertToHalfWidth(responseString);
            UnityEngine.Debug.Log("レスポンス:" + responseString);
            return (new ChatGPTReturnResponseModel { text = responseString, isCheck = isCheck, emotion = int.Parse(emotion) }, msgList);
        }
        else
        {
            // Plain reply: the returned message object is stored as is, and emotion keeps its
            // default of -1.
            ChatGPTResponseModel responseModel = JsonUtility.FromJson<ChatGPTResponseModel>(responseJson);
            UnityEngine.Debug.Log("ChatGPT: " + responseModel.choices[0].message.content);
            msgList.Add(responseModel.choices[0].message);
            msgList = isChangePrompt(responseModel.choices[0].message.content, msgList);
            bool isCheck = isCheckFinish(responseModel.choices[0].message.content);
            string text = getResponseText(isCheck, responseModel.choices[0].message.content, msgList);
            text = ConvertToHalfWidth(text);

            return (new ChatGPTReturnResponseModel { text = text, isCheck = isCheck }, msgList);
        }


    }

    //やりとりの回数が最大回数に達したら、終了と判定する
    private bool isCheckFinish(string currentMessage)
    {
        // maxCount が 0 以上以上の場合
        if (_count >= maxCount && maxCount >= 0)
        {
            // With maxCount 5, the fifth user turn raises _count to 5 and ends the talk. With
            // maxCount 0 the very first call ends it, and a negative maxCount never does.
            return true;
        }
        return false;
    }

    //終了と判定された場合、終了メッセージを付ける
    private string getResponseText(bool isCheck, string text, List<ChatGPTMessageModel> msgList)
    {
        // At the end of the talk the reply depends on the latest user turn. If the user asked a
        // question, the reply is kept and the thank-you line appended; a reply that itself
        // contains '?' is first cut after its last '.' or '!'. If the user asked nothing, only the
        // thank-you line is returned. msgList.Last needs at least one user entry.
        if (isCheck)
        {
            // LastMessage の取得
            string LastMessage = msgList.Last(item => item.role == "user").content;

            // The closing line's language follows m_japaneseConversation.
            string addText = Project.Common.PlayData.Instance.m_japaneseConversation ? "話してくれてありがとう！" : "Thank you for chatting with me!";

            if (LastMessage.Contains("?"))
            {
                if (text.Contains("?"))
                {
                    int lastPeriodIndex = 0;
                    // 自然な出力にするためにChatGPT側の回答から最後の「.」か「!」までを出力するように変更
                    if (text.LastIndexOf('.') > text.LastIndexOf('!'))
                    {
                        lastPeriodIndex = text.LastIndexOf('.');
                    }
                    else
                    {
                        lastPeriodIndex = text.LastIndexOf('!');
                    }
                    // For "Nice. Do you like it?", the last '.' is at index 4 and there is no '!',
                    // so the text becomes "Nice.". With neither mark, the index is -1 and
                    // Substring(0, 0) leaves an empty string.
                    text = text.Substring(0, lastPeriodIndex + 1);
                }
                return text + " " + addText;
            }
            else
            {
                return addText;
            }

        }
        return text;
    }

    //最初のプロンプトを二個目のプロンプトに差し替える
    public List<ChatGPTMessageModel> setSecondPrompt(List<ChatGPTMessageModel> msgList)
    {
        // Replaces whatever sits at index 0, so the list must be non-empty; RemoveAt(0) throws on
        // an empty list.
        msgList.RemoveAt(0);
        msgList.Insert(0, secondPromptMessage);
        return msgList;
    }

    //最初のプロンプトを「lastQuestion」が出力された時にプロンプトを変更する
    private List<ChatGPTMessageModel> isChangePrompt(string currentMessage, List<ChatGPTMessageModel> msgList)
    {
        // The match is case-sensitive and can occur anywhere in the reply. Part stays 1 after the
        // switch, and a later match just puts the same second prompt back at index 0.
        if (currentMessage.Contains(lastQuestion))
        {
            msgList = setSecondPrompt(msgList);
            part = 1;

        }
        return msgList;
    }

    /// <summary>
    /// LLMのモデルに合わせて暗号化した文字列を返す
    /// </summary>
    /// <returns></returns>
    public string GetResponse()
    {
        // Picks the encrypted key from the login response by the conversation LLM type; CLAUDE and
        // any other value yield an empty string.
        switch (Project.Common.PlayData.Instance.GetLLMType())
        {
            case PlayData.LLMMODEL.OPENAI:
                return PlayData.Instance.accountLoginResponseData.encryptedApiKey;
            case PlayData.LLMMODEL.AZURE:
                return PlayData.Instance.accountLoginResponseData.encryptedAzureOpenApiKey;
            case PlayData.LLMMODEL.CLAUDE:
                return "";
            default:
                return "";
        }
    }

    /// <summary>
    /// LLMのモデルに合わせて暗号化した文字列を返す
    /// </summary>
    /// <returns></returns>
    private string GetResponseFB()
    {
        // Same mapping, keyed by the talk-feedback LLM type; the feedback constructor uses it for
        // _headers.
        switch (Project.Common.PlayData.Instance.GetTalkFeedBackLLMType())
        {
            case PlayData.TalkFeedBackLLMMODEL.OPENAI:
                return PlayData.Instance.accountLoginResponseData.encryptedApiKey;
            case PlayData.TalkFeedBackLLMMODEL.AZURE:
                return PlayData.Instance.accountLoginResponseData.encryptedAzureOpenApiKey;
            case PlayData.TalkFeedBackLLMMODEL.CLAUDE:
                return "";
            default:
                return "";
        }
    }

    public string GetFeedBackResponse()
    {
        // Same selection as GetResponseFB; the feedback constructor calls it again to build
        // _feedbackHeaders.
        switch (Project.Common.PlayData.Instance.GetTalkFeedBackLLMType())
        {
            case PlayData.TalkFeedBackLLMMODEL.OPENAI:
                return PlayData.Instance.accountLoginResponseData.encryptedApiKey;
            case PlayData.TalkFeedBackLLMMODEL.AZURE:
                return PlayData.Instance.accountLoginResponseData.encryptedAzureOpenApiKey;
            case PlayData.TalkFeedBackLLMMODEL.CLAUDE:
                return "";
            default:
                return "";
        }
    }

    /// <summary>
    /// フィードバックのAPI(英語)
    /// </summary>
    /// <returns></returns>
    /// <exception cref="JsonException"></exception>
    private async UniTask<List<ChatGPTMessageModel>> EnglishFeedbackResponse(string userMessage, string feedBackModle, Dictionary<string, string> headers, List<ChatGPTMessageModel> msgList)
    {
        //フィードバック生成リトライ回数を初期化
        dataMissingRetryCount = 0;

        //プロンプト置き換え
        string currentInfo = msgList[0].content;
        // The first and last message objects are edited in place and put back after a feedback
        // passes the check. They are the objects held in the caller's history, so the one at index
        // 0 may be firstPromptMessage or secondPromptMessage.
        Debug.Log("変更前のプロンプト" + msgList[0].content);
        msgList[0].content = _feedbackSystemPrompt;

        if (Project.Common.PlayData.Instance.isDebugBuild)
        {
            for (int j = 0; j < msgList.Count; j++)
            {
                Debug.Log("現在の中身" + msgList[j].content);
            }
        }

        string targetUserPrompt = _feedbackUserPrompt;
        string replaceAiMessage = "";
        string replaceAiMessageResult = "";

        // In the user template, _AI_SPEECH_TEXT_ takes the second-last message and
        // _USER_SPEECH_TEXT_ takes the normalized user message. The result replaces the last
        // entry's content, so the list needs at least two entries.
        replaceAiMessage = targetUserPrompt.Replace("_AI_SPEECH_TEXT_", msgList[msgList.Count - 2].content);
        Debug.Log("AI置換" + replaceAiMessage);
        replaceAiMessageResult = replaceAiMessage.Replace("_USER_SPEECH_TEXT_", userMessage);
        Debug.Log("プレイヤー置換" + replaceAiMessageResult);
        msgList[msgList.Count - 1].content = replaceAiMessageResult;

        //生成が正しく行えなかった場合ふぁ、指定回数分(DATA_MISSING_MAX_RETRIES)やり直す
        while (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
        {
            try
            {
                // Up to three attempts, counts 0 to 2 against DATA_MISSING_MAX_RETRIES. An attempt
                // fails when the parsed content lacks SG, SC or FB. After the third failure
                // InterruptionPopup is awaited, and it never returns. Network retries happen
                // separately inside ApiSend.
                string response = await ApiSend(userMessage, feedBackModle, msgList, _promptTemperature, headers);
                _feedbackData = response;
                Debug.Log("フィードバックの中身" + _feedbackData);
                //Dictionaryにしてフィードバックを監視
                _allFeedbackData = ConvertingDictionary(_feedbackData);
                if (Project.Common.PlayData.Instance.isDebugBuild)
                {
                    _evaluationPromptLLM = "フィードバックの結果" + Environment.NewLine + _feedbackData;
                    // In debug builds DebugResponse may remove FB here, which makes the check
                    // below fail and exercises the retry.
                    DebugResponse(_allFeedbackData);
                }

                if (!IsNotMissingFeedback())
                {
                    Debug.Log("必要なデータが足りません");
                    throw new KeyNotFoundException("必要なデータが欠損しています");
                }

                //プロンプトを元に戻す
                msgList[0].content = currentInfo;
                msgList[msgList.Count - 1].content = userMessage;

                Debug.Log("元に戻しました" + msgList[msgList.Count - 1].content);

                retryCount = 0; // 成功した場合リトライ回数を0に戻す
                break; // 成功した場合はループを抜ける
            }
            catch (KeyNotFoundException e)
            {
                dataMissingRetryCount++;
                if (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
                {
                    Debug.Log("再度");
                    _allFeedbackData = new Dictionary<string, string>();
                    retryCount = 0;
                }
                else
                {
                    //ポップアップ表示してチケット返却処理
                    await InterruptionPopup();
                }

            }
        }
        return msgList;
    }

    /// <summary>
    /// フィードバックの日本語訳のAPI
    /// </summary>
    /// <returns></returns>
    /// <exception cref="JsonException"></exception>
    private async UniTask TranslationFeedbackResponse(string userMessage, string feedBackModle, Dictionary<string, string> headers, List<ChatGPTMessageModel> msgList)
    {
        // Returns at once when the message, the model name or the headers are missing.
        if (string.IsNullOrEmpty(userMessage) || string.IsNullOrEmpty(feedBackModle) || headers == null)
            return;

        //フィードバック生成リトライ回数を初期化
        dataMissingRetryCount = 0;

        List<ChatGPTMessageModel> messageList = new List<ChatGPTMessageModel>();
        // A fresh two-message list is sent, holding the feedback system prompt and the filled
        // Japanese template; the conversation history is not sent.
        messageList.Add(new ChatGPTMessageModel { role = "system", content = _feedbackSystemPrompt });
        // __AI_TEXT__ takes the second-last history message, __USER_TEXT__ the user message and
        // __FB_TEXT__ the English FB. __CR_TEXT__ and __OE_TEXT__ are replaced only when those
        // keys exist; otherwise they remain in the prompt.
        string replaceFeedback = _feedbackUserPromptJP.Replace("__AI_TEXT__", msgList[msgList.Count - 2].content)
        .Replace("__USER_TEXT__", userMessage);

        replaceFeedback = replaceFeedback.Replace("__FB_TEXT__", _allFeedbackData["FB"]?.ToString() ?? "");

        if (_allFeedbackData.ContainsKey("CR"))
        {
            replaceFeedback = replaceFeedback.Replace("__CR_TEXT__", _allFeedbackData["CR"]?.ToString() ?? "");

        }

        if (_allFeedbackData.ContainsKey("OE"))
        {
            replaceFeedback = replaceFeedback.Replace("__OE_TEXT__", _allFeedbackData["OE"]?.ToString() ?? "");
        }

        Debug.Log("FB:" + replaceFeedback);
        messageList.Add(new ChatGPTMessageModel { role = "user", content = replaceFeedback });

        //生成が正しく行えなかった場合ふぁ、指定回数分(DATA_MISSING_MAX_RETRIES)やり直す
        while (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
        {
            try
            {
                // IsNotMissingTranslation decides validity. A missing USER or AI key also ends the
                // attempt, because the indexers below throw the same KeyNotFoundException that the
                // catch counts.
                string response = await ApiSend(userMessage, feedBackModle, messageList, _promptJPTemperature, headers);
                _feedbackJPData = response;
                if (!string.IsNullOrEmpty(_feedbackJPData))
                {
                    _feedbackTranslationData = ConvertingDictionary(_feedbackJPData);

                    if (Project.Common.PlayData.Instance.isDebugBuild)
                    {
                        _japaneseTranslationLLM = "フィードバックの日本語訳の結果" + Environment.NewLine + _feedbackJPData;
                        DebugResponse(_feedbackTranslationData);
                    }

                    if (!IsNotMissingTranslation())
                    {
                        Debug.Log("必要なデータが足りません");
                        throw new KeyNotFoundException("必要なデータが欠損しています");
                    }

                    // The USER and AI translations are stored as U_JP and AI_JP, and FB is
                    // overwritten with its translation, so after this step FB holds the Japanese
                    // text.
                    if (_allFeedbackData.ContainsKey("U_JP"))
                    {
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
                    _allFeedbackData["FB"] = _feedbackTranslationData["FB"]?.ToString() ?? "";

                    // CR_JP and OE_JP are considered only when the English CR or OE is non-empty
                    // and the translation supplies text. IsNotMissingTranslation has already
                    // blanked translations without Japanese characters.
                    if (_allFeedbackData.ContainsKey("CR") && !string.IsNullOrEmpty(_allFeedbackData["CR"]))
                    {
                        string fbCrJpText = _feedbackTranslationData.TryGetValue("CR", out var string_FeedbackTranslationCr) ? string_FeedbackTranslationCr?.ToString() : "";
                        if (!string.IsNullOrEmpty(fbCrJpText))
                        {
                            if (_allFeedbackData.ContainsKey("CR_JP"))
                            {
                                _allFeedbackData.Add("CR_JP", fbCrJpText);
                            }
                            else
                            {
                                _allFeedbackData["CR_JP"] = fbCrJpText;
                            }
                        }
                    }

                    if (_allFeedbackData.ContainsKey("OE") && !string.IsNullOrEmpty(_allFeedbackData["OE"]))
                    {
                        string fbOeJpText = _feedbackTranslationData.TryGetValue("OE", out var string_FeedbackTranslationOe) ? string_FeedbackTranslationOe?.ToString() : "";
                        if (!string.IsNullOrEmpty(fbOeJpText))
                        {
                            if (_allFeedbackData.ContainsKey("OE_JP"))
                            {
                                _allFeedbackData.Add("OE_JP", fbOeJpText);
                            }
                            else
                            {
                                _allFeedbackData["OE_JP"] = fbOeJpText;
                            }
                        }

                    }

                }

                retryCount = 0; // 成功した場合リトライ回数を0に戻す
                break; // 成功した場合はループを抜ける
            }
            catch (KeyNotFoundException e)
            {
                // After the third failed check InterruptionPopup is awaited, and this method does
                // not resume.
                dataMissingRetryCount++;
                if (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
                {
                    Debug.Log("再度");
                    retryCount = 0;
                }
                else
                {
                    //ポップアップ表示してチケット返却処理
                    await InterruptionPopup();
                }

            }
        }

    }
    /// <summary>
    /// 日本語訳を取得するAPI（外部入力用）
    /// </summary>
    /// <param name="message">入力文章</param>
    /// <param name="feedBackModle">モデル</param>
    /// <returns></returns>
    public async UniTask TranslationFeedbackResponseForExternal(string message, string feedBackModle)
    {
        // Translates one piece of text with the feedback-client settings. It needs
        // _feedbackUserPromptJP set and sends with _headers.
        if (string.IsNullOrEmpty(message) || string.IsNullOrEmpty(feedBackModle))
        {
            return;
        }

        //フィードバック生成リトライ回数を初期化
        dataMissingRetryCount = 0;

        List<ChatGPTMessageModel> messageList = new List<ChatGPTMessageModel>();
        messageList.Add(new ChatGPTMessageModel { role = "system", content = _feedbackSystemPrompt });
        // The same text fills the AI, user and feedback placeholders, and the CR and OE
        // placeholders are emptied.
        string replaceFeedback = _feedbackUserPromptJP
            .Replace("__AI_TEXT__", message)
            .Replace("__USER_TEXT__", message)
            .Replace("__FB_TEXT__", message)
            .Replace("__CR_TEXT__", "")
            .Replace("__OE_TEXT__", "");

        Debug.Log("FB:" + replaceFeedback);
        messageList.Add(new ChatGPTMessageModel { role = "user", content = replaceFeedback });

        //生成が正しく行えなかった場合ふぁ、指定回数分(DATA_MISSING_MAX_RETRIES)やり直す
        while (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
        {
            try
            {
                string response = await ApiSend(message, feedBackModle, messageList, _promptJPTemperature, _headers);
                _feedbackJPData = response;
                if (!string.IsNullOrEmpty(_feedbackJPData))
                {
                    // Valid only when AI is present, non-empty and contains Japanese; otherwise
                    // the catch retries, up to three attempts. Only AI_JP is written back into
                    // _allFeedbackData.
                    _feedbackTranslationData = ConvertingDictionary(_feedbackJPData);

                    if (Project.Common.PlayData.Instance.isDebugBuild)
                    {
                        _japaneseTranslationLLM = "フィードバックの日本語訳の結果" + Environment.NewLine + _feedbackJPData;
                    }

                    //値がないか、日本語が入っていないとき例外発生
                    if (!_feedbackTranslationData.ContainsKey("AI") || string.IsNullOrEmpty(_feedbackTranslationData["AI"]) || !IsContainJapanese(_feedbackTranslationData["AI"]))
                    {
                        Debug.Log("必要なデータが足りません");
                        throw new KeyNotFoundException("必要なデータが欠損しています");
                    }
                    if (_allFeedbackData.ContainsKey("AI_JP"))
                    {
                        _allFeedbackData["AI_JP"] = _feedbackTranslationData["AI"]?.ToString() ?? "";
                    }
                    else
                    {
                        _allFeedbackData.Add("AI_JP", _feedbackTranslationData["AI"]?.ToString() ?? "");
                    }
                }

                retryCount = 0; // 成功した場合リトライ回数を0に戻す
                break; // 成功した場合はループを抜ける
            }
            catch (KeyNotFoundException e)
            {
                dataMissingRetryCount++;
                if (dataMissingRetryCount <= DATA_MISSING_MAX_RETRIES)
                {
                    Debug.Log("再度");
                    retryCount = 0;
                }
                else
                {
                    //ポップアップ表示してチケット返却処理
                    await InterruptionPopup();
                }
            }
        }
    }

    /// <summary>
    /// フィードバック用のAPIへリクエストを送信する
    /// </summary>
    /// <param name="feedBackModle">利用するモデル名</param>
    /// <returns>レスポンスの文字列</returns>
    private async UniTask<string> ApiSend(string userMessage, string feedBackModle, List<ChatGPTMessageModel> messages, float temperature, Dictionary<string, string> headers)
    {
        // Builds the payload the same way RequestAsync does, but with the given temperature, and
        // with _model when feedBackModle is empty. part therefore also decides here whether
        // logit_bias is sent.
        Debug.Log("FBモデル:" + feedBackModle);
        string payload = "";
        if (this.part == 0)
        {
            if (_isUseTemperature)
            {
                // ChatGPTCompletionRequestModelを使用してオブジェクトを作成し、JSON形式でシリアライズ
                ChatGPTCompletionRequestModel chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModel { model = string.IsNullOrEmpty(feedBackModle) ? _model : feedBackModle, messages = messages, temperature = temperature };
                payload = JsonUtility.ToJson(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : all Param");
            }
            else
            {
                ChatGPTCompletionRequestModelNonParam chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModelNonParam { model = string.IsNullOrEmpty(feedBackModle) ? _model : feedBackModle, messages = messages };
                payload = JsonUtility.ToJson(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : non param");
            }
        }
        else if (this.part == 1) // システムプロンプトを変更する条件
        {
            if (_isUseTemperature && _isUseLogitBias)
            {
                ChatGPTCompletionRequestModel chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModel { model = string.IsNullOrEmpty(feedBackModle) ? _model : feedBackModle, messages = messages, temperature = temperature, logit_bias = this.logitBias };
                payload = JsonConvert.SerializeObject(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : all Param");
            }
            else if (_isUseTemperature)
            {
                ChatGPTCompletionRequestModelOnlyTemp chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModelOnlyTemp { model = string.IsNullOrEmpty(feedBackModle) ? _model : feedBackModle, messages = messages, temperature = temperature };
                payload = JsonUtility.ToJson(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : only Temp");
            }
            else if (_isUseLogitBias)
            {
                ChatGPTCompletionRequestModelOnlyLogit chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModelOnlyLogit { model = string.IsNullOrEmpty(feedBackModle) ? _model : feedBackModle, messages = messages, logit_bias = this.logitBias };
                payload = JsonConvert.SerializeObject(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : only Logit");
            }
            else
            {
                ChatGPTCompletionRequestModelNonParam chatGPTCompletionRequestModel = new ChatGPTCompletionRequestModelNonParam { model = string.IsNullOrEmpty(feedBackModle) ? _model : feedBackModle, messages = messages };
                payload = JsonUtility.ToJson(chatGPTCompletionRequestModel);
                Debug.Log("GPT Options : non param");
            }
        }

        // モデルを取得
        string _feedBackApiUrl = "";

        string feedBackApi = Project.Common.PlayData.Instance.GetTalkFeedbackApiNameLLM();

        if (!string.IsNullOrEmpty(feedBackApi))
        {
            _feedBackApiUrl = feedBackApi;
        }

        Debug.LogWarning("API:" + _feedBackApiUrl);
        Debug.LogWarning("フィードバック：" + payload);

        string feedBackResponse = "";

        // Network retries share retryCount with RequestAsync. Any exception, including the debug
        // timeouts, increments it; once it passes MAX_RETRIES the retry popup decides, and Retry
        // resets it. The body is returned unparsed, and callers run ConvertingDictionary on it.
        while (retryCount <= MAX_RETRIES)
        {
            // UnityWebRequestを使用してAPIリクエストを行う
            using (UnityWebRequest webRequest = new UnityWebRequest(_feedBackApiUrl, "POST"))
            {
                foreach (var header in headers)
                {
                    webRequest.SetRequestHeader(header.Key, header.Value);
                }

                webRequest.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(payload));
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                // タイムアウトを設定
                webRequest.timeout = TIME_OUT; // 秒単位
                try
                {
                    await webRequest.SendWebRequest();

                    // FbTimeOut1 and FbTranslateTimeOut each throw on every ApiSend call, whether
                    // English feedback or translation.
                    if (Project.Common.PlayData.Instance.isDebugBuild)
                    {
                        if (Project.Common.PlayData.Instance.raiseExceptionCurrentState == PlayData.Debug.FbTimeOut1)
                        {
                            Debug.Log("FBをリトライ");
                            throw new System.TimeoutException($"デバッグでFBをタイムアウトさせました");
                        }

                        if (Project.Common.PlayData.Instance.raiseExceptionCurrentState == PlayData.Debug.FbTranslateTimeOut)
                        {
                            Debug.Log("翻訳をリトライ");
                            throw new System.TimeoutException($"デバッグでFBの翻訳をタイムアウトさせました");
                        }
                    }

                    Debug.Log("ダウンロードハンドラー" + webRequest.downloadHandler);
                    // The body is decoded from the raw downloaded bytes as UTF-8.
                    feedBackResponse = System.Text.Encoding.UTF8.GetString(webRequest.downloadHandler.data);
                    Debug.Log("FBの中身: " + feedBackResponse);
                    break; // 成功した場合はループを終了
                }
                catch (System.Exception ex)
                {
                    Debug.Log("catchでダウンロードハンドラー" + webRequest.downloadHandler);
                    Debug.LogWarning("エラーメッセージ：" + ex);
                    retryCount++;
                    if (retryCount <= MAX_RETRIES)
                    {
                        continue;
                    }
                    else
                    {
                        Debug.LogError("Error Messege: " + ex.Message);
                        // 最大試行回数に達した場合、ポップアップを表示し再送信or中断を選択させる
                        bool result = await ShowRetryPopupAsync();
                        // 再送信
                        if (result)
                        {
                            retryCount = 0;
                            continue;
                        }
                        break;
                    }
                }
            }
        }
        return feedBackResponse;

    }

    /// <summary>
    /// フィードバックのResponseのcontentをDictionary化
    /// </summary>
    /// <param name="feedbackStr">フィードバックのstring型</param>
    /// <returns>フィードバックのcontentをDictionary化したもの</returns>
    /// <exception cref="NullReferenceException">JSON形式じゃないとき</exception>
    private Dictionary<string, string> ConvertingDictionary(string feedbackStr)
    {
        //JSON形式かどうかのチェック
        if (string.IsNullOrEmpty(feedbackStr))
        {
            // Empty input gives null rather than an empty dictionary.
            return null;
        }

        // The outer body is parsed outside the try, so malformed outer JSON surfaces as
        // Newtonsoft's own exception rather than the NullReferenceException below.
        JObject response_model = JObject.Parse(feedbackStr);
        string contentString = "";
        try
        {
            // JSONデータからcontentを摘出
            contentString = response_model["choices"]?[0]?["message"]?["content"]?.Value<string>();
            Debug.Log("摘出確認" + contentString);
            try
            {
                // First attempt: the content string is read as a flat JSON object of string
                // values.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(contentString).ToDictionary(kv => kv.Key, kv => kv.Value);
            }
            catch
            {
                // Fallback: braces are removed, the text is split on ,", and each piece is split
                // on ':' keeping parts 0 and 1 without quotes. For example, "SC":"4","FB":"Well
                // done" gives SC=4 and FB=Well done, while a value such as "Note: x" keeps only
                // Note.
                string[] removeChars = { "{", "}" };
                foreach (string removeChar in removeChars)
                {
                    contentString = contentString.Replace(removeChar, "");
                }

                return contentString.Split(",\"")
                                .ToDictionary(x => x.Split(":")[0].Replace("\"", "").Trim(), y => y.Split(":")[1].Replace("\"", "").Trim());
            }
        }
        catch (Exception)
        {
            // Any failure inside is rethrown as NullReferenceException. Examples are missing
            // content, a piece without ':' (index 1 out of range) or a repeated key in
            // ToDictionary.
            throw new NullReferenceException("必要なデータが欠損しています");
        }

    }

    public bool IsNgWordCheck()
    {
        // Result of the check in the latest RequestAsync call, reset to false at the start of each
        // call.
        return this._isNgWordCheck;
    }

    public Dictionary<string, string> GetAllFeedbackData()
    {
        return _allFeedbackData;
    }

    public string GetFeedbackFetchKeyContentString(string keyName)
    {
        // Missing keys and null values both give an empty string.
        if (_allFeedbackData.ContainsKey(keyName) && _allFeedbackData[keyName] != null)
        {
            return _allFeedbackData[keyName];
        }

        return "";
    }

    public int GetFeedbackFetchKeyContentint(string keyName)
    {
        if (_allFeedbackData.ContainsKey(keyName) && _allFeedbackData[keyName] != null)
        {
            // All whitespace is removed before int.Parse, so " 4\n" gives 4; text that is not a
            // number throws FormatException.
            return int.Parse(Regex.Replace(_allFeedbackData[keyName], @"\s+", ""));
        }

        return 0;
    }

    /// <summary>
    /// NGWord(英語)
    /// </summary>
    /// <param name="message"></param>
    public bool IsNgWordCheck(string message)
    {
        if (!string.IsNullOrEmpty(message) && _forbiddenWord != null)
        {
            if (_forbiddenWord.forbidden_word.Count > 0)
            {
                // The message is split on single spaces and each token is lowercased. A token
                // containing a comma, period or question mark anywhere loses its last character,
                // so "bad," becomes "bad". The list is joined into one alternation anchored at
                // both ends, so only whole tokens match, and list entries are read as regex
                // syntax.
                string[] splitMessages = message.Split(" ");
                string mergeForbiddenWord = string.Join("|", _forbiddenWord.forbidden_word);
                Debug.Log("NGワード一覧: " + mergeForbiddenWord);

                for (int i = 0; i < splitMessages.Length; i++)
                {
                    string splitMessageText = splitMessages[i].ToLower();
                    // 末尾に.や,があったら取って判定
                    if (Regex.IsMatch(splitMessageText, ",|\\.|\\?"))
                    {
                        splitMessageText = splitMessageText.Substring(0, splitMessageText.Length - 1);
                    }
                    if (Regex.IsMatch(splitMessageText, @"^(" + mergeForbiddenWord + ")$"))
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
    /// NGWord(日本語)
    /// </summary>
    /// <param name="message"></param>
    public bool IsJapaneseNgWordCheck(string message)
    {
        if (!string.IsNullOrEmpty(message) && _prohibitedWord != null)
        {
            if (_prohibitedWord.prohibited_words.Count > 0)
            {
                string mergeForbiddenWord = string.Join("|", _prohibitedWord.prohibited_words);
                Debug.Log("NGワード一覧: " + mergeForbiddenWord);

                // Unlike the English check, the alternation is unanchored and case-sensitive, so a
                // listed word anywhere in the message, even inside a longer word, flags it.
                if (Regex.IsMatch(message, mergeForbiddenWord))
                {
                    Debug.Log("NGWordを検知");
                    return true;
                }
            }
        }
        return false;
    }

    private bool IsContainJapanese(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return false;
        }

        // True when the text contains hiragana, katakana or CJK unified ideographs; used to reject
        // translations that came back without Japanese.
        string pattern = @"[\p{IsHiragana}|\p{IsKatakana}|\p{IsCJKUnifiedIdeographs}]";
        return Regex.IsMatch(message, pattern);
    }

    /// <summary>
    /// リトライポップアップの表示
    /// </summary>
    /// <returns>再送信のチェック</returns>
    public async UniTask<bool> ShowRetryPopupAsync()
    {
        // The popup keeps a black filter that does not close it. Retry releases it and makes this
        // method return true; Cancel releases it and loads the StudyHome scene instead. Only Retry
        // ends the 100 ms polling loop below.
        bool isContinue = false;
        bool isPushOKBtn = false;
        string text = "接続が混雑しているようです。" + Environment.NewLine + "少し時間をおいてから再度お試しください。";

        Envision_PopupController pop = Project.Common.PopupManager.GetEnvision_OkCancelMiddleBluePopup().GetComponent<Envision_PopupController>();
        pop.SetBlackFilterNotClose();
        pop.DataRepair(
            "通知",
            null,
            text,
            () =>
            {
                pop.Release();
                isContinue = true;
                isPushOKBtn = true;
            },
            () =>
            {
                pop.Release();
                SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
            },
            "リトライ",
            "中断"
        );

        while (!isPushOKBtn)
        {
            await Task.Delay(100);
        }

        return isContinue;
    }

    /// <summary>
    /// 画面が止まってポップアップが出る際に、裏でチケット返却を行う
    /// </summary>
    public async UniTask InterruptionPopup()
    {
        Debug.Log("チケット返却ポップアップの表示");
        // The popup's button releases it and sends an OrganizationChatgptCancelRequest carrying
        // PlayData.uuID. On success, the backup for the current affiliation, material and item is
        // deleted and uuID is cleared; on success or error, StudyHome is loaded.
        Project.Common.PopupManager.ShowErrorPopup("システムで一時的な問題が発生いたしました。" + Environment.NewLine + "チケットをお返しいたしますので、" + Environment.NewLine + "恐れ入りますが再度お試しください。", async () =>
        {
            PopupManager.ReleasePopup();
            OrganizationChatgptCancelRequest req = new OrganizationChatgptCancelRequest();
            req.uuid = Project.Common.PlayData.Instance.uuID;
            await WebApiManager.Instance.AiTalkCancel(req, (OrganizationChatgptCancelResponse res, ApiConnection apiRet) =>
            {
                Debug.Log("正常にレスポンスが返ってきました");
                //チケットの返却完了したので、バックアップを消し、uuidをリセットする
                PlayData.Instance.DeleteBackUpData(PlayData.Instance.isAffiliationID, PlayData.Instance.isTeachingMaterialsID, PlayData.Instance.PlayGameInfo.smallItem.id);
                PlayData.Instance.uuID = "";
                SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
            },
            (error) =>
            {
                Debug.LogWarning("チケット返却リクエストに失敗しました");
                SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
            });
        });
        // In debug builds the captured LLM outputs are written to a file before waiting.
        if (PlayData.Instance.isDebugBuild)
        {
            DebugErrorTextOutput();
        }

        //処理を抜けずに永続的に処理を止める
        while (true)
        {
            // Awaiting callers never resume past this point; the scene load started from the popup
            // is what moves the app on.
            await Task.Delay(100);
        }
    }


    public IEnumerator WaitJuliusClear()
    {
        // Coroutine: calls Clear, then yields one frame at a time until GetStatus reports FRUN,
        // with no timeout.
        JuliusManager.Instance.Clear();
        //Juliusのステータスが初期化（Clear）になるまで待つ
        while (JuliusManager.GetStatus() != JuliusManager.FRUN) { yield return null; }
        Debug.Log("Julius解放完了");
    }

    /// <summary>必要なデータが足りない場合</summary>
    private bool IsNotMissingFeedback()
    {
        // SG, SC and FB must all be present, but their values are not checked; CR and OE are
        // optional.
        return _allFeedbackData.ContainsKey("SG") && _allFeedbackData.ContainsKey("SC") && _allFeedbackData.ContainsKey("FB");
    }

    /// <summary>必要なデータが足りない場合</summary>
    private bool IsNotMissingTranslation()
    {
        //FBの日本語訳項目の中にFBが入っていない場合と、FBの日本語訳項目のFBに空欄と日本語が入っていなかった場合
        if (!_allFeedbackData.ContainsKey("FB") || !_feedbackTranslationData.ContainsKey("FB") || string.IsNullOrEmpty(_feedbackTranslationData["FB"]))
        {
            return false;
        }

        string fbTranslate = _feedbackTranslationData["FB"];
        Debug.Log("FBの訳：" + fbTranslate);
        //「FBの日本語訳のFB」の中に日本語が入っていない
        if (!IsContainJapanese(fbTranslate))
        {
            Debug.Log("FBに日本語が含まれていません");
            return false;
        }

        //英語フィードバックにCR、OEが含まれていない時もFBやUser、AIと同様に例外を投げる
        //ただし、FBやUser、AIとは違い、CRやOEが含まれていない場合はnullとして処理を続行する

        //英語フィードバックに「CR」か「OE」の値が含まれている場合
        //Keyチェック
        foreach (string keyname in new string[] { "CR", "OE" })
        {
            //英語フィードバックにKeyがある際
            if (_allFeedbackData.ContainsKey(keyname))
            {
                Debug.Log("Keyは：" + keyname);
                //英語フィードバック
                string feedbackInfo = _allFeedbackData[keyname];
                //日本語フィードバック
                string feedbackInfoJP = _feedbackTranslationData.ContainsKey(keyname) ? _feedbackTranslationData[keyname] : "";
                Debug.Log("英文は：" + feedbackInfo);
                Debug.Log("訳は：" + feedbackInfoJP);

                //英語フィードバックに文章が存在しているとき
                if (!string.IsNullOrEmpty(feedbackInfo))
                {
                    //日本語フィードバックに日本語が入っていない場合
                    if (!IsContainJapanese(feedbackInfoJP))
                    {
                        //日本語訳から空にして置く
                        if (_feedbackTranslationData.ContainsKey(keyname))
                        {
                            // Blanking the translation here makes TranslationFeedbackResponse
                            // treat it as missing, so no CR_JP or OE_JP is written for that key.
                            _feedbackTranslationData[keyname] = "";
                        }
                    }
                }
            }
        }
        // CR and OE never make the check fail; problems with them are handled by blanking the
        // translation.
        return true;
    }

    public string ConvertToHalfWidth(string input)
    {
        // Ideographic spaces become ASCII spaces, and each character from U+FF01 to U+FF5E is
        // shifted down by 0xFEE0 to its ASCII form, so "Ｈｉ！" becomes "Hi!". Runs of two or more
        // whitespace characters, newlines included, then collapse to one space.
        string translatedString = Regex.Replace(input.Replace("　", " "), "[！-～]", match => ((char)(match.Value[0] - 0xFEE0)).ToString());
        translatedString = Regex.Replace(translatedString, @"\s{2,}", " ");
        return translatedString;
    }

    /// <summary>
    /// デバックビルドでの状況再現
    /// </summary>
    private void DebugResponse(Dictionary<string, string> feedbackData = null)
    {
        // Only the NonJapaneseTranslation debug state acts. It removes FB from the given
        // dictionary, so the next completeness check fails and the retry and interruption paths
        // can be reproduced.
        int response = PlayData.Instance.raiseExceptionCurrentState;
        switch (response)
        {
            case PlayData.Debug.NonJapaneseTranslation:
                if (feedbackData != null)
                {
                    if (feedbackData.ContainsKey("FB"))
                    {
                        feedbackData.Remove("FB");
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// デバックビルドでエラーファイルの発行
    /// </summary>
    public void DebugErrorTextOutput()
    {
        // Joins the three captured outputs, which are filled only in debug builds. Writes them to
        // AITalkError.txt in the temporary cache directory, creating the directory first and
        // overwriting any earlier file.
        string outputText = _characterSpeechLLM + Environment.NewLine + _evaluationPromptLLM + Environment.NewLine + _japaneseTranslationLLM + Environment.NewLine;
        //タイムスタンプを挿入して、日付を一意特定できるようにし、中身を上書き
        string saveVoicePath = System.IO.Path.Combine(Project.Common.FileUtil.GetTemporaryCachePath(), "AITalkError.txt");
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(saveVoicePath));
        System.IO.File.WriteAllText(saveVoicePath, outputText);
    }

    /// <summary>
    /// メッセージ用のモデルクラス
    /// </summary>
    [System.Serializable]
    public class ChatGPTMessageModel
    {
        /// <summary>
        /// The roles set here are "system" and "user"; replies keep whatever role the API returned.
        /// content may be plain text or a JSON string.
        /// </summary>
        public string role;
        public string content;
    }


    /// <summary>
    /// リクエスト用のモデルクラス
    /// </summary>
    [System.Serializable]
    public class ChatGPTCompletionRequestModel
    {
        /// <summary>
        /// Written with JsonUtility, its logit_bias Dictionary is left out. Written with
        /// JsonConvert, a null logit_bias appears as null.
        /// </summary>
        public string model;
        public List<ChatGPTMessageModel> messages;
        public float temperature;
        public Dictionary<int, int> logit_bias;
    }

    /// <summary>
    /// These variants lack temperature, logit_bias or both. The request builders pick one by the
    /// CheckUseParameter flags, so absent fields never appear in the JSON.
    /// </summary>
    [System.Serializable]
    public class ChatGPTCompletionRequestModelOnlyTemp
    {
        public string model;
        public List<ChatGPTMessageModel> messages;
        public float temperature;
    }

    [System.Serializable]
    public class ChatGPTCompletionRequestModelOnlyLogit
    {
        public string model;
        public List<ChatGPTMessageModel> messages;
        public Dictionary<int, int> logit_bias;
    }

    [System.Serializable]
    public class ChatGPTCompletionRequestModelNonParam
    {
        public string model;
        public List<ChatGPTMessageModel> messages;
    }

    /// <summary>
    /// レスポンス用のモデルクラス
    /// </summary>
    [System.Serializable]
    public class ChatGPTResponseModel
    {
        /// <summary>
        /// Mirrors the chat-completion response body for JsonUtility; only choices[0].message is
        /// read.
        /// </summary>
        public string id;
        public string @object;
        public int created = 0;
        public Choice[] choices = null;
        public Usage usage = null;

        [System.Serializable]
        public class Choice
        {
            public int index = 0;
            public string finish_reason;
            public ChatGPTMessageModel message = null;
        }

        // 追加: 利用状況情報を格納するクラス
        [System.Serializable]
        public class Usage
        {
            public int prompt_tokens = 0;
            public int completion_tokens = 0;
            public int total_tokens = 0;
        }

    }

    /// <summary>
    /// レスポンス用のモデルクラス
    /// </summary>
    [System.Serializable]
    public class ChatGPTReturnResponseModel
    {

        /// <summary>
        /// text is what the player sees, and isCheck marks the final turn. emotion is -1 by
        /// default, 10 for filter and filler replies, or the value parsed from an emotion-tagged
        /// reply.
        /// </summary>
        public string text;
        public bool isCheck = false;
        public int emotion = -1;

    }

    /// <summary>
    /// エラーデータ取得用データ
    /// </summary>
    [System.Serializable]
    public class ContentsFilterMessage
    {
        /// <summary>
        /// Filled from the content-filter asset; RequestAsync picks one entry at random.
        /// </summary>
        public List<string> error_messages = null;
    }

    /// <summary>
    /// キーの取得
    /// </summary>
    [System.Serializable]
    public class AESKey
    {
        /// <summary>
        /// Strings whose UTF-8 bytes become the AES key and IV passed to AES.MyDecrypt.
        /// </summary>
        public string key;
        public string iv;
    }

    /// <summary>
    /// NGワード取得
    /// </summary>
    [System.Serializable]
    public class ForbiddenWord
    {
        /// <summary>
        /// English words for IsNgWordCheck, each used as regex syntax inside an anchored
        /// alternation.
        /// </summary>
        public List<string> forbidden_word = null;
    }

    /// <summary>
    /// Japanese words for IsJapaneseNgWordCheck. Unlike the other data classes it has no
    /// Serializable attribute, and it is read with JsonConvert.
    /// </summary>
    public class ProhibitedWord
    {
        public List<string> prohibited_words = null;
    }
}
