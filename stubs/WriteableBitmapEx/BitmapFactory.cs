// Stand-in for WriteableBitmapEx (not served by any registry here): BitmapFactory.New and the
// DrawLineAa extension, the members ProfileViewModel calls. Lines are drawn into the bitmap's
// premultiplied BGRA pixels with Xiaolin Wu's anti-aliasing.
using System;

namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        /// <summary>
        /// A transparent 96 dpi Pbgra32 bitmap; a size below one pixel is raised to one.
        /// </summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(1, pixelWidth), Math.Max(1, pixelHeight), 96, 96, PixelFormats.Pbgra32, null);
        }
    }

    public static class WriteableBitmapExtensions
    {
        public static void DrawLineAa(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color, int strokeThickness = 1)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            var pixels = new int[w * h];
            bmp.CopyPixels(pixels, w * 4, 0);
            bool steep = Math.Abs(y2 - y1) > Math.Abs(x2 - x1);
            if (steep) { Swap(ref x1, ref y1); Swap(ref x2, ref y2); }
            if (x1 > x2) { Swap(ref x1, ref x2); Swap(ref y1, ref y2); }
            double gradient = x2 == x1 ? 0 : (double)(y2 - y1) / (x2 - x1);
            double y = y1;
            for (int x = x1; x <= x2; x++, y += gradient)
            {
                int yi = (int)Math.Floor(y);
                double frac = y - yi;
                for (int t = 0; t < Math.Max(1, strokeThickness); t++)
                {
                    Blend(pixels, w, h, steep ? yi + t : x, steep ? x : yi + t, color, 1 - frac);
                    Blend(pixels, w, h, steep ? yi + t + 1 : x, steep ? x : yi + t + 1, color, frac);
                }
            }
            bmp.WritePixels(new Int32Rect(0, 0, w, h), pixels, w * 4, 0);
        }

        private static void Swap(ref int a, ref int b)
        {
            var t = a; a = b; b = t;
        }

        /// <summary>
        /// Source-over blend of the colour, scaled by the coverage, into one premultiplied pixel.
        /// </summary>
        private static void Blend(int[] pixels, int w, int h, int x, int y, Color c, double coverage)
        {
            if (x < 0 || y < 0 || x >= w || y >= h || coverage <= 0) return;
            double a = c.A / 255.0 * coverage;
            int dst = pixels[y * w + x];
            Func<int, int, int> mix = (src, shift) => (int)Math.Round(src * a + ((dst >> shift) & 0xFF) * (1 - a));
            pixels[y * w + x] = (mix(255, 24) << 24) | (mix(c.R, 16) << 16) | (mix(c.G, 8) << 8) | mix(c.B, 0);
        }
    }
}
