/*
 * Holds one weight reading from a scale and the rules for using it. Any driver's Read fills a
 * ScaleReading with net weight, tare and status flags. The application then checks Valid before it
 * uses the weight, and turns grams into kilogram text with FormatKg.
 */
using System.Globalization;

namespace SelnoVex.Core.Weighing;

/// <summary>One weighing as reported by the scale.</summary>
public sealed record ScaleReading
{
    /// <summary>Net weight on the pan, in grams.</summary>
    public decimal NetG { get; init; }

    /// <summary>Tare currently set on the scale, in grams (0 when none).</summary>
    public decimal TareG { get; init; }

    /// <summary>NetG + TareG.</summary>
    public decimal GrossG => NetG + TareG;

    /// <summary>
    /// These four flags are filled in by each driver from its own protocol. Overload and Underload
    /// also make Valid false.
    /// </summary>
    public bool Stable { get; init; }
    public bool AtZero { get; init; }
    public bool Overload { get; init; }
    public bool Underload { get; init; }
    public bool HasTare => TareG != 0;

    /// <summary>Whether this protocol reports stability at all (some only stream weight).</summary>
    public bool HasStableFlag { get; init; } = true;

    /// <summary>Price the scale itself computed, when the protocol carries one (Dialog 06).</summary>
    public decimal? ScaleUnitPrice { get; init; }
    public decimal? ScaleTotalPrice { get; init; }

    /// <summary>Optional message from the scale.</summary>
    public string? Message { get; init; }

    /// <summary>
    /// Raw keeps the received text or status line for the log. Time is taken when the record is
    /// built, not when the scale measured.
    /// </summary>
    public string Raw { get; init; } = "";
    public DateTime Time { get; init; } = DateTime.Now;

    /// <summary>Weight value the application can trust.</summary>
    public bool Valid => !Overload && !Underload && Message == null;

    /// <summary>Text for the "kg" variables, e.g. 717 g → "0.717".</summary>
    public static string FormatKg(decimal grams)
        => (grams / 1000m).ToString("0.000", CultureInfo.InvariantCulture);
}
