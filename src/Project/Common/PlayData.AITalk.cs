using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using static Project.Common.WebApiManager;

namespace Project.Common
{
    /// <summary>
    /// The AI conversation: which language models it talks and gives feedback with and where they are, the
    /// character and the tickets, the scores of the learner's lines, the lines its end reports, the backup of an
    /// unfinished conversation (one file for each content, resumed from its last full turn), and the debug switches
    /// of its screen.
    /// </summary>
    public partial class PlayData
    {
        /// <summary>The kinds of language model the conversation is held with.</summary>
        public enum LLMMODEL { OPENAI, AZURE, CLAUDE }

        /// <summary>The kinds of language model the feedback is given with.</summary>
        public enum TalkFeedBackLLMMODEL { OPENAI, AZURE, CLAUDE }

        /// <summary>The error the debug build makes the conversation meet (raiseExceptionCurrentState; 0 none).</summary>
        public static class Debug
        {
            public const int CharaSpeechTimeOut = 2;
            public const int FbTimeOut1 = 3;
            public const int FbTranslateTimeOut = 4;
            public const int NonJapaneseTranslation = 5;
            public const int EmptyCharaSpeech = 6;
        }

        /// <summary>A language model: its kind and name.</summary>
        [Serializable]
        private class LLMSetting
        {
            public string type = "OPENAI";
            public string model = "";
        }

        /// <summary>The models of the conversation and of the feedback (data: AITalk/LLMSettings).</summary>
        [Serializable]
        private class LLMSettings
        {
            public LLMSetting talk = new LLMSetting();
            public LLMSetting feedback = new LLMSetting();
        }

        private LLMSettings m_llmSettings;
        private LLMSettings LLM => m_llmSettings ??= JsonUtility.FromJson<LLMSettings>(Resources.Load<TextAsset>("AITalk/LLMSettings").text);

        /// <summary>The region of the model provider's service the material is served from.</summary>
        public string BedrockRegion = "";

        /// <summary>The path of the chat completion API on the app's server.</summary>
        private const string CHAT_COMPLETIONS = "/v1/chat/completions";

        public LLMMODEL GetLLMType()
        {
            return (LLMMODEL)Enum.Parse(typeof(LLMMODEL), LLM.talk.type);
        }

        public TalkFeedBackLLMMODEL GetTalkFeedBackLLMType()
        {
            return (TalkFeedBackLLMMODEL)Enum.Parse(typeof(TalkFeedBackLLMMODEL), LLM.feedback.type);
        }

        public string GetLLMModel()
        {
            return LLM.talk.model;
        }

        public string GetTalkFeedbackLLMModel()
        {
            return LLM.feedback.model;
        }

        /// <summary>The conversation model's API URL: the chat completion endpoint of the app's server, so it follows the server setting like the web API.</summary>
        public string GetApiNameLLM()
        {
            return WebApiManager.g_ServerUri + CHAT_COMPLETIONS;
        }

        /// <summary>The feedback model's API URL, on the app's server as the conversation's.</summary>
        public string GetTalkFeedbackApiNameLLM()
        {
            return WebApiManager.g_ServerUri + CHAT_COMPLETIONS;
        }

        // ---- the conversation being held ----

        /// <summary>The content being played (its id).</summary>
        public int isContentID => PlayGameInfo.smallItem.id;
        /// <summary>The learner's own character (a PlayCharName id; 0 none).</summary>
        public int MyCharacterId;
        /// <summary>The characters of the conversation the learner can choose from: their names and ids.</summary>
        public List<string> m_selectCharacterName = new List<string>();
        public List<int> m_selectCharacterID = new List<int>();
        /// <summary>Whether the notices show on the next home.</summary>
        public bool IsShowNotification;

        /// <summary>The titles of the materials' units, by id, as the unit lists gave them.</summary>
        internal readonly Dictionary<int, string> m_unitTitles = new Dictionary<int, string>();

