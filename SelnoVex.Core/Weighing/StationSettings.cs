/*
 * Holds one packing station's settings as mutable properties with defaults, and turns some of them
 * into usable values. PatternFor chooses the barcode pattern for a sale type, depending on whether
 * a price is shown. ParseReductionPresets and ParseTares read delimited setting strings into
 * numbers with invariant culture, silently dropping entries that do not parse.
 */
using System.Globalization;

namespace SelnoVex.Core.Weighing;

public sealed class StationSettings
{
    public string StationName { get; set; } = "Packing 1";
    public long? PrinterId { get; set; }
    public bool AutoPrint { get; set; }
    public bool AllowManualWeight { get; set; }
    public bool PriceOn { get; set; } = true;
    public bool EposWatch { get; set; }
    public bool AllowPriceOverride { get; set; }
    public string BarcodePattern { get; set; } = "02IIIIVPPPPPC";
    public string WeightBarcodePattern { get; set; } = "02IIIIIWWWWWC";
    public string DefaultTemplate { get; set; } = "Butcher — weighed pack 58×60";
    public string PedalKey { get; set; } = "F12";
    public string PriceRounding { get; set; } = "nearest";
    public string BatchFormat { get; set; } = "{date}-{plu}";
    public string PresetTares { get; set; } = "Small tub=12;Large tub=22;Tray=18;Bag=4";
    public string EposFolder { get; set; } = "";

    // Per-sale-type barcode patterns. Each falls back to BarcodePattern
    // when blank, so existing installs keep working unchanged.
    public string CountBarcodePattern { get; set; } = "";
    public string FixedBarcodePattern { get; set; } = "";
    public string EachBarcodePattern { get; set; } = "";

    public string PackingMode { get; set; } = "normal";
    public string TotalPlu { get; set; } = "9999";
    public string TotalTemplate { get; set; } = "Add-up total 58×40";
    public string TotalBarcodePattern { get; set; } = "02IIIIVPPPPPC";
    public bool AddUpItemLabels { get; set; } = true;
    public string ReducedTemplate { get; set; } = "Reduced to clear 58×40";
    public string ReductionPresets { get; set; } = "25;50;75";
    public bool ReductionNeedsPin { get; set; } = true;

    public string PatternFor(SaleType t, bool withPrice)
    {
        // Without a price every sale type uses the weight pattern, whatever its per-type pattern
        // holds.
        if (!withPrice) return WeightBarcodePattern;
        // Any sale type not listed maps to an empty string, so it too falls back to BarcodePattern
        // below.
        var p = t switch
        {
            SaleType.Count => CountBarcodePattern,
            SaleType.FixedWeight => FixedBarcodePattern,
            SaleType.Each => EachBarcodePattern,
            _ => ""
        };
        // Whitespace-only counts as blank, so a pattern of spaces also falls back.
        return string.IsNullOrWhiteSpace(p) ? BarcodePattern : p;
    }

    // Percent presets between 0 and 100, separated by ';', ',' or spaces; a trailing '%' is allowed.
    public List<decimal> ParseReductionPresets() =>
        (ReductionPresets ?? "").Split(new[] { ';', ',', ' ' })
            .Select(x => decimal.TryParse(x.Trim().TrimEnd('%'), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : -1m)
            .Where(v => v > 0m && v < 100m)
            .ToList();

    // "Name=grams;Name=grams", a trailing 'g' on the grams is allowed.
    public static List<(string Name, decimal Grams)> ParseTares(string s)
    {
        var list = new List<(string Name, decimal Grams)>();
        // A null string gives an empty list; empty segments from doubled or trailing ';' are
        // skipped and each piece is trimmed.
        foreach (var part in (s ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Splitting into at most two parts leaves any further '=' in the grams text, which
            // then fails to parse and drops the entry; e.g. "Tray=18g" gives ("Tray", 18).
            var kv = part.Split('=', 2);
            // Entries without '=' or with unparsable grams are dropped; names are not checked, so
            // duplicate or empty names are kept, and negative grams are accepted.
            if (kv.Length == 2 && decimal.TryParse(kv[1].Trim().TrimEnd('g'), NumberStyles.Number, CultureInfo.InvariantCulture, out var g))
                list.Add((kv[0].Trim(), g));
        }
        return list;
    }
}
