/*
 * Draws a calibration pattern the size of the label stock into a MonoBitmap. The pattern has
 * millimetre ticks on all four edges, numbered every ten millimetres, plus an inset rectangle and
 * a centre cross. Build converts millimetres to dots through PrinterEncoders.MmToDots for the
 * bitmap size and through its local D helper for everything drawn. It writes the numbers with
 * DrawNumber, whose spacing NumberWidth mirrors: each digit takes three cells plus a one-cell gap
 * in the 3×5 Font table.
 */
using System;
using System.Collections.Generic;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Printing;

/// <summary>
/// A printed alignment sticker.
///
/// It is printed for measurement, not for anyone to read when the job is right.
/// It carries its own positions: a millimetre graduation along every edge, an
/// inset square and a cross at the centre, so a print that sits off shows
/// exactly which edges landed where.
/// </summary>
public static class AlignmentLabel
{
    /// <summary>
    /// Draws a number, three cells by five per digit, into <paramref name="b"/>.
    /// </summary>
    /// <param name="b">The sticker its digits are written onto.</param>
    /// <param name="value">The number to draw.</param>
    /// <param name="x">Left edge of its first digit.</param>
    /// <param name="y">Top edge.</param>
    /// <param name="scale">Dots per cell.</param>
    public static void DrawNumber(MonoBitmap b, int value, int x, int y, int scale)
    {
        // Only characters found in Font are drawn. Any other character is skipped by the continue
        // below and takes no space, because the skip also bypasses the advance.
        var text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        for (var c = 0; c < text.Length; c++)
        {
            if (!Font.TryGetValue(text[c], out var rows))
            {
                continue;
            }
            for (var row = 0; row < 5; row++)
            {
                for (var col = 0; col < 3; col++)
                {
                    if (rows[row][col] == '#')
                    {
                        // Each '#' cell becomes a filled square of scale by scale dots, and
                        // FillRect clips any part that falls off the bitmap.
                        b.FillRect(x + col * scale, y + row * scale, scale, scale);
                    }
                }
            }
            // The pen advances four cells per digit, three for the glyph and one for the gap. At
            // scale 2, the digits of 10 start at x and x+8, which matches NumberWidth's 2*4*2-2 =
            // 14 dots.
            x += 4 * scale;
        }
    }

    /// <summary>
    /// The width a number needs, at that scale.
    /// </summary>
    /// <param name="value">The number.</param>
    /// <param name="scale">Dots per cell.</param>
    public static int NumberWidth(int value, int scale) =>
        value.ToString(System.Globalization.CultureInfo.InvariantCulture).Length * 4 * scale - scale;

