using BestHTTP;
using Cysharp.Threading.Tasks;
using Project.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using static Project.Common.WebApiManager;

/// <summary>
///問い合わせポップアップコントローラ
/// </summary>
public class Envision_PopupSupportStart : Envision_PopupController
{
    [SerializeField] private Button m_dataRepairButton; // データ修復ボタン
    [SerializeField] private Image m_dataRepairImage;
    [SerializeField] private Text m_dataRepairText;
    [SerializeField] private Button m_inquiryButton;    // お問い合わせボタン
    [SerializeField] private Button m_logoutButton;
    [SerializeField] private Image m_logoutImage;
    [SerializeField] private Text m_logoutText;
    [SerializeField] private Button m_subscriptionCancelButton; // 購読解約ボタン
    [SerializeField] private Button m_clearButton; // クリアボタン
    [SerializeField] private Image m_clearImage;
    [SerializeField] private Text m_clearText;
    [SerializeField] private Button m_accountDeleteButton;//アカウント削除ボタン


    // 契約有効期限
    private DateTime? _expireTime;
    private bool _isCheck;

    // ボタンが押下状態か
    private bool _isButtonPushed;
    private string ACCOUNT_SUCSESS_DELETE_LOG = "アカウントを削除しました";
    private string ACCOUNT_FAILURE_DELETE_LOG = "アカウントの削除に失敗しました";

    /// <summary>
    /// 初期化処理
    /// </summary>
    public override void Start()
    {
        base.Start();
        m_dataRepairButton.onClick.AddListener(DataRepairButton_OnClick);
        m_inquiryButton.onClick.AddListener(InquiryButton_OnClick);
        m_accountDeleteButton.onClick.AddListener(AccountDeleteButton_OnClick);


        SetDataRepairInteractable();

        m_logoutButton.onClick.RemoveAllListeners();

        // Loginしてる団体があるかif文
        m_logoutButton.interactable = (!string.IsNullOrEmpty(PlayData.Instance.OrganizationCode)
                                                || (PlayData.Instance.IsLoginID_PW
                                                    &&
                                                    (!PlayData.Instance.IsLoginAccountType.Equals(PlayData.LoginAccountType.None.ToString())
                                                    || !string.IsNullOrEmpty(PlayData.Instance.SaveAccountID))));
        if (!m_logoutButton.interactable)
        {
            m_logoutButton.interactable = !PlayData.Instance.IsLoginAccountType.Equals(PlayData.LoginAccountType.None.ToString());
        }
        else if (string.IsNullOrEmpty(PlayData.Instance.OrganizationCode) && string.IsNullOrEmpty(PlayData.Instance.UserCode))
        {
            m_logoutButton.interactable = false;
        }

        m_clearButton.onClick.AddListener(AccountClearButton_OnClick);
        m_clearButton.interactable = !string.IsNullOrEmpty(PlayData.Instance.UserCode);
        var clearImageColor = m_clearImage.color;
        var clearTextColor = m_clearText.color;
        clearImageColor.a = m_clearButton.interactable ? 1f : 0.6f;
        clearTextColor.a = m_clearButton.interactable ? 1f : 0.6f;
        m_clearImage.color = clearImageColor;
        m_clearText.color = clearTextColor;

        var logoutImageColor = m_logoutImage.color;
        var logoutTextColor = m_logoutText.color;
        logoutImageColor.a = m_logoutButton.interactable ? 1f : 0.6f;
        logoutTextColor.a = m_logoutButton.interactable ? 1f : 0.6f;
        m_logoutImage.color = logoutImageColor;
        m_logoutText.color = logoutTextColor;

        m_logoutButton.onClick.AddListener(LogOutButton_OnClick);
    }

    /// <summary>
    /// データ修復ボタン押下
    /// </summary>
    private void DataRepairButton_OnClick()
    {
        Debug.Log("データ修復押下");
        // データ修復処理
        PopupManager.GetEnvision_HomeOkCancelLargePopup().GetComponent<Envision_PopupController>().DataRepair(null
               , "データ修復には\n時間がかかることがあります"
               , "ログインできないなど、アプリに不具合が生じた場合、データ復旧をすると回復する可能性があります。\n\nデータ復旧には時間がかかる場合がございます。\nまた、データをダウンロードしますので、Wi-Fiで行うことをお勧めします。データ復旧を行いますか？"
               , () => //OKボタン処理
               {
                   StartCoroutine(DeleteData());

               }
               , () => //キャンセルボタン処理
               {
                   PopupManager.ReleasePopupEnvision_HomeOkCancelLarge();
               });
    }

