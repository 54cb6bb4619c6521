/*
 * Works out everything a pack label and the checkout need from one net weight: `Calculate` runs a
 * sale-type switch for price, piece count and fill check, then applies any offer, then adds the
 * date mark, batch and scale barcode, and returns it all in a `PackResult`. `LabelRow` turns that
 * result and its product into the string fields a label template merges, starting from the
 * product's own row and overwriting or adding the pack fields. `MakeBatch`, `RoundMoney` and
 * `FormatWeight` are helpers shared by both paths, and `Calculate` must run before `LabelRow` for
 * the same pack.
 */
using System.Globalization;
using SelnoVex.Core.Data;

namespace SelnoVex.Core.Weighing;

/// <summary>Turns a net weight into the price / barcode / batch / check decision.</summary>
public static class PackCalculator
{
    /// <summary>
    /// Field names a pack label can merge from the row `LabelRow` builds; that row also carries the
    /// product's own fields and a few extra keys such as tare_g and sale_type.
    /// </summary>
    public static readonly string[] LabelFields =
    [
        "net_weight", "net_kg", "net_g", "net_kg6", "tare", "price_per_kg", "price_per_100g", "total_price",
        "total_pence", "pack_no", "batch", "operator", "station", "packed", "packed_time", "use_by",
        "best_before", "date_label", "date_mark", "piece_count", "nominal", "estimark", "scale_barcode",
        "diet", "was_total", "was_price_per_kg", "saving", "promo_text", "reduced",
        "trace_ref", "born_in", "reared_in", "slaughtered_in", "slaughter_approval",
        "cut_in", "cutting_approval", "trace_text", "total_packs", "total_weight", "total_value",
    ];

