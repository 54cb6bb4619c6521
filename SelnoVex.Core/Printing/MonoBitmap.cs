/*
 * Holds a packed one-bit image and the operations the printing code draws with: a pixel indexer, a
 * clipped rectangle fill, an OR blit, a shifted copy, and two ways to turn 8-bit grey into black
 * and white. All writes inside this class go through the indexer, which silently drops
 * out-of-range coordinates, so drawing code may run past the edges without checks of its own.
 * FromGray applies a fixed cut-off, while Dither spreads the rounding error of each pixel onto its
 * neighbours.
 */
using System;

namespace SelnoVex.Core.Printing;

/// <summary>
/// A one-bit-per-pixel image, MSB first with rows padded to a byte - the shape
/// thermal printers (CPCL/TSPL/ZPL) and most renderers expect.
/// </summary>
public sealed class MonoBitmap
{
    public int Width { get; }
    public int Height { get; }
    public int BytesPerRow { get; }

    /// <summary>Row-major, MSB first. A bit set means black.</summary>
    public byte[] Data { get; }

    public MonoBitmap(int width, int height)
    {
        if (width <= 0 || height <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(width), "Bitmap must have a size.");
        }

        Width = width;
        Height = height;
        // Each row is rounded up to whole bytes. A width of 10 gives 2 bytes per row, and the 6
        // spare bits at the end of each row stay zero.
        BytesPerRow = (width + 7) / 8;
        Data = new byte[BytesPerRow * height];
    }

    /// <summary>True when the pixel is black. Out of range reads as white.</summary>
    public bool this[int x, int y]
    {
        // Pixel x sits in byte x/8 of its row under the mask 0x80 >> (x%8). For example, x = 10 is
        // in byte 1 under mask 0x20.
        get => x >= 0 && y >= 0 && x < Width && y < Height
            && (Data[y * BytesPerRow + (x >> 3)] & (0x80 >> (x & 7))) != 0;
        set
        {
            // Writes outside the image are ignored rather than thrown, which is what FillRect,
            // Blit and Shifted rely on for clipping.
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                return;
            }
            var i = y * BytesPerRow + (x >> 3);
            var mask = (byte)(0x80 >> (x & 7));
            if (value)
            {
                Data[i] |= mask;
            }
            else
            {
                Data[i] &= (byte)~mask;
            }
        }
    }

    /// <summary>Fills a rectangle, clipped to the bitmap.</summary>
    public void FillRect(int x, int y, int w, int h, bool black = true)
    {
        // Both loops run only over the clipped range, so a rectangle with zero or negative width
        // or height, or one entirely off the bitmap, draws nothing.
        for (var yy = Math.Max(0, y); yy < Math.Min(Height, y + h); yy++)
        {
            for (var xx = Math.Max(0, x); xx < Math.Min(Width, x + w); xx++)
            {
                this[xx, yy] = black;
            }
        }
    }

    /// <summary>Black-only ORs a bitmap at an offset - how text is drawn.</summary>
    public void Blit(MonoBitmap src, int x, int y)
    {
        // Rows outside the destination are skipped here, and columns are clipped by the indexer.
        // White source pixels never clear anything, so a blit can only add black.
        for (var sy = 0; sy < src.Height; sy++)
        {
            var dy = y + sy;
            if (dy < 0 || dy >= Height)
            {
                continue;
            }
            for (var sx = 0; sx < src.Width; sx++)
            {
                if (src[sx, sy])
                {
                    this[x + sx, dy] = true;
                }
            }
        }
    }

    /// <summary>A copy moved by whole dots, with white taking the place of whatever slides off.</summary>
    /// <remarks>
    /// With no movement at all the bitmap itself is returned, not a copy.
    /// </remarks>
    public MonoBitmap Shifted(int dx, int dy)
    {
        if (dx == 0 && dy == 0) return this;
        var c = new MonoBitmap(Width, Height);
        for (var y = 0; y < Height; y++)
            for (var x = 0; x < Width; x++)
            {
                // Pixels that move past an edge are dropped by the indexer. With dx = 3, for
                // example, the rightmost three columns vanish and the leftmost three become white.
                if (this[x, y]) c[x + dx, y + dy] = true;
            }
        return c;
    }

    /// <summary>Builds a mono image from 8-bit grayscale; pixels darker than the threshold print black.</summary>
    /// <param name="gray">8-bit grayscale, length <paramref name="width"/> × <paramref name="height"/>.</param>
    /// <param name="width">Image width in pixels.</param>
    /// <param name="height">Image height in pixels.</param>
    /// <param name="threshold">Cut-off below which a pixel is black.</param>
    public static MonoBitmap FromGray(byte[] gray, int width, int height, int threshold = 128)
    {
        var m = new MonoBitmap(width, height);
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                // The comparison is strict, so a pixel exactly at the threshold prints white. gray
                // must hold at least width*height bytes.
                if (gray[y * width + x] < threshold)
                {
                    m[x, y] = true;
                }
            }
        }
        return m;
    }

    /// <summary>
    /// Floyd–Steinberg dithering.
    /// </summary>
    /// <remarks>
    /// A hard 128 threshold throws mid-tones away (a grey scan becomes mostly white).
    /// Dithering spreads the rounding error onto neighbours, so mid-tones survive as a dot
    /// pattern the printer renders as grey - the difference between a recognisable scan and a mess.
    /// </remarks>
    /// <param name="gray">8-bit grayscale pixels.</param>
    /// <param name="width">Image width in pixels.</param>
    /// <param name="height">Image height in pixels.</param>
    public static MonoBitmap Dither(byte[] gray, int width, int height)
    {
        // Real-valued working copy so the error diffusion doesn't clip.
        var work = new float[width * height];
        for (var i = 0; i < work.Length; i++)
        {
            // The float copy can go below 0 or above 255 once error is added, which an 8-bit
            // buffer would clip.
            work[i] = gray[i];
        }

        var m = new MonoBitmap(width, height);
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                var i = y * width + x;
                var old = work[i];
                // The cut-off is fixed at 128 and is applied to the value after earlier error has
                // been added.
                var new_ = old < 128 ? 0f : 255f;
                if (new_ == 0)
                {
                    m[x, y] = true;
                }
                // For example, an accumulated value of 100 becomes black, so err is 100 and the
                // right-hand neighbour gains 43.75. Error only flows right and down, so each pixel
                // is final by the time the raster scan reaches it.
                var err = old - new_;

                // Classic 7/3/5/1 diffusion kernel.
                if (x + 1 < width)
                {
                    work[i + 1] += err * 7f / 16f;
                }
                if (y + 1 < height)
                {
                    // The lower-left neighbour exists only when x > 0. Near the edges the error
                    // that would go to a missing neighbour is simply dropped.
                    if (x > 0)
                    {
                        work[i + width - 1] += err * 3f / 16f;
                    }
                    work[i + width] += err * 5f / 16f;
                    if (x + 1 < width)
                    {
                        work[i + width + 1] += err * 1f / 16f;
                    }
                }
            }
        }
        return m;
    }

    /// <summary>Count of black pixels - a cheap "is there anything here" test.</summary>
    public int CountBlack()
    {
        var n = 0;
        foreach (var b in Data)
        {
            // This counts every bit in Data, including row padding, which the indexer never sets.
            n += System.Numerics.BitOperations.PopCount(b);
        }
        return n;
    }
}
