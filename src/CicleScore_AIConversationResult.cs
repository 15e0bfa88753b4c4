/*
 * Drives a radial score display: CircleRate fills the image to the given fraction and turns an
 * edge marker by the same share of a full turn, showing the edge and top markers only strictly
 * between empty and full.
 */
using UnityEngine;
using UnityEngine.UI;

public class CicleScore_AIConversationResult : MonoBehaviour
{
	[SerializeField]
	private Image m_scoreCircle;

	[SerializeField]
	private RectTransform m_circleEdge;

	[SerializeField]
	private GameObject m_topEdge;

	/// <summary>
	/// 円形バーの割合
	/// </summary>
	public float CircleRate
	{
		set
		{
			// Values outside 0..1 are dropped, so the display keeps its last state.
			if(value >= 0f && value <= 1f)
			{
				CalculateCircleFill(value);
			}
		}
	}

	/// <summary>
	/// 指定した割合で円形バーを変形し、移動体のオブジェクトを移動する
	/// </summary>
	/// <param name="rate">割合</param>
	private void CalculateCircleFill(float rate)
	{
		if(m_scoreCircle != null && m_circleEdge != null)
		{
			m_scoreCircle.fillAmount = rate;
			Vector3 rotateZ = m_circleEdge.localEulerAngles;
			// A rate of 0.25 gives 90 degrees.
			rotateZ.z = 360.0f * rate;
			m_circleEdge.localEulerAngles = rotateZ;

			if(rate <= 0f || rate >= 1f)
            {
				m_circleEdge.gameObject.SetActive(false);
				m_topEdge.gameObject.SetActive(false);
			}
			else
            {
				m_circleEdge.gameObject.SetActive(true);
				m_topEdge.gameObject.SetActive(true);
			}
		}
	}

}
