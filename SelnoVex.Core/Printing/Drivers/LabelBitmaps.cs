/*
 * Rotates 1-bit label bitmaps a quarter turn either way and pads them out to a fixed print-head
 * width, building each result as a new bitmap.
 */
namespace SelnoVex.Core.Printing.Drivers;

/// <summary>Shared 1-bit-bitmap transforms the driver encoders use.</summary>
public static class LabelBitmaps
{
    /// <summary>Rotate 90° clockwise: width/height swap, (x,y) → (H-1-y, x).</summary>
    public static MonoBitmap Rotate90(MonoBitmap b)
    {
        var o = new MonoBitmap(b.Height, b.Width);
        for (int y = 0; y < b.Height; y++)
            for (int x = 0; x < b.Width; x++)
                if (b[x, y]) o[b.Height - 1 - y, x] = true;
        return o;
    }

    /// <summary>Rotate 90° counter-clockwise.</summary>
    public static MonoBitmap Rotate90Ccw(MonoBitmap b)
    {
        var o = new MonoBitmap(b.Height, b.Width);
        for (int y = 0; y < b.Height; y++)
            for (int x = 0; x < b.Width; x++)
                if (b[x, y]) o[y, b.Width - 1 - x] = true;
        return o;
    }

    /// <summary>
    /// Place a label on a fixed-width print head, centred unless <paramref name="centre"/>
    /// is false. Returns the input unchanged when already <paramref name="width"/> wide.
    /// </summary>
    public static MonoBitmap FitWidth(MonoBitmap b, int width, bool centre = true)
    {
        if (b.Width == width) return b;
        var o = new MonoBitmap(width, b.Height);
        // A 300-dot label on a 384-dot head gets a 42-dot left margin, and an odd difference
        // leaves the extra dot on the right.
        int ox = centre ? (width - b.Width) / 2 : 0;
        o.Blit(b, ox, 0);
        return o;
    }
}