    /// <summary>Apply a product's rounding to a money amount: "down" truncates to whole pence, anything else
    /// rounds half away from zero.</summary>
    public static decimal RoundMoney(decimal v, string rounding) =>
        rounding == "down" ? Math.Floor(v * 100) / 100 : Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <param name="batch">Supply a batch instead of computing one — when a pack is reprinted (spec 03.04); a
    /// reprint keeps the pack's original batch.</param>
    public static PackResult Calculate(WeighProduct wp, decimal netG, decimal tareG, StationSettings st,
        DateTime now, string? batch = null, decimal? scaleUnitPrice = null, decimal? scaleTotal = null,
        decimal? priceOverridePerKg = null, Reduction? reduction = null,
        long packNo = 0, int operatorNo = 0)
    {
        // Every value below starts at "no price, passes, allowed", and each sale-type branch only
        // changes what applies to it.
        var type = wp.SaleType;
        // A product's own Always or Never setting wins, and any other setting follows the
        // station's PriceOn switch.
        var showPrice = wp.PriceSetting switch { PriceSetting.Always => true, PriceSetting.Never => false, _ => st.PriceOn };
        decimal? price = null, total = null;
        int? pieces = null;
        var source = PriceSource.None;
        var check = CheckResult.Ok;
        string? checkMessage = null;
        var allowed = true;
        decimal? nominal = null;
        // The product's list price serves as the pack price for FixedWeight and Each and as the
        // per-piece price for Count, and it may be null.
        var listPrice = WeighProduct.FieldNumber(wp.Product.Price);

        switch (type)
        {
            case SaleType.Weighed:
                price = priceOverridePerKg ?? wp.PricePerKg;
                // The scale's own unit price and total are used only when it sent both and no
                // per-kg override was given, so an override always forces a fresh computation.
                if (scaleUnitPrice.HasValue && scaleTotal.HasValue && priceOverridePerKg == null)
                {
                    price = scaleUnitPrice; total = scaleTotal; source = PriceSource.Scale;
                }
                else if (price.HasValue)
                {
                    // Example: 12.50 per kg at 347 g is 4.3375, which rounds to 4.34, or to 4.33
                    // under "down".
                    total = RoundMoney(price.Value * netG / 1000m, st.PriceRounding);
                    source = PriceSource.Computer;
                }

                // A weighed product with no rate can only be packed with its price switched off.
                if (showPrice && price == null) { allowed = false; checkMessage = "This product has no price per kg. Add one in Products or switch the price off."; }
                break;

            case SaleType.FixedWeight:
                nominal = wp.TargetG;
                total = listPrice;
                source = listPrice != null ? PriceSource.Computer : PriceSource.None;
                // Checks run from the lowest threshold up, so a weight below both limits reports
                // Inadequate rather than Underweight; a weight at or above nominal, with no MaxG
                // or not above it, stays Ok.
                if (nominal is > 0)
                {
                    _ = PackRules.TneG(nominal.Value);
                    var floor = PackRules.MinimumG(nominal.Value);
                    var inadequate = PackRules.InadequateBelowG(nominal.Value);
                    if (netG < inadequate)
                    {
                        // The pack holds far less than it should — not an under-fill to re-weigh and take
                        // away, but something that must not be sold (spec 03.02).
                        check = CheckResult.Inadequate; allowed = false;
                        checkMessage = $"Inadequate: {netG:0.#} g is far below {nominal:0.#} g — must not be sold. Add more.";
                    }
                    else if (netG < floor)
                    {
                        // Statutory tolerance has been breached — the pack may not go to sale as it is
                        // (spec 03.01 §1).
                        check = CheckResult.NonStandard; allowed = false;
                        checkMessage = $"Underweight: {netG:0.#} g is below the {floor:0.#} g limit for {nominal:0.#} g packs. Add {floor - netG:0.#} g or more.";
                    }
                    else if (netG < nominal)
                    {
                        check = CheckResult.Under;
                        checkMessage = $"Within tolerance but under {nominal:0.#} g (−{nominal.Value - netG:0.#} g). Keep the average at or above {nominal:0.#} g.";
                    }
                    else if (wp.MaxG is { } top && netG > top)
                    {
                        check = CheckResult.Over;
                        checkMessage = $"Over the {top:0.#} g upper limit by {netG - top:0.#} g — you are giving product away.";
                    }
                }
                else { allowed = false; checkMessage = "Set the pack weight (target g) for this fixed-weight product in Products."; }

                // `??=` keeps any fill-check message already set, while `allowed` still becomes
                // false.
                if (showPrice && listPrice == null) { allowed = false; checkMessage ??= "This product has no price. Add one in Products or switch the price off."; }
                break;

            case SaleType.Count:
                if (wp.PieceG is > 0)
                {
                    // The piece count is the net weight over one piece's weight, rounded half away
                    // from zero: 530 g at 100 g gives 5 pieces, and 550 g gives 6.
                    pieces = (int)Math.Round(netG / wp.PieceG.Value, MidpointRounding.AwayFromZero);
                }
                else { allowed = false; checkMessage = "Set the weight of one piece (piece g) for this product in Products."; }

                if (listPrice != null && pieces.HasValue)
                {
                    // PricePerKg stays null for counted goods, so only the total is priced here.
                    total = RoundMoney(listPrice.Value * pieces.Value, st.PriceRounding);
                    source = PriceSource.Computer;
                }
                if (showPrice && listPrice == null) { allowed = false; checkMessage ??= "This product has no price per piece."; }
                break;

            case SaleType.Each:
                // An Each product is priced from the list alone, with no fill check and no block
                // when the price is missing.
                total = listPrice;
                source = listPrice != null ? PriceSource.Computer : PriceSource.None;
                break;
        }

        // Offers — a product's own offer (about to end, or given for an imperfection, spec 03.02) or a
        // manual one agreed at the scale (spec 03.03). Like-for-like first (a kg product's £/kg, a fixed
        // weight's pack price, a piece count's per-item price), total recomputed to match.
        decimal? originalTotal = null, originalRate = null;
        // A reduction passed in from the scale takes precedence over the product's own active
        // promotion at `now`.
        var offer = reduction ?? wp.ActivePromotion(now);
        // Offers apply only to a pack that already has a total and passed its checks.
        if (offer != null && total != null && allowed)
        {
            originalTotal = total; originalRate = price;
            switch (offer.Kind)
            {
                case ReductionKind.PercentOff:
                    // Example: Value 25 gives a factor of 0.75, Value 150 clamps to 0 (free) and a
                    // negative Value clamps to 1 (no change).
                    var pf = Math.Clamp(1 - offer.Value / 100, 0m, 1m);
                    // The shown rate is rounded to plain pence, but the total uses the product's
                    // rounding rule.
                    if (price != null && type == SaleType.Weighed) price = Math.Round(price.Value * pf, 2, MidpointRounding.AwayFromZero);
                    total = RoundMoney(total.Value * pf, st.PriceRounding);
                    break;
                // The `when` guards send a per-kg offer on any non-weighed pack to `default`,
                // which drops it.
                case ReductionKind.AmountOffPerKg when type == SaleType.Weighed && price != null:
                    price = Math.Max(0, price.Value - offer.Value);
                    total = RoundMoney(price.Value * netG / 1000m, st.PriceRounding);
                    break;
                case ReductionKind.NewPricePerKg when type == SaleType.Weighed:
                    price = offer.Value; total = RoundMoney(price.Value * netG / 1000m, st.PriceRounding);
                    break;
                case ReductionKind.AmountOff:
                    // Amount-off reductions floor at zero and never produce a negative total.
                    total = Math.Max(0, total.Value - offer.Value);
                    break;
                case ReductionKind.NewPrice:
                    total = offer.Value;
                    break;
                default:
                    offer = null; originalTotal = null; originalRate = null;
                    break;
            }
            // A total the scale computed no longer stands once an offer changes it.
            if (offer != null && source == PriceSource.Scale) source = PriceSource.Computer;
            // An offer that leaves the total unchanged, such as a NewPrice equal to the list
            // price, is dropped so the label shows no "was" price or saving.
            if (offer != null && originalTotal == total)
            { offer = null; originalTotal = null; originalRate = null; }   // the offer altered nothing
        }

        DateTime? mark = null;
        // The date counts whole days from midnight of the packing day, so a shelf life of 0 gives
        // today's date and the packing time does not move it.
        if (wp.ShelfLifeDays is { } shelf && wp.DateKind != DateKind.None)
            mark = now.Date.AddDays(shelf);

        // A supplied non-blank batch is kept as given, and only a blank or missing one is
        // generated.
        batch = !string.IsNullOrWhiteSpace(batch) ? batch : MakeBatch(st.BatchFormat, wp, st, now);

        // Build the barcode the scale sends back at scanning — that is what puts the pack on the
        // checkout (spec 02 §7 / 03.02). A product without a PLU falls back to its stored barcode.
        var scaleBarcode = "";
        string? barcodeError = null;
        // The station picks a barcode pattern by sale type and by whether a price will actually be
        // shown.
        var pattern = st.PatternFor(type, showPrice && total != null);
        // With a PLU but no pattern the barcode stays empty, and without a PLU the product's
        // stored barcode is used whatever the pattern.
        if (!string.IsNullOrWhiteSpace(pattern) && !string.IsNullOrWhiteSpace(wp.Plu))
        {
            try
            {
                // The price is left out of the barcode when it is hidden, and a build failure is
                // caught and returned as BarcodeError, so the pack still gets a result.
                scaleBarcode = ScaleBarcode.Build(pattern, wp.Plu, showPrice ? total : null, netG,
                    new BarcodeExtras(pieces ?? 1, price ?? listPrice, now, packNo, operatorNo));
            }
            catch (Exception e) { barcodeError = e.Message; }
        }
        else if (string.IsNullOrWhiteSpace(wp.Plu)) scaleBarcode = wp.Product.Barcode;

        return new PackResult
        {
            SaleType = type, NetG = netG, TareG = tareG,
            PricePerKg = price, Total = total, ShowPrice = showPrice, PriceSource = source,
            Pieces = pieces, NominalG = nominal,
            Check = check, CheckMessage = checkMessage, Allowed = allowed,
            OriginalTotal = originalTotal, OriginalPricePerKg = originalRate, Reduction = offer,
            Packed = now, DateMark = mark, DateKind = wp.DateKind,
            Batch = batch, Barcode = scaleBarcode, BarcodeError = barcodeError,
        };
    }

