/*
 * Turns base64 picture data into frozen WPF bitmaps and keeps them in two in-process caches.
 * Decode gives the full-colour picture. GetMono builds on Decode: it sizes the picture to its box,
 * makes it greyscale, reduces it to 1-bit through MonoBitmap, and returns black-on-transparent
 * pixels. Each cache is locked while it is read or filled, and is emptied all at once when it
 * grows past its limit.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Rendering;

/// <summary>Decodes base64 PNGs to bitmaps once and caches them (label renders are hot loops).</summary>
public static class ImageCache
{
    /// <summary>
    /// Keyed by string length plus hash rather than by the whole base64 text. A picture that failed
    /// to decode is stored as null, so it is not decoded again.
    /// </summary>
    private static readonly Dictionary<string, BitmapSource> Decoded = new();

    public static BitmapSource? Decode(string base64)
    {
        if (string.IsNullOrEmpty(base64)) return null;
        // The string hash only has to match within this process, because the cache lives only in
        // memory.
        var key = base64.Length + ":" + base64.GetHashCode();
        lock (Decoded)
        {
            if (Decoded.TryGetValue(key, out var cached)) return cached;
            BitmapSource? b;
            try
            {
                var img = new BitmapImage();
                img.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the MemoryStream is not needed
                // afterwards. Freeze then lets other threads read the bitmap.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.StreamSource = new MemoryStream(Convert.FromBase64String(base64));
                img.EndInit();
                img.Freeze();
                // The cache is emptied, not trimmed: once 51 entries exist, the next new picture
                // clears all of them before it is added.
                if (Decoded.Count > 50) Decoded.Clear();
                Decoded[key] = b = img;
            }
            catch { Decoded[key] = b = null!; }
            return b;
        }
    }

    // Mono-ready picture cache: resize with aspect + high-quality scaling, convert to 1-bit,
    // and return a bitmap whose SOLID pixels are black on a transparent field (so a
    // photo overlaps only where it's dark, with no white box behind the logo colours).
    private static readonly Dictionary<string, (BitmapSource Img, int W, int H)> Mono = new();

    public static BitmapSource? GetMono(ImageElement e, int boxW, int boxH, out int w, out int h)
    {
        // Without KeepAspect the picture is stretched to fill the box. The out sizes are set even
        // when null is returned.
        w = boxW; h = boxH;
        var src = Decode(e.ImageBase64);
        if (src == null) return null;
        if (e.KeepAspect)
        {
            // The scale fits the whole picture inside the box. For example, a 400×200 picture in a
            // 100×100 box gives s = min(0.25, 0.5) = 0.25, so the result is 100×50.
            double s = Math.Min(boxW / (double)src.PixelWidth, boxH / (double)src.PixelHeight);
            w = Math.Max(1, (int)Math.Round(src.PixelWidth * s));
            h = Math.Max(1, (int)Math.Round(src.PixelHeight * s));
        }
        // Every input that changes the output pixels is in the key: size, mode, threshold and
        // invert.
        var key = $"{e.ImageBase64.Length}:{e.ImageBase64.GetHashCode()}:{w}x{h}:{e.Mode}:{e.Threshold}:{e.Invert}";
        lock (Mono)
        {
            if (Mono.TryGetValue(key, out var cached)) return cached.Img;
            // Oversized results are neither built nor cached, and the caller gets null.
            if (w * h > 6_000_000) return null; // safety cap
            // 1. draw the image (high quality) onto a white background at target size
            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, w, h));
                RenderOptions.SetBitmapScalingMode(dv, BitmapScalingMode.HighQuality);
                dc.DrawImage(src, new Rect(0, 0, w, h));
            }
            var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(dv);
            // 2. to grayscale, then to 1-bit (threshold or dither)
            var px = new byte[w * h * 4];
            rtb.CopyPixels(px, w * 4, 0);
            var gray = new byte[w * h];
            for (int i = 0; i < gray.Length; i++)
            {
                int b = px[i * 4], g = px[i * 4 + 1], r = px[i * 4 + 2];
                // Integer luma weights that sum to 1000, so pure white (255, 255, 255) stays 255.
                // Pbgra32 stores each pixel as B, G, R, A.
                int lum = (r * 299 + g * 587 + b * 114) / 1000;
                // Inverting happens before thresholding or dithering, so Threshold is compared
                // against the flipped value.
                gray[i] = (byte)(e.Invert ? 255 - lum : lum);
            }
            var mono = e.Mode == ImageMode.Dither
                ? MonoBitmap.Dither(gray, w, h)
                : MonoBitmap.FromGray(gray, w, h, e.Threshold);
            // 3. encode to BGRA: solid pixels are opaque black, the rest fully transparent —
            // crisp edges (the antialiasing was already resolved when it became 1-bit).
            var outPx = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // The array starts zeroed, which is transparent, so only solid pixels need
                    // writing.
                    if (!mono[x, y]) continue;
                    int o = (y * w + x) * 4;
                    outPx[o + 3] = 255; // A=255, B=G=R=0 (opaque black)
                }
            var img = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgra32, null, outPx, w * 4);
            img.Freeze();
            if (Mono.Count > 100) Mono.Clear();
            Mono[key] = (img, w, h);
            return img;
        }
    }
}
