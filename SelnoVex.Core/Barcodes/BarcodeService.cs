/*
 * Checks, completes and encodes barcode data for each supported symbology. Normalize validates the
 * text, adds missing GTIN check digits and builds the FNC1-separated GS1-128 element string. Check
 * fills the sample row's fields into a template and runs that same Normalize, so the editor
 * reports what printing would produce. Encode normalizes the data, then either builds EAN-13 + 5
 * itself or hands the data to ZXing. It trims the result to a bare module grid and returns a
 * BarcodeResult that holds either the modules with their human-readable line or an error.
 */
using System.Text;
using System.Text.RegularExpressions;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Model;
using ZXing;
using ZXing.Common;
using ZXing.Datamatrix;
using ZXing.Datamatrix.Encoder;
using ZXing.QrCode.Internal;

namespace SelnoVex.Core.Barcodes;

/// <summary>
/// Output of Encode: a grid of dark (true) and light modules, one row for linear symbols, plus the
/// human-readable line, or an Error with an empty grid.
/// </summary>
public sealed class BarcodeResult
{
    public bool[][] Modules { get; init; } = Array.Empty<bool[]>();
    /// <summary>
    /// Width is taken from the first row, so all rows are expected to be the same length; an empty
    /// grid reports 0 by 0.
    /// </summary>
    public int Columns => Modules.Length == 0 ? 0 : Modules[0].Length;
    public int Rows => Modules.Length;
    public string HumanText { get; init; } = "";
    public bool Is2D { get; init; }            // square cells vs narrow bars
    public bool Stacked { get; init; }         // PDF417
    public string? Error { get; init; }
    public bool Ok => Error == null;
}

/// <summary>Barcode generation. All symbologies are encoded as module matrices - no barcode
/// font needed.</summary>
public static class BarcodeService
{
    // `{name}` or `{name format}`; half-typed input like `{bar` does not match.
    private static readonly Regex FieldToken = new(@"\{([A-Za-z_][A-Za-z0-9_]*)[^{}]*\}", RegexOptions.Compiled);

    /// <summary>
    /// PDF417 counts as 2-D here even though it is made of stacked rows; BarcodeResult.Stacked
    /// marks it apart.
    /// </summary>
    public static bool IsTwoDimensional(Symbology s) => s is Symbology.QRCode or Symbology.DataMatrix or Symbology.PDF417;

    // placeholders that are not columns of the data row
    private static readonly HashSet<string> BuiltIn = new(StringComparer.OrdinalIgnoreCase)
        { "counter", "today", "now", "unitprice" };

    /// <summary>
    /// Add-on digit patterns indexed by digit value; AddOn5Modules uses this table or AddOnG for
    /// each digit.
    /// </summary>
    private static readonly string[] AddOnL =
        { "0001101", "0011001", "0010011", "0111101", "0100011", "0110001", "0101111", "0111011", "0110111", "0001011" };

    private static readonly string[] AddOnG =
        { "0100111", "0110011", "0011011", "0100001", "0011101", "0111001", "0000101", "0010001", "0001001", "0010111" };

    /// <summary>
    /// Indexed by the add-on checksum 0-9; each letter chooses AddOnL or AddOnG for one of the five
    /// digits.
    /// </summary>
    private static readonly string[] AddOn5Parity =
        { "GGLLL", "GLGLL", "GLLGL", "GLLLG", "LGGLL", "LLGGL", "LLLGG", "LGLGL", "LGLLG", "LLGLG" };

    /// <summary>
    /// Weights 3,1,3,... from the rightmost digit. E.g. "400638133393" sums to 89, so the check
    /// digit is (10 - 9) % 10 = 1. A sum ending in 0 gives 0, not 10.
    /// </summary>
    public static int Gs1CheckDigit(string digits)
    {
        int sum = 0;
        for (int i = 0; i < digits.Length; i++)
        {
            int d = digits[digits.Length - 1 - i] - '0';
            sum += d * ((i % 2 == 0) ? 3 : 1);
        }
        return (10 - sum % 10) % 10;
    }

