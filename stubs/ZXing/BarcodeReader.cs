// Stand-in for the Unity build of ZXing (zxing.unity.dll): the non-generic BarcodeReader that decodes a
// Color32[] camera picture, and its Result, handing the decoding to ZXing.Net (referenced under the alias zxingnet).
extern alias zxingnet;
using System.Collections.Generic;
using UnityEngine;
using Net = zxingnet::ZXing;

namespace ZXing
{
    public class BarcodeReader
    {
        readonly Net.BarcodeReaderGeneric m_Reader = new Net.BarcodeReaderGeneric
        {
            Options = new Net.Common.DecodingOptions { TryHarder = true, PossibleFormats = new List<Net.BarcodeFormat> { Net.BarcodeFormat.QR_CODE } }
        };

        /// <summary>Decodes width * height pixels given as Unity does (bottom row first); null when no code is found.</summary>
        public Result Decode(Color32[] rawColor32, int width, int height)
        {
            if (rawColor32 == null || width <= 0 || height <= 0 || rawColor32.Length < width * height) return null;
            var rgba = new byte[width * height * 4];
            for (int y = 0, i = 0; y < height; y++)
                for (int x = 0, src = (height - 1 - y) * width; x < width; x++, src++)
                {
                    var c = rawColor32[src];
                    rgba[i++] = c.r; rgba[i++] = c.g; rgba[i++] = c.b; rgba[i++] = c.a;
                }
            var found = m_Reader.Decode(rgba, width, height, Net.RGBLuminanceSource.BitmapFormat.RGBA32);
            return found == null ? null : new Result(found.Text);
        }
    }

    public class Result
    {
        internal Result(string text) { Text = text; }
        public string Text { get; }
    }
}
