/*
 * Shows a score as text and as a horizontal meter, whose width is scaled by count over maximum,
 * with the left cap shown for any nonzero count and the right cap only when full.
 */
using UnityEngine;
using UnityEngine.UI;

public class MeterScore_AIConversationResult : MonoBehaviour
{
	[SerializeField]
	private Text m_countNumText;

	[SerializeField]
	private Text m_countMaxText;

	// メーターの長さを表示する
	[SerializeField]
	private RectTransform m_scoreMeter;

	[SerializeField]
	private RectTransform m_scoreMeterLeft;

	[SerializeField]
	private RectTransform m_scoreMeterRight;

	[SerializeField]
	private RectTransform m_scoreMeterBg;

	/// <summary>
	/// スコアをプロパティで設定する。
	/// </summary>
	public string CountNumText
	{
		set
		{
			if(m_countNumText != null)
            {
				m_countNumText.text = value;
            }
		}
	}

	public string CountMaxText
	{
		set
        {
			if (m_countMaxText != null)
			{
				m_countMaxText.text = value;
			}
		}
	}


    /// <summary>
    /// スコアと最大スコアを設定する。
    /// </summary>
    /// <param name="count">スコア</param>
    /// <param name="countMax">最大スコア</param>
    public void SetCountAndMeter(int count, int countMax)
	{
		// Counts above the maximum, or negative values, leave the meter untouched.
		if(count > countMax || count < 0 || countMax < 0)
        {
			return;
        }

		// The usable width is the background minus two right-cap widths; a 400-wide background
		// with 20-wide caps and count 3 of 4 gives 360 * 0.75 = 270.
		float scoreMeterBgWidth = m_scoreMeterBg.rect.width - m_scoreMeterRight.rect.width * 2;
		Vector2 scoreMeterSizeDelta = m_scoreMeter.sizeDelta;
		// A maximum of 0 (so count 0) yields an empty meter instead of dividing by zero.
		float rate = countMax > 0 ? (float)count / (float)countMax : 0.0f;
		scoreMeterSizeDelta.x = scoreMeterBgWidth * rate;
		m_scoreMeter.sizeDelta = scoreMeterSizeDelta;

		//	開始点のサイズ制御
		if (count > 0)
        {
			m_scoreMeterLeft.gameObject.SetActive(true);
		}
		else
        {
			m_scoreMeterLeft.gameObject.SetActive(false);
		}

		//	終端のサイズ制御
		if (rate >= 1.0f)
        {
			m_scoreMeterRight.gameObject.SetActive(true);
		}
		else
        {
			m_scoreMeterRight.gameObject.SetActive(false);
		}
	}
}
