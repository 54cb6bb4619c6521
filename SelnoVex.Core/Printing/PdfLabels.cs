/*
 * Finds the labels on a courier PDF and turns each into a label bitmap. FindLabels cuts every page
 * by the chosen crop mode; Auto keeps the printed area of the page. MakeLabel renders the region's
 * page, turns the region to suit the label's shape, fits it inside the label less a margin and
 * thresholds it to black and white. Pages come from an IPdfPageSource; the default renders with
 * PDFium through Docnet.
 */
using Docnet.Core;
using Docnet.Core.Models;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Printing;

public static class PdfLabels
{
    public static IPdfPageSource Source { get; set; } = new PdfiumPageSource();

    public static List<PdfLabelRegion> FindLabels(byte[] pdf, PdfCropMode crop)
    {
        var found = new List<PdfLabelRegion>();
        for (int page = 0; page < Source.PageCount(pdf); page++)
        {
            var (w, h) = Source.PageSize(pdf, page);
            double hw = w / 2, hh = h / 2;
            switch (crop)
            {
                case PdfCropMode.WholePage: found.Add(new(page, 0, 0, w, h)); break;
                case PdfCropMode.TopHalf: found.Add(new(page, 0, 0, w, hh)); break;
                case PdfCropMode.BottomHalf: found.Add(new(page, 0, hh, w, hh)); break;
                case PdfCropMode.LeftHalf: found.Add(new(page, 0, 0, hw, h)); break;
                case PdfCropMode.RightHalf: found.Add(new(page, hw, 0, hw, h)); break;
                case PdfCropMode.Quarters:
                    found.AddRange([new(page, 0, 0, hw, hh), new(page, hw, 0, hw, hh), new(page, 0, hh, hw, hh), new(page, hw, hh, hw, hh)]);
                    break;
                default: found.Add(PrintedArea(pdf, page, w, h)); break;
            }
        }
        return found;
    }

    /// <summary>The box round everything printed on the page, with a little room; a blank page gives the whole page.</summary>
    private static PdfLabelRegion PrintedArea(byte[] pdf, int page, double w, double h)
    {
        const double dpi = 50;
        var g = Source.RenderPage(pdf, page, dpi);
        int x0 = g.Width, y0 = g.Height, x1 = -1, y1 = -1;
        for (int y = 0; y < g.Height; y++)
            for (int x = 0; x < g.Width; x++)
                if (g[x, y] < 200) { x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x); y1 = Math.Max(y1, y); }
        if (x1 < 0) return new(page, 0, 0, w, h);
        double pt = 72 / dpi, pad = 4;
        double left = Math.Max(0, x0 * pt - pad), top = Math.Max(0, y0 * pt - pad);
        return new(page, left, top, Math.Min(w, (x1 + 1) * pt + pad) - left, Math.Min(h, (y1 + 1) * pt + pad) - top);
    }

    /// <summary>
    /// The region as a label of the stock's size at <paramref name="dpi"/>: turned as asked (Auto
    /// turns it when its shape and the label's differ), fitted within <paramref name="marginMm"/>
    /// of each edge and centred; pixels darker than <paramref name="threshold"/> print.
    /// </summary>
    public static MonoBitmap MakeLabel(byte[] pdf, PdfLabelRegion r, LabelStock stock, int dpi,
                                       PdfRotate rotate, int threshold, double marginMm)
    {
        int W = Math.Max(8, PrinterEncoders.MmToDots(stock.WidthMm, dpi)), H = Math.Max(8, PrinterEncoders.MmToDots(stock.HeightMm, dpi));
        if (rotate == PdfRotate.Auto)
            rotate = (r.W > r.H) != (W > H) && Math.Abs(r.W - r.H) > 1 && W != H ? PdfRotate.Right90 : PdfRotate.None;
        bool quarter = rotate is PdfRotate.Right90 or PdfRotate.Left90;
        double m = PrinterEncoders.MmToDots(marginMm, dpi);
        double rw = quarter ? r.H : r.W, rh = quarter ? r.W : r.H;               // points, as it will stand
        double scale = Math.Min((W - 2 * m) / rw, (H - 2 * m) / rh);               // dots per point
        if (scale <= 0) scale = Math.Min(W / rw, H / rh);
        var g = Source.RenderPage(pdf, r.Page, scale * 72);
        int cw = (int)Math.Round(r.W * scale), ch = (int)Math.Round(r.H * scale);
        int ox = (int)Math.Round(r.X * scale), oy = (int)Math.Round(r.Y * scale);
        int tw = quarter ? ch : cw, th = quarter ? cw : ch;
        int left = (W - tw) / 2, top = (H - th) / 2;
        var b = new MonoBitmap(W, H);
        for (int y = 0; y < ch; y++)
            for (int x = 0; x < cw; x++)
            {
                int sx = ox + x, sy = oy + y;
                if (sx >= g.Width || sy >= g.Height || g[sx, sy] >= threshold) continue;
                var (dx, dy) = rotate switch
                {
                    PdfRotate.Right90 => (ch - 1 - y, x),
                    PdfRotate.Left90 => (y, cw - 1 - x),
                    PdfRotate.UpsideDown => (cw - 1 - x, ch - 1 - y),
                    _ => (x, y),
                };
                b[left + dx, top + dy] = true;
            }
        return b;
    }
}

/// <summary>PDF pages through PDFium (Docnet). Sizes are in points, 72 to the inch.</summary>
public sealed class PdfiumPageSource : IPdfPageSource
{
    private static readonly object Gate = new();

    public int PageCount(byte[] pdf)
    {
        lock (Gate) { using var doc = DocLib.Instance.GetDocReader(pdf, new PageDimensions(1.0)); return doc.GetPageCount(); }
    }

    public (double, double) PageSize(byte[] pdf, int page)
    {
        lock (Gate)
        {
            using var doc = DocLib.Instance.GetDocReader(pdf, new PageDimensions(1.0));
            using var p = doc.GetPageReader(page);
            return (p.GetPageWidth(), p.GetPageHeight());
        }
    }

    public GrayImage RenderPage(byte[] pdf, int page, double dpi)
    {
        lock (Gate)
        {
            using var doc = DocLib.Instance.GetDocReader(pdf, new PageDimensions(dpi / 72.0));
            using var p = doc.GetPageReader(page);
            int w = p.GetPageWidth(), h = p.GetPageHeight();
            var bgra = p.GetImage();
            var px = new byte[w * h];
            for (int i = 0; i < px.Length; i++)
            {
                int b = bgra[4 * i], g = bgra[4 * i + 1], r = bgra[4 * i + 2], a = bgra[4 * i + 3];
                int lum = (r * 299 + g * 587 + b * 114) / 1000;
                px[i] = (byte)((lum * a + 255 * (255 - a)) / 255);   // unpainted pixels are clear: white paper
            }
            return new GrayImage(w, h, px);
        }
    }
}