    /// <summary>Validates data and completes GTIN check digits. Returns data to encode.</summary>
    public static (string? data, string? error) Normalize(Symbology s, string data)
    {
        // Null and surrounding spaces count as no data.
        data = (data ?? "").Trim();
        if (data.Length == 0) return (null, "No barcode data");
        switch (s)
        {
            case Symbology.EAN13:
                return Gtin(data, 13, "EAN-13");
            case Symbology.EAN13_AddOn5:
            {
                // "0212040006786 01234", 13 digits of product code then 5 add-on digits
                var m = Regex.Match(data.Replace(" ", "|").Replace("+", "|"), @"^(\d{12,13})\|+([0-9]{5})$");
                if (!m.Success)
                    return (null, "EAN-13 + 5 needs the 13-digit code, a space and 5 add-on digits, e.g. 0212040006786 01234");
                var (d, err) = Gtin(m.Groups[1].Value, 13, "EAN-13");
                if (err != null) return (null, err);
                return (d + " " + m.Groups[2].Value, null);
            }
            case Symbology.EAN8:
                return Gtin(data, 8, "EAN-8");
            case Symbology.UPCA:
                return Gtin(data, 12, "UPC-A");
            case Symbology.ITF14:
                return Gtin(data, 14, "ITF-14");
            case Symbology.Code39:
                // Upper-cased first, so lowercase input passes and is encoded as capitals.
                data = data.ToUpperInvariant();
                if (!System.Text.RegularExpressions.Regex.IsMatch(data, @"^[0-9A-Z\-\. \$/\+%]+$"))
                    return (null, "Code 39 allows 0-9, A-Z, space and - . $ / + %");
                return (data, null);
            case Symbology.Code128:
                // Rejects any character at or above 128, e.g. é or ñ.
                if (!data.All(c => c < 128)) return (null, "Code 128 allows plain ASCII characters only");
                return (data, null);
            case Symbology.GS1_128:
                return Gs1Element(data);
            // QR code, Data Matrix and PDF417 pass through unchanged; ZXing reports any content it
            // cannot encode.
            default:
                return (data, null);
        }
    }

    public static string DisplayName(Symbology s) => s switch
    {
        Symbology.EAN13 => "EAN-13",
        Symbology.EAN13_AddOn5 => "EAN-13 + 5",
        Symbology.EAN8 => "EAN-8",
        Symbology.UPCA => "UPC-A",
        Symbology.ITF14 => "ITF-14",
        Symbology.GS1_128 => "GS1-128",
        Symbology.Code39 => "Code 39",
        Symbology.Code128 => "Code 128",
        Symbology.QRCode => "QR code",
        Symbology.DataMatrix => "Data Matrix",
        Symbology.PDF417 => "PDF417",
        _ => s.ToString(),
    };

