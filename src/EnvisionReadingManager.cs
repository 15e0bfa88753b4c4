/*
 * Runs a read-aloud sentence lesson, one question at a time. For each question it reads one CSV
 * row for the current pack, shows the English and Japanese sentence, starts Julius recognition and
 * plays the sample voice. It then waits until the learner speaks or presses next.
 * ExecuteReadingCommand drives a single question; on next it advances PlayData.Instance.QuestionNo
 * and calls StartCommandCoroutine again, so each question gets a fresh coroutine until isMaxCnt is
 * reached. SpeachTraininigJuliusJudge scores each utterance through JuliusCheckForSpeachTraining
 * and keeps a short history of phoneme results. The inherited flags isSpeak, isNext, isSuccess and
 * isRecording carry state between these coroutines.
 */
using Project.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Reading variant of the Say It flow; all screen, text, flag and Julius helpers it uses are
/// inherited from EnvisionSayItManager.
/// </summary>
public class EnvisionReadingManager : EnvisionSayItManager
{
    /// <summary>
    /// 解説用のコルーチンを実行する
    /// </summary>
    public override void StartCommandCoroutine()
    {
        /// 解説用のコルーチンの変数
        m_scenarioCoroutine = ExecuteReadingCommand();
        // The iterator body does not run until it is started, so it reads m_packId and
        // m_questionDetails as the scenario coroutine has set them for this question.
        m_juliusJudgeCoroutine = SpeachTraininigJuliusJudge();
        // Only the scenario coroutine is started here; the judge coroutine is just stored in
        // m_juliusJudgeCoroutine.
        StartCoroutine(m_scenarioCoroutine);
        Debug.Log("開始");
    }

    /// <summary>
    /// リトライボタンのコルーチンをセットする
    /// </summary>
    public override void SetJuliusJudgeCoroutine()
    {
        // A C# iterator that has already run cannot be rewound, so each retry needs a newly
        // created one.
        m_juliusJudgeCoroutine = SpeachTraininigJuliusJudge();
    }



