/*
 * One row of the word learning result: SetInfo shows the question and answer, and shows the single
 * speaker button only when the question contains a Latin letter. Clicking it runs PlayVoice, which
 * stops the AudioSource found on this object or a parent, asks VoiceManager to read VoiceText, and
 * hands it a callback that plays a stored clip through PlayMp3Sound. That clip comes from
 * DataManager's organization or general lookup, as PlayData decides, keyed by a name built from
 * lightningIsNo and the current small item id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class WordLearningResultPanel : MonoBehaviour
{
    [SerializeField] private Text _questionText;
    [SerializeField] private Text _ansText;
    [SerializeField] private Button _questionSpeaker;

    public void SetInfo(Project.Common.OrgPlayError data)
    {
        Regex reg = new Regex("[A-Za-z]", RegexOptions.Compiled); //大文字小文字のアルファベットを検索する正規表現 ・・・　そのままの文字列かどうかを区別する
        _questionText.text = data.isString;
        _ansText.text = data.answerEn;
        _questionSpeaker.gameObject.SetActive(reg.IsMatch(data.isString));
        // A second SetInfo call would add another listener and start two playbacks per click.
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
        // lightningIsNo 7 gives the name q_7_w_0.
        string fileName = "q_" + data.lightningIsNo.ToString() + "_w_0";
        // isVoiceFile is set from VoiceManager's result; the callback does not use PlayMp3Sound's
        // return value.
        yield return (VoiceManager.PlayVoice(Project.Common.PlayData.Instance.GetSampleVoiceActor(), data.VoiceText, audioSource, (res) =>
        {
            isVoiceFile = res;
        }, () =>
        {
            PlayMp3Sound(audioSource, fileName);
        }, false));
        // Waits frame by frame for the source to stop only if a voice file was reported; otherwise
        // the coroutine ends right after VoiceManager returns.
        if (isVoiceFile)
        {
            while (audioSource.isPlaying == true)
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
        if (Project.Common.PlayData.Instance.isOrganization == true)
        {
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

        // When no clip is found nothing plays, and the method returns false after logging the
        // name.
        if (getAudioClip != null)
        {
            //音声ファイルが格納されている場合

            //音声データをセットする
            audioSource.volume = Project.Common.PlayData.Instance.VolumeVoice;
            // Volume comes from PlayData's voice setting, with the one-shot scale left at 1.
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
        VoiceManager.SetDebugValue(fileName, retFlag);

        return retFlag;
    }
}
