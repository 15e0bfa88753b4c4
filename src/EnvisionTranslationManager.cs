/*
 * Runs a translation quiz session on top of EnvisionSayItManager. StartCommandCoroutine starts
 * ExecuteTranslationCommand, which builds the screen and loads one CSV row per question. For each
 * question it shows the prompt, runs the Quiz, Repeat or Check flow, waits for isNext, and then
 * either repeats the question once or moves on. Speech is judged by BasicJuliusJudge: it waits for
 * recognition to end, calls JuliusCheckForSayIt to score against the row's Julius text or the
 * debug overrides, and hands the outcome to a mode handler that updates isSuccess, isSpeak, isNext
 * and m_phonemeDataList. The fields m_questionDetails, m_dictId, m_questionNo and m_packId carry
 * the current question between these coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using Project.Common;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

/// <summary>
/// EnvisionEnvisionTranslationSceneで使われるマネージャー
/// EnvisionTranslation(EnvisionSayIt内にいるキャラと翻訳)
/// </summary>
public class EnvisionTranslationManager : EnvisionSayItManager
{
    /// <summary>
    /// SayItを実行する
    /// </summary>
    public override void StartCommandCoroutine()
    {
        // Both coroutines are created here, but only the scenario starts now; the judge waits
        // unstarted in m_juliusJudgeCoroutine.
        m_scenarioCoroutine = ExecuteTranslationCommand();
        m_juliusJudgeCoroutine = BasicJuliusJudge();
        StartCoroutine(m_scenarioCoroutine);
        Debug.Log("開始");
    }

    /// <summary>
    /// Juliusのジャッジメントを再生設定する
    /// </summary>
    public override void SetJuliusJudgeCoroutine()
    {
        // An iterator coroutine cannot run again once it has finished, so each new recognition
        // needs a fresh BasicJuliusJudge instance.
        m_juliusJudgeCoroutine = BasicJuliusJudge();
    }

    /// <summary>
    /// 音声認識にjuliusを指定した場合、juliusの辞書を読み込む
    /// Julius初期化(IOS側でコケる事がある。)
    /// </summary>
    /// <returns></returns>
    public override bool LoadJulius()
    {
        // Collects the dictionary id of every question in list order; duplicates are kept and
        // passed on to LoadJuliusDictionary.
        List<int> dictIdList = new List<int>();
        foreach (var que in PlayData.Instance.PlayGameInfo.questionInfo.questionList)
        {
            dictIdList.Add(que.dictionaryId);
        }

        /* Check Dictionary */
        if (PlayData.Instance.SelectedSayItType == PlayData.SayItType.TranslateWords
            || PlayData.Instance.SelectedSayItType == PlayData.SayItType.TranslateSentences)
        {
            // For these two game ids under the translate types, an error is only logged and
            // loading goes on.
            if (PlayData.Instance.PlayGameId == 905001 || PlayData.Instance.PlayGameId == 906001)
            {
                Debug.LogError("オリジナルパックがある");
            }
        }
        /* Julius音声認識辞書をロード */
        if (PlayData.Instance.isDebugMemory)
        {
            Debug.Log("SayIt Load Memory Start: " + PlayData.Instance.GetMemory());
        }
        DataManager.Instance.LoadSayItAssetBundle(PlayData.Instance.PlayGameId);

        // On failure, an error entry is appended to the game result and a popup is shown whose
        // button runs FatalError. False is returned at once, without waiting for the popup.
        if (!LoadJuliusDictionary(PlayData.Instance.PlayGameId, dictIdList))
        {
            int[] err = { 0, 1 };
            PlayData.Instance.GameResult.errorList.Add(err);
            PopupManager.ShowErrorPopup(
                "Julius辞書の読込に失敗しました。",
                delegate ()
                {
                    FatalError();
                },
                null
            );
            return false;
        }
        return true;
    }

    /// <summary>
    /// 詳細情報獲得、リストの中身が一つしかない前提条件で実装
    /// </summary>
    Project.Common.QuestionDetails GetQuestionDetails(int packId, int dictId)
    {
        // Returns the first parsed row, or null when the returned list is empty.
        Project.Common.QuestionDetails questionDetails = null;
        List<QuestionDetails> questionDetailsList = GetQuestionDetailsList(packId, dictId);
        if (questionDetailsList.Count > 0)
        {
            questionDetails = questionDetailsList[0];
        }

        return questionDetails;
    }

    /// <summary>
    /// 詳細情報獲得
    /// </summary>
    List<Project.Common.QuestionDetails> GetQuestionDetailsList(int packId, int dictId)
    {
        // Parses the pack's CSV text for one dictionary id into the shared m_questionDetailList
        // and returns that field itself. When no text asset is found, a popup whose button calls
        // FatalError is shown instead.
        Debug.Log("PackId:" + packId + " DictId:" + dictId + " のcsvを取得");
        var csv_TextAsset = DataManager.Instance.GetSayItText(packId, dictId);
        // A Unity object converts to false when it is null or destroyed, so this tests that the
        // asset was found.
        if (csv_TextAsset)
        {
            List<List<string>> csvDatas = new List<List<string>>(); // csvの中身を入れるリスト;
            StringReader reader = new StringReader(csv_TextAsset.text);
            // Peek returns -1 only at the end of the text. Each pass reads one line; a blank line
            // becomes a row with one empty field, which is rejected later.
            while (reader.Peek() > -1)
            {
                // The line is scanned one character at a time. Quotes are dropped and commas split
                // fields, except in the fifth field, which has its own rule below.
                var lines = reader.ReadLine().ToCharArray();
                var saveLine = "";

                var tmpData = new List<string>(); // 1行の情報を一時保存するリスト
                // Quote state for the first four fields and for the sixth: a quote flips it and is
                // not kept, and a comma inside quotes is kept as text.
                bool isIndoubleQuotes = false;
                // True only directly after a kept quote in the fifth field. Any other character
                // clears it, so only the sequence quote then comma ends that field.
                bool isCommaExistCheck = false;
                // After the first quote seen in this line's fifth field, every later quote in that
                // field is handled by the "kept as text" branch.
                bool isCommaExist = false;
                foreach (char word in lines)
                {
                    if (word == '"') //「""」の間に「,」が入っているかを判定
                    {
                        // Four fields are already stored, so this is the fifth field. Its opening
                        // quote is dropped and every later quote is kept. For example, "He said
                        // "hi" ok", ends as He said "hi" ok, with the inner quotes intact.
                        if (tmpData.Count == 4)
                        {
                            if (isCommaExist == true)
                            {
                                saveLine += word.ToString();
                                isCommaExistCheck = true;
                            }
                            else
                            {
                                isCommaExist = true;
                                isCommaExistCheck = false;
                            }
                        }
                        else
                        {
                            isIndoubleQuotes = !isIndoubleQuotes; //「""」の間に「,」が含まれるのが変更される
                        }
                    }
                    else if (word == ',') //「,」のみだった場合は「,」区切りで保存
                    {
                        // In the fifth field, a comma ends it only right after a kept quote, and
                        // that closing quote is then removed; any other comma stays as text. For
                        // "Hi, Tom",HI TOM the inner comma stays, and the row gets Hi, Tom and HI
                        // TOM. The fifth field must be quoted for the sixth to be split off.
                        if (tmpData.Count == 4)
                        {
                            if (isCommaExistCheck)
                            {
                                saveLine = saveLine.Remove(saveLine.Length - 1);
                                tmpData.Add(saveLine);
                                saveLine = "";

                                // Resets the quote state so the sixth field starts outside quotes.
                                isIndoubleQuotes = false;
                                isCommaExistCheck = false;
                            }
                            else
                            {
                                saveLine += word.ToString();
                            }
                        }
                        else if (isIndoubleQuotes == false)
                        {
                            // Outside quotes, a comma closes the current field, so two commas in a
                            // row store an empty field.
                            tmpData.Add(saveLine);
                            saveLine = "";
                        }
                        else
                        {
                            //「"」の中だったら文字列追加
                            saveLine += word.ToString();
                        }
                    }
                    else
                    {
                        saveLine += word.ToString();
                        isCommaExistCheck = false;
                    }
                }
                //","が見つからなかったので、１行ごとリストに追加
                tmpData.Add(saveLine);
                // The text after the last split becomes the final field, so every row has at least
                // one field.
                csvDatas.Add(tmpData);
            }
            m_questionDetailList.Clear();
            foreach (var row in csvDatas)
            {
                Project.Common.QuestionDetails tmpData = new Project.Common.QuestionDetails(); // 一時保存リスト

                // Only rows with exactly six fields become question details. Rows with any other
                // count, such as a blank line, are logged and skipped.
                if (row.Count == 6)
                {
                    // An empty first cell gives word id 0; a non-numeric one makes Int32.Parse
                    // throw.
                    tmpData.wordId = !string.IsNullOrEmpty(row[0]) ? Int32.Parse(row[0]) : 0;
                    tmpData.choice = row[1];
                    tmpData.answerJp = row[2];
                    tmpData.answerEn = row[3];
                    tmpData.voiceText = row[4];
                    tmpData.juliusText = row[5];

                    Debug.Log("--- CSV ---" +
                              "\n単語ID：" + tmpData.wordId
                              + "\n選択肢：" + tmpData.choice
                              + "\n日本語解答：" + tmpData.answerJp
                              + "\n英語解答：" + tmpData.answerEn
                              + "\nVoiceText：" + tmpData.voiceText
                              + "\nJuliusText：" + tmpData.juliusText
                              + "\n----------------");

                    m_questionDetailList.Add(tmpData);
                }
                else
                {
                    Debug.Log("詳細情報が不正");
                }
            }
        }
        else // 問題の情報が取得できなかった時のエラー処理を入れる
        {
            PopupManager.ShowErrorPopup(
                "問題の情報が取得できませんでした。",
                delegate ()
                {
                    FatalError();
                },
                null
            );
        }

        // The caller gets the shared list, not a copy, so the next call refills what it holds.
        return m_questionDetailList;
    }

    /// <summary>
    /// "３、２、１、START！"表示
    /// </summary>
    private IEnumerator InitializeCountDown()
    {
        m_timeCounter = 0.0f; // タイムカウント初期化
        isTimeOut = false; // タイムアウトフラグ初期化
        m_scenarioCtrl.TimerText.text = m_timeLimit.ToString(); // タイマー表示初期化
        isCheckJulius = false; // Julius判定開始フラグ初期化
        // マイクのステータス初期化
        m_scenarioCtrl.IsJuliusRestart = true;
        // M_Baropoのセリフ表示データを非表示にする
        m_scenarioCtrl.SetQuizAnswerObj(false);

        yield return new WaitForSeconds(1.0f); // カウントダウン演出の待ち時間

        // マイク動作を許可
        isCountDown = true;
    }


    /// <summary>
    /// SayIt内の処理部分
    /// </summary>
    private IEnumerator ExecuteTranslationCommand()
    {
        // 画面（メインプレハブ・背景・キャラ）を作る
        yield return CreateScreen();

        // 出題リスト：問題ごとにcsvの行を取得する（ループ内の行の取得がm_questionDetailListを詰め直すので、別のリストに持つ）
        m_packId = PlayData.Instance.PlayGameId;
        // Questions whose CSV yields no valid row are left out. The index i below therefore counts
        // only found rows and can differ from a question's position in questionList.
        List<Project.Common.QuestionDetails> questionDetailList = new List<Project.Common.QuestionDetails>();
        foreach (Project.Common.Question que in PlayData.Instance.PlayGameInfo.questionInfo.questionList)
        {
            Project.Common.QuestionDetails details = GetQuestionDetails(m_packId, que.dictionaryId);
            if (details != null)
            {
                questionDetailList.Add(details);
            }
        }

        //初期処理
        //ゴール先生が指定したモーションを実行
        foreach (string charName in ModelManager.GetLoadedCharName())
        {
            // Every loaded character starts in the scenario's default motion before the first
            // question.
            ModelManager.ChangeAnimation(charName, m_scenarioCtrl.DefaultMotionName);
        }

        m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait);
        for (int i = 0; i < questionDetailList.Count; ++i)
        {
            m_questionDetails = questionDetailList[i];
            // The row's word id serves as question number, dictionary id and the key looked up in
            // questionList, so the CSV's first column must equal the question's dictionaryId for
            // the prompt lookup to find it.
            m_questionNo = m_questionDetails.wordId;
            m_questionCount = i;
            // 問題の辞書・csvの行・お手本音声のID、結果を記録する問題
            m_dictId = m_questionNo;
            // m_juliusIndex and m_questionCount hold the position in the filtered list; QuestionNo
            // is the same position counted from 1.
            m_juliusIndex = i;
            PlayData.Instance.QuestionNo = i + 1;

            PlayData.Instance.startTime = DateTime.Now;
            // Reset for each question. The loop below repeats a question only when i is 0 and
            // m_baka is still 0.
            m_baka = 0;
            // Each pass is one attempt at the question: continue starts another attempt and break
            // moves on to the next question.
            while (true)
            {
            //発話許可を出す
            isPlayOK = false;

            // Finds the question whose dictionaryId matches. If none matches, m_questionText keeps
            // the text it already had.
            foreach (Project.Common.Question que in PlayData.Instance.PlayGameInfo.questionInfo.questionList)
            {
                if (que.dictionaryId == m_questionNo)
                {
                    m_questionText = (PlayData.Instance.LPTMode == PlayData.LPT.Try)
                        ? que.tryAnswer
                        : que.answerSentence; // Try会の出題内容
                    break;
                }
            }

            //該当Nに対応する正解コードを保存
            Project.Common.QuestionDetails questionDetails = m_questionDetails;
            if (questionDetails != null)
            {
                // The choice column is kept as the right-answer code for this question.
                m_rightAnswerCode = questionDetails.choice; // Question.csv -> choiceColmunに记载されている文字列 
                DebugLog("rightAnswerCode : " + m_rightAnswerCode);
            }

            

            yield return SetQuestionType(m_questionText);

            // カウントダウンに連動して表示するので、初回のみ個別表示のため、ここにも必要となる
            m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait);

            // These flags are cleared before the mode flow runs. Otherwise an isNext left over
            // from the previous attempt would end the wait below at once.
            isNext = false;
            isChoice = false;
            isSuccess = false;

              // Only these three modes run a flow; any other mode goes straight to the isNext
              // wait.
              if (PlayData.Instance.SelectedSayItMode == PlayData.SayItMode.Quiz)
                yield return QuizModeProccess(m_answerText);
            else if (PlayData.Instance.SelectedSayItMode == PlayData.SayItMode.Repeat)
                yield return RepeatModeProccess(m_questionNo, m_answerText);
            else if (PlayData.Instance.SelectedSayItMode == PlayData.SayItMode.Check)
                yield return CheckModeProccess(m_questionNo, m_answerText);

                // 次へ（Repeatは次へボタン、Quiz・Checkは判定のあと）を待ち、キャラを戻す
                while (!isNext)
                {
                    // Polls once per frame. isNext is set elsewhere, for example by
                    // JuliusCheckResult_Quiz when an answer passes.
                    yield return null;
                }
                yield return CheckRepaetNext();

                // ※	既に目標値をクリアした場合は、次のノルマを設定した上で、引き続き実行を促す。
                if (PlayData.Instance.TargetPoint > 0 && PlayData.Instance.Score >= PlayData.Instance.TargetPoint)
                {
                // The completion check runs only when ScoreList holds exactly i + 1 entries. It
                // counts the scores at or above TargetPoint. With TargetPoint 80, scores {85, 90},
                // i equal to 1 and RefineRequest 2, the count is 2, and yield break ends the
                // coroutine, skipping the later questions and EndScenario.
                if (PlayData.Instance.ScoreList.Count == (i + 1))
                    {
                        // 自分の錬磨達成数と錬磨要求数を比較
                        int num = PlayData.Instance.ScoreList.Where(s => s >= PlayData.Instance.TargetPoint).Count();
                        if (num >= PlayData.Instance.RefineRequest)
                        {
                            // ※	最後はリザルトから終了する。但し、このパターンであれば成功したという事実が残る
                            yield break;
                        }


                    // Only the first question is repeated, and only once. m_baka becomes 1 so the
                    // next hit of the target breaks out, IsSecondTrain is set when a scenario
                    // manager exists, and the start time is reset for the new attempt.
                    if (i == 0 && m_baka == 0)
                    {
                        m_baka = 1;
                        if (_EnvisionScenarioManager != null)
                        _EnvisionScenarioManager.IsSecondTrain = true;
                        PlayData.Instance.startTime = DateTime.Now;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                    }
                    else
                    {
                        break;
                    }
                }



                // Reached when TargetPoint is 0 or has not been reached, so the question is
                // attempted only once.
                break;
            }
        }

        // レッスン終了：結果を送ってリザルトへ
        yield return EndScenario();
    }

    /// <summary>
    /// SayIt内の出題内容の文章を獲得
    /// </summary>
    private IEnumerator SetQuestionType(string questionText)
    {
        if (!string.IsNullOrEmpty(questionText))
        {
            // The first else belongs to the IsEnvisionFlag test and the second to the Try test. In
            // Try mode with the flag, the prompt goes to the Japanese text; in Try mode without
            // it, the fixed SOUND ONLY label goes to the upper English text; in other modes the
            // prompt is written directly.
            if (PlayData.Instance.LPTMode == PlayData.LPT.Try)
                if (PlayData.Instance.IsEnvisionFlag)
                {
                    m_textControl.SetText(m_scenarioCtrl.JapaneseText, questionText);
                }
                else
                {
                    m_textControl.SetText(m_scenarioCtrl.GetUpperTalkTextEn(), "SOUND ONLY");
                }
            else
                m_scenarioCtrl.JapaneseText.text = questionText;
        }
        else
        {
            // A null or empty prompt shows a popup whose button only releases it. The coroutine
            // waits until no error popup remains, then returns so the question goes on.
            PopupManager.ShowErrorPopup(
                "出題内容が取得できませんでした。",
                delegate ()
                {
                    PopupManager.ReleasePopup();
                }
            );

            while (PopupManager.IsExistErrorPopUp())
                yield return null;
        }
    }

    /// <summary>
    /// 正解モーションと音声再生処理、次の問題を表示
    /// </summary>
    private IEnumerator ShowAnswerFailed()
    {
        if (!isUseTimer)
            yield break;

        Debug.Log("解答時のモーション");
        SetStatus(Status.Play);
        isCheckJulius = true;
        m_scenarioCtrl.SetQuizAnswerObj(true);
        //記憶したアニメーションに戻す(正解時に推奨なしでモーション変化するのを防ぐため)
        ModelManager.GetJustBeforeMotionAnime();

        foreach (string charName in ModelManager.GetLoadedCharName())
        {
            ModelManager.ChangeAnimation(charName, "F01M06");
        }


        yield return EmmysAnswerVoice();

        if (PlayData.Instance.isOrganization)
        {
            var audioSource = ModelManager.GetAudioSource("EmmyTeacher");
            while (audioSource.isPlaying)
                yield return null;
        }
        else
        {
            var audioSource = ModelManager.GetAudioSource("Emmy");
            while (audioSource.isPlaying)
                yield return null;
        }

        yield return new WaitForSeconds(1.0f);

    }

    /// <summary>
    /// Repeatモードでの処理
    /// </summary>
    /// <param name="questionNo">出題NO</param>
    /// <param name="answerText">解答文字</param>
    private IEnumerator RepeatModeProccess(int questionNo, string answerText)
    {
        // Shows the answer and plays the sample voice to the end, then enables this question's
        // dictionary and starts listening.
        m_textControl.SetText(m_scenarioCtrl.GetUpperTalkTextEn(), answerText);
        yield return PlayVoiceChecking();

        Debug.Log("初回発話処理に入った : Repeat");
        EnabeleDictAndStartJulius(questionNo);
        isRecording = true;
        SetStatus(Status.Speak);
        m_scenarioCtrl.EnvisionSetButtonInteractable(true);
        // Waits until JuliusCheckResult_CheckRepeat sets isSpeak after the first judgement, or
        // until isNext is set by another path.
        while (!isSpeak && !isNext)
        {
            yield return null;
        }
        
        Debug.Log("初回発話処理を抜けた : Repeat");
        m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait);
        // A failed first attempt starts FailedQuestionProccess as a separate coroutine, so
        // StopJulius below does not wait for it.
        if (isSpeak && !isSuccess)
        {
            StartCoroutine(FailedQuestionProccess());
        }
        yield return StopJulius();

        // After a spoken attempt, the record button is shown again and Julius may restart, so the
        // user can record once more.
        if (isSpeak)
        {
            m_scenarioCtrl.SetRecordBtShow(true);
            m_scenarioCtrl.EnvisionSetButtonInteractable(true);
            isStatusChange = true;
            m_scenarioCtrl.IsJuliusRestart = true;
        }
    }

    /// <summary>
    /// 正解文の音声クリップ取得と再生
    /// </summary>
    private IEnumerator EmmysAnswerVoice()
    {
        AudioSource audioSource = null;

        if (PlayData.Instance.isOrganization)
        {
            audioSource = ModelManager.GetAudioSource("EmmyTeacher");
        }
        else
        {
            audioSource = ModelManager.GetAudioSource("Emmy");
        }

        audioSource.volume = PlayData.Instance.VolumeVoice;
        var clip = PlayData.IsAndroidOrganization()
            ? DataManager.Instance.GetSayItAudioClip_ChromeMp3(m_packId, m_dictId, 1, 0 , 0)
            : DataManager.Instance.GetSayItAudioClip(m_packId, m_dictId, 1);

        yield return VoiceManager.PlayVoice(
            "Emmy",
            m_questionDetails.voiceText,
            audioSource,
            null,
            clip == null ? null : () => audioSource.PlayOneShot(clip, 1f)
        );
    }

    public override IEnumerator PlayVoiceChecking()
    {
        // Plays through the AudioSource on this object. The clip comes from
        // GetSayItAudioClip_ChromeMp3 when IsAndroidOrganization is true and from
        // GetSayItAudioClip otherwise; the play action is null when no clip is found.
        var audioSource = GetComponent<AudioSource>();
        audioSource.volume = PlayData.Instance.VolumeVoice;
        var clip = PlayData.IsAndroidOrganization()
            ? DataManager.Instance.GetSayItAudioClip_ChromeMp3(m_packId, m_dictId, 1, 0 , 0)
            : DataManager.Instance.GetSayItAudioClip(m_packId, m_dictId, 1);
        yield return VoiceManager.PlayVoice(
            PlayData.Instance.GetSampleVoiceActor(),
            m_questionDetails.voiceText,
            audioSource,
            null,
            clip == null ? null : () => audioSource.PlayOneShot(clip, 1f)
        );
        // Waits at least one fixed step, then keeps waiting until the source stops playing.
        do
        {
            yield return new WaitForFixedUpdate();
        }
        while (audioSource.isPlaying);
    }

    /// <summary>
    /// 音声認識、juliusの共通処理部分
    /// 正答率を計算
    /// </summary>
    private IEnumerator BasicJuliusJudge()
    {
        Debug.Log("Julius音声判定開始");

        // Builds the record for one attempt. It waits until the recognition end time is set
        // (DateTime.MinValue means not yet), takes the phonemes under m_questionNo, scores the
        // attempt, and adds the record to m_phonemeDataList unless the rules below drop it.
        PhonemeInfo phonemeInfo = new PhonemeInfo(); // 音素情報

        // 判定終了待機
        while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.RecEnd) == DateTime.MinValue)
            yield return null;

        // フレーズ情報取得
        phonemeInfo.part = m_questionNo;
        yield return JuliusManager.Instance.GetResult().GetPhoneme((_getPhonemeAfter) => {
            phonemeInfo.phoneme = _getPhonemeAfter;
        });

        // Trims the list to at most two entries. Each pass removes the entry that CheckMistakeInfo
        // picks for this question number.
        while (m_phonemeDataList.Count > 2) // 念のためリストを二件まで間引いておく
        {
            PhonemeInfo phonemeInfoTmp = PlayData.Instance.CheckMistakeInfo(m_phonemeDataList, phonemeInfo.part);
            m_phonemeDataList.Remove(phonemeInfoTmp);
        }

        // Quiz passes the outcome to JuliusCheckResult_Quiz; Repeat and Check pass it to
        // JuliusCheckResult_CheckRepeat. The recognized text replaces isOrgAnswerText only while
        // isSuccess is false, so a later failed attempt keeps a passing answer's text. Wave files
        // are cleared only when not recording. Any other mode skips scoring.
        switch (PlayData.Instance.SelectedSayItMode)
        {
            case PlayData.SayItMode.Quiz:
                yield return JuliusCheckForSayIt(m_packId, m_dictId, m_questionDetails.voiceText, m_questionDetails.juliusText, (_juliusCheckForSayItAfter) => { // Julius利用(Quiz)
                    isOrgAnswerText = isSuccess ? isOrgAnswerText : _juliusCheckForSayItAfter;
                }, !isRecording, (_juliusCheckForSayItAfter) => {
                    JuliusCheckResult_Quiz(ref phonemeInfo, _juliusCheckForSayItAfter);
                });
                break;

            case PlayData.SayItMode.Repeat:
            case PlayData.SayItMode.Check:
                yield return JuliusCheckForSayIt(m_packId, m_dictId, m_questionDetails.voiceText, m_questionDetails.juliusText, (_juliusCheckForSayItAfter) => { // Julius利用(SayIt)
                    isOrgAnswerText = isSuccess ? isOrgAnswerText : _juliusCheckForSayItAfter;
                }, !isRecording, (_juliusCheckForSayItAfter) => {
                    JuliusCheckResult_CheckRepeat(ref phonemeInfo, _juliusCheckForSayItAfter);
                });
                break;
        }

        // A wrong attempt is dropped when the list already holds a correct entry. A correct
        // attempt replaces the entry CheckMistakeInfo finds for the same question. Every other
        // attempt is appended.
        if (!phonemeInfo.isCorrect)
        {
            foreach (PhonemeInfo data in m_phonemeDataList) // リストに存在する正誤状況を取得
            {
                if (data.isCorrect)
                    yield break;
            }
        }
        else // リストの中に同じ問題番号の要素が存在した際は、差し替える
        {
            PhonemeInfo phonemeInfoTmp = PlayData.Instance.CheckMistakeInfo(m_phonemeDataList, phonemeInfo.part);
            m_phonemeDataList.Remove(phonemeInfoTmp);
        }
        m_phonemeDataList.Add(phonemeInfo);
    }

    /// <summary>
    /// 認識したテキストを返す
    /// </summary>
    /// <param name="_recogtext"></param> Juliusの認識テキスト
    private string CheckAnswerText(string _recogtext)
    {
        if (isSuccess)
        {
            return isOrgAnswerText;
        }
        else
        {
            return _recogtext;
        }
    }

    /// <summary>
    /// Juliusを利用したSayIt判定
    /// </summary>
    /// <param name="_recogtext">Juliusの認識テキスト</param> 
    /// <param name="_isFileClear">Julius音声ファイルを削除するか</param>
    /// <param name="_resultCallback">Julius判定の結果記憶</param> 
    public IEnumerator JuliusCheckForSayIt(int packId, int dictId, string voiceText, string juliusText, Action<string> recogtextCallback, bool isFileClear = true, Action<bool> resultCallback = null)
    {
        // Results leave only through the callbacks. recogtextCallback gets the recognized text,
        // which is empty when there is no pass-2 result; resultCallback gets true on a pass or on
        // the debug path.
        bool result = false;
        string recogText = "";

        JuliusResult juliusResult = JuliusManager.Instance.GetResult();

        if (juliusResult.isPass2.Count > 0)
        {
            // Takes the first pass-2 hypothesis, upper-cased and trimmed at both ends.
            recogText = juliusResult.isPass2[0].GetStrResult().ToUpper().TrimStart().TrimEnd();
        }
        Debug.Log("JuliusCheckForSayIt:ユーザー発話文字列=" + recogText);
        List<string> answerList = new List<string>();
        answerList.Add(juliusText);

        // While isDebugSayItAnswerCount is not -1 (DebugScore sets it to 0), every attempt passes.
        // The measured scores are still computed but replaced by the DebugScore slider values
        // before SetQuestResult.
        if (PlayData.Instance.isDebugSayItAnswerCount != -1)
        {
            juliusResult.CheckAnser(answerList); // 正答率判定のみ行う

            // 正答率取得
            float score_pronunciation = juliusResult.GetPronunciation(juliusText);

            // 発話明瞭度取得
            float score_impression = juliusResult.GetImpression();

            // 流暢さ取得
            float score_fluency = 0.0f;

            float playTime = 0;
            // The reference duration for fluency comes from GetPlayTimeForScoringFluency when
            // voice text is on and neither platform check holds. Otherwise it is the sample clip's
            // length, or an estimate from the text when no clip exists.
            if (PlayData.Instance.isVoiceText && !PlayData.IsChromeBook() && !PlayData.IsAndroidOrganization())
            {
                yield return GetPlayTimeForScoringFluency(voiceText, (r) => { playTime = r; });
            }
            else
            {
                AudioClip sampleClip;
                 if (PlayData.IsChromeBook() || PlayData.IsAndroidOrganization())
                {
                    sampleClip = DataManager.Instance.GetSayItAudioClip_ChromeMp3(packId, dictId, 1, 0 , 0);
                }
                else
                {
                    sampleClip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                }
                if (sampleClip != null)
                {
                    playTime = sampleClip.length;
                    UnityEngine.Debug.Log("サンプル音声ファイルの再生時間：" + playTime);
                }
                else
                {
                    UnityEngine.Debug.Log("サンプル音声テキスト：" + voiceText);
                    // Text containing a space is timed at 0.08 s per character, other text at 0.15
                    // s. For example, "Good morning" has 12 characters and a space, which gives
                    // 0.96 s.
                    float charTime = (voiceText.Contains(" ")) ? 0.08f : 0.15f;
                    playTime = voiceText.Length * charTime;
                    UnityEngine.Debug.LogFormat("サンプル音声ファイルの再生時間(文字数 * {0})：{1}", charTime, playTime);
                }
            }
            score_fluency = juliusResult.GetFluency(playTime);
            score_pronunciation = PlayData.Instance.DebugPronunciation;
            score_impression = PlayData.Instance.DebugImpression;
            score_fluency = PlayData.Instance.DebugFluency;
            PlayData.Instance.SetQuestResult(score_pronunciation, score_impression, score_fluency, 0);

            result = true;   // 合っているかisOrgAnswerTextで判定
        }
        else
        {
            PhonemeInfo phonemeInfo = null;
            bool isJulius = false;
            // Recognition must end before its result is read.
            while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.RecEnd) == DateTime.MinValue)
                yield return null;

            // With Whisper on, the recording's file path and the expected answer go to Whisper.
            // The wave file is cleared only after that request, which is given the file's path,
            // and the pass is decided from the Whisper text.
            if (PlayData.Instance.IsUseWhisper)
            {
                phonemeInfo = new PhonemeInfo();
                phonemeInfo.part = GetSpeakPart();
                yield return juliusResult.GetPhoneme((r) =>
                    phonemeInfo.phoneme = r
                );

                yield return whisperConnection.WhisperRequest(JuliusManager.Instance.GetResult().GetRecordingFilePath(), answerList);
                if (isFileClear)
                    juliusResult.ClearWaveFile();//web通信をせずに保存するとエラーが出る

                //ここで認識結果を返す。
                isJulius = whisperConnection.CheckAnser(answerList, whisperConnection.WhisperText, recogText) > -1;

            }
            else
            {
                if (isFileClear)
                    juliusResult.ClearWaveFile();

                isJulius = juliusResult.CheckAnser(answerList) > -1;
            }

            // When no speech-stop time was recorded, the attempt fails even if the text matched.
            if (juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop).Equals(DateTime.MinValue))
            {
                Debug.Log(string.Format("JuliusResult.EventTime.SpeechStop：{0}, DateTime.MinValue{1}", juliusResult.GetEventTime(JuliusResult.EventTime.SpeechStop), DateTime.MinValue));
                Debug.Log("Whisper判定検証用：バックグラウンドからの復帰で呼ばれていない");
                isJulius = false;
            }
            if (isJulius)
            {
                result = true;   // 合っているかisOrgAnswerTextで判定

                // 正答率取得
                float score_pronunciation = juliusResult.GetPronunciation(juliusText);

                // 発話明瞭度取得
                float score_impression = juliusResult.GetImpression();

                // 流暢さ取得
                float score_fluency = 0.0f;
                float playTime = 0;
                if (PlayData.Instance.isVoiceText && !PlayData.IsChromeBook() && !PlayData.IsAndroidOrganization())
                {
                    yield return GetPlayTimeForScoringFluency(voiceText, (r) => { playTime = r; });

                }
                else
                {
                    AudioClip sampleClip;
                    if (PlayData.IsChromeBook() || PlayData.IsAndroidOrganization())
                    {
                        sampleClip = DataManager.Instance.GetSayItAudioClip_ChromeMp3(packId, dictId, 1, 0 , 0);
                    }
                    else
                    {
                        sampleClip = DataManager.Instance.GetSayItAudioClip(packId, dictId, 1);
                    }
                    if (sampleClip != null)
                    {
                        playTime = sampleClip.length;
                        UnityEngine.Debug.Log("サンプル音声ファイルの再生時間：" + playTime);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("サンプル音声テキスト：" + voiceText);
                        float charTime = (voiceText.Contains(" ")) ? 0.08f : 0.15f;
                        playTime = voiceText.Length * charTime;
                        UnityEngine.Debug.LogFormat("サンプル音声ファイルの再生時間(文字数 * {0})：{1}", charTime, playTime);
                    }
                }
                score_fluency = juliusResult.GetFluency(playTime);

                PlayData.Instance.SetQuestResult(score_pronunciation, score_impression, score_fluency, 0);
            }
            else
            {
                Debug.Log("不正解");
                // A fail sets Score to -1, which JuliusCheckResult_CheckRepeat passes to
                // Evaluation.
                PlayData.Instance.Score = -1;
            }

        }
        // recogtextCallback must not be null; resultCallback may be.
        recogtextCallback.Invoke(recogText);
        resultCallback?.Invoke(result);
    }

    /// <summary>
    /// JuliusのSayIt判定が終わった際の処理
    /// (Quiz)
    /// </summary>
    /// <param name="_phonemeInfo"></param> Julius音声判定結果リスト
    private void JuliusCheckResult_Quiz(ref PhonemeInfo _phonemeInfo, bool result)
    {
        // Within one question, isSuccess only goes from false to true; a later fail leaves it true
        // until ExecuteTranslationCommand resets it.
        if (!isSuccess)
        {
            isSuccess = result;
        }
        if (result)
        {
            // A pass sets isNext, which releases the wait in ExecuteTranslationCommand. It also
            // marks the attempt correct and removes this question's older entry.
            this.isNext = true;
            _phonemeInfo.isCorrect = true;
            PhonemeInfo phonemeInfoTmp = PlayData.Instance.CheckMistakeInfo(m_phonemeDataList, _phonemeInfo.part);
            if (phonemeInfoTmp != null)
            {
                m_phonemeDataList.Remove(phonemeInfoTmp);
            }
            m_scenarioCtrl.SetQuizAnswerObj(true);
        }
        else
        {
            // A fail with exactly one stored entry clears the list, so BasicJuliusJudge then keeps
            // only this attempt. FailedProccess runs alongside.
            if (m_phonemeDataList.Count == 1)
                m_phonemeDataList.RemoveAt(0); // リストを正答、誤答を情報に分けてから正誤チェックをするため
            StartCoroutine(FailedProccess());
        }
    }

    /// <summary>
    /// JuliusのSayIt判定が終わった際の処理
    /// (Repeat, Check)
    /// </summary>
    /// <param name="_phonemeInfo"></param> Julius音声判定結果リスト
    private void JuliusCheckResult_CheckRepeat(ref PhonemeInfo _phonemeInfo, bool result)
    {
        if (!isSuccess)
        {
            isSuccess = result;
        }
        // Score is -1 after a failed match in JuliusCheckForSayIt.
        m_scenarioCtrl.Evaluation((int)PlayData.Instance.Score);
        // The failure flow starts here only from the second attempt on; for the first attempt,
        // RepeatModeProccess starts it once isSpeak becomes true below.
        if (isSpeak && !isSuccess)
        {
            StartCoroutine(FailedQuestionProccess());
        }

        m_scenarioCtrl.IsSpeakOver = true;
        // The first attempt only sets isSpeak, which ends RepeatModeProccess's wait. Later
        // attempts reset the record button and allow recording again, and switch the mic to push
        // mode when auto mode is off.
        if (!isSpeak)
        {
            isSpeak = true;
        }
        else
        {
            m_scenarioCtrl.InitRecordingButton();
            m_scenarioCtrl.IsJuliusRestart = true; // 音声認識も何度でも実行可能
            m_scenarioCtrl.SetRecordBtActive(true);
            m_scenarioCtrl.EnvisionSetButtonInteractable(true);
            m_scenarioCtrl.IsClickRecording = false;

            if (!m_scenarioCtrl.IsAutoMode())
            {
                Debug.Log("push mode point 8");
                m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.push, true);
            }
        }
        Debug.Log("SayItBasicController: SetButtonLock");
        if (result)
        {
            _phonemeInfo.isCorrect = true;
            PhonemeInfo phonemeInfoTmp = PlayData.Instance.CheckMistakeInfo(m_phonemeDataList, _phonemeInfo.part);
            if (phonemeInfoTmp != null)
            {
                m_phonemeDataList.Remove(phonemeInfoTmp);
            }
        }
        // With two entries, removes the last entry whose correctness matches this attempt, or
        // index 0 if neither matches. A correct attempt against [correct, wrong] removes index 0.
        // With one entry, it is removed only when its correctness matches. BasicJuliusJudge then
        // appends this attempt.
        int correctCheck = 0;
        if (m_phonemeDataList.Count == 2)
        {
            for (int i = 0; i < m_phonemeDataList.Count; i++)
            {
                if (_phonemeInfo.isCorrect)
                {
                    if (m_phonemeDataList[i].isCorrect)
                        correctCheck = i;
                }
                else
                {
                    if (!m_phonemeDataList[i].isCorrect)
                        correctCheck = i;
                }
            }
            m_phonemeDataList.RemoveAt(correctCheck); // リストを正答、誤答を情報に分けてから正誤チェックをするため
        }
        else if (m_phonemeDataList.Count == 1)
        {
            if (_phonemeInfo.isCorrect == m_phonemeDataList[0].isCorrect) // リストを正答、誤答を情報に分けてから正誤チェックをするため
                m_phonemeDataList.RemoveAt(0);
        }
    }

    private bool IsScenarioEvaluating()
    {
        return m_scenarioCtrl.IsEvaluating;
    }
}