    /// <summary>
    /// Julius辞書読込
    /// </summary>
    public override bool LoadJulius()
    {
        List<int> answerList = new List<int>();
        foreach (var question in PlayData.Instance.PlayGameInfo.questionInfo.questionList)
        {
            answerList.Add(question.dictionaryId);
        }

        if (PlayData.Instance.SelectedSayItType == PlayData.SayItType.TranslateWords ||
            PlayData.Instance.SelectedSayItType == PlayData.SayItType.TranslateSentences)
        {
            // For these two game ids under a translate type, only an error is logged; loading goes
            // on regardless.
            if (PlayData.Instance.PlayGameId == 905001 || PlayData.Instance.PlayGameId == 906001)
            {
                Debug.LogError("オリジナルパックがある");
            }
        }

        if (PlayData.Instance.isDebugMemory)
        {
            Debug.Log("SayIt Load Memory Start: " + PlayData.Instance.GetMemory().ToString());
        }

        int packId = PlayData.Instance.PlayGameId;
        // The pack's asset bundle is loaded with the same id before the dictionary is read.
        DataManager.Instance.LoadSpeachTrainingAssetBundleORG(packId);

        var isLoaded = LoadJuliusDictionaryForReading(packId);

        // On failure an entry is appended to GameResult.errorList and an error popup is shown with
        // FatalError as its callback; the method then returns false.
        if (!isLoaded)
        {
            int[] data = { 0, 1 };
            PlayData.Instance.GameResult.errorList.Add(data);
            PopupManager.ShowErrorPopup("Julius辞書の読込に失敗しました。", FatalError);
        }
        else
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 解説用テーブルからレコードを読込、結果を返却する
    /// </summary>
    /// <param name="inCnt"></param>
    /// <returns></returns>
    private QuestionDetails GetQuestionDetails(int inCnt)
    {

        int questid = PlayData.Instance.PlayGameId;

        Debug.Log("クエストId:" + questid + " のcsvを取得");

        QuestionDetails questionDetails = null;


        List<QuestionDetails> questionDetailsList = new List<QuestionDetails>();

        // Looks up the text for this pack and question number; a missing asset leaves csvFile null
        // and the method returns null.
        TextAsset csvFile = DataManager.Instance.GetSpkngTrTextORG(questid, inCnt);

        if (csvFile)
        {
            List<List<string>> csvDatas = new List<List<string>>();
            StringReader reader = new StringReader(csvFile.text);

            // , で分割しつつ一行ずつ読み込み
            // リストに追加していく
            while (reader.Peek() > -1)
            {
                // Each line is split by hand, character by character. For example, 12,"a, b",x
                // gives the fields 12, a, b and x, with the comma inside the quotes kept.
                char[] sq = reader.ReadLine().ToCharArray();
                string line = "";
                List<string> csvData = new List<string>();
                bool matchFlg = false;
                foreach (var letter in sq)
                {
                    // Quote characters only toggle the in-quote state and are never copied, so a
                    // doubled quote inside a quoted field toggles twice and both characters are
                    // dropped.
                    if (letter == '\"')
                    {
                        matchFlg = !matchFlg;
                        continue;
                    }
                    else if (letter == ',')
                    {
                        // A comma closes the current field only outside quotes; inside quotes it
                        // is kept as text.
                        if (!matchFlg)
                        {
                            csvData.Add(line);
                            line = "";
                        }
                        else
                        {
                            line += letter;
                        }

                    }
                    else
                    {
                        line += letter;
                    }
                }

                // 最後の一つをリストに追加
                csvData.Add(line);
                // The last field is always added, so a line ending in a comma, such as a,b, still
                // yields three fields, the last one empty.
                csvDatas.Add(csvData);
            }




            //クイズデータを取得
            questionDetailsList.Clear();
            foreach (List<string> stList in csvDatas)
            {
                QuestionDetails data = new QuestionDetails();
                // Only rows with exactly six fields become QuestionDetails; any other row is
                // logged and skipped.
                if (stList.Count == 6)
                {
                    // An empty first field gives a word id of 0 instead of being parsed.
                    data.wordId = !string.IsNullOrEmpty(stList[0]) ? int.Parse(stList[0]) : 0;        // 単語ID
                    data.choice = stList[1];                                                          // 選択肢
                    data.answerJp = stList[2];                                                        // 日本語解答
                    data.answerEn = stList[3];                                                        // 英語解答
                    data.voiceText = stList[4];                                                       // サンプル音声テキスト
                    data.juliusText = stList[5];                                                      // Julius学習用英語解答


                    Debug.Log("--- CSV ---\n" +
                       "単語ID：" + data.wordId + "\n" +
                       "選択肢：" + data.choice + "\n" +
                       "日本語解答：" + data.answerJp + "\n" +
                       "英語解答：" + data.answerEn + "\n" +
                       "VoiceText：" + data.voiceText + "\n" +
                       "JuliusText：" + data.juliusText + "\n" +
                       "----------------"
                        );
                    questionDetailsList.Add(data);
                }
                else
                {
                    Debug.Log("詳細情報が不正");
                }
            }
            // Only the first valid row is returned; later valid rows are parsed and then dropped.
            questionDetails = questionDetailsList[0];
        }
        else
        {
            Debug.Log("詳細情報が取得できない");
        }
        return questionDetails;
    }
    /// <summary>
    /// 解説用のコルーチンの実行
    /// </summary>
    /// <returns>IEnumerator</returns>
    private IEnumerator ExecuteReadingCommand()
    {

        /*
           短文読み上げを表示する

           短文音声を再生する (100%ボタンあれば100%で再生する)

           Julius起動(音声検知待ち)

           マイクON

           単語音声再生後、Julius起動(音声検知待ち)、マイクOFF

           正誤判定（発話検知時）

           判定表示

           OKボタンや矢印ボタンで次へ進む     
        */

        // 画面（メインプレハブ・背景・キャラ）を作る（最初の文のとき）
        if (m_scenarioCtrl == null)
        {
            // The screen is built only while m_scenarioCtrl is null, which means on the first
            // question; later questions reuse it.
            yield return CreateScreen();
        }

        int questionNo = PlayData.Instance.QuestionNo;
        // 文の行と、辞書・お手本音声のID
        m_questionDetails = GetQuestionDetails(questionNo);
        m_packId = PlayData.Instance.PlayGameId;
        m_questionNo = questionNo;
        // Converts the question number to a zero-based index, so question 3 uses index 2.
        m_juliusIndex = questionNo - 1;


        Debug.Log("短文読み上げ パターン " + m_questionDetails.pattern.ToString() + " 模倣モード  文章");

        isBlankAc = true;

        m_textControl.SetText(m_scenarioCtrl.GetUpperTalkTextEn(), m_questionDetails.answerEn);
        m_textControl.SetText(m_scenarioCtrl.GetUpperTalkTextJp(), m_questionDetails.answerJp);

        // Recognition is started before the sample voice, so speech during playback can already be
        // caught.
        EnabeleDictAndStartJulius(questionNo);

        // Not awaited: the sample voice plays alongside the wait loop below.
        StartCoroutine(PlayVoiceChecking());

        /// 単語音声再生後、Julius起動(音声検知待ち)、マイクOFF
        Debug.Log("初回発話処理に入った : Shadowing");
        isRecording = true;
        SetStatus(Status.Speak);
        m_scenarioCtrl.EnvisionSetButtonInteractable(true);
        // Leaves the loop when the judge coroutine sets isSpeak after the first utterance, or when
        // next is pressed without speaking.
        while (!isSpeak && !isNext) { yield return null; }
        Debug.Log("初回発話処理を抜けた : Shadowing");
        m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait, false);
        // The failure process for the first utterance starts here, because
        // SpeachTraininigJuliusJudge starts it only when isSpeak was already true.
        if (isSpeak && !isSuccess)
        {
            StartCoroutine(FailedQuestionProccess());
        }
        // Recognition is stopped on both exits, whether the learner spoke or pressed next.
        yield return StopJulius();

        // If next was pressed without speaking, the record button stays hidden and no restart is
        // flagged.
        if (isSpeak)
        {
            m_scenarioCtrl.SetRecordBtShow(true);
            isStatusChange = true;
            m_scenarioCtrl.IsJuliusRestart = true;
        }

        // 次の文へ（次へボタン）。isMaxCntは最後の文の次の番号（辞書のない最初の番号）。最後の文のあとはレッスン終了
        while (!isNext)
        {
            yield return null;
        }
        // CheckRepaetNext is awaited before the code decides whether another question follows.
        yield return CheckRepaetNext();
        // isMaxCnt is exclusive. With isMaxCnt 6, question 5 sees 6 < 6 as false and ends the
        // lesson, while question 4 moves on to 5.
        if (questionNo + 1 < isMaxCnt)
        {
            PlayData.Instance.QuestionNo = questionNo + 1;
            isNext = false;
            isSuccess = false;
            // Starts a new coroutine for the next question; this one then runs to its end without
            // further work.
            StartCommandCoroutine();
        }
        else
        {
            yield return EndScenario();
        }
    }

