/*
 * Works out, from a nominal weight in grams, a tolerable negative error and two thresholds derived
 * from it, and describes the outcome of weighing one pack. TneG picks a band by nominal weight,
 * where some bands give a flat gram amount and others a percentage rounded to one decimal place.
 * MinimumG and InadequateBelowG subtract one and two times that error from the nominal. PackResult
 * holds a pack's weights, prices, check outcome, barcode and any reduction as init-only values.
 */
namespace SelnoVex.Core.Weighing;

public static class PackRules
{
    // Tolerable negative error for a pack of the given nominal weight.
    public static decimal TneG(decimal nominalG)
    {
        var n = nominalG;
        // Zero or negative nominal weights get no tolerance, so MinimumG then equals the nominal
        // itself.
        if (n <= 0m) return 0m;
        // Bands are tested in ascending order and each upper bound is inclusive; e.g. 40 g gives
        // 40 × 0.09 = 3.6 g.
        if (n <= 50m) return Math.Round(n * 0.09m, 1);
        // Flat bands join their neighbours without a jump: 50 g × 0.09 and 100 g × 0.045 both give
        // 4.5 g.
        if (n <= 100m) return 4.5m;
        if (n <= 200m) return Math.Round(n * 0.045m, 1);
        if (n <= 300m) return 9m;
        // Example: 400 g gives 400 × 0.03 = 12 g, so MinimumG is 388 g.
        if (n <= 500m) return Math.Round(n * 0.03m, 1);
        if (n <= 1000m) return 15m;
        if (n <= 10000m) return Math.Round(n * 0.015m, 1);
        if (n <= 15000m) return 150m;
        // Above 15000 g the tolerance is 1%, e.g. 20000 g gives 200 g.
        return Math.Round(n * 0.01m, 1);
    }

    public static decimal MinimumG(decimal nominalG) => nominalG - TneG(nominalG);

    /// <summary>
    /// Twice the tolerance below nominal; e.g. 400 g gives 400 − 24 = 376 g.
    /// </summary>
    public static decimal InadequateBelowG(decimal nominalG) => nominalG - 2m * TneG(nominalG);
}

public sealed class PackResult
{
    public SaleType SaleType { get; init; }
    public decimal NetG { get; init; }
    public decimal TareG { get; init; }
    public decimal? PricePerKg { get; init; }
    public decimal? Total { get; init; }
    public bool ShowPrice { get; init; }
    public PriceSource PriceSource { get; init; }
    public int? Pieces { get; init; }
    public decimal? NominalG { get; init; }
    public CheckResult Check { get; init; }
    public string CheckMessage { get; init; }
    public bool Allowed { get; init; } = true;
    public string Batch { get; init; } = "";
    public string Barcode { get; init; } = "";
    public DateTime Packed { get; init; }
    public DateTime? DateMark { get; init; }
    public DateKind DateKind { get; init; }
    public string? BarcodeError { get; init; }
    public decimal? OriginalTotal { get; init; }
    public decimal? OriginalPricePerKg { get; init; }
    public Reduction? Reduction { get; init; }
    /// <summary>
    /// True only when a reduction is set and both totals exist and differ, so a reduction that
    /// leaves the total unchanged does not count as discounted.
    /// </summary>
    public bool Discounted => Reduction is not null && OriginalTotal is not null && Total is not null && Total != OriginalTotal;
}