    /// <summary>
    /// データ修復ボタンの押下可-不可セット
    /// </summary>
    private void SetDataRepairInteractable()
    {
        if (!Directory.Exists(FileUtil.GetCachePath())) { SetInteractable(false); return; }
        var files = Directory.GetFiles(FileUtil.GetCachePath());
        if (files.Length == 0) { SetInteractable(false); return; }
        SetInteractable(true);

        void SetInteractable(bool interactable)
        {
            m_dataRepairButton.interactable = interactable;
            var imageColor = m_dataRepairImage.color;
            var textColor = m_dataRepairText.color;
            imageColor.a = m_dataRepairButton.interactable ? 1f : 0.6f;
            textColor.a = m_dataRepairButton.interactable ? 1f : 0.6f;
            m_dataRepairImage.color = imageColor;
            m_dataRepairText.color = textColor;
        }
    }

    /// <summary>
    /// 問い合わせボタン押下
    /// </summary>
    private void InquiryButton_OnClick()
    {
        Debug.Log("お問い合わせ押下");
        Envision_PopupController popupController = PopupManager.GetEnvision_HomeInquiryPopup().GetComponent<Envision_PopupController>();
        popupController.SetOkNotClose();
        popupController.DataRepair(null, null, null,
            () => //OkAction
            {
                string mailAddress = "support@sample-learn.example";
                string subject = "Sample Learnアプリ";
                // データパスにあるファイル情報を取得し変数へ格納
                string target_path = FileUtil.GetTemporaryCachePath() + "/AppLog" + "/AppLog.txt";
                string body = "";
                // デバイスの機種情報の取得
                string phoneInfo = SystemInfo.deviceModel;

                if (string.IsNullOrEmpty(PlayData.Instance.MailOrganizationName))
                {
                    body = PlayData.Instance.MAIL_TEMPLATE + "\n\n\n\n\n" + "----" + "\n" + "お客様の情報" + "\n" + "アカウントID：" + PlayData.Instance.UserCode + "\n" +
                        "アプリバージョン：" + PlayData.GetAppVersion() + "\n" + "端末：" + phoneInfo + " " + SystemInfo.operatingSystem + "\n\n※設定により返信が届かない場合があります。\n※内容により回答にお時間をいただく場合がございます。\n※土日祝日、および年末年始、お盆期間は休業とさせていただいております。\n休業期間中のお問い合わせは営業日に順次対応させていただきます。";
                }
                else
                {
                    body = PlayData.Instance.MAIL_TEMPLATE + "\n\n\n\n\n" + "----" + "\n" + "お客様の情報" + "\n" + "アカウントID：" + PlayData.Instance.UserCode + "\n" +
                       "アプリバージョン：" + PlayData.GetAppVersion() + "\n" + "団体名：" + PlayData.Instance.MailOrganizationName + "\n" + "団体ID：" + PlayData.Instance.MailOrganizationID + "\n" + "端末：" + phoneInfo + " " + SystemInfo.operatingSystem + "\n\n※設定により返信が届かない場合があります。\n※内容により回答にお時間をいただく場合がございます。\n※土日祝日、および年末年始、お盆期間は休業とさせていただいております。\n休業期間中のお問い合わせは営業日に順次対応させていただきます。";
                }

                string url = string.Format("mailto:{0}?subject={1}&body={2}", mailAddress, Uri.EscapeDataString(subject), Uri.EscapeDataString(body));
                Application.OpenURL(url);
            }
       , () => //CancelAction
       {
           PopupManager.ReleasePopupEnvision_HomeInquiry();
       });
    }

    /// <summary>
    /// ログアウトボタン押下　
    /// ログアウトしてログインポップアップへ
    /// </summary>
    private void LogOutButton_OnClick()
    {
        Debug.Log("ログアウト押下");
        bool isPush = false;
        GameObject popup = PopupManager.GetLogOutPopup();
        popup.GetComponent<Envision_PopupController>().DataRepair(
            null
            , PlayData.Instance.MailOrganizationName
            , PlayData.Instance.UserCode,
            () => //OkAction
            {
                if (isPush) return;
                isPush = true;
                Debug.Log("押しました");
                PlayData.Instance.isLogOut = true;
                StartCoroutine(LogoutCor(PlayData.Instance.OrganizationCode, PlayData.Instance.LoginId));
            }, () => //CancelAction
            {
                popup.GetComponent<Envision_PopupController>().Release();
            });
    }

