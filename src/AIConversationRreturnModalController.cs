/*
 * Restores an interrupted AI conversation from a backup save file and shows it in a modal so the
 * user can resume. Start runs the setup in a fixed order. ReturnSetup reads three IDs from the
 * first backup file name and checks them against the login response. SetDefaultCharacterName and
 * SetCharacterInfoModal then use those IDs to read the backup and pick the character icon. The mic
 * and character buttons swap to sub-pages behind a fade and come back through BackModal, which
 * refreshes the icon. OK copies the IDs into PlayData, asks the server for the material's units
 * and loads the Download scene when a unit title matches.
 */
using Project.Common;
using Project.Home;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using static Project.Common.WebApiManager;
using Cysharp.Threading.Tasks;

/// <summary>
/// All wiring and data loading happen in Start; every other method runs from a button listener, a
/// coroutine started there, or a popup callback.
/// </summary>
public class AIConversationRreturnModalController : MonoBehaviour
{
    //Buttonオブジェクト
    [SerializeField] private Button m_cancel;
    [SerializeField] private Button m_ok;
    [SerializeField] private Button m_charaBtn;
    [SerializeField] private Button m_micBtn;
    [SerializeField] private Button m_charaBackBtn;
    //キャラ変更画面
    [SerializeField] private CharacterChangeController m_characterChange;
    //マイク画面
    [SerializeField] private StudyHomeMicSetting m_micSetting;
    //使用キャラ表示
    [SerializeField] private Image m_characterImage;
    [SerializeField] private Text m_characterName;
    /// <summary>
    /// SetCharacterIcon indexes this array with the character ID minus one, so IDs 1 to 14 need at
    /// least 14 sprites here.
    /// </summary>
    [SerializeField] private Sprite[] m_CharacterList;
    //解析or合成リージョンの取得API
    private SettingApiData m_settingApiData;
    //情報表示
    [SerializeField] private Text m_materialInfoText;
    [SerializeField] private Text m_lessonInfoText;
    /// <summary>
    /// Holds the paths returned by GetBackUpDataFils; ReturnSetup reads IDs only from the first
    /// element.
    /// </summary>
    private string[] _backUpFiles;

    //抜き出したリージョン情報
    private string defaultCharacterName; // デフォルトキャラクターの名前
    [SerializeField]
    private RectTransform m_panelRectTransform; // モーダルパネルのRectTransform


    //読み込んだ中継機能ファイル名の教材ID教材ID格納先
    private int m_affiliationID;
    /// <summary>
    /// Filled by ReturnSetup from the matching affiliation entry and copied into
    /// PlayData.affiliationName when OK is pressed.
    /// </summary>
    private string m_affiliationName = "";
    private string m_materialName = "";
    /// <summary>
    /// Written by SetBookInfo and compared with each unitTitle in TeachingMaterialApi.
    /// </summary>
    private string m_unitName = "";
    /// <summary>
    /// Together with m_affiliationID, these are parsed from the backup file name by ReturnSetup.
    /// They key every ReadBackUpData call and the asset bundle name in LoadAssetData.
    /// </summary>
    private int m_teachingMaterialsID;
    private int m_contentsID;
    //オン選択肢画面のフィルタ位置調整
    [SerializeField] private Image m_blackfilter;
    private bool isPush; // ボタン連打防止フラグ

