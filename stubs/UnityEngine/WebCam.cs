// Stand-in for the Unity engine: WebCamDevice and WebCamTexture, fed by the host through CameraFeed. A playing
// camera delivers its first frame one frame after Play (until then it is 16x16, as in Unity); from then on each
// read takes the picture the host shows, or a blank grey picture of the requested size when none is shown.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The host's side of the camera: which devices exist and what they see.</summary>
    public static class CameraFeed
    {
        static Color32[] s_Pixels;
        static int s_Width, s_Height;

        /// <summary>The camera names WebCamTexture.devices lists; empty means the phone has no camera.</summary>
        public static string[] DeviceNames { get; set; } = { "Back Camera", "Front Camera" };

        /// <summary>Shows a picture to every camera: width * height pixels, rows bottom to top as GetPixels32 gives them.</summary>
        public static void Show(Color32[] pixels, int width, int height)
        {
            if (pixels == null || width <= 0 || height <= 0 || pixels.Length != width * height)
                throw new ArgumentException("CameraFeed.Show needs width * height pixels");
            s_Pixels = (Color32[])pixels.Clone(); s_Width = width; s_Height = height;
        }
        /// <summary>Shows nothing any more: cameras see a blank grey picture.</summary>
        public static void Clear() { s_Pixels = null; s_Width = s_Height = 0; }

        internal static bool TryGet(out Color32[] pixels, out int width, out int height)
        {
            pixels = s_Pixels; width = s_Width; height = s_Height;
            return pixels != null;
        }
    }

    public struct WebCamDevice
    {
        internal string m_Name;
        public string name => m_Name;
    }

    public sealed class WebCamTexture : Texture
    {
        internal string m_DeviceName = "";
        internal int m_RequestedWidth, m_RequestedHeight;
        internal bool m_Playing;
        internal int m_PlayFrame;
        internal bool m_FromFeed;

        internal WebCamTexture() { m_Width = m_Height = 16; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this()
        {
            m_DeviceName = deviceName ?? "";
            m_RequestedWidth = requestedWidth;
            m_RequestedHeight = requestedHeight;
        }

        public static WebCamDevice[] devices => (CameraFeed.DeviceNames ?? new string[0]).Select(n => new WebCamDevice { m_Name = n }).ToArray();

        public bool isPlaying => m_Playing;
        public int videoRotationAngle => 0;
        public override int width { get { Capture(); return m_Width; } set { } }
        public override int height { get { Capture(); return m_Height; } set { } }

        public void Play()
        {
            var names = CameraFeed.DeviceNames ?? new string[0];
            if (names.Length == 0 || m_DeviceName != "" && !names.Contains(m_DeviceName))
            {
                Debug.LogError($"Cannot find the camera device '{m_DeviceName}'");
                return;
            }
            if (m_Playing) return;
            m_Playing = true;
            m_PlayFrame = Time.frameCount;
        }
        public void Stop() => m_Playing = false;

        /// <summary>The last frame taken: the host's picture, or blank grey.</summary>
        public Color32[] GetPixels32() => (Color32[])PixelData().Clone();

        internal override Color32[] PixelData() { Capture(); return base.PixelData(); }

        /// <summary>While playing, from the frame after Play on, takes the picture the host shows now.</summary>
        void Capture()
        {
            if (!m_Playing || Time.frameCount <= m_PlayFrame) return;
            if (CameraFeed.TryGet(out var px, out int w, out int h))
            {
                m_Width = w; m_Height = h; m_Pixels = px; m_FromFeed = true;
                return;
            }
            int rw = m_RequestedWidth > 0 ? m_RequestedWidth : 640, rh = m_RequestedHeight > 0 ? m_RequestedHeight : 480;
            if (m_FromFeed || m_Width != rw || m_Height != rh || m_Pixels == null) { m_Width = rw; m_Height = rh; m_Pixels = Blank(rw * rh); m_FromFeed = false; }
        }
    }
}
