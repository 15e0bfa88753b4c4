using System.Collections;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// Carried by a character's model on the conversation screens, which move characters in, across and out: a
    /// move slides the model along x from where it is to where it goes, in a set time (out: it is hidden at the end).
    /// </summary>
    public class CharMoveControl : MonoBehaviour
    {
        /// <summary>Coming on the screen, moving across it, or leaving it.</summary>
        public enum InOut
        {
            In,
            Move,
            Out,
        }

        private const float MOVE_SECONDS = 0.5f;

        private InOut m_inOut;
        private float m_from;
        private float m_to;
        private bool m_isMoving;

        /// <summary>Sets the move of the character (its model's name) from x to x; MoveMonitoring carries it out.</summary>
        public void SetMoveInfo(string charaName, InOut inOut, float from, float to)
        {
            m_inOut = inOut;
            m_from = from;
            m_to = to;
            m_isMoving = true;
        }

        /// <summary>Carries out the move set last, frame by frame, and ends with it.</summary>
        public IEnumerator MoveMonitoring()
        {
            if (!m_isMoving)
            {
                yield break;
            }
            m_isMoving = false;
            for (float time = 0f; time < MOVE_SECONDS; time += Time.deltaTime)
            {
                SetX(Mathf.Lerp(m_from, m_to, time / MOVE_SECONDS));
                yield return null;
            }
            SetX(m_to);
            if (m_inOut == InOut.Out)
            {
                gameObject.SetActive(false);
            }
        }

        private void SetX(float x)
        {
            Vector3 position = transform.localPosition;
            transform.localPosition = new Vector3(x, position.y, position.z);
        }
    }
}