    /// <summary>
    /// 模倣モードの処理
    /// </summary>
    /// <param name="questionNo">問題番号</param>
    /// <param name="answerTextEN">英語解答</param>
    /// <param name="answerTextJP">日本語解答</param>
    /// <returns>IEnumerator</returns>
    private IEnumerator ShadowingModeProccess(int questionNo, string answerTextEN, string answerTextJP)
    {
        // Runs the same speak-and-judge block as ExecuteReadingCommand with caller-supplied texts;
        // it neither waits for next nor advances the question.
        m_textControl.SetText(m_scenarioCtrl.GetUpperTalkTextEn(), answerTextEN);
        m_textControl.SetText(m_scenarioCtrl.GetUpperTalkTextJp(), answerTextJP);

        EnabeleDictAndStartJulius(questionNo);

        StartCoroutine(PlayVoiceChecking());

        Debug.Log("初回発話処理に入った : Shadowing");
        isRecording = true;
        SetStatus(Status.Speak);
        m_scenarioCtrl.EnvisionSetButtonInteractable(true);
        while (!isSpeak && !isNext)
        {
            yield return null;
        }
        Debug.Log("初回発話処理を抜けた : Shadowing");
        m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait, false);
        if (isSpeak && !isSuccess)
        {
            StartCoroutine(FailedQuestionProccess());
        }
        yield return StopJulius();

