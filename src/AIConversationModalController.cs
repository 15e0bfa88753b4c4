/*
 * Drives the confirmation modal shown before an AI conversation lesson starts. On Start it reads
 * the content's prompt asset from an asset bundle to choose a default guide character and checks
 * for saved interruption data. It then fills the shared character-selection lists in the PlayData
 * singleton and shows the ticket counts. The OK button either resumes this lesson's interrupted
 * session straight into the talk scene, or first asks before discarding other lessons' saved data,
 * then calls the lesson-start API and writes a fresh backup record. The mic and character buttons
 * fade to sub-pages, and BackModal fades back and refreshes the shown character from
 * PlayData.m_playCharacterID.
 */
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using Project.Common;
using Project.Home;
using Project.StudyHome;

/// <summary>
/// AI会話モーダルペーンの制御
/// </summary>
public class AIConversationModalController : MonoBehaviour
{
    [Header("No")] 
    [SerializeField] private Button m_cancel;
    [Header("OK")] 
    [SerializeField] private Button m_ok;
    [Header("キャラクター変更")] 
    [SerializeField] private Button m_charaBtn;
    [Header("マイク設定変更")] 
    [SerializeField] private Button m_micBtn;
    [Header("[キャラタ]←")] 
    [SerializeField] private Button m_charaBackBtn;
    [Header("[マイク]←")]
    [SerializeField] private Button m_micBackBtn;
    [Header("会話中に、幼児とおしゃべりシリーズの「こな」「ゆき」と一緒にプロジェクトペットの「ワンド」が時々質問をすることがあります。")] 
    [SerializeField] private Text m_contentsName;//タイトル名
    [Header("キャラクターの変更")] 
    [SerializeField] private CharacterChangeController m_characterChange;
    [Header("マイクの設定変更")] 
    [SerializeField] private StudyHomeMicSetting m_micSetting;
    [Header("通常チケット消費使用")]
    [SerializeField] private GameObject m_useRegularTicket;
    [Header("EXチケット消費使用")]
    [SerializeField] private GameObject m_useExTicket;
    [Header("所持チケット表示テキスト(通常・EX混合時表示用)")]
    [SerializeField] private Text m_haveTicket;
    [Header("守護神の守り予備ゲージ欄の通常チケット所有テキスト")]
    [SerializeField] private GameObject m_haveRegularTicket;
    [Header("守護神の守り予備ゲージ欄のEXチケット所有テキスト")]
    [SerializeField] private GameObject m_haveExTicket;
    [Header("キャラクターイメージ画像")] 
    [SerializeField] private Image m_characterImage;
    [Header("キャラクターテキスト")] 
    [SerializeField] private Text m_characterName;
    [Header("キャラ情報画像")] 
    [SerializeField] private GameObject m_characterIconObj2;
    [Header("キャラを選択するテキスト")]
    [SerializeField] private Text m_characterSelectText;
    [Header("キャラクター画像リスト")] 
    [SerializeField] private Sprite[] m_CharacterList;
    [Header("レッスン再開中注意書きオブジェクト")] 
    [SerializeField] private GameObject m_RecoveryText;
    [Header("チケット枠グループオブジェクト")]
    [SerializeField] private GameObject m_ticketGroup;
    [Header("チュートリアルボタン")]
    [SerializeField] private GameObject m_TutorialBtn;


    /// <summary>
    /// Created on demand in Start and handed to the mic settings page through SetAPI before that
    /// page loads its settings.
    /// </summary>
    private SettingApiData m_settingApiData;

    /// <summary>
    /// Copied once from PlayData in Start; ShowTicketInfo picks which ticket frames and counts to
    /// show from these two values.
    /// </summary>
    private int _exTicket;
    private int _regularTicket;
    /// <summary>
    /// True when saved interruption data exists for this affiliation, teaching material and
    /// content; OK then resumes instead of starting a lesson, and the ticket group is hidden.
    /// </summary>
    private bool _isBackUpData = false;
    /// <summary>
    /// True when backup files exist but the PlayerPrefs interruption key names a different lesson;
    /// OK then asks before all backups are deleted.
    /// </summary>
    private bool _isEtcBackUpData;

