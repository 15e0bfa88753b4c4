// Stand-in for the Unity engine's canvas parts: Canvas (a root canvas covers the screen, so a UI object's world
// position is its screen point), CanvasGroup, CanvasRenderer (alpha, faded on the simulated clock),
// RectTransformUtility, RectOffset and Camera. Nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        [SerializeField] int m_SortingOrder;
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        /// <summary>A root canvas (no canvas above it) is sized to the screen and centred on it, scaled as its CanvasScaler asks.</summary>
        void OnEnable()
        {
            for (var p = transform.parent; p != null; p = p.parent) if (p.GetComponent<Canvas>() != null) return;
            var rt = (RectTransform)transform;
            var scaler = GetComponent<UI.CanvasScaler>();
            float scale = scaler != null && scaler.referenceResolution.x > 0 ? Screen.width / scaler.referenceResolution.x : 1f;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height) / scale;
            rt.localScale = new Vector3(scale, scale, 1f);
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }

    public sealed class CanvasRenderer : Component
    {
        [SerializeField] float m_Alpha = 1f;
        [NonSerialized] bool m_Fading;
        [NonSerialized] float m_FadeFrom, m_FadeTo, m_FadeStart, m_FadeDuration;

        public float GetAlpha()
        {
            if (!m_Fading) return m_Alpha;
            float t = (Time.time - m_FadeStart) / m_FadeDuration;
            if (t < 1f) return Mathf.Lerp(m_FadeFrom, m_FadeTo, t);
            m_Fading = false;
            return m_Alpha = m_FadeTo;
        }
        public void SetAlpha(float alpha) { m_Fading = false; m_Alpha = alpha; }

        /// <summary>Graphic.CrossFadeAlpha: goes from the current alpha to <paramref name="to"/> over the duration in simulated time.</summary>
        internal void Fade(float to, float duration)
        {
            if (duration <= 0f) { SetAlpha(to); return; }
            m_FadeFrom = GetAlpha();
            m_FadeTo = to;
            m_FadeStart = Time.time;
            m_FadeDuration = duration;
            m_Fading = true;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>The screen point in the rect's local space (a UI object's world position is its screen point; cameras play no part).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Top, m_Bottom;
        [NonSerialized] internal object m_Owner;
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        internal RectOffset CopyFor(object owner) => new RectOffset { m_Top = m_Top, m_Bottom = m_Bottom, m_Owner = owner };
    }

    public sealed class Camera : Behaviour { }
}
