/*
 * Presents a Product's weigh-scale settings as typed properties, while storing every one of them
 * as text in the product's Extra dictionary. Reads are lenient: FieldNumber strips currency signs,
 * commas and unit suffixes, and the enum properties accept several spellings and fall back to a
 * default on empty or unknown text. Each enum setter writes one canonical spelling that its getter
 * reads back as the same value. ActivePromotion builds a Reduction from the promo keys only when
 * the kind, value, dates and weekdays all pass. Reduction maps kind names to and from
 * ReductionKind and words a discount for printing.
 */
using System.Globalization;
using SelnoVex.Core.Data;

namespace SelnoVex.Core.Weighing
{
    /// <summary>
    /// The weigh-scale layer's view of a product. Every weighing field travels in
    /// the product's Extra columns under a fixed key, so a product file keeps one
    /// shape, one loader and one exporter whether the rows are display items,
    /// label items or weigh products. Set a field here and it is there on save.
    /// </summary>
    public sealed class WeighProduct
    {
        public Product Product { get; }

        public WeighProduct(Product p) => Product = p;

        // The recognised Extra keys. Anything else in the file is left untouched.
        public const string KPlu = "plu";
        public const string KSaleType = "sale_type";
        public const string KPricePerKg = "price_per_kg";
        public const string KTareG = "tare_g";
        public const string KTargetG = "target_g";
        public const string KMaxG = "max_g";
        public const string KPieceG = "piece_g";
        public const string KShelfLife = "shelf_life_days";
        public const string KDateKind = "date_type";      // use by | best before | none
        public const string KPriceSetting = "price_mode"; // on | off | empty = station
        public const string KTemplate = "template";
        public const string KOrigin = "origin";
        public const string KHalal = "halal";
        public const string KVegetarian = "vegetarian";
        public const string KVegan = "vegan";
        public const string KGelatine = "gelatine";
        public const string KStorage = "storage";
        public const string KBatchPrefix = "batch_prefix";
        public const string KTraceability = "traceability";
        public const string KCaseQty = "case_qty";
        public const string KGtin = "gtin";
        // Promotions: an offer the product carries, with its kind, value,
        // dates, weekdays and the text printed with it.
        public const string KPromoType = "promo_type";
        public const string KPromoValue = "promo_value";
        public const string KPromoFrom = "promo_from";
        public const string KPromoTo = "promo_to";
        public const string KPromoDays = "promo_days";
        public const string KPromoText = "promo_text";
        public const string KTraceId = "trace_id";

        // ---- typed accessors ----------------------------------------------

        private string Get(string k) => Product.Extra.TryGetValue(k, out var v) ? v ?? "" : "";
        /// <summary>
        /// Null becomes an empty string, so a key that has been set never holds a missing value.
        /// </summary>
        private void Set(string k, string v) => Product.Extra[k] = v ?? "";

