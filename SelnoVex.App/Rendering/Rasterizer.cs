/*
 * Draws label documents through LabelRenderer.DrawLabel into WPF bitmaps. The outputs are a 1-bit
 * printer raster, a smooth greyscale print view, a PNG thumbnail, and a laser-sheet preview. Every
 * render uses 96 DPI bitmaps, so one drawing unit is one pixel, and PxPerMm sets the scale. For a
 * print, PxPerMm is dpi/25.4, which is about 11.81 at 300 dpi, so millimetres land on printer
 * dots. Render feeds ComposeAcross, which places several labels side by side on one print row.
 * ToBitmapSource turns the resulting MonoBitmap back into an image for display.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelnoVex.Core.Data;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Rendering;

/// <summary>Renders a label to an exact-pixel MonoBitmap for printer encoding (data = a data row and counter value).</summary>
public static class Rasterizer
{
    /// <summary>
    /// Each side is converted with PrinterEncoders.MmToDots and kept at least 1, so a zero-size
    /// stock still yields a bitmap.
    /// </summary>
    public static (int w, int h) LabelDots(LabelStock s, int dpi)
        => (Math.Max(1, PrinterEncoders.MmToDots(s.WidthMm, dpi)), Math.Max(1, PrinterEncoders.MmToDots(s.HeightMm, dpi)));

    private static RenderTargetBitmap RenderGray(LabelDocument doc, LabelRenderer.Options o, int w, int h)
    {
        var dv = new DrawingVisual();
        TextOptions.SetTextRenderingMode(dv, TextRenderingMode.Grayscale); // anti-aliased text
        using (var dc = dv.RenderOpen())
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, w, h));
            // The clip keeps elements that spill over the edge out of the raster.
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, w, h)));
            LabelRenderer.DrawLabel(dc, doc, o);
            dc.Pop();
        }
        var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(dv);
        return rtb;
    }

    public static MonoBitmap Render(LabelDocument doc, IReadOnlyDictionary<string, string>? row, long counter, int dpi,
        List<string>? warnings = null)
    {
        var (w, h) = LabelDots(doc.Stock, dpi);
        var o = new LabelRenderer.Options
        {
            PxPerMm = dpi / 25.4, Dpi = dpi, Print = true, HasRow = row is { Count: > 0 },
            Context = FieldContext.For(row, counter),
            Warnings = warnings
        };
        var rtb = RenderGray(doc, o, w, h);
        var px = new byte[w * h * 4];
        rtb.CopyPixels(px, w * 4, 0);
        var gray = new byte[w * h];
        for (int i = 0; i < gray.Length; i++)
            gray[i] = (byte)((px[i * 4 + 2] * 299 + px[i * 4 + 1] * 587 + px[i * 4] * 114) / 1000);
        // MonoBitmap expects 1 = BLACK, so the raster must be foreground-dark: <150 → 1.
        return MonoBitmap.FromGray(gray, w, h, 150);
    }

    /// <summary>
    /// One print-row's bitmap: each stock-label wide region of the printer's label
    /// width will hold one copy. One copy = plain single-up, byte-identical to before.
    /// </summary>
    public static MonoBitmap ComposeAcross(IReadOnlyList<MonoBitmap> labels, LabelStock s, int dpi)
    {
        // Single-up passes through untouched.
        if (s.Columns <= 1 && labels.Count == 1) return labels[0];
        int mw = Math.Max(1, PrinterEncoders.MmToDots(s.MediaWidthMm, dpi));
        // The labels list must not be empty, because Max throws on an empty sequence. Shorter
        // labels leave white space below them.
        int rowH = labels.Max(l => l.Height);
        var page = new MonoBitmap(mw, rowH);
        for (int c = 0; c < labels.Count; c++)
        {
            // For example, a 2 mm left margin, 30 mm labels and a 3 mm gap put column 1 at 35 mm,
            // which MmToDots then converts to dots.
            var xMm = s.LeftMarginMm + c * (s.WidthMm + s.ColumnGapMm);
            page.Blit(labels[c], PrinterEncoders.MmToDots(xMm, dpi), 0);
        }
        return page;
    }

    public static BitmapSource ToBitmapSource(MonoBitmap m)
    {
        // MonoBitmap bit = 1 means BLACK → white background, black on the bit
        var px = new byte[m.Width * m.Height];
        for (int y = 0; y < m.Height; y++)
            for (int x = 0; x < m.Width; x++)
                px[y * m.Width + x] = m[x, y] ? (byte)0 : (byte)255;
        var bs = BitmapSource.Create(m.Width, m.Height, 96, 96, PixelFormats.Gray8, null, px, m.Width);
        bs.Freeze();
        return bs;
    }

    /// <summary>Anti-aliased greyscale render (no mono threshold) — what a print looks like after the driver's resolution conversion.</summary>
    public static BitmapSource RenderSmooth(LabelDocument doc, IReadOnlyDictionary<string, string>? row, long counter, int dpi)
    {
        var (w, h) = LabelDots(doc.Stock, dpi);
        var o = new LabelRenderer.Options
        {
            PxPerMm = dpi / 25.4, Dpi = dpi, Print = true, HasRow = row is { Count: > 0 },
            Context = FieldContext.For(row, counter), ColourImages = true
        };
        // Unlike Render, no warnings list is passed and images keep their colour. The bitmap is
        // frozen and returned as it is.
        var rtb = RenderGray(doc, o, w, h);
        rtb.Freeze();
        return rtb;
    }

    /// <summary>Small PNG of a single label as it prints, with an outline (used on Saved Designs rows).</summary>
    public static byte[] Thumbnail(LabelDocument doc, int maxPx = 260)
    {
        // The longer side is scaled to maxPx. For example, a 100×50 mm stock with maxPx 260 gives
        // k = 2.6, so the image is 260×130.
        double k = maxPx / Math.Max(doc.Stock.WidthMm, doc.Stock.HeightMm);
        int w = Math.Max(1, (int)Math.Round(doc.Stock.WidthMm * k));
        int h = Math.Max(1, (int)Math.Round(doc.Stock.HeightMm * k));
        // Only the first sample CSV row is used, with counter 1. With no sample data, the label
        // renders without a row.
        var t = TableReader.ParseCsv(doc.SampleData ?? "");
        var row = t.Rows.FirstOrDefault();
        var o = new LabelRenderer.Options
        {
            PxPerMm = k, Dpi = doc.Dpi, HasRow = row != null,
            Context = FieldContext.For(row, 1), ColourImages = true
        };
        var dv = new DrawingVisual();
        using (var dc = dv.RenderOpen())
        {
            double cr = doc.Stock.CornerRadiusMm * k;
            // The 0.5 offset and 1-pixel shrink put the 1-pixel outline on pixel centres inside
            // the bitmap, so it is drawn crisp and not clipped.
            dc.DrawRoundedRectangle(Brushes.White, new Pen(new SolidColorBrush(Color.FromRgb(200, 205, 203)), 1),
                new Rect(0.5, 0.5, w - 1, h - 1), cr, cr);
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, w, h), cr, cr));
            LabelRenderer.DrawLabel(dc, doc, o);
            dc.Pop();
        }
        var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(dv);
        var enc = new PngBitmapEncoder();
        enc.Frames.Add(BitmapFrame.Create(rtb));
        using var ms = new MemoryStream();
        enc.Save(ms);
        return ms.ToArray();
    }

    /// <summary>A stock laser sheet with its first <paramref name="usedPositions"/> label positions filled, for the print preview.</summary>
    public static BitmapSource RenderSheet(LabelDocument doc, SheetLayout sh,
        IEnumerable<(int col, int row, IReadOnlyDictionary<string, string>? data, long counter)> labels,
        int usedPositions, double maxPx = 520)
    {
        // The scale comes from the page height, and a zero height is treated as 1 mm. Every
        // position and label size is this scale times millimetres.
        double a = maxPx / Math.Max(1, sh.PageHeightMm);                 // px per mm
        int w = Math.Max(1, (int)Math.Round(sh.PageWidthMm * a));
        int h = Math.Max(1, (int)Math.Round(sh.PageHeightMm * a));
        double lw = doc.Stock.WidthMm * a, lh = doc.Stock.HeightMm * a;
        Rect At(int col, int row) => new Rect((sh.LeftMarginMm + col * sh.HorizontalPitchMm) * a,
                                              (sh.TopMarginMm + row * sh.VerticalPitchMm) * a, lw, lh);
        // The corner radius is capped at half the smaller label side, so tiny previews don't get
        // impossible rounding.
        double cr = Math.Min(doc.Stock.CornerRadiusMm * a, Math.Min(lw, lh) / 2);
        var border = new Pen(new SolidColorBrush(Color.FromRgb(170, 176, 174)), 1) { DashStyle = DashStyles.Dash };
        var empty = new SolidColorBrush(Color.FromRgb(226, 229, 228));
        var dv = new DrawingVisual();
        using (var dc = dv.RenderOpen())
        {
            dc.DrawRectangle(Brushes.White, new Pen(new SolidColorBrush(Color.FromRgb(200, 205, 203)), 1),
                new Rect(0.5, 0.5, w - 1, h - 1));
            for (int i = 0; i < sh.PerPage; i++)
            {
                // The sheet is filled row by row. Columns is floored at 1 so a zero column count
                // cannot divide by zero.
                var r = At(i % Math.Max(1, sh.Columns), i / Math.Max(1, sh.Columns));
                // The first usedPositions slots are shaded as taken, and the rest get only a
                // dashed outline.
                dc.DrawRoundedRectangle(i < usedPositions ? empty : null, border, r, cr, cr);
            }
            foreach (var (col, row, data, counter) in labels)
            {
                var r = At(col, row);
                var o = new LabelRenderer.Options
                {
                    PxPerMm = a, Dpi = doc.Dpi, Print = true, HasRow = data is { Count: > 0 },
                    Context = FieldContext.For(data, counter), ColourImages = true
                };
                // Each label is drawn at its own origin. The two Pops undo the clip and then the
                // translate, in reverse push order.
                dc.PushTransform(new TranslateTransform(r.X, r.Y));
                dc.PushClip(new RectangleGeometry(new Rect(0, 0, lw, lh), cr, cr));
                LabelRenderer.DrawLabel(dc, doc, o);
                dc.Pop();
                dc.Pop();
            }
        }
        var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(dv);
        rtb.Freeze();
        return rtb;
    }

    /// <summary>Sample-populated sheet thumbnail for Saved Designs rows.</summary>
    public static BitmapSource SheetThumbnail(LabelDocument doc, double maxPx = 420)
    {
        var sh = doc.Sheet.For(doc.Stock);
        var rows = TableReader.ParseCsv(doc.SampleData ?? "").Rows;
        var labels = Enumerable.Range(0, sh.PerPage).Select(i =>
        {
            int col = i % Math.Max(1, sh.Columns), row = i / Math.Max(1, sh.Columns);
            // Sample rows are reused in turn when the page has more positions than rows. Counters
            // run from 1 to PerPage.
            return (col, row, rows.Count > 0 ? (IReadOnlyDictionary<string, string>?)rows[i % rows.Count] : null, (long)(i + 1));
        });
        // No positions are marked used, so every slot shows a sample label with no grey fill.
        return RenderSheet(doc, sh, labels, 0, maxPx);
    }

    public static BitmapSource? FromPng(byte[]? png)
    {
        // Returns null for missing, empty or undecodable PNG data.
        if (png == null || png.Length == 0) return null;
        try
        {
            var img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = new MemoryStream(png);
            img.EndInit();
            img.Freeze();
            return img;
        }
        catch { return null; }
    }
}
