/*
 * Translates ZPL printer code into editable label documents. A tokenizer splits the text into a
 * prefix, a command code and a raw argument string. Convert then walks those commands once,
 * keeping field settings in a shared State object until a ^FD, ^FV, ^SN or graphic command turns
 * them into an element measured in millimetres. Each ^XA starts a LabelDocument and each ^XZ
 * finishes it, sizing the stock from ^PW/^LL or from its contents; a ^DF block is kept by name so
 * that a later ^XF in the same file adds a CSV data row to it instead of making a new label.
 * Pictures arrive as ASCII hex, base64 or zlib-compressed base64 and are decoded into one-bit
 * bitmaps, and anything that cannot be represented is gathered into warnings returned with the
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SelnoVex.Core.Barcodes;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Printing;

/// <summary>
/// Brings Zebra ZPL straight into the editor, so a company with a library
/// of printer code does not have to re-create it by hand. Not a simulator:
/// the ZPL is translated once, on screen, into ordinary editable elements,
/// and from then on it is SelnoVex like any other label. Each ^XA…^XZ
/// block becomes one label, so a file of many ticket designs opens as many
/// labels. A named format (^DF) that the file stores is also kept, and a
/// ^XF recall adds one row of data under that design.
/// </summary>
public static class ZplImport
{
    /// <summary>
    /// Invariant culture makes the digits in ZPL parameters parse the same whatever the machine's
    /// locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Points per millimetre, used in AddText to turn a character height in millimetres into a font
    /// size.
    /// </summary>
    private const double PtPerMm = 2.834467120181406;

    /// <summary>
    /// Picks the first of 203, 300 and 600 dpi at which the ^PW width is at most 4.65 inches.
    /// ^PW812 is 812/203 = 4.0 in, so 203; ^PW1200 is 5.9 in at 203 but 4.0 at 300, so 300. Without
    /// ^PW the answer is 203, and widths too large even at 600 also give 600.
    /// </summary>
    public static int GuessDpi(string zpl)
    {
        var m = Regex.Match(zpl ?? "", @"\^PW\s*(\d+)", RegexOptions.IgnoreCase);
        if (!m.Success) return 203;
        int widthDots = int.Parse(m.Groups[1].Value, Inv);
        foreach (var d in new[] { 203, 300, 600 })
            if (widthDots / (double)d <= 4.65) return d;
        return 600;
    }

    // ---- tokenizer: command codes are case-insensitive and the ~ as well
    private sealed class Cmd { public char Prefix; public string Code = ""; public string Args = ""; }

    /// <summary>
    /// Every character that is not ^ or ~ is skipped, so text between commands is dropped. Each
    /// command becomes its prefix, upper-cased code and the raw argument text up to the next
    /// command: "^FO50,60^FDHi^FS" yields FO "50,60", FD "Hi" and FS "".
    /// </summary>
    private static List<Cmd> Tokenize(string zpl)
    {
        var list = new List<Cmd>();
        int i = 0, n = zpl.Length;
        while (i < n)
        {
            char c = zpl[i];
            if (c != '^' && c != '~') { i++; continue; }
            // A lone ^ or ~ at the very end has no code and ends the scan.
            if (i + 1 >= n) break;
            var cmd = new Cmd { Prefix = c };
            char a = char.ToUpperInvariant(zpl[i + 1]);
            int argStart;
            // "^A0N,30" becomes code A with arguments "0N,30", keeping the font letter in front;
            // "^A@N,30,30" falls to the two-letter branch as code A@.
            if (c == '^' && a == 'A' && i + 2 < n && zpl[i + 2] != '@')
            {   // ^A is a two-letter family: ^AN, ^AD or 0-9
                cmd.Code = "A"; argStart = i + 2;
            }
            else
            {
                // Fewer than two characters after the prefix form no complete code, so scanning
                // stops.
                if (i + 2 >= n) break;
                cmd.Code = "" + a + char.ToUpperInvariant(zpl[i + 2]);
                argStart = i + 3;
            }
            int end;
            string code = cmd.Code;
            if (code == "FD" || code == "FV")
            {   // field data may itself contain parameter characters, so it runs to ^FS
                // The ^FS is matched in either case, and any ^ or ~ inside the data stays part of
                // it; without a ^FS the data runs to the end of the input.
                end = IndexOfCmd(zpl, argStart, "FS");
                if (end < 0) end = n;
            }
            else
            {
                end = argStart;
                while (end < n && zpl[end] != '^' && zpl[end] != '~') end++;
            }
            // Arguments stay one string and are split on commas only by the caller, so field data
            // keeps its commas.
            cmd.Args = zpl.Substring(argStart, end - argStart);
            list.Add(cmd);
            // Resuming at end, which is the next ^ or ~ or the ^FS, makes that command the next
            // one read.
            i = end;
        }
        return list;
    }

    /// <summary>
    /// Returns the index of the first ^ followed by both code letters in either case, or -1; the
    /// loop bound keeps s[i + 2] inside the string.
    /// </summary>
    private static int IndexOfCmd(string s, int from, string code)
    {
        for (int i = from; i < s.Length - 2; i++)
            if (s[i] == '^' && char.ToUpperInvariant(s[i + 1]) == code[0] && char.ToUpperInvariant(s[i + 2]) == code[1])
                return i;
        return -1;
    }

    // ---- parameter helpers
    private static string[] Args(string a) => (a ?? "").Split(',');
    /// <summary>
    /// A missing parameter reads as "", so Int and Num return their default: "^FO,60" gives X 0 and
    /// Y 60.
    /// </summary>
    private static string Arg(string[] a, int i) => i < a.Length ? a[i].Trim() : "";
    private static int Int(string[] a, int i, int def)
        => int.TryParse(Arg(a, i), NumberStyles.Integer, Inv, out int v) ? v : def;
    private static double Num(string[] a, int i, double def)
        => double.TryParse(Arg(a, i), NumberStyles.Float, Inv, out double v) ? v : def;

    /// <summary>
    /// Local functions below share doc, st, the per-label sizes and the ^DF/^XF names with this
    /// loop. Commands that draw something before any ^XA open a label themselves. The 100 dpi floor
    /// keeps the dots-to-millimetre factor bounded. Labels come back in file order with the
    /// warnings gathered on the way.
    /// </summary>
    public static ZplImportResult Convert(string zpl, int dpi, string name = "Imported label")
    {
        var result = new ZplImportResult();
        var st = new State { Dpi = Math.Max(100, dpi) };

        LabelDocument? doc = null;
        int pw = 0, ll = 0;
        string? storeAs = null;        // ^DF - keep the format this file defines
        string? recall = null;         // ^XF - print that design again
        // Designs kept under their normalised ^DF name, matched case-insensitively, so later ^XF
        // blocks in the same file can add rows to them.
        var stored = new Dictionary<string, LabelDocument>(StringComparer.OrdinalIgnoreCase);
        // Cleared by NewLabel, so each ^XA…^XZ block contributes at most one data row.
        var fieldDefaults = new Dictionary<int, string>();   // ^FN slot -> last value, for a sample row
        // A set, so a command used many times is reported once.
        var unsupported = new HashSet<string>();
        // Counts labels opened; used only to number their names.
        int formatNo = 0;

        foreach (var cmd in Tokenize(zpl ?? ""))
        {
            var a = Args(cmd.Args);
            switch (cmd.Code)
            {
                case "XA":
                    NewLabel();
                    break;
                case "XZ":
                    EndLabel();
                    break;
                case "PW":
                    pw = Int(a, 0, 0);
                    break;
                case "LL":
                    ll = Int(a, 0, 0);
                    break;
                case "LH":
                    // ^LH moves the origin for every later field, because GraphicPos adds it to
                    // each ^FO or ^FT position.
                    st.HomeX = Int(a, 0, 0); st.HomeY = Int(a, 1, 0);
                    break;
                case "FO":
                    st.X = Int(a, 0, 0); st.Y = Int(a, 1, 0); st.Typeset = false;
                    break;
                case "FT":
                    // ^FT keeps the previous coordinate when a value is missing and marks the
                    // position as a base line, which GraphicPos turns into a top edge by
                    // subtracting the element's height.
                    st.X = Int(a, 0, st.X); st.Y = Int(a, 1, st.Y); st.Typeset = true;
                    break;
                case "FW":
                    st.DefaultOrient = char.ToUpperInvariant(Arg(a, 0).FirstOrDefault('N'));
                    break;
                case "CF":
                    // ^CF sets the font used when no ^A was given in this label; a missing height
                    // keeps the previous one, and a width of 0 makes AddText work from the height.
                    st.CfName = char.ToUpperInvariant(Arg(a, 0).FirstOrDefault('0'));
                    st.CfH = Int(a, 1, st.CfH); st.CfW = Int(a, 2, 0);
                    break;
                case "A":
                    {
                        // ^AN: one letter - the font - then three settings run together
                        string p = cmd.Args;
                        // "^A0N,30,25" arrives as "0N,30,25": font '0', orientation N, height 30,
                        // width 25. A missing or unknown orientation falls back to the ^FW
                        // default, and a missing height falls back to the ^CF height.
                        st.FontName = p.Length > 0 ? char.ToUpperInvariant(p[0]) : '0';
                        var g = Args(p.Length > 1 ? p[1..] : "");
                        string o = Arg(g, 0);
                        st.Orient = o.Length > 0 && "NRIB".Contains(char.ToUpperInvariant(o[0]))
                            ? char.ToUpperInvariant(o[0]) : st.DefaultOrient;
                        st.FontH = Int(g, 1, st.CfH);
                        st.FontW = Int(g, 2, 0);
                        st.FontSet = true;
                        break;
                    }
                case "A@":
                    // ^A@ names a downloaded font; only its orientation and size are used, and the
                    // font is recorded as '@', which AddText never makes bold.
                    st.Orient = char.ToUpperInvariant(Arg(a, 0).FirstOrDefault(st.DefaultOrient));
                    st.FontH = Int(a, 1, st.CfH); st.FontW = Int(a, 2, 0); st.FontName = '@';
                    st.FontSet = true;
                    break;
                case "FB":
                    st.Block = true;
                    st.BlockW = Int(a, 0, 0);
                    // At least one line, so a block never gets zero height.
                    st.BlockLines = Math.Max(1, Int(a, 1, 1));
                    st.BlockSpacing = Int(a, 2, 0);
                    st.BlockAlign = char.ToUpperInvariant(Arg(a, 3).FirstOrDefault('L'));
                    break;
                case "FR":
                    st.Reverse = true;
                    break;
                case "FH":
                    st.HexChar = Arg(a, 0).Length > 0 ? Arg(a, 0)[0] : '_';
                    break;
                case "FN":
                    st.FieldNo = Int(a, 0, 1);
                    break;
                case "SN":
                    // Start value, step, zero-padding when the third parameter begins with Y, and
                    // the digit count of the start value without its sign: "^SN001,1,Y" gives (1,
                    // 1, true, 3).
                    st.Serial = (Int(a, 0, 1), Int(a, 1, 1),
                        Arg(a, 2).StartsWith("Y", StringComparison.OrdinalIgnoreCase),
                        Math.Max(1, Arg(a, 0).TrimStart('-').Length));
                    // ^SN supplies the field's data itself, so the element is made here with empty
                    // text, which AddElement replaces by a counter placeholder.
                    AddElement("");
                    break;
                case "BY":
                    // Module width never drops below 1 dot; ^BY values carry across fields and
                    // labels until changed.
                    st.ModuleW = Math.Max(1, Int(a, 0, st.ModuleW));
                    st.Ratio = Num(a, 1, st.Ratio);
                    st.BarH = Int(a, 2, st.BarH);
                    break;
                // one-dimensional symbologies
                case "BC":   // Code 128
                    // Barcode commands only record what is wanted; the element is made when ^FD or
                    // ^FV brings the data, using the position in effect then. Human-readable text
                    // is shown unless the parameter starts with N, so a missing parameter shows
                    // it.
                    st.Pending = new Barcode(Symbology.Code128, OrientOf(a, st), Int(a, 1, st.BarH),
                        !Arg(a, 2).StartsWith("N", StringComparison.OrdinalIgnoreCase));
                    break;
                case "BE":
                    st.Pending = new Barcode(Symbology.EAN13, OrientOf(a, st), Int(a, 1, st.BarH),
                        !Arg(a, 2).StartsWith("N", StringComparison.OrdinalIgnoreCase));
                    break;
                case "B8":
                    st.Pending = new Barcode(Symbology.EAN8, OrientOf(a, st), Int(a, 1, st.BarH),
                        !Arg(a, 2).StartsWith("N", StringComparison.OrdinalIgnoreCase));
                    break;
                case "BU":   // UPC-A: height, human text, check digit
                    st.Pending = new Barcode(Symbology.UPCA, OrientOf(a, st), Int(a, 1, st.BarH),
                        !Arg(a, 2).StartsWith("N", StringComparison.OrdinalIgnoreCase));
                    break;
                case "B3":   // Code 39: orientation, check digit, height, text
                    // The second ^B3 parameter is the check-digit flag, so height and text sit one
                    // place later than in the other linear codes.
                    st.Pending = new Barcode(Symbology.Code39, OrientOf(a, st), Int(a, 2, st.BarH),
                        !Arg(a, 3).StartsWith("N", StringComparison.OrdinalIgnoreCase));
                    break;
                case "B2":   // Interleaved 2 of 5
                    st.Pending = new Barcode(Symbology.ITF14, OrientOf(a, st), Int(a, 1, st.BarH),
                        !Arg(a, 2).StartsWith("N", StringComparison.OrdinalIgnoreCase));
                    break;
                // two-dimensional symbologies
                case "BQ":   // QR Code: orientation, model, magnification
                    // The third parameter is the magnification, default 2; the "QR" kind makes
                    // AddBarcode strip the mode prefix from the field data.
                    st.Pending = new Barcode(Symbology.QRCode, OrientOf(a, st), 0, false,
                        Math.Max(1, Int(a, 2, 2)), "QR");
                    break;
                case "BX":   // Data Matrix: orientation, height, quality
                    // The second parameter is used as the module size in dots, default 4.
                    st.Pending = new Barcode(Symbology.DataMatrix, OrientOf(a, st), 0, false,
                        Math.Max(1, Int(a, 1, 4)), "");
                    break;
                case "B7":   // PDF417: orientation, height, security, columns, rows, truncate
                    // The second parameter becomes the row height, and the ^BY module width
                    // current at this command becomes the magnification.
                    st.Pending = new Barcode(Symbology.PDF417, OrientOf(a, st), Math.Max(1, Int(a, 1, 10)), false,
                        Magnification: st.ModuleW);
                    break;
                case "FD":
                case "FV":
                    AddElement(cmd.Args);
                    break;
                case "FS":
                    // Clears per-field settings so they do not reach the next field; after
                    // AddElement they are already clear, so this matters for a barcode or ^FB that
                    // never got data.
                    st.Pending = null; st.Block = false; st.Reverse = false; st.HexChar = null;
                    st.FieldNo = null; st.Serial = null; st.Typeset = false;
                    break;
                case "GB":
                    {
                        // box: width, height, line thickness, colour (B black / W white), radius 0-8
                        if (doc == null) NewLabel();
                        // Thickness is at least 1, and width and height never fall below it, so
                        // "^GB,,5" becomes a 5-dot square, which the rules below make a solid
                        // panel.
                        int thickness = Math.Max(1, Int(a, 2, 1));
                        int wd = Math.Max(thickness, Int(a, 0, thickness));
                        int hd = Math.Max(thickness, Int(a, 1, thickness));
                        bool white = Arg(a, 3).StartsWith("W", StringComparison.OrdinalIgnoreCase);
                        int rounding = Math.Clamp(Int(a, 4, 0), 0, 8);
                        var (gx, gy) = GraphicPos(wd, hd, false);
                        ShapeElement el;
                        // ^GB400,3,3 has height 3 ≤ thickness and width 400 > 3, so it is a
                        // horizontal line; ^GB3,200,3 is a vertical line stored rotated 90°;
                        // ^GB100,50,30 has 60 ≥ 50 and becomes a filled panel; ^GB100,50,5 is an
                        // outlined box.
                        if (hd <= thickness && wd > thickness)            // horizontal rule
                            el = new ShapeElement { Name = "Line", Shape = ShapeKind.Line,
                                X = gx, Y = gy, W = D(wd), H = D(thickness), StrokeMm = D(thickness) };
                        else if (wd <= thickness && hd > thickness)       // vertical rule
                            el = new ShapeElement { Name = "Line", Shape = ShapeKind.Line,
                                X = gx, Y = gy, W = D(thickness), H = D(hd), StrokeMm = D(thickness),
                                Rotation = Rotation.R90 };
                        else if (thickness * 2 >= Math.Min(wd, hd))
                            // thicker than half its width or height: it is a solid panel, not a frame
                            el = new ShapeElement { Name = "Panel", Shape = ShapeKind.Rectangle,
                                X = gx, Y = gy, W = D(wd), H = D(hd), Filled = true, StrokeMm = D(thickness) };
                        else
                            el = new ShapeElement { Name = "Box", Shape = ShapeKind.Rectangle,
                                X = gx, Y = gy, W = D(wd), H = D(hd), StrokeMm = D(thickness) };
                        // Any colour parameter other than one starting with W draws black.
                        el.LineColor = white ? "#FFFFFF" : "#000000";
                        if (rounding > 0)
                            el.CornerRadiusMm = D(rounding / 8.0 * Math.Min(wd, hd) / 2.0);
                        doc!.Elements.Add(el);
                        // A graphic ends ^FT anchoring, so the next field is placed by its top
                        // edge unless it has its own ^FT.
                        st.Typeset = false;
                        break;
                    }
                case "GC":
                case "GE":
                    {   // circle (diameter, thickness, colour) / ellipse (width, height, thickness, colour)
                        if (doc == null) NewLabel();
                        // Default diameter is 3 dots. For ^GE the height defaults to the width,
                        // and thickness and colour sit one place later than for ^GC.
                        int full = Int(a, 0, 3);
                        int high = cmd.Code == "GC" ? full : Int(a, 1, full);
                        int thickness = Math.Max(1, Int(a, cmd.Code == "GC" ? 1 : 2, 1));
                        var (ex, ey) = GraphicPos(full, high, false);
                        // Same solid rule as ^GB: a 40-dot circle with a 20-dot line is drawn
                        // filled.
                        bool solid = thickness * 2 >= Math.Min(full, high);
                        doc!.Elements.Add(new ShapeElement
                        {
                            Name = "Circle",
                            Shape = ShapeKind.Ellipse,
                            X = ex, Y = ey, W = D(full), H = D(high),
                            StrokeMm = D(thickness),
                            Filled = solid,
                            LineColor = Arg(a, cmd.Code == "GC" ? 2 : 3).StartsWith("W", StringComparison.OrdinalIgnoreCase)
                                ? "#FFFFFF" : "#000000"
                        });
                        st.Typeset = false;
                        break;
                    }
                case "GF":
                    {
                        // a picture sent with the label: format, compression, hex digits per
                        // row, total digits, data. A = ASCII hex, Z64 = base64 + compression.
                        var g = cmd.Args.Split(',', 5);
                        int bytesPerRow = g.Length > 3 && int.TryParse(g[3].Trim(), out int bpr) ? bpr : 0;
                        int total = g.Length > 1 && int.TryParse(g[1].Trim(), out int t) ? t : 0;
                        var bmp = g.Length > 4 ? DecodeGraphic(g[4], total, bytesPerRow, result.Warnings) : null;
                        // PlaceGraphic opens a label even when decoding failed, but adds an
                        // element only for a bitmap.
                        PlaceGraphic(bmp, 1, 1);
                        break;
                    }
                case "DG":
                    {
                        // store a picture for later use: name, total bytes, bytes per row, data
                        var g = cmd.Args.Split(',', 4);
                        if (g.Length == 4 && int.TryParse(g[1].Trim(), out int total) && int.TryParse(g[2].Trim(), out int bpr))
                        {
                            var bmp = DecodeGraphic(g[3], total, bpr, result.Warnings);
                            // Graphics lives in State, which spans the whole call, so a picture
                            // stored in one ^XA block can be recalled in later ones.
                            if (bmp != null) st.Graphics[NormaliseName(g[0])] = bmp;
                        }
                        break;
                    }
                case "XG":
                    {   // recall a stored picture, magnified across and down
                        // Normalising lets "LOGO.GRF" find a picture stored as "R:LOGO.GRF".
                        string n = NormaliseName(Arg(a, 0));
                        if (st.Graphics.TryGetValue(n, out var bmp))
                            PlaceGraphic(bmp, Math.Max(1, Int(a, 1, 1)), Math.Max(1, Int(a, 2, 1)));
                        else
                            result.Warnings.Add($"Picture {Arg(a, 0)} is stored in the printer, not in this file, so it was left out.");
                        break;
                    }
                case "DF":
                    if (doc == null) NewLabel();
                    // ^DF and ^XF names go through the same normalisation, so the two sides match.
                    storeAs = NormaliseName(Arg(a, 0));
                    break;
                case "XF":
                    if (doc == null) NewLabel();
                    // At ^XZ this block's own elements are discarded; only its ^FN values go to
                    // the stored design.
                    recall = NormaliseName(Arg(a, 0));
                    break;
                case "GD":
                    unsupported.Add("diagonal lines (^GD)");
                    break;
                case "FX":   // comments are not print output
                case "PQ":   // print-quantity settings
                case "MD":   // darkness
                case "PR":   // print rate
                case "MN":   // media tracking
                case "MT":   // media type
                case "MM":   // print mode
                case "CI":   // character set
                case "LS":   // label shift
                case "LR":   // label reverse
                case "PO":   // label inverted
                case "PM":   // printing mirrored
                case "JM":   // dots per millimetre
                case "LT":   // label top shift
                case "PF":   // feed blank dot rows
                case "XB":   // suppress backfeed
                case "FP":   // field direction and character spacing
                case "CC": case "CT": case "CD": // change the control, tilde and delimiter characters
                case "JU":   // save the settings to flash
                case "JZ":   // reprint after an error
                case "SD":   // darkness
                case "JC":   // media sensor calibration
                case "HS": case "HI": case "PH": // printer status and identity, feed to home
                case "WC":   // print a configuration label
                case "ID":   // delete a stored format or graphic
                    break;
                default:
                    // Unlisted tilde commands are dropped silently; unlisted caret commands are
                    // named in the final warning.
                    if (cmd.Prefix == '^') unsupported.Add("^" + cmd.Code);
                    break;
            }
        }

        // Closes a last block that has no ^XZ; when the last block was already closed, doc is null
        // and nothing happens.
        EndLabel();
        if (unsupported.Count > 0)
            result.Warnings.Add("Not brought across: " + string.Join(", ", unsupported.OrderBy(u => u)) + ".");
        return result;

        // Dots to millimetres rounded to 0.01: at 203 dpi, 203 dots is 25.4 mm and 30 dots is 3.75
        // mm.
        double D(double dots) => Math.Round(dots * 25.4 / st.Dpi, 2);

        // Starts a fresh document and resets per-label state, while ^FW, ^CF, ^BY and stored
        // pictures are left in place. The second and later labels are named with "(2)", "(3)" and
        // so on after the given name.
        void NewLabel()
        {
            formatNo++;
            doc = new LabelDocument
            {
                Name = formatNo == 1 ? name : $"{name} ({formatNo})",
                Category = "Imported",
                Dpi = st.Dpi,
                Stock = new LabelStock { GapMm = 2.0 }
            };
            pw = 0; ll = 0; storeAs = null; recall = null;
            fieldDefaults.Clear();
            st.HomeX = st.HomeY = st.X = st.Y = 0;
            st.FontSet = false; st.Pending = null; st.Block = false; st.Reverse = false;
            st.HexChar = null; st.FieldNo = null; st.Serial = null;
            st.Orient = st.DefaultOrient;
        }

        // A recall block makes no label of its own. Its data row joins the stored design, which is
        // already in result.Labels, so the row appears there. A recall of a name not stored yet,
        // including one defined later in the file, only warns.
        void EndLabel()
        {
            if (doc == null) return;
            if (recall != null)
            {
                // Print a design that was already made: keep its own size and add the
                // data for this row, so the file becomes that ticket re-filled.
                if (stored.TryGetValue(recall, out var existing))
                {
                    if (fieldDefaults.Count > 0) AddSampleRow(existing, fieldDefaults);
                }
                else
                {
                    result.Warnings.Add($"Stored format {recall} was not in this file.");
                }
                doc = null;
                return;
            }
            // Size is fixed before the document is stored, so a recalled design keeps the size of
            // its ^DF block.
            FinishSize(doc, pw, ll, D);
            if (fieldDefaults.Count > 0) AddSampleRow(doc, fieldDefaults);
            if (storeAs != null)
            {
                // "R:TICKET.ZPL" becomes the label name "TICKET"; the capital-letter drive pattern
                // matches because NormaliseName has upper-cased the name.
                doc.Name = Regex.Replace(storeAs, @"^[A-Z]:", "")
                    .Replace(".ZPL", "", StringComparison.OrdinalIgnoreCase);
                stored[storeAs] = doc;
            }
            // An empty block is dropped unless it defines a stored format, which has to be kept
            // for recalls to fill.
            if (doc.Elements.Count > 0 || storeAs != null)
                result.Labels.Add(doc);
            doc = null;
        }

        // ^FT places a field by its base line; SelnoVex's frame is the top left.
        (double x, double y) GraphicPos(double w, double h, bool barcode)
        {
            // Home offset plus field position, in dots; the barcode flag does not change the
            // result.
            double x = st.X + st.HomeX, y = st.Y + st.HomeY;
            // ^FT100,200 for a 50-dot-high element puts its top at 150.
            if (st.Typeset) y -= h;                 // anchored at the bottom instead
            return (D(x), D(y));
        }

        void AddElement(string data)
        {
            if (doc == null) NewLabel();
            string text = data ?? "";
            // Order matters: hex codes are decoded first so ^FN records the real text, and ^SN
            // then replaces both with a counter placeholder.
            if (st.HexChar is char hc) text = DecodeHex(text, hc);
            if (st.FieldNo is int slot)
            {
                // An empty ^FD keeps an earlier value for the slot; either way the element shows
                // "{field_N}" and the value goes to the sample row.
                if (text.Length > 0) fieldDefaults[slot] = text;
                text = "{field_" + slot + "}";
            }
            if (st.Serial is (int sinit, int sstep, bool sorder, int sdigits))
            {
                // The counter belongs to the document, so a second ^SN in the same label
                // overwrites the first's settings. The step is stored as a magnitude, and a
                // negative step counts down.
                doc!.Counter.Initial = sinit;
                doc.Counter.Step = Math.Max(1, Math.Abs(sstep));
                if (sstep < 0) doc.Counter.Direction = CounterDirection.Decremental;
                // Padded when asked or when the start value has leading zeros: ^SN0001,1,N has 4
                // digits for the value 1 and gives "{counter|0000}", while ^SN5,1,N gives
                // "{counter}".
                text = sorder || sdigits > sinit.ToString(Inv).Length
                    ? "{counter|" + new string('0', sdigits) + "}" : "{counter}";
            }
            if (st.Pending is Barcode bc) AddBarcode(bc, text);
            else AddText(text);
            // Per-field settings reset here as ^FS would, so a field without its ^FS does not pass
            // them on.
            st.Pending = null; st.Block = false; st.Reverse = false; st.HexChar = null;
            st.FieldNo = null; st.Serial = null;
            st.Typeset = false;
        }

        void AddText(string text)
        {
            // The font comes from ^A when one was given in this label, otherwise from ^CF; a
            // height of 0 or less becomes 30 dots.
            int h = st.FontSet ? st.FontH : st.CfH;
            int w = st.FontSet ? st.FontW : st.CfW;
            char o = st.FontSet ? st.Orient : st.DefaultOrient;
            if (h <= 0) h = 30;
            double cellH = w > 0 ? w : h;
            // A character is estimated at 0.6 of the ^A width, or of the height when no width is
            // given: ^A0N,30,20 with "ABCDE" gives 5 × 12 = 60 dots wide and 33.6 dots high.
            double avgW = cellH * 0.6;
            double boxW, boxH;
            if (st.Block)
            {
                // A ^FB block has its own width, at least 10 dots, and its height is lines × font
                // height plus the gaps: ^FB400,3,5 at height 30 gives 90 + 10 = 100 dots.
                boxW = Math.Max(10, st.BlockW);
                boxH = Math.Max(1, st.BlockLines) * h + Math.Max(0, st.BlockLines - 1) * st.BlockSpacing;
            }
            else
            {
                boxW = Math.Max(h, text.Length * avgW);
                boxH = h * 1.12;
            }
            // At 90° or 270° the box swaps width and height before it is positioned.
            bool sideways = o == 'B' || o == 'R';
            double w_ = sideways ? boxH : boxW, h_ = sideways ? boxW : boxH;
            var pos = GraphicPos(w_, h_, false);
            double eX = pos.x, eY = pos.y;
            // GraphicPos lifted the box by its full height; adding back 0.12 × h leaves a
            // single-line box's top one font height above the base line.
            if (st.Typeset && !sideways) eY = Math.Max(0, eY + D(h * 0.12));  // ZPL's bottom meets SelnoVex's trimmed box
            // Font size is the height in mm × points per mm × 0.95; 30 dots at 203 dpi is 3.75 mm
            // and gives 10.1 pt. Font '0' is bold, \& becomes a line break, block text shrinks to
            // its box, and free text grows.
            var el = new TextElement
            {
                Name = "Text",
                Text = text.Replace("\\&", "\n"),
                X = Math.Max(0, eX),
                Y = Math.Max(0, eY),
                W = D(w_),
                H = D(h_),
                FontSizePt = Math.Round(D(h) * PtPerMm * 0.95, 1),
                Bold = (st.FontSet ? st.FontName : st.CfName) == '0',
                Align = st.Block ? st.BlockAlign switch { 'C' => TextAlign.Center, 'R' => TextAlign.Right, _ => TextAlign.Left } : TextAlign.Left,
                VAlign = VerticalAlign.Top,
                Fit = st.Block ? TextFit.WrapAndShrink : TextFit.None,
                Inverse = st.Reverse,
                Rotation = RotationOf(o),
            };
            doc!.Elements.Add(el);
        }

        void AddBarcode(Barcode bc, string data)
        {
            var sym = bc.Symbology;
            string payload = data;
            if (bc.Kind == "QR")
            {
                // "^BQN,2,3" then a field like "QA,MyText": higher error-correction L/M/Q/H,
                // manual (M) or automatic (A) mode, then the data.
                var qr = Regex.Match(payload, @"^[HQML][AM],(.*)$", RegexOptions.Singleline);
                if (qr.Success) payload = qr.Groups[1].Value;
                else if (payload.Length > 3 && payload[2] == ',') payload = payload[3..];
            }
            if (sym == Symbology.Code128 && payload.Contains(">8"))
                result.Warnings.Add("A Code 128 barcode used GS1 FNC1 (>8): imported as plain Code 128. Change it to GS1-128 with (AI) brackets if needed.");
            // Drops two-character codes such as >; or >8, so ">;123456" is encoded as "123456".
            if (sym == Symbology.Code128) payload = Regex.Replace(payload, @">[0-9:;<=>]", "");

            int m = bc.Magnification > 0 ? bc.Magnification : st.ModuleW;   // magnification before BY
            int columns = 0, rows = 0;
            // Placeholder data such as "{field_1}" cannot be encoded, so its size comes from the
            // table below.
            if (!payload.Contains('{'))
            {
                var r = BarcodeService.Encode(sym, payload);
                if (r.Ok) { columns = r.Columns; rows = r.Rows; }
            }
            // The fallback for Code 128 and the other linear codes is 11 modules per character
            // plus three characters and 2. An 8-character value gives 11 × 11 + 2 = 123 modules,
            // which is 246 dots at a module width of 2.
            if (columns == 0)
                columns = sym switch
                {
                    Symbology.EAN13 => 113, Symbology.EAN8 => 81, Symbology.UPCA => 113,
                    Symbology.QRCode => 25, Symbology.DataMatrix => 18,
                    _ => 11 * (Math.Max(4, payload.Length) + 3) + 2
                };
            bool square = BarcodeService.IsTwoDimensional(sym) && sym != Symbology.PDF417;
            double wD = columns * m;
            // Square codes are as tall as they are wide; PDF417 uses row count × row height with
            // at least 3 rows; linear codes add 9 modules + 6 dots for text, so ^BY2 with height
            // 100 and text gives 124 dots.
            double hD = square ? wD
                : sym == Symbology.PDF417 ? Math.Max(rows, 3) * Math.Max(1, bc.Height)
                : bc.Height + (bc.Text ? st.ModuleW * 9 + 6 : 0);
            bool sideways = bc.Orient == 'B' || bc.Orient == 'R';
            double wbD = sideways ? hD : wD, hbD = sideways ? wD : hD;
            // For a linear code under ^FT only the bar height is lifted above the base line, so
            // its text lies below the line.
            var pos = GraphicPos(wbD, (st.Typeset && !square) ? bc.Height : hbD, true);
            double bX = pos.x, bY = pos.y;
            var el = new BarcodeElement
            {
                Name = sym.ToString(),
                Data = payload,
                Symbology = sym,
                X = Math.Max(0, bX),
                Y = Math.Max(0, bY),
                W = D(wbD), H = D(hbD),
                ModuleDots = Math.Max(1, m),
                ShowText = bc.Text && !square,
                FitWidth = false,
                Rotation = RotationOf(bc.Orient),
            };
            doc!.Elements.Add(el);
        }

        // Put a decoded picture on the label at ZPL's spot, magnified as asked.
        void PlaceGraphic(MonoBitmap? bmp, int magX, int magY)
        {
            // Opens a label even for a null bitmap, so a block whose first command is a picture
            // still yields a document.
            if (doc == null) NewLabel();
            if (bmp == null) return;
            // The size is bitmap dots times magnification: a 100×50 picture at magnification 2,2
            // covers 200×100 dots, 25.02 × 12.51 mm at 203 dpi.
            var pos = GraphicPos(bmp.Width * magX, bmp.Height * magY, false);
            double gX = pos.x, gY = pos.y;
            var el = new ImageElement
            {
                Name = "Picture",
                X = Math.Max(0, gX),
                Y = Math.Max(0, gY),
                W = D(bmp.Width * magX),
                H = D(bmp.Height * magY),
                ImageBase64 = System.Convert.ToBase64String(Png.FromMono(bmp)),
                Mode = ImageMode.Threshold,
                Threshold = 128,
                KeepAspect = false
            };
            doc!.Elements.Add(el);
            st.Typeset = false;
        }
    }

    // Stored names carry a drive: "R:LOGO.GRF"; a bare name means R:.
    private static string NormaliseName(string n)
    {
        // "logo.grf" becomes "R:LOGO.GRF" and "E:LOGO.GRF" keeps its drive; upper-casing first
        // lets the pattern check capitals only.
        n = (n ?? "").Trim().ToUpperInvariant();
        return Regex.IsMatch(n, @"^[A-Z]:") ? n : "R:" + n;
    }

    // Store a run's last values as a further data row, keyed by ^FN slot, so
    // a ^XF re-print fills the design instead of repeating its own sample.
    // (The values follow the order of the existing header row.)
    private static void AddSampleRow(LabelDocument d, Dictionary<int, string> values)
    {
        var slots = values.Keys.OrderBy(k => k).ToList();
        // Existing rows are kept. On the first call the header is built from the sorted slots,
        // such as "field_1,field_3".
        var rows = (d.SampleData ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
        if (rows.Count == 0)
        {
            rows.Add(string.Join(",", slots.Select(k => "field_" + k)));      // header row
        }
        // Header names are read back as slot numbers, and a column that does not parse becomes -1
        // and stays blank. Slots missing from the header are dropped: values {1:"A", 3:"C,D",
        // 5:"E"} under field_1,field_3 add the row A,"C,D".
        var header = rows[0].Split(',').Select(h => int.TryParse(h.Replace("field_", ""), out int s) ? s : -1).ToList();
        rows.Add(string.Join(",", header.Select(k =>
        {
            if (!values.TryGetValue(k, out var v)) return "";
            return CsvField(v);
        })));
        d.SampleData = string.Join("\n", rows);
    }

    /// <summary>
    /// Quoted only when the value contains a comma, quote or newline, with inner quotes doubled: He
    /// said "hi" becomes "He said ""hi""".
    /// </summary>
    internal static string CsvField(string v)
        => v.Contains(',') || v.Contains('"') || v.Contains('\n') ? "\"" + v.Replace("\"", "\"\"") + "\"" : v;

    // A label is as wide as its rightmost element; ZPL states the media width with ^PW.
    private static void FinishSize(LabelDocument d, int pw, int ll, Func<double, double> mm)
    {
        double maxX = d.Elements.Count == 0 ? 0 : d.Elements.Max(e => e.X + e.W);
        double maxY = d.Elements.Count == 0 ? 0 : d.Elements.Max(e => e.Y + e.H);
        // Without ^PW the width is the right edge + 2 mm rounded up, at least 25 mm, so an edge of
        // 40.3 gives 43 mm; with ^PW812 at 203 dpi it is 101.6 mm. Height works the same from ^LL,
        // with at least 15 mm.
        double widthMm = pw > 0 ? mm(pw) : Math.Max(25, Math.Ceiling(maxX + 2));
        double heightMm = ll > 0 ? mm(ll) : Math.Max(15, Math.Ceiling(maxY + 2));
        d.Stock.WidthMm = Math.Round(widthMm, 1);
        d.Stock.HeightMm = Math.Round(heightMm, 1);
        // Elements running past the stock are cut back to its edge, but kept at least 1 mm;
        // positions are not moved.
        foreach (var e in d.Elements)
        {
            if (e.X + e.W > d.Stock.WidthMm) e.W = Math.Max(1, Math.Round(d.Stock.WidthMm - e.X, 2));
            if (e.Y + e.H > d.Stock.HeightMm) e.H = Math.Max(1, Math.Round(d.Stock.HeightMm - e.Y, 2));
        }
    }

    /// <summary>
    /// Settings carried between commands, one instance per Convert call. Per-field values are
    /// cleared by ^FS and after each field, per-label ones by NewLabel, and ^FW, ^CF, ^BY and
    /// stored pictures last the whole call.
    /// </summary>
    private sealed class State
    {
        public int Dpi;
        public int HomeX, HomeY;
        public int X, Y;
        /// <summary>
        /// True while the current position came from ^FT, which makes it a base line rather than a
        /// top edge.
        /// </summary>
        public bool Typeset;
        public char FontName = '0', DefaultOrient = 'N', CfName = '0';
        /// <summary>
        /// Heights in dots; a width of 0 means the width is taken from the height.
        /// </summary>
        public int FontH = 30, FontW, CfH = 30, CfW;
        public bool FontSet;
        public char Orient = 'N';
        public int ModuleW = 2;
        public double Ratio = 3;
        public int BarH = 10;
        public int BlockW, BlockLines = 1, BlockSpacing;
        public char BlockAlign = 'L';
        public bool Block, Reverse;
        public char? HexChar;
        public int? FieldNo;
        /// <summary>
        /// ^SN settings held until the field is built; width is the zero-padding flag.
        /// </summary>
        public (int initial, int step, bool width, int digits)? Serial;
        /// <summary>
        /// A barcode command waiting for its data; null means the next field becomes text.
        /// </summary>
        public Barcode? Pending;
        public readonly Dictionary<string, MonoBitmap> Graphics = new(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Height is in dots and is the row height for PDF417. Text says whether the human-readable
    /// line is shown, a Magnification of 0 means the ^BY module width is used, and Kind "QR"
    /// triggers prefix stripping.
    /// </summary>
    private sealed record Barcode(Symbology Symbology, char Orient, int Height, bool Text, int Magnification = 0, string Kind = "");

    // ZPL's orientation letter as the label's rotation.
    internal static Rotation RotationOf(char o) => o switch { 'R' => Rotation.R90, 'I' => Rotation.R180, 'B' => Rotation.R270, _ => Rotation.R0 };

    // Which orientation a barcode command asked for: its first parameter,
    // or the ^FW default when that is missing or not N, R, I or B.
    private static char OrientOf(string[] a, State s)
    {
        string o = Arg(a, 0);
        return o.Length > 0 && "NRIB".Contains(char.ToUpperInvariant(o[0])) ? char.ToUpperInvariant(o[0]) : s.DefaultOrient;
    }

    // A stored picture is a 1-bit grid: ZPL rows, one bit per dot, black where set.
    // Compression changes only how the same bytes are packed, so any of the
    // three forms can be folded back into one fixed-width bitmap.
    internal static MonoBitmap? DecodeGraphic(string data, int totalBytes, int bytesPerRow, List<string> warnings)
    {
        // Without a row width there is no shape, so nothing is decoded.
        if (bytesPerRow <= 0) return null;
        data = (data ?? "").Trim();
        // The picture holds no more bytes than it declares; without a stated
        // size, no more than the text that carries it.
        int limit = totalBytes > 0 ? totalBytes : data.Length;
        // The first test keeps at least one row within the limit; the int.MaxValue / 8 bound keeps
        // the pixel width bytesPerRow × 8 from overflowing.
        if (bytesPerRow > limit || bytesPerRow > int.MaxValue / 8) return null;
        byte[] raw;
        try
        {
            // The base64 text runs from after the five-character marker to the next colon;
            // anything after that colon is not decoded.
            if (data.StartsWith(":Z64:", StringComparison.OrdinalIgnoreCase) || data.StartsWith(":B64:", StringComparison.OrdinalIgnoreCase))
            {
                string b = data[5..];
                int colon = b.IndexOf(':');
                if (colon >= 0) b = b[..colon];
                var packed = System.Convert.FromBase64String(b);
                if (data.StartsWith(":Z64:", StringComparison.OrdinalIgnoreCase))
                {
                    using var zz = new ZLibStream(new MemoryStream(packed), CompressionMode.Decompress);
                    using var ms = new MemoryStream();
                    var buf = new byte[81920];
                    int read;
                    // Inflation stops once limit bytes are read, so a short compressed string
                    // cannot expand past the declared size.
                    while (ms.Length < limit
                           && (read = zz.Read(buf, 0, (int)Math.Min(buf.Length, limit - ms.Length))) > 0)
                        ms.Write(buf, 0, read);
                    raw = ms.ToArray();
                }
                else raw = packed;
            }
            else raw = DecodeAsciiHex(data, bytesPerRow, limit);
        }
        catch (Exception ex)
        {
            // Bad base64 or a broken zlib stream ends here, and the caller gets null with a
            // warning.
            warnings.Add($"A picture could not be read: {ex.Message}");
            return null;
        }
        // Only whole rows are kept: 205 bytes at 10 per row give 20 rows of 80 dots; data shorter
        // than one row still yields one row, with the missing bytes left unset.
        int usable = totalBytes > 0 ? Math.Min(totalBytes, raw.Length) : raw.Length;
        int rows = Math.Max(1, usable / bytesPerRow);
        var b8 = new MonoBitmap(bytesPerRow * 8, rows);
        for (int y = 0; y < rows; y++)
            for (int x = 0; x < bytesPerRow; x++)
            {
                int i = y * bytesPerRow + x;
                // The target index uses the bitmap's own BytesPerRow, which can differ from the
                // source row width.
                if (i < raw.Length) b8.Data[y * b8.BytesPerRow + x] = raw[i];
            }
        return b8;
    }

    // The :A: form. Each character is one nibble, or a run length written the
    // way ZPL does it: G-Y and g-z mean 1-19 and 20-400 repeats of the next
    // hex digit. A , fills the rest of the row with zeros, a ! with ones,
    // and a : repeats the previous row.
    private static byte[] DecodeAsciiHex(string data, int bytesPerRow, int totalBytes)
    {
        // Builds the picture as hex text, one fixed-width string per row, and only turns it into
        // bytes at the end.
        int rowNibbles = bytesPerRow * 2;
        var rows = new List<string>();          // finished rows, so a repeat can copy one
        StringBuilder row = new();
        string prev = new('0', rowNibbles);      // what a : copies
        int repeat = 0;
        // A long, so a large declared size cannot overflow.
        long wanted = (long)totalBytes * 2;      // nibbles in the whole picture
        foreach (char c in data)
        {
            // Stops once the declared size is filled, and any further data is ignored.
            if ((long)rows.Count * rowNibbles >= wanted) break;
            if (char.IsWhiteSpace(c)) continue;
            // Run codes add up: "gJF" is 20 + 3 = 23 F digits, and a lone "G" is 1.
            if (c >= 'G' && c <= 'Y') { repeat += c - 'G' + 1; continue; }
            if (c >= 'g' && c <= 'z') { repeat += (c - 'g' + 1) * 20; continue; }
            // ',' and '!' finish the current row, even an empty one, which then becomes all zeros
            // or all F.
            if (c == ',') { row.Append(new string('0', Math.Max(0, rowNibbles - row.Length))); Finish(); repeat = 0; continue; }
            if (c == '!') { row.Append(new string('F', Math.Max(0, rowNibbles - row.Length))); Finish(); repeat = 0; continue; }
            if (c == ':')
            {
                // With nothing pending, ':' adds a copy of the last row, which is all zeros at the
                // start; a partial row is replaced by that copy. With 2 bytes per row, "FF,:"
                // gives the rows FF00 and FF00.
                if (row.Length == 0) rows.Add(prev);
                else { row.Clear(); row.Append(prev); Finish(); }
                repeat = 0;
                continue;
            }
            if (!Uri.IsHexDigit(c)) continue;
            long room = wanted - (long)rows.Count * rowNibbles - row.Length;
            // The repeat is capped by the room left in the picture, and a digit with no repeat is
            // written once.
            row.Append(c, (int)Math.Max(1, Math.Min(Math.Max(1, repeat), room)));
            repeat = 0;
            // A run may spill past the row end; whole rows are cut off and the remainder starts
            // the next row.
            while (row.Length >= rowNibbles)
            {
                string whole = row.ToString();
                row.Clear();
                rows.Add(whole[..rowNibbles]);
                prev = rows[^1];
                if (whole.Length > rowNibbles) row.Append(whole[rowNibbles..]);
            }
        }
        // A final partial row is padded with zeros.
        if (row.Length > 0) Finish();
        string all = string.Concat(rows);
        var bytes = new byte[all.Length / 2];
        for (int i = 0; i < bytes.Length; i++) bytes[i] = System.Convert.ToByte(all.Substring(i * 2, 2), 16);
        return bytes;

        void Finish()
        {
            string line = row.ToString().PadRight(rowNibbles, '0');
            rows.Add(line[..rowNibbles]);
            prev = rows[^1];
            row.Clear();
        }
    }

    private static string DecodeHex(string s, char marker)
    {
        // FH: an underscore followed by two hex digits carries one byte of UTF-8,
        // so an accented word arrives as the right character rather than two of them.
        var bytes = new List<byte>();
        var sb = new StringBuilder();
        // Escaped bytes are collected and decoded together as UTF-8, and a plain character flushes
        // them first, so "_C3_A9" yields one é.
        void Flush() { if (bytes.Count > 0) { sb.Append(Encoding.UTF8.GetString(bytes.ToArray())); bytes.Clear(); } }
        for (int i = 0; i < s.Length; i++)
        {
            // The marker counts only when two hex digits follow; otherwise it is kept as text, so
            // "_G1" passes through unchanged.
            if (s[i] == marker && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
            {
                bytes.Add(System.Convert.ToByte(s.Substring(i + 1, 2), 16));
                i += 2;
            }
            else { Flush(); sb.Append(s[i]); }
        }
        Flush();
        return sb.ToString();
    }
}
