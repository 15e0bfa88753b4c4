using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Project.Quest;
using ToolSystem.Gfx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Project.Common {
  /// <summary>
  /// MonoBehaviour on the conversation scene root; its inspector fields supply the UI prefab,
  /// background sprite, UV packs and evaluation sprites, and everything else is built at run time
  /// from PlayData and the scenario asset bundle.
  /// </summary>
  public class EnvisionAITalkMainController : MonoBehaviour {

    /// <summary>
    /// 初期化各種情報
    /// </summary>
    private ScenarioData m_scenarioData = new ScenarioData();
    /// <summary>
    /// Command currently being executed by ExecuteCommand; Resume and GetScenarioCommand read its
    /// Command to learn whether the flow is waiting in a Record step.
    /// </summary>
    private ScenarioData.ScenarioDetails m_scenarioDetails = new ScenarioData.ScenarioDetails();
    private List<ScenarioData.ScenarioDetails> m_choiceList = new List<ScenarioData.ScenarioDetails>();
    private List<ScenarioData.ScenarioDetails> m_notHiddenChoiceList = new List<ScenarioData.ScenarioDetails>();
    /// <summary>
    /// Instantiated by CommandStart under the Main child; EnvisionAITalkButtonController and
    /// LayoutUGUIRuntime are read from its root, and TextControl and ChoiceControl from the root or
    /// its children.
    /// </summary>
    [SerializeField] protected GameObject m_mainPrefab; //メインオブジェクトのプレハブ
    /// <summary>
    /// Its texture replaces whatever texture CreateTextureObject loaded for the BackGround command.
    /// </summary>
    [SerializeField] protected Sprite m_backGround;
    /// <summary>
    /// Created in CommandStart and null until the Start command has run, so any command that uses
    /// it has to come after Start in the scenario.
    /// </summary>
    protected GameObject m_mainObj = null;

    #region タイトル演出


    /// <summary>
    /// UV data applied to the title layout by CommandIntro through SetTexture.
    /// </summary>
    [SerializeField] protected TexUVFilePack m_titleTexUVFilePack; //タイトルよりUVデータ
    [SerializeField] private TexUVFilePack m_logTexUVFilePack; //クエスト会話ログよりUVデータ
    #endregion


    #region 会話時制御情報

    /// <summary>
    /// Holds the enumerator started by StartCommandCoroutine, so the running scenario coroutine can
    /// be referred to after it starts.
    /// </summary>
    private IEnumerator m_scenarioCoroutine = null;
    private ScenarioData.ScenarioDetails m_juliusChoice = null;
    /// <summary>
    /// Conversation log for this session (player lines, AI lines and Feedback entries); AddLog
    /// fills it only outside endless mode, a backup restore prefills it, and it is written to the
    /// backup after every turn and shown by OpenLog.
    /// </summary>
    private List<ScenarioData.ScenarioDetails> m_talkLogList = new List<ScenarioData.ScenarioDetails>();
    protected string m_defaultChoice = null;

    /// <summary>
    /// シナリオの進行状態
    /// </summary>
    protected Status m_scenarioStatus = Status.Ready;
    protected Status m_beforeStatus = Status.Ready;
    protected bool isStatusChange = false;
    private Status m_bkStatus;

    private List<ScenarioData.ScenarioDetails> m_randomList = new List<ScenarioData.ScenarioDetails>();

    /// <summary>
    /// 選択肢情報
    /// </summary>
    private int m_juliusIndex = 0;

    protected int m_failedCount = 0;

    protected bool isSkip = false;

    protected bool m_voicePlayEndFlg = false;   //音声が再生中かどうかのフラグ
    protected float m_voicePlayTime = 0.0f;     // 再生時間

    private Dictionary<string, string> m_playersVoiceDictionary = new Dictionary<string, string>();

    protected float m_deltaTime = 0.0f;             // バー用の表示時間
    protected float m_volumeCnt = 0.0f;             // 音声レベル
    
    private const float RATIO = 0.5f; //50%

    private string m_scenarioName = null;
    private GameObject m_juliusDebugObject = null;
    private RetireRequest m_retire = new RetireRequest();


    /// <summary>
    /// キャラ画像オブジェクトの親
    /// </summary>
    [HideInInspector] protected GameObject m_charImageObjects;

    /// <summary>
    /// Mic and UI controller taken from the instantiated main prefab; null until CommandStart, and
    /// used throughout the command methods for status, text areas and buttons.
    /// </summary>
    protected EnvisionAITalkButtonController m_micEventCtrl;

    protected TextControl m_textControl;

    protected ChoiceControl m_choiceControl;
    protected const string FAILED_MOTION = "F06M09";

    #endregion 会話時制御情報

    /// <summary>
    /// シナリオの種別
    /// </summary>
    public DataManager.ScenarioType m_scenarioType = DataManager.ScenarioType.ORG;

    /// <summary>
    /// Record of the player's current utterance: CommandRecord replaces it with a fresh part 2
    /// record and fills the phoneme, then CommandSend adds recognition text, order, translation,
    /// score and advice before passing it to PlayData.
    /// </summary>
    private ChatGPTPhonemeInfo phonemeInfo = new ChatGPTPhonemeInfo();
    protected List<ChatGPTPhonemeInfo> m_phonemeDataList = new List<ChatGPTPhonemeInfo>();
    protected bool isPhonemeSend = false;
    public bool isMicOn { get; set; } = false;
    bool isNotSpeak = false;
    
    private EventSystem m_eventSystem;
    protected string isOrgAnswerText = "";
    private int isOrgSpeakCnt = 0;
    public bool isRestartPushToTalk = false;

    /// <summary>
    /// Scenario bundle for this lesson; LoadPromptWithFallback reads every prompt file from it, so
    /// it has to be loaded before any prompt is requested.
    /// </summary>
    private AssetBundle m_scenarioAssetBundle;
    /// <summary>
    /// Speech-to-text client created in Start after the API checks; CommandSend sends each recorded
    /// file through it.
    /// </summary>
    private WhisperConnection whisperConnection;
    /// <summary>
    /// Start creates only one of chatGPTConnection and claudeConnection, chosen by isUseClaude (or
    /// neither when it returns early), and every conversation call below branches on the same flag.
    /// </summary>
    private ChatGPTConnection chatGPTConnection;
    /// <summary>
    /// The FB pair works the same way for feedback and translation, chosen by isUseClaudeFB
    /// independently of the conversation model.
    /// </summary>
    private ChatGPTConnection chatGPTConnectionFB;
    private ClaudeConnection claudeConnection;
    private ClaudeConnection claudeConnectionFB;
    /// <summary>
    /// Assigned to PlayData.StudyEnd in CommandEnd and given fixed values by SetDummyStudyEnd.
    /// </summary>
    private StudyEnd studyEnd;
    /// <summary>
    /// True only when a feedback prompt with both a system and a user prompt was loaded; it turns
    /// on scoring and per-turn advice in CommandSend and the medal calculation in CommandEnd.
    /// </summary>
    private bool isFeedback;
    /// <summary>
    /// True when the translation prompt has a user prompt; then a final AI reply is translated into
    /// Japanese before the session ends.
    /// </summary>
    private bool isFeedbackJp;
    /// <summary>
    /// Both flags are copied from PlayData at the top of Start, before any prompt is loaded,
    /// because LoadPromptWithFallback decides which files to read from them.
    /// </summary>
    private bool isUseClaude;
    private bool isUseClaudeFB;
    [SerializeField] private Image m_evalOncemoreImage;
    [SerializeField] private Animator m_evalOncemoreAnimator;
    [SerializeField] private List<Sprite> m_evalSpriteList;
    /// <summary>
    /// Parsed NG word list; stays null when the data manager has no NG word data.
    /// </summary>
    private ForbiddenWord m_forbiddenWord;
    /// <summary>
    /// Set when a backup was restored in Start; ChatGPTFirstConnection then rebuilds the first
    /// reply from the log instead of calling the model, and ChatGPTResultView does not log that
    /// reply a second time.
    /// </summary>
    private bool _isRecovery;

    /// <summary>
    /// Head of the built-in scenario JSON with its backgrounds, characters, effects, positions and
    /// sounds; Start appends the ScenarioList and the closing brace before parsing it.
    /// </summary>
    private string aiScenario = "{\"Ver\":1,\"SVer\":1,\"Name\":\"101060109\",\"IPA\":\"0\",\"Player\":\"EmmyTeacher\",\"Config\":{\"BackGrounds\":[{\"Name\":\"back\",\"FileName\":\"0044\"}],\"Characters\":[\"Lindsey\",\"Ralph\",\"EmmyTeacher\",\"Alicia\",\"Daniel\",\"Ted\",\"AliciaUniform\",\"LindseyCasual\"],\"Particles\":[\"par1\",\"par2\",\"par3\"],\"Effects\":[\"GoLeft\",\"GoRight\",\"None\",\"Fade\"],\"Positions\":[{\"Name\":\"BackGround\",\"CenterX\":0,\"CenterY\":0,\"ScaleX\":1,\"ScaleY\":1,\"Depth\":0},{\"Name\":\"Center\",\"CenterX\":0,\"CenterY\":-150,\"ScaleX\":1,\"ScaleY\":1,\"Depth\":0},{\"Name\":\"Left\",\"CenterX\":-150,\"CenterY\":-150,\"ScaleX\":1,\"ScaleY\":1,\"Depth\":0},{\"Name\":\"Right\",\"CenterX\":150,\"CenterY\":-150,\"ScaleX\":1,\"ScaleY\":1,\"Depth\":0},{\"Name\":\"LeftFront\",\"CenterX\":-150,\"CenterY\":-150,\"ScaleX\":1,\"ScaleY\":1,\"Depth\":1},{\"Name\":\"RightFront\",\"CenterX\":150,\"CenterY\":-150,\"ScaleX\":1,\"ScaleY\":1,\"Depth\":1}],\"Sounds\":[{\"Name\":\"bgm1\",\"FileName\":\"bgm1.wav\"},{\"Name\":\"bgm2\",\"FileName\":\"bgm2.wav\"}],\"Images\":[]},";

    /// <summary>
    /// Prepares the session in a fixed order: model flags, debug buttons, counter resets, scenario
    /// bundle, prompt parsing, connection objects, built-in scenario, recognizer, NG words, then
    /// the command coroutine and finally any backup. Some early exits leave the session unstarted
    /// or send it down the API error path.
    /// </summary>
    void Start() {
      Debug.LogWarning("[EnvisionTalk]自由英会話 コンテンツを開始します。");
      Debug.LogWarning("VoiceText Use : "+PlayData.Instance.isIAP.ToString());
      Debug.Log(PlayData.Instance.GetLLMType().ToString());
      isUseClaude = PlayData.Instance.GetLLMType() == PlayData.LLMMODEL.CLAUDE;
      isUseClaudeFB = PlayData.Instance.GetTalkFeedBackLLMType() == PlayData.TalkFeedBackLLMMODEL.CLAUDE;
      Debug.Log("Conversation LLM is " + PlayData.Instance.GetLLMType().ToString() + " : Feedback LLM is " + PlayData.Instance.GetTalkFeedBackLLMType().ToString());
      //デバック機能
      if (PlayData.Instance.isDebugBuild) {
        // 音声合成メタデータ表示ボタン
        PlayData.Instance.DebugAzureTTSLogButton(
          new Vector2(150, -50)
        );

        // ボイス音声受け取りログ出力ボタン
        PlayData.Instance.DebugVoiceLogButton(
          new Vector2(50, -150),
          new Vector2(00, -310)
        );
        
        // キャッシュ済みの音声ボタン
        PlayData.Instance.DebugVoiceCacheLogButton(
          new Vector2(50, -250)
        ); 
        
        // 使用LLMモデルと音声認識辞書表示
        PlayData.Instance.DebugLLMModelAndSTTButton(
          new Vector2(50, -350)
        ); 

        // リトライできる
        PlayData.Instance.DebugTryButton(
          new Vector2(150, -250)
        ); 
        
        //デバッグ用  フィードバック結果を強制的に上書きする
        PlayData.Instance.DebugFeedbackButton(
          new Vector2(150, -350)
        );
        PlayData.Instance.DebugFeedbackResponse(
          new Vector2(250, -350)
        );

        //エラー発生用
        PlayData.Instance.DebugFeedbackRaiseException(
          new Vector2(150, -150)
        );
        // Resets the debug exception trigger so each session starts from state 0.
        PlayData.Instance.raiseExceptionCurrentState = 0;
      }

      // Closes the JSON begun in the field: the scenario runs Start, sets the background, gets the
      // first AI line, brings in the character (its name is replaced at run time by the player's
      // chosen character) and shows the first reply; every later step is appended while running.
      aiScenario = aiScenario  +"\"ScenarioList\":[\"Start;\",\"BackGround;back;BackGround\",\"ChatGPTInit;\",\"Char;EmmyTeacher;F01W01;In;Fade;Center;1\",\"ChatGPTResultView\"]}";
      m_eventSystem = FindObjectOfType<EventSystem>();
      Input.multiTouchEnabled = false;

      //戦績情報の初期化
      PlayData.Instance.GameResultClear();
      // Scores, speech size, stored recordings, the end request, models and the shared talk log
      // are reset so a new session does not carry the previous one's data; a backup restore below
      // refills some of them.
      PlayData.Instance.ResetAITalkScore();
      PlayData.Instance.AITalk_SpeechSize = 0;
      JuliusResult.GetInstance().ClearWaveFile();
      JuliusResult.GetInstance().ClearConvertWaveToBase64();
      PlayData.Instance.AiTalkGameEndApiRequest = new WebApiManager.AiTalkGameEndApiRequest();
      ModelManager.Init();
      PlayData.Instance.m_talkLogList.Clear();
      studyEnd = new StudyEnd();

      // Unloads a bundle still held by this component, under the name prompt, before this lesson's
      // scenario bundle is loaded.
      if(m_scenarioAssetBundle != null) {
        Debug.LogWarning("まだ使われているシナリオのアセットバンドルが残っています。");
        AssetBundleManager.Instance.UnloadAssetBundle("prompt", true);
        m_scenarioAssetBundle = null;
      }

      // The bundle name has the form <catalog version>_org_<teaching material ID>_<content ID>.
      m_scenarioName = AssetBundleCatalog.Version 
        + "_org_"
        + PlayData.Instance.isTeachingMaterialsID.ToString() + "_"
        + PlayData.Instance.isContentID.ToString();
      Debug.Log("start scenario : " + m_scenarioName);
      m_scenarioAssetBundle = AssetBundleManager.Instance.GetAssetBundle(m_scenarioName);

      
      // Conversation prompt: prompt_claude.json is tried first when either Claude flag is on,
      // otherwise the plain prompt asset; tex is null when neither exists, and inputString then
      // stays empty.
      TextAsset tex = LoadPromptWithFallback("prompt", "prompt_claude.json");

      string inputString = "";
      var logit_bias = new Dictionary<int, int>();
      // ファイルをテキスト形式で読み込む
      if (tex != null) {
        inputString = tex.text;
        Debug.Log(inputString);
      } else {
        Debug.LogWarning("データの読み込みに失敗しました。");
      }

      //JSONから変換するため編集
      string ListString = "";
      // Reworks the prompt text line by line before JsonUtility sees it, because JsonUtility
      // cannot read a Dictionary: the logit_bias block is cut out and parsed by hand, and every
      // other line is kept with CRLF line ends.
      var sr = new StringReader(inputString);
      bool isBias = false;
      while(sr.Peek() != -1) {
        String line = sr.ReadLine();
        // Every comma on a line containing max_count is removed, so max_count has to be the last
        // key of its object for the remaining JSON to stay valid; its value is read as a string.
        if(line.Contains("\"max_count\"")) {
          line = line.Replace(",", "");
        }
        // A logit_bias line opens the block unless it also closes it on the same line; either way
        // the logit_bias line itself is not copied into ListString.
        if(line.Contains("\"logit_bias\"")) {
          if(line.Contains("}")) {
            isBias = false;
          } else {
            isBias = true;
          }
        } else if(isBias) {
          // The closing brace ends the block and is dropped as well.
          if(line.Contains("}")) {
            isBias = false;
          } else {
            // -343:-100  みたいな文字列を取得する
            MatchCollection mc = Regex.Matches(line, @"-?[0-9]{1,6}");
            // Each line inside the block must hold two integers of up to six digits: for a line
            // like "343": -100, mc[0] is 343 and mc[1] is -100, giving the entry 343 → -100. A
            // line with fewer numbers throws, and a repeated key makes Dictionary.Add throw.
            logit_bias.Add(int.Parse(mc[0].Value), int.Parse(mc[1].Value));
          }
        } else {
          ListString += line + "\r\n";
        }
      }
      // Parses the remaining JSON, then replaces logit_bias with the hand-parsed dictionary.
      LoadData data = JsonUtility.FromJson<LoadData>(ListString);
      data.logit_bias = logit_bias;
      // A max_count of -1 selects endless mode: AddLog records nothing, End restarts the scenario,
      // and CommandEnd sends no result. A max_count that is not an integer makes int.Parse throw
      // here.
      isEndlesMode = int.Parse(data.second.max_count) == -1;
      
      Debug.Log("first.prompt : " + data.first.prompt);
      Debug.Log("second.prompt : " + data.second.prompt);
      Debug.Log("last_question : " + data.first.last_question);
      Debug.Log("max_count : " + data.second.max_count);
      Debug.Log("temperature : " + data.temperature);
      Debug.Log("model : " + data.model);
      Debug.Log("speech_size : " + data.speech_size);
      Debug.Log("language : " + data.language);

      // Stored for other screens; -1 is the LoadData default when speech_size is absent.
      PlayData.Instance.AITalk_SpeechSize = data.speech_size;
      //情報込みのプロンプト設定
      string feedback_prompt = "";

      // Feedback prompt, with the same Claude-first lookup; a missing asset turns feedback off.
      TextAsset feed = LoadPromptWithFallback("feedback_prompt", "feedback_prompt_claude.json");

      if (feed == null)
      {
        Debug.Log("FBデータがありません");
        isFeedback = false;
      }
      else
      {
        tex = feed;
        // ファイルをテキスト形式で読み込む
        if (tex != null)
        {
          feedback_prompt = tex.text;
          isFeedback = true;
          Debug.Log(feedback_prompt);
        }
        else
        {
          Debug.LogWarning("FBデータの読み込みに失敗しました。");
          isFeedback = false;
        }
      }

      String testGPT = "";



      // Only a non-null parse result is inspected below; isFeedback is recomputed from its two
      // prompts.
      FeedbackPrompt feedbackPrompt = JsonUtility.FromJson<FeedbackPrompt>(feedback_prompt);
      if(feedbackPrompt!=null)
      {
          //systemプロンプトとuserプロンプトが両方存在している場合のみフィードバックを行う
          isFeedback = (!string.IsNullOrEmpty(feedbackPrompt.system_prompt))&&(!string.IsNullOrEmpty(feedbackPrompt.user_prompt));

        Debug.Log("FBtemperature前:"+ feedbackPrompt.temperature.ToString());
        // -1 is FeedbackPrompt's field default, so it means the JSON had no temperature; for
        // example a prompt without that key ends with temperature 1.
        if (feedbackPrompt.temperature == -1)
        {
          Debug.Log("入っていないので書き換え");
          feedbackPrompt.temperature = 1;
        }
        Debug.Log("FBtemperature:" + feedbackPrompt.temperature.ToString());
        Debug.Log("FBsystem_prompt : "+feedbackPrompt.system_prompt);
        Debug.Log("FBuser_prompt   : "+feedbackPrompt.user_prompt);
      }

      // Optional translation prompt, used by the feedback connection to translate the AI's final
      // line into Japanese.
      TextAsset test = LoadPromptWithFallback("translation_prompt.json", "translation_prompt_claude.json");

      if (test == null)
      {
        Debug.Log("FBプロンプトがありません");
      }
      else
      {
        var testinfo = test;
        // ファイルをテキスト形式で読み込む
        if (testinfo != null)
        {
          testGPT = testinfo.text;
          Debug.Log("日本語プロンプト:" + testGPT);
        }
        else
        {
          Debug.LogWarning("FBデータの読み込みに失敗しました。");
        }
      }

      FeedbackPrompt translationFeedbackPrompt = JsonUtility.FromJson<FeedbackPrompt>(testGPT);
      if (translationFeedbackPrompt != null)
      {
        Debug.Log("FBtemperature前:" + translationFeedbackPrompt.temperature.ToString());
        if (translationFeedbackPrompt.temperature == -1)
        {
          Debug.Log("入っていないので書き換え");
          translationFeedbackPrompt.temperature = 1;
        }
        // Japanese translation of the final AI line depends only on a non-empty user prompt; when
        // no translation prompt is parsed, isFeedbackJp keeps its default false.
        isFeedbackJp = (!string.IsNullOrEmpty(translationFeedbackPrompt.user_prompt));

        Debug.Log("FBuser_prompt   : " + translationFeedbackPrompt.user_prompt);
        Debug.Log("FBtemperature:" + translationFeedbackPrompt.temperature.ToString());
      }



      PlayData.Instance.IsTalkFeedBack = isFeedback;

      // Optional transcription data: its prompt is sent with every speech-to-text request, and
      // user_speech holds replacement phrases for when the recognizer returns that prompt as the
      // result.
      TextAsset transData = DataManager.Instance.GetTranscriptionPrompt();
      if(transData == null) {
        Debug.Log("英語で返すプロンプトがありません");
      } else {
        Debug.Log(transData.ToString());
        var transInfo = JsonUtility.FromJson<TranscriptionPrompt>(transData.text);

        //プロンプトを取得して設定
        if(!string.IsNullOrEmpty(transInfo.prompt)) {
          _translationPrompt.Add(transInfo.prompt);
          Debug.Log("英語で返す設定を追加");
        }

        //プロンプトがそのまま返ってきた場合の入れ替え文言取得
        if(transInfo.user_speech != null) {
          _userSpeech = transInfo.user_speech;
          Debug.Log(transInfo.user_speech.Count);
        }
      }

      //モデルとリージョンを更新する
      string bedrockRegion = "";
      string bedrockModel = "";
      string bedrockPrefix = "";
      string bedrockRegionFB = "";
      string bedrockModelFB = "";
      string bedrockPrefixFB = "";
      string bedrockPrefixFB_SystemPrompt = "";
      // Bedrock region and model data is read only when Claude serves the conversation or the
      // feedback.
      if(isUseClaude || isUseClaudeFB){
        //モデルとリージョンを更新する
        string bedrockList = "";
        TextAsset bedrockData = DataManager.Instance.GetBedrockClaude();
        if(bedrockData == null) {
          Debug.Log("データがありません");
        } else {
          var bedrockInfo = bedrockData;
          // ファイルをテキスト形式で読み込む
          if (bedrockInfo != null)
          {
            bedrockList = bedrockInfo.text;

            
            Debug.Log("Claudeリージョン:" + bedrockList);
          }
          else
          {
            Debug.LogWarning("Claudeリージョンの読み込みに失敗しました。");
          }
        }

        BedrockClaude bedrockClaudeData = JsonUtility.FromJson<BedrockClaude>(bedrockList);
        Debug.Log(string.Format("リージョンデータ：{0}", bedrockClaudeData));

        // Without region data Start stops here: no connection is created, the built-in scenario is
        // not parsed and the command coroutine does not start.
        if (bedrockClaudeData?.amazon_bedrock_claude == null) { return; }
        
        
        // Picks the entry for the player's configured Bedrock region, then looks up the configured
        // model IDs in it; a missing region or model only logs and leaves region, model and prefix
        // as empty strings.
        var regionModels = bedrockClaudeData.amazon_bedrock_claude
        .FirstOrDefault(r => r.region == PlayData.Instance.BedrockRegion);

        if (regionModels != null) {
          if (isUseClaude) {
            var target_model = regionModels.models.FirstOrDefault(m => m.model_id == (PlayData.Instance.GetLLMModel()));

            if (target_model != null) {
              bedrockRegion = regionModels.region;
              bedrockModel = target_model.model_id;
              bedrockPrefix = target_model.prefix;
              Debug.Log("リージョン:"+bedrockRegion);
              Debug.Log("モデルID:"+bedrockModel);
              Debug.Log("prefix:"+bedrockPrefix);
            } else {
              Debug.Log("ターゲットが見つかりませんでした");
            }
          }

          if (isUseClaudeFB) {
            var target_model = regionModels.models.FirstOrDefault(m => m.model_id == (PlayData.Instance.GetTalkFeedbackLLMModel()));

            if (target_model != null) {
              bedrockRegionFB = regionModels.region;
              bedrockModelFB = target_model.model_id;
              bedrockPrefixFB = target_model.prefix;
              Debug.Log("FBリージョン:"+bedrockRegionFB);
              Debug.Log("FBモデルID:"+bedrockModelFB);
              Debug.Log("FBprefix:"+bedrockPrefixFB);
            } else {
              Debug.Log("ターゲットが見つかりませんでした");
            }
            // Second lookup of the same feedback model; its prefix is kept separately and passed
            // to the feedback connection as the system-prompt prefix.
            var target_model2 = regionModels.models.FirstOrDefault(m => m.model_id == (PlayData.Instance.GetTalkFeedbackLLMModel()));
            if (target_model2 != null) {
              bedrockPrefixFB_SystemPrompt = target_model2.prefix;
              Debug.Log("fbPrefix:"+bedrockPrefixFB_SystemPrompt);
            }
          }
        }
      }

      // In debug builds, the Claude prompt files that LoadPromptWithFallback could not find are
      // reported in a popup while the session continues with the plain files.
      if (PlayData.Instance.isDebugBuild && !string.IsNullOrEmpty(_debugClaudeTextLog))
      {
        PopupManager.ShowErrorPopup(_debugClaudeTextLog + "会話は続行できます", () => {
          PopupManager.ReleasePopup();
        });
      }


      // A missing conversation LLM name, STT name, or (with feedback on) feedback LLM name sends
      // the session to the error path, but only when neither role uses Claude; with a Claude role
      // this check is skipped.
      if (string.IsNullOrEmpty(PlayData.Instance.GetApiNameLLM()) || string.IsNullOrEmpty(PlayData.Instance.GetApiNameSTT()) ||
          (isFeedback && string.IsNullOrEmpty(PlayData.Instance.GetTalkFeedbackApiNameLLM())))
      {
        if (!isUseClaude && !isUseClaudeFB)
        {
          Debug.Log("指定したものがありません");
          // ネットワークエラー処理
          _isTargetApiError = true;
          // ExecuteCommand checks _isTargetApiError before any command, shows the network error
          // popup and returns to the Boot scene.
          StartCommandCoroutine();
          return;
        }
      }

      Debug.Log("APIに接続");
      whisperConnection = new WhisperConnection();
      Debug.Log("AssetBundleの情報を反映");
      // The conversation connection receives both prompt stages, the closing question, the logit
      // bias, max_count and temperature; the Claude version also receives the Bedrock region,
      // model and prefix found above.
      if (isUseClaude)
      {
        claudeConnection = new ClaudeConnection(
            data.first.prompt,
            data.second.prompt,
            data.first.last_question,
            data.logit_bias,
            int.Parse(data.second.max_count),
            data.temperature,
            bedrockRegion, bedrockModel, bedrockPrefix
        );
      } else {
        chatGPTConnection = new ChatGPTConnection(
            data.first.prompt,
            data.second.prompt,
            data.first.last_question,
            data.logit_bias,
            int.Parse(data.second.max_count),
            data.temperature
        );
      }

      // The feedback connection receives the feedback and translation prompts; it is built even
      // when isFeedback is false, and CommandSend binds delegates to it on every turn regardless
      // of that flag.
      if(isUseClaudeFB) {
        claudeConnectionFB = new ClaudeConnection(int.Parse(data.second.max_count), data.temperature, feedbackPrompt, translationFeedbackPrompt, bedrockRegionFB, bedrockModelFB, bedrockPrefixFB, bedrockPrefixFB_SystemPrompt);
      } else {
        chatGPTConnectionFB = new ChatGPTConnection(
            data.logit_bias,
            int.Parse(data.second.max_count),
            feedbackPrompt,translationFeedbackPrompt
        );
      }

      //JSONから変換
      JsonDataToScenarioData(aiScenario); 

      /* 認識開始 */
      JuliusManager.Instance.Initialize();
      // Both recognizer settings follow the voice-recognition switching option, which also selects
      // automatic or push-to-talk recording in CommandRecord.
      JuliusManager.Instance.ChangeTailmargin(PlayData.Instance.isVoiceRecognitionSwitchingEnabled);
      JuliusManager.Instance.ChangeRejectLongAI(PlayData.Instance.isVoiceRecognitionSwitchingEnabled);

      TextAsset ngData = DataManager.Instance.GetNGWord();
      // Newtonsoft.Json is used for the NG word list; the result is null when there is no data.
      m_forbiddenWord = ngData != null ? JsonConvert.DeserializeObject<ForbiddenWord>(ngData.ToString()) : null;


      // The coroutine runs synchronously only until its first wait (the 0.5 second delay inside
      // CommandStart), so the backup below is applied before ChatGPTInit is reached and
      // _isRecovery takes effect in time.
      StartCommandCoroutine();
       Debug.Log("復帰データ読み取り開始");
      // バックアップデータの読み取り
      PlayData.AIRetryData bkUpData = PlayData.Instance.ReadBackUpData(PlayData.Instance.isAffiliationID, PlayData.Instance.isTeachingMaterialsID, PlayData.Instance.PlayGameInfo.smallItem.id);
      // The backup is looked up by affiliation, teaching material and small item; the conversation
      // is restored only when it has a message list and at least one log entry, while a saved uuid
      // is applied on its own.
      if(bkUpData != null) {
        if(bkUpData.MessageList != null && bkUpData.TalkLogList != null && bkUpData.TalkLogList.Count > 0) {
          Debug.Log("復帰データ反映");
          // For Claude every restored system message is removed; for ChatGPT a placeholder system
          // message is put first when the backup had none.
          bool isResultSystemProm = bkUpData.MessageList.Any(m => m.role == "system");

          // Claudeの場合はsystemを取り除く
          if (isUseClaude) {
            if (isResultSystemProm) {
              bkUpData.MessageList.RemoveAll(m => m.role == "system");
            }
          // ChatGPTの場合はsystemを先頭に入れる
          } else {
            if (!isResultSystemProm) {
              ChatGPTConnection.ChatGPTMessageModel temp = new ChatGPTConnection.ChatGPTMessageModel() {
                role = "system",
                content = "For entering prompts",
              };
              bkUpData.MessageList.Insert(0, temp);
            }
          }
          // Restores the model's message history and turn count so the next request continues the
          // saved conversation.
          this._messageList = bkUpData.MessageList;
          if (isUseClaude) {
            this.claudeConnection.Count = bkUpData.Count;
          } else {
            this.chatGPTConnection.Count = bkUpData.Count;
          }
          
          this.m_talkLogList.AddRange(bkUpData.TalkLogList);
          // A restored end flag makes CommandVoiceText close the session after the next AI line,
          // just as a reply marked final does.
          this.isEndCheck = bkUpData.isEndCheck;

          // タイトル表示用の戦績データを設定
          for (int i = 0; i < m_talkLogList.Count; ++i) {
            // Rebuilds the result counters from the restored log: each Player entry counts one
            // speech and adds its stored scores, other entries except Feedback are renamed to the
            // current character.
            if ("Player".Equals(m_talkLogList[i].Name)) {
              PlayData.Instance.AITalk_SpeechCount++;
              PlayData.Instance.AITalk_SG_Score += m_talkLogList[i].grammarScore;
              PlayData.Instance.AITalk_SC_Score += m_talkLogList[i].contentScore;
            } else if (!"Feedback".Equals(m_talkLogList[i].Name)) {
              m_talkLogList[i].Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
            }
          }

          PlayData.Instance.m_talkLogList.AddRange(this.m_talkLogList);

          PlayData.Instance.GameResult.chatGPTPhonemeList.AddRange(bkUpData.ChatGPTPhonemeList);
          // Continues phoneme numbering from the restored records: with 4 saved records the
          // replayed AI line gets order 4 in ChatGPTFirstConnection and the player's answer gets
          // 5.
          speechOrderCount = bkUpData.ChatGPTPhonemeList.Count;

          // A saved Part of 1 is reapplied: Claude's connection takes the value directly, while
          // ChatGPT's rewrites the message list through setSecondPrompt.
          if(bkUpData.Part == 1) {
            if (isUseClaude) {
              claudeConnection.Part = bkUpData.Part;
            } else { 
              _messageList = chatGPTConnection.setSecondPrompt(_messageList);
            }
          }

          this._isRecovery = true;
        }
        
        // A saved uuid replaces PlayData.uuID even when the log was not restored; CommandEnd sends
        // it and then clears it.
        if(!String.IsNullOrEmpty(bkUpData.uuid)) {
          PlayData.Instance.uuID = bkUpData.uuid;
          Debug.Log("復帰uuid:"+PlayData.Instance.uuID);
        }
        

      }
    }

    /// <summary>
    /// True after a failed or retried send; the next CommandRecord passes it to ChangeMicStatus and
    /// then clears it.
    /// </summary>
    private bool _isReset = false;
    /// <summary>
    /// Transcription prompts sent with every speech-to-text request; CommandSend also compares the
    /// result against them to detect an echoed prompt.
    /// </summary>
    private List<string> _translationPrompt = new List<string>();
    /// <summary>
    /// Replacement phrases, one picked at random, for a recognition result that equals a
    /// transcription prompt.
    /// </summary>
    private List<string> _userSpeech = new List<string>();

    AudioSource m_audioSource;

    /// <summary>
    /// prompt.JsonからAssetBundle化に対応する
    /// また、claude用のプロンプトがある場合はそちらを使う
    /// </summary>
    /// <param name="openAiFileName">openAI用のファイル名</param>
    /// <param name="claudeFileName">Claude用のファイル名</param>
    /// <returns></returns>
    private TextAsset LoadPromptWithFallback(string openAiFileName, string claudeFileName) {
      // Claude files are tried whenever either role uses Claude, so a Claude feedback setting also
      // switches the conversation prompt file; a missing Claude file is logged, added to the debug
      // popup text in debug builds, and the plain file is loaded instead. Returns null when both
      // are missing.
      TextAsset textData = null;
      // Claude利用
      if (isUseClaude || isUseClaudeFB) {
        // シナリオ JSONアセットの取得
        textData = m_scenarioAssetBundle.LoadAsset<TextAsset>(claudeFileName);
        if (textData == null) {
          Debug.LogError("Claude用ファイル(" + claudeFileName + ")がありません");
          if (PlayData.Instance.isDebugBuild) {
            _debugClaudeTextLog = _debugClaudeTextLog + "Claude用ファイル(" + claudeFileName + ")がありません\n";
          }
        } else {
          Debug.Log(claudeFileName + "を読み込みました");
        }
      }
      if (textData == null) {
        // シナリオ JSONアセットの取得
        textData = m_scenarioAssetBundle.LoadAsset<TextAsset>(openAiFileName);
      }
      return textData;
    }

    /// <summary>
    /// Message history for the conversation model; replaced by each RequestAsync result and written
    /// to the backup after every turn.
    /// </summary>
    private List<ChatGPTConnection.ChatGPTMessageModel> _messageList = new List<ChatGPTConnection.ChatGPTMessageModel>();
    /// <summary>
    /// Set in Start when a required API name is missing; ExecuteCommand then shows the error and
    /// stops before running any command.
    /// </summary>
    private bool _isTargetApiError = false;

    // Julius
    private JuliusResult juliusResult;
    /// <summary>
    /// Cleared when manual recording starts; setRecordingStatus lets other components set it.
    /// </summary>
    private bool isRecording = false;

    // ChatGPTの会話結果
    private ChatGPTConnection.ChatGPTReturnResponseModel textResult;
    /// <summary>
    /// Offset CommandSend uses to find which log entry receives a translation: each NG turn
    /// subtracts 2 (the player and AI entries that turn adds) and a scored feedback turn resets it
    /// to 0.
    /// </summary>
    private short m_ngwordContinuousNumber = 0; //NGワードカウント
    /// <summary>
    /// Set in Start from max_count; stays true if Start returns before parsing the prompt.
    /// </summary>
    private bool isEndlesMode = true;
    /// <summary>
    /// Cleared by CommandWait after 4 seconds; ExecuteCommand waits on it for the Wait command.
    /// </summary>
    private bool waitFlag = true;

    /// <summary>
    /// Debug text collecting missing Claude prompt files, shown in a popup once Start has read all
    /// prompts.
    /// </summary>
    private string _debugClaudeTextLog = "";
    /// <summary>
    /// Restored from the backup; outside endless mode it closes the session after the next AI voice
    /// line.
    /// </summary>
    private bool isEndCheck = false;

    /// <summary>
    /// Record for the latest AI line; created in ChatGPTFirstConnection or CommandSend and handed
    /// to PlayData in the following turn after the feedback supplies its Japanese translation, or
    /// at once when the reply is final.
    /// </summary>
    private ChatGPTPhonemeInfo chatGPTAIPhonemeInfo;

    /// <summary>
    /// Handshake with the async network methods: ExecuteCommand sets it before calling
    /// ChatGPTFirstConnection or CommandSend and waits until they clear it.
    /// </summary>
    private bool sendEndFlag = false;
    /// <summary>
    /// True from the Send command until the AI voice line finishes in CommandVoiceText; read
    /// through GetCharTurnFlag.
    /// </summary>
    private bool isCharTurn = false;
    public int speechOrderCount = 1;

    private bool firstSend;

    /// <summary>
    /// Title text of the intro layout, set in CommandIntro before FontUpdate reads it.
    /// </summary>
    private Text titleText;

    // JSONからシナリオデータに変換
    protected void JsonDataToScenarioData(string jsonScenario) {
      // Each ScenarioList entry is a semicolon-separated row whose first field is the command; for
      // example Char;EmmyTeacher;F01W01;In;Fade;Center;1 gives Name EmmyTeacher, Motion F01W01,
      // Move In, Effect Fade, Position Center and IsWait true.
      var _scenarioInfo = JsonUtility.FromJson<ScenarioDataForJson>(jsonScenario);
      m_scenarioData = new ScenarioData();
      m_scenarioData.Version = _scenarioInfo.Ver;
      m_scenarioData.ScenarioVersion = _scenarioInfo.SVer;
      m_scenarioData.Name = _scenarioInfo.Name;
      // IPA is true only for the string "1".
      m_scenarioData.IPA = _scenarioInfo.IPA.Equals("1");
      m_scenarioData.Player = _scenarioInfo.Player;
      m_scenarioData.Config = _scenarioInfo.Config;
      bool isSucceeded = true;
      int rowCount = 1;
      foreach(string scenario in _scenarioInfo.ScenarioList) {
        ScenarioData.ScenarioDetails detail = new ScenarioData.ScenarioDetails();
        // A row with fewer fields than its extractor reads throws IndexOutOfRangeException; the
        // extractors shown all return true.
        string[] row = scenario.Split(';');
        detail.Command = row[0];
        // Commands are matched in upper case; commands that take no arguments keep only their
        // Command field.
        switch(detail.Command.ToUpper()) {
          case "BACKGROUND":
            isSucceeded = ExtractBackgroundInfo(ref detail, row);
            break;
          case "IMAGE":
            isSucceeded = ExtractImageInfo(ref detail, row);
            break;
          case "INTRO":
            isSucceeded = ExtractIntroInfo(ref detail, row);
            break;
          case "CHAR":
            isSucceeded = ExtractCharaInfo(ref detail, row);
            break;
          case "SENTENCE":
            isSucceeded = ExtractSentenceInfo(ref detail, row);
            break;
          case "RANDOMSENTENCE":
            isSucceeded = ExtractRondomSentenceInfo(ref detail, row);
            break;
          case "LABEL":
            isSucceeded = ExtractLabelInfo(ref detail, row);
            break;
          case "SWITCH":
            isSucceeded = ExtractSwitchInfo(ref detail, row);
            break;
          case "GOTO":
            isSucceeded = ExtractGoToInfo(ref detail, row);
            break;
          case "EFFECT":
            isSucceeded = ExtractEffectInfo(ref detail, row);
            break;
          case "HELP":
            isSucceeded = ExtractHelpInfo(ref detail, row);
            break;
          case "HELPSENTENCE":
            isSucceeded = ExtractHelpSentenceInfo(ref detail, row);
            break;
          case "START": break;
          case "END": break;
          case "SPEAK": break;
          case "RECORD": break;
          case "NEXT": break;
          case "SEND": break;
          case "VOICE": break;
          case "WAIT": break;
          case "ChatGPTInit": break;
          case "ChatGPTResultView": break;
        }
        // In debug builds the message names the row number and command, otherwise it is generic;
        // either way the popup returns to Home and parsing stops, keeping only the rows before the
        // failing one.
        if(!isSucceeded) {
          string txt = "";
          if (PlayData.Instance.isDebugBuild) {
            txt = rowCount.ToString() + "行目の " + detail.Command + " に不備があります。";
          } else {
            txt = "シナリオデータの読込に失敗しました。";
          }
          PopupManager.ShowErrorPopup(txt, () => {
            SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
          });
          break;
        }
        m_scenarioData.ScenarioList.Add(detail);
        rowCount++;
      }
      // An empty scenario also sends the player back to Home.
      if(m_scenarioData.ScenarioList.Count == 0) {
        PopupManager.ShowErrorPopup("シナリオデータの読込に失敗しました。", () => {
          SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
        });
      }
    }

    /// <summary>
    /// Commandにリンクしたメソッドの呼び出し
    /// </summary>
    protected void StartCommandCoroutine() {
      // Runs the enumerator on this MonoBehaviour, so the scenario stops if this GameObject is
      // destroyed.
      m_scenarioCoroutine = ExecuteCommand();
      StartCoroutine(m_scenarioCoroutine);
    }

    /// <summary>
    /// True while a network step started by Send or ChatGPTInit is still running.
    /// </summary>
    public bool GetSendEndFlag()
    {
      return sendEndFlag;
    }

    public bool GetCharTurnFlag()
    {
      return isCharTurn;
    }

    /// <summary>
    /// Interprets the scenario list one command at a time, matching names case-insensitively. The
    /// loop re-reads ScenarioList.Count on every pass, so commands appended during execution run in
    /// turn, which is how the conversation keeps going until End.
    /// </summary>
    public IEnumerator ExecuteCommand() {
      if (_isTargetApiError) {
        // 必要なモデルが違う場合はエラー

        var errorStr = "ネットワークの接続がうまくいきませんでした。" + Environment.NewLine + "接続の良い環境でお試しいただくか、" + Environment.NewLine + "少し時間をおいてお試しください。";
        if (PlayData.Instance.isDebugBuild) {
          errorStr = "誤ったLLMが指定されています" + Environment.NewLine + errorStr;
        }

        PopupManager.ShowErrorPopup(errorStr, () => {
          PopupManager.ReleasePopup();
          SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
        });
        yield break;
      }

      for(int i = 0; i < m_scenarioData.ScenarioList.Count; i++) {
        m_scenarioDetails = m_scenarioData.ScenarioList[i];
        Debug.Log(m_scenarioDetails.Command);
        // BackGround is the only matched command without continue, so it, like any unknown
        // command, also passes through the Stop and menu waits at the bottom of the loop.
        if(ScenarioData.Command.BackGround.ToString().ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          Debug.Log("シナリオコマンド : BackGround");
          CommandBackGround(m_scenarioDetails);
        }
        if(ScenarioData.Command.Start.ToString().ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          Debug.Log("シナリオコマンド : Start");
          yield return StartCoroutine(CommandStart());
          continue;
        }
        if(ScenarioData.Command.Char.ToString().ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          // The scenario's character name is replaced by the player's chosen character for every
          // Char command.
          m_scenarioDetails.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
          Debug.Log("シナリオコマンド : Char");
          // With IsWait the scenario waits for the entrance or motion; otherwise the character
          // animates while the next commands run.
          if (m_scenarioDetails.IsWait) {
            yield return StartCoroutine(CommandChar(m_scenarioDetails));
          } else {
            StartCoroutine(CommandChar(m_scenarioDetails));
          }
          continue;
        }
        if(ScenarioData.Command.Sentence.ToString().ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          Debug.Log("シナリオコマンド : Sentence");
          yield return StartCoroutine(CommandSentence(m_scenarioDetails));
          continue;
        }
        if(ScenarioData.Command.End.ToString().ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          // In endless mode End does not finish: i is set to 0 and the loop's i++ makes the next
          // index 1, so the scenario replays from the BackGround step without running Start again.
          if(isEndlesMode) {
            i = 0;
            continue;
          }
          Debug.Log("シナリオコマンド : End");
          yield return StartCoroutine(CommandEnd());
          continue;
        }
        if("Record".ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          Debug.Log("シナリオコマンド : Recode");
          yield return StartCoroutine(CommandRecord());
          continue;
        }
        if("Send".ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          Debug.Log("シナリオコマンド : Send");
          // Both flags are raised before the async call so CommandSend can clear sendEndFlag when
          // it is done; the coroutine then resumes with whatever CommandSend appended.
          sendEndFlag = true;
          isCharTurn = true;
          CommandSend();
          yield return new WaitUntil(() => !GetSendEndFlag());
          continue;
        }
        if("VOICE".ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          Debug.Log("シナリオコマンド : Voice");
          yield return StartCoroutine(CommandVoiceText());
          continue;
        }
        //リトライからの復帰用に追加
        if("WAIT".ToLower().Equals(m_scenarioDetails.Command.ToLower())){
          Debug.Log("シナリオコマンド : Wait");
          // The flag is set before CommandWait so the WaitUntil below cannot pass early;
          // CommandWait clears it after 4 seconds.
          waitFlag = true;
          yield return StartCoroutine(CommandWait());
          yield return new WaitUntil(()=>waitFlag == false);
          continue;
        }
        //最初のChatGPTの会話一回 コマンド
        if("ChatGPTInit".ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          Debug.Log("シナリオコマンド : ChatGPTInit");
          // ChatGPTFirstConnection clears sendEndFlag once textResult holds the first AI line,
          // which ChatGPTResultView reads next; after a network error the popup changes scene and
          // the flag stays set.
          sendEndFlag = true;
          ChatGPTFirstConnection();
          yield return new WaitUntil(() => !GetSendEndFlag());
          continue;
        }
        //ChatGPTSystemの結果を見るコマンド
        if("ChatGPTResultView".ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
          Debug.Log("シナリオコマンド : ChatGPTResultView");
          yield return StartCoroutine(ChatGPTResultView());
          // The speak bar is enabled only after the first reply has been shown and its voice steps
          // queued.
          m_micEventCtrl.EnableSpeakBar();
          continue;
        }
        // m_micEventCtrl exists only after CommandStart, so these checks rely on Start being the
        // first command.
        if(m_micEventCtrl.GetScenarioStatus() == EnvisionAITalkButtonController.Status.Stop) {
          Debug.Log("シナリオコマンド : Stop");
          yield return new WaitUntil(
            () => m_micEventCtrl.GetScenarioStatus() != EnvisionAITalkButtonController.Status.Stop);
        }
        // Also holds the scenario while the menu is open.
        yield return new WaitUntil(() => {return m_micEventCtrl.getMenuOpen() == false;});
      }
      yield return null;
    }

    /// <summary>
    /// シナリオコマンドメソッド(本文なし)
    /// </summary>
    /// <returns></returns>
    /// <param name="scenarioDetail"></param>
    private void CommandBackGround(ScenarioData.ScenarioDetails scenarioDetail) {
      // Looks up the named background in the scenario config; an unknown name only logs and leaves
      // the screen as it is.
      var backGround = m_scenarioData.Config.BackGrounds.Find(x => x.Name.Equals(scenarioDetail.Name));
      if(backGround == null) {
        Debug.Log("指定された背景は存在しません。");
        return;
      }
      // The parent is the layout root instance under Main; if it is not found CreateTextureObject
      // falls back to this transform, and an existing child named BG_<name> is reused.
      var backGroundObj = CreateTextureObject(TextureObjectType.BackGround, "BG_" + backGround.Name, backGround.FileName,
        transform.Find("Main/root_envision_aitalk_story_layout_root(Clone)"));
      var position = m_scenarioData.Config.Positions.Find(x => x.Name.Equals(scenarioDetail.Position));
      if(position != null) {
        backGroundObj.transform.localPosition = new Vector2(position.CenterX, position.CenterY);
        backGroundObj.transform.localScale = new Vector2(position.ScaleX, position.ScaleY);
        backGroundObj.transform.SetSiblingIndex(position.Depth);
      } else {
        backGroundObj.transform.localPosition = new Vector3(0, 0, 0);
        backGroundObj.transform.localScale = new Vector3(1, 1, 1);
        backGroundObj.transform.SetSiblingIndex(0);
      }
      // The loaded texture is replaced by the inspector's background sprite, and the fixed size of
      // 750 x 422 and anchored position (0, 456) below override the placement set from the config
      // position.
      backGroundObj.GetComponent<RawImage>().texture = m_backGround.texture;

      RectTransform objRectTransform = backGroundObj.GetComponent<RectTransform>();
      objRectTransform.sizeDelta = new Vector2(750, 422);
      ((RectTransform) objRectTransform.transform).anchoredPosition = new Vector2(0, 456);
    }

    /// <summary>
    /// シナリオコマンドメソッド(本文あり)
    /// </summary>
    /// <returns></returns>
    /// <param name="scenarioDetail"></param>
    private IEnumerator CommandImage(ScenarioData.ScenarioDetails scenarioDetail) {
      // Shows a named config image under the character container (or the main UI when that does
      // not exist yet) and animates it through TextureEffect; an unknown name only logs.
      var imageInfo = m_scenarioData.Config.Images.Find(x => x.Name.Equals(scenarioDetail.Name));
      if(imageInfo == null) {
        Debug.Log("指定された画像は存在しません。");
        yield break;
      }
      var backGroundObj = CreateTextureObject(TextureObjectType.Image, "IMG_" + imageInfo.Name, imageInfo.FileName,
        m_charImageObjects != null ? m_charImageObjects.transform : m_mainObj.transform);
      yield return StartCoroutine(TextureEffect(backGroundObj, scenarioDetail.Move, scenarioDetail.Effect, scenarioDetail.Position));
    }

    /// <summary>
    /// Returns the child of parent with this name if there is one, otherwise creates it with a
    /// RawImage sized to the texture; a null parent means this component's transform, and a missing
    /// texture leaves an empty RawImage at its default size.
    /// </summary>
    private GameObject CreateTextureObject(TextureObjectType inType, string name, string fileName, Transform parent) {
      if(parent == null) {
        parent = transform;
      }
      GameObject obj = null;
      var target = parent.Find(name);
      if(target == null) {
        obj = new GameObject();
        obj.name = name;
        obj.transform.SetParent(parent);
        Texture t = null;
        switch(inType) {
          case TextureObjectType.BackGround:
            t = DataManager.Instance.GetScenarioTextureBackground(fileName);
            break;
          case TextureObjectType.Image:
            //テストモードがオンの場合はデバッグ用の取得処理を使う
            if (PlayData.Instance.isQuestDebug)
            {
              // In quest debug mode images come from the debug loader; both loaders take the
              // scenario bundle name and scenario type.
              t = DataManager.Instance.GetScenarioTextureImageDebug(m_scenarioName, fileName, m_scenarioType);
            }
            else
            {
              t = DataManager.Instance.GetScenarioTextureImage(m_scenarioName, fileName, m_scenarioType);
            }
            break;
          default:
            t = DataManager.Instance.GetScenarioTextureBackground(fileName);
            break;
        }
        if(t == null) {
          Debug.Log("指定されたテクスチャは存在しません。");
        }
        obj.AddComponent<RawImage>().texture = t;
        if(t != null) {
          obj.GetComponent<RectTransform>().sizeDelta = new Vector2(t.width, t.height);
        }
      } else {
        obj = target.gameObject;
      }
      return obj;
    }

    /// <summary>
    /// Animates a texture object for In, Out or Move using the named config position and effect; an
    /// effect not listed in the config is treated as None, and In or Move without a known position
    /// skip the placement.
    /// </summary>
    public IEnumerator TextureEffect(GameObject imageObj, string imageMove, string imageEffect, string imagePosition) {
      string effect = m_scenarioData.Config.Effects.Find(x => x.Equals(imageEffect));
      if(effect == null) {
        effect = "None";
      }
      var pos = m_scenarioData.Config.Positions.Find(x => x.Name.Equals(imagePosition));
      float moveSpeed = 0;
      float startPos = 0;
      float endPos = 0;
      switch(imageMove) {
        // In fades alpha from 0 to 1 over 0.5 seconds, sliding in from a screen edge when the
        // effect is GoLeft or GoRight.
        case "In":
          imageObj.gameObject.GetComponent<RawImage>().canvasRenderer.SetAlpha(0f);
          imageObj.gameObject.GetComponent<RawImage>().CrossFadeAlpha(1f, 0.5f, false);
          if(pos != null) {
            imageObj.transform.localScale = new Vector2(pos.ScaleX, pos.ScaleY);
            imageObj.transform.SetSiblingIndex(pos.Depth);
            endPos = pos.CenterX;
            switch(effect) {
              case "GoLeft":
                // GoLeft starts at half the canvas width on the right and moveSpeed is a tenth of
                // |start| + |end|; for a canvas 750 wide and CenterX -150 that is start 375 and a
                // step of 52.5 per frame, repeated until x drops below the target.
                startPos = GameObject.Find("uGuiCanvas").transform.GetComponent<RectTransform>().sizeDelta.x / 2;
                imageObj.transform.localPosition = new(startPos, pos.CenterY);
                moveSpeed = (System.Math.Abs(startPos) + System.Math.Abs(endPos)) / 10;
                while(startPos >= endPos) {
                  imageObj.transform.Translate(-moveSpeed, 0, 0);
                  startPos = imageObj.transform.localPosition.x;
                  yield return null;
                }
                break;
              case "GoRight":
                startPos = GameObject.Find("uGuiCanvas").transform.GetComponent<RectTransform>().sizeDelta.x / 2 * -1;
                imageObj.transform.localPosition = new(startPos, pos.CenterY);
                moveSpeed = (System.Math.Abs(startPos) + System.Math.Abs(endPos)) / 10;
                while(startPos < endPos) {
                  imageObj.transform.Translate(moveSpeed, 0, 0);
                  startPos = imageObj.transform.localPosition.x;
                  yield return null;
                }
                break;
            }
            // Snaps to the exact configured position because the per-frame steps can overshoot.
            imageObj.transform.localPosition = new(pos.CenterX, pos.CenterY);
          }
          // Waits for the fade to reach full opacity even when there is no slide.
          while(imageObj.gameObject.GetComponent<RawImage>().canvasRenderer.GetAlpha() < 1f) {
            yield return null;
          }
          break;
        case "Out":
          if(imageObj != null) {
            // Out fades to 0 over 0.5 seconds, sliding a tenth of the distance to the right canvas
            // edge per frame for GoLeft or GoRight, and destroys the object once alpha reaches 0.
            imageObj.GetComponent<RawImage>().CrossFadeAlpha(0, 0.5f, false);
            if(effect.Equals("None")) {
              while(imageObj.gameObject.GetComponent<RawImage>().canvasRenderer.GetAlpha() > 0f) {
                yield return null;
              }
            } else {
              startPos = imageObj.transform.localPosition.x;
              endPos = GameObject.Find("uGuiCanvas").transform.GetComponent<RectTransform>().sizeDelta.x / 2;
              moveSpeed = (System.Math.Abs(startPos) + System.Math.Abs(endPos)) / 10;
              while(imageObj.gameObject.GetComponent<RawImage>().canvasRenderer.GetAlpha() > 0f) {
                switch(effect) {
                  case "GoLeft":
                    imageObj.transform.Translate(-moveSpeed, 0, 0);
                    break;
                  case "GoRight":
                    imageObj.transform.Translate(moveSpeed, 0, 0);
                    break;
                  default:
                    break;
                }
                yield return null;
              }
            }
            Destroy(imageObj.gameObject);
          }
          break;
        case "Move":
          if(imageObj != null) {
            if(pos != null) {
              // Move slides only horizontally and only when x differs from the target; scale and
              // depth are left unchanged.
              if(imageObj.transform.localPosition.x != pos.CenterX) {
                startPos = imageObj.transform.localPosition.x;
                endPos = pos.CenterX;
                moveSpeed = (System.Math.Abs(startPos) + System.Math.Abs(endPos)) / 10;
                switch(effect) {
                  case "GoLeft":
                    while(startPos >= endPos) {
                      imageObj.transform.Translate(-moveSpeed, 0, 0);
                      startPos = imageObj.transform.localPosition.x;
                      yield return null;
                    }
                    break;
                  case "GoRight":
                    while(startPos < endPos) {
                      imageObj.transform.Translate(moveSpeed, 0, 0);
                      startPos = imageObj.transform.localPosition.x;
                      yield return null;
                    }
                    break;
                }
              }
            }
          }
          break;
      }
      yield return null;
    }

    /// <summary>
    /// シナリオコマンド : Intro
    /// タイトルの表示
    /// </summary>
    /// <returns></returns>
    /// <param name="scenarioDetail"></param>
    public virtual IEnumerator CommandIntro(ScenarioData.ScenarioDetails scenarioDetail) {
      // Loads the title layout under Main, fills its text with the row's JapaneseText in a font
      // size chosen by the content case, and applies the title UV textures.
      var title = ResourceAccessor.GetPrefab("root_place_title_layout_root", transform.Find("Main"));


      //日本語
      titleText = title.GetComponentInChildren<Text>(true);
      FontUpdate();
      titleText.text = scenarioDetail.JapaneseText;

      var runtime = title.GetComponent<LayoutUGUIRuntime>();
      yield return StartCoroutine(SetTexture(runtime, m_titleTexUVFilePack));

      // Adds a 30% black overlay stretched over the whole title and placed as its first child, so
      // it is drawn behind the title's other elements.
      var black = new GameObject();
      black.transform.SetParent(title.transform, false);
      black.name = "blackFilter";
      black.AddComponent<Image>().color = new UnityEngine.Color(0, 0, 0, 0.300f);

      RectTransform imgRectTransform = black.GetComponent<RectTransform>();
      imgRectTransform.anchorMin = new Vector2(0, 0);
      imgRectTransform.anchorMax = new Vector2(1, 1);
      imgRectTransform.offsetMin = new Vector2(0, 0);
      imgRectTransform.offsetMax = new Vector2(0, 0);

      black.transform.SetAsFirstSibling();

      //ポップアップの開始アニメーションと終わり方
      var layout = runtime.Layout.Root;
      // Plays the wait animation to its stop state and then the out animation, polling every frame
      // until all animations end, before clearing and destroying the layout.
      layout.StartAllAnimGoStop("st_wait_k01", "st_stop");
      while(layout.IsPlayingAll()) {
        yield return null;
      }
      layout.StartAllAnimGoStop("go_out", "st_out");
      while(layout.IsPlayingAll()) {
        yield return null;
      }
      ResourceAccessor.Clear("root_place_title_layout_root");
      Destroy(title.gameObject);
    }

    /// <summary>
    /// タイトルテキスト作成
    /// </summary>
    /// <param name="runtime"></param>
    /// <param name="texUVFilePack"></param>
    /// <returns></returns>
    protected IEnumerator SetTexture(LayoutUGUIRuntime runtime, TexUVFilePack texUVFilePack) {
      // Initializes the layout with a UV manager built from the pack; if it is not ready yet it
      // waits a single frame (not until ready), then pastes the used textures and marks the layout
      // for update.
      runtime.Initialize(new TexUVListManager[] {texUVFilePack.CreateUvManager()});
      if(!runtime.IsReady) {
        yield return null;
      }
      var useSet = runtime.CollectUseTextureSet(new TexUVFilePack[] {texUVFilePack});
      runtime.PasteTexture(useSet);
      runtime.IsUpdate = true;
    }

    /// <summary>
    /// Chooses the title font size from the organization content case; any other case returns
    /// without touching the font.
    /// </summary>
    private void FontUpdate()
    {
      int fontSize = 0;
      switch (PlayData.Instance.PlayGameInfo.isOrgCase)
      {

        case WebApiManager.OrganizationLessonListResponse.ContentCase.ROLEPLAYING:
          {
            fontSize = Font_Ctr.FNSC_ROLE_PLAYING;
            break;
          }
        case WebApiManager.OrganizationLessonListResponse.ContentCase.INTERVIEW:
          {
            fontSize = Font_Ctr.FNSC_INTERVIEW;
            break;
          }
        case WebApiManager.OrganizationLessonListResponse.ContentCase.INTRODUCTION:
          {
            fontSize = Font_Ctr.FNSC_INTRODUCTION;
            break;
          }
        default:
          {
            return;
          }

      }
      Font_Ctr.Instance.SetFontParam(titleText, fontSize, Font_Ctr.LOC_TITLE);

      return;
    }

    /// <summary>
    /// シナリオコマンドメソッド : Start
    /// CANVAS ACTIVE（会話UI起動）
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerator CommandStart() {
      //会話UIを生成する

      m_mainObj = Instantiate(m_mainPrefab);
      // Builds the conversation UI under Main; m_micEventCtrl, m_textControl and m_choiceControl
      // are set here, so every command that uses them has to come after Start.
      m_mainObj.transform.SetParent(transform.Find("Main"), false);
      // A new AudioSource is added to this GameObject each time the Start command runs.
      m_audioSource = this.gameObject.AddComponent<AudioSource>();  //ここで登録

      m_textControl = m_mainObj.GetComponentInChildren<TextControl>(true);
      m_choiceControl = m_mainObj.GetComponentInChildren<ChoiceControl>(true);

      m_micEventCtrl = m_mainObj.GetComponent<EnvisionAITalkButtonController>();
      // The controller starts in Play with the skip button disabled and its speech text cleared.
      m_micEventCtrl.SetStatus(EnvisionAITalkButtonController.Status.Play);
      m_micEventCtrl.setSkipButtonEnable(false);
      m_micEventCtrl.SpeekTextClear();

      var runtime = m_mainObj.GetComponent<LayoutUGUIRuntime>();
      //　アニメーションさせる対象をここで探索し指定する。
      var uiLayout = runtime.Layout.Root;
      // Plays frames 2 to 10 of the opening animation on every absolute layout view except the
      // button set tbl_btnset.
      for (int i = 0; i < uiLayout.viewCount; i++)
      {
        var uiView = uiLayout[i];
        if (uiView is AbsoluteLayout && !uiView.ID.Equals("tbl_btnset"))
        {
          uiLayout[i].StartAnimGoStopFrame(2, 10);
        }
      }

      yield return new WaitForSeconds(0.5f);

      // Container for character models, made the first child of the UI root so characters render
      // behind the other UI; CommandChar parents models here.
      m_charImageObjects = new GameObject();
      m_charImageObjects.name = "charImageObjects";
      m_charImageObjects.transform.SetParent(m_mainObj.transform, false);
      m_charImageObjects.transform.SetAsFirstSibling();

      // Makes sure the recognizer is stopped before the conversation begins.
      yield return StopJulius();
    }

    /// <summary>
    /// Handles one Char command by its Move: In loads and places a Live2D model, Out moves it off
    /// screen, Move slides it to another position, and any other value (such as the empty Move of
    /// the appended commands) only changes the motion of a model already on screen.
    /// </summary>
    private IEnumerator CommandChar(ScenarioData.ScenarioDetails scenarioDetail) {
      Debug.LogWarning("キャラを開始します。");

      // Models are found as <Name>Render under the character container; In does nothing for a
      // character that is already present.
      var charImage = m_charImageObjects.transform.Find(scenarioDetail.Name + "Render");
      var effect = m_scenarioData.Config.Effects.Find(x => x.Equals(scenarioDetail.Effect));
      float charPositionX = 0;
      switch(scenarioDetail.Move.ToUpper()) {
        case "IN":
          if(charImage == null) {
            GameObject model = ModelManager.LoadAndCreateTexture(scenarioDetail.Name, "", false);
            var live2dObj = ModelManager.GetLive2DObject(scenarioDetail.Name);
            // Only John, Geppetto and Daniel get a fixed vertical position on their Live2D object;
            // other characters keep the loader's position.
            if (live2dObj){
              if (scenarioDetail.Name == "John"){
                live2dObj.transform.localPosition = new Vector3(live2dObj.transform.localPosition.x, -0.35f, live2dObj.transform.localPosition.z);
              } else if (scenarioDetail.Name == "Geppetto"){
                live2dObj.transform.localPosition = new Vector3(live2dObj.transform.localPosition.x, 0.9f, live2dObj.transform.localPosition.z);
              } else if (scenarioDetail.Name == "Daniel"){
                live2dObj.transform.localPosition = new Vector3(live2dObj.transform.localPosition.x, 0.5f, live2dObj.transform.localPosition.z);
              }
            }
            // A failed load shows a popup and ends the In case without placing anything.
            if(model == null) {
              PopupManager.ShowErrorPopup("Live2Dモデルのロードに失敗しました");
              break;
            }
            charImage = model.transform;
            //最初のAIを表示するときに重複表示が起こるため、親子関係で対処
            if(m_charImageObjects != null) {
              charImage.SetParent(m_charImageObjects.transform);
            } else {
              charImage.SetParent(m_mainObj.transform);
            }
            // Placed as the first child and reset to the origin and unit scale before the config
            // position is applied.
            charImage.SetSiblingIndex(0);
            charImage.localPosition = new Vector3(0, 0, 0);
            charImage.localScale = new Vector3(1, 1, 1);
            var charMove = charImage.gameObject.AddComponent<CharMoveControl>();
            // Without a config position the model stays at the origin with no entrance movement,
            // though the motion below is still applied.
            var pos = m_scenarioData.Config.Positions.Find(x => x.Name.Equals(scenarioDetail.Position));
            if(pos != null) {
              //モデルロードと画面外の位置
              charPositionX = pos.CenterX;
              // GoLeft starts the model half its width to the right of 0 and GoRight half its
              // width to the left; any other effect starts it at CenterX.
              switch (effect.ToUpper()) {
                case "GOLEFT":
                  charPositionX = charImage.GetComponent<RectTransform>().sizeDelta.x / 2;
                  break;
                case "GORIGHT":
                  charPositionX = charImage.GetComponent<RectTransform>().sizeDelta.x / 2 * -1;
                  break;
              }
              // The model sits 220 units above the configured CenterY.
              charImage.transform.localPosition = new Vector2(charPositionX, pos.CenterY + 220);
              charImage.transform.localScale = new Vector2(pos.ScaleX, pos.ScaleY);
              charImage.SetSiblingIndex(pos.Depth);
              // CharMoveControl runs the entrance only when the model starts away from CenterX or
              // the effect is Fade, so the built-in Fade entry always animates; the character name
              // label is set only in this branch.
              if (charPositionX != pos.CenterX || (effect!=null && (effect.ToUpper()).Equals("FADE")))
              {
                charMove.SetMoveInfo(scenarioDetail.Name, CharMoveControl.InOut.In, charImage.localPosition.x, pos.CenterX);
               if(scenarioDetail.IsWait) {
                  yield return StartCoroutine(charMove.MoveMonitoring());
                }
                else
                {
                  StartCoroutine(charMove.MoveMonitoring());
                }
                m_micEventCtrl.SetCharacterName();
              }
            }
            // A named motion must exist or an error popup appears; with no motion F01W01 is
            // played.
            if(!string.IsNullOrEmpty(scenarioDetail.Motion)) {
              if(ModelManager.ChangeAnimation(scenarioDetail.Name, scenarioDetail.Motion)) {
              } else {
                PopupManager.ShowErrorPopup("キャラのモーションが不正です。 " + scenarioDetail.Motion);
              }
            } else {
              ModelManager.ChangeAnimation(scenarioDetail.Name, "F01W01");
            }
          }
          break;
        case "OUT":
          if(charImage != null) {
            if(string.IsNullOrEmpty(scenarioDetail.Motion) == false) {
              ModelManager.ChangeAnimation(scenarioDetail.Name, scenarioDetail.Motion);
            }
            // The Out target x is one full width to the left for GoLeft or to the right for
            // GoRight; any other effect moves the model to x 0.
            switch (effect.ToUpper()) {
              case "GOLEFT":
                charPositionX = charImage.GetComponent<RectTransform>().sizeDelta.x * -1;
                break;
              case "GORIGHT":
                charPositionX = charImage.GetComponent<RectTransform>().sizeDelta.x;
                break;
            }
            charImage.GetComponent<CharMoveControl>().SetMoveInfo(scenarioDetail.Name, CharMoveControl.InOut.Out, charImage.localPosition.x, charPositionX);
            if(scenarioDetail.IsWait) {
              yield return StartCoroutine(charImage.GetComponent<CharMoveControl>().MoveMonitoring());
            }
            else
            {
              StartCoroutine(charImage.GetComponent<CharMoveControl>().MoveMonitoring());
            }
          }
          break;
        case "MOVE":
          if(charImage != null) {
            var position = m_scenarioData.Config.Positions.Find(x => x.Name.Equals(scenarioDetail.Position));
            if(position != null) {
              charImage.transform.localScale = new Vector2(position.ScaleX, position.ScaleY);
              charImage.SetSiblingIndex(position.Depth);
              // Scale and depth follow the new position in every case, but the slide runs only
              // when x differs.
              if(charImage.localPosition.x != position.CenterX) {
                var charMove = charImage.GetComponent<CharMoveControl>();
                charMove.SetMoveInfo(scenarioDetail.Name, CharMoveControl.InOut.Move, charImage.localPosition.x, position.CenterX);
                if(scenarioDetail.IsWait) {
                  yield return StartCoroutine(charMove.MoveMonitoring());
                } else {
                  StartCoroutine(charMove.MoveMonitoring());    //待機したくないときの非同期処理
                }
              }
            }
            if(!string.IsNullOrEmpty(scenarioDetail.Motion) && !ModelManager.ChangeAnimation(scenarioDetail.Name, scenarioDetail.Motion)) {
              PopupManager.ShowErrorPopup("キャラのモーションが不正です。 " + scenarioDetail.Motion);
            }
          }
          break;
        // The appended emotion, idle, end and retry Char commands have an empty Move and land
        // here; a missing character shows a popup instead.
        default:
          if(charImage != null) {         //キャラが登場しているか
            if(!string.IsNullOrEmpty(scenarioDetail.Motion)) {
              //モーション情報が入る場合は変更する
              if(ModelManager.ChangeAnimation(scenarioDetail.Name, scenarioDetail.Motion)) {
                if(scenarioDetail.IsWait) {
                  // With IsWait the command waits for the motion to finish, as the end sequence's
                  // first Char step does.
                  yield return StartCoroutine( ModelManager.WaitAnimEnd());
                }
              } else {
                PopupManager.ShowErrorPopup("キャラのモーションが不正です。 " + scenarioDetail.Motion);
              }
            }
          } else {
            PopupManager.ShowErrorPopup("キャラの移動制御が設定されていません。");
          }
          break;
      }
      Debug.LogWarning("キャラを終了します。");

    }

    /// <summary>
    /// シナリオコマンドメソッド : Sentence
    /// </summary>
    /// <returns></returns>
    /// <param name="scenarioDetail"></param>
    public virtual IEnumerator CommandSentence(ScenarioData.ScenarioDetails scenarioDetail) {

      //テキスト配置｜会話部分構成を確認
      if(string.IsNullOrEmpty(scenarioDetail.Name) || "Player".Equals(scenarioDetail.Name)) {
        //アナウンスを流すシーン
        m_textControl.SetText(m_micEventCtrl.GetUnderTalkText(), scenarioDetail.JapaneseText);
      } else {
        //キャラがしゃべるシーン
        m_textControl.SetText(m_micEventCtrl.GetSpeekerText(), PlayData.GetCharName(scenarioDetail.Name));
        //英文が存在する場合は表示する
        if (!string.IsNullOrEmpty(scenarioDetail.EnglishText))
        {
          // In Try mode the English text is hidden and SOUND ONLY is shown in its place.
          if (PlayData.Instance.LPTMode == PlayData.LPT.Try)
          {
            m_textControl.SetText(m_micEventCtrl.GetUpperTalkTextEn(), "SOUND ONLY");
          } else {
            if (string.IsNullOrEmpty(scenarioDetail.JapaneseText))
            {
              Debug.Log("CommandSentence(): 日本語なし");
            }

            m_textControl.SetText(m_micEventCtrl.GetUpperTalkTextEn(), scenarioDetail.EnglishText);
          }
        }
      }
      //会話ログの生成処理
      AddLog(scenarioDetail);
      // Each Sentence holds the scenario for 2 seconds after logging; with IsWait it then also
      // waits for the movement of <Name>Render under m_mainObj when that child exists.
      yield return new WaitForSeconds(2.0f);

      //生成したキャラが動いているか確認する
      if(scenarioDetail.IsWait) {
        var charImage = m_mainObj.transform.Find(scenarioDetail.Name + "Render");
        if(charImage != null) {
          yield return StartCoroutine(charImage.GetComponent<CharMoveControl>().MoveMonitoring());
        }
      }
    }

    /// <summary>
    /// シナリオコマンドメソッド : Record
    /// 会話ログ生成用の記録を取得
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerator CommandRecord()
    {
      //録音準備 / 入力待機
      UnityEngine.Debug.LogWarning("CommandRecord!");
      //録音終了フラグ
      m_micEventCtrl.IsEndRecordindg = false;
      // Receives the uppercased, trimmed first pass-2 result, which is only written to the log
      // below.
      string test = "";

      // With voice-recognition switching the recognizer and level meter start automatically unless
      // a popup is open, in which case the controller is put in Stop; otherwise recording is
      // push-to-talk and the mic button starts it.
      if(PlayData.Instance.isVoiceRecognitionSwitchingEnabled) {
        if (!PopupManager.IsExistPopUp()) {
          Debug.LogWarning("★start auto");
          //自動開始にて処理
          JuliusManager.Instance.StartJulius(false);
          StartCoroutine(m_micEventCtrl.MetaerGage());
          m_micEventCtrl.ChangeMicStatus(EnvisionAITalkButtonController.MicStatus.auto, _isReset);
          m_micEventCtrl.SetStatus(EnvisionAITalkButtonController.Status.Speak);

        } else {
          m_micEventCtrl.SetStatus(EnvisionAITalkButtonController.Status.Stop);
        }
      } else {
        isRecording = false;
        Debug.LogWarning("★start manual");
        //手動での音声認識処理
        m_micEventCtrl.ChangeMicStatus(EnvisionAITalkButtonController.MicStatus.push, _isReset);
        m_micEventCtrl.SetStatus(EnvisionAITalkButtonController.Status.Speak);
      }

      // The retry flag is consumed by this one recording.
      _isReset = false;


      //発話終了待機
      //ここでシナリオを一回止めている。
      while(!m_micEventCtrl.IsAnswer) {
        // The scenario stops here until the mic controller sets IsAnswer after speech has been
        // captured.
        yield return null;
      }
      UnityEngine.Debug.Log("Recording Success");

      juliusResult = JuliusManager.Instance.GetResult();

      if (juliusResult.isPass2.Count > 0)
      {
        test =  juliusResult.isPass2[0].GetStrResult().ToUpper().TrimStart().TrimEnd();
      } 
      UnityEngine.Debug.Log("JuliusCheckForSayItDescribeThePictures:ユーザー発話文字列="+test);

      // A fresh record for this utterance with part 2 (the AI's records use part 1); the phoneme
      // string arrives through the callback below.
      phonemeInfo = new ChatGPTPhonemeInfo();
      phonemeInfo.part = 2;

      yield return juliusResult.GetPhoneme((string r) => {
        phonemeInfo.phoneme = r;
      });


      // Stops the recognizer and clears IsAnswer so the next Record waits for new speech.
      JuliusManager.Instance.Stop(false);
      m_micEventCtrl.IsAnswer = false;

      yield return null;
    }

    /// <summary>
    /// Deactivates the evaluation animator for one frame, sets the first evaluation sprite and
    /// activates it again, which restarts the animator from its entry state.
    /// </summary>
    private IEnumerator EvaluationValid(int score) {
      m_evalOncemoreAnimator.gameObject.SetActive(false);
      yield return null;
      m_evalOncemoreImage.sprite = m_evalSpriteList[0];
      m_evalOncemoreAnimator.gameObject.SetActive(true);
    }

    //録音状態を設定
    public void setRecordingStatus(Boolean newbool)
    {
      isRecording = newbool;
    }

    /// <summary>
    /// シナリオコマンドメソッド : Send
    /// 音声データを送る前処理
    /// </summary>
    /// <returns></returns>
    public async void CommandSend() {
      // An async void method: exceptions are caught inside, and completion is signalled only by
      // clearing sendEndFlag, which ExecuteCommand waits on.
      Debug.LogWarning("送信を開始します。");
      // Buttons are locked and the mic set to waiting while the network calls run.
      m_micEventCtrl.SetButtonInteractable(false);

      m_micEventCtrl.ChangeMicStatus(EnvisionAITalkButtonController.MicStatus.justawait);

      //録音データをAPI 送信～FB処理
      string DirectoryPath = juliusResult.GetRecordingFilePath();
      Debug.LogWarning("CommandSend : init");

      // The loop repeats the whole turn, speech-to-text included, after a timeout and retry popup;
      // every other path leaves through return, break or the error popup's scene change.
      while(true) {
        //実行
        try {
          //音声認識
          string sttModel = PlayData.Instance.GetApiNameSTT();
          Debug.Log("WhisperAPI:"+sttModel);
          // Sends the recording file with the transcription prompts and receives the recognized
          // text.
          var whisperJsonString = await whisperConnection.RequestAsync(sttModel, DirectoryPath, _translationPrompt);
          Debug.LogWarning("CommandSend : Whisper end");

          //デバッグ用のリトライ
          if (PlayData.Instance.isDebugBuild && PlayData.Instance.isAITalkTry) {
            // Debug retry: queues another Record and Send without a motion change, releases the
            // coroutine and drops this result.
            addRecordDetails(true);

            //sendステータス
            sendEndFlag = false;
            isCharTurn = false;
            _isReset = true;

            Debug.LogWarning("リトライ");
            return;
          }
          
          // Empty recognition: addRetryRecordDetails queues Char F02W01, Record, Char F06M05 and
          // Send, addRecordDetails then adds Record and Send, and the coroutine is released so the
          // player speaks again.
          if(string.IsNullOrEmpty(whisperJsonString)) {
            addRetryRecordDetails();
            addRecordDetails(true);
            //リトライできるように調整
            _isReset = true;
            isCharTurn = false;
            sendEndFlag = false;
            return;
          }

          // WhisperAPIの回答
          if (_translationPrompt.Count > 0 && _translationPrompt.Contains(whisperJsonString) && _userSpeech.Count > 0) {
            Debug.Log("プロンプトがそのまま返答になったので認識結果を変更");
            // Random.Range with integers excludes the upper bound, so with three phrases it picks
            // index 0, 1 or 2.
            int rand = UnityEngine.Random.Range(0, _userSpeech.Count);
            whisperJsonString = _userSpeech[rand];
          }

          // フィードバック用の処理
          Func<string, List<ChatGPTConnection.ChatGPTMessageModel>, UniTask<List<ChatGPTConnection.ChatGPTMessageModel>>> requestFeedbackFunc;
          Func<object> getAllFeedbackDataFunc;
          Func<string, string> getFeedbackStringFunc;
          Func<string, int> getFeedbackIntFunc;
          Func<string, string> convertToHalfWidthFunc;
          Func<string, UniTask> translationFeedbackFunc;

          // Feedback helpers are bound to whichever feedback connection is in use, so the code
          // below is the same for Claude and ChatGPT.
          if (isUseClaudeFB) {
            requestFeedbackFunc = (text, list) => claudeConnectionFB.RequestFeedback(text, list);
            getAllFeedbackDataFunc = () => claudeConnectionFB.GetAllFeedbackData();
            getFeedbackStringFunc = claudeConnectionFB.GetFeedbackFetchKeyContentString;
            getFeedbackIntFunc = claudeConnectionFB.GetFeedbackFetchKeyContentint;
            convertToHalfWidthFunc = claudeConnectionFB.ConvertToHalfWidth;
            translationFeedbackFunc = (text) => claudeConnectionFB.TranslationFeedbackResponseForExternal(text);
          } else {
            requestFeedbackFunc = (text, list) => chatGPTConnectionFB.RequestFeedback(text, list);
            getAllFeedbackDataFunc = () => chatGPTConnectionFB.GetAllFeedbackData();
            getFeedbackStringFunc = chatGPTConnectionFB.GetFeedbackFetchKeyContentString;
            getFeedbackIntFunc = chatGPTConnectionFB.GetFeedbackFetchKeyContentint;
            convertToHalfWidthFunc = chatGPTConnectionFB.ConvertToHalfWidth;
            translationFeedbackFunc = (text) => chatGPTConnectionFB.TranslationFeedbackResponseForExternal(text, PlayData.Instance.GetTalkFeedbackLLMModel());
          }

          Func<string, UniTask<(ChatGPTConnection.ChatGPTReturnResponseModel, List<ChatGPTConnection.ChatGPTMessageModel>)>> RequestAsyncFunc;
          Func<bool> isNgWordCheckFunc;
          Func<string, bool> isNgWordCheckFuncWithStr;
          Func<string, bool> isNgWordCheckFuncWithJa;
          Func<int> getCountFunc;
          Func<int> getPartFunc;

          // Conversation helpers are bound the same way; each request passes the current history
          // and the feedback request function.
          if (isUseClaude) {
            RequestAsyncFunc = (text) => claudeConnection.RequestAsync(text, _messageList, requestFeedbackFunc);
            isNgWordCheckFunc = claudeConnection.IsNgWordCheck;
            isNgWordCheckFuncWithStr = claudeConnection.IsNgWordCheck;
            isNgWordCheckFuncWithJa = claudeConnection.IsJapaneseNgWordCheck;
            getCountFunc = () => claudeConnection.Count;
            getPartFunc = () => claudeConnection.Part;
          } else {
            RequestAsyncFunc = (text) => chatGPTConnection.RequestAsync(text, _messageList, requestFeedbackFunc);
            isNgWordCheckFunc = chatGPTConnection.IsNgWordCheck;
            isNgWordCheckFuncWithStr = chatGPTConnection.IsNgWordCheck;
            isNgWordCheckFuncWithJa = chatGPTConnection.IsJapaneseNgWordCheck;
            getCountFunc = () => chatGPTConnection.Count;
            getPartFunc = () => chatGPTConnection.Part;
          }

          // Text shown and logged for the player: a Japanese NG match blanks it, otherwise an
          // English NG match replaces it with dots, and clean text is kept as is. The model still
          // receives the raw recognition text.
          string prohibitedText = whisperJsonString;
          bool isNgWord = isNgWordCheckFuncWithStr(whisperJsonString);

          if (isNgWordCheckFuncWithJa(whisperJsonString)) {
            prohibitedText = "";
          } else if (isNgWord) {
            prohibitedText = "······";
          }
          Debug.Log("置換: " + prohibitedText);

          m_textControl.SetText(m_micEventCtrl.GetUnderTalkText(), prohibitedText);
        
          ScenarioData.ScenarioDetails details = new ScenarioData.ScenarioDetails();
          details.EnglishText = prohibitedText;
          details.Name = "Player";
          // The recording's Base64 form is kept with the log entry.
          details.convertingString = juliusResult.GetConvertWaveToBase64();
          Debug.LogWarning("CommandSend : User Text end");

          //ChatGPT送信直前に音素情報の埋め込み
          phonemeInfo.recognitionText = whisperJsonString;
          // Recognition text and order are filled just before the model request.
          phonemeInfo.speechOrder = speechOrderCount;

          //ChatGPTと会話
          (ChatGPTConnection.ChatGPTReturnResponseModel textResult, List<ChatGPTConnection.ChatGPTMessageModel> messageList) result =  await RequestAsyncFunc(whisperJsonString);
          // textResult is shared with CommandVoiceText, which speaks it and checks its final flag.
          textResult = result.textResult;
          _messageList = result.messageList;
          Debug.Log(textResult);
          Debug.LogWarning("CommandSend : ChatGPT end");

          int emotionIndex = 0;

          // Feedback entry for the log; it stays empty when feedback is off or the turn is NG, so
          // the advice added below then receives empty strings.
          ScenarioData.ScenarioDetails chatGptPoint = new ScenarioData.ScenarioDetails();

          //フィードバックをONにする際に実行する
          if(isFeedback )
          {
            Debug.Log("フィードバックを開始します");
            // Feedback data is read from the feedback connection after the request; null means no
            // feedback arrived, and the player line is logged without scores.
            if (getAllFeedbackDataFunc() != null) {
              // An NG turn gets no scores or translation, and the offset moves back two entries
              // for the player and AI lines this turn adds.
              if (isNgWordCheckFunc()) {
                details.isNGWord = true;
                this.m_ngwordContinuousNumber -= 2;
                AddLog(details);
              } else {
                string japanese = getFeedbackStringFunc("AI_JP");
                if (!isEndlesMode) {
                  // Writes the translation into the log entry at Count - 1 plus the NG offset:
                  // with no NG turns that is the last entry, and for the log [AI1, NG player, AI2]
                  // with offset -2 it is 3 - 1 - 2 = 0, AI1. Skipped in endless mode, where the
                  // log stays empty.
                  this.m_talkLogList[m_talkLogList.Count - 1 + this.m_ngwordContinuousNumber].JapaneseText = japanese;
                }
                this.m_ngwordContinuousNumber = 0;
                Debug.Log("AIの英文に日本語訳を追加");
                // The pending AI record from the previous turn gets the same translation before it
                // is stored after the feedback block.
                chatGPTAIPhonemeInfo.translationText = japanese;
                
                // 文法スコア
                details.grammarScore = getFeedbackIntFunc("SG");
                // Each turn adds at most 5 to the session grammar total even if the model returns
                // more, while the unclamped score stays on the log entry; the content score below
                // works the same way.
                PlayData.Instance.AITalk_SG_Score += details.grammarScore > 5 ? 5 : details.grammarScore;
                // 内容スコア
                details.contentScore = getFeedbackIntFunc("SC");
                PlayData.Instance.AITalk_SC_Score += details.contentScore > 5 ? 5 : details.contentScore;

                Debug.Log("ユーザーの得点を追加");

                // 星の数
                int totalScore = details.contentScore + details.grammarScore;
                // Stars from the combined score: 0 or less gives 0, 1–2 gives 1, 3–4 gives 2, 5–6
                // gives 3, 7–8 gives 4 and anything higher 5; for example SG 4 + SC 3 = 7 gives 4.
                emotionIndex =
                  totalScore <= 0 ?
                    0 :
                    totalScore <= 2 ?
                      1 :
                      totalScore <= 4 ?
                        2 :
                        totalScore <= 6 ?
                          3 :
                          totalScore <= 8 ?
                            4 : 5;

                // Debug builds also chart each turn's content and grammar scores.
                if(PlayData.Instance.isDebugBuild) {
                  //グラフ描画用のデータ生成
                  PlayData.Instance.DebugFeedBackLogList.Add((details.contentScore, details.grammarScore));
                  PlayData.Instance.FeedBackScoreLogLogUpdate();
                }
                // 和訳
                Regex regex = new Regex(@"(\[E\]|\[C\]|\[FB\]|\[CR\]|\[CR_JP\]|\[OE\]|\[OE_JP\])\s*");

                // Strips tag markers such as [E] or [OE_JP], with the whitespace after them, from
                // each feedback field.
                details.JapaneseText = regex.Replace(getFeedbackStringFunc("U_JP"), "");
                AddLog(details);

                // OE: おすすめ回答英文
                chatGptPoint.feedBackText = getFeedbackStringFunc("FB");
                chatGptPoint.pointEnglishText = regex.Replace(getFeedbackStringFunc("CR"), "");
                chatGptPoint.pointEnglishText = convertToHalfWidthFunc(chatGptPoint.pointEnglishText);

                chatGptPoint.pointJapaneseText = regex.Replace(getFeedbackStringFunc("CR_JP"), "");
                // Underscores are removed from the Japanese texts, while the English texts are
                // converted to half-width characters.
                chatGptPoint.pointJapaneseText = chatGptPoint.pointJapaneseText.Replace("_", "");

                chatGptPoint.adviseEnglishText = regex.Replace(getFeedbackStringFunc("OE"), "");
                chatGptPoint.adviseEnglishText = convertToHalfWidthFunc(chatGptPoint.adviseEnglishText);

                chatGptPoint.adviseJapaneseText = regex.Replace(getFeedbackStringFunc("OE_JP"), "");
                chatGptPoint.adviseJapaneseText = chatGptPoint.adviseJapaneseText.Replace("_", "");

                chatGptPoint.Name = "Feedback";

                Debug.Log("USER和訳:" + details.JapaneseText);
                Debug.Log("AI和訳:" + japanese);
                Debug.Log("星の数:" + emotionIndex);
                Debug.Log("SG結果:" + details.grammarScore);
                Debug.Log("SC結果:" + details.contentScore);
                Debug.Log("FB結果:" + chatGptPoint.feedBackText);
                Debug.Log("CR結果:" + chatGptPoint.pointEnglishText);
                Debug.Log("CRJP結果:" + chatGptPoint.pointJapaneseText);
                Debug.Log("OE結果:" + chatGptPoint.adviseEnglishText);
                Debug.Log("JP結果:" + chatGptPoint.adviseJapaneseText);
                // Log order for a scored turn is the player line, then the Feedback entry, then
                // the AI reply added further below.
                AddLog(chatGptPoint);
              }
            } else {
              Debug.Log("ユーザーデータをそのまま入れる");
              AddLog(details);
            }
          }
          else {
            Debug.Log("FB無しで追加");
            // Without feedback the NG flag is still set on the entry; the text already shown was
            // chosen above.
            details.isNGWord = isNgWordCheckFunc();
            AddLog(details);
          }

          // Stores the previous AI line's record now, so each AI record is added before the player
          // record that answers it.
          PlayData.Instance.AddChatGPTPhonemeInfo(chatGPTAIPhonemeInfo);
          
          // フィードバック情報の挿入
          phonemeInfo.translationText = details.JapaneseText;
          // The player record takes the translation, NG flag, star score and feedback text; with
          // feedback off the star score stays 0.
          phonemeInfo.isNgWord = details.isNGWord;
          phonemeInfo.sentenceScore = emotionIndex;
          phonemeInfo.sentenceText = chatGptPoint.feedBackText;

          //フィードバックのアドバイスを登録
          AddSentenceAIAdvice("文法・会話のポイント", chatGptPoint.pointEnglishText ?? "", chatGptPoint.pointJapaneseText ?? "",  details.grammarScore, 5, true);
          // Both advice entries use a maximum of 5, matching the per-turn cap on each score.
          AddSentenceAIAdvice("表現の幅を広げる", chatGptPoint.adviseEnglishText ?? "", chatGptPoint.adviseJapaneseText ?? "", details.contentScore, 5, false);

          //ここまでの情報を記録
          PlayData.Instance.AddChatGPTPhonemeInfo(phonemeInfo);
          speechOrderCount++;


          //AIの会話結果を一時保持する情報を取得
          chatGPTAIPhonemeInfo = new ChatGPTPhonemeInfo();
          // The new AI reply's record waits in chatGPTAIPhonemeInfo until the next turn adds its
          // translation; a final reply is stored at once, translated first when isFeedbackJp is
          // on.
          chatGPTAIPhonemeInfo.part = 1;
          chatGPTAIPhonemeInfo.recognitionText = textResult.text;
          chatGPTAIPhonemeInfo.speechOrder = speechOrderCount;
          //会話終了の場合
          if (textResult.isCheck)
          {
            if (isFeedbackJp)
            {
              await translationFeedbackFunc(textResult.text);
              chatGPTAIPhonemeInfo.translationText = getFeedbackStringFunc("AI_JP");
            }  
            PlayData.Instance.AddChatGPTPhonemeInfo(chatGPTAIPhonemeInfo);
          }
          speechOrderCount++;
          // The end flag goes into the backup, where a restore turns it into isEndCheck.
          var isTalkEnd = textResult.isCheck;

          //表情情報の作成
          addEmotionDetails(textResult.emotion);

          //AIの会話文を表示
          m_micEventCtrl.SpeekUpperTextClear();
          // addEmotionDetails has just queued Char with the emotion motion, Voice and Char F02W01,
          // which ExecuteCommand runs once this method clears sendEndFlag; the reply text is
          // displayed right away.
          m_textControl.SetText(m_micEventCtrl.GetSpeekerText(), PlayData.GetCharName(SetPlayCharName(PlayData.Instance.m_playCharacterID)));
          m_textControl.SetText(m_micEventCtrl.GetUpperTalkTextEn(), textResult.text);
          if (PlayData.Instance.isDebugBuild){
            m_textControl.SetText(m_micEventCtrl.GetEmotionText(), "emotion："+textResult.emotion.ToString());
          }
          //録音データをクリア
          JuliusManager.Instance.GetResult().ClearWaveFile();

          Debug.LogWarning("CommandSend : Live2D Text end");

          ScenarioData.ScenarioDetails aiDetails = new ScenarioData.ScenarioDetails();
          aiDetails.EnglishText = textResult.text;
          aiDetails.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
          // Only a final reply gets its Japanese text on the log entry here; earlier replies
          // receive theirs from the next turn's feedback.
          if (textResult.isCheck && isFeedbackJp) {
            aiDetails.JapaneseText = getFeedbackStringFunc("AI_JP");
          }

          AddLog(aiDetails);

          //バックアップ
          {
            var messageList = _messageList;
            var count = getCountFunc();
            var part = getPartFunc();
            // Backs up after every successful turn: messages, log, count, part, display names, the
            // end flag and the uuid, which Start reads back on the next launch of this item.
            PlayData.Instance.WriteBackUpData(messageList, m_talkLogList, count, part, PlayData.Instance.PlayGameInfo.smallItem.smallItemName,
              PlayData.Instance.m_playCharacterNameEn, isTalkEnd, PlayData.Instance.bookName, PlayData.Instance.unitName, 
              PlayData.Instance.charaIdList, PlayData.Instance.uuID);
          }
          // Releases the ExecuteCommand wait so the queued Char/Voice/Char steps run.
          sendEndFlag = false;
        } catch(TimeoutException timeoutException) {
          //リトライへ
          Debug.LogError("Error Message: " + timeoutException.Message);
          // A timeout shows the connection's retry popup and, once it returns, repeats the whole
          // turn including speech-to-text.
          if(isUseClaude) {
            await claudeConnection.ShowRetryPopupAsync();
          } else {
            await chatGPTConnection.ShowRetryPopupAsync();
          }
          continue;
        } catch(Exception exception) {
          Debug.Log("エラーに入りました");
          // isWait is never cleared, so this method polls every 100 ms until the popup's callback
          // loads the Boot scene; sendEndFlag stays set and the coroutine keeps waiting meanwhile.
          bool isWait = true;

          Debug.LogError("Error Message: " + exception.Message);
          PopupManager.ShowErrorPopup(
            "ネットワークの接続がうまくいきませんでした。" + Environment.NewLine + "接続の良い環境でお試しいただくか、" + Environment.NewLine + "少し時間をおいてお試しください。", () => {
              PopupManager.ReleasePopup();
              SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
            });
          if(PlayData.Instance.isDebugBuild){
            if (isUseClaude)
            {
              claudeConnection.DebugErrorTextOutput();
            } else
            {
              chatGPTConnection.DebugErrorTextOutput();
            }
          }
          //シーン遷移まで待機
          while(isWait) {
            await Task.Delay(100);
          }
        }
        // Reached only after a successful turn.
        break;
      }
    }




    /// <summary>
    /// Clears voicePlaying after the current voice's play time rounded up to whole seconds, so 3.2
    /// seconds waits 4; as an async void method it returns at once and the caller polls
    /// voicePlaying.
    /// </summary>
    public async void waitVoiceEnd(){
      Debug.Log("Wait Time : "+(int)Math.Ceiling(VoiceManager.GetPlayTime()));
      await UniTask.Delay(TimeSpan.FromSeconds((int)Math.Ceiling(VoiceManager.GetPlayTime())));
      voicePlaying = false;
      Debug.Log("Wait Time End");
    }
    /// <summary>
    /// Set true before playback and cleared by waitVoiceEnd; CommandVoiceText and
    /// CommandRepeatVoiceText both wait on it.
    /// </summary>
    public bool voicePlaying = false;

    /// <summary>
    /// Speaks textResult through the current character's AudioSource, waits for the voice length,
    /// then chooses the next step by appending commands.
    /// </summary>
    public virtual IEnumerator CommandVoiceText() {
      m_micEventCtrl.SetButtonInteractable(false);
      m_micEventCtrl.ChangeMicStatus(EnvisionAITalkButtonController.MicStatus.justawait);
      bool result = false;


      AudioSource characterObj = ModelManager.GetAudioSource(SetPlayCharName(PlayData.Instance.m_playCharacterID));
      voicePlaying = true;
      // The text passes through VoiceManager.RemoveDisallowedText before speech, and both language
      // branches below select the character name as the voice.
      string convertText = VoiceManager.RemoveDisallowedText(textResult.text);
      Debug.Log("convertText : "+convertText);
      string voiceFile = "";
      if(PlayData.Instance.m_japaneseConversation) {
        voiceFile = SetPlayCharName(PlayData.Instance.m_playCharacterID);

      } else {
        voiceFile = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      }
      //音声再生が完了したかを検知
      yield return VoiceManager.PlayVoice(voiceFile, convertText, characterObj, (bool res) => {
        result = res;
      });

      // PlayVoice has finished before its play time is read for the wait; result only chooses
      // which log line is written.
      waitVoiceEnd();
      do {
        yield return null;
      } while (voicePlaying);

      if (result == false) {
        //AzureTTSで音声を再生できませんでした。
        UnityEngine.Debug.Log("AzureTTSで音声を再生できませんでした。");
      }else{
        //AzureTTS音声再生完了
        UnityEngine.Debug.Log("AzureTTS 完了");
      }
      isCharTurn = false;
      // Outside endless mode a reply marked final, or a restored end flag, queues the closing
      // sequence and disables the mic; otherwise Record, Char F06M05 and Send are queued for the
      // next turn.
      if (isEndlesMode == false && (textResult.isCheck || isEndCheck)){
        //これ以上会話を続けずに会話を終了させる
        Debug.Log("会話カウントを超えました。");

        addEndDetail();

        m_micEventCtrl.setTestFlag(true);
        m_micEventCtrl.MicButtonSetValid(false);
      }
      else{
        addRecordDetails(false);
      }
      yield return null;
    }

    /// <summary>
    /// Disables the controller's buttons and hides the talk button.
    /// </summary>
    public void DeActiveButton()
    {
      m_micEventCtrl.EnvisionSetButtonInteractable(false);
      m_micEventCtrl.TalkButtonActive(false);
    }

    /// <summary>
    /// Replays textResult the same way as CommandVoiceText, but queues nothing afterwards and
    /// leaves the talk button disabled.
    /// </summary>
    public virtual IEnumerator CommandRepeatVoiceText() {
      Debug.LogWarning("RepeatVoiceTextを開始します。");
      m_micEventCtrl.EnvisionSetButtonInteractable(false);
      m_micEventCtrl.TalkButtonActive(false);
      bool result = false;

      AudioSource characterObj = ModelManager.GetAudioSource(SetPlayCharName(PlayData.Instance.m_playCharacterID));
      voicePlaying = true;
      string convertText = VoiceManager.RemoveDisallowedText(textResult.text);
      string voiceFile = "";


      if(PlayData.Instance.m_japaneseConversation) {

        voiceFile = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      } else {
        voiceFile = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      }

      yield return VoiceManager.PlayVoice(voiceFile, convertText, characterObj, (bool res) => {
        result = res;
      });

      waitVoiceEnd();
      do {
        yield return null;
      } while (voicePlaying);

      if (result == false) {
        //AzureTTSで音声を再生できませんでした。
        UnityEngine.Debug.Log("AzureTTSで音声を再生できませんでした。");
      }else{
        //AzureTTS音声再生完了
        UnityEngine.Debug.Log("AzureTTS 完了");
      }
      yield return null;
    }
    //会話終了処理
    public virtual IEnumerator CommandEnd() {

      // Stops the recognizer and hands studyEnd to PlayData before scoring.
      JuliusManager.Instance.Stop(false);
      
      PlayData.Instance.StudyEnd = studyEnd;
      
      if (!isEndlesMode)
      {
          //結果送信用のリクエストを作成
          var request = new WebApiManager.AiTalkGameEndApiRequest();
          // The request carries every phoneme record, the speech count, the allowed maximum and
          // the uuid.
          request.phoneameList = PlayData.Instance.GameResult.chatGPTPhonemeList;
          request.speechCount = PlayData.Instance.AITalk_SpeechCount;
          request.maxSpeech = PlayData.Instance.AITalk_MaxSpeech;
          request.uuid = PlayData.Instance.uuID;

          if (isFeedback) {
            // Starts as the raw sum of the per-turn scores.
            request.totalScore = PlayData.Instance.AITalk_SC_Score + PlayData.Instance.AITalk_SG_Score;

            // Share of the allowed turns the player used, in percent; for example 4 of 6 turns
            // gives 66.7.
            float speechRatio = (float)request.speechCount / (float)request.maxSpeech * 100;

            int totalScore = request.totalScore;
            // Score as a percentage of the 10 points a turn can earn; for example 28 points over 4
            // turns gives 28 * 100 / 40 = 70, and a total of 0 gives 0.
            float scoreRatio = totalScore > 0 ? (float)totalScore * 100 / (request.speechCount * 10) : 0;

            // Medal 4 is kept when fewer than 25% of the allowed turns were used.
            int evaluation = 4;

            // 比率に変換するため上限以上にならないように丸め込む
            request.totalScore = (int)Math.Floor(scoreRatio);

            // Caps the percentage at 100; scores restored from a backup are not clamped per turn,
            // so the ratio can go beyond it.
            if(request.totalScore > 100) {
              request.totalScore = 100;
            }

            Debug.LogWarning($"scoreRatio:{request.totalScore} speechRatio:{speechRatio} totalScore:{totalScore} speechCount:{request.speechCount} score_sc:{PlayData.Instance.AITalk_SC_Score} score_sg:{PlayData.Instance.AITalk_SG_Score}");

            // 話した回数が50%以上
            if(speechRatio >= 50) {
              // With at least half the turns used: 80% or more gives 1, 60% gives 2, 50% gives 3,
              // anything lower 5; with 25–50% of the turns: 25% or more gives 5, else 4. The
              // example above (66.7% of turns, score 70) gets medal 2.
              if (scoreRatio >= 80) {
                evaluation = 1;
              } else if(scoreRatio >= 60) {
                evaluation = 2;
              } else if (scoreRatio >= 50) {
                evaluation = 3;
              } else {
                evaluation = 5;
              }
            } else if (speechRatio >= 25) { // 話した回数が25%以上
              if (scoreRatio >= 25) {
                evaluation = 5;
              } else {
                evaluation = 4;
              }
            }
            request.medal = evaluation;
          } else {
            // FBが切られている場合はそもそも評価しない
            request.totalScore = 100;
            // With feedback off the result is a full score and medal 1.
            request.medal = 1;
          }

          if(request.phoneameList == null) {
            Debug.Log("音素データがありません");
          }
          bool isError = false;
          // Sends the result; only the error callback is recorded, and the backup is deleted only
          // when no error was reported, while uuID is cleared either way.
          yield return WebApiManager.Instance.AiTalkGameEnd(PlayData.Instance.isAffiliationID, PlayData.Instance.isTeachingMaterialsID, request,
            (WebApiManager.AiTalkGameEndResponse res, WebApiManager.ApiConnection apiRet) => {
            }, (WebApiManager.Error error) => {
              isError = true;
            });
          PlayData.Instance.uuID ="";
          if (!isError) {
            // バックアップの削除
            PlayData.Instance.DeleteBackUpData(PlayData.Instance.isAffiliationID, PlayData.Instance.isTeachingMaterialsID, PlayData.Instance.PlayGameInfo.smallItem.id);
          }
      }else{
        // Endless mode sends nothing, marks the stored end request with maxSpeech -1 and deletes
        // the backup.
        PlayData.Instance.AiTalkGameEndApiRequest.maxSpeech = -1;
        // バックアップの削除
        PlayData.Instance.DeleteBackUpData(PlayData.Instance.isAffiliationID, PlayData.Instance.isTeachingMaterialsID, PlayData.Instance.PlayGameInfo.smallItem.id);

      }

      //リソース解放
      yield return StartCoroutine(Release());

      // SetDummyStudyEnd and WaitJuliusClear are started without waiting; the scene loads after
      // the TTS usage counter call, which clears the local count on success.
      StartCoroutine(SetDummyStudyEnd());

      StartCoroutine(WaitJuliusClear());

      yield return WebApiManager.Instance.AzureTTSCounter((WebApiManager.AzureTTSCounterResponse res, WebApiManager.ApiConnection apiRet) => {
        AzureSpeechServiceManager.ClearCount();
      }, (WebApiManager.Error error) => {});


      SceneChanger.LoadScene(SceneChanger.Scene.ResultORG, SceneChanger.TransType.EnvisionTalkEnd);
    }

    /// <summary>
    /// Fixed 4-second pause used by the end sequence's Wait command.
    /// </summary>
    public IEnumerator CommandWait()
    {
      yield return new WaitForSeconds(4);
      waitFlag = false;
    }


    /// <summary>
    /// Gets the first AI line: a fresh session asks the model with no user text or history, a
    /// restored one reuses the English text of the last log entry. Both paths clear sendEndFlag; on
    /// an exception a popup returns to Boot and the flag stays set.
    /// </summary>
    public async void ChatGPTFirstConnection() {
      try {
        if (!_isRecovery) {// 復帰かどうか
          var result = isUseClaude ? await claudeConnection.RequestAsync(null, null, null) : await chatGPTConnection.RequestAsync(null, null, null);
          textResult = result.Item1;
          this._messageList = result.Item2;

          // The first AI record gets part 1 but no order or translation here; CommandSend adds the
          // translation and stores it in the next turn.
          chatGPTAIPhonemeInfo = new ChatGPTPhonemeInfo();
          chatGPTAIPhonemeInfo.part = 1;
          chatGPTAIPhonemeInfo.recognitionText = textResult.text;
        } else {
          // 最後の会話ログからtextResultに必要な情報を格納する
          var temp = this.m_talkLogList.Last();
          // Only the text is rebuilt; every other reply field keeps the value of a new
          // ChatGPTReturnResponseModel.
          textResult = new ChatGPTConnection.ChatGPTReturnResponseModel();
          textResult.text = temp.EnglishText;

          chatGPTAIPhonemeInfo = new ChatGPTPhonemeInfo();
          chatGPTAIPhonemeInfo.part = 1;
          chatGPTAIPhonemeInfo.recognitionText = temp.EnglishText;
          chatGPTAIPhonemeInfo.speechOrder = speechOrderCount;

          speechOrderCount++;
        }

        // 次の会話まで進める
        sendEndFlag = false;
      } catch(Exception e) {
        Debug.LogError("Error Message: " + e.Message);
        PopupManager.ShowErrorPopup(
          "ネットワークに接続できませんでした。",
          () => {
            PopupManager.ReleasePopup();
            SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
          });
        return;
      }
    }

    //AIの会話結果を表示する
    public IEnumerator ChatGPTResultView() {
      // Queues Char with the emotion motion, Voice and Char F02W01 for the first reply, shows it,
      // and logs it unless the session was restored, where the log already holds it.
      addEmotionDetails(textResult.emotion);

      //AIの会話文を表示
      m_micEventCtrl.SpeekUpperTextClear();
      m_textControl.SetText(m_micEventCtrl.GetSpeekerText(), PlayData.GetCharName(SetPlayCharName(PlayData.Instance.m_playCharacterID)));
      m_textControl.SetText(m_micEventCtrl.GetUpperTalkTextEn(), textResult.text);

      if (PlayData.Instance.isDebugBuild){
          m_textControl.SetText(m_micEventCtrl.GetEmotionText(), "emotion："+textResult.emotion.ToString());
      }
      if(!_isRecovery) {
        ScenarioData.ScenarioDetails userDetails = new ScenarioData.ScenarioDetails();
        userDetails.EnglishText = textResult.text;
        userDetails.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);

        AddLog(userDetails);
      }

      // Stop status covers the recognizer shutdown, and Play is set again afterwards.
      m_micEventCtrl.SetStatus(EnvisionAITalkButtonController.Status.Stop);
      yield return StopJulius();
      m_micEventCtrl.SetStatus(EnvisionAITalkButtonController.Status.Play);

      yield return null;
    }

    /// <summary>
    /// Sets talk evaluation and judgement to 1 and copies the middle item name from
    /// PlayData.StudyEnd, which after CommandEnd is this same studyEnd object.
    /// </summary>
    private IEnumerator SetDummyStudyEnd() {
      studyEnd.middleItemName = PlayData.Instance.StudyEnd.middleItemName;
      studyEnd.talkEval = 1;
      studyEnd.judgement = 1;
      yield return null;
    }

    /// <summary>
    /// Shows the quest end animation on top of Main and clears it once the animation stops playing.
    /// </summary>
    private IEnumerator QuestEndEffect() {
      var goodWork = ResourceAccessor.GetPrefab("root_quest_end_anim_layout_root", transform.Find("Main"));
      goodWork.transform.SetAsLastSibling();
      while(goodWork.GetComponent<QuestEndAnimation>().IsPlaying()) {
        yield return null;
      }
      ResourceAccessor.Clear("root_quest_end_anim_layout_root");
    }

    /// <summary>
    /// 会話終了後のリソース解放処理
    /// </summary>
    /// <returns></returns>
    public IEnumerator Release() {
      // Frees popups, all Live2D models, voice text files and the scenario bundle; CommandEnd and
      // Quit both run it before changing scene.
      PopupManager.ReleasePopup();

      Debug.Log("ポップアップ破棄完了");

      ModelManager.AllUnLoadLive2DModel();
      Debug.Log("Live2Dモデル破棄完了");

      VoiceText.EndVoiceTextFile();
      Debug.Log("VoiceText終了");
      
      DataManager.Instance.UnloadScenarioAssetBundle();
      Debug.Log("シナリオJsonのAssetBundleをUnload");

      yield return null;
    }

    /// <summary>
    /// Adds the entry to both this session's log and PlayData's shared log; in endless mode nothing
    /// is recorded, so translations and OpenLog see an empty list.
    /// </summary>
    protected void AddLog(ScenarioData.ScenarioDetails details) {
      if(!isEndlesMode){
        m_talkLogList.Add(details);
        PlayData.Instance.m_talkLogList.Add(details);
      }
    }

    #region シナリオ情報生成処理から移動
    //各シナリオコマンドの解析処理

    /// <summary>
    /// シナリオ情報抽出処理 : Background
    /// </summary>
    /// <returns></returns>
    private bool ExtractBackgroundInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // BackGround row: name;position.
      detail.Name = rowInfo[1];
      detail.Position = rowInfo[2];
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : Image
    /// </summary>
    /// <returns></returns>
    private bool ExtractImageInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // Image row: name;move;effect;position.
      detail.Name = rowInfo[1];
      detail.Move = rowInfo[2];
      detail.Effect = rowInfo[3];
      detail.Position = rowInfo[4];
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : Intro
    /// </summary>
    /// <returns></returns>
    private bool ExtractIntroInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // Intro row: text;wait flag, where only "1" means wait.
      detail.JapaneseText = rowInfo[1];
      detail.IsWait = rowInfo[2].Equals("1");
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : Char
    /// </summary>
    /// <returns></returns>
    private bool ExtractCharaInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo)
    {
      // Char row needs seven fields: name, motion, move, effect, position and the wait flag.
      detail.Name = rowInfo[1];
      detail.Motion = rowInfo[2];
      detail.Move = rowInfo[3];
      detail.Effect = rowInfo[4];
      detail.Position = rowInfo[5];
      detail.IsWait = rowInfo[6].Equals("1");
      return true;

    }
    /// <summary>
    /// シナリオ情報抽出処理 : Sentence
    /// </summary>
    /// <returns></returns>
    private bool ExtractSentenceInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // Sentence row needs seven fields; an eighth, when present, names the voice file.
      detail.Name = rowInfo[1];
      detail.JapaneseText = rowInfo[2];
      detail.EnglishText = rowInfo[3];
      detail.VoiceText = rowInfo[4];
      detail.JuliusText = rowInfo[5];
      detail.IsWait = rowInfo[6].Equals("1");
      if(rowInfo.Length >= 8) {//8列目に記載があればボイスファイルとして設定
        detail.VoiceFile = rowInfo[7];
      }
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : RandomSentence
    /// </summary>
    /// <returns></returns>
    private bool ExtractRondomSentenceInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // RandomSentence needs nine fields; the eighth must parse as a float or float.Parse throws,
      // and a tenth is an optional voice file.
      detail.Name = rowInfo[1];
      detail.JapaneseText = rowInfo[2];
      detail.EnglishText = rowInfo[3];
      detail.VoiceText = rowInfo[4];
      detail.JuliusText = rowInfo[5];
      detail.IsWait = rowInfo[6].Equals("1");
      detail.Percentage = float.Parse(rowInfo[7]);
      detail.Label = rowInfo[8];
      if(rowInfo.Length >= 10) {
        detail.VoiceFile = rowInfo[9];
      }
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : Label
    /// </summary>
    /// <returns></returns>
    private bool ExtractLabelInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      detail.Name = rowInfo[1];
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : Switch
    /// </summary>
    /// <returns></returns>
    private bool ExtractSwitchInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // Switch row needs ten fields, and an eleventh, when present, must be an integer speech ID.
      detail.Name = rowInfo[1];
      detail.IsHidden = rowInfo[2].Equals("1");
      detail.JapaneseText = rowInfo[3];
      detail.EnglishText = rowInfo[4];
      detail.VoiceText = rowInfo[5];
      detail.JuliusText = rowInfo[6];
      detail.Label = rowInfo[7];
      //会話のランダム表示対応
      detail.IsRandom = rowInfo[9].Equals("1");

      if(rowInfo.Length >= 11) {
        detail.speechID = int.Parse(rowInfo[10]);
      }
      // A non-numeric point becomes 0, and the string "-" additionally clears addSwitchCntFlag.
      if(!int.TryParse(rowInfo[8], out detail.Point)) {
        detail.Point = 0;

        if(rowInfo[8].Equals("-")) {
          detail.addSwitchCntFlag = false;
        }
      }
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : GoTo
    /// </summary>
    /// <returns></returns>
    private bool ExtractGoToInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // GoTo row: target label.
      detail.Label = rowInfo[1];
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : Effect
    /// </summary>
    /// <returns></returns>
    private bool ExtractEffectInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // Effect row: effect name;wait flag.
      detail.Effect = rowInfo[1];
      detail.IsWait = rowInfo[2].Equals("1");
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : Help
    /// </summary>
    /// <returns></returns>
    private bool ExtractHelpInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // Help row: name, expression, motion and move.
      detail.Name = rowInfo[1];
      detail.Expression = rowInfo[2];
      detail.Motion = rowInfo[3];
      detail.Move = rowInfo[4];
      return true;
    }
    /// <summary>
    /// シナリオ情報抽出処理 : HelpSentence
    /// </summary>
    /// <returns></returns>
    private bool ExtractHelpSentenceInfo(ref ScenarioData.ScenarioDetails detail, in string[] rowInfo) {
      // HelpSentence ignores any name in the row and uses the current character.
      detail.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      detail.JapaneseText = rowInfo[1];
      detail.IsWait = rowInfo[2].Equals("1");
      return true;
    }
    #endregion

    #region 新規取得メソッド生成

    /// <summary>
    /// Maps the model's emotion index to a motion name; 4 and any unlisted value, 0 included, share
    /// F01M01, and for example index 2 gives F01M02.
    /// </summary>
    private String getEmotionText(int emotionIndex){
        // 0:neutrality,1:interest,2:joy,3:surprise,4:acceptance,5:apprehension
        string charEmotion;
        switch(emotionIndex) {
          case 1:
            UnityEngine.Debug.Log("emotion : Interest");
            charEmotion = "F01M05";
            break;
          case 2:
            UnityEngine.Debug.Log("emotion : Joy");
            charEmotion = "F01M02";
            break;
          case 3:
            UnityEngine.Debug.Log("emotion : Surprise");
            charEmotion = "F01M06";
            break;
          case 4:
            UnityEngine.Debug.Log("emotion : Acceptance");
            charEmotion = "F01M01";
            break;
          case 5:
            UnityEngine.Debug.Log("emotion : Apprehension");
            charEmotion = "F01M09";
            break;
          default:
            UnityEngine.Debug.Log("emotion : Default");
            charEmotion = "F01M01";
            break;
      }

      return charEmotion;
    }
    #endregion

    #region JuliusManager
    /// <summary>
    /// Coroutine form of StartJulius: starts recognition and the level meter, then yields one
    /// frame.
    /// </summary>
    public IEnumerator startJulius() {
      JuliusManager.Instance.StartJulius(false);
      StartCoroutine(m_micEventCtrl.MetaerGage());
      UnityEngine.Debug.Log("-- 音声入力受付開始 --");
      yield return null;
    }
    /// <summary>
    /// Stops the recognizer only while it is starting or recognizing, disables the EventSystem so
    /// no touch arrives during the stop, and waits for the Initialize state before re-enabling
    /// input; in any other state it just yields one frame.
    /// </summary>
    public IEnumerator StopJulius() {
      if(JuliusManager.GetStatus() == JuliusManager.Status.Start || JuliusManager.GetStatus() == JuliusManager.Status.Recognition) {
        // 停止処理が終わるまで、タッチを無効にする
        m_eventSystem.enabled = false;
        UnityEngine.Debug.Log("■ Juliusを停止 ■");

        JuliusManager.Instance.Stop(false);

        while(JuliusManager.GetStatus() != JuliusManager.Status.Initialize) {
          yield return null;
        }
        m_eventSystem.enabled = true;
      }
      yield return null;
    }
    #endregion

    /// <summary>
    /// クエストログ起動用処理
    /// </summary>
    /// <returns></returns>
    public IEnumerator OpenLog() {
      Debug.LogWarning("start OpenLog");

      // Opens the conversation log on top of Main with this session's log and waits until that
      // object is destroyed (Unity's null check), then clears the prefab after 0.5 seconds.
      var logObj = ResourceAccessor.GetPrefab("root_envision_quest_conv_log_layout_root", transform.Find("Main"));
      logObj.transform.SetAsLastSibling();
      logObj.transform.localPosition = new Vector3(0f, 0f, 0f);
      logObj.transform.localScale = new Vector3(1f, 1f, 1f);

      Debug.LogWarning("OpenLog : SetTexture");

      Debug.LogWarning("OpenLog : SetLogList");
      logObj.GetComponent<EnvisionLogControl>().SetLogList(m_talkLogList);

      while(logObj != null) {
        yield return null;
      }

      Debug.LogWarning("OpenLog : wait End");

      yield return new WaitForSeconds(0.5f);
      ResourceAccessor.Clear("root_envision_quest_conv_log_layout_root");
    }

    /// <summary>
    /// Puts the controller in Stop and stops recognition; Resume reverses this.
    /// </summary>
    public IEnumerator Pause(bool isPlaySE = true) {
      m_micEventCtrl.SetStatus(EnvisionAITalkButtonController.Status.Stop);

      yield return StopJulius();

      if (isPlaySE) {
        SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect);
      }
    }

    /// <summary>
    /// Starts recognition and the level meter without waiting.
    /// </summary>
    public void StartJulius() {
      JuliusManager.Instance.StartJulius(false);
      StartCoroutine(m_micEventCtrl.MetaerGage());
      Debug.Log("-- 音声入力受付開始 --");
    }

    /// <summary>
    /// クエストログから復帰する処理
    /// </summary>
    public void Resume() {
      Debug.Log("Resumeで復帰");

      // Resets the controller's status, then restores Speak and restarts automatic recognition
      // only when the scenario is paused inside a Record step; in push-to-talk mode the mic is set
      // back to push with the reset flag.
      m_micEventCtrl.SetStatus();

      // マイクボタンの状態を戻す
      if("Record".ToLower().Equals(m_scenarioDetails.Command.ToLower())) {
        m_micEventCtrl.SetStatus(EnvisionAITalkButtonController.Status.Speak);
      }

      if(PlayData.Instance.isVoiceRecognitionSwitchingEnabled) {
        if("Record".ToLower().Equals(m_scenarioDetails.Command.ToLower())){
          StartJulius();
        }
      } else {
        m_micEventCtrl.ChangeMicStatus(EnvisionAITalkButtonController.MicStatus.push, true);
      }
    }

    /// <summary>
    /// シナリオ情報に録音シナリオを追加する
    /// </summary>
    /// <param name="isOnceMore">isOnceMore : trueの場合はキャラのモーション変更を追加しません。</param>
    private void addRecordDetails(bool isOnceMore = false) {
      // Queues Record, then Char F06M05 for the current character unless isOnceMore, then Send.
      ScenarioData.ScenarioDetails details = new ScenarioData.ScenarioDetails();
      details.Command = "Record";
      m_scenarioData.ScenarioList.Add(details);

      if(!isOnceMore) {
        details = new ScenarioData.ScenarioDetails();
        details.Command = "Char";
        details.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
        details.Motion = "F06M05";
        details.Move = "";
        details.Effect = "";
        details.Position = "";
        details.IsWait = false;
        m_scenarioData.ScenarioList.Add(details);
      }

      details = new ScenarioData.ScenarioDetails();
      details.Command = "Send";
      m_scenarioData.ScenarioList.Add(details);
    }

    /// <summary>
    /// 音声認識結果が空だった時にコールするやつ
    /// </summary>
    private void addRetryRecordDetails() {
      // Queues Char F02W01, Record, Char F06M05 and Send for the current character, and clears
      // sendEndFlag.
      ScenarioData.ScenarioDetails details = new ScenarioData.ScenarioDetails();
      details.Command = "Char";
      details.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      details.Motion = "F02W01";
      details.Move = "";
      details.Effect = "";
      details.Position = "";
      details.IsWait = false;
      m_scenarioData.ScenarioList.Add(details);

      details = new ScenarioData.ScenarioDetails();
      details.Command = "Record";
      m_scenarioData.ScenarioList.Add(details);

      details = new ScenarioData.ScenarioDetails();
      details.Command = "Char";
      details.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      details.Motion = "F06M05";
      details.Move = "";
      details.Effect = "";
      details.Position = "";
      details.IsWait = false;
      m_scenarioData.ScenarioList.Add(details);

      details = new ScenarioData.ScenarioDetails();
      details.Command = "Send";
      m_scenarioData.ScenarioList.Add(details);
      sendEndFlag = false;
    }
    /// <summary>
    /// Queues the emotion motion from getEmotionText, the Voice command that speaks textResult, and
    /// Char F02W01; every Char step has an empty Move, so CommandChar only changes the motion.
    /// </summary>
    private void addEmotionDetails(int emotionIndex) {
      ScenarioData.ScenarioDetails details = new ScenarioData.ScenarioDetails();
      details = new ScenarioData.ScenarioDetails();
      details.Command = "Char";
      details.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      details.Motion = getEmotionText(emotionIndex);
      details.Move = "";
      details.Effect = "";
      details.Position = "";
      details.IsWait = false;
      m_scenarioData.ScenarioList.Add(details);

      details = new ScenarioData.ScenarioDetails();
      details.Command = "Voice";
      m_scenarioData.ScenarioList.Add(details);

      details = new ScenarioData.ScenarioDetails();
      details.Command = "Char";
      details.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      details.Motion = "F02W01";
      details.Move = "";
      details.Effect = "";
      details.Position = "";
      details.IsWait = false;
      m_scenarioData.ScenarioList.Add(details);
    }

    /// <summary>
    /// Queues the closing sequence: Char F02M03 waiting for its motion, the 4-second Wait, Char
    /// F02W01, and End.
    /// </summary>
    private void addEndDetail() {
      ScenarioData.ScenarioDetails details = new ScenarioData.ScenarioDetails();
      details = new ScenarioData.ScenarioDetails();
      details.Command = "Char";
      details.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      details.Motion = "F02M03";
      details.Move = "";
      details.Effect = "";
      details.Position = "";
      details.IsWait = true;
      m_scenarioData.ScenarioList.Add(details);
      details = new ScenarioData.ScenarioDetails();
      details.Command = "Wait";
      m_scenarioData.ScenarioList.Add(details);

      details = new ScenarioData.ScenarioDetails();
      details.Command = "Char";
      details.Name = SetPlayCharName(PlayData.Instance.m_playCharacterID);
      details.Motion = "F02W01";
      details.Move = "";
      details.Effect = "";
      details.Position = "";
      details.IsWait = false;
      m_scenarioData.ScenarioList.Add(details);

      details = new ScenarioData.ScenarioDetails();
      details.Command = "End";
      m_scenarioData.ScenarioList.Add(details);
    }

    public bool IsPopupExist()
    {
      return PopupManager.IsExistPopUp()||ResourceAccessor.Exist("root_quest_conv_log_layout_root");
    }

    public void QuitQuest() {
      StartCoroutine(Quit());
    }

    /// <summary>
    /// Leaves without scoring: stops recognition, releases resources, sets PlayData's page flags
    /// and loads Home; unlike CommandEnd it sends no result and keeps the backup.
    /// </summary>
    private IEnumerator Quit() {
      JuliusManager.Instance.Stop(false);

      yield return StartCoroutine(Release());

      StartCoroutine(SetDummyStudyEnd());
      yield return null;

      PlayData.Instance.isPageTop = PlayData.Category.Non;
      PlayData.Instance.isPageTopORG = true;

      SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
    }

    /// <summary>
    /// シナリオ会話のキャラ名取得
    /// </summary>
    /// <param name="charID"></param>
    /// <returns></returns>
    public string SetPlayCharName(int charID) {
      // Maps PlayData's character ID to the model and log name used throughout the conversation;
      // an ID outside 1–14 gives an empty string, and for example 9 gives EmmyTeacher.
      const int ALICE = 1;
      const int EMMY = 2;
      const int RALPH = 3;
      const int LINDSEY = 4;
      const int DANIEL = 5;
      const int ALICE_UNIFORM = 6;
      const int LINDSEY_CASUAL = 7;
      const int TED = 8;
      const int EMMY_TEACHER = 9;
      const int ALICE_SUIT = 10;
      const int EMMY_SCARF = 11;
      const int ALICE_SCARF = 12;
      const int JOHN = 13;
      const int GEPPETTO = 14;

      string str;
      switch(charID) {
        case ALICE:
          str = "Alicia";
          break;
        case EMMY:
          str = "Emmy";
          break;
        case RALPH:
          str = "Ralph";
          break;
        case LINDSEY:
          str = "Lindsey";
          break;
        case DANIEL:
          str = "Daniel";
          break;
        case ALICE_UNIFORM:
          str = "AliciaUniform";
          break;
        case LINDSEY_CASUAL:
          str = "LindseyCasual";
          break;
        case TED:
          str = "Ted";
          break;
        case EMMY_TEACHER:
          str = "EmmyTeacher";
          break;
        case ALICE_SUIT:
          str = "AliciaSuit";
          break;
        case EMMY_SCARF:
          str = "EmmyScarf";
          break;
        case ALICE_SCARF:
          str = "AliciaScarf";
          break;
        case JOHN:
          str = "John";
          break;
        case GEPPETTO:
          str = "Geppetto";
          break;
        default:
          str = "";
          break;
      }
      return str;
    }


    /// <summary>
    /// Requests disposal of the recognizer and polls each frame until it reports Disposed.
    /// </summary>
    public IEnumerator WaitJuliusClear() {
      JuliusManager.Instance.Clear();

      while(JuliusManager.GetStatus() != JuliusManager.Status.Disposed) {
        yield return null;
      }
      Debug.Log("Julius解放完了");
    }

    /// <summary>
    /// Lower-cased command of the step now running.
    /// </summary>
    public string GetScenarioCommand() {
      return m_scenarioDetails.Command.ToLower();
    }

    public bool IsEndlesMode() {
      return isEndlesMode;
    }

    /// <summary>
    /// フィードバックのアドバイスを音素情報に追加する
    /// </summary>
    private void AddSentenceAIAdvice(string title, string englishText, string japaneseText, int point, int maxPoint, bool isGrammar) {
      // Adds one advice entry to the current player record, putting the point into the grammar or
      // content fields according to isGrammar; CommandSend calls it before storing that record.
      SentenceAIAdvice advice = new SentenceAIAdvice() {
        adviceTitle = title,
        adviceEnglishText = englishText,
        adviceJapaneseText = japaneseText
      };
      if(isGrammar) {
        advice.grammarPoint = point;
        advice.grammarMaxPoint = maxPoint;
      } else {
        advice.contentPoint = point;
        advice.contentMaxPoint = maxPoint;
      }
      phonemeInfo.SentenceAIAdvicesList.Add(advice);
    }

    /// <summary>
    /// First prompt stage and closing question from the prompt JSON.
    /// </summary>
    [Serializable]
    public class First {
      public string prompt;
      public string last_question;
    }

    /// <summary>
    /// Second prompt stage and max_count, kept as a string because Start strips commas from its
    /// line and parses it with int.Parse; -1 selects endless mode.
    /// </summary>
    [Serializable]
    public class Second {
      public string prompt;
      public string max_count;
    }

    /// <summary>
    /// Shape of the conversation prompt JSON; JsonUtility leaves logit_bias unfilled, so Start
    /// parses it by hand, and speech_size and language keep -1 and en when absent.
    /// </summary>
    [Serializable]
    public class LoadData {
      public string defaultCharacter;
      public First first;
      public Second second;
      public Dictionary<int, int> logit_bias;
      public float temperature;
      public string model = "";
      public int speech_size = -1;
      public string language = "en";
    }

    /// <summary>
    /// Feedback and translation prompt JSON; a temperature of -1 marks a missing value that Start
    /// replaces with 1.
    /// </summary>
    [Serializable]
    public class FeedbackPrompt {
      public string system_prompt;
      public string user_prompt;
      public float temperature = -1f;
    }

    /// <summary>
    /// Transcription JSON: the prompt for speech-to-text and the replacement phrases used when it
    /// comes back as the result.
    /// </summary>
    [Serializable]
    public class TranscriptionPrompt {
      public List<string> user_speech;
      public string prompt = "";
    }

    /// <summary>
    /// NG word JSON read with Newtonsoft.Json in Start.
    /// </summary>
    [Serializable]
    public class ForbiddenWord {
      public List<string> forbidden_word;
    }

    /// <summary>
    /// Bedrock region list; each region lists model IDs with a prefix, matched in Start against
    /// PlayData's region and model settings.
    /// </summary>
    [SerializeField]
    public class BedrockClaude {
      public RegionAndModels[] amazon_bedrock_claude;
    }

    [Serializable]
    public class RegionAndModels {
      public Models[] models;
      public string region = "";
    }

    [Serializable]
    public class Models {
      public string prefix = "";
      public string model_id = "";
    }

    /// <summary>
    /// Scenario state values held in m_scenarioStatus and the related status fields.
    /// </summary>
    public enum Status {
      Ready = 0,
      Play = 1,
      Recording = 2,
      Stop = 3,
      Speak = 4,
      End = 5,
    }

    /// <summary>
    /// Selects which texture loader CreateTextureObject uses.
    /// </summary>
    private enum TextureObjectType {
      BackGround = 0,
      Image = 1,
    }
  }
}
