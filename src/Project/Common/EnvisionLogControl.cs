/*
 * Builds a scrollable conversation log out of scenario entries and lets the user replay each
 * line's voice. SetLogList stores the entries and starts PreviewLog. PreviewLog calls
 * CreateHistory once per entry, in list order, then scrolls to the newest panel. CreateHistory
 * instantiates a panel prefab, decides whether the entry is narration, player, AI-talk feedback or
 * an NPC line, hides the unused sections, fills the Text children and, in Envision mode, wires the
 * panel's buttons to ExamplePlayButton_OnClick. The fields isCharIcon, buttomSprite and
 * isInitialized carry state from one CreateHistory call to the next, so the order of entries
 * changes how later panels look.
 */
using System.Collections;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;
using Newtonsoft.Json;
using OpenCVForUnity.CoreModule;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using System.Runtime.InteropServices;
using System;
using Microsoft.CognitiveServices.Speech;
using Project;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using Button = UnityEngine.UI.Button;
using Debug = UnityEngine.Debug;
using Project.Common;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Rendering;
using static Project.Common.WebApiManager;

namespace Project.Common
{ 
    /// <summary>
    /// Needs an AudioSource on the same GameObject: both LogCloseButton_OnClick and log playback
    /// fetch it with GetComponent&lt;AudioSource&gt;().
    /// </summary>
    public class EnvisionLogControl : MonoBehaviour
    {
        /// <summary>
        /// キャラクター名一覧
        /// </summary>
        private enum CharIndex
        {
            /// <summary>
            /// Each value is used as an index into m_CharIcons, so the inspector sprite list must
            /// follow this order: Alicia at 0, then Emmy, Ralph, Lindsey, LindseyCasual, Ted, John
            /// and Gett, with Daniel at 8.
            /// </summary>
            Alicia,
            Emmy,
            Ralph,
            Lindsey,
            LindseyCasual,
            Ted,
            John,
            Gett,
            Daniel
        }

        /// <summary>
        /// Start attaches LogCloseButton_OnClick to this button, which destroys the whole log.
        /// </summary>
        [SerializeField]
        private Button m_envCloseButton;
        private Button m_envExamplePlayButton;
        [SerializeField]
        private GameObject m_ParentContent;
        [SerializeField]
        private GameObject m_HistoryNode;
        [SerializeField]
        private GameObject m_AITalkHistoryNode;
        [SerializeField]
        private List<Sprite> m_CharIcons;
        [SerializeField]
        private List<Sprite> _evaluationImage;
        [SerializeField]
        private List<Sprite> _scoreStarimage;
        [SerializeField]
        private GameObject _WarningText;
        private bool isBreak;
        /// <summary>
        /// Found by Start among the parent's children. It can be null, which
        /// ExamplePlayButton_OnClick checks for before disabling the talk button.
        /// </summary>
        protected EnvisionAITalkButtonController m_micEventCtrl;
        private IEnumerator m_ExampleCoroutine;
        private AudioSource voiceAudio;
        /// <summary>
        /// Carries over between panels. It becomes true after a non-AI NPC panel in Envision mode
        /// whose Japanese text is exactly "". It is reset by player entries, feedback entries and
        /// NPC panels that have Japanese text. While it is true, the next panel hides its face
        /// icon, flips its top bubble and uses a 580-wide English text.
        /// </summary>
        private bool isCharIcon;
        /// <summary>
        /// Bottom bubble sprite taken from the first panel of a run of compact NPC panels and
        /// reused as the top sprite of the panels that follow it.
        /// </summary>
        private Sprite buttomSprite;
        [SerializeField]
        private GameObject _sentenceLineObj;
        /// <summary>
        /// Makes the score and evaluation-image setup run only once per player panel. It is cleared
        /// when a player entry starts and set after the first Text child is handled.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Child object names looked up in the panel prefabs. Most lookups use exact matches, but
        /// the hiding loop in the feedback branch matches Point, ADV, SentenceFB, FB and Feedback
        /// as case-insensitive substrings.
        /// </summary>
        private const string NODE_NPC_OBJ_NAME = "Npc";
        private const string NODE_PLAYER_OBJ_NAME = "Player";
        private const string NODE_MONOLOGUE_OBJ_NAME = "Monologue";
        private const string NODE_FACE_IMAGE_OBJ_NAME = "FaceImage";
        private const string NODE_CHAR_NAME_OBJ_NAME = "CharName";
        private const string NODE_SENTENCE_OBJ_NAME = "Sentence";
        private const string NODE_SENTENCE_EN_OBJ_NAME = "SentenceEN";
        private const string NODE_SENTENCE_JP_OBJ_NAME = "SentenceJP";
        private const string NODE_SENTENCE_ALL_OBJ_NAME = "SentenceAll";
        private const string NODE_BUTTON_VOICE_OBJ_NAME = "voiceIcon";
        private const string NODE_FEEDBACK_OBJ_NAME = "Feedback";
        private const string NODE_SENTENCE_FEEDBACK_OBJ_NAME = "SentenceFB";
        private const string NODE_SENTENCE_POINT_EN_OBJ_NAME = "SentencePointEN";
        private const string NODE_SENTENCE_POINT_JP_OBJ_NAME = "SentencePointJP";
        private const string NODE_SENTENCE_ADVISE_EN_OBJ_NAME = "SentenceADVEN";
        private const string NODE_SENTENCE_ADVISE_JP_OBJ_NAME = "SentenceADVJP";
        private const string NODE_POINT_OBJS_NAME = "Point";
        private const string NODE_ADVISE_OBJS_NAME = "ADV";
        private const string NODE_EVALUATION_IMAGE_OBJ_NAME = "EvaluationImage";
        private const string NODE_SCORESTAR_IMAGE_OBJ_NAME = "ScoreStarImage";
        private const string NODE_SENTENCE_POINT_LINE_OBJ_NAME = "SentencePointLine";
        private const string NODE_SENTENCE_ADVISE_LINE_OBJ_NAME = "SentenceADVLine";
        private const string NODE_Point_VOICE_BUTTON_OBJ_NAME = "PointVoiceIcon";
        private const string NODE_ADVISE_VOICE_BUTTON_OBJ_NAME = "ADVVoiceIcon";
        private const string NODE_CHILDREN_IMAGE_OBJ_NAME = "ChildrenImage";
        private const string NODE_TOTAL_SCORE_TEXT_OBJ_NAME = "TotalScoreText";
        private const string NODE_GRAMMAR_SCORE_TEXT_OBJ_NAME = "GrammarScoreText";
        private const string NODE_CONTENT_SCORE_TEXT_OBJ_NAME = "ContentScoreText";

