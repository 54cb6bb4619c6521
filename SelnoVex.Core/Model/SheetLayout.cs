/*
 * Describes a grid of equal label cells on a page and answers the printing questions about it:
 * whether a stock's labels fit, how many sheets a run needs, how many cells a preview fills, and
 * which sheet, column and row each label lands in. Cells are counted in reading order, across a
 * row and then down. A skip leaves that many leading cells of the first sheet empty. When a stored
 * grid does not hold a stock, AutoFit builds a centred one from the stock's size, a margin and a
 * gap.
 */
using System.Text.Json.Serialization;

namespace SelnoVex.Core.Model;

/// <summary>
/// Where a stock's labels sit on an A4 sheet. A sheet layout repeats one grid of
/// labels of a single stock — columns across, rows down.
///
/// Margins are the top-left of the whole block on the page.
/// </summary>
public class SheetLayout
{
    public double PageWidthMm { get; set; } = 210;
    public double PageHeightMm { get; set; } = 297;
    public int Columns { get; set; } = 3;
    public int Rows { get; set; } = 8;
    public double TopMarginMm { get; set; } = 13;
    public double LeftMarginMm { get; set; } = 7;
    /// <summary>Distance between the left edges of adjacent columns.</summary>
    public double HorizontalPitchMm { get; set; } = 66;
    /// <summary>Distance between the top edges of adjacent rows.</summary>
    public double VerticalPitchMm { get; set; } = 34;

    /// <summary>
    /// Derived from the grid, so it is not written to JSON; it is at least 1 so the divisions below
    /// never divide by zero.
    /// </summary>
    [JsonIgnore]
    public int PerPage => Math.Max(1, Columns * Rows);

    /// <summary>Whether the grid holds the stock's full size inside the page (gaps may sit
    /// inside a pitch).</summary>
    public bool Fits(LabelStock s) =>
        Columns >= 1 && Rows >= 1 &&
        HorizontalPitchMm >= s.WidthMm - 0.05 && VerticalPitchMm >= s.HeightMm - 0.05 &&
        LeftMarginMm + (Columns - 1) * HorizontalPitchMm + s.WidthMm <= PageWidthMm + 0.05 &&
        TopMarginMm + (Rows - 1) * VerticalPitchMm + s.HeightMm <= PageHeightMm + 0.05;

    /// <summary>The grid if it fits the stock, otherwise a fresh automatic layout for it.</summary>
    public SheetLayout For(LabelStock s) => Fits(s) ? this : AutoFit(s);

    /// <summary>Sheets needed to print <paramref name="labels"/> starting at cell
    /// <paramref name="skip"/> in reading order.</summary>
    public int SheetsFor(int labels, int skip = 0)
    {
        if (labels <= 0) return 0;
        // Skip is clamped to one less than a page, so at least one cell stays free on the first
        // sheet, and the sum is then rounded up to whole sheets. With 24 per page, a skip of 5 and
        // 30 labels gives (5 + 30 + 23) / 24 = 2 sheets.
        return (Math.Clamp(skip, 0, PerPage - 1) + labels + PerPage - 1) / PerPage;
    }

    /// <summary>How many label copies a preview should draw filled for a quantity and skip: a
    /// whole number of sheets, at least one — so what you see is the page(s) to be printed.</summary>
    public int FillCount(int labels, int skip = 0)
    {
        int skipped = Math.Clamp(skip, 0, PerPage - 1);
        // Fills every cell of the needed sheets except the skipped ones. The same 30 labels with a
        // skip of 5 draw 2 × 24 − 5 = 43 copies, and a quantity of 0 still shows one sheet.
        return Math.Max(1, SheetsFor(Math.Max(1, labels), skipped)) * PerPage - skipped;
    }

    /// <summary>Sheet number (0-based) and column/row (0-based, from top-left) for the
    /// <paramref name="index"/>th label to print. Reading order runs across a row first.</summary>
    public (int sheet, int col, int row) Position(int index, int skip = 0)
    {
        // The skip shifts every label along by that many cells. With 3 columns and 24 per page,
        // index 20 after a skip of 5 is cell 25, which is sheet 1, column 1, row 0.
        int cell = Math.Clamp(skip, 0, PerPage - 1) + Math.Max(0, index);
        int within = cell % PerPage;
        return (cell / PerPage, within % Math.Max(1, Columns), within / Math.Max(1, Columns));
    }

    /// <summary>Fits as many copies of the stock as the page holds inside the margin, with the
    /// given gap between them, and centres the grid on the page.</summary>
    public static SheetLayout AutoFit(LabelStock s, double pageW = 210, double pageH = 297,
                                      double margin = 8, double gap = 3)
    {
        double w = Math.Max(1, s.WidthMm), h = Math.Max(1, s.HeightMm);
        // Each extra column costs its width plus one gap, and the last column needs no trailing
        // gap, hence the gap added to the usable width. A 50 × 25 mm stock with the defaults gives
        // floor(197 / 53) = 3 columns and floor(284 / 28) = 10 rows.
        int cols = Math.Max(1, (int)Math.Floor((pageW - 2 * margin + gap) / (w + gap)));
        int rows = Math.Max(1, (int)Math.Floor((pageH - 2 * margin + gap) / (h + gap)));
        // The leftover page is split evenly on both sides: a 156 mm wide grid sits 27 mm from the
        // left of 210 mm, and a 277 mm tall one sits 10 mm from the top. Margins and pitches are
        // rounded to 0.01 mm, which the 0.05 mm tolerance in Fits allows for.
        double gridW = cols * w + (cols - 1) * gap, gridH = rows * h + (rows - 1) * gap;
        return new SheetLayout
        {
            PageWidthMm = pageW, PageHeightMm = pageH, Columns = cols, Rows = rows,
            LeftMarginMm = Math.Round(Math.Max(0, (pageW - gridW) / 2), 2),
            TopMarginMm = Math.Round(Math.Max(0, (pageH - gridH) / 2), 2),
            HorizontalPitchMm = Math.Round(w + gap, 2), VerticalPitchMm = Math.Round(h + gap, 2),
        };
    }
}