        if (isSpeak)
        {
            m_scenarioCtrl.SetRecordBtShow(true);
            isStatusChange = true;
            m_scenarioCtrl.IsJuliusRestart = true;
        }
    }

    /// <summary>
    /// サンプル音声を再生する
    /// </summary>
    /// <returns>IEnumerator</returns>
    public override IEnumerator PlayVoiceChecking()
    {
        AudioSource audioSource = this.GetComponent<AudioSource>();
        // Stops any voice that is still playing, so a replay starts from the beginning.
        if (audioSource.isPlaying)
        {
            audioSource.Stop();
        }

        bool isVoiceFile = false;

        if (audioSource)
        {
            // Reads clip 1 for this pack and question, which may be null.
            AudioClip audioClip = DataManager.Instance.GetSpkngTrAudioClipORG(m_packId, m_questionNo, 1);
            audioSource.volume = PlayData.Instance.VolumeVoice;

            // When the clip exists, a callback that plays it with PlayOneShot is passed; otherwise
            // null is passed. The result callback sets isVoiceFile.
            yield return VoiceManager.PlayVoice(PlayData.Instance.GetSampleVoiceActor(), m_questionDetails.voiceText, audioSource, (res) => { isVoiceFile = res; },
                audioClip != null ? () => { audioSource.PlayOneShot(audioClip); } : null, false);

            if (isVoiceFile)
            {
                // The do-while waits at least one fixed step before it checks isPlaying, and then
                // waits until the sound stops.
                do
                {
                    yield return new WaitForFixedUpdate();
                }
                while (audioSource.isPlaying);
            }
        }
        else
        {
            Debug.Log("音源を取得できませんでした。");
        }
    }

    
    /// <summary>
    /// 発話判定
    /// </summary>
    /// <returns>IEnumerator</returns>
    private IEnumerator SpeachTraininigJuliusJudge()
    {
        Debug.Log("Julius音声判定開始");

        // The wave file is cleared only when isRecording is false. The recognized text goes to
        // isOrgAnswerText and the verdict to isSuccess.
        yield return JuliusCheckForSpeachTraining(m_packId, m_questionDetails.voiceText, m_questionDetails.juliusText, (x) => { isOrgAnswerText = x; }, !isRecording, m_questionNo, (x) => { isSuccess = x; });

        // Score is truncated to int, so the -1.0 set for a wrong answer is passed as -1.
        m_scenarioCtrl.Evaluation((int)PlayData.Instance.Score);
        if (isSpeak && !isSuccess)
        {
            StartCoroutine(FailedQuestionProccess());
        }

        m_scenarioCtrl.IsSpeakOver = true;

        // On the first utterance, setting isSpeak releases the wait in ExecuteReadingCommand. On
        // later utterances the record button is re-armed instead, and the mic is switched to push
        // only outside auto mode.
        if (!isSpeak)
        {
            isSpeak = true;
        }
        else
        {
            m_scenarioCtrl.InitRecordingButton();
            m_scenarioCtrl.SetRecordBtActive(true);
            m_scenarioCtrl.EnvisionSetButtonInteractable(true);

            m_scenarioCtrl.IsClickRecording = false;
            m_scenarioCtrl.IsJuliusRestart = true;

            if (!m_scenarioCtrl.IsAutoMode())
            {
                Debug.Log("push mode point 8");
                m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.push, true);
            }
        }


        /// ボタン制限解除
        /// V2ではclearStatusに入ったため、一部はそちらでセットしている
        Debug.Log("SpeachTrainingControllerORG: SetButtonLock");

        var info = new PhonemeInfo();
        // Waits until Julius has recorded a recording-end time before the result is read.
        while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.RecEnd) == DateTime.MinValue) { yield return null; }

        // This lookup runs before info.part is set below, so it uses the part value that a new
        // PhonemeInfo starts with.
        if (isSuccess)
        {
            info.isCorrect = true;
            var checkInfo = PlayData.Instance.CheckMistakeInfo(m_phonemeDataList, info.part);
            if (checkInfo != null)
            {
                m_phonemeDataList.Remove(checkInfo);
            }
        }

        info.part = 1;
        yield return JuliusManager.Instance.GetResult().GetPhoneme((res) => info.phoneme = res);

        // Trims the history down to at most two entries, removing whatever CheckMistakeInfo
        // selects each time.
        while (m_phonemeDataList.Count > 2)
        {
            var removeInfo = PlayData.Instance.CheckMistakeInfo(m_phonemeDataList, info.part);
            m_phonemeDataList.Remove(removeInfo);
        }

        var count = 0;
        // With two entries, removes the last one whose correctness matches the new result, or
        // index 0 if neither matches. Example: new correct result with history [correct, wrong]
        // removes index 0 and leaves [wrong].
        if (m_phonemeDataList.Count == 2)
        {
            for (int i = 0; i < m_phonemeDataList.Count; i++)
            {
                if (info.isCorrect)
                {
                    if (m_phonemeDataList[i].isCorrect)
                    {
                        count = i;
                    }
                }
                else
                {
                    if (!m_phonemeDataList[i].isCorrect)
                    {
                        count = i;
                    }
                }
            }

            m_phonemeDataList.RemoveAt(count);
        }
        else if (m_phonemeDataList.Count == 1) 
        {
            // A single entry with the same correctness is replaced by the new result.
            if (info.isCorrect == m_phonemeDataList[0].isCorrect)
            {
                m_phonemeDataList.RemoveAt(0);
            }
        }
        if (!info.isCorrect)
        {
            // A new wrong result is not stored while a correct entry remains, so a correct record
            // is kept in preference.
            foreach (var phonemeData in m_phonemeDataList)
            {
                if (phonemeData.isCorrect)
                {
                    yield break;
                }
            }
        }
        else
        {
            // A correct result first removes the entry that CheckMistakeInfo selects, then is
            // appended below.
            var removeInfo = PlayData.Instance.CheckMistakeInfo(m_phonemeDataList, info.part);
            m_phonemeDataList.Remove(removeInfo);
        }
        m_phonemeDataList.Add(info);
    }

    /// <summary>
    /// 発話トレーニング用
    /// 正誤判定処理
    /// </summary>
    /// <param name="questId">packId</param>
    /// <param name="voiceText">サンプル音声テキスト</param>
    /// <param name="juliusText">回答(発音再生時に停止用)</param>
    /// <param name="recogtextCallback">Juliusで認識した文字列</param>
    /// <param name="isFileClear">音声認識時にファイルをclearするならtrue</param>
    /// <param name="resultCallback"> 結果 </param>
    /// <param name="inCnt">問題番号</param>
    /// <returns>IEnumerator</returns>
    private IEnumerator JuliusCheckForSpeachTraining(int questId, string voiceText, string juliusText, Action<string> recogtextCallback, bool isFileClear = true, int inCnt = 0, Action<bool> resultCallback = null)
    {
        bool result = false;
        string recogText = "";

        JuliusResult res = JuliusManager.Instance.GetResult();
        if (res.isPass2.Count > 0)
        {
            // Uses the first pass-2 result, uppercased and trimmed at both ends; if there is none,
            // the text stays empty.
            recogText = res.isPass2[0].GetStrResult().ToUpper().TrimStart().TrimEnd();
        }

        List<string> answerList = new List<string>();

        Debug.Log("JuliusCheckForSayItDescribeThePictures:発話トレーニング用:ユーザー発話文字列=" + recogText);
        // The sentence's Julius text is the only accepted answer.
        answerList.Add(juliusText);

        /// 正解判定：音声判定の無効化時は必ず成功する
        /// 不正解判定：発声しない場合

        if (PlayData.Instance.isDebugSayItAnswerCount != -1)
        {
            // Judge
            res.CheckAnser(answerList);
            // Under this debug setting the answer always counts as correct; the CheckAnser result
            // is ignored.
            result = true;

            var pron = res.GetPronunciation(juliusText);
            var impression = res.GetImpression();
            float fluStr = 0.0f;
            float playTime = 0.0f;
            // playTime, the reference length for fluency, comes from GetPlayTimeForScoringFluency,
            // the organization clip or its text estimate, or the non-organization clip.
            if (PlayData.Instance.isVoiceText && !PlayData.IsChromeBook() && !PlayData.IsAndroidOrganization())
            {
                /* orgは音声テキストを探しに行くアクションを起こす必要がなく上記のnullError回避の為強制スキップ*/
                yield return GetPlayTimeForScoringFluency(voiceText, x => playTime = x);
            }
            else
            {
                if (PlayData.Instance.isOrganization)
                {
                    AudioClip audioClip = DataManager.Instance.GetSpkngTrAudioClipORG(questId, inCnt, 1);
                    if (audioClip != null)
                    {
                        playTime = audioClip.length;
                    }
                    else
                    {
                        Debug.Log("サンプル音声テキスト：" + voiceText);
                        var coefficient = voiceText.Contains(" ") ? 0.08f : 0.15f;  // サンプルテキストにスペースが無い場合、長すぎる影響を軽減する為、係数を小さくする
                        playTime = voiceText.Length * coefficient;
                        Debug.LogFormat("サンプル音声ファイルの再生時間(文字数 * {0})：{1}", coefficient, playTime);
                    }
                }
                else
                {
                    // Outside organizations there is no estimate; without a clip, playTime stays
                    // 0.
                    AudioClip audioClip = DataManager.Instance.GetSpkngTrAudioClip(questId, inCnt);
                    if (audioClip != null)
                    {
                        playTime = audioClip.length;
                    }
                    else
                    {
                        Debug.Log("音声ファイルがないので流暢は0点");
                    }
                }

            }
            fluStr = res.GetFluency(playTime);

            // The computed scores are replaced by the debug values before they are stored.
            pron = PlayData.Instance.DebugPronunciation;
            impression = PlayData.Instance.DebugImpression;
            fluStr = PlayData.Instance.DebugFluency;

            PlayData.Instance.SetQuestResult(pron, impression, fluStr, 0);
        }
        else
        {
            //デバッグの「解説全問正解」設定がなかった場合 - Juliusの音声認識判定を見に行く
            PhonemeInfo phonemeInfo = null;
            var isCheckAnser = false;

            // Waits for the recording-end time before judging the recording.
            while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.RecEnd) == DateTime.MinValue) { yield return null; }

            if (PlayData.Instance.IsUseWhisper)
            {
                phonemeInfo = new PhonemeInfo();
                phonemeInfo.part = GetSpeakPart();
                yield return res.GetPhoneme(r => phonemeInfo.phoneme = r);

                // The recording file is sent to Whisper before the optional clear below, because
                // the request reads that file.
                yield return whisperConnection.WhisperRequest(JuliusManager.Instance.GetResult().GetRecordingFilePath(), answerList);

                if (isFileClear) { res.ClearWaveFile(); }

                // A return value of 0 or more counts as a match against the answer list.
                isCheckAnser = whisperConnection.CheckAnser(answerList, whisperConnection.WhisperText, recogText) >= 0;
            }
            else
            {
                // On the Julius-only path the file can be cleared first, since only the in-memory
                // result is checked.
                if (isFileClear) { res.ClearWaveFile(); }
                isCheckAnser = res.CheckAnser(answerList) >= 0;
            }

            /* バックグラウンドからの復帰で、上記の関数が呼ばれた時の問題対策 */
            if (res.GetEventTime(JuliusResult.EventTime.SpeechStop).Equals(DateTime.MinValue))
            {
                Debug.Log(string.Format("JuliusResult.EventTime.SpeechStop：{0}, DateTime.MinValue{1}", res.GetEventTime(JuliusResult.EventTime.SpeechStop), DateTime.MinValue));
                Debug.Log("Whisper判定検証用：バックグラウンドからの復帰で呼ばれていない");
                // Without a recorded speech-stop time the attempt is judged wrong, even if the
                // text matched.
                isCheckAnser = false;
            }

            // Only a matched answer stores pronunciation, impression and fluency; playTime is
            // chosen as in the debug branch.
            if (isCheckAnser)
            {
                result = true;

                var pron = res.GetPronunciation(juliusText);
                var impression = res.GetImpression();
                float fluStr = 0.0f;

                float playTime = 0.0f;
                if (PlayData.Instance.isVoiceText && !PlayData.IsChromeBook() && !PlayData.IsAndroidOrganization())
                {
                    /* orgは音声テキストを探しに行くアクションを起こす必要がなく上記のnullError回避の為強制スキップ*/
                    yield return GetPlayTimeForScoringFluency(voiceText, x => playTime = x);
                }
                else
                {
                    if (PlayData.Instance.isOrganization)
                    {
                        AudioClip audioClip = DataManager.Instance.GetSpkngTrAudioClipORG(questId, inCnt, 1);
                        if (audioClip != null)
                        {
                            playTime = audioClip.length;
                        }
                        else
                        {
                            Debug.Log("サンプル音声テキスト：" + voiceText);
                            var coefficient = voiceText.Contains(" ") ? 0.08f : 0.15f;  // サンプルテキストにスペースが無い場合、長すぎる影響を軽減する為、係数を小さくする
                            playTime = voiceText.Length * coefficient;
                            Debug.LogFormat("サンプル音声ファイルの再生時間(文字数 * {0})：{1}", coefficient, playTime);
                        }
                    }
                    else
                    {
                        AudioClip audioClip = DataManager.Instance.GetSpkngTrAudioClip(questId, inCnt);
                        if (audioClip != null)
                        {
                            playTime = audioClip.length;
                        }
                        else
                        {
                            Debug.Log("音声ファイルがないので流暢は0点");
                        }
                    }

                }

                fluStr = res.GetFluency(playTime);

                PlayData.Instance.SetQuestResult(pron, impression, fluStr, 0);
            }
            else
            {
                Debug.Log("不正解");
                // A wrong answer stores no quest result and sets Score to -1.
                PlayData.Instance.Score = -1.0f;
            }
        }

        // Both callbacks run after every wait has finished; the recognized text is reported even
        // when the answer is wrong.
        recogtextCallback(recogText);
        resultCallback(result);
    }

}
