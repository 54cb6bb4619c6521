/*
 * Renders a label document element by element onto a WPF DrawingContext, for both the designer
 * surface and the printer. DrawLabel filters elements through ShouldPrint, and DrawElement turns
 * each element's millimetre box into pixels, rotates a local space about the box centre and passes
 * the local width and height to the matching draw method. Text sizes come from points, while
 * barcode and mono image geometry is counted in whole printer dots derived from PxPerMm and Dpi.
 * Encoded barcodes and decoded backgrounds sit in static lock-guarded dictionaries shared across
 * calls, and barcode problems go to the caller's optional warning list.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelnoVex.Core.Barcodes;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Rendering;

/// <summary>
/// Draws a label to a WPF DrawingContext. The same routine is used for:
///   - the on-screen designer (Print = false → pre-printed background and error hints shown)
///   - printing (Print = true → boxes snapped to whole pixels, nothing but the label content)
/// </summary>
public static class LabelRenderer
{
    // 1 pt = 1/72 inch = 0.35277... mm
    public const double PtToMm = 25.4 / 72.0;
    static readonly CultureInfo Uk = CultureInfo.GetCultureInfo("en-GB");

    public sealed class Options
    {
        public bool Print { get; init; }
        /// <summary>
        /// Pixels per millimetre; every element box, font size and printer-dot size is scaled by
        /// it.
        /// </summary>
        public double PxPerMm { get; init; } = 4.0;
        /// <summary>
        /// With PxPerMm this gives the pixel size of one dot, e.g. 4 px/mm at 203 dpi is about 0.5
        /// px per dot.
        /// </summary>
        public int Dpi { get; init; } = 203;
        public double PixelsPerDip { get; init; } = 1.0;
        public FieldContext Context { get; init; } = new();
        /// <summary>
        /// Only when true can PrintIfField hide an element, so a design with no data row still
        /// shows conditional elements.
        /// </summary>
        public bool HasRow { get; init; }
        public List<string>? Warnings { get; init; }
        /// <summary>False → text, shape, icon and image colours are rendered in black and white.</summary>
        public bool ColourImages { get; init; }
    }

    // ---------- conditional printing (P2) ----------

    public static BarcodeResult GetBarcode(Symbology s, string data)
    {
        // The encoder runs inside the lock, so concurrent callers wait instead of encoding the
        // same pair at once; failed results are cached as well as good ones.
        lock (BarcodeCache)
        {
            if (BarcodeCache.TryGetValue((s, data), out var r)) return r;
            // Once more than 800 entries exist the whole cache is emptied before the new one is
            // added, so it never holds more than 801.
            if (BarcodeCache.Count > 800) BarcodeCache.Clear();
            return BarcodeCache[(s, data)] = BarcodeService.Encode(s, data);
        }
    }

    /// <summary>
    /// Hidden elements never draw; otherwise an element is skipped only when it names a
    /// PrintIfField, a row is present, and filling that one field from the row alone, missing
    /// fields as empty, gives blank text.
    /// </summary>
    public static bool ShouldPrint(LabelElement e, Options o) =>
        e.Visible && !(!string.IsNullOrWhiteSpace(e.PrintIfField) && o.HasRow &&
            string.IsNullOrWhiteSpace(FieldEngine.Fill("{" + e.PrintIfField.Trim() + "}", new FieldContext { Row = o.Context.Row, MissingAsEmpty = true })));

    // ---------- label drawing ----------

    public static void DrawLabel(DrawingContext dc, LabelDocument doc, Options o)
    {
        if (!o.Print) DrawPreprinted(dc, doc, o.PxPerMm);               // design-time guide only — never on paper
        foreach (var e in doc.Elements)
            if (ShouldPrint(e, o)) DrawElement(dc, e, o);
    }

    public static void DrawPreprinted(DrawingContext dc, LabelDocument doc, double pxPerMm)
    {
        var src = doc.PreprintedImage;
        if (string.IsNullOrEmpty(src)) return;
        BitmapSource? bmp;
        lock (PreprintedCache)
        {
            // The key mixes the string's length and hash; a failed decode stores null, so an
            // unreadable image is not decoded again on every redraw.
            int key = src.Length ^ src.GetHashCode();
            if (!PreprintedCache.TryGetValue(key, out bmp))
            {
                try
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the bitmap needs no open
                    // stream afterwards and can be frozen for use from any thread.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = new MemoryStream(Convert.FromBase64String(src));
                    bi.EndInit();
                    bi.Freeze();
                    bmp = bi;
                }
                catch { bmp = null; }
                if (PreprintedCache.Count > 20) PreprintedCache.Clear();
                PreprintedCache[key] = bmp;
            }
        }
        // The image is stretched over the full stock size, whatever its own aspect ratio.
        if (bmp != null) dc.DrawImage(bmp, new Rect(0, 0, doc.Stock.WidthMm * pxPerMm, doc.Stock.HeightMm * pxPerMm));
    }

    static readonly Dictionary<int, BitmapSource?> PreprintedCache = new();

    /// <summary>
    /// Minimum side is 0.5 px; when printing, edges are rounded to whole pixels and sides kept at
    /// least 1, e.g. X 10.3 mm at 8 px/mm gives 82.4, then 82.
    /// </summary>
    public static Rect BoxPx(LabelElement e, Options o)
    {
        double s = o.PxPerMm;
        var r = new Rect(e.X * s, e.Y * s, Math.Max(0.5, e.W * s), Math.Max(0.5, e.H * s));
        if (o.Print)
            r = new Rect(Math.Round(r.X), Math.Round(r.Y), Math.Max(1, Math.Round(r.Width)), Math.Max(1, Math.Round(r.Height)));
        return r;
    }

    public static void DrawElement(DrawingContext dc, LabelElement e, Options o)
    {
        var box = BoxPx(e, o);
        // Local content size: for 90/270 rotation the element's W/H swap
        double lw = (e.Rotation is Rotation.R90 or Rotation.R270) ? box.Height : box.Width;
        double lh = (e.Rotation is Rotation.R90 or Rotation.R270) ? box.Width : box.Height;

        // Origin to the box centre, rotate by the enum's degree value, then back by half the local
        // size, so each draw method paints into (0,0)-(lw,lh) as if unrotated; a 100×40 px box
        // turned 90° gets a 40×100 local area.
        dc.PushTransform(new TranslateTransform(box.X + box.Width / 2, box.Y + box.Height / 2));
        dc.PushTransform(new RotateTransform((int)e.Rotation));
        dc.PushTransform(new TranslateTransform(-lw / 2, -lh / 2));
        // The three pops in finally match the three pushes, keeping the context balanced even if a
        // draw method throws.
        try
        {
            switch (e)
            {
                case TextElement t: DrawText(dc, t, lw, lh, o); break;
                case BarcodeElement b: DrawBarcode(dc, b, lw, lh, o); break;
                case ImageElement i: DrawImage(dc, i, lw, lh, o); break;
                case ShapeElement s: DrawShape(dc, s, lw, lh, o); break;
                case IconElement ic: DrawIcon(dc, ic, lw, lh, o); break;
            }
        }
        finally { dc.Pop(); dc.Pop(); dc.Pop(); }
    }

    public static void DrawText(DrawingContext dc, TextElement t, double lw, double lh, Options o)
    {
        // Fields are filled before bold markup is parsed, so markup arriving in field values is
        // also applied.
        string filled = FieldEngine.Fill(t.Text ?? "", o.Context);
        var runs = FieldEngine.ParseBoldMarkup(filled);               // <b> runs — header/department bold locally
        if (t.Vertical) runs = Stack(runs);                           // P2: vertical by character stacking

        string plain = string.Concat(runs.Select(r => r.Text));

        // Background badge: a rounded fill behind the text (black with white text when inverse).
        Color? bg = ColorUtil.Parse(t.BackgroundColor) ?? (t.Inverse ? Colors.Black : null);
        // Inverse only forces white text when the text colour is unset or black; an explicit
        // colour is kept.
        Color fgColour = (t.Inverse && ColorUtil.IsDefaultText(t.TextColor))
            ? Colors.White : (ColorUtil.Parse(t.TextColor) ?? Colors.Black);

        // On a screen a saved colour shows exactly as set. On a mono stock colour is luminance-converted:
        // a dark badge becomes black with white text, a light badge is dropped.
        if (!o.ColourImages)
        {
            // Thresholds are on the 0–255 luminance scale, e.g. a #FFD700 badge scores about 202,
            // not below 190, so it is dropped and the text colour is judged alone.
            bool solid = bg.HasValue && ColorUtil.Luminance(bg.Value) < 190;
            bg = solid ? Colors.Black : null;
            fgColour = solid ? Colors.White : (ColorUtil.Luminance(fgColour) < 220 ? Colors.Black : Colors.White);
        }

        bool hasBg = bg.HasValue;
        if (hasBg)
        {
            double radius = Math.Max(0, t.BackgroundRadiusMm * o.PxPerMm);
            dc.DrawRoundedRectangle(ColorUtil.Brush(bg!.Value), null, new Rect(0, 0, lw, lh), radius, radius);
        }
        if (plain.Length == 0) return;

        Brush fg = ColorUtil.Brush(fgColour);
        bool wrap = t.Fit is TextFit.WrapAndShrink or TextFit.Wrap;
        bool shrink = t.Fit is TextFit.WrapAndShrink or TextFit.ShrinkToFit;
        // Inset so text clears the badge's rounded corners, e.g. a 200×60 px box with a 1 mm
        // radius at 8 px/mm gives 2.4 + 2.4 = 4.8 px per side.
        double pad = hasBg ? Math.Min(lw, lh) * 0.04 + t.BackgroundRadiusMm * o.PxPerMm * 0.3 : 0;
        double bw = Math.Max(1, lw - 2 * pad), bh = Math.Max(1, lh - 2 * pad);

        // Rebuilt from scratch for each size tried, so bold ranges, decorations, line height and
        // wrap width are reapplied every time.
        FormattedText Make(double px)
        {
            var face = new Typeface(new FontFamily(string.IsNullOrWhiteSpace(t.FontFamily) ? "Arial" : t.FontFamily),
                t.Italic ? FontStyles.Italic : FontStyles.Normal,
                t.Bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            var ft = new FormattedText(plain, Uk, FlowDirection.LeftToRight, face, px, fg, o.PixelsPerDip)
                { Trimming = TextTrimming.None };
            int pos = 0;
            foreach (var (txt, bold) in runs)
            {
                if (bold && !t.Bold && txt.Length > 0) ft.SetFontWeight(FontWeights.Bold, pos, txt.Length);
                pos += txt.Length;
            }
            var deco = new TextDecorationCollection();
            if (t.Underline) deco.Add(TextDecorations.Underline);
            if (t.Strikethrough) deco.Add(TextDecorations.Strikethrough);
            if (deco.Count > 0) ft.SetTextDecorations(deco);
            // Line height is left to the font unless spacing differs from 1 by more than 0.01;
            // e.g. 20 px at 1.5 gives 35.4 px, spacing never below 0.3.
            if (Math.Abs(t.LineSpacing - 1.0) > 0.01) ft.LineHeight = px * 1.18 * Math.Max(0.3, t.LineSpacing);
            if (wrap) ft.MaxTextWidth = bw;
            return ft;
        }
        bool Fits(FormattedText ft)
        {
            // Single line: the text must fit both the width and the height of the box.
            if (!wrap) return ft.WidthIncludingTrailingWhitespace <= bw + 0.5 && ft.Height <= bh + 0.5;
            return ft.Height <= bh + 0.5 && ft.MinWidth <= bw + 0.5;   // Wrap: the longest word must fit the width
        }

        // Points to pixels, e.g. 10 pt is 3.53 mm, so 28.2 px at 8 px/mm.
        double px = Math.Max(0.5, t.FontSizePt * PtToMm * o.PxPerMm);
        var ftx = Make(px);
        if (shrink && !Fits(ftx))
        {
            // Bisection keeps lo as the fitting bound and hi the failing one; 14 halvings narrow a
            // 38 px range to about 0.002 px. lo itself is never tested, so if no midpoint fits the
            // text is drawn at min(px, 2).
            double lo = Math.Min(px, 2.0), hi = px;
            for (int i = 0; i < 14; i++)
            {
                double m = (lo + hi) / 2;
                if (Fits(Make(m))) lo = m; else hi = m;
            }
            ftx = Make(lo);
        }

        // Single-line text wider than the box widens the alignment area, so centred text overflows
        // equally both sides, e.g. bw 100 and width 120 gives x = pad - 10.
        double widthForAlign = wrap ? bw : Math.Max(bw, ftx.WidthIncludingTrailingWhitespace);
        ftx.MaxTextWidth = Math.Max(1, widthForAlign);
        ftx.TextAlignment = t.Align switch { TextAlign.Center => TextAlignment.Center, TextAlign.Right => TextAlignment.Right, _ => TextAlignment.Left };

        double x = pad + t.Align switch { TextAlign.Center => (bw - widthForAlign) / 2, TextAlign.Right => bw - widthForAlign, _ => 0 };
        double y = pad + t.VAlign switch { VerticalAlign.Middle => (bh - ftx.Height) / 2, VerticalAlign.Bottom => bh - ftx.Height, _ => 0 };
        dc.DrawText(ftx, new Point(x, y));
    }

    // vertical text: each character on its own line; bold state carries across break chars
    static List<(string Text, bool Bold)> Stack(List<(string Text, bool Bold)> runs)
    {
        // Every rune after the first starts with a line break, so runs ("AB", plain) and ("C",
        // bold) become "A", "\nB", "\nC" with C still bold.
        var output = new List<(string Text, bool Bold)>();
        bool first = true;
        foreach (var (text, bold) in runs)
            foreach (var rune in text.EnumerateRunes())
            {
                // Skipping carriage returns makes a CRLF produce one line, not two.
                if (rune.Value == '\r') continue;
                string ch = rune.Value == '\n' || rune.Value == ' ' ? "" : rune.ToString();   // blanks collapse
                output.Add(((first ? "" : "\n") + ch, bold));
                first = false;
            }
        return output;
    }

    static readonly Dictionary<(Symbology, string), BarcodeResult> BarcodeCache = new();

    public static void DrawBarcode(DrawingContext dc, BarcodeElement b, double lw, double lh, Options o)
    {
        string data = FieldEngine.Fill(b.Data ?? "", o.Context);
        var r = GetBarcode(b.Symbology, data);

        if (!r.Ok)
        {
            o.Warnings?.Add((string.IsNullOrEmpty(b.Name) ? "Barcode" : b.Name) + ": " + r.Error);
            if (!o.Print) DrawError(dc, lw, lh, r.Error, o);    // visible in the designer, blank on paper
            return;
        }

        // ---- geometry snapped to whole printer dots ----
        double dot = o.PxPerMm * 25.4 / o.Dpi;
        // Snap rounds a pixel offset to whole dots; cols and rows are the box size in dots.
        double Snap(double v) => Math.Round(v / dot) * dot;
        double cols = lw / dot, rows = lh / dot;

        if (r.Is2D && !r.Stacked)   // QR / Aztec / Data Matrix: square modules, centred inside the box
        {
            // Module size is the whole number of dots fitting Columns modules into the shorter
            // side, at least one, e.g. 200 dots over 25 columns gives 8; Columns also sets the
            // height used for vertical centring.
            double cell = Math.Max(1, (int)Math.Floor(Math.Min(cols, rows) / r.Columns)) * dot;
            double bw = cell * r.Columns;
            DrawModules(dc, r, Snap((lw - bw) / 2), Snap((lh - bw) / 2), cell, cell);
            return;
        }

        if (r.Stacked)              // PDF417
        {
            // FitWidth takes as many whole dots per module as the width allows, otherwise
            // ModuleDots is used; row height fills the box height and the symbol sits at the top.
            int mw = b.FitWidth ? Math.Max(1, (int)Math.Floor(cols / r.Columns)) : Math.Max(1, b.ModuleDots);
            int mh = Math.Max(1, (int)Math.Floor(rows / r.Rows));
            double totalW = r.Columns * mw * dot;
            DrawModules(dc, r, Snap((lw - totalW) / 2), 0, mw * dot, mh * dot);
            if (totalW > lw + 0.5) o.Warnings?.Add(b.Name + ": barcode is wider than its box");
            return;
        }

        // ---- 1D ----
        int moduleDots = b.FitWidth ? Math.Max(1, (int)Math.Floor(cols / r.Columns)) : Math.Max(1, b.ModuleDots);
        double totalWidth = r.Columns * moduleDots * dot;

        double textPx = b.ShowText ? b.TextSizePt * PtToMm * o.PxPerMm : 0;
        // The text band is 1.2 times the text height and bars keep at least four dots, e.g. lh 80
        // with 20 px text leaves 56 px.
        double barH = Math.Max(dot * 4, lh - (b.ShowText ? textPx * 1.2 : 0));
        double x0 = Snap((lw - totalWidth) / 2);

        DrawModules(dc, r, x0, 0, moduleDots * dot, barH);

        if (totalWidth > lw + 0.5)
        {
            o.Warnings?.Add((string.IsNullOrEmpty(b.Name) ? "Barcode" : b.Name) +
                            ": barcode is wider than its box — reduce bar width or widen the box");
            if (!o.Print) dc.DrawRectangle(null, new Pen(Brushes.OrangeRed, 1.5) { DashStyle = DashStyles.Dash },
                                           new Rect(0, 0, lw, lh));
        }

        if (b.ShowText && textPx > 0.5)
        {
            var ft = new FormattedText(r.HumanText, Uk, FlowDirection.LeftToRight,
                new Typeface("Arial"), textPx, Brushes.Black, o.PixelsPerDip)
            { TextAlignment = TextAlignment.Center, MaxTextWidth = Math.Max(1, Math.Max(totalWidth, lw)) };
            // When the bars fit, the text is centred across the box; when they overflow, x0 is
            // negative and the text centres across the full bar width under them.
            dc.DrawText(ft, new Point(Math.Min(x0, 0), barH + textPx * 0.08));
        }
    }

    static void DrawModules(DrawingContext dc, BarcodeResult r, double x0, double y0, double mw, double mh)
    {
        var geo = new StreamGeometry { FillRule = FillRule.Nonzero };   // one geometry, draw the lot (fast for 2D codes)
        using (var sg = geo.Open())
        {
            // Each run of dark modules in a row becomes one closed, filled, unstroked rectangle,
            // e.g. row 0111010 gives columns 1–3 and column 5.
            for (int row = 0; row < r.Rows; row++)
            {
                var arr = r.Modules[row];
                for (int c = 0; c < arr.Length; c++)
                {
                    if (!arr[c]) continue;
                    int start = c;
                    while (c + 1 < arr.Length && arr[c + 1]) c++;       // merge horizontal runs
                    double x = x0 + start * mw, y = y0 + row * mh, w = (c - start + 1) * mw;
                    sg.BeginFigure(new Point(x, y), true, true);
                    sg.LineTo(new Point(x + w, y), false, false);
                    sg.LineTo(new Point(x + w, y + mh), false, false);
                    sg.LineTo(new Point(x, y + mh), false, false);
                }
            }
        }
        geo.Freeze();
        dc.DrawGeometry(Brushes.Black, null, geo);
    }

    static void DrawError(DrawingContext dc, double lw, double lh, string msg, Options o)
    {
        // The message size is a third of the box height, held between 8 and 12 px, and clipped to
        // the box.
        dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(40, 200, 40, 30)), new Pen(new SolidColorBrush(Color.FromRgb(179, 55, 47)), 1), new Rect(0, 0, lw, lh));
        var ft = new FormattedText(msg, Uk, FlowDirection.LeftToRight, new Typeface("Segoe UI"),
            Math.Max(8, Math.Min(12, lh / 3)), new SolidColorBrush(Color.FromRgb(160, 30, 25)), o.PixelsPerDip)
        { MaxTextWidth = Math.Max(1, lw - 4), MaxTextHeight = Math.Max(1, lh - 2) };
        dc.DrawText(ft, new Point(2, 1));
    }

    // ---------- images ----------

    public static void DrawImage(DrawingContext dc, ImageElement img, double lw, double lh, Options o)
    {
        if (string.IsNullOrEmpty(img.ImageBase64))
        {
            if (!o.Print) DrawError(dc, lw, lh, "No image — choose one in the properties", o);
            return;
        }

        // Colour path — the decoded image scaled into the box.
        if (o.ColourImages)
        {
            var bmp = ImageCache.Decode(img.ImageBase64);
            if (bmp == null) { if (!o.Print) DrawError(dc, lw, lh, "This image cannot be read", o); return; }
            double dw = lw, dh = lh;
            // KeepAspect scales by the smaller ratio and centres, e.g. 400×200 into 100×100 gives
            // k 0.25, so 100×50 at y 25; otherwise the image stretches to the box.
            if (img.KeepAspect) { double k = Math.Min(lw / bmp.PixelWidth, lh / bmp.PixelHeight); dw = bmp.PixelWidth * k; dh = bmp.PixelHeight * k; }
            dc.DrawImage(bmp, new Rect((lw - dw) / 2, (lh - dh) / 2, dw, dh));
            return;
        }

        // Mono path — converted at whole printer dots.
        double dot = o.PxPerMm * 25.4 / o.Dpi;
        int w = Math.Max(1, (int)Math.Round(lw / dot)), h = Math.Max(1, (int)Math.Round(lh / dot));
        var mono = ImageCache.GetMono(img, w, h, out var iw, out var ih);
        if (mono == null) { if (!o.Print) DrawError(dc, lw, lh, "This image cannot be read", o); return; }
        // GetMono reports the image size in dots; it is centred in the box
        double drawW = Math.Round((w - iw) / 2d) * dot;
        double drawH = Math.Round((h - ih) / 2d) * dot;
        dc.DrawImage(mono, new Rect(drawW, drawH, iw * dot, ih * dot));
    }

    // ---------- icons ----------

    public static void DrawIcon(DrawingContext dc, IconElement ic, double lw, double lh, Options o)
    {
        var lib = IconLibrary.Find(ic.IconKey);
        var glyph = ColorUtil.Parse(ic.Color) ?? Colors.Black;
        var dot = ColorUtil.Parse(ic.AccentColor) ?? Colors.Black;
        if (!o.ColourImages)                     // mono: black or white, never a tint
        {
            glyph = ColorUtil.Luminance(glyph) < 220 ? Colors.Black : Colors.White;
            dot = ColorUtil.Luminance(dot) < 220 ? Colors.Black : Colors.White;
        }
        IconDrawing.Draw(dc, lib, new Rect(0, 0, lw, lh), ColorUtil.Brush(glyph), ColorUtil.Brush(dot), !ic.KeepAspect);
    }

    public static void DrawShape(DrawingContext dc, ShapeElement s, double lw, double lh, Options o)
    {
        // Stroke is at least 1 px on paper or 0.6 px on screen; printing rounds it to whole
        // pixels, e.g. 0.3 mm at 8 px/mm is 2.4, drawn as 2.
        double stroke = Math.Max(o.Print ? 1 : 0.6, s.StrokeMm * o.PxPerMm);
        if (o.Print) stroke = Math.Max(1, Math.Round(stroke));
        Color line = ColorUtil.Parse(s.LineColor) ?? Colors.Black;
        // A Filled shape is a solid block in the line colour with no outline; otherwise an
        // optional fill colour sits under the outline.
        Color? fill = s.Filled ? line : ColorUtil.Parse(s.FillColor);
        if (!o.ColourImages)                                     // mono stock or mono screen
        {
            line = ColorUtil.Luminance(line) < 220 ? Colors.Black : Colors.White;
            // A Filled shape follows its line; other fills use a lower threshold than lines, and
            // a light fill is dropped, not drawn white.
            fill = (s.Filled && line == Colors.Black) || (fill.HasValue && ColorUtil.Luminance(fill.Value) < 160) ? Colors.Black : null;
        }
        var lineBrush = ColorUtil.Brush(line);
        var fillBrush = fill == null ? null : ColorUtil.Brush(fill.Value);

        switch (s.Shape)
        {
            case ShapeKind.Ellipse:
                if (fillBrush != null) dc.DrawEllipse(fillBrush, null, new Point(lw / 2, lh / 2), lw / 2, lh / 2);
                // Radii shrink by half the stroke so the pen, centred on the path, stays inside
                // the box.
                if (!s.Filled) dc.DrawEllipse(null, new Pen(lineBrush, stroke), new Point(lw / 2, lh / 2), Math.Max(0, lw / 2 - stroke / 2), Math.Max(0, lh / 2 - stroke / 2));
                break;
            case ShapeKind.Line:
                // A full-width horizontal bar, stroke thick and centred vertically; rotation gives
                // other directions.
                dc.DrawRectangle(lineBrush, null, new Rect(0, (lh - stroke) / 2, lw, stroke));
                break;
            default:
                double r = s.CornerRadiusMm * o.PxPerMm;
                if (fillBrush != null) dc.DrawRoundedRectangle(fillBrush, null, new Rect(0, 0, lw, lh), r, r);
                if (!s.Filled)
                {
                    // Inset and corner radius both reduced by half the stroke so the outline's
                    // outer edge meets the box and the fill's corners.
                    var rect = new Rect(stroke / 2, stroke / 2, Math.Max(0, lw - stroke), Math.Max(0, lh - stroke));
                    dc.DrawRoundedRectangle(null, new Pen(lineBrush, stroke), rect,
                        Math.Max(0, r - stroke / 2), Math.Max(0, r - stroke / 2));
                }
                break;
        }
    }
}