    /// <summary>
    /// Builds the sticker itself.
    /// </summary>
    /// <param name="stock">The size it is printed on - the sticker is the same size as the label it calibrates.</param>
    /// <param name="dpi">Dots per inch.</param>
    public static MonoBitmap Build(LabelStock stock, int dpi)
    {
        // There is a floor of 8 dots in each direction, so even a zero-sized stock gives a valid
        // bitmap; the MonoBitmap constructor throws on a size of zero.
        var W = Math.Max(8, PrinterEncoders.MmToDots(stock.WidthMm, dpi));
        var H = Math.Max(8, PrinterEncoders.MmToDots(stock.HeightMm, dpi));
        var b = new MonoBitmap(W, H);

        // This is dots per millimetre, for example 203/25.4 ≈ 7.99.
        var mm = dpi / 25.4;
        // The line is one dot thick at 203 or 300 dpi, because 300/203 ≈ 1.48 rounds to 1, and
        // three dots at 600 dpi, because 600/203 ≈ 2.96 rounds to 3.
        var line = Math.Max(1, (int)Math.Round(dpi / 203d));        // a drawing's line, not a millimetre's
        // At 203 dpi, 0.3*7.99 ≈ 2.4 rounds to 2 dots per cell. At 300 dpi, 0.3*11.81 ≈ 3.5 rounds
        // to 4.
        var scale = Math.Max(2, (int)Math.Round(0.3 * mm));         // about 0.3 mm per digit cell, never under 2 dots

        int D(double v) => (int)Math.Round(v * mm);

        // A short tick every millimetre, a longer one every five, longer again
        // every ten and numbered, on both opposite edges.
        void Ticks(int lengthMm, bool horizontal, bool fromFar)
        {
            // The loop includes lengthMm, so the last whole millimetre also gets a tick. The
            // clamps below pull that tick back onto the bitmap when it lands on or past the edge.
            for (var i = 0; i <= lengthMm; i++)
            {
                // Ticks are 3 mm long every ten millimetres, 2 mm every five, and 1 mm otherwise.
                var len = i % 10 == 0 ? D(3) : (i % 5 == 0 ? D(2) : D(1));
                var at = D(i);

                if (horizontal)
                {
                    var x = fromFar ? (W - 1 - at) : at;
                    // Each horizontal tick is drawn twice, once hanging from the top edge and once
                    // rising from the bottom edge.
                    b.FillRect(Math.Clamp(x, 0, W - line), 0, line, len);
                    b.FillRect(Math.Clamp(x, 0, W - line), H - len, line, len);

                    // Labels start at 10, since 0 is drawn separately. A label is left out when
                    // its tick lies within 8 mm (two D(4)) of the far edge, so it cannot run off
                    // the label. Build only ever passes fromFar false.
                    if (i % 10 == 0 && i > 0 && !fromFar && at + D(4) < W - D(4))
                    {
                        // The number is centred on its tick and set 3.6 mm down, just below the 3
                        // mm long tick.
                        DrawNumber(b, i, x - NumberWidth(i, scale) / 2, D(3.6), scale);
                    }
                }
                else
                {
                    var y = fromFar ? (H - 1 - at) : at;
                    b.FillRect(0, Math.Clamp(y, 0, H - line), len, line);
                    b.FillRect(W - len, Math.Clamp(y, 0, H - line), len, line);

                    if (i % 10 == 0 && i > 0 && !fromFar && at + D(4) < H - D(4))
                    {
                        // The number is set 3.6 mm in from the left edge and centred on its tick
                        // vertically, since half of a five-cell-high digit is 5*scale/2.
                        DrawNumber(b, i, D(3.6), y - 5 * scale / 2, scale);
                    }
                }
            }
        }

        // Flooring keeps the ticks to whole millimetres, so a 38.1 mm height gives ticks 0 to 38.
        var wMm = (int)Math.Floor(stock.WidthMm);
        var hMm = (int)Math.Floor(stock.HeightMm);

        Ticks(wMm, horizontal: true, fromFar: false);
        Ticks(hMm, horizontal: false, fromFar: false);
        // The tick loops skip labelling 0, so a single 0 is drawn near the top-left corner.
        DrawNumber(b, 0, D(1.3), D(1.3), scale);

        // An inset square, 7.5 mm in from every edge, or a quarter of the
        // label where that is less.
        var border = D(7.5);
        // At 203 dpi the border is D(7.5) = 60 dots. The quarter-size limit keeps the rectangle
        // from collapsing or crossing itself on small labels.
        var ix = Math.Min(border, W / 4);
        var iy = Math.Min(border, H / 4);
        // The four bars are the top, bottom, left and right sides, each two line widths thick and
        // drawn inside the inset.
        b.FillRect(ix, iy, W - 2 * ix, line * 2);
        b.FillRect(ix, H - iy - line * 2, W - 2 * ix, line * 2);
        b.FillRect(ix, iy, line * 2, H - 2 * iy);
        b.FillRect(W - ix - line * 2, iy, line * 2, H - 2 * iy);

        // And a cross at the centre.
        var cx = W / 2;
        var cy = H / 2;
        // Each arm is 5 mm or a sixth of the shorter side, whichever is less. On a bitmap 120 dots
        // tall, for example, the arm is at most 20 dots.
        var arm = Math.Min(D(5), Math.Min(W, H) / 6);
        b.FillRect(cx - arm, cy - line, 2 * arm, line * 2);
        b.FillRect(cx - line, cy - arm, line * 2, 2 * arm);

        return b;
    }

    // Three by five cells to the digit, like a calculator's.
    private static readonly Dictionary<char, string[]> Font = new()
    {
        ['0'] = new[] { "###", "#.#", "#.#", "#.#", "###" },
        ['1'] = new[] { ".#.", "##.", ".#.", ".#.", "###" },
        ['2'] = new[] { "###", "..#", "###", "#..", "###" },
        ['3'] = new[] { "###", "..#", ".##", "..#", "###" },
        ['4'] = new[] { "#.#", "#.#", "###", "..#", "..#" },
        ['5'] = new[] { "###", "#..", "###", "..#", "###" },
        ['6'] = new[] { "###", "#..", "###", "#.#", "###" },
        ['7'] = new[] { "###", "..#", ".#.", ".#.", ".#." },
        ['8'] = new[] { "###", "#.#", "###", "#.#", "###" },
        ['9'] = new[] { "###", "#.#", "###", "..#", "###" },
    };
}