    void Start()
    {
        // These are reset first because SetCharacterInfoModal appends to both lists and checks
        // m_playCharacterID == 0 to decide its fallback.
        PlayData.Instance.m_playCharacterID = 0;
        PlayData.Instance.m_selectCharacterName.Clear();
        PlayData.Instance.m_selectCharacterID.Clear();

        m_cancel.onClick.AddListener(() =>
        {
            OnClickCancelButton();
        });

        m_ok.onClick.AddListener(() =>
        {
            //ボタン操作
            StartCoroutine(OnClickOKButton());
        });

        m_blackfilter.GetComponent<Button>().onClick.AddListener(() =>
        {
            //背景押下
            OnClickCancelButton();
        });

        // The field is not serialized, so the settings component is added to this GameObject here
        // and later handed to the mic page in ChangeMicPage.
        if (m_settingApiData == null)
        {
            //API取得データ用のオブジェクト作成
            m_settingApiData = gameObject.AddComponent<SettingApiData>();
        }

        //マイク画面リスナー
        m_micBtn.onClick.AddListener(() =>
        {
            //ボタン操作
            StartCoroutine(ChangeMicPage());
        });

        //使用キャラ画面リスナー
        m_charaBtn.onClick.AddListener(() =>
        {
            //ボタン操作
            StartCoroutine(ChangeCharPage());
        });

        //使用キャラ画面リスナー
        m_charaBackBtn.onClick.AddListener(() =>
        {
            //ボタン操作
            StartCoroutine(BackModal(m_characterChange.gameObject));
        });

        // The order matters: ReturnSetup sets the IDs the next two calls read, and
        // SetDefaultCharacterName sets defaultCharacterName before SetCharacterInfoModal compares
        // names against it.
        try
        {
            ReturnSetup();

            SetDefaultCharacterName(); // デフォルトキャラクター名を設定

            SetCharacterInfoModal();  //中継機能の保存したキャラクタを設定

            AdjustFilterPosition();//フィルタ位置調整

            //通知画面の表示
            PlayData.Instance.IsShowNotification = true;

            //年齢確認
            if (PlayData.Instance.AgeConfirmationFlag)
            {
                // The age popup opens only when confirmation is enabled and AgeSetting is still 0.
                if (PlayData.Instance.AgeSetting==0)
                {
                    StartCoroutine(AgeConfirmationPopup());
                }
            }
        }
        catch (System.Exception e)
        {
            // Any exception from the setup steps lands here, including the plain exceptions
            // ReturnSetup throws for missing data, and the modal closes instead of showing partial
            // information.
            Debug.LogError(e);

            //エラーならモーダル自身を閉じる
            HideThisObject();
        }
    }

    private void SetDefaultCharacterName()
    {
        // Nothing changes unless the backup exists and has a non-empty CharaName. In that case the
        // English name is copied to PlayData only if charaInfoList holds an entry with the same
        // English name.
        Project.Common.PlayData.AIRetryData retryData = PlayData.Instance.ReadBackUpData(m_affiliationID, m_teachingMaterialsID, m_contentsID);
        if (retryData != null && !string.IsNullOrEmpty(retryData.CharaName))
        {
            defaultCharacterName = retryData.CharaName;
            Debug.Log("デフォルトキャラ: " + defaultCharacterName);
            var character1 = retryData.charaInfoList?.FirstOrDefault(x => x.characterNameEn == defaultCharacterName);
            if (character1 != null && !string.IsNullOrEmpty(character1.characterNameEn))
            {
                PlayData.Instance.m_playCharacterNameEn = character1.characterNameEn;
            }

            // Only a loaded prompt whose language is exactly "ja" turns Japanese conversation on;
            // a missing bundle (null) or any other language turns it off.
            EnvisionAITalkMainController.LoadData loadData = LoadAssetData();
            if (loadData != null && loadData.language == "ja")
            {
                PlayData.Instance.m_japaneseConversation = true;
            }
            else
            {
                PlayData.Instance.m_japaneseConversation = false;
            }
        }
    }

