/*
 * Expands and collapses a UI panel from a single button. Each click flips the open state, locks
 * the button, swaps its caption and starts a per-frame coroutine. The coroutine steps the panel
 * height and the content layout group's top padding by m_scrollSpeed. Open grows the height up to
 * m_rectHeight and raises the padding until it passes 0. Close shrinks the height back to the
 * height captured in Start and lowers the padding until it passes m_hidePos. When the padding
 * limit is reached, both layout groups are recalculated and the button is unlocked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Project.Common
{
	public class AccordionItem : MonoBehaviour
	{
		[SerializeField]
		Button m_button = null;
		[SerializeField]
		Text m_buttonText = null;
		[SerializeField]
		float m_rectHeight = 40;
		[SerializeField]
		int m_scrollSpeed = 100;
		[SerializeField]
		string m_openText = "";
		[SerializeField]
		string m_closeText = "";
		[SerializeField]
		int m_hidePos = 0;

		/// <summary>
		/// Height of m_envRect as read in Start; Close never shrinks the panel below it.
		/// </summary>
		float m_rectFirstHeight = 0;

		[SerializeField]
		RectTransform m_envRect;

		[SerializeField]
		VerticalLayoutGroup m_envUnitContentLayoutGroup = null;

		[SerializeField]
		VerticalLayoutGroup m_envListVerticalLayoutGroup = null;

		bool isOpen = false;

		void Start()
		{
			// Read before any animation runs, so the collapsed height is whatever the rect has
			// when the scene starts.
			m_rectFirstHeight = m_envRect.sizeDelta.y;
			m_button.onClick.AddListener(onClick);
		}

		void onClick()
		{
			if (!isOpen)
			{
				isOpen = true;
				// Locking the button keeps a second click from starting another coroutine while
				// one is running; only the finishing branch of Open or Close unlocks it.
				m_button.interactable = false;
				StartCoroutine(Open());
				m_buttonText.text = m_closeText;
			}
			else
			{
				isOpen = false;
				m_button.interactable = false;
				StartCoroutine(Close());
				m_buttonText.text = m_openText;
			}
		}



		IEnumerator Open()
		{
			for (int index = 0; index < 1000; ++index)
			{
				m_envUnitContentLayoutGroup.padding.top += m_scrollSpeed;
				m_envRect.sizeDelta = new Vector2(m_envRect.sizeDelta.x, m_envRect.sizeDelta.y + m_scrollSpeed);

				// Only the padding check below ends the animation; this clamp just holds the panel
				// at m_rectHeight. For example, padding starting at -300 with speed 100 goes -200,
				// -100, 0, then 100, which is clamped to 0 on the fourth frame.
				if (m_envRect.sizeDelta.y > m_rectHeight)
				{
					m_envRect.sizeDelta = new Vector2(m_envRect.sizeDelta.x, m_rectHeight);
				}
				if (m_envUnitContentLayoutGroup.padding.top > 0)
				{
					m_envUnitContentLayoutGroup.padding.top = 0;
					m_envUnitContentLayoutGroup.CalculateLayoutInputVertical();
					m_envUnitContentLayoutGroup.SetLayoutVertical();
					m_envListVerticalLayoutGroup.CalculateLayoutInputVertical();
					m_envListVerticalLayoutGroup.SetLayoutVertical();
					m_button.interactable = true;
					Debug.Log("Open");
					yield break;
				}
				// Reapplying the layout each frame moves the children to the new padding before
				// the next frame is drawn.
				m_envUnitContentLayoutGroup.SetLayoutVertical();
				m_envListVerticalLayoutGroup.SetLayoutVertical();

				yield return null;
			}
		}

		IEnumerator Close()
		{
			for (int index = 0; index < 1000; ++index)
			{
				m_envUnitContentLayoutGroup.padding.top -= m_scrollSpeed;
				m_envRect.sizeDelta = new Vector2(m_envRect.sizeDelta.x, m_envRect.sizeDelta.y - m_scrollSpeed);

				if (m_envRect.sizeDelta.y < m_rectFirstHeight)
				{
					m_envRect.sizeDelta = new Vector2(m_envRect.sizeDelta.x, m_rectFirstHeight);
				}

				if (m_envUnitContentLayoutGroup.padding.top < m_hidePos)
				{
					m_envUnitContentLayoutGroup.padding.top = m_hidePos;
					m_envUnitContentLayoutGroup.CalculateLayoutInputVertical();
					m_envUnitContentLayoutGroup.SetLayoutVertical();
					m_envListVerticalLayoutGroup.CalculateLayoutInputVertical();
					m_envListVerticalLayoutGroup.SetLayoutVertical();
					m_button.interactable = true;
					Debug.Log("Close");
					yield break;
				}
				m_envUnitContentLayoutGroup.SetLayoutVertical();
				m_envListVerticalLayoutGroup.SetLayoutVertical();
				yield return null;
			}
		}
	}
}
