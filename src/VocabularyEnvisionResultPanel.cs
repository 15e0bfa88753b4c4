/*
 * One row of the vocabulary result list: SetInfo shows the question, the answer and a correct or
 * wrong icon, and picks which speaker button is visible by whether the question has Latin letters.
 * Either speaker starts PlayVoice, which stops the AudioSource found on this object or a parent
 * and asks VoiceManager to read the entry's VoiceText. It also passes a callback that plays a
 * stored clip named from lightningIsNo, fetched through DataManager's organization or general
 * lookup. When VoiceManager reports a voice file, the coroutine waits until playback ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class VocabularyEnvisionResultPanel : MonoBehaviour
{
    [SerializeField] private Text _ansText;
    [SerializeField] private Text _questionText;
    [SerializeField] private Image _ansIcon;
    [SerializeField] private Button _ansSpeaker;
    [SerializeField] private Button _questionSpeaker;
    [SerializeField] private Sprite[] _ansSprites;

    public void SetInfo(Project.Common.OrgPlayError data)
    {
        Regex reg = new Regex("[A-Za-z]", RegexOptions.Compiled); //大文字小文字のアルファベットを検索する正規表現 ・・・　そのままの文字列かどうかを区別する

        //問題文を表示する
        _questionText.text = data.isString;
        // With a Latin letter in the question only the question speaker shows; otherwise only the
        // answer speaker's parent does.
        _questionSpeaker.gameObject.SetActive(reg.IsMatch(data.isString));
        _ansSpeaker.transform.parent.gameObject.SetActive(!reg.IsMatch(data.isString));


        //問題の答えを表示する
        _ansText.text = data.answerEn;

        //判定マークを表示
        _ansIcon.sprite = data.crrect == true ? _ansSprites[0] : _ansSprites[1];

        
        // Each SetInfo call adds another listener, so calling it twice would start two playbacks
        // per click.
        _ansSpeaker.onClick.AddListener(() =>
        {
            StartCoroutine(PlayVoice(data));
        });
        _questionSpeaker.onClick.AddListener(() =>
        {
            StartCoroutine(PlayVoice(data));
        });
    }
    private IEnumerator PlayVoice(Project.Common.OrgPlayError data)
    {
        //既に再生しているものを停止させる
        AudioSource audioSource = GetComponentInParent<AudioSource>();
        audioSource.Stop();
        bool isVoiceFile = false;
        // For lightningIsNo 12 the clip name is q_12_w_0.
        string fileName = "q_" + data.lightningIsNo.ToString() + "_w_0";
        // The first callback stores VoiceManager's result in isVoiceFile; the second plays the
        // stored clip and ignores PlayMp3Sound's return value.
        yield return (VoiceManager.PlayVoice(Project.Common.PlayData.Instance.GetSampleVoiceActor(), data.VoiceText, audioSource, (res) =>
        {
            isVoiceFile = res;
        }, () =>
        {
            PlayMp3Sound(audioSource, fileName);
        }, false));
        // Only when isVoiceFile is true does the coroutine stay alive until the source stops
        // playing.
        if(isVoiceFile)
        {
            while(audioSource.isPlaying == true)
            {
                yield return null;
            }
        }
    }
    //-----------------------------------------------------------------------------
    //
    // [機　能] MP3の音声再生を行う
    //
    // [引　数] (AudioSource) audioSource   :   
    //          (string     ) fileName      :   音声ファイル名
    //
    // [戻り値] (bool) 再生できたかどうか
    //
    //-----------------------------------------------------------------------------
    private bool PlayMp3Sound(AudioSource audioSource, string fileName)
    {
        bool retFlag = false;

        //取得オブジェクト
        AudioClip getAudioClip = null;

        //音声データ取得
        //LEDataの取得
        if(Project.Common.PlayData.Instance.isOrganization == true)
        {
            // Both lookups take the clip name and the current small item's id; isOrganization
            // decides which one is used.
            getAudioClip = Project.Common.DataManager.Instance.GetLightningAudioClip
                                (
                                    fileName,
                                    Project.Common.PlayData.Instance.PlayGameInfo.smallItem.id
                                );
            Debug.Log("LDataManager: 指定あり: 団体");
        }
        else
        {
            getAudioClip = Project.Common.DataManager.Instance.GetLightningAudioClipNomal
                                (
                                    fileName,
                                    Project.Common.PlayData.Instance.PlayGameInfo.smallItem.id
                                );
            Debug.Log("LDataManager: 指定あり: 一般");
        }

        if (getAudioClip != null)
        {
            //音声ファイルが格納されている場合

            //音声データをセットする
            audioSource.volume = Project.Common.PlayData.Instance.VolumeVoice;
            // Played at full one-shot scale, so loudness follows the voice volume set just above.
            audioSource.PlayOneShot(getAudioClip, 1);

            //デバッグ
            Debug.Log("LDataManager: 音声データあり: " + getAudioClip.name);

            //フラグ
            retFlag = true;
        }
        else
        {
            //音声ファイルのAssetBundleがない
            Debug.Log("LDataManager: 音声ファイルのAssetBundleがない");

            //フラグ
            retFlag = false;

            //デバッグログ
            Debug.Log("音声ファイル「" + fileName + "」が見つかりませんでした");
        }
        // The outcome is reported to VoiceManager whether or not a clip was found.
        VoiceManager.SetDebugValue(fileName, retFlag);

        return retFlag;
    }
}