    /// <summary>
    /// 端末内のアカウント情報を削除
    /// </summary>
    private void AccountClearButton_OnClick()
    {
        _isButtonPushed = false;
        PopupManager.GetEnvision_HomeOkCancelMediumPopup().GetComponent<Envision_PopupController>().DataRepair(null
            , "端末内のアカウント情報を削除"
            , System.Environment.NewLine + "端末内のアカウント情報を削除します。" + System.Environment.NewLine + "アカウント管理者や運営より、" + System.Environment.NewLine + "ご案内があった場合のみご利用下さい。"
            , () => //OKボタン処理
            {
                PopupManager.ReleasePopupEnvision_HomeOkCancelMedium();
                PlayData.Instance.ResetAccount();

                PopupManager.GetEnvision_HomeOkSmallPopup().GetComponent<Envision_PopupController>().DataRepair(null, "", "端末内のアカウント情報を削除しました。",
                    () => //OkAction
                    {
                        PopupManager.ReleasePopupEnvision_HomeOkSmall();
                        SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Loading);
                    });
            }
            , () => //キャンセルボタン処理
            {
                PopupManager.ReleasePopupEnvision_HomeOkCancelMedium();
            });

    }

    /// <summary>
    /// アカウント削除ボタンが押された処理
    /// </summary>
    private void AccountDeleteButton_OnClick()
    {
        Debug.Log("アカウント削除押下");
        // ボタン押下中は重複して処理が走らないようにする
        if (_isButtonPushed) return;
        _isButtonPushed = true;

        StartCoroutine(AccountDeleteCheck());
    }

    private IEnumerator AccountDeleteCheck()
    {
        if (string.IsNullOrEmpty(PlayData.Instance.OrganizationCode) && string.IsNullOrEmpty(PlayData.Instance.UserCode))
        {
            //ユーザー情報なし
            Debug.Log("アカウント無し");
            UserAccountNoDelete();
            yield break;
        }
        //カスタムクラスの場合（団体（個人認識なし・共有））
        else if (PlayData.Instance.IsLoginAccountType == PlayData.LoginAccountType.SharedTerminalNoPersonal.ToString() || PlayData.Instance.IsLoginAccountType == PlayData.LoginAccountType.DedicatedTerminal.ToString())
        {
            Debug.Log("団体（個人認識なし・共有）");
            UserAccountDelete();
        }
        //カスタムクラスの場合（共有）
        else if (PlayData.Instance.IsLoginAccountType == PlayData.LoginAccountType.SharedTerminalPersonal.ToString() || PlayData.Instance.IsLoginAccountType == PlayData.LoginAccountType.SharedTerminalPersonalOLD.ToString())
        {
            Debug.Log("団体（個人認識有り）");
            UserAccountDelete();
        }
        //ケース一般
        else
        {
            Debug.Log("一般");
            GeneralAccountDelete();
        }
    }

    private void UserAccountNoDelete()
    {
        _isButtonPushed = false;

        PopupManager.GetEnvision_HomeOkSmallPopup().GetComponent<Envision_PopupController>().DataRepair(
            null,
            "",
            ContinueCancelContractRead(DataManager.ContractType.Null_Account),
            () =>
            {
                PopupManager.ReleasePopupEnvision_HomeOkSmall();
            });
    }

    private void UserAccountDelete()
    {
        _isButtonPushed = false;

        PopupManager.GetEnvision_HomeOkMedium2Popup().GetComponent<Envision_PopupController>().DataRepair(
            null,
            "アカウント削除",
            ContinueCancelContractRead(DataManager.ContractType.Organization_Personal),
            () =>
            {
                PopupManager.ReleasePopupEnvision_HomeOkMedium2();
            });
    }

    private void GeneralAccountDelete()
    {
        FadeManager.ReleaseConnectObject();

        Debug.Log("非課金時OkPopup");
        _isButtonPushed = false;

        PopupManager.GetEnvision_HomeOkCancelSmall2Popup().GetComponent<Envision_PopupController>().DataRepair(
            null,
            "アカウント削除",
            ContinueCancelContractRead(DataManager.ContractType.General),
            () =>
            {
                AccountExpirationDateApi();
            },
            () =>
            {
                PopupManager.ReleasePopupEnvision_HomeOkCancelSmall2();
            });
    }

    private string ContinueCancelContractRead(DataManager.ContractType contractType)
    {
        Debug.Log(DataManager.Instance.GetContractCancel(contractType).text.Substring(0));
        return DataManager.Instance.GetContractCancel(contractType).text.Substring(0);
    }

    private void AccountExpirationDateApi()
    {
        PopupManager.ReleasePopupEnvision_HomeOkCancelSmall2();
        StartCoroutine(WebApiManager.Instance.AccountDelete(OnSuccessAccountDelete, OnError));
    }

    private void OnSuccessAccountDelete(AccountDeleteResponse response, WebApiManager.ApiConnection apiconnect)
    {
        ExistsAccountDeleteProcess();
    }

    private void ExistsAccountDeleteProcess()
    {
        // Dataに保存していたデータを削除する
        UserDataSave.Instance.DataDelete(PlayData.Instance.UserCode);

        // 一般モードに移行する制御フラグのリセット
        PlayData.Instance.GeneralModeControlFlag = false;

        // ログインタイプと、ログインIDをリセット
        PlayData.Instance.IsLoginAccountType = PlayData.LoginAccountType.None.ToString();
        PlayData.Instance.LoginId = "";

        // ログインステータスをリセット
        PlayData.Instance.LoginStatus = false;
        PlayData.Instance.UserCode = "";
        PlayData.Instance.OrganizationCode = "";

        // 月額課金していたかフラグをリセット
        PlayData.Instance.isIAP = false;
        PlayData.Instance.isIAPInitRun = false;
        PlayData.Instance.isIAPRun = PlayData.IAPRunStatus.non;
        PlayData.Instance.isIAPSignature = "";
        PlayData.Instance.isIAPPayload = "";

        PopupManager.GetEnvision_HomeOkSmallPopup().GetComponent<Envision_PopupController>().DataRepair(
            null,
            "アカウント削除",
            ACCOUNT_SUCSESS_DELETE_LOG,
            () =>
            {
                PopupManager.ReleasePopupEnvision_HomeOkSmall(); SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
            });
    }

    private void OnError(WebApiManager.Error _error)
    {
        Debug.LogError(_error.errorCode + ":" + _error.errorMessage);

        PopupManager.GetEnvision_HomeOkSmallPopup().GetComponent<Envision_PopupController>().DataRepair(
            null,
            "アカウント削除",
            ACCOUNT_FAILURE_DELETE_LOG,
            () =>
            {
                PopupManager.ReleasePopupEnvision_HomeOkSmall(); SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Base);
            });
    }

    #region 処理

    /// <summary>
    /// 継続チェック
    /// </summary>
    public static IEnumerator ContinueCheck(Action<bool> isContinueOk)
    {
        AuthContinueResponse webApiManagerRespons = null;
        WebApiManager.ApiConnection apiConnection = null;
        Error webApiManagerError = null;

        string id = PlayData.Instance.LoginId;
        int version = PlayData.GetAppVersion();
        int dataVersion = PlayData.Instance.DataVersion;

        string webhook = "";

        yield return WebApiManager.Instance.AuthContinue(id, version, dataVersion, webhook,
            (AuthContinueResponse res, WebApiManager.ApiConnection apiRet) => { webApiManagerRespons = res; apiConnection = apiRet; },
            (Error error) => { webApiManagerError = error; });

        if (webApiManagerRespons != null)
        {
            isContinueOk(webApiManagerRespons.continuePoint == 0 ? true : false);
            yield break;
        }
        isContinueOk(false);
        yield break;
    }

    /// <summary>
    /// データ修復処理
    /// </summary>
    private IEnumerator DeleteData()
    {
        // データ修復処理
        yield return ClearCache();
        PopupManager.ReleasePopupEnvision_HomeOkCancelLarge();
    }

    /// <summary>
    /// キャッシュクリアして表示
    /// </summary>
    /// <returns></returns>
    private IEnumerator ClearCache()
    {
        Debug.Log("キャッシュクリア");
        // キャッシュクリア
        string path = FileUtil.GetCachePath();
        if (!Directory.Exists(path)) yield break;
        string[] filesInCache = Directory.GetFiles(path);
        foreach (string filePath in filesInCache)
        {
            // Macだと削除時にファイルが読み取り専用属性になっているとエラーになる
#if !UNITY_ANDROID
            File.SetAttributes(filePath, FileAttributes.Normal);
#endif
            File.Delete(filePath);
        }

        // 音声は別途処理（PlayerPrefsクリアにより消える）
        VoiceSaveCapacityManager.DeleteCacheFile();

        // TTSキャッシュ削除
        AzureSpeechServiceManager.DeleteFiles();

        // キャッシュで作成された音声合成の保存件数前回保存件数を0
        PlayData.Instance.AllDeleteBackUpData();

        // データ修復ボックスを表示
        PopupManager.GetEnvision_HomeOkSmallPopup().GetComponent<Envision_PopupController>().DataRepair(null, "データ修復", "データ修復が完了しました", () =>
        {
            // データ修復ボックスを非表示
            PopupManager.ReleasePopupEnvision_HomeOkSmall();
            SetDataRepairInteractable();
        });
    }
    #endregion

    private IEnumerator LogoutCor(string organizationCode, string loginId)
    {
        bool is101Error = false;
        bool isError = false;
        yield return WebApiManager.Instance.AccountLogout(() => { }, (error) =>
        {
            is101Error = error.errorCode.Equals("-101");
            isError = true;
        });
        if (isError)
        {
            if (is101Error)
            {
                bool isRetryError = false;
                // 強制ログアウト
                PlayData.Instance.IsLogOutError = true;
                if (PlayData.Instance.IsLoginID_PW)
                {
                    string id = PlayData.Instance.SaveAccountID;
                    string password = PlayData.Instance.SaveAccountPW;

                    yield return WebApiManager.Instance.AccountLogin_IDPW(id, password);
                }
                else
                {
                    string loginID = PlayData.Instance.LoginId;
                    yield return WebApiManager.Instance.AccountLogin_QR("", loginID);
                }

                isRetryError = false;
                yield return WebApiManager.Instance.AccountLogout(
                    (WebApiManager.AccountLogoutResponse response, WebApiManager.ApiConnection connect) => { },
                    (error) =>
                    {
                        Debug.Log(error.errorMessage);
                        isRetryError = true;
                    }
                );
                if (isRetryError && !PlayData.Instance.isDeviceUnlink)
                {
                    LogoutProcess();
                }
                else
                {
                    SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Loading);

                }
            }
            else
            {
                SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Loading);
            }
        }
        else
        {
            Debug.LogWarning("削除");
            LogoutProcess();
        }
    }

    private void LogoutProcess()
    {
        if (UserDataSave.Instance.IsAccountCountNone())
        {
            PlayData.Instance.ResetAccount();
        }
        else
        {
            List<UserData> accountDataList = UserDataSave.Instance.GetUserDataList();
            PlayData playData = PlayData.Instance;

            if (accountDataList[0].IsQR)
            {
                playData.LoginId = accountDataList[0].LoginID;
                playData.OrganizationCode = accountDataList[0].OrganizationCode;
                playData.SaveAccountPW = "";
                playData.IsLoginID_PW = false;
            }
            else
            {
                playData.LoginId = "";
                playData.OrganizationCode = "";
                playData.SaveAccountPW = accountDataList[0].Password;
                playData.IsLoginID_PW = true;
            }

            playData.SaveAccountID = accountDataList[0].UserCode;
            playData.UserCode = accountDataList[0].UserCode;
            playData.LoginStatus = accountDataList[0].LoginStatus;
            playData.IsLoginAccountType = accountDataList[0].LoginAccountType;
            playData.MailOrganizationName = accountDataList[0].OrganizationName;
            playData.MailOrganizationID = accountDataList[0].OrganizationID;
            playData.SessionId = accountDataList[0].SessionId;
            playData.DeviceID = accountDataList[0].DeviceID;

            UserDataSave.Instance.DataDelete(playData.UserCode);

        }
        PopupManager.GetEnvision_HomeOkSmallPopup().GetComponent<Envision_PopupController>().DataRepair(
            null,
            null,
            "ログアウトしました",
            () =>
            {
                PopupManager.ReleasePopupEnvision_HomeOkSmall();

                PlayData.Instance.isAfterApiErrorCommunicating = false;
                SceneChanger.LoadScene(SceneChanger.Scene.Boot, SceneChanger.TransType.Loading);
            });
    }
}