    /// <summary>Does this barcode encode the way the printer will? Substitutes the sample row the
    /// user is editing, then reuses <see cref="Normalize"/> - so the answer is the same one
    /// printing gives, not a second opinion about GS1 syntax.</summary>
    public static (bool ok, string message) Check(Symbology s, string data, IReadOnlyDictionary<string, string>? row)
    {
        data = data ?? "";
        if (data.Trim().Length == 0)
            return (false, "Empty: type a number, or pick a field such as Product barcode {barcode}.");

        // built-in placeholders such as {counter} and {today} are not columns
        var fields = FieldToken.Matches(data).Select(m => m.Groups[1].Value)
            .Where(f => !BuiltIn.Contains(f)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var named = string.Join(", ", fields.Select(FieldCatalog.NameOf));

        // No row to ask means no opinion.
        bool asking = row is { Count: > 0 };
        // With field tokens but no sample row, success is reported without filling; literal data
        // with no tokens still goes on to be checked.
        if (fields.Count > 0 && !asking) return (true, "Filled in when printing from: " + named + ".");

        // Trimming means a row whose fields are blank gives the empty-barcode message below.
        var filled = FieldEngine.Fill(data, FieldContext.For(row, 1, false)).Trim();
        if (filled.Length == 0)
            return (false, "The sample row has no " + named + ", so this barcode would be empty.");

        // out_ is non-null whenever err is null, which the ! below relies on.
        var (out_, err) = Normalize(s, filled);
        var prefix = fields.Count > 0 ? "With the sample data: " : "";
        if (err != null) return (false, prefix + err + ".");

        // GS1-128 keeps the row's bracketed text as its human line, so show that rather than
        // the element string
        var shown = s == Symbology.GS1_128 ? filled : out_;
        // Spaces are removed before comparing, so "4006381 33393" (12 digits) becoming
        // 4006381333931 reports a check digit added, while a full 13-digit entry does not.
        var suffix = (s is Symbology.EAN13 or Symbology.EAN8 or Symbology.UPCA or Symbology.ITF14)
            && out_!.Length > filled.Replace(" ", "").Length ? " (check digit added)" : "";
        return (true, $"✓ {prefix}{DisplayName(s)} {shown}{suffix}");
    }

    private static (string? data, string? error) Gtin(string data, int len, string name)
    {
        // Spaces are dropped first so grouped entry is accepted. With len 13, 12 digits get a
        // check digit appended, 13 digits must already end in the right one, and any other count
        // is an error.
        data = data.Replace(" ", "");
        if (!System.Text.RegularExpressions.Regex.IsMatch(data, @"^[0-9]+$"))
            return (null, name + " needs digits only");
        if (data.Length == len - 1)
            return (data + Gs1CheckDigit(data), null);
        if (data.Length != len)
            return (null, $"{name} needs {len - 1} or {len} digits");
        // data[..^1] leaves out the last digit; e.g. for 4006381333932 the computed check is 1, so
        // the message says it should be 1.
        int check = Gs1CheckDigit(data[..^1]);
        if (data[^1] - '0' != check)
            return (null, $"{name} check digit should be {check}");
        return (data, null);
    }

    /// <summary>
    /// Data length of application identifiers with a fixed length. Null means variable length,
    /// which makes Gs1Element add an FNC1 after the value unless it is last. E.g. "17" gives 6,
    /// "3103" gives 6, "410" gives 13 and "10" gives null.
    /// </summary>
    private static int? FixedAiLength(string ai)
    {
        if (ai == "00") return 18;
        if (ai == "01" || ai == "02") return 14;
        if (ai.Length == 2 && ai[0] == '1' && ai[1] is >= '1' and <= '7') return 6;   // dates
        if (ai == "20") return 2;
        if (ai.Length == 4 && ai[0] == '3' && ai[1] is >= '1' and <= '6') return 6;   // measurements
        if (ai.Length == 3 && ai.StartsWith("41")) return 13;                          // 41x
        return null;
    }

    // "(01)05012345678900(17)360131(10)ABC123" -> ñ01050123456789001736013110ABC123
    // ñ (U+00F1) is ZXing's FNC1 marker in Code 128 data.
    private static (string? data, string? error) Gs1Element(string data)
    {
        // Each match is a bracketed 2-4 digit AI plus the text up to the next bracket; text
        // outside any bracket pair is ignored.
        var matches = Regex.Matches(data, @"\((\d{2,4})\)([^()]*)");
        if (matches.Count == 0)
            return (null, "GS1-128 data needs application identifiers in brackets, e.g. (01)05012345678900");
        var sb = new StringBuilder();
        // The leading FNC1 is what marks the symbol as GS1-128 rather than plain Code 128.
        sb.Append('ñ');
        for (int i = 0; i < matches.Count; i++)
        {
            var ai = matches[i].Groups[1].Value;
            var val = matches[i].Groups[2].Value.Trim();
            var fixedLen = FixedAiLength(ai);
            // A 13-character GTIN gets its check digit before the length test, so
            // (01)0501234567890 is accepted as 05012345678900.
            if ((ai == "01" || ai == "02") && val.Length == 13) val += Gs1CheckDigit(val); // GTIN-14
            if (fixedLen != null && val.Length != fixedLen)
                return (null, $"AI ({ai}) needs {fixedLen} characters");
            sb.Append(ai).Append(val);
            // A variable-length value needs a following FNC1 to mark its end, e.g.
            // (10)ABC(17)360131 becomes ñ10ABCñ17360131; fixed-length values and the last value
            // get none.
            if (fixedLen == null && i < matches.Count - 1) sb.Append('ñ');
        }
        return (sb.ToString(), null);
    }

    /// <summary>Module pattern of a 5-digit add-on: start guard, then each digit in L or G parity
    /// with "01" separators.</summary>
    public static string AddOn5Modules(string five)
    {
        // Expects exactly five digits, as Normalize's pattern ensures. E.g. "01234" gives
        // 3*(0+2+4) + 9*(1+3) = 54, so checksum 4 and parity LGGLL.
        int[] d = five.Select(c => c - '0').ToArray();
        int v = (3 * (d[0] + d[2] + d[4]) + 9 * (d[1] + d[3])) % 10;
        string parity = AddOn5Parity[v];
        // The result is 4 guard modules, five 7-module digits and four 2-module separators: 47
        // modules in all.
        var sb = new StringBuilder("1011");
        for (int i = 0; i < 5; i++)
        {
            if (i > 0) sb.Append("01");
            sb.Append(parity[i] == 'G' ? AddOnG[d[i]] : AddOnL[d[i]]);
        }
        return sb.ToString();
    }

    public static BarcodeResult Encode(Symbology s, string data)
    {
        // Encode normalizes on its own, so raw data with a missing check digit is completed here
        // too.
        var (norm, err) = Normalize(s, data);
        if (err != null) return new BarcodeResult { Error = err };

        if (s == Symbology.EAN13_AddOn5)
        {
            var parts = norm!.Split(' ');
            // The main part goes through the EAN-13 path again, which re-checks its now complete
            // check digit; a failure there is returned as is.
            var main = Encode(Symbology.EAN13, parts[0]);
            if (!main.Ok) return main;
            var add = AddOn5Modules(parts[1]);
            // one module grid: main EAN-13, a 9-module gap, then the add-on
            var modules = main.Modules[0].Concat(Enumerable.Repeat(false, 9))
                .Concat(add.Select(c => c == '1')).ToArray();
            // Is2D stays false, and the human line separates the two numbers with two spaces.
            return new BarcodeResult { Modules = new[] { modules }, HumanText = parts[0] + "  " + parts[1] };
        }

        try
        {
            var format = s switch
            {
                Symbology.Code128 or Symbology.GS1_128 => BarcodeFormat.CODE_128,
                Symbology.EAN13 => BarcodeFormat.EAN_13,
                Symbology.EAN8 => BarcodeFormat.EAN_8,
                Symbology.UPCA => BarcodeFormat.UPC_A,
                Symbology.Code39 => BarcodeFormat.CODE_39,
                Symbology.ITF14 => BarcodeFormat.ITF,
                Symbology.QRCode => BarcodeFormat.QR_CODE,
                Symbology.DataMatrix => BarcodeFormat.DATA_MATRIX,
                Symbology.PDF417 => BarcodeFormat.PDF_417,
                _ => BarcodeFormat.CODE_128,
            };
            // No margin is requested, and TrimMatrix removes any border that is still left.
            var hints = new Dictionary<EncodeHintType, object> { [EncodeHintType.MARGIN] = 0 };
            if (s == Symbology.QRCode)
            {
                hints[EncodeHintType.ERROR_CORRECTION] = ErrorCorrectionLevel.M;
                hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
            }
            if (s == Symbology.DataMatrix)
                hints[EncodeHintType.DATA_MATRIX_SHAPE] = SymbolShapeHint.FORCE_SQUARE;

            // Width and height are passed as 0; the grid used is whatever TrimMatrix cuts out of
            // the returned matrix.
            var m = new MultiFormatWriter().encode(norm!, format, 0, 0, hints);
            bool is2d = IsTwoDimensional(s);
            var modules = TrimMatrix(m, is2d);
            if (s == Symbology.PDF417) modules = CollapseRepeatedRows(modules);
            // Code 39 shows start/stop asterisks, GS1-128 shows the user's bracketed text rather
            // than the FNC1 string, and the others show the normalized data, including any added
            // check digit.
            var human = s switch
            {
                Symbology.Code39 => "*" + norm + "*",
                Symbology.GS1_128 => data.Trim(),
                _ => norm!,
            };
            return new BarcodeResult { Modules = modules, Is2D = is2d, Stacked = s == Symbology.PDF417, HumanText = human };
        }
        catch (Exception ex)
        {
            // ZXing exceptions, such as content a format rejects, become an Error result instead
            // of propagating.
            return new BarcodeResult { Error = "Cannot encode: " + ex.Message };
        }
    }

    // Neighbouring PDF417 rows can be identical. Drop the duplicates, which carry no information.
    private static bool[][] CollapseRepeatedRows(bool[][] rows)
    {
        var kept = new List<bool[]>();
        foreach (var r in rows)
            if (kept.Count == 0 || !kept[^1].SequenceEqual(r)) kept.Add(r);
        return kept.ToArray();
    }

    // trim the quiet zone - 1D symbols keep a single module row
    private static bool[][] TrimMatrix(ZXing.Common.BitMatrix m, bool is2D)
    {
        // Linear symbols scan only the first row, which gives a one-row grid.
        int w = m.Width, h = is2D ? m.Height : 1;
        int minX = w, maxX = -1, minY = h, maxY = -1;
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                if (m[x, y]) { minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); minY = Math.Min(minY, y); maxY = Math.Max(maxY, y); }
        // A matrix with no dark module gives a single light cell rather than an empty grid.
        if (maxX < 0) return new[] { new bool[1] };
        var rows = new bool[maxY - minY + 1][];
        for (int y = minY; y <= maxY; y++)
        {
            var row = new bool[maxX - minX + 1];
            for (int x = minX; x <= maxX; x++) row[x - minX] = m[x, y];
            rows[y - minY] = row;
        }
        return rows;
    }
}
