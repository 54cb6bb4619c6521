/*
 * Renders icon definitions into a WPF DrawingContext on a 24-unit design grid scaled into a
 * caller's box. Draw pushes one transform for the box, then paints ring parts, the definition's
 * own parts (optionally shrunk about the grid centre) and slash parts, so later parts cover
 * earlier ones. DrawPart turns each part into a filled or stroked geometry. Path geometries are
 * parsed once into a shared, locked cache and frozen. Preview records the same drawing into a
 * frozen image with default brushes.
 */
using System.Windows;
using System.Windows.Media;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Rendering;

/// <summary>
/// Draws the small built-in icon set from <see cref="IconLibrary"/>.
/// </summary>
public static class IconDrawing
{
    /// <summary>Geometry cache, keyed by path data.</summary>
    private static readonly Dictionary<string, Geometry> Cache = [];

    /// <summary>
    /// Unparseable path data caches Geometry.Empty, so a bad part draws nothing and is not reparsed
    /// on later calls.
    /// </summary>
    private static Geometry Path(string data)
    {
        // The lock keeps concurrent callers from corrupting the shared dictionary, and freezing
        // lets a cached geometry be used from any thread.
        lock (Cache)
        {
            if (Cache.TryGetValue(data, out var g)) return g;
            try { g = Geometry.Parse(data); }
            catch { g = Geometry.Empty; }
            g.Freeze();
            return Cache[data] = g;
        }
    }

    /// <summary>A text glyph as geometry, so it draws like the path parts.</summary>
    private static Geometry TextGeometry(IconPart p)
    {
        var ft = new FormattedText(p.Data,
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            new Typeface(new FontFamily(p.Font), FontStyles.Normal,
                p.Bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal),
            p.Size, Brushes.Black, 1.0);
        // Centres the text horizontally on X and puts its baseline on Y; for example, a 10-wide
        // glyph at X=12 starts at 7.
        return ft.BuildGeometry(new Point(p.X - ft.WidthIncludingTrailingWhitespace / 2,
            p.Y - ft.Baseline));
    }

    /// <summary>
    /// Draws <paramref name="def"/> inside <paramref name="box"/>.
    /// <paramref name="stretch"/> fills the box; otherwise it's centred square.
    /// </summary>
    public static void Draw(DrawingContext dc, IconDef def, Rect box, Brush main, Brush accent,
        bool stretch = false)
    {
        // One grid unit maps to sx by sy box units; a 48×24 box gives sx=2 and sy=1, and without
        // stretch both become 1.
        var sx = box.Width / 24;
        var sy = box.Height / 24;
        if (!stretch)
        {
            sx = sy = Math.Min(sx, sy);
        }

        // Centres the scaled grid in the box: with that box and scale 1, ox = X + (48 − 24)/2 = X
        // + 12.
        var ox = box.X + (box.Width - 24 * sx) / 2;
        var oy = box.Y + (box.Height - 24 * sy) / 2;
        dc.PushTransform(new MatrixTransform(sx, 0, 0, sy, ox, oy));
        try
        {
            foreach (var p in IconLibrary.RingFor(def))
            {
                DrawPart(dc, p, main, accent);
            }

            // Inner-ring symbols shrink about the 12,12 centre, so a symbol always sits
            // inside its rings.
            var scale = IconLibrary.SymbolScale(def);
            if (scale != 1.0)
            {
                // Scales about (12,12): a point p maps to 12 + scale·(p − 12), so with scale 0.5
                // the corner 0 maps to 6 and the centre stays put.
                dc.PushTransform(new MatrixTransform(scale, 0, 0, scale, 12d * (1 - scale), 12d * (1 - scale)));
            }

            foreach (var p in def.Parts)
            {
                DrawPart(dc, p, main, accent);
            }

            // Pops the symbol transform before the slash, so the slash uses the full grid.
            if (scale != 1.0)
            {
                dc.Pop();
            }

            // Prohibition slash on top, so it cuts across the whole symbol.
            foreach (var p in IconLibrary.SlashFor(def))
            {
                DrawPart(dc, p, main, accent);
            }
        }
        finally
        {
            // Pops the box transform even if a part throws, keeping the context's push and pop
            // calls balanced.
            dc.Pop();
        }
    }

    private static void DrawPart(DrawingContext dc, IconPart p, Brush main, Brush accent)
    {
        // A kind with no case here draws nothing.
        switch (p.Kind)
        {
            case IconPartKind.Fill:
                dc.DrawGeometry(main, null, Path(p.Data));
                break;
            case IconPartKind.Accent:
                dc.DrawGeometry(accent, null, Path(p.Data));
                break;
            // Knockouts paint opaque white over earlier parts rather than erasing them.
            case IconPartKind.Knockout:
                dc.DrawGeometry(Brushes.White, null, Path(p.Data));
                break;
            case IconPartKind.Stroke:
                dc.DrawGeometry(null, Pen(main, p.Width), Path(p.Data));
                break;
            case IconPartKind.KnockoutStroke:
                dc.DrawGeometry(null, Pen(Brushes.White, p.Width), Path(p.Data));
                break;
            case IconPartKind.Text:
                dc.DrawGeometry(main, null, TextGeometry(p));
                break;
            case IconPartKind.KnockoutText:
                dc.DrawGeometry(Brushes.White, null, TextGeometry(p));
                break;
        }
    }

    private static Pen Pen(Brush b, double w)
    {
        // Round caps and joins; the pen is frozen but built anew for each stroked part.
        var p = new Pen(b, w) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
        p.Freeze();
        return p;
    }

    /// <summary>Standalone 24 × 24 image.</summary>
    public static ImageSource Preview(IconDef def, Brush? main = null, Brush? accent = null)
    {
        var g = new DrawingGroup();
        using (var dc = g.Open())
        {
            // The transparent rectangle fixes the drawing's bounds at 0,0 to 24,24, so the image
            // keeps its full size even when parts don't reach the edges.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 24, 24));
            Draw(dc, def, new Rect(0, 0, 24, 24), main ?? Brushes.Black, accent ?? new SolidColorBrush(Color.FromRgb(0xD3, 0x2F, 0x2F)));
        }
        // Freezing makes the drawing and image immutable, so they can be shared across threads.
        g.Freeze();
        var img = new DrawingImage(g);
        img.Freeze();
        return img;
    }
}
