/*
 * Carries the inputs for resolving fields on one print, together with the process-wide defaults a
 * context starts from. DefaultCurrency is copied into CurrencySymbol and the clock is read into
 * Now when a context is built, so changing the static later leaves existing contexts as they are,
 * while GlobalFields stays shared by all. For turns a null row into an empty one and preview into
 * MissingAsEmpty = false; the properties are init-only and fixed once built.
 */
namespace SelnoVex.Core.Fields;

/// <summary>
/// What a caller supplies when fields are resolved for one print: the
/// data row, the running counter, the currency and the clock.
/// </summary>
public class FieldContext
{
    /// <summary>The currency symbol a new context starts with.</summary>
    public static string DefaultCurrency { get; set; } = "£";

    /// <summary>
    /// Fields every label can use, such as the business details. Set by
    /// the host at startup; empty by default.
    /// </summary>
    public static IReadOnlyDictionary<string, string> GlobalFields { get; set; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The business field names #GlobalFields is expected to carry.
    /// </summary>
    public static readonly string[] BusinessFieldNames = ["business_name", "business_phone"];

    /// <summary>
    /// A context for one data row. A preview shows missing fields rather
    /// than drawing them empty.
    /// </summary>
    public static FieldContext For(IReadOnlyDictionary<string, string>? row, long counter = 1, bool preview = false) =>
        new() { Row = row ?? new Dictionary<string, string>(), Counter = counter, MissingAsEmpty = !preview };

    /// <summary>The data row the fields are read from.</summary>
    public IReadOnlyDictionary<string, string> Row { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// The clock read for date fields. A test pins this the way another
    /// pins #DefaultCurrency.
    /// </summary>
    public DateTime Now { get; init; } = DateTime.Now;

    /// <summary>
    /// Starts at 1, the same as the default in For, when no initialiser sets it.
    /// </summary>
    public long Counter { get; init; } = 1;

    /// <summary>The currency symbol used for prices.</summary>
    public string CurrencySymbol { get; init; } = DefaultCurrency;

    /// <summary>Whether a field with no value is drawn as empty.</summary>
    public bool MissingAsEmpty { get; init; } = true;
}