    /// <summary>
    /// Only the first entry is ever read, to get the title shown in the warning popup.
    /// </summary>
    private string[] _backUpFiles;

    /// <summary>
    /// Added as a component in Start; OnClickOKButton waits on its LessonStart and then reads
    /// isOrganizationStartResponse.
    /// </summary>
    private LessonApiData isLessonApiData;
    EnvisionScenarioManager _scenarioManager;

    /// <summary>
    /// English name chosen in SetDefaultCharacterName: from the prompt asset or "John", replaced by
    /// an interrupted session's character, with "_jp" removed for Japanese content.
    /// </summary>
    private string defaultCharacterName;

    [SerializeField] private RectTransform m_panelRectTransform;//パネルの高さ変更用のレクトトランスフォーム
    /// <summary>
    /// Passed unchanged, together with m_panelRectTransform, to AdjustmentUi when the silent-mode
    /// notice is visible.
    /// </summary>
    private float m_panelSizeDeltaY = 1124f;
    private float m_silentUiPosY = -290f;

    // 初期化
    void Start()
    {
        // 消音モードの注意喚起：非表示にされていなければ、パネルを広げて表示する
        var silentModeHeads = GetComponentInChildren<SilentModeHeadsController>(true);
        // CheckVisibility runs first so activeSelf already tells whether the notice should show
        // before the panel is resized.
        silentModeHeads.CheckVisibility();
        if (silentModeHeads.gameObject.activeSelf) silentModeHeads.AdjustmentUi(m_panelRectTransform, m_panelSizeDeltaY, m_silentUiPosY);

        // Resets the shared selection; SetCharacterInfoModal refills the lists, and a play ID of 0
        // is what it checks to decide whether to fall back to the default character.
        PlayData.Instance.m_playCharacterID = 0;
        PlayData.Instance.m_selectCharacterName.Clear();
        PlayData.Instance.m_selectCharacterID.Clear();
        isLessonApiData = gameObject.AddComponent<LessonApiData>();
        m_cancel.onClick.AddListener(() => OnClickCancelButton());
        m_ok.onClick.AddListener(() => StartCoroutine(OnClickOKButton()));
        //APIの事前読み込み
        if (m_settingApiData == null)
        {
            m_settingApiData = gameObject.AddComponent<SettingApiData>();
        }
        // The age popup opens only when the confirmation flag is set and the stored age setting is
        // still 0.
        if (PlayData.Instance.AgeConfirmationFlag)
        {
            if (PlayData.Instance.AgeSetting == 0)
            {
                //モーダルダイアログを表示する
                StartCoroutine(AgeConfirmationPopup());
            }
        }

        m_micBtn.onClick.AddListener(() => StartCoroutine(ChangeMicPage()));
        m_charaBtn.onClick.AddListener(() => StartCoroutine(ChangeCharPage()));
        // Only the character page's back button is wired here; the mic page receives its back
        // action through SetBackEvent in ChangeMicPage.
        m_charaBackBtn.onClick.AddListener(() => StartCoroutine(BackModal(m_characterChange.gameObject)));

        // デフォルトご案内キャラクター情報セット
        SetDefaultCharacterName();
        // キャラクター情報をモーダルの下にデフォルトのご案内キャラの情報を表示する
        SetCharacterInfoModal();
        // Ticket counts are read once, so later changes in PlayData do not reach this modal.
        _regularTicket = PlayData.Instance.remainingTicket;
        _exTicket = PlayData.Instance.exTicket;
        ShowTicketInfo();
        // taitle
        m_contentsName.text = PlayData.Instance.PlayGameInfo.smallItem.smallItemName;
    }

