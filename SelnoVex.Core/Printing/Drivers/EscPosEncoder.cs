/*
 * Builds one ESC/POS stream: a single reset, then every copy of every page as raster bands, each
 * optionally followed by a feed and a partial cut. Pages narrower than headDots are centred
 * through LabelBitmaps.FitWidth, and RasterBlocks slices the packed row data into bands.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelnoVex.Core.Printing.Drivers;

/// <summary>
/// A <b>native ESC/POS</b> printer language — for thermal printers that understand
/// <c>GS v 0</c> raster (Epson TM family, most generic 58/80 mm receipt printers).
///
/// The image is sent as <c>GS v 0</c> bands of at most 255 rows each; narrow labels
/// are centred on the print head first.
/// </summary>
public static class EscPosEncoder
{
    public static byte[] Build(IEnumerable<LabelPage> pages,
        int headDots = 0, int feedLines = 3, bool cut = false)
    {
        using var s = new MemoryStream();
        s.Write([0x1B, 0x40]); // ESC @ — initialize printer (clears leftover modes)
        foreach (var p in pages)
        {
            // A headDots of 0 turns widening off, and pages already as wide as the head or wider
            // pass through unchanged.
            var img = headDots > 0 && p.Bitmap.Width < headDots
                ? LabelBitmaps.FitWidth(p.Bitmap, headDots)
                : p.Bitmap;
            // A Copies value of zero or below still prints the page once.
            for (int c = 0; c < Math.Max(1, p.Copies); c++)
            {
                RasterBlocks(s, img, maxLines: 255);       // GS v 0 row count is a 16-bit field
                if (feedLines > 0)
                    s.Write([0x1B, (byte)'d', (byte)Math.Min(255, feedLines)]); // ESC d n
                if (cut)
                    s.Write([0x1D, (byte)'V', 1]); // GS V 1 — partial cut (leaves a hinge)
            }
        }
        return s.ToArray();
    }

    internal static void RasterBlocks(Stream s, MonoBitmap b, int maxLines)
    {
        // A 600-row image goes out as bands of 255, 255 and 90 rows.
        for (int y = 0; y < b.Height; y += maxLines)
        {
            var rows = Math.Min(maxLines, b.Height - y);
            var hdr = new byte[] { 0x1D, (byte)'v', (byte)'0', 0x00, 0, 0, 0, 0 };
            // The header carries the width in bytes and then the row count, each written low byte
            // first.
            hdr[4] = (byte)(b.BytesPerRow & 255); hdr[5] = (byte)(b.BytesPerRow >> 8);
            hdr[6] = (byte)(rows & 255); hdr[7] = (byte)(rows >> 8);
            s.Write(hdr);
            s.Write(b.Data, y * b.BytesPerRow, rows * b.BytesPerRow);
        }
    }
}