        /// <summary>The title of the unit being studied (an AI conversation's backup calls it the book).</summary>
        public string bookName => m_unitTitles.TryGetValue(unitID, out string title) ? title : "";

        // ---- the scores ----

        /// <summary>The learner's lines spoken (NG lines aside), and the most the conversation allows.</summary>
        public int AITalk_SpeechCount;
        public int AITalk_MaxSpeech;
        /// <summary>The sums of the grammar and the content scores of the learner's lines (each at most 5 a line).</summary>
        public int AITalk_SG_Score;
        public int AITalk_SC_Score;

        /// <summary>Starts the scores of a new conversation.</summary>
        public void ResetAITalkScore()
        {
            AITalk_SpeechCount = 0;
            AITalk_SG_Score = 0;
            AITalk_SC_Score = 0;
        }

        public partial class GameResultData
        {
            /// <summary>The lines of the AI conversation, in order, as its end reports them.</summary>
            public List<ChatGPTPhonemeInfo> chatGPTPhonemeList = new List<ChatGPTPhonemeInfo>();
        }

        public void AddChatGPTPhonemeInfo(ChatGPTPhonemeInfo info)
        {
            GameResult.chatGPTPhonemeList.Add(info);
        }

        // ---- the backups of unfinished conversations ----

        /// <summary>
        /// An unfinished conversation: the messages sent to the model, the log, the turns and the prompt's part, whether
        /// it had come to its end, the lines for its end, the uuid its start handed out, the character and the
        /// characters to choose from, the content's title, the unit's (book) and the lesson's (unit) titles.
        /// </summary>
        [Serializable]
        public class AIRetryData
        {
            public List<ChatGPTConnection.ChatGPTMessageModel> MessageList;
            public List<ScenarioData.ScenarioDetails> TalkLogList;
            public int Count;
            public int Part;
            public bool isEndCheck;
            public List<ChatGPTPhonemeInfo> ChatGPTPhonemeList = new List<ChatGPTPhonemeInfo>();
            public string uuid = "";
            public string CharaName = "";
            public List<OrganizationLessonListResponse.CharacterList> charaInfoList;
            public string Title = "";
            public string bookName = "";
            public string unitName = "";
        }

        /// <summary>
        /// Writes the conversation's backup: the messages, the log (null for a conversation not yet begun), the turns
        /// and part, the content's title, the character, whether it came to its end, the book and unit titles, the
        /// characters and the uuid; the lines for its end are those gathered so far.
        /// </summary>
        public void WriteBackUpData(List<ChatGPTConnection.ChatGPTMessageModel> messageList, List<ScenarioData.ScenarioDetails> talkLogList, int count, int part,
            string title, string charaName, bool isEndCheck, string bookName, string unitName, List<OrganizationLessonListResponse.CharacterList> charaInfoList, string uuid)
        {
            var backUp = new AIRetryData
            {
                MessageList = messageList,
                TalkLogList = talkLogList,
                Count = count,
                Part = part,
                isEndCheck = isEndCheck,
                ChatGPTPhonemeList = GameResult.chatGPTPhonemeList,
                uuid = uuid,
                CharaName = charaName,
                charaInfoList = charaInfoList,
                Title = title,
                bookName = bookName,
                unitName = unitName,
            };
            File.WriteAllText(BackUpFile(isAffiliationID, isTeachingMaterialsID, PlayGameInfo.smallItem.id), JsonConvert.SerializeObject(backUp, Formatting.Indented));
        }

        /// <summary>The backup of the content's conversation; null when there is none.</summary>
        public AIRetryData ReadBackUpData(int affiliationId, int teachingMaterialsId, int contentsId)
        {
            return TargetReadBackUpData(BackUpFile(affiliationId, teachingMaterialsId, contentsId));
        }

        /// <summary>The backup in the file; null when there is none.</summary>
        public AIRetryData TargetReadBackUpData(string path)
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<AIRetryData>(File.ReadAllText(path)) : null;
        }

        public bool IsReadBackUpData(int affiliationId, int teachingMaterialsId, int contentsId)
        {
            return File.Exists(BackUpFile(affiliationId, teachingMaterialsId, contentsId));
        }

