/*
 * Turns CSV text, or the first worksheet of an Excel workbook, into a DataTableLite: a list of
 * column names plus one case-insensitive name-to-text map per row. It also writes such data back
 * out as CSV. Read picks the reader from the file extension. On the CSV path it detects the
 * encoding, then ParseCsv detects the separator and SplitRecords splits quoted records, while
 * ReadExcel walks the used range cell by cell. Both readers name columns the same way, filling
 * blank headers with "columnN" and appending "_" to case-insensitive duplicates, so every row key
 * is unique. AutoMap then matches those column names to product field keys through Norm.
 */
using System.Globalization;
using System.IO;
using System.Text;
using ClosedXML.Excel;

namespace SelnoVex.Core.Data;

/// <summary>
/// Reads spreadsheets that arrive as ROWS, not labels - supplier
/// price-change lists, shop exports, scale-code tables - and writes
/// them back out. CSV is always supported (a scale export or a POS
/// report saved as CSV needs nothing else); .xlsx / .xlsm go through
/// the bundled ClosedXML reader - no Excel or OpenOffice needed.
/// </summary>
public sealed class DataTableLite
{
    /// <summary>Column names exactly as they appear in the file's header row.</summary>
    public List<string> Columns { get; } = new();
    /// <summary>Each row as an insertion-ordered map, all values text.</summary>
    public List<Dictionary<string, string>> Rows { get; } = new();
}

public static class TableReader
{
    /// <summary>Read any supported format by extension. Throws on
    /// something it can't read at all - the caller shows the message.</summary>
    public static DataTableLite Read(string path)
    {
        string ext = Path.GetExtension(path).ToLowerInvariant();
        // Any other extension, including none, is treated as CSV; the file is read twice, once as
        // bytes to choose the encoding and once as text.
        return ext is ".xlsx" or ".xlsm" ? ReadExcel(path)
             : ParseCsv(File.ReadAllText(path, DetectEncoding(path)));
    }

    // ===== CSV ============================================================

    // UTF-8 file read as Latin-1 turns every "é" into mojibake - and
    // products do have é, ñ, ü. Try UTF-8 first (strict, so it fails
    // loudly on real Latin-1 bytes), fall back to Latin-1.
    private static Encoding DetectEncoding(string path)
    {
        var bytes = File.ReadAllBytes(path);
        try
        {
            // The second constructor argument makes invalid bytes throw instead of being replaced,
            // which is what triggers the Latin-1 fallback; the decoded string itself is discarded.
            new UTF8Encoding(false, true).GetString(bytes);
            return Encoding.UTF8;
        }
        catch { return Encoding.Latin1; }
    }

