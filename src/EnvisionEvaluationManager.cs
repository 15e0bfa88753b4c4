/*
 * Shows the result panel for one spoken attempt: either three letter ranks with a score-based
 * evaluation image, or a retry panel when the score is negative. SetInfo resets both retry
 * objects, then lets GetEvaluationSprite pick the image or divert to SetOnceMore or SetNiceTry.
 * Those two set isOnceMore, which tells SetInfo to skip filling the ranks. The score comes from
 * PlayData.Instance.Score, not from SetInfo's arguments.
 */
using Project.Common;
using UnityEngine;
using UnityEngine.UI;

public class EnvisionEvaluationManager : MonoBehaviour
{
    /// <summary>
    /// Needs at least three entries, each inside a parent object that is shown or hidden as a
    /// group.
    /// </summary>
    [SerializeField] private Text[] _ranks;
    [SerializeField] private Image _evaluation;
    [SerializeField] private Image _panel;
    [SerializeField] private GameObject _onceMore;
    [SerializeField] private GameObject _niceTry;
    /// <summary>
    /// Indexed 0 to 2 by score band; _panelSprites needs index 0 for the rank panel and index 1 for
    /// the retry panel.
    /// </summary>
    [SerializeField] private Sprite[] _evaluationSprites;
    [SerializeField] private Sprite[] _panelSprites;

    /// <summary>
    /// 一回目に出すかどうか
    /// </summary>
    private bool isOnceMore;
    private int _count;

    /// <summary>
    /// 評価を設定する
    /// </summary>
    /// <param name="pronunciationRank">発音評価ランク</param>
    /// <param name="impressionRank">印象評価ランク</param>
    /// <param name="fluentRank">流暢性評価ランク</param>
    /// <param name="tryCount">試行回数</param>
    public void SetInfo(int pronunciationRank, int impressionRank, int fluentRank, int tryCount = 0)
    {
        // Cleared first so a retry state left by the previous call does not hide this call's
        // ranks.
        isOnceMore = false;
        //まずは、一回目と二回目判定
        _onceMore.SetActive(false);
        _niceTry.SetActive(false);

        if (!_evaluation.enabled)
            _evaluation.enabled = true;

        //評価のスプライト
        GetEvaluationSprite((int)PlayData.Instance.Score, tryCount);

        // isOnceMore is true here only when GetEvaluationSprite switched to a retry panel.
        if (!isOnceMore)
        {
            //三つあるところの文字
            _panel.sprite = _panelSprites[0]; 
            _ranks[0].transform.parent.gameObject.SetActive(true);
            _ranks[0].text = GetRank(pronunciationRank);

            _ranks[1].transform.parent.gameObject.SetActive(true);
            _ranks[1].text = GetRank(impressionRank);

            _ranks[2].transform.parent.gameObject.SetActive(true);
            _ranks[2].text = GetRank(fluentRank);
        }

    }

    /// <summary>
    /// Hides the three ranks and the evaluation image and shows the once-more object; SetNiceTry
    /// differs only in which of the two objects is visible.
    /// </summary>
    public void SetOnceMore()
    {
        isOnceMore = true;
        _ranks[0].transform.parent.gameObject.SetActive(false);
        _ranks[1].transform.parent.gameObject.SetActive(false);
        _ranks[2].transform.parent.gameObject.SetActive(false);

        //パネルはもう一度挑戦するので違うものに。
        _panel.sprite = _panelSprites[1];
        _evaluation.enabled = false;
        _onceMore.SetActive(true);
        _niceTry.SetActive(false);
    }

    public void SetNiceTry()
    {
        isOnceMore = true;
        _ranks[0].transform.parent.gameObject.SetActive(false);
        _ranks[1].transform.parent.gameObject.SetActive(false);
        _ranks[2].transform.parent.gameObject.SetActive(false);

        //パネルはもう一度挑戦するので違うものに。
        _panel.sprite = _panelSprites[1];
        _evaluation.enabled = false;
        _onceMore.SetActive(false);
        _niceTry.SetActive(true);
    }

    /// <summary>
    /// 0 to 3 map to D, C, B and A; any other value, including negatives and 4 or more, yields S.
    /// </summary>
    private string GetRank(int rank)
    {
        if (rank == 0)
            return "D";
        else if (rank == 1)
            return "C";
        else if (rank == 2)
            return "B";
        else if (rank == 3)
            return "A";
        else
            return "S";
    }

    /// <summary>
    /// &#x901a;&#x904e;&#x70b9;&#x306b;&#x3088;&#x3063;&#x3066;画像を変える. 
    /// </summary>
    private void GetEvaluationSprite(int score , int tryCount)
    {
        //もう一度挑戦
        if(score < 0)
        {
            // A tryCount of 0 or 1 offers another try; 2 or more shows the nice-try panel instead.
            if (tryCount < 2)
                SetOnceMore();
            else
                SetNiceTry();

            return;
        }

        // The bands are below 30 for sprite 0, 30 to 59 for sprite 1, and 60 and above for sprite
        // 2; a score of 45 selects sprite 1.
        if (score < 30)
        {
            _evaluation.sprite = _evaluationSprites[0];
        }
        else if (score < 60)
        {
            _evaluation.sprite = _evaluationSprites[1];
        }
        else
        {
            _evaluation.sprite = _evaluationSprites[2];
        }
    }
}