    private EnvisionAITalkMainController.LoadData LoadAssetData()
    {
        // The bundle name is built from the material and contents IDs, e.g. IDs 2033 and 261 give
        // "org_2033_261". Null is returned only when that bundle is not available.
        string filePath = "org_" + m_teachingMaterialsID.ToString() + "_" + m_contentsID.ToString();
        Debug.Log("start scenario : " + filePath);
        AssetBundle loadBundle = AssetBundleManager.Instance.GetAssetBundle(filePath);

        if (loadBundle == null)
        {
            return null;
        }

        // If the "prompt" asset is absent, only a warning is logged and the parse below runs over
        // an empty string.
        TextAsset textAsset = loadBundle.LoadAsset<TextAsset>("prompt");

        string aLlmStr = "";
        Dictionary<int, int> logitTmp_bias = new();
        if (textAsset != null)
        {
            aLlmStr = textAsset.text;
            Debug.Log(aLlmStr);
        }
        else
        {
            Debug.LogWarning("データの読み込みに失敗しました。");
        }

        // パース
        string prompt = "";
        StringReader sr = new StringReader(aLlmStr);
        bool l_bias = false;//logit_biasの項目があるかどうか
        // Single pass over the prompt text, line by line. The logit_bias block is pulled out into
        // a dictionary, and every other line is collected into the JSON string.
        while (sr.Peek() != -1)
        {
            string temp = sr.ReadLine();
            if (temp.Contains("\"max_count\""))
            {
                // Commas are stripped only from the line mentioning "max_count" before the text is
                // handed to JsonUtility.
                temp = temp.Replace(",", "");//jsonUtilityを使用する為、,を除いたデータにする
            }

            // The logit_bias line itself is never added to the JSON. A "}" on the same line means
            // an inline object such as {}, so no entries follow; otherwise the following lines are
            // read as entries.
            if (temp.Contains("\"logit_bias\""))
            {
                if (temp.Contains("}"))
                {
                    l_bias = false;//{}なので中継機能時にlogit_bias使用しない
                }
                else
                {
                    l_bias = true;
                }
            }
            else
            {
                if (l_bias)
                {
                    // The line holding the closing brace ends the block and is dropped as well.
                    if (temp.Contains("}"))
                    {
                        l_bias = false;
                    }
                    else
                    {
                        // Each entry line must hold at least two integers of up to six digits: the
                        // first becomes the key and the second the value. For example, "50256":
                        // -100 gives key 50256 and value -100. A repeated key makes Add throw.
                        MatchCollection tempmc = Regex.Matches(temp, "-?[0-9]{1,6}");
                        logitTmp_bias.Add(int.Parse(tempmc[0].Value), int.Parse(tempmc[1].Value));
                    }
                }
                else
                {
                    // Kept lines are rejoined with CRLF, so the JSON reaching JsonUtility no
                    // longer contains the logit_bias block.
                    prompt = prompt + temp + "\r\n";
                }
            }
        }

        // JsonUtilityでエンティティクラスに変換
        EnvisionAITalkMainController.LoadData data = JsonUtility.FromJson<EnvisionAITalkMainController.LoadData>(prompt);
        // JsonUtility does not deserialize Dictionary fields, so the bias map parsed above is
        // assigned after conversion.
        data.logit_bias = logitTmp_bias;

        return data;
    }

    private void OnClickCancelButton()
    {
        //モーダルを閉じる
        HideThisObject();
    }