        /// <summary>
        /// Written by StartLoadRecordingFile and read after that coroutine finishes. It stays null
        /// when the load fails.
        /// </summary>
        private AudioClip m_recordingAudioClip;

        /// <summary>
        /// Tint applied to the top, center and buttom bubble images of compact NPC panels.
        /// </summary>
        private Color _charSentenceColor = new Color(0.9f, 0.9f, 0.9f, 1f);
        
        private void Start()
        {
            // Only AI-talk sessions with feedback turned on show the warning.
            var _isWarning = PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.AITALK && PlayData.Instance.IsTalkFeedBack;
            _WarningText.gameObject.SetActive(_isWarning);
            
            
            // Searches every child of the parent, including this object's siblings, and keeps the
            // first controller it finds, or null if there is none.
            m_micEventCtrl = transform.parent.GetComponentInChildren<EnvisionAITalkButtonController>();
            //戻るボタンにイベント設定
            m_envCloseButton.onClick.AddListener(LogCloseButton_OnClick);
            
            //ログリストにレイアウトを付与
            var verticalLayout = m_ParentContent.gameObject.AddComponent<VerticalLayoutGroup>();
            // The layout only positions the children and keeps each panel's prefab size. It leaves
            // 48 px below the last panel and 16 px between panels.
            verticalLayout.childControlWidth = false;
            verticalLayout.childControlHeight = false;
            verticalLayout.childForceExpandWidth = false;
            verticalLayout.childForceExpandHeight = false;
            verticalLayout.padding.bottom = 48;
            verticalLayout.spacing = 16;
            //ログリストにサイズフィッターを付与
            var contentSizeFitter = m_ParentContent.gameObject.AddComponent<ContentSizeFitter>();
            // Preferred-size fitting makes the content as tall as all its panels combined, which
            // is what lets the ScrollRect scroll.
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
            
        /// <summary>
        /// インスタンスを一度作っているが、別のページからもログを参照したいとき用
        /// </summary>
        /// <param name="list"></param>
        public void SetLogList(List<ScenarioData.ScenarioDetails> list)
        {
            //初期化
            m_talkLogList.Clear();
            //リストに追加
            m_talkLogList.AddRange(list);
            
            // Clear and AddRange replace the stored entries, but panels already under
            // m_ParentContent are not removed, so each call adds a full new set of panels after
            // the existing ones.
            Debug.LogWarning("SetLogList : SetLogList");
            
            //会話ログ生成
            StartCoroutine(PreviewLog());
        }
        
        /// <summary>
        /// Entries in display order. The order matters because CreateHistory passes isCharIcon and
        /// buttomSprite from one panel to the next.
        /// </summary>
        private List<ScenarioData.ScenarioDetails> m_talkLogList = new List<ScenarioData.ScenarioDetails>();
        
        /// <summary>
        /// ログのリストを取得し、履歴を表示する
        /// </summary>
        /// <returns></returns>
        private IEnumerator PreviewLog()
        {
            // Every panel is created within a single frame. The one-frame wait lets the layout
            // group and size fitter compute the final height, and only then is the position set to
            // 0, the bottom, so the newest entry is visible. The lookup assumes the hierarchy is
            // content, then viewport, then ScrollRect.
            Debug.LogWarning("PreviewLog : CreateHistory");
            //招待された発話リストからリストを一つずつ引き出す作業
            foreach (var details in m_talkLogList)
            {
                //ログ生成
                CreateHistory(details);
            }
            //一フレーム待つ
            yield return null;

            //末尾に移動
            m_ParentContent.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
        }
            
        /// <summary>
        /// 会話ログのパネルを生成する
        /// </summary>
        private void CreateHistory(ScenarioData.ScenarioDetails details)
        {
            // An entry's Name picks the branch. An empty name is narration and keeps only
            // Monologue. "Player" is the player. "Feedback" is feedback, but only in AI talk; in
            // other modes it is treated as an NPC. Any other name is an NPC.
            GameObject obj;
            var _isAITalk = PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.AITALK;
            if(_isAITalk)
                obj = Instantiate(m_AITalkHistoryNode);
            else
                obj = Instantiate(m_HistoryNode);
                
            // SetParent keeps world values by default, so the local scale is set back to 1
            // straight away to undo any scaling inherited from the canvas.
            obj.transform.SetParent(m_ParentContent.transform);
            //現状、canvasの画面に表示されるので、大きさの調整はしません
            obj.transform.localScale = new Vector3(1,1,1);
            // These three flags choose which branch of the Text loop below fills the panel.
            var helpSentence = false;
            var isPlayer = false;
            var isFeedBack = false;
            // AI talk and any other unlisted case get -1, which means no font parameters are
            // applied further down.
            var fontCtr = 0;
            switch(PlayData.Instance.PlayGameInfo.isOrgCase)
            {
                case OrganizationLessonListResponse.ContentCase.INTRODUCTION:
                    fontCtr = Font_Ctr.FNSC_INTRODUCTION;
                    break;
                case OrganizationLessonListResponse.ContentCase.ROLEPLAYING:
                    fontCtr = Font_Ctr.FNSC_ROLE_PLAYING;
                    break;
                case OrganizationLessonListResponse.ContentCase.INTERVIEW:
                    fontCtr = Font_Ctr.FNSC_INTERVIEW;
                    break;
                default:
                    fontCtr = -1;
                    break;
            }
            string charName;
            // Narration hides both the speaker sections, and charName is left unassigned here.
            if(String.IsNullOrEmpty(details.Name))
            {
                obj.transform.Find(NODE_NPC_OBJ_NAME).gameObject.SetActive(false);
                obj.transform.Find(NODE_PLAYER_OBJ_NAME).gameObject.SetActive(false);
            }
            else if(NODE_PLAYER_OBJ_NAME.Equals(details.Name))
            {
                // A new player panel clears isInitialized so that the star and score block runs
                // once for it, and it breaks any run of compact NPC panels.
                isPlayer = true;
                isInitialized = false;
                if(isCharIcon){
                    isCharIcon = false;
                }
                obj.transform.Find(NODE_NPC_OBJ_NAME).gameObject.SetActive(false);
                obj.transform.Find(NODE_MONOLOGUE_OBJ_NAME).gameObject.SetActive(false);
                if(_isAITalk)
                {
                        obj.transform.Find(NODE_FEEDBACK_OBJ_NAME).gameObject.SetActive(false);
                }
            }
            else if(NODE_FEEDBACK_OBJ_NAME.Equals(details.Name) && _isAITalk)
            {
                // Feedback panels hide every speaker section and keep only the Feedback section.
                // Their texts are filled from the five feedback fields.
                isPlayer = false;
                isFeedBack = true;
                if (isCharIcon)
                {
                    isCharIcon = false;
                }
                obj.transform.Find(NODE_PLAYER_OBJ_NAME).gameObject.SetActive(false);
                obj.transform.Find(NODE_NPC_OBJ_NAME).gameObject.SetActive(false);
                obj.transform.Find(NODE_MONOLOGUE_OBJ_NAME).gameObject.SetActive(false);
            }
            else
            {
                // NPC panel. It shows the face icon and, in AI talk, hides the Feedback section.
                isPlayer = false;
                obj.transform.Find(NODE_PLAYER_OBJ_NAME).gameObject.SetActive(false);
                obj.transform.Find(NODE_MONOLOGUE_OBJ_NAME).gameObject.SetActive(false);
                if(_isAITalk)
                {
                    obj.transform.Find(NODE_FEEDBACK_OBJ_NAME).gameObject.SetActive(false);
                }
                //キャラクターの画像を設置
                var result = obj.GetComponentsInChildren<Image>().Where(x => x.name.Equals(NODE_FACE_IMAGE_OBJ_NAME)).ToArray();
                //アバターアイコンを設定なしも分類
                charName = PlayData.GetCharName(details.Name);
                // Picks the icon from the display name. "Geppetto" maps to Gett, and any name not
                // listed falls back to Emmy's icon. Using result[0] requires an active Image named
                // FaceImage somewhere in the panel.
                switch(charName){
                    case "Alicia":
                        result[0].sprite = m_CharIcons[(int)CharIndex.Alicia];
                        break;
                    case "Ralph":
                        result[0].sprite = m_CharIcons[(int)CharIndex.Ralph];
                        break;
                    case "Lindsey":
                        // The casual Lindsey icon depends on the character currently being played,
                        // not on the entry itself.
                        if(PlayData.Instance.m_playCharacterNameEn == "LindseyCasual"){
                            result[0].sprite = m_CharIcons[(int)CharIndex.LindseyCasual];
                        }else{
                            result[0].sprite = m_CharIcons[(int)CharIndex.Lindsey];
                        }
                        break;
                    case "Ted":
                        result[0].sprite = m_CharIcons[(int)CharIndex.Ted];
                        break;
                    case "Emmy":
                        result[0].sprite = m_CharIcons[(int)CharIndex.Emmy];
                        break;
                    case "John":
                        result[0].sprite = m_CharIcons[(int)CharIndex.John];
                        break;
                    case "Geppetto":
                        result[0].sprite = m_CharIcons[(int)CharIndex.Gett];
                        break;
                    case "Daniel":
                        result[0].sprite = m_CharIcons[(int)CharIndex.Daniel];
                        break;
                    default:
                        result[0].sprite = m_CharIcons[(int)CharIndex.Emmy];
                        break;
                }
                // Only NPC entries can switch to help mode, which shows the full Japanese text in
                // SentenceAll instead of the separate sentences.
                if(details.Command.Equals("HelpSentence")){
                    helpSentence = true;
                }
            }
            // setTextLog and normalFont are not reset for each child. A value set for one Text
            // carries into later children until something overwrites it, and only null skips the
            // write.
            string setTextLog = "";
            int normalFont = -1;
            // Only active Text components are returned, so the sections hidden above are not
            // filled. The array is taken once, so hiding a Text inside the loop does not remove it
            // from the loop.
            foreach(Text text in obj.GetComponentsInChildren<Text>())
            {
                if(helpSentence)
                {
                    //キャラクター名
                    if( text.transform.name.Equals(NODE_CHAR_NAME_OBJ_NAME) ){
                            setTextLog = PlayData.GetCharName(details.Name);
                            normalFont = Font_Ctr.LOC_TALK_LOG_NAME;
                    }
                    //英語の発話
                    if(text.transform.name.Equals(NODE_SENTENCE_OBJ_NAME) || text.transform.name.Equals(NODE_SENTENCE_EN_OBJ_NAME) || text.transform.name.Equals(NODE_SENTENCE_JP_OBJ_NAME)) {                        
                        // Help panels hide the per-language and monologue lines so that only the
                        // full text is left.
                        text.gameObject.SetActive(false);
                    }
                    //全文
                    if(text.transform.name.Equals(NODE_SENTENCE_ALL_OBJ_NAME)) {
                        text.gameObject.SetActive(true);
                        setTextLog = details.JapaneseText;
                        normalFont = Font_Ctr.LOC_TALK_LOG_TEXT_ALL;
                    }
                }
                else if (isFeedBack)
                {
                    // Each Text gets one of the five feedback fields according to its object name.
                    // Any other Text is set to an empty string.
                    var name = text.transform.name;
                    Debug.Log("ノード名"+name);

                    switch (name)
                    {
                        case NODE_SENTENCE_FEEDBACK_OBJ_NAME:
                            charName = details.feedBackText;
                            break;
                        case NODE_SENTENCE_POINT_EN_OBJ_NAME:
                            charName = details.pointEnglishText;
                            break;
                        case NODE_SENTENCE_POINT_JP_OBJ_NAME:
                            charName = details.pointJapaneseText;
                            break;
                        case NODE_SENTENCE_ADVISE_EN_OBJ_NAME:
                            charName = details.adviseEnglishText;
                            break;
                        case NODE_SENTENCE_ADVISE_JP_OBJ_NAME:
                            charName = details.adviseJapaneseText;
                            break;
                        default:
                            charName = string.Empty;
                            break;
                    }

                    setTextLog = charName;

                    // Whether a section counts as empty is judged from the English point and
                    // advice texts and from the feedback text. The Japanese lines are hidden or
                    // shown with their English counterparts.
                    var isEmptyPoint = string.IsNullOrEmpty(details.pointEnglishText);
                    var isEmptyAdvise = string.IsNullOrEmpty(details.adviseEnglishText);
                    var isEmptyFeedBack = string.IsNullOrEmpty(details.feedBackText);
                    //英語の評価ポイント、アドバイスが空でなければ、指定された文字の色を変更する
                    if(name == NODE_SENTENCE_ADVISE_EN_OBJ_NAME && !isEmptyAdvise || name == NODE_SENTENCE_POINT_EN_OBJ_NAME && !isEmptyPoint)
                    {
                        Debug.Log("指定された文字の色を変更します");
                        // アンダースコアで囲まれた文字を見つけるための正規表現
                        string input = setTextLog;
                        string pattern = @"_([^_]+)_";

                        // 置換を行う（色タグで囲んで出力）
                        setTextLog = Regex.Replace(input, pattern, match =>
                        {
                            // アンダースコアを除去して、色タグでラップ太字に設定
                            return $"<b><color=#FD8C00>{match.Groups[1].Value}</color></b>";
                        });
                        Debug.Log("置換結果"+setTextLog);
                    }

                    //ヒント、ポイントがない場合は非表示にする
                    foreach (Transform trans in obj.GetComponentsInChildren<Transform>(false))
                    {
                        // The panel root is skipped so the whole panel is never switched off by
                        // this name matching.
                        if (trans == obj.transform) { continue; }
                        string objName = trans.name;
                        //ポイントが空だったら非表示
                        if (isEmptyPoint && objName.IndexOf(NODE_POINT_OBJS_NAME, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            trans.gameObject.SetActive(false);
                            Debug.Log("非表示 ：" + objName);
                        }
                        //アドバイスが空だった場合の處理
                        if (isEmptyAdvise && objName.IndexOf(NODE_ADVISE_OBJS_NAME, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            trans.gameObject.SetActive(false);
                            Debug.Log("非表示：" + objName);
                        }
                        //フィードバックが空だったら
                        if (isEmptyFeedBack && objName.IndexOf(NODE_SENTENCE_FEEDBACK_OBJ_NAME, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            trans.gameObject.SetActive(false);
                        }
                        //カッコの文字が空だてったら(FB)
                        if (isEmptyFeedBack && objName.IndexOf("FB", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            trans.gameObject.SetActive(false);
                        }
                        
                        //すべてのバリエーションが空だったらフィードバックを非表示にする
                        if (isEmptyPoint && isEmptyAdvise && isEmptyFeedBack && objName.IndexOf(NODE_FEEDBACK_OBJ_NAME, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            trans.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    //キャラクター名
                    if( text.transform.name.Equals(NODE_CHAR_NAME_OBJ_NAME) ){
                            // This value is overwritten by the score switch below in AI-talk
                            // player panels.
                            setTextLog = PlayData.GetCharName(details.Name);
                            normalFont = Font_Ctr.LOC_TALK_LOG_NAME;
                    }
                    //キャラクターのモノローグの場合
                    if(text.transform.name.Equals(NODE_SENTENCE_OBJ_NAME) ){
                        // Monologue lines show the English text and fall back to the Japanese text
                        // when the English is empty.
                        setTextLog = string.IsNullOrEmpty(details.EnglishText) ? details.JapaneseText : details.EnglishText;
                        normalFont = Font_Ctr.LOC_TALK_LOG_MONOLOGUE_TEXT;
                    }
                    //文法（Grammar）点、内容（Content）点、星の表示をする
                    if((_isAITalk) && isPlayer)
                    {
                        if(!isInitialized)
                        {
                            // The stars come from grammarScore plus contentScore. For example, 3
                            // plus 4 makes 7, which GetStarCount turns into 3 stars.
                            var starCount = GetStarCount(details.grammarScore,details.contentScore);
                            //NGワードの場合は星を0にする
                            if (details.isNGWord && PlayData.Instance.IsTalkFeedBack)
                            {
                                // With feedback enabled, an NG-word utterance always shows the
                                // zero-star image whatever its scores.
                                starCount = 0;
                            }
                            
                            Debug.Log("星の数" + starCount);
                            
                            // A total of 0 or less gives -1, and in that case the ChildrenImage
                            // holding the evaluation image is hidden instead of being given a
                            // sprite.
                            if (starCount <= -1)
                            {
                                Debug.Log("無いので非表示");
                                var children = obj.transform.GetComponentsInChildren<Image>(false).FirstOrDefault(x => x.gameObject.name == NODE_CHILDREN_IMAGE_OBJ_NAME);
                                if (children != null)
                                {
                                    children.gameObject.SetActive(false);
                                }
                                else
                                {
                                    Debug.Log("画像がありません");
                                }
                                
                            }
                            else
                            {
                                SetChildImageSprite(obj.transform, NODE_EVALUATION_IMAGE_OBJ_NAME, _evaluationImage, starCount);
                            }

                            isInitialized = true;
                        }
                        
                        // This switch runs for every Text in an AI-talk player panel. Its null
                        // default overrides the CharName and Sentence values set above, so only
                        // the three score texts and the EN and JP sentences below get written. For
                        // example, grammar 3 and content 4 display as "7", "3" and "4".
                        switch (text.transform.name)
                        {
                            case NODE_TOTAL_SCORE_TEXT_OBJ_NAME:
                                var total = details.grammarScore + details.contentScore;
                                setTextLog = total.ToString();
                                break;
                            case NODE_GRAMMAR_SCORE_TEXT_OBJ_NAME:
                                setTextLog = (details.grammarScore).ToString();
                                break;
                            case NODE_CONTENT_SCORE_TEXT_OBJ_NAME:
                                setTextLog = (details.contentScore).ToString();
                                break;
                            default:
                                setTextLog = null;
                                break;
                        }
                    }

                    
                    //英語の発話
                    if(text.transform.name.Equals(NODE_SENTENCE_EN_OBJ_NAME)) {
                        setTextLog = details.EnglishText;
                        if(isPlayer){
                            normalFont = Font_Ctr.LOC_TALK_LOG_PLAYER_TEXT_EN;
                        }else{
                            normalFont = Font_Ctr.LOC_TALK_LOG_TEXT_EN;
                        }
                        // キャラクターがいる場合、Enの字数制限を調整
                        if(PlayData.Instance.IsEnvisionFlag && isCharIcon){
                            Vector2 sizeDeltaNew = text.gameObject.GetComponent<RectTransform>().sizeDelta;
                            sizeDeltaNew.x = 580;
                            text.gameObject.GetComponent<RectTransform>().sizeDelta = sizeDeltaNew;
                        }
                    }
                    //日本語の発話
                    if(text.transform.name.Equals(NODE_SENTENCE_JP_OBJ_NAME)) {
                        setTextLog = details.JapaneseText;
                        if(isPlayer){
                            normalFont = Font_Ctr.LOC_TALK_LOG_PLAYER_TEXT_JP;
                        }else{
                            normalFont = Font_Ctr.LOC_TALK_LOG_TEXT_JP;
                        }
                        //キャラクターのログパネルの処理
                        if(PlayData.Instance.IsEnvisionFlag){
                            // Only the empty string triggers this, so a null Japanese text leaves
                            // isCharIcon unchanged.
                            if(setTextLog == ""){
                                text.gameObject.SetActive(false);
                                //AIは除外
                                if(!_isAITalk)
                                {
                                    //ボタンの押下の
                                    var btnObj= obj.GetComponentsInChildren<Button>().FirstOrDefault(x => x.name == NODE_BUTTON_VOICE_OBJ_NAME);
                                    // Hiding the voice button leaves a wider bubble. The top,
                                    // center and buttom images are stretched to 656 and tinted so
                                    // that the transparent button area no longer receives clicks.
                                    if(btnObj != null)
                                    {
                                        btnObj.gameObject.SetActive(false);
                                        //透明のパネルで拾ってしまうので
                                        foreach (var image in obj.GetComponentsInChildren<Image>())
                                        {
                                            if(image.gameObject.name=="top"||image.gameObject.name=="center"||image.gameObject.name=="buttom"){
                                                var sizeDeltaNew = image.gameObject.GetComponent<RectTransform>().sizeDelta;
                                                sizeDeltaNew.x = 656;
                                                image.gameObject.GetComponent<RectTransform>().sizeDelta = sizeDeltaNew;
                                                image.color = _charSentenceColor;
                                                //他キャラの吹き出しの向きを変える
                                                if(image.gameObject.name=="buttom" && !isCharIcon){
                                                    buttomSprite = image.sprite;
                                                }
                                                if(image.gameObject.name=="top" && isCharIcon){
                                                    image.sprite = buttomSprite;
                                                    var quaternionRot = image.gameObject.GetComponent<RectTransform>().rotation;
                                                    quaternionRot.x = 180;
                                                    image.gameObject.GetComponent<RectTransform>().rotation = quaternionRot;
                                                }
                                            }
                                        }
                                    }
                                    //タグの消去
                                    if(isCharIcon){
                                        // From the second consecutive compact panel on, the face
                                        // icon is hidden, so a run of lines from the same speaker
                                        // shows one icon.
                                        obj.GetComponentsInChildren<Image>().Where(x => x.name.Equals(NODE_FACE_IMAGE_OBJ_NAME)).ToArray()[0].gameObject.SetActive(false);
                                    }
                                    // Marks the next panel as following a compact one. This only
                                    // happens outside AI talk.
                                    isCharIcon = true;
                                }
                            }else{
                                isCharIcon = false;
                            }
                        }
                    }
                    //デバッグ用全文の発話
                    if(text.transform.name.Equals(NODE_SENTENCE_ALL_OBJ_NAME)) {
                        // Outside help mode the full-text line is always hidden.
                        text.gameObject.SetActive(false);
                    }
                }
                if(setTextLog != null)
                {
                    text.text = setTextLog;
                    // Fonts are applied only when the content case has a font set, this Text
                    // matched a font rule, and the session is not in Envision mode.
                    if(fontCtr != -1 && normalFont != -1 && !PlayData.Instance.IsEnvisionFlag)
                    {
                        Font_Ctr.Instance.SetFontParam (text, fontCtr, normalFont, Font_Ctr.FontType.AUTO);                        
                    }
                }
            }
                
            if(PlayData.Instance.IsEnvisionFlag)
            {
                // Voice buttons are wired only in Envision mode, and only the buttons that are
                // still active are collected.
                Button[] buttonList = obj.GetComponentsInChildren<Button>();
                foreach(var button in buttonList)
                {
                    Debug.Log("ボタンのなまえ:"+button.name);
                    if(button != null)
                    {
                        // A player entry with no recorded audio data or with an NG word hides the
                        // current button and then returns from CreateHistory entirely, so none of
                        // this panel's buttons get a listener.
                        if(NODE_PLAYER_OBJ_NAME.Equals(details.Name))
                        {
                            //ボイスなしの発話の場合、ボタンを非表示にする
                            if(String.IsNullOrEmpty(details.convertingString) || details.isNGWord)
                            {
                                Debug.Log("ボタンを非表示にします");
                                button.gameObject.SetActive(false);
                                return;
                            }
                        }
                        // The lambda captures details and button, and it checks the content case
                        // only when the button is clicked.
                        button.onClick.AddListener(() =>
                        {
                            // フィードバック
                            if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.AITALK)
                            {
                                if(NODE_FEEDBACK_OBJ_NAME.Equals(details.Name))
                                {
                                    // Feedback buttons read the point or advice English text,
                                    // filter it with RemoveDisallowedText and play it under the
                                    // name "Feedback". That name sends ExamplePlayButton_OnClick
                                    // to the sample voice actor.
                                    if (NODE_Point_VOICE_BUTTON_OBJ_NAME.Equals(button.name))
                                    {
                                        var removeText = VoiceManager.RemoveDisallowedText(details.pointEnglishText);
                                        StartCoroutine(ExamplePlayButton_OnClick(details.Name, removeText,
                                            details.VoiceFile, true));
                                    }
                                    else if (NODE_ADVISE_VOICE_BUTTON_OBJ_NAME.Equals(button.name))
                                    {
                                        var removeText = VoiceManager.RemoveDisallowedText(details.adviseEnglishText);
                                        StartCoroutine(ExamplePlayButton_OnClick(details.Name, removeText,
                                            details.VoiceFile, true));
                                    }
                                }
                                else
                                {
                                    if(!NODE_PLAYER_OBJ_NAME.Equals(details.Name)){
                                        Debug.Log("名前は："+details.Name);
                                        Debug.Log("変換前："+details.EnglishText);
                                        // NPC lines are filtered before speaking. The
                                        // convertingString passed along is used only on the player
                                        // path of ExamplePlayButton_OnClick.
                                        var removeText = VoiceManager.RemoveDisallowedText(details.EnglishText);
                                        Debug.Log("変換後："+removeText);
                                        var voiceCharName = "";
                                        if (PlayData.Instance.m_japaneseConversation)
                                        {
                                            voiceCharName = details.Name;
                                        }
                                        else
                                        {
                                            voiceCharName=details.Name;
                                        }

                                        StartCoroutine(ExamplePlayButton_OnClick(voiceCharName, removeText, details.VoiceFile, true, details.convertingString));
                                    }else{
                                        // Player lines pass the unfiltered English text together
                                        // with the recording data, which ExamplePlayButton_OnClick
                                        // decodes and plays.
                                        StartCoroutine(ExamplePlayButton_OnClick(details.Name, details.EnglishText, details.VoiceFile, true, details.convertingString));
                                    }
                                }
                            }
                            else
                            {
                                // Outside AI talk, the line's VoiceText is spoken instead of its
                                // English text.
                                StartCoroutine(ExamplePlayButton_OnClick(details.Name, details.VoiceText,details.VoiceFile, true, details.convertingString));
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Stops any playback, clears the recorded wave file through JuliusManager and destroys the
        /// log, which also ends coroutines started on this component. The button sound plays only
        /// outside Envision mode.
        /// </summary>
        public void LogCloseButton_OnClick()
        {
            if(!PlayData.Instance.IsEnvisionFlag){
                SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect);
            }
            // Requires an AudioSource on this GameObject. Without one, the isPlaying check throws
            // before the object is destroyed.
            var audioSource = GetComponent<AudioSource>();
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            
            //記録ファイルの削除
            Debug.Log("音素ファイルを削除しました");
            JuliusManager.Instance.GetResult().ClearWaveFile();

            Destroy(gameObject);
        }
        

        /// <summary>
        /// 音声を再生する処理する
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private IEnumerator ExamplePlayButton_OnClick(string charName, string text, string voiceFile, bool isLog = false, string convertingString="")
        {
            // Plays one log line. It disables the talk button first, then picks a playback path
            // from isLog and charName.
            Debug.LogWarning("キャラクター名 : " + charName);
            Debug.LogWarning("発話内容 : " + text);

            if(m_micEventCtrl != null)
            {
                m_micEventCtrl.TalkButtonActive(false);
            }
            
            bool result = false;
            
            // ログからの再生
            if (isLog)
            {
                // 再生中は処理をしない
                var audioSource = GetComponent<AudioSource>();
                // A click while this component's AudioSource is already playing is ignored, so
                // overlapping lines never play.
                if(audioSource != null && audioSource.isPlaying)
                {
                    yield break;
                }
                else
                {
                    
                    //主人公の音声再生
                    if(NODE_PLAYER_OBJ_NAME.Equals(charName))
                    {
                        Debug.Log("キャラの名前はプレイヤーです");
                        var audio = GetComponent<AudioSource>();
                        GetComponent<AudioSource>().volume = (float)PlayData.Instance.VolumeVoice;
                        JuliusResult.GetInstance().ConvertBase64ToWav(convertingString); // 変換してwav保存しているので再生はしない
                        // 非同期で AudioClip をロード
                        yield return StartLoadRecordingFile();

                        // ロード完了後に処理を続行
                        if (m_recordingAudioClip != null)
                        {
                            // 変換後のオーディオクリップをセットして再生
                            audio.PlayOneShot(m_recordingAudioClip, 1.0f);
                            // 音声が終了するまで待機
                            if (m_recordingAudioClip != null)
                            {
                                Debug.Log($"音声の長さ: {m_recordingAudioClip.length} 秒間待機します");
                                // The coroutine is held for the clip's length so that it ends only
                                // once the playback has finished.
                                yield return new WaitForSeconds(m_recordingAudioClip.length);
                            }
                        }
                    }else
                    {
                        if(charName.Equals(NODE_FEEDBACK_OBJ_NAME))
                        {
                            // フィードバックボタンの場合
                            text = text.Replace("_", ""); // "_" を削除
                            yield return VoiceManager.PlayVoice(PlayData.Instance.GetSampleVoiceActor(), text, audioSource, (bool res) => result = res);
                        }
                        else
                        {
                            // NPC voices are looked up by game id, voice file, scenario type and
                            // character name. The result callback only stores whether playback
                            // succeeded.
                            yield return VoiceManager.PlayVoice(PlayData.Instance.PlayGameId.ToString(),voiceFile, GetScenarioType(), charName, text, audioSource, (bool res) => result = res);
                        }
                    }
                }
            }
            // NPCフォームからの再生
            else
            {
                // When not playing from the log, the voice comes from the character model's own
                // AudioSource rather than the log's.
                var audioSource = ModelManager.GetAudioSource(charName);
                yield return VoiceManager.PlayVoice(PlayData.Instance.PlayGameId.ToString(), voiceFile, GetScenarioType(), charName, text, audioSource, (bool res) => result = res);
            }
        }
       
        private IEnumerator StartLoadRecordingFile()
        {
            // The clip is cleared first, so any failure below leaves it null and the caller skips
            // playback.
            m_recordingAudioClip = null;
            var filePath = JuliusManager.Instance.GetResult().GetRecordingFilePath();
            var audioPath = $"file://{filePath}";

            Debug.Log($"リクエスト送信中: {audioPath}");

            using (var www = UnityWebRequestMultimedia.GetAudioClip(audioPath, AudioType.WAV))
            {
                yield return www.SendWebRequest();

                if (www.error != null)
                {
                    Debug.LogError($"ファイルの取得に失敗しました: {www.error}");
                    yield break;
                }

                m_recordingAudioClip = DownloadHandlerAudioClip.GetContent(www);
                
                if (m_recordingAudioClip == null)
                {
                    Debug.LogError("AudioClipが null です。正しく取得できませんでした");
                    yield break;
                }

                Debug.Log($"ファイルの取得に成功しました: {m_recordingAudioClip}");
            }
        }
        
        /// <summary>
        /// 点数をもとに星の数を決める
        /// </summary>
        /// <param name="grammarScore"></param>
        /// <param name="contentScore"></param>
        /// <returns></returns>
        private int GetStarCount(int grammarScore, int contentScore)
        {
            // The total maps to a star count. 0 or less (negative totals included) gives -1, 1–2
            // gives 0, 3–4 gives 1, 5–6 gives 2, 7–8 gives 3, and 9 or more gives 4. For example,
            // 2 plus 5 makes 7, which gives 3.
            int totalScore = grammarScore + contentScore;
            
            Debug.Log("合計得点"+totalScore.ToString());
            
            if(totalScore <= 0)
                return -1;

            if(totalScore <= 2)
                return 0;

            if (totalScore <= 4)
                return 1;

            if (totalScore <= 6)
                return 2;

            if (totalScore <= 8)
                return 3;
            
            return 4;
        }
        
        /// <summary>
        /// 指定したオブジェクトを見つけて変更
        /// </summary>
        private void SetChildImageSprite(Transform parent, string childName, List<Sprite> sprites, int index)
        {
            // 指定したオブジェクトを見つける
            var targetImage = parent.GetComponentsInChildren<Image>(false).FirstOrDefault(x => x.gameObject.name == childName);
            // Only active Images whose name matches exactly are searched. If none is found, a
            // warning is logged and nothing changes.
            if (targetImage == null)
            {
                Debug.LogWarning($"オブジェクトが見つかりません: {childName}");
                return;
            }

            // インデックスの範囲を確認
            if (index < (-1) || index >= sprites.Count)
            {
                Debug.LogWarning($"インデックス範囲外です: {index}");
                return;
            }

            // インデックスに基づいて EvaluationImage を取得して適用
            targetImage.sprite = sprites[index];
            // Resizes the image to the pixel size of the new sprite, because the evaluation
            // sprites can differ in size.
            targetImage.SetNativeSize(); // 必要に応じてサイズを調整
        }


        /// <summary>
        /// 選択中のカテゴリからシナリオタイプを取得する
        /// </summary>
        /// <returns></returns>
        internal static DataManager.ScenarioType GetScenarioType()
        {
            // Training becomes RolePlay or Training depending on the selected training type. Any
            // category not listed falls back to Quest.
            switch (PlayData.Instance.SelectedCategory)
            {
                case PlayData.Category.Quest: return DataManager.ScenarioType.Quest;
                case PlayData.Category.Story: return DataManager.ScenarioType.Story;
                case PlayData.Category.Training:
                    return PlayData.Instance.SelectedTrainingType == PlayData.TrainingType.RolePlay
                        ? DataManager.ScenarioType.RolePlay
                        : DataManager.ScenarioType.Training;
                case PlayData.Category.Special: return DataManager.ScenarioType.Special;
                default: return DataManager.ScenarioType.Quest;
            }
        }
    }
}