        private static decimal? Num(string s) => FieldNumber(s);
        /// <summary>
        /// Writes up to three decimals with no trailing zeros in invariant culture: 12.5 becomes
        /// "12.5", 0.1234 becomes "0.123", and null clears the field to "".
        /// </summary>
        private static string Fmt(decimal? d)
            => d is null ? "" : d.Value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>A number from a product-file field in any of the shapes these
        /// files get typed into: "12.50", "£12.50", "1.25 kg", "85p", "250g"</summary>
        public static decimal? FieldNumber(string? s)
        {
            // "£1,250.50" loses its sign and comma and gives 1250.50. "85p" gives 85, not 0.85,
            // and "250g" gives 250, so the caller decides the unit. Text that still won't parse,
            // such as "n/a", returns null.
            if (string.IsNullOrWhiteSpace(s)) return null;
            s = s.Trim().Replace("£", "").Replace("€", "").Replace("$", "")
                 .Replace(",", "");
            // Only one unit suffix at the very end is removed, case-insensitively and with any
            // spaces before it, so "4.80/kg" and "1.25 KG" both reduce to the bare number.
            s = System.Text.RegularExpressions.Regex.Replace(s,
                    @"\s*(kg|g|p|/kg)$", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return decimal.TryParse(s, System.Globalization.NumberStyles.Number,
                CultureInfo.InvariantCulture, out var d) ? d : null;
        }

        public string Plu { get => Get(KPlu); set => Set(KPlu, value); }

        public SaleType SaleType
        {
            // An explicit name wins. With the field empty, the type is inferred: a price per kg
            // gives Weighed, a target weight without one gives FixedWeight, and neither gives
            // Each. Any other text, including "weighed" itself, reads as Weighed.
            get => Get(KSaleType).Trim().ToLowerInvariant() switch
            {
                "fixed" or "fixedweight" or "fixed weight" or "fixed_weight" or "prepacked" => SaleType.FixedWeight,
                "count" or "counted" or "pieces" => SaleType.Count,
                "each" or "item" or "unit" => SaleType.Each,
                // A target weight with no price per kg is a prepacked line.
                "" when !Num(Get(KPricePerKg)).HasValue && Num(Get(KTargetG)).HasValue
                    => SaleType.FixedWeight,
                "" when !Num(Get(KPricePerKg)).HasValue => SaleType.Each,
                _ => SaleType.Weighed
            };
            // Setting Weighed writes "weighed", which ends inference, so the product stays Weighed
            // even if its price per kg is later cleared.
            set => Set(KSaleType, value switch
            {
                SaleType.FixedWeight => "fixed",
                SaleType.Count => "count",
                SaleType.Each => "each",
                _ => "weighed"
            });
        }
        public decimal? PricePerKg
        {
            get => Num(Get(KPricePerKg));
            // Stored with exactly two decimals, unlike the gram fields, which go through Fmt, so
            // 4.8 is written "4.80".
            set => Set(KPricePerKg, value?.ToString("0.00", CultureInfo.InvariantCulture) ?? "");
        }
        public decimal? TareG { get => Num(Get(KTareG)); set => Set(KTareG, Fmt(value)); }
        public decimal? TargetG { get => Num(Get(KTargetG)); set => Set(KTargetG, Fmt(value)); }
        public decimal? MaxG { get => Num(Get(KMaxG)); set => Set(KMaxG, Fmt(value)); }
        public decimal? PieceG { get => Num(Get(KPieceG)); set => Set(KPieceG, Fmt(value)); }
        public int? ShelfLifeDays
        {
            // The parsed number is truncated toward zero, so "3.9" reads as 3 days; a value
            // outside int's range throws OverflowException.
            get => Num(Get(KShelfLife)) is { } d ? (int)d : null;
            set => Set(KShelfLife, value?.ToString(CultureInfo.InvariantCulture) ?? "");
        }
        public DateKind DateKind
        {
            // Spaces and hyphens are removed before matching, so "Best-before", "best before" and
            // "BB" all read as BestBefore; empty or unknown text means UseBy.
            get => Get(KDateKind).Trim().ToLowerInvariant().Replace(" ", "").Replace("-", "") switch
            {
                "bestbefore" or "bb" or "bbe" => DateKind.BestBefore,
                "none" or "no" => DateKind.None,
                _ => DateKind.UseBy
            };
            set => Set(KDateKind, value switch
            {
                DateKind.BestBefore => "best before",
                DateKind.None => "none",
                _ => "use by"
            });
        }
        public PriceSetting PriceSetting
        {
            // Empty or unrecognised text means Station, and the setter writes "" for Station, so
            // the file carries no override. "weight only" must keep its single space, because
            // spaces are not stripped here.
            get => Get(KPriceSetting).Trim().ToLowerInvariant() switch
            {
                "on" or "always" or "yes" or "price" => PriceSetting.Always,
                "no" or "off" or "never" or "weight only" => PriceSetting.Never,
                _ => PriceSetting.Station
            };
            set => Set(KPriceSetting, value switch
            {
                PriceSetting.Always => "on",
                PriceSetting.Never => "off",
                _ => ""
            });
        }
        /// <summary>Which label layout to use, by template name. Empty = the station default.</summary>
        public string Template { get => Get(KTemplate); set => Set(KTemplate, value); }
        /// <summary>The product's GTIN.</summary>
        public string Gtin { get => Get(KGtin); set => Set(KGtin, value); }
        public string BatchPrefix { get => Get(KBatchPrefix); set => Set(KBatchPrefix, value); }
        /// <summary>
        /// Only the listed tokens count as true after trimming and lower-casing; empty text, "no",
        /// "0" and anything else is false.
        /// </summary>
        public bool Flag(string key) => Get(key).Trim().ToLowerInvariant()
            is "1" or "y" or "yes" or "true" or "✓";

        /// <summary>A field's value, or the fallback when the field is empty.</summary>
        public string Get(string key, string fallback = "")
        {
            // Whitespace-only text counts as empty here, so "  " returns the fallback.
            var v = Get(key);
            return string.IsNullOrWhiteSpace(v) ? fallback : v;
        }

        /// <summary>
        /// The promotion the product carries, if any: a known kind with a value
        /// that is not negative, within its dates and, when weekdays are set,
        /// only on those days.
        /// </summary>
        public Reduction? ActivePromotion(DateTime now)
        {
            var kind = Reduction.ParseKind(Get(KPromoType));
            // A missing or unknown kind, or a value that won't parse or is negative, means no
            // promotion; a value of zero still passes.
            if (kind is null || FieldNumber(Get(KPromoValue)) is not { } value || value < 0)
                return null;
            // Dates are read day-first as en-GB. A blank or unreadable date sets no bound, and
            // comparing whole dates makes both the from day and the to day inclusive.
            if (DateTime.TryParse(Get(KPromoFrom), CultureInfo.GetCultureInfo("en-GB"),
                    DateTimeStyles.None, out var from) && now.Date < from.Date) return null;
            if (DateTime.TryParse(Get(KPromoTo), CultureInfo.GetCultureInfo("en-GB"),
                    DateTimeStyles.None, out var to) && now.Date > to.Date) return null;
            var days = Get(KPromoDays);
            if (!string.IsNullOrWhiteSpace(days))
            {
                // Today's English day name cut to three letters, such as "Wed", must begin one of
                // the comma-, semicolon- or space-separated entries, so "wed", "Wednesday" and
                // "Mon;Wed" match while "W" does not.
                var today = now.DayOfWeek.ToString()[..3];
                if (!days.Split(',', ';', ' ').Any(d => d.Trim()
                        .StartsWith(today, StringComparison.OrdinalIgnoreCase))) return null;
            }
            return new Reduction(kind.Value, value,
                string.IsNullOrWhiteSpace(Get(KPromoText)) ? "Special offer" : Get(KPromoText),
                Manual: false);
        }

        /// <summary>A price for display in the product list: priced weighed goods
        /// show "£4.80/kg", an each-priced line "£2.50", an unpriced one "no price"
        /// - never a bare number that could be either.</summary>
        public string PriceText(string currency)
        {
            var uk = CultureInfo.GetCultureInfo("en-GB");
            // Weighed lines show PricePerKg; every other sale type uses the product's own Price
            // read through FieldNumber, so a stored "£2.50" still prints cleanly with the given
            // currency. Formatting in en-GB always gives a point as the decimal separator.
            if (SaleType == SaleType.Weighed)
                return PricePerKg is { } k ? currency + k.ToString("0.00", uk) + "/kg" : "no price";
            return FieldNumber(Product.Price) is { } p
                ? currency + p.ToString("0.00", uk) : "no price";
        }
        /// <summary>The keys WeighProduct manages; everything else stays as the file has it.</summary>
        public static readonly string[] Fields =
        {
            KPlu, KSaleType, KPricePerKg, KTareG, KTargetG, KMaxG, KPieceG,
            KShelfLife, KDateKind, KPriceSetting, KTemplate, KGtin, KOrigin, KStorage, KHalal, KVegetarian,
            KVegan, KGelatine, KTraceability, KTraceId, KBatchPrefix, KCaseQty,
            KPromoType, KPromoValue, KPromoFrom, KPromoTo, KPromoDays, KPromoText
        };
    }