    private void HideThisObject()
    {
        //コンポーネントを持つオブジェクトを非表示
        PlayData.Instance.m_japaneseConversation = false;
        // The Japanese conversation flag is cleared before hiding, so a closed modal leaves it off
        // whatever SetDefaultCharacterName chose.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// OKボタンが押された
    /// </summary>
    private IEnumerator OnClickOKButton()
    {
        if (!isPush)
        {
            isPush = true;
        }

        // These PlayData values are set before the request. They stay set when the request fails,
        // and in that case the coroutine just ends with the modal still open.
        PlayData.Instance.IsAITalkIntermediateReturnStart = true;
        //課題遂行モードを立てる
        PlayData.Instance.isOrganizationID = PlayData.Instance.accountLoginResponseData.organizationID;
        PlayData.Instance.isAffiliationID = m_affiliationID;
        PlayData.Instance.affiliationName = this.m_affiliationName;
        PlayData.Instance.isTeachingMaterialsID = m_teachingMaterialsID;
        PlayData.Instance.isOrganization = true;

        bool isError = false;
        MaterialUnitListResponse materialUnitListResponse = new MaterialUnitListResponse();
        // The coroutine waits for the request; the success callback replaces the empty response
        // and the error callback only raises isError.
        yield return WebApiManager.Instance.MaterialUnitList(m_teachingMaterialsID,
        m_affiliationID,
        (res, apiRet) =>
        {
            materialUnitListResponse = res;
        },
        (error) =>
        {
            isError = true;
        });

        if (isError)
        {
            yield break;
        }

        // Runs only after a successful response; the navigation decision is made in
        // TeachingMaterialApi.
        TeachingMaterialApi(materialUnitListResponse, m_materialName);
        yield break;
    }

    private async UniTask BackConfirmationAPI(Envision_PopupController pop)
    {
        // Sends value 1 here and 2 in AgeChengeAPI. Results and errors are ignored, and the popup
        // is released once the awaited call completes.
        await WebApiManager.Instance.SettingUpdateAgeVerification(1, (res, apiRet) => { }, (error) => { });

        pop.Release();
    }

    private async UniTask AgeChengeAPI(Envision_PopupController pop)
    {
        await WebApiManager.Instance.SettingUpdateAgeVerification(2, (res, apiRet) => { }, (error) => { });

        pop.Release();
    }


    /// <summary>
    /// 教材確認に遷移
    /// </summary>
    /// <param name="teachingMaterialdata"></param>
    private void TeachingMaterialApi(MaterialUnitListResponse teachingMaterialdata, string materialName)
    {
        int count = teachingMaterialdata.unitDatas.Count;
        // The unit is looked up by exact title against m_unitName, which SetBookInfo fills with
        // the backup's bookName.
        var unit = teachingMaterialdata.unitDatas
            .FirstOrDefault(x => x.unitTitle == m_unitName);
        Debug.Log("教材名" + m_materialName + "ユニット名" + unit?.unitTitle);

        // With no matching title nothing happens and the modal stays on screen.
        if (unit != null)
        {
            PlayData.Instance.IsSilentModeHeadsUpHidden = false;
            //ページ遷移
            SceneChanger.LoadScene(SceneChanger.Scene.Download, SceneChanger.TransType.Loading);

            //遷移先に教材情報を保存しておく
            PlayData.Instance.teachingMaterialName = unit.unitTitle;
            PlayData.Instance.unitID = unit.unitId;

            //クリアしてProgressを指定
            PlayData.Instance.continuationTeachingMaterialsId = 0;
            PlayData.Instance.continuationUnitId = 0;
            PlayData.Instance.continuationContentsId = 0;
        }


    }

    /// <summary>
    /// 音声合成APIを使用時にリージョンを変更する為の画面更新
    /// </summary>
    /// <returns></returns>
    private IEnumerator ChangeMicPage()
    {

        //FadeOut & 終わるまでスキップ
        FadeManager.FadeOut();
        while (FadeManager.IsFade()) yield return null;

        // The page is activated and given the settings data before SettingLoad runs, and the
        // screen fades back in only after loading finishes.
        m_micSetting.gameObject.SetActive(true);
        //latest_dataを更新
        m_micSetting.SetAPI(m_settingApiData);

        // The back action returns through BackModal, which hides the mic page and refreshes the
        // character display.
        m_micSetting.SetBackEvent(() =>
        {
            StartCoroutine(BackModal(m_micSetting.gameObject));
        }, true);
        yield return m_micSetting.SettingLoad();

        FadeManager.FadeIn();
    }

    private IEnumerator ChangeCharPage()
    {
        //FadeOut & 終わるまでスキップ
        FadeManager.FadeOut();
        while (FadeManager.IsFade()) yield return null;

        //キャラクター変更画面の表示
        yield return m_characterChange.CreatePanel();
        // The panel is built while the screen is faded out and only then activated, so it never
        // shows half-built.
        m_characterChange.gameObject.SetActive(true);

        FadeManager.FadeIn();
    }

    private IEnumerator BackModal(GameObject page)
    {
        //FadeOut & 終わるまでスキップ
        FadeManager.FadeOut();
        while (FadeManager.IsFade()) yield return null;

        //顔マークを画面を非表示に
        if (page != null)
        {
            // The page is hidden while the screen is dark, and the icon is refreshed before fading
            // back in.
            page.gameObject.SetActive(false);
        }

        SetCharacterInfo();

        FadeManager.FadeIn();
    }

    private void SetCharacterInfo()
    {
        // Re-reads the backup and shows whichever character m_playCharacterID now points at. If
        // the ID is not in the list, the icon and English name stay as they were.
        var character = PlayData.Instance.ReadBackUpData(m_affiliationID, m_teachingMaterialsID, m_contentsID);
        var CharaList = character.charaInfoList;
        if (CharaList != null)
        {
            var playChara = CharaList.FirstOrDefault(x => x.characterId == PlayData.Instance.m_playCharacterID);
            if (playChara != null)
            {
                SetCharacterIcon(PlayData.Instance.m_playCharacterID, playChara.characterNameJp);
                PlayData.Instance.m_playCharacterNameEn = playChara.characterNameEn;
            }
        }
    }

    private void SetCharacterInfoModal()
    {
        // Fills PlayData's selectable lists from the backup's character list and picks the initial
        // icon. MyCharacterId takes priority; otherwise the backup's default character is used.
        var character = PlayData.Instance.ReadBackUpData(m_affiliationID, m_teachingMaterialsID, m_contentsID);

        var CharaList = character.charaInfoList;
        Debug.Log(CharaList?.Count);
        if (CharaList != null)
        {
            // 保存していたキャラクターを表示に反映させる
            if (PlayData.Instance.MyCharacterId > 0)
            {
                // Every character is appended, in list order, in both branches; the comparison
                // only decides which one gets the icon.
                foreach (var item in CharaList)
                {
                    if (item.characterId == PlayData.Instance.MyCharacterId)
                    {
                        SetCharacterIcon(item.characterId, item.characterNameJp);
                        PlayData.Instance.m_selectCharacterName.Add(item.characterNameEn);
                        PlayData.Instance.m_selectCharacterID.Add(item.characterId);
                    }
                    else
                    {
                        PlayData.Instance.m_selectCharacterName.Add(item.characterNameEn);
                        PlayData.Instance.m_selectCharacterID.Add(item.characterId);
                    }

                }
                // m_playCharacterID is still 0 here only if no listed character matched
                // MyCharacterId, because Start reset it and SetCharacterIcon sets it.
                if (PlayData.Instance.m_playCharacterID == 0)
                {
                    var charaDefList = CharaList.Where(x => x.characterNameEn == defaultCharacterName).ToArray();
                    // This needs at least one entry whose English name equals
                    // defaultCharacterName. With none, indexing throws and the catch in Start
                    // closes the modal.
                    SetCharacterIcon(charaDefList[0].characterId, charaDefList[0].characterNameJp);
                }
            }
            else  //未所持なら、
            {
                foreach (var item in CharaList)
                {
                    if (item.characterNameEn == defaultCharacterName)
                    {
                        SetCharacterIcon(item.characterId, item.characterNameJp);
                        PlayData.Instance.m_selectCharacterName.Add(item.characterNameEn);
                        PlayData.Instance.m_selectCharacterID.Add(item.characterId);
                    }
                    else
                    {
                        PlayData.Instance.m_selectCharacterName.Add(item.characterNameEn);
                        PlayData.Instance.m_selectCharacterID.Add(item.characterId);
                    }
                }
            }
        }
        else
        {
            //データに保存されていない場合、アナライザーのジョンを設定
            SetCharacterIcon(13, "John");
            // These adds read values that the SetCharacterIcon call just above has set: the label
            // now reads "John" and m_playCharacterID is 13, so that call must stay first.
            PlayData.Instance.m_selectCharacterName.Add(m_characterName.text);
            PlayData.Instance.m_selectCharacterID.Add(PlayData.Instance.m_playCharacterID);
        }

    }


    /// <summary>
    /// キャラクターアイコンを切り替える
    /// </summary>
    /// <param name="charID"></param>
    /// <param name="characterNameEn"></param>
    private void SetCharacterIcon(int charID, string characterNameEn)
    {
        //IDに応じて切り替える
        switch (charID)
        {
            // Each case maps ID n to sprite n-1, e.g. ID 13 uses m_CharacterList[12]. An ID
            // outside 1 to 14 leaves the sprite unchanged, but the name and ID below are still
            // set.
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
        //使用することはないので、英語の使用キャラ名は取得しない
        m_characterName.text = characterNameEn;
        // The label shows whatever name is passed (callers pass characterNameJp), and the current
        // character ID is recorded in PlayData.
        PlayData.Instance.m_playCharacterID = charID;
    }

    /// <summary>
    /// 教材情報HUBデータエリアに表示
    /// </summary>
    /// <param name="teachingMaterialsName">教材名</param>
    /// <param name="bookName">Book名</param>
    /// <param name="unitName">ユニット名</param>
    private void SetBookInfo(string teachingMaterialsName, string bookName, string unitName)
    {
        // Shown as one pipe-separated line, e.g. "Material|Book|Unit".
        m_materialInfoText.text = teachingMaterialsName + "|" + bookName + "|" + unitName;
        m_materialName = teachingMaterialsName;
        // The book name, not the unit name, is what TeachingMaterialApi later matches against unit
        // titles.
        m_unitName = bookName;
    }

    /// <summary>
    /// contents名をセットする
    /// </summary>
    /// <param name="contentsName"></param>
    private void SetContentsName(string contentsName)
    {
        // A null or empty name leaves the existing label text in place.
        if (!string.IsNullOrEmpty(contentsName))
        {
            m_lessonInfoText.text = contentsName;
        }
    }

    private void ReturnSetup()
    {
        _backUpFiles = PlayData.Instance.GetBackUpDataFils();

        //保存ファイルがあるかのチェック
        if (_backUpFiles == null || _backUpFiles.Length<=0)
        {
            // With no backup files this returns without an exception, leaving every ID at 0 for
            // the calls that follow in Start.
            return;
        }

        //バックアップファイルの取得
        //Path.GetFileName(_backUpFiles[0]) - フルパス + 拡張子付きファイル名
        //「myAnalyzer_367_2033_261.sav?」なら「367」1つ目,「2033」2つ目)などから取得
        string fileName = Path.GetFileName(_backUpFiles[0]);
        Debug.Log("ファイル名: " + fileName);

        // IDを抽出
        // 2つ目の取得（固定が希望だが、途中記録の不具合から　仕様なので要確認）
        MatchCollection matches = Regex.Matches(fileName, @"\d+");
        
        // Digit runs are taken in order from the file name. "myAnalyzer_367_2033_261.sav" gives
        // affiliation 367, material 2033 and contents 261. Fewer than three runs ends in the throw
        // below.
        if (matches.Count >= 3)
        {
            m_affiliationID = int.Parse(matches[0].Value);//1
            m_teachingMaterialsID = int.Parse(matches[1].Value);//2
            m_contentsID = int.Parse(matches[2].Value);//3

            //OrgListから取得する場合、PlayDataのaccountLoginResponseDataが最新になっている？ので、PlayDataにあるかをチェックしてから使用する

            //所属のデータを取得
            var affiliationData = PlayData.Instance.accountLoginResponseData.affiliationList?.FirstOrDefault(x => x.id == m_affiliationID);

            // The affiliation and then the material must both appear in the login response; if
            // either is missing, a plain exception is thrown for Start to catch.
            if (affiliationData != null)
            {
                //教材データを取得
                var MaterialData = affiliationData.teachingMaterialClassList?
                    .FirstOrDefault(x => x.teachingMaterialID == m_teachingMaterialsID);

                if (MaterialData != null)
                {

                    Debug.Log($"{MaterialData.teachingMaterialID}:{MaterialData.teachingMaterialName}");

                    //より細かく引った時に取得できた値を出力
                    Debug.Log($"所属ID:{m_affiliationID}|教材ID:{m_teachingMaterialsID}|コンテンツID:{m_contentsID}");

                    // The region is stored as soon as the material is found, before the backup is
                    // read, so it stays set even if a later step throws.
                    PlayData.Instance.BedrockRegion = MaterialData.bedrockRegion;

                    Debug.Log("リージョン:" + PlayData.Instance.BedrockRegion);

                    Debug.Log(PlayData.Instance.IsReadBackUpData(m_affiliationID, m_teachingMaterialsID, m_contentsID) ? "ファイルがある" : "ファイルがない");
                    //テーブルの値を中継場面用に変更し、ページを遷移する
                    Project.Common.PlayData.AIRetryData ReturnData = PlayData.Instance.ReadBackUpData(m_affiliationID, m_teachingMaterialsID, m_contentsID);

                    // A missing backup record ends the method without an exception, and the info
                    // labels keep their previous text.
                    if (ReturnData != null)
                    {
                        //contents名を表示
                        SetContentsName(ReturnData.Title);

                        //所属名を入れる用に変数を用意
                        m_affiliationName = affiliationData.affiliationName;

                        //Hubデータの保存先が教材名、書籍名,ユニット名かで項目が変わるので、欠けている場合はエラー（だだし、ユニット名は混ざる可能性がある為非表示対応とする）
                        if (string.IsNullOrEmpty(MaterialData.teachingMaterialName) || string.IsNullOrEmpty(ReturnData.bookName) || string.IsNullOrEmpty(ReturnData.unitName))
                        {
                            Debug.LogWarning("教材名Book名ユニット名が取得できません");
                            // An empty material, book or unit name aborts the setup, and Start
                            // then closes the modal.
                            throw new System.Exception();
                        }

                        SetBookInfo(MaterialData.teachingMaterialName, ReturnData.bookName, ReturnData.unitName);//教材名,Book名,ユニット名
                        return;
                    }
                }
                else
                {
                    Debug.LogWarning("教材データが取得できません");
                    throw new System.Exception();

                }
            }
            else
            {
                Debug.LogWarning("所属データが取得できません");
                throw new System.Exception();
            }
        }
        else
        {
            //エラー処理
            Debug.LogWarning("ファイル名から必要なIDが取得できません");
            throw new System.Exception();
        }

    }

    /// <summary>
    /// Azure音声認識合成　初期
    /// </summary>
    private void SpeakerTestInit()
    {
        // Paid accounts configure the Azure speech service. Other accounts start the voice DB load
        // only when voice text is enabled and the load has not been started before.
        if (PlayData.Instance.IsPaidAccount)
        {
            AzureSpeechServiceManager.SetSetting();
        }
        else
        {
            if (PlayData.Instance.isVoiceText)
            {
                if (!VoiceText.VoiccTextInitStartText)
                {
                    StartCoroutine(VoiceTextInit());
                }
            }
        }
    }

    /// <summary>
    /// 初期処理。生成時に呼び出す。
    /// </summary>
    IEnumerator VoiceTextInit()
    {
        bool result = true;

        // Waits one frame before loading the voice DB; result is initialised to true, so the load
        // is always attempted.
        yield return null;

        //初期化に成功しているかチェック
        if (result)
        {
            //音声DBの読み込みを開始
            bool resultLoadDB = VoiceText.LoadVoiceDB(); //resultLoadDB が　TRUEならエラーエラーなし
            if (resultLoadDB)
            {
                VoiceText.VoiccTextInitStartTextStatus = true;
            }
            else
            {
                VoiceText.ErrorMessage = "音声DBのロードに失敗しました。";
            }
        }
        // The started flag is set on both success and failure, so SpeakerTestInit never starts the
        // load a second time.
        VoiceText.VoiccTextInitStartText = true;
    }
    /// <summary>
    /// マスク画像をずらす
    /// </summary>
    private void AdjustFilterPosition()
    {
        // 黒背景のRectTransform
        RectTransform blackbackgroundRectTransform = m_blackfilter.GetComponent<RectTransform>();


        // パネルの同期の取り方がScrollToGETMailと違いあり
        Vector3 modalposition = blackbackgroundRectTransform.position;

        //親情報を取得
        RectTransform parentRectTransform = GetComponent<RectTransform>();

        // The filter is moved by the opposite of the modal's own vertical offset, and x is reset.
        // A modal at y = 200 puts the filter at y = -200.
        modalposition.y = -parentRectTransform.anchoredPosition.y;
        modalposition.x = 0f;
        blackbackgroundRectTransform.anchoredPosition = modalposition;

    }

    /// <summary>
    /// 年齢確認ポップアップ表示
    /// </summary>
    /// <returns></returns>
    private IEnumerator AgeConfirmationPopup()
    {
        // The popup is configured so that clicking its black filter does not close it.
        var pop = PopupManager.GetPopupAgeConfirmation(null).GetComponent<Envision_PopupController>();
        pop.SetBlackFilterNotClose();
        // The fourth and fifth callbacks send the age values 2 and 1 respectively; each call runs
        // without being awaited and releases the popup when done.
        pop.DataRepair(null,
                     null,
                     null,
                     () => { AgeChengeAPI(pop).Forget(); },
                     () => { BackConfirmationAPI(pop).Forget(); },
                     null,
                     null,
                     false,
                     false);

        yield return null;
    }

}
