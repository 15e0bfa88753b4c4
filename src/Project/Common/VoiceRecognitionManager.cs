/*
 * Runs a speech-input panel: each frame it polls JuliusManager, drives a MicStatus state machine
 * that sets button colors, marks, text, a volume meter and talk-button animations, and fires a
 * judge action when a recognition ends. In auto mode recognition runs continuously; in push mode
 * SpeakButton_OnPointerDown starts it and ReleaseSpeakButton stamps SpeechStop, stops it and waits
 * for JuliusManager to settle. The JuliusCheckFor* coroutines wait for the recording, match it
 * against expected answers through JuliusResult or WhisperConnection, and store pronunciation,
 * impression and fluency in PlayData before calling back. Release clears popups, VoiceText output
 * and the recording, then waits for JuliusManager to reach Non.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ToolSystem.Gfx;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

namespace Project.Common
{
    /// <summary>
    /// Unity component that owns the microphone UI and the shared flags (isAutoMode, isPush,
    /// isJudge, isJuliusRestart, isMicStatusReset, isAutoStop) that the state machine, the talk
    /// buttons and the scoring coroutines read and write. Start must run before any talk button is
    /// used, because it registers the pointer and tap handlers and creates the WhisperConnection
    /// that the scoring coroutines call. Callback_VoicePlayButtonSetValidAction must be assigned
    /// before ChangeMicStatus enters speak or push, since both cases invoke it directly.
    /// </summary>
    public class VoiceRecognitionManager : PrefabObjectBase
    {
        /// <summary>
        /// The ordinal is turned into a two-digit animation name by ChangeMicColor, so ok plays
        /// "00", listen "01", noListen "02" and wait "03"; reordering or inserting members changes
        /// which animation each color plays.
        /// </summary>
        [Serializable]
        public enum MicColor
        {
            ok,
            listen,
            noListen,
            wait,
        }

        /// <summary>
        /// Also mapped by ordinal in ChangeMicMark: ok plays "00", wait "01" and non "02", so the
        /// member order must match the animation names of the mark views.
        /// </summary>
        [Serializable]
        public enum MicMark
        {
            ok,
            wait,
            non,
        }

        /// <summary>
        /// ChangeMicStatus switches on this value, and ChangeMicText formats its ordinal as the
        /// text animation name, from speak "00" through pre_push "07". pre_push is added last, so
        /// existing members keep their numbers; its own case overrides the text back to the push
        /// animation.
        /// </summary>
        [Serializable]
        public enum MicStatus
        {
            speak,
            listening,
            justawait,
            judging,
            auto,
            push,
            non,
            pre_push,
        }

        /// <summary>
        /// SkipButtonStateChange plays white as "00" and purple as "01" on every skip part; next is
        /// not used as an animation number but gets its own mix of part animations and the next
        /// sprite.
        /// </summary>
        [Serializable]
        public enum SkipStatus
        {
            white,
            purple,
            next,
        }

        /// <summary>
        /// Records which prompt banner is out, so ShowSpeakNow and ShowPushToTalk can skip a
        /// request that would show the banner already shown or hide one when none is out.
        /// </summary>
        [Serializable]
        public enum SpeakIconStatus
        {
            non,
            SpeakNow,
            PushtoTalk,
        }

        /// <summary>
        /// Root view; Start plays "st_wait" once and then holds on "st_stop".
        /// </summary>
        [SerializeField]
        private UguiInfoComponent m_base;

        /// <summary>
        /// Added to the valid button list in Start, so OtherButtonSetValid enables and disables it
        /// with the others; GetSkipButton returns its LayoutUGUIButton.
        /// </summary>
        [SerializeField]
        private UguiInfoComponent m_skipButton;
        [SerializeField]
        private Button m_newSkipButton;
        [SerializeField]
        private Image m_skipImage;
        [SerializeField]
        private Sprite m_skipSprite;
        [SerializeField]
        private Sprite m_nextSprite;
        /// <summary>
        /// SkipButtonStateChange does nothing unless this list holds exactly three entries, because
        /// the next state addresses indices 0, 1 and 2 directly.
        /// </summary>
        [SerializeField]
        private List<UguiInfoComponent> m_skipButtonPartsList;

        /// <summary>
        /// Both mode buttons call MicOnOffButton_OnClick, so either one toggles between auto and
        /// push; they show animation "00" in auto mode and "01" in push mode.
        /// </summary>
        [SerializeField]
        private UguiInfoComponent m_micOnButton;

        [SerializeField]
        private UguiInfoComponent m_micOffButton;

        [SerializeField]
        private UguiInfoComponent m_micChangeEffect;

        /// <summary>
        /// When false, MonitoringJulius ignores recognition progress and only exits JuliusManager
        /// once it reaches End. It mirrors isAutoMode after each mode change, is set true when a
        /// push starts and false when ReleaseSpeakButton finishes.
        /// </summary>
        public bool isMicOn { get; set; }

        [SerializeField]
        private UguiInfoComponent m_speakNow;

        [SerializeField]
        private UguiInfoComponent m_pushToTalk;

        [SerializeField]
        private UguiInfoComponent m_autoButton;

        /// <summary>
        /// The color, frame, text and mark components below are AbsoluteLayouts; ChangeMicColor,
        /// ChangeMicText and ChangeMicMark play the same numbered animation on every child view of
        /// each one, and the effect views are scrubbed to a frame by ChangeMicVolume.
        /// </summary>
        [SerializeField]
        private UguiInfoComponent m_autoButtonColor;

        [SerializeField]
        private UguiInfoComponent m_autoButtonFrame;

        [SerializeField]
        private UguiInfoComponent m_autoButtonEffect;

        [SerializeField]
        private UguiInfoComponent m_autoButtonText;

        [SerializeField]
        private UguiInfoComponent m_autoButtonMark;

        /// <summary>
        /// Start attaches an EventTrigger to this button so that holding it starts recognition and
        /// lifting the pointer releases it; ChangeMicStatus enables it only in the push state.
        /// </summary>
        [SerializeField]
        private UguiInfoComponent m_pushButton;
        /// <summary>
        /// Tap alternative to holding the push button: the start button begins speaking and the end
        /// button releases it. StartEndTalkButtonChange keeps only one of the two active in push
        /// mode, swapping them after their out animation finishes.
        /// </summary>
        [SerializeField]
        private Button m_startToTalkButton;
        [SerializeField]
        private Button m_endToTalkButton;
        /// <summary>
        /// Shown only in auto mode and never clickable, since Start disables it; it still takes
        /// part in TalkButtonActive and in the push-state check of which buttons are visible.
        /// </summary>
        [SerializeField]
        private Button m_autoObjectButton;
        /// <summary>
        /// All four animators are set in Start to keep their state when disabled, so a button
        /// deactivated mid-animation resumes the same state when shown again.
        /// </summary>
        [SerializeField]
        private Animator m_startToTalkAnimator;
        [SerializeField]
        private Animator m_endToTalkAnimator;
        [SerializeField]
        private Animator m_autoObjectAnimator;
        /// <summary>
        /// m_micWait and m_micSpeak are shown at most one at a time; MicStatusChange either hides
        /// both or shows exactly one of them.
        /// </summary>
        [SerializeField]
        private GameObject m_micWait;
        [SerializeField]
        private GameObject m_micSpeak;
        [SerializeField]
        private Animator m_micSpeakAnimator;
        [SerializeField]
        private GameObject m_mic;
        [SerializeField]
        private GameObject m_meterGage;
        /// <summary>
        /// Bars lit from index 0 upward by MetaerGage in proportion to the current volume; their
        /// count sets the volume step per bar.
        /// </summary>
        [SerializeField]
        private List<GameObject> m_meterGageList;

        [SerializeField]
        private UguiInfoComponent m_pushButtonColor;

        [SerializeField]
        private UguiInfoComponent m_pushButtonFrame;

        [SerializeField]
        private UguiInfoComponent m_pushButtonEffect;

        [SerializeField]
        private UguiInfoComponent m_pushButtonText;

        [SerializeField]
        private UguiInfoComponent m_pushButtonMark;
        /// <summary>
        /// Question icons placed over the shown character by SetQuestionIconSayagain; at most the
        /// first three entries are used there, while hiding covers the whole list.
        /// </summary>
        [SerializeField]
        private List<UguiInfoComponent> m_questionIcoSayagainList;

        /// <summary>
        /// Set through SetMainObject; the TOEIC quiz coroutine searches its children for a
        /// ChoiceControl, so it must be set before that coroutine picks an answer.
        /// </summary>
        public GameObject m_bodyObj;
        /// <summary>
        /// Zero-based dictionary index: SetDictIndex stores the caller's one-based value minus one,
        /// and GetSpeakPart adds the one back for the phoneme request.
        /// </summary>
        private int m_juliusIndex = 0;
        public bool isSkip = false;
        SpeakIconStatus m_speakIconStatus = SpeakIconStatus.non;

        /// <summary>
        /// Current state; ChangeMicStatus returns without doing anything when asked for this same
        /// value, so UI updates run only on a real change.
        /// </summary>
        public MicStatus m_micStatus = MicStatus.non;

        /// <summary>
        /// Defaults to auto mode; MicOnOffButton_Init replaces it with the value stored in
        /// PlayData, and both MicStateChange overloads write it back there.
        /// </summary>
        public bool isAutoMode = true;
        /// <summary>
        /// True from the moment a release is accepted until ReleaseSpeakButton finishes; while set,
        /// a new pointer-down is ignored and a second release is not queued.
        /// </summary>
        private bool isPush = false;
        /// <summary>
        /// Set on the first Recognition status seen and cleared at End, where it chooses between
        /// calling the judge action and simply exiting JuliusManager.
        /// </summary>
        public bool isJudge = false;
        private List<GameObject> m_validButtonList = new List<GameObject>();
        /// <summary>
        /// Cycling value used to animate the volume effect while speech is recognized; it climbs by
        /// 0.1 per frame with nonzero volume and wraps to 0 after passing 1.
        /// </summary>
        private float m_volumeCnt;
        /// <summary>
        /// Called at End after a recognition was seen; SetJudgeAction keeps the first action given
        /// and ignores later ones.
        /// </summary>
        private UnityAction m_juliusJudgeAction;
        /// <summary>
        /// Toggle registered with isMenu true; it is disabled while the push button is held and
        /// re-enabled on release outside the quiz mode.
        /// </summary>
        private GameObject m_validMenuButton;
        /// <summary>
        /// Cleared while a push release is judged; the push state skips its talk-button setup while
        /// it is false, and StartEndTalkButtonChange waits for it to become true before showing the
        /// start button again.
        /// </summary>
        public bool isJuliusRestart = true;
        /// <summary>
        /// Disabled by StopJulius so no UI input arrives while JuliusManager shuts down, and
        /// re-enabled once it reports Initialize.
        /// </summary>
        private EventSystem m_eventSystem;

        public Action<bool> Callback_MicModeChange;
        public Action<bool> Callback_VoicePlayButtonSetValidAction;

        public GameObject m_charImageObjects;

        // アプリ背面時にJuliusが誤認識しないよう制御
        public bool isPause = false;
        // Juliusが認識動作（発話中）の途中でアプリ背面になった場合、判定前提の制御（終了）を行わないように一時変数を用意
        private bool isAutoStop = false;
        /// <summary>
        /// Set by Update after an automatic stop; the next push or pre_push transition reads it to
        /// hide the mic wait and speak indicators, then clears it.
        /// </summary>
        private bool isMicStatusReset = false;
        /// <summary>
        /// Created in Start and shared by every scoring coroutine that takes the IsUseWhisper path.
        /// </summary>
        private WhisperConnection whisperConnection;

        /// <summary>
        /// Turns listening on and parks both prompt banners on their hidden "non" animation before
        /// any state change shows one.
        /// </summary>
        public override void OptionSetting()
        {
            isMicOn = true;
            m_speakNow.View.StartAnimGoStop("non");
            m_pushToTalk.View.StartAnimGoStop("non");
        }


        private void Start()
        {
            // Kept for StopJulius, which switches input off while JuliusManager stops.
            m_eventSystem = FindObjectOfType<EventSystem>();

            // Question icons start hidden; SetQuestionIconSayagain enables them on demand.
            foreach (UguiInfoComponent component in m_questionIcoSayagainList)
            {
                component.View.enabled = false;
            }
            m_micOnButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(MicOnOffButton_OnClick);
            m_micOffButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(MicOnOffButton_OnClick);
            // Registers the skip button so OtherButtonSetValid enables and disables it together
            // with the other registered buttons.
            AddValidButton(m_skipButton.gameObject);

            // 話すボタンの長押し検出
            EventTrigger trigger = m_pushButton.gameObject.AddComponent<EventTrigger>();

            // Holding the push button calls SpeakButton_OnPointerDown and lifting it calls
            // SpeakButton_OnPointerUp with isRelease true, the same pair the start and end tap
            // buttons use.
            EventTrigger.Entry PointerDown = new EventTrigger.Entry();
            PointerDown.eventID = EventTriggerType.PointerDown;
            PointerDown.callback.AddListener((x) => SpeakButton_OnPointerDown());
            trigger.triggers.Add(PointerDown);

            EventTrigger.Entry PointerUp = new EventTrigger.Entry();
            PointerUp.eventID = EventTriggerType.PointerUp;
            PointerUp.callback.AddListener((x) => SpeakButton_OnPointerUp());
            trigger.triggers.Add(PointerUp);

            // 話すボタンのタッチ検出
            m_startToTalkButton.onClick.AddListener(SpeakButton_OnPointerDown);
            m_endToTalkButton.onClick.AddListener(() => SpeakButton_OnPointerUp());
            m_autoObjectButton.enabled = false;

            // When JuliusManager stops on its own it calls this with isRelease false, which only
            // sets isAutoStop when no release is under way; Update then resets the talk buttons on
            // the next frame.
            JuliusManager.Instance.StopJuliusAction = () => SpeakButton_OnPointerUp(false);

            // Animator
            m_startToTalkAnimator.keepAnimatorStateOnDisable = true;
            m_endToTalkAnimator.keepAnimatorStateOnDisable = true;
            m_autoObjectAnimator.keepAnimatorStateOnDisable = true;
            m_micSpeakAnimator.keepAnimatorStateOnDisable = true;

            // Must exist before any scoring coroutine runs with IsUseWhisper set, since they call
            // WhisperRequest and CheckAnser on it.
            whisperConnection = new WhisperConnection();

            m_base.View.StartAnimGoStop("st_wait", "st_stop");
        }

        /// <summary>
        /// Polls recognition every frame, then consumes the isAutoStop flag: it puts the start
        /// button back, sets isMicStatusReset for the next push or pre_push transition, and clears
        /// the flag so this runs once per stop.
        /// </summary>
        private void Update()
        {
            MonitoringJulius();
            if (isAutoStop)
            {
                StartTalkButtonActive(true);
                isMicStatusReset = true;
                isAutoStop = false;
            }
        }

        public void SetMainObject(GameObject obj)
        {
            m_bodyObj = obj;
        }

        /// <summary>
        /// Every object is appended to the list, duplicates included; passing isMenu also remembers
        /// it as the menu toggle that pointer-down disables, replacing any earlier one.
        /// </summary>
        public void AddValidButton(GameObject obj, bool isMenu = false)
        {
            if (isMenu)
            {
                m_validMenuButton = obj;
            }
            m_validButtonList.Add(obj);
        }

        /// <summary>
        /// Juliusの状況監視
        /// </summary>
        public void MonitoringJulius()
        {
            // With listening on, each JuliusManager status is handled; Non, Initialize and Start
            // need nothing from this side.
            if (isMicOn)
            {
                JuliusManager.Status juliusStatus = JuliusManager.GetStatus();
                switch (juliusStatus)
                {
                    case JuliusManager.Status.Non:
                    case JuliusManager.Status.Initialize:
                    case JuliusManager.Status.Start:
                        break;
                    case JuliusManager.Status.Recognition:
                        // 認識中
                        if (!isJudge)
                        {
                            // The first Recognition frame flips isJudge and moves to listening
                            // once; later frames of the same recognition only animate the volume.
                            isJudge = true;
                            ChangeMicStatus(MicStatus.listening);
                        }
                        // Example of the cycle: frames with volume pass 0.0, 0.1 … about 1.0 to
                        // ChangeMicVolume, the counter then reaches about 1.1 and is reset to 0
                        // before the next call, so the effect frame runs from 0 to about 100 and
                        // restarts.
                        if (JuliusManager.Instance.GetVolume() > 0.0f)
                        {
                            if (m_volumeCnt > 1.0f)
                            {
                                m_volumeCnt = 0.0f;
                            }
                            ChangeMicVolume(m_volumeCnt);
                            m_volumeCnt += 0.1f;
                        }
                        break;
                    // Push mode shows judging as soon as recognition is ending, unless the app is
                    // paused; auto mode waits until End to switch.
                    case JuliusManager.Status.ToEnd:
                        // 終了待ち
                        if (!isAutoMode && !isPause)
                        {
                            ChangeMicStatus(MicStatus.judging);
                        }
                        break;
                    // End clears the pause flag. If a recognition was seen, auto mode shows
                    // judging and the judge action runs; otherwise nothing was heard and
                    // JuliusManager is simply exited.
                    case JuliusManager.Status.End:
                        isPause = false;
                        Debug.Log("-- 音声入力受付終了 --");
                        if (isJudge)
                        {
                            isJudge = false;
                            if (isAutoMode)
                            {
                                ChangeMicStatus(MicStatus.judging);
                            }
                            if (m_juliusJudgeAction != null)
                            {
                                // 正解判定
                                m_juliusJudgeAction();
                            }
                        }
                        else
                        {
                            JuliusManager.Instance.Exit();
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // With listening off, a recognition that reaches End is exited and the panel drops
                // to justawait, without judging anything.
                JuliusManager.Status juliusStatus = JuliusManager.GetStatus();
                if (juliusStatus == JuliusManager.Status.End)
                {
                    JuliusManager.Instance.Exit();
                    ChangeMicStatus(MicStatus.justawait);
                }
            }
        }

        /// <summary>
        /// The first non-null action is kept for good; later calls return without replacing it.
        /// </summary>
        public void SetJudgeAction(UnityAction action)
        {
            if (m_juliusJudgeAction != null)
            {
                return;
            }

            m_juliusJudgeAction = action;
        }

        public bool LoadJuliusDictionary(ScenarioData scenarioData)
        {
            bool result = true;
            // Counts scenario lines with nonempty JuliusText and tries dictionaries named Name +
            // "_Dict1" up to that count, stopping at the first missing file. Example: three such
            // lines with "_Dict2" missing loads only "_Dict1".
            int juliusTextCnt = scenarioData.ScenarioList.Where(x => !string.IsNullOrEmpty(x.JuliusText)).ToList().Count;
            for (int i = 1; i <= juliusTextCnt; i++)
            {
                if (JuliusManager.Instance.ExistsDictionaryFile(scenarioData.Name, scenarioData.Name + "_Dict" + i, DataManager.ScenarioType.Quest))
                {
                    JuliusManager.Instance.SetDictionary(scenarioData.Name, scenarioData.Name + "_Dict" + i, DataManager.ScenarioType.Quest);
                    Debug.Log(scenarioData.Name + "_Dict" + i + " を辞書登録");
                }
                else
                {
                    Debug.Log(scenarioData.Name + "_Dict" + i + " の登録に失敗");
                    break;
                }
            }

            // Returns false only when JuliusManager reports no loaded dictionaries; otherwise
            // every loaded dictionary is disabled, so none is active until the caller enables one.
            if (JuliusManager.Instance.GetLoadDictionarys.Count <= 0)
            {
                Debug.Log("辞書がロードできなかった");
                result = false;
            }
            else
            {
                Debug.Log("ロードした辞書の件数:" + JuliusManager.Instance.GetLoadDictionarys.Count);
                for (int i = 0; i < JuliusManager.Instance.GetLoadDictionarys.Count; i++)
                {
                    JuliusManager.Instance.DisableDictionary(JuliusManager.Instance.GetLoadDictionarys[i]);
                }
            }

            return result;
        }

        public bool LoadJuliusDictionary(int packId, List<int> dictionaryIdList)
        {
            bool result = true;
            // Initializes JuliusManager before loading, unlike the scenario overload and the
            // single-dictionary overload.
            JuliusManager.Instance.Initialize();
            if (PlayData.Instance.isDebugMemory)
            {
                Debug.Log("SayIt Load Memory Julius Init: " + PlayData.Instance.GetMemory());
            }

            // Missing dictionaries are logged and skipped rather than stopping the loop. Example:
            // five ids with four files found returns true and logs "4/5"; the loaded ones are then
            // all disabled.
            foreach (int dictionaryId in dictionaryIdList)
            {
                if (JuliusManager.Instance.ExistsDictionaryFile(packId, dictionaryId))
                {
                    JuliusManager.Instance.SetDictionary(packId, dictionaryId);
                }
                else
                {
                    Debug.Log("[" + dictionaryId + "] の辞書が見つからなかった");
                }
                if (PlayData.Instance.isDebugMemory)
                {
                    Debug.Log("SayIt Load Memory Julius : " + PlayData.Instance.GetMemory());
                }
            }

            if (JuliusManager.Instance.GetLoadDictionarys.Count <= 0)
            {
                Debug.Log("辞書が1件もロードできなかった");
                result = false;
            }
            else
            {
                Debug.Log("ロードした辞書の件数: " + JuliusManager.Instance.GetLoadDictionarys.Count + "/" + dictionaryIdList.Count);
                for (int i = 0; i < JuliusManager.Instance.GetLoadDictionarys.Count; i++)
                {
                    JuliusManager.Instance.DisableDictionary(JuliusManager.Instance.GetLoadDictionarys[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads one dictionary without initializing or disabling anything; returns true only when
        /// the file exists and was set.
        /// </summary>
        public bool LoadJuliusDictionary(int packId, int dictId)
        {
            bool result = false;
            if (JuliusManager.Instance.ExistsDictionaryFile(packId, dictId))
            {
                JuliusManager.Instance.SetDictionary(packId, dictId);
                result = true;
            }
            else
            {
                Debug.Log("[" + dictId + "] の辞書が見つからなかった");
            }
            return result;
        }

        /// <summary>
        /// Starts the meter coroutine alongside recognition; it keeps running only while
        /// JuliusManager reports Start or Recognition and clears the bars when it exits.
        /// </summary>
        public void StartJulius(bool withAudioOutput=false)
        {
            JuliusManager.Instance.StartJulius(withAudioOutput);
            StartCoroutine(MetaerGage());

            Debug.Log("-- 音声入力受付開始 --");
        }

        /// <summary>
        /// Blocks all UI input through the EventSystem and waits, with no time limit, until
        /// JuliusManager reports Initialize before restoring input.
        /// </summary>
        public IEnumerator StopJulius()
        {
            m_eventSystem.enabled = false;
            Debug.Log("■ Juliusを停止 ■");
            JuliusManager.Instance.Stop();

            while (JuliusManager.GetStatus() != JuliusManager.Status.Initialize)
            {
                yield return null;
            }

            m_eventSystem.enabled = true;
            yield return null;
        }


        /// <summary>
        /// Sayit用に独自呼び出し
        /// </summary>
        /// <returns></returns>
        public IEnumerator JuliusCheckForSayIt(int packId, int dictId, string voiceText, string juliusText,
                                               Action<string> recogtextCallback,
                                               bool isFileClear=true,
                                               Action<bool> resultCallback=null)
        {
            // Stays false unless the spoken text matched juliusText (or the debug answer count is
            // set); it is handed to resultCallback at the end.
            bool result = false;

            string recogText = "";
            JuliusResult juliusResult = JuliusManager.Instance.GetResult();
            // Takes the first pass-2 hypothesis, upper-cased and trimmed; recogText stays empty
            // when there is none.
            if (juliusResult.isPass2.Count > 0)
            {
                //ひらがながおかしくなるので大文字に変換。区別ないからおｋ
                recogText = juliusResult.isPass2[0].GetStrResult().ToUpper().TrimStart().TrimEnd();
            }
            Debug.Log("JuliusCheckForSayIt:ユーザー発話文字列=" + recogText);

            List<string> answerList = new List<string>();
            answerList.Add(juliusText);

            // Debug branch, taken whenever isDebugSayItAnswerCount is not -1: it always reports
            // success, computes the scores, then replaces pronunciation, impression and fluency
            // with the PlayData debug values before storing them.
            if (PlayData.Instance.isDebugSayItAnswerCount != -1)
            {
                int idx = juliusResult.CheckAnser(answerList);
                result = true;
                float pronunciation = juliusResult.GetPronunciation(juliusText);
                float impression = juliusResult.GetImpression();
                float fluency = 0f;

                float playTime = 0f;
                // Fluency needs the sample's length. With voice text enabled and not on ChromeBook
                // or Android organization builds, VoiceText synthesizes the sample; otherwise the
                // stored clip is used, in its mp3 form on those builds.
                if (PlayData.Instance.isVoiceText && !PlayData.IsChromeBook() && !PlayData.IsAndroidOrganization())
                {
                    yield return GetPlayTimeForScoringFluency(voiceText, x => { playTime = x; });
                }
                else
                {
                    // 音声ファイルの再生時間を取得
                    AudioClip clip;
                    if (PlayData.IsChromeBook() || PlayData.IsAndroidOrganization())
                    {
                        clip = DataManager.Instance.GetSayItAudioClip_ChromeMp3(packId, dictId, 1);
                    }
                    else
                    {
                        clip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                    }
                    if (clip != null)
                    {
                        playTime = clip.length;
                        Debug.Log("サンプル音声ファイルの再生時間：" + playTime);
                    }
                    else
                    {
                        Debug.Log("サンプル音声テキスト：" + voiceText);
                        float charInterval = voiceText.Contains(" ") ? 0.08f : 0.15f;
                        playTime = voiceText.Length * charInterval;
                        Debug.LogFormat("サンプル音声ファイルの再生時間(文字数 * {0})：{1}", charInterval, playTime);
                    }
                }
                fluency = juliusResult.GetFluency(playTime);

                // デバッグ値を仮セット
                pronunciation = PlayData.Instance.DebugPronunciation;
                impression = PlayData.Instance.DebugImpression;
                fluency = PlayData.Instance.DebugFluency;
                PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);
            }
            else
            {
                // Waits, with no time limit, until the result has a RecEnd time; until then the
                // event time still equals DateTime.MinValue.
                PhonemeInfo phonemeInfo = null;
                bool isJulius = false;

                // Julius結果が取れるまで待つ
                while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.RecEnd) == DateTime.MinValue)
                {
                    yield return null;
                }

                // The Whisper request reads the recording file, so the wave file may only be
                // cleared after it returns; isFileClear lets the caller keep the file for later
                // use, for example through GetRecordingFile.
                if (PlayData.Instance.IsUseWhisper)
                {
                    phonemeInfo = new PhonemeInfo();
                    phonemeInfo.part = GetSpeakPart();
                    yield return juliusResult.GetPhoneme(r => phonemeInfo.phoneme = r);
                    yield return whisperConnection.WhisperRequest(JuliusManager.Instance.GetResult().GetRecordingFilePath(), answerList);
                    if (isFileClear)
                    {
                        juliusResult.ClearWaveFile();
                    }
                    // CheckAnser returns a match index, with a negative value meaning no match;
                    // here any index of the single answer counts as correct.
                    isJulius = whisperConnection.CheckAnser(answerList, whisperConnection.WhisperText, recogText) >= 0;
                }
                else
                {
                    if (isFileClear)
                    {
                        juliusResult.ClearWaveFile();
                    }
                    isJulius = juliusResult.CheckAnser(answerList) >= 0;
                }

                // SpeechStop is stamped by ReleaseSpeakButton; a result without it is rejected
                // even when the text matched.
                if (juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop).Equals(DateTime.MinValue))
                {
                    Debug.Log(String.Format("JuliusResult.EventTime.SpeechStop：{0}, DateTime.MinValue{1}", juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop), DateTime.MinValue));
                    Debug.Log("Whisper判定検証用：バックグラウンドからの復帰で呼ばれていない");                    
                    isJulius = false;
                }

                // On a match the three scores are computed with the same play-time rules as the
                // debug branch and stored; on a miss Score is set to -1.
                if (isJulius)
                {
                    result = true;
                    float pronunciation = juliusResult.GetPronunciation(juliusText);
                    float impression = juliusResult.GetImpression();
                    float fluency = 0f;

                    float playTime = 0f;
                    if (PlayData.Instance.isVoiceText && !PlayData.IsChromeBook() && !PlayData.IsAndroidOrganization())
                    {
                        yield return GetPlayTimeForScoringFluency(voiceText, x => { playTime = x; });
                    }
                    else
                    {
                        // 音声ファイルの再生時間を取得
                        AudioClip clip;
                        if (PlayData.IsChromeBook() || PlayData.IsAndroidOrganization())
                        {
                            clip = DataManager.Instance.GetSayItAudioClip_ChromeMp3(packId, dictId, 1);
                        }
                        else
                        {
                            clip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                        }
                        if (clip != null)
                        {
                            playTime = clip.length;
                            Debug.Log("サンプル音声ファイルの再生時間：" + playTime);
                        }
                        else
                        {
                            Debug.Log("サンプル音声テキスト：" + voiceText);
                            float charInterval = voiceText.Contains(" ") ? 0.08f : 0.15f;
                            playTime = voiceText.Length * charInterval;
                            Debug.LogFormat("サンプル音声ファイルの再生時間(文字数 * {0})：{1}", charInterval, playTime);
                        }
                    }
                    fluency = juliusResult.GetFluency(playTime);
                    PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);
                }
                else
                {
                    Debug.Log("不正解");
                    PlayData.Instance.Score = -1f;
                }
            }

            // recogtextCallback is required and always called; resultCallback is optional.
            recogtextCallback(recogText);
            resultCallback?.Invoke(result);
        }

        /// <summary>
        /// SayItDescribeThePictures用
        /// </summary>
        /// <returns></returns>
        public IEnumerator JuliusCheckForSayItDescribeThePictures(int packId, int dictId, List<QuestionDetails> choiceList,
                                                                  Action<string> recogTextCallback,
                                                                  Action<string> resultCallback
                                                                )
        {
            // Holds the English answer of the matched choice, or stays empty when nothing matched.
            string result="";

            string recogText = "";
            JuliusResult juliusResult = JuliusManager.Instance.GetResult();
            if (juliusResult.isPass2.Count > 0)
            {
                //ひらがながおかしくなるので大文字に変換。区別ないからおｋ
                recogText = juliusResult.isPass2[0].GetStrResult().ToUpper().TrimStart().TrimEnd();
            }
            Debug.Log("JuliusCheckForSayItDescribeThePictures:Say It DescribeThePictures用:ユーザー発話文字列=" + recogText);

            List<string> answerList = new List<string>();
            // answerList follows choiceList order, so an index returned by CheckAnser also indexes
            // choiceList.
            foreach (QuestionDetails question in choiceList) {
                answerList.Add(question.juliusText);
            }
            
            // Debug branch: the chosen index is the debug answer count when it is below the number
            // of choices, else 0. Example: with three choices a count of 2 picks the third, a
            // count of 5 picks the first.
            if (PlayData.Instance.isDebugSayItAnswerCount != -1 )
            {
                int idx = juliusResult.CheckAnser(answerList);
                if (PlayData.Instance.isDebugSayItAnswerCount < choiceList.Count)
                {
                    idx = PlayData.Instance.isDebugSayItAnswerCount;
                }
                else
                {
                    idx = 0;
                }
                float pronunciation = juliusResult.GetPronunciation(choiceList[idx].juliusText);
                float impression = juliusResult.GetImpression();
                float fluency = 0f;

                float playTime = 0f;
                // Unlike JuliusCheckForSayIt, voice text is used on every platform here, and a
                // missing clip leaves the play time at 0 instead of estimating it from the text.
                if (PlayData.Instance.isVoiceText)
                {
                    yield return GetPlayTimeForScoringFluency(choiceList[idx].voiceText, x => { playTime = x; });
                }
                else
                {
                    // 音声ファイルの再生時間を取得
                    AudioClip clip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                    if (clip != null)
                    {
                        playTime = clip.length;
                    }
                    else
                    {
                        Debug.Log("音声ファイルがないので流暢は0点");
                    }
                }
                fluency = juliusResult.GetFluency(playTime);

                // デバッグ値を仮セット
                pronunciation = PlayData.Instance.DebugPronunciation;
                impression = PlayData.Instance.DebugImpression;
                fluency = PlayData.Instance.DebugFluency;
                PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);

                result = choiceList[idx].answerEn;
                Debug.Log("JuliusCheckForSayItDescribeThePictures : " + result);
            }
            else
            {
                PhonemeInfo phonemeInfo = null;
                int idx = 0;

                // Julius結果が取れるまで待つ
                while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.RecEnd) == DateTime.MinValue)
                {
                    yield return null;
                }

                // Same wait, Whisper or JuliusResult match and SpeechStop check as
                // JuliusCheckForSayIt, except the wave file is always cleared and the match index
                // picks among several choices.
                if (PlayData.Instance.IsUseWhisper)
                {
                    phonemeInfo = new PhonemeInfo();
                    phonemeInfo.part = GetSpeakPart();
                    yield return juliusResult.GetPhoneme(r => phonemeInfo.phoneme = r);
                    yield return whisperConnection.WhisperRequest(JuliusManager.Instance.GetResult().GetRecordingFilePath(), answerList);
                    juliusResult.ClearWaveFile();

                    idx = whisperConnection.CheckAnser(answerList, whisperConnection.WhisperText, recogText);
                }
                else
                {
                    juliusResult.ClearWaveFile();
                    idx = juliusResult.CheckAnser(answerList);
                }
                if (juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop).Equals(DateTime.MinValue))
                {
                    Debug.Log("Whisper判定検証用：バックグラウンドからの復帰で呼ばれていない");
                    idx = -1;
                }
                if (idx >= 0)
                {
                    result = choiceList[idx].answerEn;
                    float pronunciation = juliusResult.GetPronunciation(choiceList[idx].juliusText);
                    float impression = juliusResult.GetImpression();
                    float fluency = 0f;

                    float playTime = 0f;
                    if (PlayData.Instance.isVoiceText)
                    {
                        yield return GetPlayTimeForScoringFluency(choiceList[idx].voiceText, x => { playTime = x; });
                    }
                    else
                    {
                        // 音声ファイルの再生時間を取得
                        AudioClip clip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                        if (clip != null)
                        {
                            playTime = clip.length;
                        }
                        else
                        {
                            Debug.Log("音声ファイルがないので流暢は0点");
                        }
                    }
                    fluency = juliusResult.GetFluency(playTime);

                    PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);
                }
                else
                {
                    Debug.Log("不正解");
                    PlayData.Instance.Score = -1f;
                }
            }

            // Both callbacks are required here; resultCallback receives an empty string when no
            // choice matched.
            recogTextCallback(recogText);
            resultCallback(result);
        }

        /// <summary>
        /// Follows the same flow as the picture-description check but reports the matched choice's
        /// Japanese answer; on no match it only logs, leaving Score unchanged, and resultCallback
        /// is optional.
        /// </summary>
        public IEnumerator JuliusCheckForGiveExample(int packId, int dictId, List<QuestionDetails> choiceList,
                                                      Action<string> recogtextCallback,
                                                      Action<string> resultCallback=null
                                                     )
        {
            string result ="";
            string recogText = "";
            JuliusResult juliusResult = JuliusManager.Instance.GetResult();
            if (juliusResult.isPass2.Count > 0)
            {
                //ひらがながおかしくなるので大文字に変換。区別ないからおｋ
                recogText = juliusResult.isPass2[0].GetStrResult().ToUpper().TrimStart().TrimEnd();
            }
            Debug.Log("JuliusCheckForSayItDescribeThePictures:Give Example用:ユーザー発話文字列=" + recogText);

            List<string> answerList = new List<string>();
            foreach (QuestionDetails question in choiceList)
            {
                answerList.Add(question.juliusText);
            }

            if (PlayData.Instance.isDebugSayItAnswerCount != -1)
            {
                int idx = juliusResult.CheckAnser(answerList);
                if (PlayData.Instance.isDebugSayItAnswerCount < choiceList.Count)
                {
                    idx = PlayData.Instance.isDebugSayItAnswerCount;
                }
                else
                {
                    idx = 0;
                }
                float pronunciation = juliusResult.GetPronunciation(choiceList[idx].juliusText);
                float impression = juliusResult.GetImpression();
                float fluency = 0f;

                float playTime = 0f;
                if (PlayData.Instance.isVoiceText)
                {
                    yield return GetPlayTimeForScoringFluency(choiceList[idx].voiceText, x => { playTime = x; });
                }
                else
                {
                    // 音声ファイルの再生時間を取得
                    AudioClip clip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                    if (clip != null)
                    {
                        playTime = clip.length;
                    }
                    else
                    {
                        Debug.Log("音声ファイルがないので流暢は0点");
                    }
                }
                fluency = juliusResult.GetFluency(playTime);

                // デバッグ値を仮セット
                pronunciation = PlayData.Instance.DebugPronunciation;
                impression = PlayData.Instance.DebugImpression;
                fluency = PlayData.Instance.DebugFluency;
                PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);

                // Debug branch result: the Japanese answer of the debug-selected choice.
                result = choiceList[idx].answerJp;
            }
            else
            {
                PhonemeInfo phonemeInfo = null;
                int idx = 0;

                // Julius結果が取れるまで待つ
                while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.RecEnd) == DateTime.MinValue)
                {
                    yield return null;
                }

                if (PlayData.Instance.IsUseWhisper)
                {
                    phonemeInfo = new PhonemeInfo();
                    phonemeInfo.part = GetSpeakPart();
                    yield return juliusResult.GetPhoneme(r => phonemeInfo.phoneme = r);
                    yield return whisperConnection.WhisperRequest(JuliusManager.Instance.GetResult().GetRecordingFilePath(), answerList);
                    juliusResult.ClearWaveFile();

                    idx = whisperConnection.CheckAnser(answerList, whisperConnection.WhisperText, recogText);
                }
                else
                {
                    juliusResult.ClearWaveFile();
                    idx = juliusResult.CheckAnser(answerList);
                }
                if (juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop).Equals(DateTime.MinValue))
                {
                    Debug.Log(String.Format("JuliusResult.EventTime.SpeechStop：{0}, DateTime.MinValue{1}", juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop), DateTime.MinValue));
                    Debug.Log("Whisper判定検証用：バックグラウンドからの復帰で呼ばれていない");                    
                    idx = -1;
                }
                // A negative index, from a miss or from the SpeechStop check, skips scoring and
                // leaves result empty.
                if (idx >= 0)
                {
                    result = choiceList[idx].answerJp;
                    float pronunciation = juliusResult.GetPronunciation(choiceList[idx].juliusText);
                    float impression = juliusResult.GetImpression();
                    float fluency = 0f;

                    float playTime = 0f;
                    if (PlayData.Instance.isVoiceText)
                    {
                        yield return GetPlayTimeForScoringFluency(choiceList[idx].voiceText, x => { playTime = x; });
                    }
                    else
                    {
                        // 音声ファイルの再生時間を取得
                        AudioClip clip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                        if (clip != null)
                        {
                            playTime = clip.length;
                        }
                        else
                        {
                            Debug.Log("音声ファイルがないので流暢は0点");
                        }
                    }
                    fluency = juliusResult.GetFluency(playTime);
                    Debug.Log("発話：" + pronunciation + " 印象：" + impression + " 流暢：" + fluency);

                    PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);
                }
                else
                {
                    Debug.Log("該当しない");
                }
            }

            recogtextCallback(recogText);
            resultCallback?.Invoke(result);
        }

        /// <summary>
        /// Reports 1 when the matched choice is marked "OK", 0 when another choice matched, and -1
        /// when nothing matched, and narrows the on-screen choices to the matched one through
        /// ChoiceControl.
        /// </summary>
        public IEnumerator JuliusCheckForToeicQuiz(int packId, int dictId, List<QuestionDetails> choiceList, string seltxt,
                                                        Action<string> seltxtCallback,
                                                        Action<string> recogtextCallback,
                                                        Action<int> resultCallback)
        {
            int result = -1;

            string recogText = "";
            JuliusResult juliusResult = JuliusManager.Instance.GetResult();
            if (juliusResult.isPass2.Count > 0)
            {
                //ひらがながおかしくなるので大文字に変換。区別ないからおｋ
                recogText = juliusResult.isPass2[0].GetStrResult().ToUpper().TrimStart().TrimEnd();
            }
            Debug.Log("JuliusCheckForSayItDescribeThePictures:TOEIC QUIZ用:ユーザー発話文字列=" + recogText);

            List<string> answerList = new List<string>();
            foreach (QuestionDetails question in choiceList)
            {
                answerList.Add(question.juliusText);
            }
            if (PlayData.Instance.isDebugSayItAnswerCount != -1)
            {
                int idx = juliusResult.CheckAnser(answerList);
                if (PlayData.Instance.isDebugSayItAnswerCount < choiceList.Count)
                {
                    idx = PlayData.Instance.isDebugSayItAnswerCount;
                }
                else
                {
                    idx = 0;
                }
                // Choice layout follows the number of choices: 2 gives TYPE_2P, 3 gives TYPE_3P,
                // any other count stays TYPE_1P.
                ChoiceControl.CHOICE_TYPE type = ChoiceControl.CHOICE_TYPE.TYPE_1P;
                switch (choiceList.Count)
                {
                    case 2:
                        type = ChoiceControl.CHOICE_TYPE.TYPE_2P;
                        break;
                    case 3:
                        type = ChoiceControl.CHOICE_TYPE.TYPE_3P;
                        break;
                    default:
                        break;
                }
                // Requires a ChoiceControl somewhere under m_bodyObj.
                m_bodyObj.GetComponentInChildren<ChoiceControl>().HideOtherChoice(type, choiceList[idx].answerEn, choiceList[idx].answerJp);

                float pronunciation = juliusResult.GetPronunciation(choiceList[idx].juliusText);
                float impression = juliusResult.GetImpression();
                float fluency = 0f;

                float playTime = 0f;
                if (PlayData.Instance.isVoiceText)
                {
                    yield return GetPlayTimeForScoringFluency(choiceList[idx].voiceText, x => { playTime = x; });
                }
                else
                {
                    // 音声ファイルの再生時間を取得
                    AudioClip clip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                    if (clip != null)
                    {
                        playTime = clip.length;
                    }
                    else
                    {
                        Debug.Log("音声ファイルがないので流暢は0点");
                    }
                }
                fluency = juliusResult.GetFluency(playTime);

                // デバッグ値を仮セット
                pronunciation = PlayData.Instance.DebugPronunciation;
                impression = PlayData.Instance.DebugImpression;
                fluency = PlayData.Instance.DebugFluency;
                PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);

                // The choice field decides correctness: exactly "OK" scores 1, anything else 0.
                if (choiceList[idx].choice.Equals("OK"))
                {
                    //結果1(Correct Answers)
                    result = 1;
                }
                else
                {
                    //結果0(Incorrect Answers)
                    result = 0;
                }
                // seltxt is replaced by the matched answer text only when the caller passed a
                // non-null value; otherwise seltxtCallback receives it unchanged.
                if (seltxt != null && answerList.Count > 0 && idx >= 0)
                {
                    seltxt = answerList[idx];
                }
            }
            else
            {
                PhonemeInfo phonemeInfo = null;
                int idx = 0;

                // Julius結果が取れるまで待つ
                while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.RecEnd) == DateTime.MinValue)
                {
                    yield return null;
                }

                if (PlayData.Instance.IsUseWhisper)
                {
                    phonemeInfo = new PhonemeInfo();
                    phonemeInfo.part = GetSpeakPart();
                    yield return juliusResult.GetPhoneme(r => phonemeInfo.phoneme = r);
                    yield return whisperConnection.WhisperRequest(JuliusManager.Instance.GetResult().GetRecordingFilePath(), answerList);
                    juliusResult.ClearWaveFile();

                    idx = whisperConnection.CheckAnser(answerList, whisperConnection.WhisperText, recogText);
                }
                else
                {
                    juliusResult.ClearWaveFile();
                    idx = juliusResult.CheckAnser(answerList);
                }
                if (juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop).Equals(DateTime.MinValue))
                {
                    Debug.Log(String.Format("JuliusResult.EventTime.SpeechStop：{0}, DateTime.MinValue{1}", juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop), DateTime.MinValue));
                    Debug.Log("Whisper判定検証用：バックグラウンドからの復帰で呼ばれていない");                    
                    idx = -1;
                }
                // Match found: the choices are narrowed and scored as in the debug branch, but
                // with the computed scores rather than debug values.
                if (idx >= 0)
                {
                    //選択肢表示部を書き換え
                    ChoiceControl.CHOICE_TYPE type = ChoiceControl.CHOICE_TYPE.TYPE_1P;
                    switch (choiceList.Count)
                    {
                        case 2:
                            type = ChoiceControl.CHOICE_TYPE.TYPE_2P;
                            break;
                        case 3:
                            type = ChoiceControl.CHOICE_TYPE.TYPE_3P;
                            break;
                        default:
                            break;
                    }
                    m_bodyObj.GetComponentInChildren<ChoiceControl>().HideOtherChoice(type, choiceList[idx].answerEn, choiceList[idx].answerJp);

                    float pronunciation = juliusResult.GetPronunciation(choiceList[idx].juliusText);
                    float impression = juliusResult.GetImpression();
                    float fluency = 0f;

                    float playTime = 0f;
                    if (PlayData.Instance.isVoiceText)
                    {
                        yield return GetPlayTimeForScoringFluency(choiceList[idx].voiceText, x => { playTime = x; });
                    }
                    else
                    {
                        // 音声ファイルの再生時間を取得
                        AudioClip clip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                        if (clip != null)
                        {
                            playTime = clip.length;
                        }
                        else
                        {
                            Debug.Log("音声ファイルがないので流暢は0点");
                        }
                    }
                    fluency = juliusResult.GetFluency(playTime);
                    Debug.Log("発話：" + pronunciation + " 印象：" + impression + " 流暢：" + fluency);

                    PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);

                    if (choiceList[idx].choice.Equals("OK"))
                    {
                        //結果1(Correct Answers)
                        result = 1;
                    }
                    else
                    {
                        //結果0(Incorrect Answers)
                        result = 0;
                    }
                }
                else
                {
                    Debug.Log("どの選択肢にも該当しない");
                    result = -1;
                }
                if (seltxt != null && answerList.Count > 0 && idx >= 0)
                {
                    seltxt = answerList[idx];
                }
            }

            // All three callbacks are required and called in this order.
            seltxtCallback(seltxt);
            recogtextCallback(recogText);
            resultCallback(result);
        }

        //発話トレーニング
        public IEnumerator JuliusCheckForSpeachTraining(int questId, string voiceText, string juliusText,
                                                 Action<string> recogtextCallback,
                                                 bool isFileClear = true,
                                                 int inCnt=0,
                                                 Action<bool> resultCallback = null)
        {
            // Speech-training variant of JuliusCheckForSayIt with a single expected answer;
            // questId and inCnt choose the sample clip used for fluency.
            bool result = false;

            string recogText = "";
            JuliusResult juliusResult = JuliusManager.Instance.GetResult();
            if (juliusResult.isPass2.Count > 0)
            {
                //ひらがながおかしくなるので大文字に変換。区別ないからおｋ
                recogText = juliusResult.isPass2[0].GetStrResult().ToUpper().TrimStart().TrimEnd();
            }
            Debug.Log("JuliusCheckForSayItDescribeThePictures:発話トレーニング用:ユーザー発話文字列=" + recogText);

            List<string> answerList = new List<string>();
            answerList.Add(juliusText);

            if (PlayData.Instance.isDebugSayItAnswerCount != -1)
            {
                int idx = juliusResult.CheckAnser(answerList);
                result = true;
                float pronunciation = juliusResult.GetPronunciation(juliusText);
                float impression = juliusResult.GetImpression();
                float fluency = 0f;

                float playTime = 0f;
                // Play-time sources: synthesized voice text when enabled off ChromeBook and
                // Android organization builds; for organization builds the organization clip,
                // estimated from the text when missing; otherwise the regular clip, with 0 when
                // missing.
                if (PlayData.Instance.isVoiceText && !PlayData.IsChromeBook() && !PlayData.IsAndroidOrganization())
                {
                    yield return GetPlayTimeForScoringFluency(voiceText, x => { playTime = x; });
                }
                else if (PlayData.Instance.isOrganization)
                {
                    // 音声ファイルの再生時間を取得
                    AudioClip clip = DataManager.Instance.GetSpkngTrAudioClipORG(questId, inCnt, 1);
                    if (clip != null)
                    {
                        playTime = clip.length;
                    }
                    else
                    {
                        Debug.Log("サンプル音声テキスト：" + voiceText);
                        float charInterval = voiceText.Contains(" ") ? 0.08f : 0.15f;
                        playTime = voiceText.Length * charInterval;
                        Debug.LogFormat("サンプル音声ファイルの再生時間(文字数 * {0})：{1}", charInterval, playTime);
                    }
                }
                else
                {
                    // 音声ファイルの再生時間を取得
                    AudioClip clip = DataManager.Instance.GetSpkngTrAudioClip(questId, inCnt);
                    if (clip != null)
                    {
                        playTime = clip.length;
                    }
                    else
                    {
                        Debug.Log("音声ファイルがないので流暢は0点");
                    }
                }
                fluency = juliusResult.GetFluency(playTime);

                // デバッグ値を仮セット
                pronunciation = PlayData.Instance.DebugPronunciation;
                impression = PlayData.Instance.DebugImpression;
                fluency = PlayData.Instance.DebugFluency;
                PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);
            }
            else
            {
                // Same matching path as JuliusCheckForSayIt: wait for RecEnd, match through
                // Whisper or JuliusResult, reject results without SpeechStop.
                PhonemeInfo phonemeInfo = null;
                bool isJulius = false;

                // Julius結果が取れるまで待つ
                while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.RecEnd) == DateTime.MinValue)
                {
                    yield return null;
                }

                if (PlayData.Instance.IsUseWhisper)
                {
                    phonemeInfo = new PhonemeInfo();
                    phonemeInfo.part = GetSpeakPart();
                    yield return juliusResult.GetPhoneme(r => phonemeInfo.phoneme = r);
                    yield return whisperConnection.WhisperRequest(JuliusManager.Instance.GetResult().GetRecordingFilePath(), answerList);
                    if (isFileClear)
                    {
                        juliusResult.ClearWaveFile();
                    }
                    isJulius = whisperConnection.CheckAnser(answerList, whisperConnection.WhisperText, recogText) >= 0;
                }
                else
                {
                    if (isFileClear)
                    {
                        juliusResult.ClearWaveFile();
                    }
                    isJulius = juliusResult.CheckAnser(answerList) >= 0;
                }

                if (juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop).Equals(DateTime.MinValue))
                {
                    Debug.Log(String.Format("JuliusResult.EventTime.SpeechStop：{0}, DateTime.MinValue{1}", juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop), DateTime.MinValue));
                    Debug.Log("Whisper判定検証用：バックグラウンドからの復帰で呼ばれていない");                    
                    isJulius = false;
                }

                if (isJulius)
                {
                    result = true;
                    float pronunciation = juliusResult.GetPronunciation(juliusText);
                    float impression = juliusResult.GetImpression();
                    float fluency = 0f;

                    float playTime = 0f;
                    if (PlayData.Instance.isVoiceText && !PlayData.IsChromeBook() && !PlayData.IsAndroidOrganization())
                    {
                        yield return GetPlayTimeForScoringFluency(voiceText, x => { playTime = x; });
                    }
                    else if(PlayData.Instance.isOrganization)
                    {
                        // 音声ファイルの再生時間を取得
                        AudioClip clip = DataManager.Instance.GetSpkngTrAudioClipORG(questId, inCnt, 1);
                        if (clip != null)
                        {
                            playTime = clip.length;
                        }
                        else
                        {
                            Debug.Log("サンプル音声テキスト：" + voiceText);
                            float charInterval = voiceText.Contains(" ") ? 0.08f : 0.15f;
                            playTime = voiceText.Length * charInterval;
                            Debug.LogFormat("サンプル音声ファイルの再生時間(文字数 * {0})：{1}", charInterval, playTime);
                        }
                    }
                    else
                    {
                        // 音声ファイルの再生時間を取得
                        AudioClip clip = DataManager.Instance.GetSpkngTrAudioClip(questId, inCnt);
                        if (clip != null)
                        {
                            playTime = clip.length;
                        }
                        else
                        {
                            Debug.Log("音声ファイルがないので流暢は0点");
                        }
                    }
                    fluency = juliusResult.GetFluency(playTime);

                    PlayData.Instance.SetQuestResult(pronunciation, impression, fluency);
                }
                else
                {
                    Debug.Log("不正解");
                    PlayData.Instance.Score = -1f;
                }
            }

            // recogtextCallback is required; resultCallback is optional and gets true only on a
            // match or in the debug branch.
            recogtextCallback(recogText);
            resultCallback?.Invoke(result);
        }



        /// <summary>
        /// 流暢採点用に音声ファイルの再生時間を取得
        /// </summary>
        /// <param name="voiceText"></param>
        /// <param name="resultCallback"></param>
        /// <returns></returns>
        private IEnumerator GetPlayTimeForScoringFluency(string voiceText, Action<float> resultCallback)
        {
            float playTime = 0f;

            if(VoiceText.CreateVoiceFile("Alicia", voiceText, "play"))
            {
                using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + VoiceText.GetVoiceFilePath(), AudioType.WAV))
                {
                    request.SendWebRequest();
                    while (!request.isDone)
                    {
                        yield return null;
                    }
                    if (request.error == null)
                    {
                        AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                        playTime = clip.length;
                    }
                }
                Debug.Log("流暢採点用の音声ファイルの再生時間をVoiceTextから取得：" + playTime);
            }

            resultCallback(playTime);
        }

        /// <summary>
        /// Loads the current recording as a WAV clip synchronously, spinning until the request is
        /// done within the same call; returns null when the request reports an error.
        /// </summary>
        public AudioClip GetRecordingFile()
        {
            AudioClip clip = null;
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + JuliusManager.Instance.GetResult().GetRecordingFilePath(), AudioType.WAV))
            {
                request.SendWebRequest();
                do { } while (!request.isDone);
                if (request.error == null)
                {
                    clip = DownloadHandlerAudioClip.GetContent(request);
                }
            }
            return clip;
        }

        public void ClearRecordingFile()
        {
            JuliusManager.Instance.GetResult().ClearWaveFile();
        }

        /// <summary>
        /// Starts the animated mode toggle; the mode buttons are disabled for its duration.
        /// </summary>
        public void MicOnOffButton_OnClick()
        {
            StartCoroutine(MicStateChange());
        }

        /// <summary>
        /// Sets the mode to value without the toggle animations. A running push or auto session is
        /// stopped first and restarted in the new mode afterwards. Example: in push with value
        /// true, the panel goes to justawait, StopJulius completes, then StartJulius runs and the
        /// state becomes auto.
        /// </summary>
        public IEnumerator MicStateChange(bool value)
        {
            bool IsRestart = false;
            if (m_micStatus == MicStatus.push || m_micStatus == MicStatus.auto)
            {
                IsRestart = true;

                ChangeMicStatus(MicStatus.justawait);
                yield return StopJulius();
            }

            isAutoMode = value;
            // Persists the mode so MicOnOffButton_Init restores it later.
            PlayData.Instance.isVoiceRecognitionSwitchingEnabled = value;

            if (Callback_MicModeChange != null)
            {
                Callback_MicModeChange(isAutoMode);
            }

            if (IsRestart)
            {
                if (isAutoMode)
                {
                    StartJulius(withAudioOutput:false);
                    ChangeMicStatus(MicStatus.auto);
                }
                else
                {
                    ChangeMicStatus(MicStatus.push);
                }
            }

            // Push mode shows the start button, auto mode the inert auto button.
            m_startToTalkButton.gameObject.SetActive(!isAutoMode);
            m_autoObjectButton.gameObject.SetActive(isAutoMode);

            isMicOn = isAutoMode;
            Debug.Log(isMicOn ? "マイクON" : "マイクOFF");
        }

        /// <summary>
        /// Toggles between auto and push with animations. Both mode buttons are disabled first so a
        /// second tap cannot start an overlapping toggle, and re-enabled at the end. Unlike the
        /// bool overload it switches the push and auto button views instead of the start and auto
        /// object buttons.
        /// </summary>
        private IEnumerator MicStateChange()
        {
            bool IsRestart = false;
            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(false, true);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(false, true);
            if (m_micStatus == MicStatus.push || m_micStatus == MicStatus.auto)
            {
                IsRestart = true;

                ChangeMicStatus(MicStatus.justawait);
                yield return StopJulius();
            }

            isAutoMode = !isAutoMode;
            PlayData.Instance.isVoiceRecognitionSwitchingEnabled = isAutoMode;

            m_micChangeEffect.View.StartAnimGoStop("go_bot_off_k01", "st_bot_off_k01");
            AbsoluteLayout beforeAbs;
            AbsoluteLayout afterAbs;
            // The button of the mode being left plays its switch-off animation first; the new
            // mode's button is settled only after that finishes.
            if (isAutoMode)
            {
                beforeAbs = m_micOffButton.View as AbsoluteLayout;
                afterAbs = m_micOnButton.View as AbsoluteLayout;
            }
            else
            {
                beforeAbs = m_micOnButton.View as AbsoluteLayout;
                afterAbs = m_micOffButton.View as AbsoluteLayout;
            }
            beforeAbs.StartAllAnimGoStop("go_bot_mic_off_k01", "st_bot_mic_off_k01");
            while (beforeAbs.IsPlayingAll())
            {
                yield return null;
            }

            // "00" marks auto mode and "01" push mode on both buttons.
            m_micOnButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            m_micOffButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            afterAbs.StartAllAnimGoStop("st_wait_k01");

            if (Callback_MicModeChange != null)
            {
                Callback_MicModeChange(isAutoMode);
            }

            // Only a session that was live before the toggle is restarted; auto restarts
            // recognition, push just waits for the next press.
            if (IsRestart)
            {
                if (isAutoMode)
                {
                    StartJulius(withAudioOutput:false);
                    ChangeMicStatus(MicStatus.auto);
                }
                else
                {
                    ChangeMicStatus(MicStatus.push);
                }
            }

            m_pushButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            m_autoButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");

            // 以下、タブ化前からの抜粋
            isMicOn = isAutoMode;
            // Mode buttons are re-enabled only after the animations and restart have run.
            Debug.Log(isMicOn ? "マイクON" : "マイクOFF");
            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(true);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(true);
        }

        /// <summary>
        /// Restores the persisted mode and snaps every mode-dependent view to it without
        /// animations; it does not start or stop JuliusManager.
        /// </summary>
        public void MicOnOffButton_Init()
        {
            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(false, true);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(false, true);
            isAutoMode = PlayData.Instance.isVoiceRecognitionSwitchingEnabled;
            
            AbsoluteLayout beforeAbs = null;
            if (isAutoMode)
            {
                beforeAbs = m_micOnButton.View as AbsoluteLayout;
            }
            else
            {
                beforeAbs = m_micOffButton.View as AbsoluteLayout;
            }
            m_micOnButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            m_micOffButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            beforeAbs.StartAllAnimGoStop("st_wait_k01");

            // くどいけどこれは変えないと伝わらないよね
            m_pushButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            // The push and auto button views follow the same "00" for auto and "01" for push
            // mapping as the mode buttons.
            m_autoButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");

            m_startToTalkButton.gameObject.SetActive(!isAutoMode);
            m_autoObjectButton.gameObject.SetActive(isAutoMode);

            // 以下、タブ化前からの抜粋
            isMicOn = isAutoMode;
            Debug.Log(isMicOn ? "マイクON" : "マイクOFF");
            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(true);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(true);
        }

        /// <summary>
        /// Returns at once when Speak Now is already out and asked in, or nothing is out and asked
        /// out. Both banners are set to "00" before the shared SetSpeakAnimation runs on the Speak
        /// Now view.
        /// </summary>
        public IEnumerator ShowSpeakNow(bool isIn)
        {
            if ((m_speakIconStatus == SpeakIconStatus.SpeakNow && isIn) ||
                (m_speakIconStatus == SpeakIconStatus.non && !isIn)
            )
            {
                yield break;
            }
            if (isIn)
            {
                m_speakIconStatus = SpeakIconStatus.SpeakNow;
            }
            else
            {
                m_speakIconStatus = SpeakIconStatus.non;
            }
            Debug.Log("Speak Now! を" + (isIn ? "出す" : "しまう"));

            m_speakNow.View.StartAnimGoStop("00");
            m_pushToTalk.View.StartAnimGoStop("00");
            yield return SetSpeakAnimation(m_speakNow, isIn);
        }

        /// <summary>
        /// Same guard as ShowSpeakNow for Push to Talk, with both banners on "01"; the two share
        /// m_speakIconStatus, so showing one after the other is not blocked.
        /// </summary>
        public IEnumerator ShowPushToTalk(bool isIn)
        {
            if ((m_speakIconStatus == SpeakIconStatus.PushtoTalk && isIn) ||
                (m_speakIconStatus == SpeakIconStatus.non && !isIn)
            )
            {
                yield break;
            }
            if (isIn)
            {
                m_speakIconStatus = SpeakIconStatus.PushtoTalk;
            }
            else
            {
                m_speakIconStatus = SpeakIconStatus.non;
            }
            Debug.Log("Push to Talk! を" + (isIn ? "出す" : "しまう"));
            m_speakNow.View.StartAnimGoStop("01");
            m_pushToTalk.View.StartAnimGoStop("01");
            yield return SetSpeakAnimation(m_pushToTalk, isIn);
        }

        /// <summary>
        /// Coming in, the layout plays go_in up to st_in, waits, then loops between "logo" and
        /// "loen". Going out, it plays go_out to st_out and then parks both banners on "non".
        /// </summary>
        private IEnumerator SetSpeakAnimation(UguiInfoComponent comp, bool isIn)
        {
            AbsoluteLayout abs = comp.View as AbsoluteLayout;
            if (isIn)
            {
                abs.StartAllAnimGoStop("go_in", "st_in");
                while (abs.IsPlayingAll())
                {
                    yield return null;
                }
                abs.StartAllAnimLoop("logo", "loen");
            }
            else
            {
                abs.StartAllAnimGoStop("go_out", "st_out");
                while (abs.IsPlayingAll())
                {
                    yield return null;
                }
                m_speakNow.View.StartAnimGoStop("non");
                m_pushToTalk.View.StartAnimGoStop("non");
            }
        }

        /// <summary>
        /// Starts a push only from the push state and only when no release is in progress, so a
        /// pointer-down during release processing is ignored.
        /// </summary>
        public void SpeakButton_OnPointerDown()
        {
            if(m_micStatus == MicStatus.push && !isPush)
            {
                Debug.Log("押しっぱ");

                // メニューボタン非活性
                if (m_validMenuButton != null)
                {
                    // The menu toggle is disabled while speaking; SpeakButton_OnPointerUp
                    // re-enables it.
                    LayoutUGUIToggle button = m_validMenuButton.GetComponent<LayoutUGUIToggle>();
                    if (button != null)
                    {
                        button.SetValid(false);
                    }
                }

                ChangeMicStatus(MicStatus.speak);
                StartJulius(withAudioOutput:false);
                isMicOn = true;
            }
        }

        /// <summary>
        /// isRelease false comes from JuliusManager's stop action: it only flags isAutoStop when no
        /// release is running, leaving the handling to Update.
        /// </summary>
        public void SpeakButton_OnPointerUp(bool isRelease=true)
        {
            if (!isRelease)
            {
                if (!isPush)
                {
                    isAutoStop = true;
                }
                Debug.LogWarning("よばれた");
                return;
            }

            if (m_micStatus == MicStatus.speak || m_micStatus == MicStatus.listening)
            {
                // Only the first release counts; isPush is set before the coroutine starts, so
                // repeated pointer-ups are dropped until it finishes.
                if (!isPush)
                {
                    // メニューボタン活性
                    if ((m_micStatus == MicStatus.speak) && (m_validMenuButton != null) && (PlayData.Instance.SelectedSayItMode != PlayData.SayItMode.Quiz))
                    {
                        // The menu toggle comes back only if speech had not reached listening and
                        // the current mode is not Quiz.
                        LayoutUGUIToggle button = m_validMenuButton.GetComponent<LayoutUGUIToggle>();
                        if (button != null)
                        {
                            button.SetValid(true);
                        }
                    }

                    isPush = true;
                    StartCoroutine(ReleaseSpeakButton());
                }
            }
        }

        /// <summary>
        /// Waits one frame and then rechecks isPush, so a release cleared during that frame does
        /// nothing.
        /// </summary>
        private IEnumerator ReleaseSpeakButton()
        {
            yield return null;

            if (!isPush)
            {
                yield break;
            }

            Debug.Log("EventTime:SpeechStop_" + (DateTime.Now).ToString());
            // This timestamp is what the JuliusCheckFor* coroutines look for; without it their
            // results are rejected.
            JuliusManager.Instance.GetResult().AddEventTime(JuliusResult.EventTime.SpeechStop, DateTime.Now);
            // Speech under recognition: judging is shown with isJuliusRestart cleared, so the
            // start button is held back until the state returns through SetDefaultMicStatus or
            // pre_push. Otherwise recognition has not begun, so this waits for Start before
            // stopping and returns straight to push.
            if (JuliusManager.GetStatus() == JuliusManager.Status.Recognition)
            {
                isJuliusRestart = false;
                ChangeMicStatus(MicStatus.judging);

                yield return StartCoroutine(StopJulius());

                while (JuliusManager.GetStatus() != JuliusManager.Status.Initialize)
                {
                    yield return null;
                }
            }
            else
            {

                while (JuliusManager.GetStatus() != JuliusManager.Status.Start)
                {
                    yield return null;
                }

                yield return StartCoroutine(StopJulius());
                ChangeMicStatus(MicStatus.push);
            }

            // Swaps the end button back to the start button; that coroutine waits for
            // isJuliusRestart before animating.
            StartCoroutine(StartEndTalkButtonChange(true));

            isPush = false;
            Debug.Log("離した");
            isMicOn = false;
        }

        /// <summary>
        /// In push mode ChangeMicStatus sees the previous isJuliusRestart; after a judged release
        /// it is still false, so the push talk-button setup is skipped, then the flag is set true,
        /// which lets a waiting StartEndTalkButtonChange continue.
        /// </summary>
        public void SetDefaultMicStatus()
        {
            if (isAutoMode)
            {
                ChangeMicStatus(MicStatus.auto);
            }
            else
            {
                ChangeMicStatus(MicStatus.push);
                isJuliusRestart = true;
            }
        }


        /// <summary>
        /// Every real change updates the text and resets the volume effect to frame 0 before the
        /// case-specific UI work.
        /// </summary>
        public void ChangeMicStatus(MicStatus status)
        {
            if (m_micStatus != status)
            {
                m_micStatus = status;
                Debug.Log(m_micStatus.ToString() + "にする！");

                ChangeMicText(m_micStatus);
                ChangeMicVolume(0f);

                switch (status)
                {
                    case MicStatus.non:
                        break;
                    case MicStatus.speak:
                        MicButtonSetValid(false);
                        ChangeMicColor(MicColor.ok);
                        ChangeMicMark(MicMark.ok);
                        StartCoroutine(StartEndTalkButtonChange(isStart:false));
                        // Must be assigned; invoked without a null check.
                        Callback_VoicePlayButtonSetValidAction(false);
                        Debug.LogWarning("受付中-----------------------------------");
                        break;
                    case MicStatus.listening:
                        MicButtonSetValid(false);
                        ChangeMicColor(MicColor.listen);
                        ChangeMicMark(MicMark.ok);
                        MicStatusChange(false, true);
                        Debug.LogWarning("聞き取り中-----------------------------------");
                        break;
                    case MicStatus.justawait:
                        // justawait hides whichever banner belongs to the current mode and
                        // disables both the push button and the mode buttons.
                        if (isAutoMode)
                        {
                            StartCoroutine(ShowSpeakNow(false));
                        }
                        else
                        {
                            StartCoroutine(ShowPushToTalk(false));
                        }
                        m_pushButton.GetComponent<LayoutUGUIButton>().SetValid(false, true);
                        MicButtonSetValid(false);
                        ChangeMicColor(MicColor.wait);
                        ChangeMicMark(MicMark.non);
                        TalkButtonActive(false);
                        MicStatusChange(false);
                        MicActiveChange(false);
                        Debug.LogWarning("受付不可-----------------------------------");
                        break;
                    // Judging keeps the listen color and shows only the mic wait indicator, with
                    // the mic icon and meter hidden.
                    case MicStatus.judging:
                        MicButtonSetValid(false);
                        ChangeMicColor(MicColor.listen);
                        ChangeMicMark(MicMark.ok);
                        TalkButtonActive(false);
                        MicStatusChange(true);
                        MicActiveChange(false);
                        Debug.LogWarning("採点中-----------------------------------");
                        break;
                    case MicStatus.auto:
                        StartCoroutine(ShowSpeakNow(true));
                        MicButtonSetValid(true);
                        ChangeMicColor(MicColor.ok);
                        ChangeMicMark(MicMark.ok);
                        TalkButtonActive(true);
                        MicStatusChange(true, false);
                        MicActiveChange(true);
                        Debug.LogWarning("自動認識中-----------------------------------");
                        break;
                    // The talk-button setup runs only while isJuliusRestart is true;
                    // SetDefaultMicStatus sets it after this transition, so it applies on later
                    // push entries.
                    case MicStatus.push:
                        StartCoroutine(ShowPushToTalk(true));
                        m_pushButton.GetComponent<LayoutUGUIButton>().SetValid(true, true);
                        MicButtonSetValid(true);
                        ChangeMicColor(MicColor.ok);
                        ChangeMicMark(MicMark.ok);
                        if (isJuliusRestart)
                        {
                            TalkButtonActive(true);
                            // Mic indicators are shown only when the end button or auto button is
                            // currently active.
                            if (m_endToTalkButton.gameObject.activeSelf || m_autoObjectButton.gameObject.activeSelf)
                            {
                                MicStatusChange(true, false);
                                MicActiveChange(true);
                            }
                            // After an automatic stop both mic indicators are hidden again, then
                            // the reset flag is cleared.
                            if (isMicStatusReset)
                            {
                                MicStatusChange(false);
                            }
                            isMicStatusReset = false;

                            Callback_VoicePlayButtonSetValidAction(true);
                            Debug.LogWarning("押下可能-----------------------------------");
                        }
                        break;
                    case MicStatus.pre_push:
                        // ChangeMicStatus already showed the pre_push text ("07"); this overrides
                        // it with the push text ("05") while keeping the push button disabled.
                        ChangeMicText(MicStatus.push);
                        m_pushButton.GetComponent<LayoutUGUIButton>().SetValid(false, true);

                        ChangeMicColor(MicColor.ok);
                        ChangeMicMark(MicMark.ok);
                        TalkButtonActive(true);

                        isJuliusRestart = true;
                        // The indicators change only after an automatic stop; otherwise pre_push
                        // leaves them as they are.
                        if (isMicStatusReset)
                        {
                            // pre_pushのときはサイレントのままにしたかったので、isMicStatusResetで制御
                            MicStatusChange(false);
                            MicActiveChange(true);
                        }
                        isMicStatusReset = false;

                        Debug.LogWarning("pre_push-----------------------------------");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sets clickability only; visibility is handled by StartEndTalkButtonChange and the mode
        /// methods.
        /// </summary>
        private void TalkButtonActive(bool isActive)
        {
            m_startToTalkButton.interactable = isActive;
            m_endToTalkButton.interactable = isActive;
            m_autoObjectButton.interactable = isActive;
        }


        /// <summary>
        /// Does nothing in auto mode. isStart false swaps start for end after Start_out finishes;
        /// isStart true waits for isJuliusRestart, then swaps end for start after End_out. The
        /// extra frame lets Play take effect so normalizedTime reads the new clip.
        /// </summary>
        public IEnumerator StartEndTalkButtonChange(bool isStart)
        {
            if (isAutoMode)
            {
                yield break;
            }

            if (!isStart)
            {
                // Skipped when the start button is already hidden, so a second call cannot replay
                // the swap.
                if (!m_startToTalkAnimator.gameObject.activeSelf)
                {
                    yield break;
                }

                m_startToTalkAnimator.Play("Start_out");
                yield return null;
                yield return new WaitWhile(() => m_startToTalkAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f);
                m_startToTalkButton.gameObject.SetActive(isStart);
                m_endToTalkButton.gameObject.SetActive(!isStart);
                m_endToTalkButton.interactable = true;

                m_endToTalkAnimator.Play("End_in");

                MicActiveChange(true);
                MicStatusChange(true, false);
            }
            else
            {
                // Skipped when the end button is already hidden.
                if (!m_endToTalkAnimator.gameObject.activeSelf)
                {
                    yield break;
                }

                MicActiveChange(false);
                MicStatusChange(false, true);

                if (!isJuliusRestart)
                {
                    yield return new WaitWhile(() => !isJuliusRestart);
                }

                m_endToTalkAnimator.Play("End_out");
                yield return null;
                yield return new WaitWhile(() => m_endToTalkAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f);
                m_startToTalkButton.gameObject.SetActive(isStart);
                m_endToTalkButton.gameObject.SetActive(!isStart);
                m_startToTalkButton.interactable = true;

                m_startToTalkAnimator.Play("Start_in");

                MicActiveChange(false);
                MicStatusChange(false, true);
            }
        }

        /// <summary>
        /// Immediate version of the end-to-start swap with no animation wait; ignored in auto mode.
        /// </summary>
        public void StartTalkButtonActive(bool isActive)
        {
            if (isAutoMode)
            {
                return;
            }

            m_startToTalkButton.gameObject.SetActive(isActive);
            m_endToTalkButton.gameObject.SetActive(!isActive);
            m_startToTalkButton.interactable = true;

            m_startToTalkAnimator.Play("Start_in");

            MicActiveChange(false);
            MicStatusChange(false, true);
        }


        /// <summary>
        /// false hides both indicators; true shows exactly one. Example: (true, false) shows
        /// m_micSpeak and hides m_micWait.
        /// </summary>
        private void MicStatusChange(bool isAllActive, bool isMicWait = true)
        {
            if (!isAllActive)
            {
                m_micWait.SetActive(false);
                m_micSpeak.SetActive(false);
                return;
            }
            m_micWait.SetActive(isMicWait);
            m_micSpeak.SetActive(!isMicWait);
        }


        /// <summary>
        /// Hiding also turns every meter bar off so none stay lit.
        /// </summary>
        private void MicActiveChange(bool isActive)
        {
            m_mic.SetActive(isActive);
            m_meterGage.SetActive(isActive);
            if (!isActive)
            {
                MetaerGageActive(false);
            }
        }


        private IEnumerator MetaerGage()
        {
            while (JuliusManager.GetStatus() == JuliusManager.Status.Start ||
                    JuliusManager.GetStatus() == JuliusManager.Status.Recognition)
            {
                float volume = JuliusManager.Instance.GetVolume();

                // Bars lit = floor(min(volume, 1200) / (1200 / bar count)) − 1 as the highest lit
                // index. Example: 12 bars give a step of 100; volume 350 gives 3 − 1 = 2, lighting
                // bars 0 to 2; volume below 100 lights none.
                int max = 1200;
                int meterGageCount = m_meterGageList.Count;
                int volumeCalc = (max / meterGageCount);

                // 表示する個数
                int activeCount = (int)(Math.Min(volume, max) / volumeCalc) - 1;

                for (int i = 0; i < m_meterGageList.Count; i++)
                {
                    // Only bars whose state differs are touched, avoiding SetActive calls on every
                    // frame.
                    if (i <= activeCount)
                    {
                        if (!m_meterGageList[i].activeSelf)
                        {
                            m_meterGageList[i].SetActive(true);
                        }
                    }
                    else
                    {
                        if (m_meterGageList[i].activeSelf)
                        {
                            m_meterGageList[i].SetActive(false);
                        }
                    }
                }

                yield return null;
            }

            // When recognition leaves Start and Recognition, all bars are switched off.
            foreach (var v in m_meterGageList)
            {
                if (v.activeSelf)
                {
                    v.SetActive(false);
                }
            }
        }

        private void MetaerGageActive(bool isActive)
        {
            for (int i = 0; i < m_meterGageList.Count; i++)
            {
                m_meterGageList[i].SetActive(isActive);
            }
        }


        /// <summary>
        /// Enables or disables both mode buttons, but tints only the one for the current mode:
        /// active color when enabled, wait color when not.
        /// </summary>
        public void MicButtonSetValid(bool value)
        {
            Debug.Log("VoiceRecognitionManager: MicButtonSetValid(): 表示: " + value + ", 自動: " + isAutoMode);
            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(value);

            if (value)
            {
                if (isAutoMode)
                {
                    m_micOnButton.View.SetColor(SpeechDefineValue.MIC_MODE_BUTTON_ACTIVE_COLOR);
                }
                else
                {
                    m_micOffButton.View.SetColor(SpeechDefineValue.MIC_MODE_BUTTON_ACTIVE_COLOR);
                }
            }
            else
            {
                if (isAutoMode)
                {
                    m_micOnButton.View.SetColor(SpeechDefineValue.MIC_MODE_BUTTON_WAIT_COLOR);
                }
                else
                {
                    m_micOffButton.View.SetColor(SpeechDefineValue.MIC_MODE_BUTTON_WAIT_COLOR);
                }
            }
        }

        /// <summary>
        /// Say It!でのみ使用する
        /// </summary>
        /// <param name="value"></param>
        public void OtherButtonSetValid(bool value)
        {
            // Each registered object is set through its LayoutUGUIButton, or through its
            // LayoutUGUIToggle when it has no button; objects with neither are skipped.
            foreach (GameObject button in m_validButtonList)
            {
                LayoutUGUIButton userButton = button.GetComponent<LayoutUGUIButton>();
                if (userButton == null)
                {
                    LayoutUGUIToggle toggle = button.GetComponent<LayoutUGUIToggle>();
                    if (toggle != null)
                    {
                        toggle.SetValid(value);
                    }
                }
                else
                {
                    userButton.SetValid(value);
                }
            }
        }

        /// <summary>
        /// Example: wait has ordinal 3, so every child view of the four color and frame layouts
        /// plays "03".
        /// </summary>
        public void ChangeMicColor(MicColor status)
        {
            AbsoluteLayout autoButtonColorAbs = m_autoButtonColor.View as AbsoluteLayout;
            for (int i = 0; i < autoButtonColorAbs.viewCount; i++)
            {
                autoButtonColorAbs[i].StartAnimGoStop(((int)status).ToString("00"));
            }

            AbsoluteLayout autoButtonFrameAbs = m_autoButtonFrame.View as AbsoluteLayout;
            for (int i = 0; i < autoButtonFrameAbs.viewCount; i++)
            {
                autoButtonFrameAbs[i].StartAnimGoStop(((int)status).ToString("00"));
            }

            AbsoluteLayout pushButtonColorAbs = m_pushButtonColor.View as AbsoluteLayout;
            for (int i = 0; i < pushButtonColorAbs.viewCount; i++)
            {
                pushButtonColorAbs[i].StartAnimGoStop(((int)status).ToString("00"));
            }

            AbsoluteLayout pushButtonFrameAbs = m_pushButtonFrame.View as AbsoluteLayout;
            for (int i = 0; i < pushButtonFrameAbs.viewCount; i++)
            {
                pushButtonFrameAbs[i].StartAnimGoStop(((int)status).ToString("00"));
            }
        }

        /// <summary>
        /// The auto and push text layouts both play the status ordinal, for example listening plays
        /// "01".
        /// </summary>
        public void ChangeMicText(MicStatus status)
        {
            AbsoluteLayout autoButtonTextAbs = m_autoButtonText.View as AbsoluteLayout;
            for (int i = 0; i < autoButtonTextAbs.viewCount; i++)
            {
                autoButtonTextAbs[i].StartAnimGoStop(((int)status).ToString("00"));
            }


            AbsoluteLayout pushButtonTextAbs = m_pushButtonText.View as AbsoluteLayout;
            for (int i = 0; i < pushButtonTextAbs.viewCount; i++)
            {
                pushButtonTextAbs[i].StartAnimGoStop(((int)status).ToString("00"));
            }
        }

        /// <summary>
        /// Example: non has ordinal 2, so both mark layouts play "02".
        /// </summary>
        public void ChangeMicMark(MicMark status)
        {
            AbsoluteLayout autoButtonMarkAbs = m_autoButtonMark.View as AbsoluteLayout;
            for (int i = 0; i < autoButtonMarkAbs.viewCount; i++)
            {
                autoButtonMarkAbs[i].StartAnimGoStop(((int)status).ToString("00"));
            }


            AbsoluteLayout pushButtonMarkAbs = m_pushButtonMark.View as AbsoluteLayout;
            for (int i = 0; i < pushButtonMarkAbs.viewCount; i++)
            {
                pushButtonMarkAbs[i].StartAnimGoStop(((int)status).ToString("00"));
            }
        }

        /// <summary>
        /// Converts a 0–1 rate to a frame and holds both effects on it; 0.35 becomes frame 35, and
        /// 0 resets them.
        /// </summary>
        public void ChangeMicVolume(float rate)
        {
            int rateInt = (int)(rate * 100f);
            m_autoButtonEffect.View.StartAnimGoStopFrame(rateInt, rateInt);
            m_pushButtonEffect.View.StartAnimGoStopFrame(rateInt, rateInt);
        }

        /// <summary>
        /// Order of teardown: popups, then VoiceText files, then the recording, and last the wait
        /// for JuliusManager to return to Non.
        /// </summary>
        public IEnumerator Release()
        {
            PopupManager.ReleasePopup();
            Debug.Log("ポップアップ破棄完了");

            // VoiceText終了
            VoiceText.EndVoiceTextFile();
            Debug.Log("VoiceText終了");

            // 録音ファイルを削除
            JuliusResult.GetInstance().ClearWaveFile();

            // Julius開放待ち
            yield return WaitJuliusClear();
        }

        private IEnumerator WaitJuliusClear()
        {
            // Juliusを開放するために命令
            JuliusManager.Instance.Clear();

            // Waits, with no time limit, until JuliusManager reports Non after Clear.
            while (JuliusManager.GetStatus() != JuliusManager.Status.Non)
            {
                yield return null;
            }

            Debug.Log("Julius解放完了");
        }

        public LayoutUGUIButton GetSkipButton()
        {
            return m_skipButton.GetComponent<LayoutUGUIButton>();
        }

        public Button GetNewSkipButton()
        {
            return m_newSkipButton;
        }

        /// <summary>
        /// Needs exactly three parts. white and purple play "00" or "01" on all parts with the skip
        /// sprite; next plays "00", "00", "02" with the next sprite.
        /// </summary>
        public void SkipButtonStateChange(SkipStatus status)
        {
            if (m_skipButtonPartsList.Count != 3)
            {
                return;
            }
            if (status != SkipStatus.next)
            {
                foreach (UguiInfoComponent component in m_skipButtonPartsList)
                {
                    component.View.StartAnimGoStop(((int)status).ToString("00"));
                }
                m_skipImage.sprite = m_skipSprite;
            }
            else
            {
                m_skipButtonPartsList[0].View.StartAnimGoStop("00");
                m_skipButtonPartsList[1].View.StartAnimGoStop("00");
                m_skipButtonPartsList[2].View.StartAnimGoStop("02");
                m_skipImage.sprite = m_nextSprite;
            }
        }

        /// <summary>
        /// Takes a one-based index; for example 3 is stored as 2 and GetSpeakPart returns 3 again.
        /// </summary>
        public void SetDictIndex(int idx)
        {
            m_juliusIndex = idx - 1;
        }

        public int GetJuliusIndex()
        {
            return m_juliusIndex;
        }

        protected int GetSpeakPart()
        {
            return m_juliusIndex + 1;
        }

        /// <summary>
        /// Shows question icons over the displayed character, or hides them all when disp is false
        /// or no character object is set. Icons are placed at the character's x plus a table offset
        /// and a table y; names missing from the table get x + 120 and y 1000.
        /// </summary>
        public void SetQuestionIconSayagain(bool disp = false)
        {
            var positionTable = new Dictionary<string, Vector2>()
            {
                { "Alicia", new Vector2(86, 946) },
                { "Ralph", new Vector2(100, 1022) },
                { "Lindsey", new Vector2(104, 962) },
                { "Daniel", new Vector2(92, 800) },
                { "Ted", new Vector2(110, 1000) },
                { "Emmy", new Vector2(84, 962) }
            };
            if (disp && (m_charImageObjects != null))
            {
                Debug.Log("「？」表示設定判定開始");
                int cnt = 0;
                var charNames = ModelManager.GetLoadedCharName();
                // Each nonempty loaded name is checked against the displayed object's name with
                // "Render" appended, and each match uses the next icon.
                foreach (var charName in charNames)
                {
                    if (!String.IsNullOrEmpty(charName))
                    {
                        Debug.Log("「？」表示設定判定：キャラ確定：" + charName);
                        if (m_charImageObjects.name == charName + "Render")
                        {
                            Debug.Log("「？」表示設定判定：表示キャラ確定：" + charName);
                            Transform charMainTransform = m_charImageObjects.transform;
                            if (charMainTransform != null)
                            {
                                Debug.Log("「？」表示設定判定：表示キャラオブジェクト確定：" + charName);

                                // 表示
                                m_questionIcoSayagainList[cnt].enabled = true;
                                // Both the component and its view are enabled before the default
                                // animation starts.
                                m_questionIcoSayagainList[cnt].View.enabled = true;
                                m_questionIcoSayagainList[cnt].View.StartAnimDefault();

                                // 表示位置をキャラの任意の位置に合わせる
                                string characterName = PlayData.GetCharName(charName);
                                if (positionTable.ContainsKey(characterName))
                                {
                                    Debug.Log("「？」表示設定判定：表示キャラ座標確定：" + charName);
                                    m_questionIcoSayagainList[cnt].RectTrans.localPosition = new Vector3(0f, 0f, 0f);
                                    // Example: a character at local x −200 with a table entry of
                                    // (86, 946) puts the icon at (−114, 946); the view's X and Y
                                    // are then set to the same values.
                                    m_questionIcoSayagainList[cnt].RectTrans.anchoredPosition = new Vector2(charMainTransform.localPosition.x + positionTable[characterName].x, positionTable[characterName].y);
                                    m_questionIcoSayagainList[cnt].View.X = m_questionIcoSayagainList[cnt].RectTrans.anchoredPosition.x;
                                    m_questionIcoSayagainList[cnt].View.Y = m_questionIcoSayagainList[cnt].RectTrans.anchoredPosition.y;
                                }
                                else
                                {
                                    m_questionIcoSayagainList[cnt].RectTrans.anchoredPosition = new Vector2(charMainTransform.localPosition.x + 120, 1000);
                                }
                                ++cnt;
                                // No more than three icons are placed, matching the first three
                                // list entries.
                                if (cnt >= 3)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.Log("「？」を非表示設定");
                foreach(UguiInfoComponent component in m_questionIcoSayagainList)
                {
                    // 非表示
                    component.View.enabled = false;
                }
            }
        }

        /// <summary>
        /// isFirst enables then disables each view and moves it to Y 10000 without waiting.
        /// Otherwise it waits 0.2 s, shows the icons on two consecutive frames, keeps them up 1.5 s
        /// and hides them.
        /// </summary>
        private IEnumerator CoQestionIconSayagain(bool isFirst = false)
        {
            if(isFirst)
            {
                // 生成タイミングをずらす
                foreach (UguiInfoComponent component in m_questionIcoSayagainList)
                {
                    component.View.enabled = true;
                    component.View.enabled = false;
                    component.View.X = 0f;
                    component.View.Y = 10000f;
                }
            }
            else
            {
                yield return new WaitForSeconds(0.2f);
                // 表示
                SetQuestionIconSayagain(true);
                // 2連発
                yield return null;
                SetQuestionIconSayagain(true);
                // 表示時間
                yield return new WaitForSeconds(1.5f);
                // 非表示
                SetQuestionIconSayagain(false);
            }
        }

        /// <summary>
        /// Runs the icon sequence as a coroutine on this component.
        /// </summary>
        public void StartCoQestionIconSayagain(bool isFirst = false)
        {
            StartCoroutine(CoQestionIconSayagain(isFirst));
        }

        /// <summary>
        /// Exposes the push button so other code can reach its components and views.
        /// </summary>
        public UguiInfoComponent pushButton
        {
            get
            {
                return m_pushButton;
            }
        }

        public Button StartToTalkButton
        {
            get
            {
                return m_startToTalkButton;
            }
        }
    }
}