    /// <summary>
    /// An applied price reduction: the kind of discount, its amount, and the
    /// text that will be printed next to the new price. Manual is true when
    /// the operator entered it rather than the product carrying it.
    /// </summary>
    public sealed record Reduction(ReductionKind Kind, decimal Value, string Text, bool Manual)
    {
        /// <summary>The reduction kind from its name in a product file
        /// ("percent", "amount_off", "price_per_kg" ...), or null.</summary>
        public static ReductionKind? ParseKind(string? s) => (s ?? "").Trim().ToLowerInvariant()
            .Replace(" ", "_").Replace("-", "_") switch
        {
            "percent" or "percent_off" or "%" or "%_off" => ReductionKind.PercentOff,
            "amount_off_kg" or "off_per_kg" or "amount_off_per_kg" => ReductionKind.AmountOffPerKg,
            "price_per_kg" or "new_price_per_kg" => ReductionKind.NewPricePerKg,
            "amount_off" or "off" => ReductionKind.AmountOff,
            "fixed_price" or "price" or "new_price" => ReductionKind.NewPrice,
            _ => null
        };

        /// <summary>
        /// The inverse of ParseKind: each name returned here parses back to the same kind, with
        /// NewPrice written as "fixed_price".
        /// </summary>
        public static string Key(ReductionKind k) => k switch
        {
            ReductionKind.PercentOff => "percent",
            ReductionKind.AmountOffPerKg => "amount_off_kg",
            ReductionKind.NewPricePerKg => "price_per_kg",
            ReductionKind.AmountOff => "amount_off",
            _ => "fixed_price"
        };

        /// <summary>"15% off" / "£0.50 off" / "now £4.97/kg" - the reduction
        /// in words.</summary>
        public string Describe(string currency) => Kind switch
        {
            ReductionKind.PercentOff => $"{Value:0.##}% off",
            ReductionKind.AmountOffPerKg => $"{currency}{Value:0.00}/kg off",
            ReductionKind.NewPricePerKg => $"now {currency}{Value:0.00}/kg",
            ReductionKind.AmountOff => $"{currency}{Value:0.00} off",
            _ => $"now {currency}{Value:0.00}"
        };
    }
}
