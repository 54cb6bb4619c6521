/*
 * Converts label lengths, which stay stored in millimetres, to and from the unit the operator
 * picked, held in the shared static Current. FromMm and ToMm divide or multiply by MmPer(Current),
 * and Format, WithUnit, Size and Step build on them for display. TryParseToMm turns typed text
 * back into millimetres, and Key and Parse map a unit to and from its options-file text. Because
 * Current is global, changing it changes every later display and how every bare typed number is
 * read.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace SelnoVex.Core.Model;

/// <summary>
/// Length <b>display</b> helpers. Label dimensions are still stored in
/// millimetres; this only changes how a number is shown, typed, and offered
/// on the screen. A label a customer has already made is the same label in
/// any unit.
/// </summary>
public static class Units
{
    /// <summary>The length unit to write numbers in.</summary>
    public static LengthUnit Current { get; set; } = LengthUnit.Millimetre;

    /// <summary>The text stored in the options file for a unit.</summary>
    public static string Key(LengthUnit u) => u switch
    {
        LengthUnit.Centimetre => "cm",
        LengthUnit.Inch => "in",
        _ => "mm",
    };

    /// <summary>How many millimetres are one of <paramref name="u"/>.</summary>
    public static double MmPer(LengthUnit u) => u switch
    {
        LengthUnit.Centimetre => 10.0,
        LengthUnit.Inch => 25.4,
        _ => 1.0,
    };

    /// <summary>The unit's short name (mm, cm, in).</summary>
    public static string Suffix(LengthUnit u) => u switch
    {
        LengthUnit.Centimetre => "cm",
        LengthUnit.Inch => "in",
        _ => "mm",
    };

    /// <summary>
    /// The unit's full name with its short form in brackets; any value not named here reads as
    /// millimetres, as in the other switches.
    /// </summary>
    public static string Name(LengthUnit u) => u switch
    {
        LengthUnit.Centimetre => "Centimetres (cm)",
        LengthUnit.Inch => "Inches (in)",
        _ => "Millimetres (mm)",
    };

    /// <summary>The current unit's short name.</summary>
    public static string Suffix() => Suffix(Current);

    /// <summary>A stored (mm) value as the display number.</summary>
    public static double FromMm(double mm) => mm / MmPer(Current);

    /// <summary>A display number back to millimetres for storage.</summary>
    public static double ToMm(double v) => v * MmPer(Current);

    // --- formatting --------------------------------------------------------
    //
    // mm keeps up to two decimals; cm and inch keep up to three.

    /// <summary>A stored value as the display number, without the unit (margins, bleed, nudge).</summary>
    public static string Format(double mm)
    {
        // The stored millimetres are divided by the current unit's size, so in inches 50 mm
        // becomes 50 / 25.4 = 1.9685…, which is shown as 1.969.
        var v = FromMm(mm);
        // "0.##" and "0.###" round and drop trailing zeros, so 37.5 mm shows as 37.5, not 37.50.
        // The current culture may write a comma as the decimal sign, and TryParseToMm reads either
        // sign back.
        return v.ToString(Current == LengthUnit.Millimetre ? "0.##" : "0.###", CultureInfo.CurrentCulture);
    }

    /// <summary>A stored length with its unit: <c>2"</c> / <c>12.5 mm</c>.</summary>
    public static string WithUnit(double mm) => Format(mm) + (Current == LengthUnit.Inch ? "\"" : " " + Suffix());

    /// <summary>A label's width × height with its unit: <c>100 × 37.5 mm</c> / <c>3.937 × 1.476 in</c>.</summary>
    public static string Size(double wMm, double hMm) =>
        Current == LengthUnit.Inch
            ? $"{Format(wMm)} × {Format(hMm)} in"
            : $"{Format(wMm)} × {Format(hMm)} {Suffix()}";

    /// <summary>A stepper increment in the current unit. mm is the step as given; the rest are snapped to an awkward-free ladder.</summary>
    public static double Step(double mmStep) => Current switch
    {
        LengthUnit.Centimetre => Math.Max(0.01, mmStep / 10.0),
        LengthUnit.Inch => mmStep >= 1 ? 0.05 : 0.01,
        _ => mmStep,
    };

    // --- typed input -------------------------------------------------------

    private static readonly Regex Typed = new(@"^\s*(?<n>[-+]?\d+(?:[.,]\d+)?)\s*(?<u>mm|cm|in|inch|inches|""|”|″)?\s*$", RegexOptions.IgnoreCase);

    /// <summary>
    /// Reads what the operator typed — <c>50mm</c>, <c>5cm</c>, <c>2in</c>, <c>2"</c> or a bare number —
    /// into millimetres. A bare number is in the current unit, so a customer who has set inches can type <c>2</c>.
    /// Returns false when there is no number (the caller leaves the field as it was).
    /// </summary>
    public static bool TryParseToMm(string? text, out double mm)
    {
        // An out value must be set on every path, so the false returns below leave mm at 0.
        mm = 0;
        // Null is matched as empty text, which fails. The pattern needs at least one digit before
        // any decimal part, so ".5" is refused. It allows one optional unit and surrounding
        // spaces, and ignores case, so "2 IN" matches.
        var m = Typed.Match(text ?? "");
        if (!m.Success) return false;
        // A comma is taken as the decimal point, and the invariant culture is used, so "2,5" and
        // "2.5" both read as 2.5 on any PC.
        if (!double.TryParse(m.Groups["n"].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return false;
        // Lower-casing lets "CM" or "Inch" hit the cases below. A missing unit gives null, which
        // falls to the default case.
        var u = m.Groups["u"].Success ? m.Groups["u"].Value.ToLowerInvariant() : null;
        // A named unit wins over Current, so "2cm" is always 20 mm. A bare "2" goes through ToMm,
        // giving 50.8 mm when Current is inches and 2 mm when it is millimetres.
        mm = u switch
        {
            "mm" => n,
            "cm" => n * 10.0,
            "in" or "inch" or "inches" or "\"" or "”" or "″" => n * 25.4,
            _ => ToMm(n),
        };
        return true;
    }

    /// <summary>The unit named in the options file, defaulting to millimetres.</summary>
    public static LengthUnit Parse(string? s) => s switch
    {
        "cm" => LengthUnit.Centimetre,
        "in" => LengthUnit.Inch,
        _ => LengthUnit.Millimetre,
    };
}
