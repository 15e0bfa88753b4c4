using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The speaking lessons (translation, reading, the older say-it and role-play screens): what was chosen, the
    /// question being asked, each attempt's scores and the results the lesson's end reports, the voices, and the
    /// debug switches of the practice screens.
    /// </summary>
    public partial class PlayData
    {
        // ---- what is played ----

        /// <summary>What kind of training a lesson is.</summary>
        public enum TrainingType { RolePlay, SayIt, SpeachTraining }

        /// <summary>The say-it lessons, one for each content case from 504 to 511.</summary>
        public enum SayItType { WhatsThis, Numbers, Pronunciation, GiveExamples, TranslateWords, TranslateSentences, TOEICQuiz, DescribeThePictures }

        /// <summary>How a say-it lesson is played: a content's mode (1 repeat after the model, 2 quiz with a time limit, 3 check).</summary>
        public enum SayItMode { Repeat = 1, Quiz = 2, Check = 3 }

        /// <summary>The role-play variants that are played as a test; Non for a plain role-play.</summary>
        public enum RolePlayType { Non, OPPT, SpeakingCheck }

        /// <summary>How a reading is played: read aloud, or shadowing (the model voice plays again as the learner speaks).</summary>
        public enum SpeachTrainingType { Non, Shadowing }

        /// <summary>A content's stage (its lpt): learn, practice, try.</summary>
        public enum LPT { Learn = 1, Practice = 2, Try = 3 }

        /// <summary>The characters, by their ids; 0 is none.</summary>
        public enum PlayCharName
        {
            Alicia = 1,
            Emmy,
            Ralph,
            Lindsey,
            Daniel,
            AliciaUniform,
            LindseyCasual,
            Ted,
            EmmyTeacher,
            AliciaSuit,
            EmmyScarf,
            AliciaScarf,
            John,
            Geppetto,
        }

        /// <summary>How the lesson being played is trained: the content's mode.</summary>
        public class TrainingInfo
        {
            public SayItMode sayItMode;
        }

        public partial class GameInfo
        {
            public TrainingInfo trainingInfo = new TrainingInfo();
            /// <summary>The kind of page the lesson was started from, which giving it up returns to.</summary>
            public Category category = Category.Non;
        }

        public Category SelectedCategory = Category.Non;
        public TrainingType SelectedTrainingType;
        public SayItType SelectedSayItType;
        public SayItMode SelectedSayItMode = SayItMode.Repeat;
        public RolePlayType SelectedRolePlayType = RolePlayType.Non;
        public SpeachTrainingType SelectedSpeachTrainingType = SpeachTrainingType.Non;
        public LPT LPTMode = LPT.Learn;

        /// <summary>An official test of the organisation: case 716 starts under a fixed quest id.</summary>
        public bool isOrgTestFlg;
        /// <summary>How many sentences of the reading have been read; its start sets it to 0.</summary>
        public int isOrganizationCount;

        /// <summary>
        /// The question being asked, from 1: a reading's sentence (the one after those read) or a translation's
        /// question. The attempts' scores are recorded for it.
        /// </summary>
        public int QuestionNo
        {
            get { return isOrganizationCount + 1; }
            set { isOrganizationCount = value - 1; }
        }

        /// <summary>When the question being asked was first asked.</summary>
        public DateTime startTime;
        /// <summary>The character of the lesson (a PlayCharName id; 0 none).</summary>
        public int m_playCharacterID;
        /// <summary>Whether the scenario's characters keep their speech bubbles hidden.</summary>
        public bool IsNoChangeScenarioChara;
        /// <summary>How many choices worth full points were chosen in a role-play.</summary>
        public int MaxPointCount;
        /// <summary>The part of the scenario the learner skipped, from 1.</summary>
        public int SkipPart;
        /// <summary>The score an answer must reach to count toward the refinement target (0: no target), and how many such answers end the lesson.</summary>
        public int TargetPoint;
        public int RefineRequest;

        /// <summary>The lines of the lesson's conversation so far, for its log and the result screen.</summary>
        public List<ScenarioData.ScenarioDetails> m_talkLogList = new List<ScenarioData.ScenarioDetails>();
        /// <summary>Whether the conversation gives feedback on each of the learner's lines.</summary>
        public bool IsTalkFeedBack;
        /// <summary>Whether the conversation's lines show in Japanese too.</summary>
        public bool m_japaneseConversation;

        // ---- an attempt's scores ----

        /// <summary>The last attempt's scores of pronunciation, impression and fluency, each 0 to 1.</summary>
        public float Pronunciation;
        public float Impression;
        public float Fluency;

        private float m_score;

        /// <summary>
        /// The last attempt's score, 0 to 100; -1 for a wrong answer. Setting it records the attempt for the
        /// question being asked (QuestionNo) in the results the lesson's end reports (ORGEndRequest): a question
        /// keeps its best attempt, so a right answer after a wrong one replaces the -1, and a wrong one after a right
        /// one changes nothing. The first attempt of a lesson (a uuid not yet in the results) starts its results.
        /// </summary>
        public float Score
        {
            get { return m_score; }
            set
            {
                m_score = value;
                RecordAttempt(value);
            }
        }

        /// <summary>The score of each question of the lesson asked so far, in order (-1 for a question not answered right).</summary>
        public List<float> ScoreList => ORGEndRequest.scoreList;

        /// <summary>Each recorded question's pronunciation, impression and fluency (0 for a wrong answer), for the averages.</summary>
        private readonly List<Vector3> m_questionScores = new List<Vector3>();

        /// <summary>
        /// A right answer's scores (each 0 to 1): kept as the last attempt's, the score (their mean, 0 to 100) recorded
        /// for the question being asked. point is a role-play choice's points, which the score does not include.
        /// </summary>
        public void SetQuestResult(float pronunciation, float impression, float fluency, int point = 0)
        {
            Pronunciation = pronunciation;
            Impression = impression;
            Fluency = fluency;
            Score = Mathf.RoundToInt((pronunciation + impression + fluency) / 3f * 100f);
        }

        private void RecordAttempt(float score)
        {
            if (ORGEndRequest.uuid != uuID)
            {
                ORGEndRequest = new ORGEndRequest
                {
                    contentCase = (int)PlayGameInfo.isOrgCase,
                    contentID = PlayGameId,
                    uuid = uuID,
                    lpt = (int)LPTMode,
                };
                m_questionScores.Clear();
            }
            int index = Math.Max(0, QuestionNo - 1);
            while (ORGEndRequest.scoreList.Count <= index)
            {
                ORGEndRequest.scoreList.Add(-1f);
                m_questionScores.Add(Vector3.zero);
            }
            if (score < ORGEndRequest.scoreList[index])
            {
                return;
            }
            ORGEndRequest.scoreList[index] = score;
            m_questionScores[index] = score < 0 ? Vector3.zero : new Vector3(Pronunciation, Impression, Fluency);
            ORGEndRequest.pronunciation = m_questionScores.Average(s => s.x);
            ORGEndRequest.impression = m_questionScores.Average(s => s.y);
            ORGEndRequest.fluency = m_questionScores.Average(s => s.z);
        }

        /// <summary>The attempt of the part that was a mistake; null when the part has none.</summary>
        public PhonemeInfo CheckMistakeInfo(List<PhonemeInfo> phonemeInfos, int part)
        {
            return phonemeInfos.FirstOrDefault(info => info.part == part && !info.isCorrect);
        }

        /// <summary>Whether this lesson's phonemes are sent with its result: drawn with the login's probability (in percent).</summary>
        public bool AddPhonemeCheck()
        {
            return UnityEngine.Random.Range(0, 100) < PhonemeSendProbability;
        }

        // ---- voices ----

        /// <summary>Whether the VoiceText engine times the model voice for the fluency score.</summary>
        public bool isVoiceText;
        /// <summary>The volume of the voices, 0 to 1.</summary>
        public float VolumeVoice = 1f;

        /// <summary>The voice of the model sentences: the teacher's in the organisation's lessons.</summary>
        public string GetSampleVoiceActor()
        {
            return isOrganization ? PlayCharName.EmmyTeacher.ToString() : PlayCharName.Emmy.ToString();
        }

        /// <summary>The name a character is shown by: its model's name without the costume (EmmyTeacher is Emmy).</summary>
        public static string GetCharName(string modelName)
        {
            if (string.IsNullOrEmpty(modelName))
            {
                return "";
            }
            foreach (string costume in new[] { "Teacher", "Scarf", "Suit", "Uniform", "Casual" })
            {
                if (modelName.Length > costume.Length && modelName.EndsWith(costume))
                {
                    return modelName.Substring(0, modelName.Length - costume.Length);
                }
            }
            return modelName;
        }

        /// <summary>Whether the app runs as the organisation's app on an Android device (its bundles' voices are mp3).</summary>
        public static bool IsAndroidOrganization()
        {
            return SystemInfo.operatingSystem.StartsWith("Android") && Instance.isOrganization;
        }

        // ---- debug build ----

        /// <summary>-1 judges the learner's speech; any other value passes every answer with the Debug scores.</summary>
        public int isDebugSayItAnswerCount = -1;
        public float DebugPronunciation;
        public float DebugImpression;
        public float DebugFluency;
        /// <summary>The score edit and the right/wrong buttons on the practice screens.</summary>
        public bool isDebugEvalEdit = UnityEngine.Debug.isDebugBuild;
        public bool isDebugMemory;
        /// <summary>Quests started from the debug scene (by questNameDebug), and their questions kept in order.</summary>
        public bool isQuestDebug;
        public string questNameDebug = "";
        public bool isQuestRandomDebug;
        public bool isDebugAzureTTSLog;
        public bool isDebugWhisperLog;
        public bool isDebugNiceTry;

        /// <summary>The memory the app's managed objects take, for the debug log.</summary>
        public string GetMemory()
        {
            return (GC.GetTotalMemory(false) / 1024) + " KB";
        }

        /// <summary>A debug button on the screen's letterbox that turns its log on and off.</summary>
        private void DebugLogButton(string name, Vector2 position, string label, Func<bool> isOn, Action<bool> set)
        {
            RectTransform button = InterfaceButton.Make(name, InterfaceRectTransformType.UpperLeft, position, new Vector2(100, 100), label);
            button.SetParent(GameObject.Find("uGuiCanvas/Main/LetterBox").transform, false);
            button.SetAsLastSibling();
            button.gameObject.AddComponent<CanvasGroup>().alpha = isOn() ? 1f : 0.5f;
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                set(!isOn());
                button.GetComponent<CanvasGroup>().alpha = isOn() ? 1f : 0.5f;
            });
        }

        public void DebugAzureTTSLogButton(Vector2 position)
        {
            DebugLogButton("DebugAzureTTSLog", position, "AzureTTS\nLog", () => isDebugAzureTTSLog, on => isDebugAzureTTSLog = on);
        }

        public void DebugWhisperLogButton(Vector2 position)
        {
            DebugLogButton("DebugWhisperLog", position, "Whisper\nLog", () => isDebugWhisperLog, on => isDebugWhisperLog = on);
        }

        /// <summary>The voice log's button, and where the log shows.</summary>
        public void DebugVoiceLogButton(Vector2 position, Vector2 logPosition)
        {
            debugVoiceLogPosition = logPosition;
            DebugLogButton("DebugVoiceLog", position, "Voice\nLog", () => isDebugVoiceLog, on => isDebugVoiceLog = on);
        }

        public void DebugVoiceCacheLogButton(Vector2 position)
        {
            DebugLogButton("DebugVoiceCacheLog", position, "Cache\nLog", () => isDebugVoiceCacheLog, on => isDebugVoiceCacheLog = on);
        }

        public void DebugNiceTryButton(Vector2 position)
        {
            DebugLogButton("DebugNiceTry", position, "NiceTry", () => isDebugNiceTry, on => isDebugNiceTry = on);
        }

        /// <summary>
        /// A debug button that opens the recogniser's level edit (Resources Debug/Prefabs/DebugJuliusVoiceLevelEdit):
        /// the lesson pauses as it opens, and resumes once it is closed.
        /// </summary>
        public void DebugJuliusVoiceLevelEdit(Action pause, Action resume)
        {
            RectTransform button = InterfaceButton.Make("DebugJuliusVoiceLevel", InterfaceRectTransformType.UpperLeft, new Vector2(50, -250), new Vector2(100, 100), "Julius\nLv");
            button.SetParent(GameObject.Find("uGuiCanvas/Main/LetterBox").transform, false);
            button.SetAsLastSibling();
            button.gameObject.AddComponent<CanvasGroup>().alpha = 0.5f;
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameObject edit = Instantiate(Resources.Load<GameObject>("Debug/Prefabs/DebugJuliusVoiceLevelEdit"), GameObject.Find("uGuiCanvas").transform, false);
                edit.GetComponent<global::DebugJuliusVoiceLevelEdit>().Init(pause, resume);
            });
        }
    }
}