    /// <summary>Parse CSV text: RFC-style quoting (quoted cells, "" escape,
    /// embedded newlines), auto-detected separator, and a BOM stripped
    /// from the first header - Excel's "CSV UTF-8" writes one.</summary>
    public static DataTableLite ParseCsv(string text)
    {
        var t = new DataTableLite();
        // Empty or whitespace-only text gives a table with no columns and no rows.
        if (string.IsNullOrWhiteSpace(text)) return t;
        char sep = DetectSeparator(text);
        var csvRows = SplitRecords(text, sep);
        if (csvRows.Count == 0) return t;

        var header = csvRows[0];
        for (int i = 0; i < header.Count; i++)
        {
            // Example: headers "Price", "price" and a blank third cell become Price, price_ and
            // column3, because duplicates are compared ignoring case.
            string name = header[i].Trim().TrimStart('\uFEFF');
            if (name.Length == 0) name = "column" + (i + 1);
            while (t.Columns.Contains(name, StringComparer.OrdinalIgnoreCase)) name += "_";
            t.Columns.Add(name);
        }
        foreach (var cells in csvRows.Skip(1))
        {
            // A blank line comes out of SplitRecords as a single empty cell, so this check drops
            // it.
            if (cells.All(string.IsNullOrWhiteSpace)) continue;   // blank line
            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < t.Columns.Count; i++)
                row[t.Columns[i]] = i < cells.Count ? cells[i].Trim() : "";
            t.Rows.Add(row);
        }
        return t;
    }

    private static char DetectSeparator(string text)
    {
        // Only the first line is counted, quote characters and all. Example: "a;b;c,d" has two
        // semicolons and one comma, giving ';'. Tabs must beat both others strictly, and a tie
        // between semicolons and commas falls to ','.
        var head = text.Split('\n')[0];
        int commas = head.Count(c => c == ',');
        int semis = head.Count(c => c == ';');
        int tabs = head.Count(c => c == '\t');
        if (tabs > commas && tabs > semis) return '\t';
        return semis > commas ? ';' : ',';
    }

    /// <summary>Split text into records of cells, honouring quotes -
    /// a separator or newline inside quotes is data, not structure.</summary>
    private static List<List<string>> SplitRecords(string text, char sep)
    {
        var records = new List<List<string>>();
        var cells = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            // Inside quotes every character is data; a doubled quote appends one quote and skips
            // the second, and a single quote ends quoting. Example: "b,""c""" yields the cell
            // b,"c".
            if (quoted)
            {
                if (ch == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                    else quoted = false;
                }
                else cell.Append(ch);
                continue;
            }
            // A quote outside quoting can also open it mid-cell: ab"c,d" reads as the single cell
            // abc,d.
            if (ch == '"') { quoted = true; continue; }
            if (ch == sep) { cells.Add(cell.ToString()); cell.Clear(); continue; }
            if (ch == '\n' || ch == '\r')
            {
                // \r\n counts as one line break, and a lone \r or \n also ends the record.
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                cells.Add(cell.ToString()); cell.Clear();
                records.Add(cells); cells = new List<string>();
                continue;
            }
            cell.Append(ch);
        }
        // Text ending in a newline leaves both empty here, so no extra empty record is added; text
        // without a final newline still gets its last record.
        if (cell.Length > 0 || cells.Count > 0)
        {
            cells.Add(cell.ToString());
            records.Add(cells);
        }
        return records;
    }

    // ===== Excel ==========================================================

    /// <summary>Read the first worksheet of an .xlsx/.xlsm. First used
    /// row is the header; blank trailing/leading space is trimmed.
    /// Cell text comes from the formatted string (what the user sees);
    /// large whole numbers (a long SKU or barcode stored as a number)
    /// are written out digit for digit instead.</summary>
    public static DataTableLite ReadExcel(string path)
    {
        var t = new DataTableLite();
        // FileShare.ReadWrite lets the workbook open even while another process holds it open for
        // writing.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var wb = new XLWorkbook(stream);
        var ws = wb.Worksheets.First();
        // A sheet with no used cells returns an empty table; otherwise the header is the first
        // used row, and columns are numbered from the used range's first column, not from column
        // A.
        var used = ws.RangeUsed();
        if (used == null) return t;

        int rowFirst = used.FirstRow().RowNumber();
        int rowLast = used.LastRow().RowNumber();
        int colFirst = used.FirstColumn().ColumnNumber();
        int colLast = used.LastColumn().ColumnNumber();

        for (int c = colFirst; c <= colLast; c++)
        {
            string name = ws.Cell(rowFirst, c).GetFormattedString().Trim();
            if (name.Length == 0) name = "column" + (c - colFirst + 1);
            while (t.Columns.Contains(name, StringComparer.OrdinalIgnoreCase)) name += "_";
            t.Columns.Add(name);
        }
        for (int r = rowFirst + 1; r <= rowLast; r++)
        {
            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool any = false;
            for (int c = colFirst; c <= colLast; c++)
            {
                var cell = ws.Cell(r, c);
                string s;
                // Example: a whole number 12345678 is written as "12345678" in invariant culture,
                // whatever the cell's display format; 999999 and 12.5 still take the formatted
                // text.
                if (cell.DataType == XLDataType.Number
                    && Math.Abs(cell.GetDouble()) >= 1e6
                    && cell.GetDouble() % 1 == 0)
                    // a long SKU / barcode stored as a number - keep every digit
                    s = cell.GetDouble().ToString("0", CultureInfo.InvariantCulture);
                else
                    s = cell.GetFormattedString().Trim();
                row[t.Columns[c - colFirst]] = s;
                any |= s.Length > 0;
            }
            // Rows whose every cell is empty are skipped, matching ParseCsv's handling of blank
            // lines.
            if (any) t.Rows.Add(row);
        }
        return t;
    }

    /// <summary>Serialise columns + rows as CSV text, quoting where
    /// needed - what every export button writes.</summary>
    public static string ToCsv(IEnumerable<string> columns, IEnumerable<IDictionary<string, string>> rows)
    {
        var cols = columns.ToList();
        var sb = new StringBuilder();
        // AppendLine ends each line with Environment.NewLine. A row that lacks a column, or holds
        // null for it, gets an empty cell.
        sb.AppendLine(string.Join(",", cols.Select(Esc)));
        foreach (var r in rows)
            sb.AppendLine(string.Join(",", cols.Select(c =>
                Esc(r.TryGetValue(c, out var v) ? v ?? "" : ""))));
        return sb.ToString();
    }

    /// <summary>
    /// Quotes only cells containing a comma, quote or line break, and doubles any inner quotes: 5"
    /// pack becomes "5"" pack".
    /// </summary>
    internal static string Esc(string s) =>
        s.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";

    // ===== column mapping =================================================

    /// <summary>Guess which file column holds each product field: exact
    /// name match first, then a synonym list. Result maps product
    /// field key -> file column name; unmatched fields are absent.</summary>
    public static Dictionary<string, string> AutoMap(IEnumerable<string> sourceColumns)
    {
        // Keys are product field names, and each array lists column-name synonyms in order of
        // preference. They are compared after Norm, so "price/kg" and "price kg" both become
        // pricekg, and "£/kg" becomes just kg.
        var synonyms = new Dictionary<string, string[]>
        {
            ["plu"] = new[] { "plu", "plu no", "plu code", "plu number", "scale code", "scale plu" },
            ["sku"] = new[] { "sku", "code", "product code", "item code", "ref", "reference" },
            ["barcode"] = new[] { "barcode", "ean", "ean13", "upc", "gtin", "bar code" },
            ["name"] = new[] { "name", "product", "product name", "description", "item", "title" },
            ["description"] = new[] { "long description", "details", "desc" },
            ["size"] = new[] { "size", "weight", "pack size", "volume" },
            ["price"] = new[] { "price", "sell price", "selling price", "rrp", "retail price", "now price" },
            ["was_price"] = new[] { "was", "was price", "old price", "previous price" },
            ["offer"] = new[] { "offer", "promotion", "promo", "deal", "multibuy" },
            ["unit_qty"] = new[] { "unit qty", "unit quantity", "net weight", "weight g", "grams" },
            ["unit"] = new[] { "unit", "uom", "unit of measure" },
            ["ingredients"] = new[] { "ingredients", "ingredient" },
            ["allergens"] = new[] { "allergens", "allergen", "contains" },
            ["category"] = new[] { "category", "department", "dept", "group" },
            ["supplier"] = new[] { "supplier", "vendor", "brand" },
            ["price_per_kg"] = new[] { "price per kg", "price/kg", "per kg", "kg price", "price kg", "£/kg", "ppk" },
            ["sale_type"] = new[] { "sale type", "sold by", "sell by", "weighed" },
            ["tare_g"] = new[] { "tare", "tare g", "tare grams", "container" },
            ["target_g"] = new[] { "target", "target g", "pack weight", "nominal", "nominal g", "fixed weight" },
            ["max_g"] = new[] { "max g", "maximum", "upper limit" },
            ["piece_g"] = new[] { "piece g", "piece weight", "each weight", "unit weight" },
            ["shelf_life_days"] = new[] { "shelf life", "shelf life days", "life days", "days" },
            ["date_type"] = new[] { "date type", "use by or best before" },
            ["origin"] = new[] { "origin", "country of origin", "country" },
            ["storage"] = new[] { "storage", "keep refrigerated", "storage instructions" },
        };
        var result = new Dictionary<string, string>();
        var cols = sourceColumns.ToList();
        // Columns already claimed are skipped, so no column maps to two fields. Example: with
        // columns Product and Description, name finds no exact match and takes Product from its
        // synonyms, while description takes Description by exact match.
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (field, names) in synonyms)
        {
            // exact (normalised) match first, then synonyms in preference order
            string? best = cols.FirstOrDefault(c => !used.Contains(c) && Norm(c) == Norm(field))
                        ?? names.Select(w => cols.FirstOrDefault(c => !used.Contains(c) && Norm(c) == Norm(w)))
                                .FirstOrDefault(x => x != null);
            if (best != null) { result[field] = best; used.Add(best); }
        }
        return result;
    }

    /// <summary>
    /// Lowercases and keeps only letters and digits, so "PLU No." and "plu no" both become pluno,
    /// and the key was_price matches a "Was Price" column.
    /// </summary>
    private static string Norm(string s) => new string(
        s.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
}