        public void DeleteBackUpData(int affiliationId, int teachingMaterialsId, int contentsId)
        {
            File.Delete(BackUpFile(affiliationId, teachingMaterialsId, contentsId));
        }

        // ---- the debug build's switches ----

        /// <summary>Each transcription starts the turn again (to try the retry).</summary>
        public bool isAITalkTry;
        /// <summary>The error to meet (PlayData.Debug); 0 none.</summary>
        public int raiseExceptionCurrentState;
        /// <summary>The content and grammar scores of each line, for the score log.</summary>
        public List<(int, int)> DebugFeedBackLogList = new List<(int, int)>();

        private string m_lastLLMResponse = "";
        private Text m_debugPanel;
        private Func<string> m_debugPanelContent;

        /// <summary>The debug panel's text, shown under the letterbox's buttons.</summary>
        private void ShowDebugPanel(Func<string> content)
        {
            if (m_debugPanel == null)
            {
                var panel = new GameObject("DebugAITalkPanel");
                panel.transform.SetParent(GameObject.Find("uGuiCanvas/Main/LetterBox").transform, false);
                m_debugPanel = panel.AddComponent<Text>();
            }
            m_debugPanelContent = m_debugPanelContent == content ? null : content;
            m_debugPanel.gameObject.SetActive(m_debugPanelContent != null);
            UpdateDebugPanel();
        }

        private void UpdateDebugPanel()
        {
            if (m_debugPanel != null && m_debugPanelContent != null)
            {
                m_debugPanel.text = m_debugPanelContent();
            }
        }

        private string DebugModels() => string.Format("LLM: {0} {1}\nFB: {2} {3}\nSTT: {4}", GetLLMType(), GetLLMModel(), GetTalkFeedBackLLMType(), GetTalkFeedbackLLMModel(), GetApiNameSTT());
        private string DebugScoreLog() => string.Join("\n", DebugFeedBackLogList.Select((s, i) => string.Format("{0}: SC {1} SG {2}", i + 1, s.Item1, s.Item2)));
        private string DebugResponse() => m_lastLLMResponse;

        /// <summary>The last reply of the models, for the debug panel.</summary>
        public void FeedbackResponseUpdate(string response)
        {
            m_lastLLMResponse = response ?? "";
            UpdateDebugPanel();
        }

        /// <summary>The score log has a new line.</summary>
        public void FeedBackScoreLogLogUpdate()
        {
            UpdateDebugPanel();
        }

        public void DebugLLMModelAndSTTButton(Vector2 position)
        {
            DebugLogButton("DebugLLMModel", position, "LLM\nSTT", () => m_debugPanelContent == DebugModels, on => ShowDebugPanel(DebugModels));
        }

        public void DebugTryButton(Vector2 position)
        {
            DebugLogButton("DebugAITalkTry", position, "Retry", () => isAITalkTry, on => isAITalkTry = on);
        }

        public void DebugFeedbackButton(Vector2 position)
        {
            DebugLogButton("DebugFeedbackLog", position, "FB\nLog", () => m_debugPanelContent == DebugScoreLog, on => ShowDebugPanel(DebugScoreLog));
        }

        public void DebugFeedbackResponse(Vector2 position)
        {
            DebugLogButton("DebugFeedbackResponse", position, "LLM\nLog", () => m_debugPanelContent == DebugResponse, on => ShowDebugPanel(DebugResponse));
        }

        /// <summary>Each tap moves on to the next error to meet, after the last back to none.</summary>
        public void DebugFeedbackRaiseException(Vector2 position)
        {
            DebugLogButton("DebugRaiseException", position, "Error", () => raiseExceptionCurrentState != 0,
                on => raiseExceptionCurrentState = raiseExceptionCurrentState >= Debug.EmptyCharaSpeech ? 0 : Math.Max(Debug.CharaSpeechTimeOut, raiseExceptionCurrentState + 1));
        }
    }
}
