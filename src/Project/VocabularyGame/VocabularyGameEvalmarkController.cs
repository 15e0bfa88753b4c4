/*
 * Shows the evaluation mark after an answer: the time split into four digit cells, a combo count,
 * a sound effect and a numbered layout animation. Each public coroutine picks a sound and an
 * animation number and fills the time and combo cells first. It then yields to ShowAnimation,
 * which runs the animations in, holds, and out on the whole layout root. Callers have to run these
 * as coroutines and wait for them if they want the mark to finish before the next step.
 */
using System.Collections;
using Project.VocabularyGame;
using ToolSystem.Gfx;
using UnityEngine;
using Project.Common;

namespace Project.VocabularyGame
{
    public class VocabularyGameEvalmarkController : PrefabObjectBase
    {
        //レイアウトデータ
        [SerializeField] LayoutUGUIRuntime m_base = null;

        //時間UI
        [SerializeField] UguiInfoComponent totalTimeInt1;
        [SerializeField] UguiInfoComponent totalTimeInt2;
        [SerializeField] UguiInfoComponent totalTimeFew1;
        [SerializeField] UguiInfoComponent totalTimeFew2;

        //正解回数UI
        [SerializeField] LayoutUGUINumber isComboCount;

        //-------------------//
        //処理
        //-------------------//
        //時間をセット
        public void SetAnswerTime(float inData)
        {
            Debug.Log("SetAnswerTime ;" + inData.ToString());
            // Scaling by 100 turns two decimal places into integer digits, so 12.345 becomes
            // 1234.5 and the cast truncates it to 1234.
            float tt = inData * 100;

            // Any input of 100 or more (10000 or more once scaled) is shown as 9999, which reads
            // as 99.99.
            if (tt >= 10000f)
            {
                tt = 9999;
            }
            int t = (int)(tt);
            Debug.Log("cell val " + t.ToString());

            // Digits are peeled from least significant to most, each one sent as a two-character
            // string. For 1234 the cells get 4, 3, 2 and 1 in that order, so totalTimeInt1 holds
            // the tens of seconds.
            int a = t % 10;
            t = t / 10;
            totalTimeFew2.View.StartAnimGoStop(a.ToString("00"));
            int v = t % 10;
            t = t / 10;
            totalTimeFew1.View.StartAnimGoStop(v.ToString("00"));
            int aa = t % 10;
            t = t / 10;
            totalTimeInt2.View.StartAnimGoStop(aa.ToString("00"));
            int bb = t % 10;
            t = t / 10;
            totalTimeInt1.View.StartAnimGoStop(bb.ToString("00"));
            // A leading zero in the tens cell is hidden, so 5.67 shows as 5.67 rather than 05.67.
            // The view is shown again whenever the tens digit is nonzero.
            totalTimeInt1.View.enabled = bb != 0;
        }

        //一度になん回答えたか
        void SetAnswerCombo(int inCnt)
        {
            // The combo counter is capped at 99, so 150 is shown as 99.
            if (inCnt >= 100)
            {
                inCnt = 99;
            }
            isComboCount.SetNumber(inCnt);
        }

        /// <summary>
        /// Same flow as Corect1 and Corect2, differing only in sound: animation 6 when combo is 0,
        /// otherwise 5. The time and combo cells are filled before the animation so they are
        /// already set when it starts.
        /// </summary>
        public IEnumerator Corect(float sec, int combo, float wait = 0.5f)
        {
            //SE再生
            SoundManager.Instance.PlaySE(SoundManager.AudioData.QuestionCorrect_P1);
            SetAnswerCombo(combo);
            SetAnswerTime(sec);
            if (combo == 0)
            {
                yield return ShowAnimation(6, wait);
            }
            else
            {
                yield return ShowAnimation(5, wait);
            }

            yield break;
        }
        //正解
        public IEnumerator Corect1(float sec, int combo, float wait = 0.5f)
        {
            //SE再生
            SoundManager.Instance.PlaySE(SoundManager.AudioData.QuestionCorrect_P3);
            SetAnswerCombo(combo);
            SetAnswerTime(sec);
            if (combo == 0)
            {
                // Animation 2 for no combo, 1 otherwise; Corect2 uses 4 and 3, CorectOnly 7 and
                // Incorect 8.
                yield return ShowAnimation(2, wait);
            }
            else
            {
                yield return ShowAnimation(1, wait);
            }

            yield break;
        }
        public IEnumerator Corect2(float sec, int combo, float wait = 0.5f)
        {
            //SE再生
            SoundManager.Instance.PlaySE(SoundManager.AudioData.QuestionCorrect);
            SetAnswerCombo(combo);
            SetAnswerTime(sec);
            if (combo == 0)
            {
                yield return ShowAnimation(4, wait);
            }
            else
            {
                yield return ShowAnimation(3, wait);
            }

            yield break;
        }
        //正解
        public IEnumerator CorectOnly(float wait = 0.5f)
        {
            // Plays no sound and leaves the time and combo cells as the previous call set them.
            yield return ShowAnimation(7, wait);
        }
        //不正解
        public IEnumerator Incorect(float wait = 0.5f)
        {
            //SE再生
            SoundManager.Instance.PlaySE(SoundManager.AudioData.QuestionIncorrect);
            yield return ShowAnimation(8, wait);

            yield break;
        }
        //アニメーション再生
        private IEnumerator ShowAnimation(int no, float wait, bool st_wait=true)
        {
            // Clip names are built from the number with a two-digit pad: 5 gives "go_in_k05". From
            // 10 upward the branch below drops the extra zero, so 12 gives "go_in_k12" rather than
            // "go_in_k012".
            string sc_down_in = string.Format("go_in_k0{0}", no);
            string sc_down_loop = string.Format("st_stop_k0{0}", no);
            string sc_down_out = string.Format("go_out_k0{0}", no);
            string sc_down_leave = string.Format("st_out_k0{0}", no);

            if (no >= 10)
            {
                sc_down_in = string.Format("go_in_k{0}", no);
                sc_down_loop = string.Format("st_stop_k{0}", no);
                sc_down_out = string.Format("go_out_k{0}", no);
                sc_down_leave = string.Format("st_out_k{0}", no);
            }

            Debug.Log("ShowAnim 1 " + no.ToString());
            // Every caller here uses the default, so the layout is first reset to "st_wait" before
            // each mark.
            if (st_wait)
            {
                m_base.Layout.Root.StartAllAnimGoStop("st_wait");
            }
            // One frame passes between the reset and the in-animation.
            yield return null;

            //最初のアニメーションスタート
            m_base.Layout.Root.StartAllAnimGoStop(sc_down_in, sc_down_loop);

            //再生中の場合
            while (m_base.Layout.Root.IsPlayingAll())
            {
                yield return null;
            }

            // The mark is held fully shown for the caller's wait time; the default is 0.5 seconds.
            yield return new WaitForSeconds(wait);

            Debug.Log("ShowAnim2 " + no.ToString());
            //アニメーションスタート

            m_base.Layout.Root.StartAllAnimGoStop(sc_down_out, sc_down_leave);
            //再生中の場合
            while (m_base.Layout.Root.IsPlayingAll())
            {
                yield return null;
            }
            Debug.Log("ShowAnim3 " + no.ToString());
        }
    }
}
