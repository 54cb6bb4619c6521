/*
 * Turns a rectangle and a row and column count into table elements that share one generated group
 * id. Elements are added back to front: an optional shaded header band, the outer border, the
 * inner rules centred on the cell boundaries, and then one wrapping, shrinking text field per
 * cell, inset inside those rules.
 */
namespace SelnoVex.Core.Model;

/// <summary>
/// Builds a bordered, grid-aligned table of elements from a row/column count.
/// A frame plus shared vertical and horizontal rules inside it; cells are text
/// fields, all in one group.
/// </summary>
public static class TableBuilder
{
    public sealed record Options(
        int Rows, int Columns,
        bool Header = true,        // first row is emphasised
        bool HeaderShaded = false,
        double LineMm = 0.3,
        double FontPt = 8)
    {
        /// <summary>Optional pre-filled text [row][col].</summary>
        public string[][]? Cells { get; init; }
    }

    /// <summary>Elements cover the rectangle at <paramref name="x"/>, <paramref name="y"/> of size
    /// <paramref name="w"/>×<paramref name="h"/> exactly on the mm grid.</summary>
    public static List<LabelElement> Build(double x, double y, double w, double h, Options o)
    {
        // Counts and line width are clamped so a bad option still yields a usable table: 1 to 30
        // rows, 1 to 12 columns and a 0.1 to 3 mm rule.
        int rows = Math.Clamp(o.Rows, 1, 30), cols = Math.Clamp(o.Columns, 1, 12);
        double line = Math.Clamp(o.LineMm, 0.1, 3);
        // Eight hex characters of a new GUID give each table its own group.
        string group = "table-" + Guid.NewGuid().ToString("N")[..8];
        var list = new List<LabelElement>();
        double rh = h / rows, cw = w / cols;

        if (o.Header && o.HeaderShaded)  // grey band behind the first row, under the rules
            list.Add(new ShapeElement { Name = "Table header", Shape = ShapeKind.Rectangle, Filled = true,
                X = x, Y = y, W = w, H = rh, StrokeMm = line, GroupId = group });
        list.Add(new ShapeElement { Name = "Table border", Shape = ShapeKind.Rectangle, X = x, Y = y,
            W = w, H = h, StrokeMm = line, GroupId = group });
        // Each rule is a filled bar one line thick, centred on its boundary by starting half a
        // line before it. Only the rule under a header row is named "Header line".
        for (int i = 1; i < rows; i++)   // horizontal rules, outline excluded
            list.Add(Bar(x, y + i * rh - line / 2, w, line, group, o.Header && i == 1 ? "Header line" : "Row line"));
        for (int j = 1; j < cols; j++)   // vertical rules, outline excluded
            list.Add(Bar(x + j * cw - line / 2, y, line, h, group, "Column line"));

        // The side inset is 12% of the cell's smaller side, capped at 0.8 mm. A 60 × 20 mm table
        // of 4 rows and 3 columns has 20 × 5 mm cells and a 0.6 mm inset.
        double gapX = Math.Min(0.8, Math.Min(cw, rh) * 0.12);
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                bool head = o.Header && r == 0;
                // Cells may be ragged or have missing rows. Any gap falls back to "Heading n" in a
                // header row and "Text" elsewhere.
                var text = o.Cells is not null && r < o.Cells.Length && o.Cells[r] is not null && c < o.Cells[r].Length
                    ? o.Cells[r][c] : null;
                // Each text box clears half a rule on every side, plus the inset on the left and
                // right. With a 0.3 mm line, the cell above is 20 − 1.2 − 0.3 = 18.5 mm wide and
                // 4.7 mm tall, and sizes never drop below 1 mm. Header text is inverted only when
                // it sits on the shaded band.
                list.Add(new TextElement
                {
                    Name = $"Cell {r + 1},{c + 1}", Text = text ?? (head ? $"Heading {c + 1}" : "Text"),
                    X = x + c * cw + gapX + line / 2, Y = y + r * rh + line / 2,
                    W = Math.Max(1, cw - 2 * gapX - line), H = Math.Max(1, rh - line),
                    FontSizePt = o.FontPt, Bold = head, Inverse = head && o.HeaderShaded,
                    Fit = TextFit.WrapAndShrink, Align = c == 0 ? TextAlign.Left : TextAlign.Center,
                    VAlign = VerticalAlign.Middle, GroupId = group,
                });
            }
        return list;
    }

    /// <summary>
    /// Rules are filled rectangles, so the line thickness is the bar's width or height rather than
    /// its stroke.
    /// </summary>
    static ShapeElement Bar(double x, double y, double w, double h, string group, string name) =>
        new() { Name = name, Shape = ShapeKind.Rectangle, Filled = true, X = x, Y = y, W = w, H = h,
                StrokeMm = 0.1, GroupId = group };
}
