using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// Fades the screen to black and back, and covers it while the app waits for the server. Both live on
    /// a canvas of their own, kept across scene loads.
    /// </summary>
    public static class FadeManager
    {
        private const float FADE_TIME = 0.3f;

        private class FadeCanvas : MonoBehaviour
        {
            public Image fade;
            public GameObject connecting;
            public int connectCount;
            public bool isFade;

            public IEnumerator Fade(float from, float to)
            {
                isFade = true;
                fade.gameObject.SetActive(true);
                for (float time = 0f; time < FADE_TIME; time += Time.deltaTime)
                {
                    fade.color = new Color(0f, 0f, 0f, Mathf.Lerp(from, to, time / FADE_TIME));
                    yield return null;
                }
                fade.color = new Color(0f, 0f, 0f, to);
                fade.gameObject.SetActive(to > 0f);
                isFade = false;
            }
        }

        private static FadeCanvas m_canvas;

        private static FadeCanvas Canvas
        {
            get
            {
                if (m_canvas == null)
                {
                    GameObject obj = Object.Instantiate(Resources.Load<GameObject>("Prefabs/000_Common/UI/uGuiCanvas"));
                    obj.name = "FadeCanvas";
                    Object.DontDestroyOnLoad(obj);
                    obj.GetComponent<UnityEngine.Canvas>().sortingOrder = 10000;
                    m_canvas = obj.AddComponent<FadeCanvas>();
                    m_canvas.fade = new GameObject("Fade").AddComponent<Image>();
                    m_canvas.fade.transform.SetParent(obj.transform, false);
                    m_canvas.fade.gameObject.SetActive(false);
                    m_canvas.connecting = ResourceAccessor.GetPrefab("connecting", obj.transform);
                    m_canvas.connecting.SetActive(false);
                }
                return m_canvas;
            }
        }

        /// <summary>From black back to the screen.</summary>
        public static void FadeIn()
        {
            Canvas.StartCoroutine(Canvas.Fade(1f, 0f));
        }

        /// <summary>From the screen to black.</summary>
        public static void FadeOut()
        {
            Canvas.StartCoroutine(Canvas.Fade(0f, 1f));
        }

        public static bool IsFade()
        {
            return Canvas.isFade;
        }

        /// <summary>Covers the screen while a request is under way; nested requests share the cover.</summary>
        public static void CreateConnectObject()
        {
            Canvas.connectCount++;
            Canvas.connecting.SetActive(true);
        }

        public static void ReleaseConnectObject()
        {
            Canvas.connectCount = Mathf.Max(0, Canvas.connectCount - 1);
            Canvas.connecting.SetActive(Canvas.connectCount > 0);
        }
    }
}
