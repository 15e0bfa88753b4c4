/*
 * Draws one evaluation bar on the talk result screen: on Start it picks the pronunciation,
 * impression or fluency grade from PlayData's StudyEnd by this object's name, converts it to a
 * fill rate and shrinks the centre bar's width by it, keeping the end cap only when full.
 */
using UnityEngine;
using UnityEngine.UI;

public class TalkEvaluationContent : MonoBehaviour
{
    /// <summary>
    /// Used as indices into _bars, so the array must hold the start, centre and end images in that
    /// order.
    /// </summary>
    private enum BarType
    {
        Start,
        Center,
        End
    }
	[SerializeField] private Image[] _bars;
    Project.Common.StudyEnd m_studyEnd;

    void Start()
    {
        m_studyEnd = Project.Common.PlayData.Instance.StudyEnd;
        SetScoreBar();
    }

    void Update()
    {
        
    }

    //-----------------------------------------------------------------------------
    //
    // [機　能] 評価項目の点数表示を行う
    //
    //-----------------------------------------------------------------------------
    void SetScoreBar()
    {
        Vector2 fillSizeSet = _bars[(int)BarType.Center].gameObject.GetComponent<RectTransform>().sizeDelta;
        float fillSizeBase = fillSizeSet.x;
        float rate = 0f;
        // Any object name other than Param1 to Param3 leaves the rate at 0, hiding both caps.
        if (this.gameObject.name == "Param1")
        {
            rate = GetScoreRate(m_studyEnd.pronunciationEval);
        }
        if (this.gameObject.name == "Param2")
        {
            rate = GetScoreRate(m_studyEnd.impressionEval);
        }
        if (this.gameObject.name == "Param3")
        {
            rate = GetScoreRate(m_studyEnd.fluencyEval);
        }
        // The centre bar's design width is the full length; a grade of 4 gives 0.6 of it.
        fillSizeSet.x = fillSizeBase * rate;
        
        _bars[(int)BarType.Center].gameObject.GetComponent<RectTransform>().sizeDelta = fillSizeSet;

        if(rate != 1f)
        {
            _bars[(int)BarType.End].gameObject.SetActive(false);
        }
        if(rate == 0f)
        {
            _bars[(int)BarType.Start].gameObject.SetActive(false);
        }
    }
    
    //-----------------------------------------------------------------------------
    //
    // [機　能] 点数を割合に変換する
    //
    //-----------------------------------------------------------------------------
    float GetScoreRate(int score)
    {
        // Grades 1 and 2 both map to a full bar, and anything outside 1 to 5 gets a sliver of 0.03
        // rather than nothing.
        if(score == 1)
        {
            return 1f;
        }
        else if(score == 2)
        {
            return 1f;
        }
        else if(score == 3)
        {
            return 0.8f;
        }
        else if(score == 4)
        {
            return 0.6f;
        }
        else if(score == 5)
        {
            return 0.4f;
        }
        else if(score == 6)
        {
            return 0.03f;
        }
        return 0.03f;
    }
}
