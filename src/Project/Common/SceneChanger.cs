/*
 * Maps scene identifiers to the scene names Unity loads, and performs a scene change with a chosen
 * transition effect. LoadScene stops the BGM, clears asset bundles and cached resources, forces a
 * garbage collection, redirects Home to StudyHome for organization play and looks up the scene
 * name. It then picks a transition and hands both to SceneController.LoadLevel. For
 * TransType.Loading the choice of loading screen depends on the name of the scene being left, the
 * target scene, and the PlayData flags IsEnvisionFlag and isGeneralMode. All members are static.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Project.Common
{
    /// <summary>
    /// シーンを切り替えるためのクラス
    /// シーンにクラスを追加した際には名前の変更が必須
    /// </summary>
    public class SceneChanger
    {
        /// <summary>
        /// シーン
        /// </summary>
        public enum Scene
        {
            /// <summary>起動画面</summary>
            Boot,
            /// <summary>タイトル画面 1</summary>
            Title,
            /// <summary>TOP遷移画面2  旧式 OrganizationRegist.</summary>
            OrganizationRegist,
            /// <summary>紐づけ2 QR_OrganizationRegist.</summary>
            OrganizationRegistQR,
            /// <summary>紐づけ３一覧 Organization Regist List.</summary>
            OrganizationRegistList,
            /// <summary>紐づけ4 確認 OrganizationRegist Conf.</summary>
            OrganizationRegistConf,
            /// <summary>紐づけ5　TOP OrganizationRegistTitle.</summary>
            OrganizationRegistTitle,
            /// <summary>ダウンロード画面</summary>
            Download,
            /// <summary>家画面</summary>
            Home,
            /// <summary> StudyHome 習い事用ホーム画面</summary>
            StudyHome,
            /// <summary> SubStudyHome 習い事の先生用ホーム画面</summary>
            SubStudyHome,
            /// <summary>ショップ画面</summary>
            ShopEdit,
            /// <summary>ガチャ画面</summary>
            Gacha,
            /// <summary>ストーリー画面</summary>
            Story,
            /// <summary>設定画面</summary>
            Option,
            /// <summary>デバッグ画面</summary>
            Debug,
            /// <summary>ジュリアステストシーン</summary>
            JuliusTest,
            /// <summary>ジュリアステストSayItシーン</summary>
            JuliusTestSayIt,
            /// <summary>ボイステキストテストシーン</summary>
            VoiceTextTest,
            /// <summary>Live2Dテストシーン</summary>
            Live2DTest,
            /// <summary>クエスト画面</summary>
            Quest,
            /// <summary>SAYITシーン</summary>
            SayIt,
            /// <summary>Envision翻訳シーン</summary>
            EnvisionTranslation,
            /// <summary>Envision読文シーン</summary>
            EnvisionReading,
            /// <summary>発話するトレーニング</summary>
            SpeachTraining,
            /// <summary>発話するトレーニング（習）</summary>
            SpeachTrainingORG,
            /// <summary>ミニレッスン</summary>
            MiniLesson,
            /// <summary>ロールプレイ</summary>
            RolePlay,
            /// <summary>Envision　ロールプレイ</summary>
            EnvisionRolePlay,
            /// <summary>一般リザルト画面シーン</summary>
            Result,
            /// <summary>習リザルト画面シーン</summary>
            ResultORG,
            /// <summary>ギルドクエストリザルト</summary>
            GuildQuest,
            /// <summary>スペシャルクエスト</summary>
            Special,
            /// <summary>フォニックスゲーム</summary>
            PhonicsGame,
            /// <summary>文章音読ゲーム</summary>
            SentenceGame,
            /// <summary>ライトニングゲーム</summary>
            LightningGame,
            /// <summary>一般向け 単語を覚えるゲーム</summary>
            VocabularyPictureGame,
            /// <summary>書き写しゲーム</summary>
            WriteWordsGame,
            /// <summary>ログインポータルモーダル</summary>
            PortalModal,
            /// <summary>ログイン画面</summary>
            InputLogin,
            /// <summary>一般のアプリの紐づけ</summary>
            GeneralRegistList,
            /// <summary>教材追加のQRシーン</summary>
            MaterialAddQR,
            /// <summary>アカウントを引き継ぐシーン</summary>
            AccountManagement,
            /// <summary>AWSでクラス接続するシーン</summary>
            Communication,
            /// <summary>アイテム課券テストのシーン</summary>
            DebugIAP,
            /// <summary>管理者コマンドのシーン</summary>
            AdminCommand,
            /// <summary>デバック画面</summary>
            DebugMenu,
            /// <summary>デバック用タイトル画面</summary>
            DebugTitle,
            /// <summary>ECCデバッグ</summary>
            BrinenexDebug,
            /// <summary>メッセージテスト</summary>
            MessageTest,
            /// <summary>スペシャルテスト</summary>
            SpecialTest,
            /// <summary>スペシャルシーンの追加、蔵書</summary>
            SpecialSelect,
            /// <summary>言ってみるシーンの追加、蔵書</summary>
            SayItSelect,
            /// <summary>ゲームのデバッグ</summary>
            GameDebug,
            /// <summary>QRコードのデバッグシーン</summary>
            QRCodeTest,
            /// <summary>AI対話</summary>
            AITalk,
            /// <summary>Envision - AI対話</summary>
            EnvisionAITalk,
            /// <summary>Azure TTSのデバッグシーン</summary>
            AzureTTS,
            /// <summary>利用規約同意後の登録画面</summary>
            Registration,
            /// <summary>利用規約同意後の画面</summary>
            WardrobeTest_Mivelio,
        }

        /// <summary>
        /// Base is a 0.2-second black color fade, and Loading picks one of two loading screens by
        /// context. EnvisionTalkStart and EnvisionTalkEnd pick the talk transitions. Non passes
        /// null, which SceneController replaces with a transition that shows nothing.
        /// </summary>
        public enum TransType
        {
            Base,
            Loading,
            EnvisionTalkStart,
            EnvisionTalkEnd,
            Non
        }

        /// <summary>
        /// シーン番号を格納する辞書
        /// </summary>
        public static Dictionary<Scene, string> isSceneName = new Dictionary<Scene, string>
        {
            { Scene.Boot,                       "Boot" },
            { Scene.Title,                      "Title" },
            { Scene.OrganizationRegist,         "OrganizationRegist" },
            { Scene.OrganizationRegistQR,       "OrganizationRegistQR" },
            { Scene.OrganizationRegistList,     "OrganizationRegistList" },
            { Scene.OrganizationRegistConf,     "OrganizationRegistConf" },
            { Scene.OrganizationRegistTitle,    "OrganizationRegistTitle" },
            { Scene.Download,                   "Download"             },
            { Scene.Home,                       "Home" },
            { Scene.StudyHome,                  "StudyHome" },
            { Scene.SubStudyHome,               "SubStudyHome" },
            { Scene.ShopEdit,                   "ShopEdit" },
            { Scene.Gacha,                      "Gacha" },
            { Scene.Story,                      "Story" },
            { Scene.Option,                     "Option" },
            { Scene.Debug,                      "Debug" },
            { Scene.JuliusTest,                 "JuliusTest" },
            { Scene.JuliusTestSayIt,            "JuliusTestSayIt" },
            { Scene.VoiceTextTest,              "VoiceTextTest" },
            { Scene.Live2DTest,                 "Live2DAndVoiceText" },
            { Scene.Quest,                      "Quest" },
            { Scene.SayIt,                      "SayIt" },
            { Scene.EnvisionTranslation,        "EnvisionTranslation" },
            { Scene.EnvisionReading,            "EnvisionReading" },
            { Scene.SpeachTraining,             "SpeachTraining" },
            { Scene.SpeachTrainingORG,          "SpeachTrainingORG" },
            { Scene.MiniLesson,                 "MiniLesson" },
            { Scene.RolePlay,                   "RolePlay" },
            { Scene.EnvisionRolePlay,           "EnvisionRolePlay" },
            { Scene.Result,                     "Result" },
            { Scene.ResultORG,                  "ResultORG" },
            { Scene.GuildQuest,                 "GuildQuest" },
            { Scene.Special,                    "Special" },
            { Scene.PhonicsGame,                "PhonicsGame" },
            { Scene.SentenceGame,               "SentenceGame" },
            { Scene.LightningGame,              "LightningGame" },
            { Scene.VocabularyPictureGame,      "VocabularyPictureGame" },
            { Scene.WriteWordsGame,             "WriteWordsGame" },
            { Scene.PortalModal,                "PortalModal" },
            { Scene.InputLogin,                 "InputLogin" },
            { Scene.GeneralRegistList,          "GeneralRegistList" },
            { Scene.MaterialAddQR,              "MaterialAddQR" },
            { Scene.AccountManagement,          "AccountManagement" },
            { Scene.Communication,              "Communication" },
            { Scene.DebugIAP,                   "DebugIAP" },
            { Scene.AdminCommand,               "AdminCommand" },
            { Scene.DebugMenu,                  "DebugMenu" },
            { Scene.DebugTitle,                 "DebugMenuTitle" },
            { Scene.BrinenexDebug,                   "BrinenexDebug" },
            { Scene.MessageTest,                "MessageTest" },
            { Scene.SpecialTest,                "SpecialTest" },
            { Scene.SpecialSelect,              "SpecialSelect" },
            { Scene.SayItSelect,                "SayItSelect" },
            { Scene.GameDebug,                  "GameDebug" },
            { Scene.QRCodeTest,                 "QRCodeTest" },
            { Scene.AITalk,                     "AITalk" },
            { Scene.EnvisionAITalk,             "EnvisionAITalk" },
            { Scene.AzureTTS,                   "DebugAzureTTS" },
            { Scene.Registration,               "OrganizationRegist" },
            { Scene.WardrobeTest_Mivelio,       "OrganizationRegistList" },

        };


        /// <summary>
        /// シーン切り替えメソッド
        /// 事前にSceneChanger.Schene型の列挙型からシーンを指定する必要がある
        /// これからシーンが増えた場合には、前述の列挙型にシーンを追加する必要有り
        /// </summary>
        /// <param name="scene">SceneChanger.Schene型の列挙型</param>
        /// <param name="type">遷移演出の種類</param>
        public static void LoadScene(Scene scene, TransType type = TransType.Base)
        {
            //シーン切り替え時に音楽を停止する
            SoundManager.Instance.StopBGM();

            //切り替え先のシーン名を空にする
            //不適正な値が入ったらシーン遷移をしないようにする
            string nextSceneName = "";

            // These clears run on every call before the target is resolved. They run even when the
            // scene has no dictionary entry and the name stays empty.
            AssetBundleManager.Instance.ClearAssetBundle(true);
            System.GC.Collect();
            ResourceAccessor.AllClear();

            //組織用のホーム画面切り替え処理
            if(PlayData.Instance.isOrganization && scene == Scene.Home)
            {
                // The redirect happens before the dictionary lookup. An organization player
                // calling LoadScene(Scene.Home) therefore loads the scene named StudyHome, and the
                // transition logic below also sees StudyHome as the target.
                scene = Scene.StudyHome;
            }

            //次のシーンがディクショナリに存在するなら
            if (isSceneName.ContainsKey(scene))
            {
                //切り替え先のシーン名にscene対応する値を入れる
                nextSceneName = isSceneName[scene];
            }

            // Stays null only for TransType.Non. Every other branch assigns a transition before
            // LoadLevel is called.
            SceneTransition sceneTrans = null;
            switch (type)
            {
                case TransType.Base:
                    // The same 0.2-second duration is used for fading to black before the load and
                    // for fading back in after it, because the color fade keeps a single duration.
                    sceneTrans = SceneTransitionColorFade.Create(0.2f, Color.black);
                    break;
                case TransType.Loading:
                    {
                        // The name of the scene being left, compared as literal strings with
                        // dictionary values. Scene.Registration loads the scene named
                        // "OrganizationRegist", so leaving it later matches the OrganizationRegist
                        // test. Likewise, Scene.WardrobeTest_Mivelio loads
                        // "OrganizationRegistList".
                        var nowScene = SceneManager.GetActiveScene().name;

                        //次のシーン
                        if (PlayData.Instance.IsEnvisionFlag || nowScene == "Boot" || nowScene == "Download" || nowScene == "OrganizationRegist")
                        {
                            // Reached when the Envision flag is on or when leaving Boot, Download
                            // or OrganizationRegist. General mode always gives the plain loading
                            // screen. Otherwise only the exact case of Envision off, leaving
                            // Download and heading to SubStudyHome gives plain loading. For
                            // example, Download to SubStudyHome gives plain loading, Download to
                            // Home gives Envision loading, and with the Envision flag on only
                            // general mode gives plain loading.
                            if (PlayData.Instance.isGeneralMode || (!PlayData.Instance.IsEnvisionFlag && nowScene == "Download" && scene == Scene.SubStudyHome))
                            {
                                sceneTrans = SceneTransitionLoading.Create();
                            }
                            else
                            {
                                sceneTrans = SceneTransitionEnvisionLoading.Create();
                            }
                        }
                        else if (nowScene == "Title")
                        {
                            // When leaving Title, general mode or a Download target gives plain
                            // loading. An OrganizationRegistList target follows the Envision flag,
                            // and any other target gets the Envision loading screen, so Title to
                            // Home outside general mode shows Envision loading.
                            if (PlayData.Instance.isGeneralMode || scene == Scene.Download)
                            {
                                sceneTrans = SceneTransitionLoading.Create();
                            }
                            else if(scene == Scene.OrganizationRegistList)
                            {
                                // Only reachable with the Envision flag off, because a set flag is
                                // caught by the first branch. So this always resolves to plain
                                // loading.
                                if(PlayData.Instance.IsEnvisionFlag)
                                {
                                    sceneTrans = SceneTransitionEnvisionLoading.Create();
                                }
                                else
                                {
                                    sceneTrans = SceneTransitionLoading.Create();
                                }
                            }
                            else
                            {
                                sceneTrans = SceneTransitionEnvisionLoading.Create();
                            }
                        }
                        else if (nowScene == "OrganizationRegistConf")
                        {
                            // Leaving the confirmation scene also can only reach here with the
                            // Envision flag off, so this too resolves to plain loading.
                            if(PlayData.Instance.IsEnvisionFlag)
                            {
                                sceneTrans = SceneTransitionEnvisionLoading.Create();
                            }
                            else
                            {
                                sceneTrans = SceneTransitionLoading.Create();
                            }
                        }
                        else if(nowScene == "OrganizationRegistQR")
                        {
                            // Leaving the QR registration scene gets Envision loading, unless the
                            // Envision flag or the scene name sent control to an earlier branch.
                            sceneTrans = SceneTransitionEnvisionLoading.Create();
                        }
                        else if(nowScene == "AccountManagement")
                        {
                            // The same holds when leaving AccountManagement: Envision loading,
                            // unless an earlier branch took the call first.
                            sceneTrans = SceneTransitionEnvisionLoading.Create();
                        }
                        else
                        {
                            // Any other scene being left, including Home and the game scenes, gets
                            // the plain loading screen under the Loading type.
                            sceneTrans = SceneTransitionLoading.Create();
                        }
                    }
                    break;
                case TransType.EnvisionTalkStart:
                    sceneTrans = SceneTransitionEnvisionTalkStart.Create();
                    break;
                case TransType.EnvisionTalkEnd:
                    sceneTrans = SceneTransitionEnvisionTalkEnd.Create();
                    break;
                case TransType.Non:
                    // Left null on purpose, because SceneController substitutes a transition that
                    // shows nothing.
                    sceneTrans = null;
                    break;
                default:
                    // Only an integer cast to TransType outside the declared values reaches here.
                    // It gets the same black fade as Base.
                    sceneTrans = SceneTransitionColorFade.Create(0.2f, Color.black);
                    break;
            }

            //切り替え先のシーン名と遷移時のアニメーションをSceneControllerのLoadLevelメソッドに渡す
            SceneController.Instance.LoadLevel(nextSceneName, sceneTrans);
        }
    }
}