    /// <summary>
    /// プロンプトのご案内キャラクター情報設定
    /// </summary>
    private void SetDefaultCharacterName()
    {
        // The bundle name joins the teaching material ID and content ID, e.g. material 5 and
        // content 12 give "org_5_12".
        var assetBundleName = $"org_{PlayData.Instance.isTeachingMaterialsID}_{PlayData.Instance.isContentID}";
        Debug.Log($"start scenario : {assetBundleName}");
        var scenarioAssetBundle = AssetBundleManager.Instance.GetAssetBundle(assetBundleName);
        
        var json = scenarioAssetBundle.LoadAsset("prompt") as TextAsset;
        string jsonText = "";
        Dictionary<int, int> logit_biasDictionary = new Dictionary<int, int>();
        // When the asset is missing, jsonText stays empty and the loop below adds nothing.
        if (json != null)
        {
            jsonText = $"{json.text}";
            Debug.Log($"{jsonText}");
        }
        else
        {
            Debug.LogWarning("データの読み込みに失敗しました。");
        }

        string jsonStr2 = "";
        // The loop rebuilds the JSON line by line because JsonUtility cannot read a dictionary;
        // the logit_bias entries are parsed into logit_biasDictionary and left out of the rebuilt
        // text.
        StringReader reader2 = new StringReader(jsonText);
        bool logitFlag = false;
        while (reader2.Peek() != -1)
        {
            var line = reader2.ReadLine();
            if (line.Contains("\"max_count\""))
            {
                // Every comma on a line mentioning max_count is removed, e.g. "max_count": 5,
                // becomes "max_count": 5.
                line = line.Replace(",","");
            }
            if (line.Contains("\"logit_bias\""))
            {
                // A logit_bias line starts skipping mode unless it also closes on that line, as in
                // "logit_bias": {}; either way the line itself is left out.
                if (line.Contains("}"))
                {
                    logitFlag = false;
                }
                else
                {
                    logitFlag = true;
                }
            }
            else if(logitFlag)
            {
                // Inside the logit_bias block, the first line containing "}" ends skipping and is
                // left out too.
                if (line.Contains("}"))
                {
                    logitFlag = false;
                }
                else
                {
                    // The first two integers of up to six digits, with an optional minus sign,
                    // become key and value, e.g. "1234": -100, gives key 1234 and value -100; a
                    // line with fewer than two numbers throws at mc2[1], and a repeated key throws
                    // in Add.
                    MatchCollection mc2 = Regex.Matches(line, @"-?[0-9]{1,6}");
                    logit_biasDictionary.Add(int.Parse(mc2[0].Value), int.Parse(mc2[1].Value));
                }
                    
            }
            else
            {
                // Every other line is kept with a CRLF ending to form the text handed to
                // JsonUtility.
                jsonStr2 += $"{line}\r\n";
            }
        }

        if (PlayData.Instance.isDebugBuild)
        {
            // Only logs the feedback and translation prompts, and only in debug builds.
            PromptCheck(scenarioAssetBundle);
        }
        EnvisionAITalkMainController.LoadData data = JsonUtility.FromJson<EnvisionAITalkMainController.LoadData>(jsonStr2);
        // Attached after parsing because the dictionary lines never reached JsonUtility.
        data.logit_bias = logit_biasDictionary;
        if (data.defaultCharacter == null)
        {
            defaultCharacterName = "John";
        }
        else
        {
            defaultCharacterName = data.defaultCharacter;
        }

        Debug.Log("defaultCharacter : " + data.defaultCharacter); 
        Debug.Log("first.prompt : " + data.first.prompt);
        Debug.Log("second.prompt : " + data.second.prompt);
        Debug.Log("last_question : " + data.first.last_question);
        Debug.Log("max_count : " + data.second.max_count);
        Debug.Log("temperature : " + data.temperature);
        Debug.Log("speech_size : " + data.speech_size);
        Debug.Log("language : " + data.language);
        _isBackUpData = PlayData.Instance.IsReadBackUpData(
            PlayData.Instance.isAffiliationID, 
            PlayData.Instance.isTeachingMaterialsID, 
            PlayData.Instance.PlayGameInfo.smallItem.id
        );
        _backUpFiles = PlayData.Instance.GetBackUpDataFils();
        // The interruption key holds "affiliation_material_content"; e.g. a key of "3_5_12" while
        // playing content 12 of material 5 in affiliation 3 leaves _isEtcBackUpData false even
        // though files exist.
        if (
            _backUpFiles != null && 
            _backUpFiles.Length > 0 && 
            PlayerPrefs.GetString("Omotenashi2_InterruptionData") != $"{PlayData.Instance.isAffiliationID}_{PlayData.Instance.isTeachingMaterialsID}_{PlayData.Instance.PlayGameInfo.smallItem.id}"
        )
        {
            Debug.LogWarning($"ファイル:{_backUpFiles}");
            _isEtcBackUpData = true;
        }
        if (_isBackUpData)
        {//中断したキャラクターにする
            var retryData = PlayData.Instance.ReadBackUpData(
                PlayData.Instance.isAffiliationID, 
                PlayData.Instance.isTeachingMaterialsID, 
                PlayData.Instance.PlayGameInfo.smallItem.id
            );
            // An interrupted session's character wins over the prompt default unless its name is
            // null or empty.
            if (retryData != null && !string.IsNullOrEmpty(retryData.CharaName))
            {
                defaultCharacterName = retryData.CharaName;
            }
        }
        if (data.language == "ja")
        {
            PlayData.Instance.m_japaneseConversation = true;
            // For Japanese prompts the suffix is dropped, e.g. "Mary_jp" becomes "Mary", before
            // the name is compared with characterNameEn below.
            defaultCharacterName = defaultCharacterName.Replace("_jp", "");
            Debug.Log($"New Name : {defaultCharacterName}  Old Name : {data.defaultCharacter}");
        }
        else
        {
            PlayData.Instance.m_japaneseConversation = false;
        }

        // Character list of the lesson-list entry whose contentID equals the current small item's
        // id.
        var charaId = PlayData.Instance.isOrganizationLessonLists.contens
            .FirstOrDefault(x => x.contentID == PlayData.Instance.PlayGameInfo.smallItem.id).characterList;

        // The ?. leaves the play character name null when the content has no character list.
        PlayData.Instance.m_playCharacterNameEn = charaId?.FirstOrDefault(x => x.characterNameEn == defaultCharacterName).characterNameEn;

        PlayData.Instance.charaIdList = charaId;

        // The resume notice and the ticket group are shown in opposite states.
        m_RecoveryText.SetActive(_isBackUpData);
        m_ticketGroup.SetActive(!_isBackUpData);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 「いいえ」ボタンが押されたら呼ばれる
    /// </summary>
    private void OnClickCancelButton()
    {
        // Clears the selection and Japanese flag set during Start and sets the page-top flags in
        // PlayData before returning to the study home scene.
        PlayData.Instance.isPageTop = PlayData.Category.Non;
        PlayData.Instance.isPageTopORG = true;
        PlayData.Instance.m_selectCharacterName.Clear();
        PlayData.Instance.m_japaneseConversation = false;
        PlayData.Instance.m_selectCharacterID.Clear();
        SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
    }

    /// <summary>
    /// 「はい」ボタンが押されたら呼ばれる
    /// レッスン開始APIの応答が返ってきたら会話シーンへ遷移する
    /// </summary>
    private IEnumerator OnClickOKButton()
    {
        // 回数制無しですが将来他の教材タイプが増えたときの為に残しておきます。
        var contentCase = (int)PlayData.Instance.PlayGameInfo.isOrgCase; // contentCase
        // Used both for LessonStart and inside the backup keys.
        var id = PlayData.Instance.PlayGameInfo.smallItem.id;

        // 中断データがある場合
        if(_isBackUpData)
        {
            // Resuming skips the lesson-start API: speech settings are applied, backup data is
            // read, and the current English character name is written back before the talk scene
            // loads.
            AzureSpeechServiceManager.SetSetting();
            PlayData.Instance.ReadBackUpData(
                PlayData.Instance.isAffiliationID, 
                PlayData.Instance.isTeachingMaterialsID, 
                PlayData.Instance.PlayGameInfo.smallItem.id
            );
            PlayData.Instance.WriteBackUpCharaData(
                PlayData.Instance.isAffiliationID, 
                PlayData.Instance.isTeachingMaterialsID, 
                PlayData.Instance.PlayGameInfo.smallItem.id, 
                PlayData.Instance.m_playCharacterNameEn
            );
            SceneChanger.LoadScene(SceneChanger.Scene.EnvisionAITalk, SceneChanger.TransType.EnvisionTalkStart);
            yield break;
        }
        
        if (_isEtcBackUpData)
        {
            string title = "他のレッスン";
            // Keeps the default title when there is no file or the first file reads back as null.
            if (_backUpFiles is { Length: > 0 })
            {
                var backUpData = PlayData.Instance.TargetReadBackUpData(_backUpFiles[0]);
                if (backUpData != null)
                {
                    title = backUpData.Title;
                }
            }
            // isClick ends the wait loop below; isOkClick tells whether the start button, which
            // deletes all backup data, was pressed.
            bool isOkClick = false;
            bool isClick = false;
            var pop = PopupManager.GetEnvision_OkCancelMiddleBluePopup().GetComponent<Envision_PopupController>();
            string mess = $"{title}{System.Environment.NewLine}の学習途中のデータがあります。{System.Environment.NewLine}このまま【開始する】を押してレッスンをはじめると、{System.Environment.NewLine}他のレッスンを途中から再開できなくなりますが、{System.Environment.NewLine}よろしいですか。";
            pop.DataRepair("通知", null,
                mess,
                () => {
                    PlayData.Instance.AllDeleteBackUpData();
                    isOkClick = true;
                    isClick = true;
                },
                () => {
                    pop.Release();
                    isClick = true;
                },
                "開始する",
                "キャンセル", 
                false,
                false
            );
            while (!isClick) yield return null;
            // Cancel ends the coroutine and leaves the modal open, with nothing deleted.
            if(!isOkClick) yield break;
        }

        // Waits for the API; the result is left in isOrganizationStartResponse.
        yield return isLessonApiData.LessonStart( contentCase, id, true);//api呼び出し　データはisLessonApiData.isOrganizationStartResponseに入ります

        if (isLessonApiData.isOrganizationStartResponse != null)
        {
            // On success the interruption key is cleared and a new backup record is written with
            // empty first four arguments plus the title, character, book, unit, character list and
            // uuID.
            PlayerPrefs.SetString("Omotenashi2_InterruptionData", "");
            PlayData.Instance.WriteBackUpData(
                null, null, 0, 0, 
                PlayData.Instance.PlayGameInfo.smallItem.smallItemName,  
                PlayData.Instance.m_playCharacterNameEn, false, 
                PlayData.Instance.bookName, 
                PlayData.Instance.unitName, 
                PlayData.Instance.charaIdList,
                PlayData.Instance.uuID
            );
            SceneChanger.LoadScene(SceneChanger.Scene.EnvisionAITalk, SceneChanger.TransType.EnvisionTalkStart);
        }
        else
        {
            // A null response sends the user back to the study home instead of the talk scene.
            SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
        }
        
    }

    /// <summary>
    /// マイク設定変更
    /// 画面遷移のフェードアウト
    /// ページのオブジェクトのアクティブ切り替え
    /// 画面遷移のフェードイン
    /// </summary>
    /// <returns>戻り値</returns>
    private IEnumerator ChangeMicPage()
    {
        // Hidden while a sub-page is open; BackModal shows it again.
        m_TutorialBtn.SetActive(false); //チュートリアルボタン非表示
        FadeManager.FadeOut();
        // Pages are swapped only after the fade-out finishes, so the switch happens behind the
        // fade.
        while (FadeManager.IsFade())
        {
            yield return null;
        }

        m_micSetting.gameObject.SetActive(true);
        // SetAPI must come before SettingLoad; the back event routes through BackModal so the
        // character info is refreshed on return.
        m_micSetting.SetAPI(m_settingApiData);
        m_micSetting.SetBackEvent(() => StartCoroutine(BackModal(m_micSetting.gameObject)), true);
        yield return m_micSetting.SettingLoad();
        FadeManager.FadeIn();
    }

    /// <summary>
    /// キャラクター設定変更
    /// 画面遷移のフェードアウト
    /// ページのオブジェクトのアクティブ切り替え
    /// 画面遷移のフェードイン
    /// </summary>
    /// <returns>戻り値</returns>
    private IEnumerator ChangeCharPage()
    {
        m_TutorialBtn.SetActive(false); //チュートリアルボタン非表示
        FadeManager.FadeOut();
        while (FadeManager.IsFade())
        {
            yield return null;
        }
        // The panel is built before it is activated, then the screen fades back in.
        yield return m_characterChange.CreatePanel();
        m_characterChange.gameObject.SetActive(true);
        FadeManager.FadeIn();
    }

    /// <summary>
    /// モーダルを戻る
    /// </summary>
    /// <param name="page">現在のモーダル</param>
    /// <returns>戻り値</returns>
    private IEnumerator BackModal(GameObject page)
    {

        FadeManager.FadeOut();
        while (FadeManager.IsFade())
        {
            yield return null;
        }

        // A null page is tolerated; the refresh and fade-in still run.
        if (page != null)
        {
            page.gameObject.SetActive(false);
        }
        // Re-reads PlayData.m_playCharacterID on every return, including from the mic page.
        SetCharacterInfo();
        FadeManager.FadeIn();
        m_TutorialBtn.SetActive(true); //チュートリアルボタン表示
    }

    /// <summary>
    /// キャラクター情報をモーダルに表示する
    /// </summary>
    private void SetCharacterInfo()
    {
        // Looks up the current content's list, then the entry whose characterId equals
        // m_playCharacterID, for the displayed Japanese name and the English name later written to
        // backup.
        var ContentCharacterList = PlayData.Instance.isOrganizationLessonLists.contens
            .FirstOrDefault(x => x.contentID == PlayData.Instance.PlayGameInfo.smallItem.id).characterList;
        SetCharacterIcon(PlayData.Instance.m_playCharacterID, ContentCharacterList.FirstOrDefault(x => x.characterId == PlayData.Instance.m_playCharacterID).characterNameJp);
        PlayData.Instance.m_playCharacterNameEn = ContentCharacterList.FirstOrDefault(x => x.characterId == PlayData.Instance.m_playCharacterID).characterNameEn;
               
    }
    
    /// <summary>
    /// キャラクター情報をモーダルの下に表示する
    /// </summary>
    private void SetCharacterInfoModal()
    {
        // Maps English names to ID strings; used only in the branch without MyCharacterId, parsed
        // with int.Parse.
        var dic = DataManager.Instance.GetLive2DDatas();

        var charaId = PlayData.Instance.isOrganizationLessonLists.contens.FirstOrDefault(x => x.contentID == PlayData.Instance.PlayGameInfo.smallItem.id).characterList;

        if(charaId != null)
        {
            // With a positive MyCharacterId that character's icon is shown, and every list entry
            // is appended to both selection lists in list order.
            if(PlayData.Instance.MyCharacterId > 0)
            {
                foreach (var x in charaId)
                {
                    if (x.characterId == PlayData.Instance.MyCharacterId)
                    {
                        SetCharacterIcon(x.characterId, x.characterNameJp);
                        PlayData.Instance.m_selectCharacterName.Add(x.characterNameEn);
                        PlayData.Instance.m_selectCharacterID.Add(x.characterId);
                    }
                    else
                    {
                        PlayData.Instance.m_selectCharacterName.Add(x.characterNameEn);
                        PlayData.Instance.m_selectCharacterID.Add(x.characterId);
                    }
                }

                // If no entry matched MyCharacterId, the play ID is still 0 from Start, so the
                // default character is shown; character[0] needs an entry named
                // defaultCharacterName.
                if(PlayData.Instance.m_playCharacterID == 0)
                {
                    var character = charaId.Where(x => x.characterNameEn == defaultCharacterName).ToArray();
                    SetCharacterIcon(character[0].characterId, character[0].characterNameJp);
                }
            }
            else
            {
                foreach (var x in charaId)
                {
                    if (x.characterNameEn == defaultCharacterName)
                    {
                        // The icon ID here comes from the Live2D data dictionary rather than the
                        // list's characterId.
                        SetCharacterIcon(int.Parse(dic[x.characterNameEn]), x.characterNameJp);
                        PlayData.Instance.m_selectCharacterName.Add(x.characterNameEn);
                        PlayData.Instance.m_selectCharacterID.Add(x.characterId);
                    }
                    else
                    {
                        PlayData.Instance.m_selectCharacterName.Add(x.characterNameEn);
                        PlayData.Instance.m_selectCharacterID.Add(x.characterId);
                    }
                }
            }
        }
        else
        {
            // With no character list, ID 13 is used; the lists then receive the name and play ID
            // that SetCharacterIcon has just set.
            SetCharacterIcon(13, "John");
            PlayData.Instance.m_selectCharacterName.Add(m_characterName.text);
            PlayData.Instance.m_selectCharacterID.Add(PlayData.Instance.m_playCharacterID);
        }
    }

    /// <summary>
    /// 所持チケットの欄表示を設定する
    /// </summary>
    private void ShowTicketInfo()
    {
        // The EX frame is shown only when no regular tickets remain and EX tickets exist, e.g.
        // regular 0 and EX 2; regular 1 and EX 2, or both 0, show the regular frame.
        if (_regularTicket <= 0 && _exTicket > 0)
        {//使用チケット欄のEXのみを表示(通常はゼロの場合)
            m_useExTicket.SetActive(true);
            m_useRegularTicket.SetActive(false);
        }
        else
        {//使用チケット欄の通常を表示(それ以外の場合)
            m_useExTicket.SetActive(false);
            m_useRegularTicket.SetActive(true);
        }

        if (_exTicket > 0)
        {//守護神の守り欄のEXが表示
            // Positions move 34 units left relative to where they are, so each call shifts them
            // again; Start calls this once.
            var haveTicketPos = m_haveTicket.transform.localPosition;
            m_haveTicket.transform.localPosition = new Vector3(haveTicketPos.x - 34, haveTicketPos.y,haveTicketPos.z);//文字列

            var rHaveTicketPos = m_haveRegularTicket.transform.localPosition;
            m_haveRegularTicket.transform.localPosition = new Vector3(rHaveTicketPos.x - 34,rHaveTicketPos.y,rHaveTicketPos.z);//通常チケット枚数

            m_haveExTicket.SetActive(true);//EXチケット枚数表示
            m_haveRegularTicket.GetComponentInChildren<Text>().text = _regularTicket.ToString();
            m_haveExTicket.GetComponentInChildren<Text>().text = _exTicket.ToString();
        }
        else
        {//守護神の守り欄の通常表示
            // Without EX tickets the EX count object is left in its scene state and only the
            // regular count is written.
            m_haveRegularTicket.GetComponentInChildren<Text>().text = _regularTicket.ToString();
        }
    }

    /// <summary>
    /// キャラ情報モーダルに表示するキャラクターのIDと画像を切り替え
    /// </summary>
    /// <param name="charID">キャラクターのID</param>
    /// <param name="characterNameEn">キャラクターの名前</param>
    private void SetCharacterIcon(int charID, string characterNameEn)
    {
        // IDs 1 to 14 select m_CharacterList[id - 1], e.g. 13 gives index 12; any other ID keeps
        // the current sprite but still sets the name and play ID.
        switch (charID)
        {
            case 1:
                m_characterImage.sprite = m_CharacterList[0];
                break;
            case 2:
                m_characterImage.sprite = m_CharacterList[1];
                break;
            case 3:
                m_characterImage.sprite = m_CharacterList[2];
                break;
            case 4:
                m_characterImage.sprite = m_CharacterList[3];
                break;
            case 5:
                m_characterImage.sprite = m_CharacterList[4];
                break;
            case 6:
                m_characterImage.sprite = m_CharacterList[5];
                break;
            case 7:
                m_characterImage.sprite = m_CharacterList[6];
                break;
            case 8:
                m_characterImage.sprite = m_CharacterList[7];
                break;
            case 9:
                m_characterImage.sprite = m_CharacterList[8];
                break;
            case 10:
                m_characterImage.sprite = m_CharacterList[9];
                break;
            case 11:
                m_characterImage.sprite = m_CharacterList[10];
                break;
            case 12:
                m_characterImage.sprite = m_CharacterList[11];
                break;
            case 13:
                m_characterImage.sprite = m_CharacterList[12];
                break;
            case 14:
                m_characterImage.sprite = m_CharacterList[13];
                break;
        }

        m_characterName.text = characterNameEn;
        // This is the only place in this class that sets a nonzero play ID; SetCharacterInfo and
        // the OK flow depend on it.
        PlayData.Instance.m_playCharacterID = charID;
    }

    /// <summary>
    /// Assetbundleから取得したシナリオデータに中身が入っているか確認する
    /// </summary>
    /// <param name="scenarioAssetBundle">ローカルのAssetBundleの情報</param>
    private void PromptCheck(AssetBundle scenarioAssetBundle)
    {
        // Only logs the feedback prompt and translation prompt assets; a missing feedback asset
        // returns before the translation prompt is read.
        var jsonText = $"";
        var json = scenarioAssetBundle.LoadAsset("feedback_prompt");
        if (json == null)
        {
            Debug.Log("FBデータがありません");
            return;
        }
        else
        {
            var jsonValue = json as TextAsset;
            if (jsonValue != null)
            {
                jsonText = $"{jsonValue.text}";
                Debug.Log(jsonText);
            }
            else
            {
                Debug.LogWarning("FBデータの読み込みに失敗しました。");
            }
        }

        var value = JsonUtility.FromJson<EnvisionAITalkMainController.FeedbackPrompt>(jsonText);
        if (value != null)
        {
            Debug.Log($"FBsystem_prompt : {value.system_prompt}");
            Debug.Log($"FBuser_prompt   : {value.user_prompt}");
        }
        else
        {
            Debug.Log($"FBsystem_prompt : {value.system_prompt}");
            Debug.Log($"FBuser_prompt   : {value.user_prompt}");
        }

        var jsonText2 = $"";
        var json2 = scenarioAssetBundle.LoadAsset("translation_prompt");
        if (json2 == null)
        {
            Debug.Log("FBJPデータがありません");
        }
        else
        {
            var jsonValue = json2 as TextAsset;
            if (jsonValue != null)
            {
                jsonText2 = $"{jsonValue.text}";
                Debug.Log($"日本語プロンプト:{jsonText2}");
            }
            else
            {
                Debug.LogWarning("FBJPデータの読み込みに失敗しました。");
            }
        }

        var value2 = JsonUtility.FromJson<EnvisionAITalkMainController.FeedbackPrompt>(jsonText2);
        if (value2 != null)
        {
            Debug.Log($"FBuser_prompt   : {value2.user_prompt}");
        }
        else
        {
            // An unparsed translation prompt is replaced with empty strings.
            value2 = new EnvisionAITalkMainController.FeedbackPrompt();
            value2.system_prompt = "";
            value2.user_prompt = "";
        }
    }

    /// <summary>
    /// Shows the age confirmation popup with SetBlackFilterNotClose applied; the first callback
    /// sends 2 and the second sends 1 to SettingUpdateAgeVerification, and both then release the
    /// popup.
    /// </summary>
    IEnumerator AgeConfirmationPopup()
    {
        //OK/NOダイアログ
        var pop = PopupManager.GetPopupAgeConfirmation().GetComponent<Envision_PopupController>();
        pop.SetBlackFilterNotClose();
        pop.DataRepair(null, null, null,
            async () =>
            {
                // The response and error handlers are empty, so the popup is released after the
                // await whatever the API returns.
                await WebApiManager.Instance.SettingUpdateAgeVerification(
                    2,
                    // API応答
                    (res, apiRet) => { },
                    error => { }
                );
                //モーダルダイアログ非表示
                pop.Release();
            },
            async () =>
            {
                await WebApiManager.Instance.SettingUpdateAgeVerification(
                    1,
                    // API応答
                    (res, apiRet) => { },
                    error => { }
                );
                //モーダルダイアログ非表示
                pop.Release();
            });
        // The coroutine ends after one frame; the popup stays open until one of its callbacks
        // runs.
        yield return null;
    }
}
