// Stand-in for the Unity engine: Texture, Texture2D, TextureFormat, ImageConversion, Sprite, RenderTexture and
// Graphics.Blit. Textures keep plain pixel arrays (rows bottom to top, as in Unity); nothing is drawn.
// LoadImage reads only the size from a PNG or JPEG header: the pixels stay blank grey.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public abstract class Texture : Object
    {
        internal int m_Width = 2, m_Height = 2;
        internal Color32[] m_Pixels;
        internal static readonly Color32 s_Blank = new Color32(128, 128, 128, 255);

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }

        /// <summary>The pixels as stored (not a copy), width * height of them, blank where none were set.</summary>
        internal virtual Color32[] PixelData()
        {
            int n = Math.Max(0, width) * Math.Max(0, height);
            if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = Blank(n);
            return m_Pixels;
        }
        internal static Color32[] Blank(int n)
        {
            var px = new Color32[n];
            for (int i = 0; i < n; i++) px[i] = s_Blank;
            return px;
        }
    }

    public class Texture2D : Texture
    {
        internal TextureFormat m_Format = TextureFormat.RGBA32;

        internal Texture2D() { }
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { m_Format = textureFormat; }

        public TextureFormat format => m_Format;
        public Color32[] GetPixels32() => (Color32[])PixelData().Clone();
        public void Apply() { }

        /// <summary>Copies a block of RenderTexture.active into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            var px = (Color32[])PixelData().Clone();
            // With no active RenderTexture nothing is copied here; Unity reads from the screen
            // then.
            if (rt != null)
            {
                var from = rt.PixelData();
                int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int fx = sx + x, fy = sy + y, tx = destX + x, ty = destY + y;
                        if (fx < 0 || fy < 0 || fx >= rt.width || fy >= rt.height || tx < 0 || ty < 0 || tx >= m_Width || ty >= m_Height) continue;
                        px[ty * m_Width + tx] = from[fy * rt.width + fx];
                    }
            }
            m_Pixels = px;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Takes the size (and format) from a PNG or JPEG header; the pixels are blank. Other data gives
        /// an 8x8 texture and false, as in Unity.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            bool ok = ReadSize(data, out int w, out int h, out bool png) && w > 0 && h > 0;
            tex.m_Width = ok ? w : 8;
            tex.m_Height = ok ? h : 8;
            if (ok) tex.m_Format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            tex.m_Pixels = null;
            return ok;
        }

        static bool ReadSize(byte[] d, out int w, out int h, out bool png)
        {
            w = h = 0; png = false;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                png = true;
                w = BigEndian(d, 16, 4); h = BigEndian(d, 20, 4);
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte marker = d[i + 1];
                if (marker == 0xFF || marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += marker == 0xFF ? 1 : 2; continue; }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = BigEndian(d, i + 5, 2); w = BigEndian(d, i + 7, 2);
                    return true;
                }
                i += 2 + BigEndian(d, i + 2, 2);
            }
            return false;
        }
        static int BigEndian(byte[] d, int at, int count) { int v = 0; for (int i = 0; i < count; i++) v = v * 256 + d[at + i]; return v; }
    }

    public class Sprite : Object
    {
        internal Texture2D m_Texture;
        internal Sprite() { }
        public Texture2D texture { get => m_Texture; internal set => m_Texture = value; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { m_Texture = texture, name = texture?.name ?? "" };
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture() { }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Always a new texture here; Unity may hand back a pooled one that was released earlier.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture { m_Width = width, m_Height = height, name = "TempBuffer" };
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.m_Pixels = null; }
    }

    public static class Graphics
    {
        /// <summary>Copies source's pixels into dest, scaled to dest's size (nearest pixel).</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null dest does nothing here; Unity draws the source to the screen then.
            if (source == null || dest == null) return;
            var from = source.PixelData();
            int sw = source.width, sh = source.height, dw = dest.width, dh = dest.height;
            var px = new Color32[Math.Max(0, dw) * Math.Max(0, dh)];
            if (sw > 0 && sh > 0 && from.Length >= sw * sh)
                for (int y = 0; y < dh; y++)
                    for (int x = 0; x < dw; x++)
                        px[y * dw + x] = from[(int)((long)y * sh / dh) * sw + (int)((long)x * sw / dw)];
            dest.m_Pixels = px;
        }
    }
}
