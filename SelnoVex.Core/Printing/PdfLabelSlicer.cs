/*
 * Defines a label rectangle on a PDF page and a bare greyscale raster for the slicer's edge
 * search. GrayImage either wraps a pixel array it is given or, when none is given, creates an
 * all-white image of 255s.
 */
using System.Linq;

namespace SelnoVex.Core.Printing;

/// <summary>
/// One label to print taken from a PDF - the page it came from, and where it
/// is in the page's own coordinates so it can be picked and dragged.
/// </summary>
/// <param name="Page">Zero-based PDF page.</param>
/// <param name="X">Left edge.</param>
/// <param name="Y">Top edge.</param>
/// <param name="W">Width.</param>
/// <param name="H">Height.</param>
public sealed record PdfLabelRegion(int Page, double X, double Y, double W, double H);

/// <summary>
/// A grey raster the slicer works on.
/// </summary>
/// <remarks>
/// One byte per pixel, row-major, no stride. The code that looks for an edge
/// never learns where the pixels came from.
/// </remarks>
public sealed class GrayImage
{
    /// <summary>Pixels across.</summary>
    public int Width { get; }
    /// <summary>Pixels down.</summary>
    public int Height { get; }
    /// <summary>The pixels, length Width * Height.</summary>
    public byte[] Pixels { get; }

    /// <summary>Wraps pixels that already exist, or a white image when none are given.</summary>
    public GrayImage(int w, int h, byte[]? px = null)
    {
        Width = w; Height = h;
        // A given array is kept as the same array, so later changes on either side show in both.
        // Its length is not checked against w*h.
        Pixels = px ?? Enumerable.Repeat((byte)255, w * h).ToArray();
    }

    /// <summary>The pixel at x, y.</summary>
    public byte this[int x, int y] => Pixels[y * Width + x];
}