    /// <summary>
    /// A product's batch prefix overrides the station format and gives prefix plus yyMMdd;
    /// otherwise the format's {date}, {plu} and {station} tokens are replaced, with "{date}-{plu}"
    /// used when the format is blank and the SKU used when there is no PLU. Trimming dashes removes
    /// the separator a blank token leaves at either end.
    /// </summary>
    public static string MakeBatch(string format, WeighProduct wp, StationSettings st, DateTime now)
    {
        if (!string.IsNullOrWhiteSpace(wp.BatchPrefix))
            return wp.BatchPrefix + now.ToString("yyMMdd", CultureInfo.InvariantCulture);
        return (string.IsNullOrWhiteSpace(format) ? "{date}-{plu}" : format)
            .Replace("{date}", now.ToString("yyMMdd", CultureInfo.InvariantCulture))
            .Replace("{plu}", string.IsNullOrWhiteSpace(wp.Plu) ? wp.Product.Sku : wp.Plu)
            .Replace("{station}", st.StationName)
            .Trim('-');
    }

    /// <summary>Build the merge dictionary for a packed line. Price fields are blank when the price is off (spec 03.03).</summary>
    public static Dictionary<string, string> LabelRow(Product p, PackResult r, long packNo, string operatorName, string currency,
        string station)
    {
        // Money and dates use en-GB formatting, while machine-read fields such as net_kg6 and
        // total_pence use the invariant culture.
        var uk = CultureInfo.GetCultureInfo("en-GB");
        string Money(decimal? v) => v == null ? "" : currency + v.Value.ToString("0.00", uk);

        // The product's own fields come first, so any key set below replaces the product's value
        // of the same name.
        var row = p.ToRow();
        row["net_weight"] = r.SaleType == SaleType.Each ? "" : FormatWeight(r.NetG);
        row["net_kg"] = (r.NetG / 1000m).ToString("0.000", CultureInfo.InvariantCulture);
        row["net_g"] = r.NetG.ToString("0", CultureInfo.InvariantCulture);
        // The weight is rounded to whole grams and zero-padded to six digits, so 347.4 g gives
        // "000347".
        row["net_kg6"] = ((long)Math.Round(r.NetG)).ToString("000000", CultureInfo.InvariantCulture);
        row["tare"] = r.TareG == 0 ? "" : FormatWeight(r.TareG);
        row["tare_g"] = r.TareG.ToString("0", CultureInfo.InvariantCulture);
        row["price_per_kg"] = r.ShowPrice && r.PricePerKg != null ? Money(r.PricePerKg) + "/kg" : "";
        // Example: 12.50 per kg gives 1.25 per 100 g.
        row["price_per_100g"] = r.ShowPrice && r.PricePerKg != null ? Money(Math.Round(r.PricePerKg.Value / 10m, 2, MidpointRounding.AwayFromZero)) + "/100g" : "";
        row["total_price"] = r.ShowPrice ? Money(r.Total) : "";
        // total_pence is filled even when the price is hidden, so 4.34 always gives "434".
        row["total_pence"] = r.Total == null ? "" : ((long)Math.Round(r.Total.Value * 100)).ToString(CultureInfo.InvariantCulture);
        // For packs not sold by weight, the product's price field is set to the pack total, and it
        // keeps its old value when there is no total.
        if (r.SaleType != SaleType.Weighed && r.ShowPrice) row["price"] = r.Total?.ToString("0.00", CultureInfo.InvariantCulture) ?? row["price"];

        row["pack_no"] = packNo.ToString("000000", CultureInfo.InvariantCulture);
        row["batch"] = r.Batch;
        row["operator"] = operatorName ?? "";
        row["station"] = station ?? "";
        row["packed"] = r.Packed.ToString("dd/MM/yyyy", uk);
        row["packed_time"] = r.Packed.ToString("HH:mm", uk);
        row["use_by"] = r.DateKind == DateKind.UseBy && r.DateMark != null ? r.DateMark.Value.ToString("dd/MM/yyyy", uk) : "";
        row["best_before"] = r.DateKind == DateKind.BestBefore && r.DateMark != null ? r.DateMark.Value.ToString("dd/MM/yyyy", uk) : "";
        // The "Use by" wording is used for any date kind that is not BestBefore.
        row["date_label"] = r.DateMark == null ? "" : r.DateKind == DateKind.BestBefore ? "Best before" : "Use by";
        row["date_mark"] = r.DateMark?.ToString("dd/MM/yyyy", uk) ?? "";
        row["piece_count"] = r.Pieces?.ToString(CultureInfo.InvariantCulture) ?? "";
        row["nominal"] = r.NominalG == null ? "" : FormatWeight(r.NominalG.Value);
        row["estimark"] = r.SaleType == SaleType.FixedWeight ? "℮" : "";
        row["scale_barcode"] = r.Barcode ?? "";
        row["sale_type"] = r.SaleType.ToString();

        // "Was" price, saving and offer text appear only for a discounted pack whose price is
        // shown, and this reads Reduction as set whenever Discounted is true.
        var half = r.Discounted && r.ShowPrice;
        row["was_total"] = half ? Money(r.OriginalTotal) : "";
        // The old rate is shown only when the offer changed it, so an AmountOff or NewPrice offer
        // on a weighed pack shows a "was" total but no "was" rate.
        row["was_price_per_kg"] = half && r.OriginalPricePerKg != null && r.OriginalPricePerKg != r.PricePerKg
            ? Money(r.OriginalPricePerKg) + "/kg" : "";
        row["saving"] = half ? Money(r.OriginalTotal != null && r.Total != null ? r.OriginalTotal - r.Total : null) : "";
        row["promo_text"] = half ? r.Reduction!.Text : "";
        row["reduced"] = half && r.Reduction!.Manual ? "REDUCED" : "";

        // Diet facts as free text.
        var f = new WeighProduct(p);
        // Diet flags that are set are joined with two spaces, and a product with none of them gets
        // an empty field.
        row["diet"] = string.Join("  ", new[]
        {
            f.Flag("halal") ? "Halal" : null, f.Flag("vegetarian") ? "Suitable for vegetarians" : null,
            f.Flag("vegan") ? "Vegan" : null, f.Flag("gelatine") ? "Contains gelatine" : null,
        }.Where(x => x != null));

        return row;
    }

    /// <summary>
    /// Weights under 1 kg print as whole grams and larger ones as kilograms to three decimals: 347
    /// gives "347 g" and 1250 gives "1.250 kg".
    /// </summary>
    public static string FormatWeight(decimal g) => Math.Abs(g) < 1000
        ? g.ToString("0", CultureInfo.InvariantCulture) + " g"
        : (g / 1000m).ToString("0.000", CultureInfo.InvariantCulture) + " kg";
}
