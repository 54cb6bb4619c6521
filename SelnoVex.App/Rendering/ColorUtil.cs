/*
 * Colour helpers for the renderer: parsing colour strings, a weighted luminance score for mono
 * decisions, and frozen brushes shared from one lock-guarded cache.
 */
using System.Windows.Media;

namespace SelnoVex.App.Rendering;

public static class ColorUtil
{
    public static Color? Parse(string? hex)
    {
        if (string.IsNullOrWhiteSpace(hex)) return null;
        // Any unparseable string yields null, so callers fall back to their defaults.
        try { return (Color)ColorConverter.ConvertFromString(hex.Trim()); }
        catch { return null; }
    }

    public static bool IsDefaultText(string? hex) => string.IsNullOrWhiteSpace(hex) || Parse(hex) == Colors.Black;

    /// <summary>
    /// Weighted RGB sum from 0 for black to 255 for white.
    /// </summary>
    public static double Luminance(Color c) => 0.299 * c.R + 0.587 * c.G + 0.114 * c.B;

    // frozen brush cache — created lazily so it is safe off the UI thread
    static readonly Dictionary<Color, SolidColorBrush> Brushes = new();
    public static SolidColorBrush Brush(Color c)
    {
        lock (Brushes)
        {
            if (Brushes.TryGetValue(c, out var b)) return b;
            b = new SolidColorBrush(c);
            b.Freeze();
            return Brushes[c] = b;
        }
    }
}
