/*
 * Holds one label-roll preset and compares it with a label's LabelStock. FromStock builds a preset
 * from a label plus an optional PrinterProfile. Matches decides whether a label fits the roll, and
 * Mismatch turns a failed match into an operator message. All display texts use the invariant
 * culture.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Printing;

/// <summary>
/// A named roll of labels: the size, the gap, and the print settings that go
/// with it. The operator chooses the roll and sees what it is.
/// </summary>
public sealed class RollPreset
{
    public string Name { get; set; } = "";
    public double WidthMm { get; set; } = 50;
    public double HeightMm { get; set; } = 30;
    public double GapMm { get; set; } = 2;
    public int Columns { get; set; } = 1;
    public MediaSensing Media { get; set; } = MediaSensing.Gap;
    public int Darkness { get; set; } = 8;
    public int SpeedIps { get; set; } = 4;

    /// <summary>The printer's image offset that ships with this roll.</summary>
    public double OffsetXmm { get; set; }
    public double OffsetYmm { get; set; }

    /// <summary>
    /// For example, 62 × 29 with 2 columns gives "62 × 29 mm, 2 across". The format "0.#" keeps at
    /// most one decimal and drops a trailing zero.
    /// </summary>
    public string SizeText => WidthMm.ToString("0.#", Inv) + " × " + HeightMm.ToString("0.#", Inv) + " mm"
                              + (Columns > 1 ? $", {Columns} across" : "");

    public string Describe()
    {
        string sizes = SizeText;
        // Black mark reuses GapMm as the mark length, and continuous has no gap to show. Every
        // other mode is described as a gap.
        string how = Media switch
        {
            MediaSensing.BlackMark => "black mark " + GapMm.ToString("0.#", Inv) + " mm",
            MediaSensing.Continuous => "continuous",
            _ => "gap " + GapMm.ToString("0.#", Inv) + " mm",
        };
        return $"{sizes} · {how} · darkness {Darkness}";
    }

    public override string ToString() => string.IsNullOrWhiteSpace(Name) ? SizeText : Name;

    /// <summary>
    /// A shallow copy is enough because every property is a value or an immutable string. Editing
    /// the copy leaves the original unchanged.
    /// </summary>
    public RollPreset Clone() => (RollPreset)MemberwiseClone();

    /// <summary>A roll remembered from a label's own size, gap and columns,
    /// with the printer tuning attached (media, darkness, speed, offsets).</summary>
    public static RollPreset FromStock(LabelStock s, PrinterProfile? p, string? name = null) => new()
    {
        Name = string.IsNullOrWhiteSpace(name) ? s.WidthMm.ToString("0.#", Inv) + " × " + s.HeightMm.ToString("0.#", Inv) + " labels" : name!,
        WidthMm = s.WidthMm, HeightMm = s.HeightMm, GapMm = s.GapMm, Columns = Math.Max(1, s.Columns),
        Media = p?.Media ?? MediaSensing.Gap,
        Darkness = p?.Darkness ?? 8, SpeedIps = p?.SpeedIps ?? 4,
        OffsetXmm = p?.OffsetXmm ?? 0, OffsetYmm = p?.OffsetYmm ?? 0,
    };

    /// <summary>
    /// Each side may differ by up to 1 mm, and column counts below 1 count as 1. A 50 × 30 preset
    /// matches a 50.8 × 29.5 label but not a 30 × 50 one.
    /// </summary>
    public bool Matches(LabelStock s) =>
        Math.Abs(s.WidthMm - WidthMm) <= 1 && Math.Abs(s.HeightMm - HeightMm) <= 1
        && Math.Max(1, s.Columns) == Math.Max(1, Columns);

    /// <summary>The report an operator needs when the label and the loaded roll
    /// disagree: what was asked for, what is loaded, and the likeliest cause,
    /// a label designed the wrong way round.</summary>
    public string? Mismatch(LabelStock s, string printerName)
    {
        if (Matches(s)) return null;
        string wanted = s.WidthMm.ToString("0.#", Inv) + " × " + s.HeightMm.ToString("0.#", Inv) + " mm"
                        + (s.Columns > 1 ? $", {s.Columns} across" : "");
        string msg = $"This label is {wanted}, but {printerName} has {SizeText} labels loaded (\"{this}\").";
        // For example, a 30 × 50 label against a 50 × 30 roll adds the turn-round hint.
        if (Math.Abs(s.WidthMm - HeightMm) <= 1 && Math.Abs(s.HeightMm - WidthMm) <= 1
            && !(Math.Abs(s.WidthMm - WidthMm) <= 1 && Math.Abs(s.HeightMm - HeightMm) <= 1))
            msg += " The sizes are the same turned round: check which way the label is designed.";
        return msg;
    }

    /// <summary>
    /// The invariant culture keeps the decimal point a dot whatever the system locale.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
}
