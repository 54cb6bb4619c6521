/*
 * Checks typed barcodes, allocates the next in-store EAN-13 and PLU from the numbers already used,
 * and turns a pack price and net quantity into shelf unit-price text. Num is the parser for
 * operator input used by UnitPrice. The check-digit arithmetic comes from
 * BarcodeService.Gs1CheckDigit, which both the barcode check and the allocator call. Null or blank
 * input is answered with null, an empty string or a starting value.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace SelnoVex.Core.Model;

/// <summary>
/// The numbers on a retail product, and the unit price the label is for.
///
/// GS1 allocates barcodes centrally, but a store that makes its own goods needs a
/// prefix it owns — the 20-29 range is released for that ("variable measure
/// within the store"). <see cref="Barcodes.BarcodeService.Gs1CheckDigit"/> does the one bit
/// of GS1 arithmetic that must be right for a scanner to accept the number.
/// </summary>
public static class ProductCodes
{
    /// <summary>A warning for a barcode a scanner would reject, or null when it looks fine. For
    /// 8, 12, 13 and 14 digits the last digit must be the check digit the scanner computes from
    /// the others.</summary>
    public static string? CheckBarcode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null; // nothing to check
        var c = code.Trim();
        // Anything that is not all digits is taken as a symbology that carries text. Printable
        // ASCII from space to tilde passes, while accented letters, control characters or symbols
        // such as £ get the warning.
        if (!c.All(char.IsDigit))
        {
            // Code 128 (the in-store weighed-goods format) and Code 39 carry codes that have
            // letters and punctuation; only flag what a scanner truly cannot read.
            if (c.Length > 0 && System.Text.RegularExpressions.Regex.IsMatch(c, @"^[\x20-\x7E]+$"))
                return null;
            return "The barcode has characters a scanner cannot read.";
        }
        // These are the EAN-8, UPC-A, EAN-13 and GTIN-14 lengths, whose last digit is a GS1 check
        // digit over the rest; the computed digit is compared as text with the typed one.
        if (c.Length is 8 or 12 or 13 or 14)
        {
            var left = c[..^1]; // the number without its check digit
            var check = Barcodes.BarcodeService.Gs1CheckDigit(left);
            return check.ToString() != c[^1].ToString()
                ? $"The last digit (check digit) should be {check} — the barcode may have been typed wrong."
                : null;
        }
        // Lengths 7 and 11 are EAN-8 and UPC-A without their check digit and are accepted as they
        // are.
        if (c.Length is 7 or 11)
            return null; // a known length with the check digit omitted — BarcodeService fills it in
        // Any other all-digit length only gets a warning; the code is not rejected.
        return $"A barcode of {c.Length} digits is unusual: EAN-13 has 13 digits, EAN-8 has 8, UPC-A has 12.";
    }

    /// <summary>The next free in-store barcode: a 20-prefixed EAN-13 — the range GS1 releases for a
    /// store to allocate itself. Continues the numbers already in use (so a re-open keeps going)
    /// and starts at 200000000001.</summary>
    public static string NextInStoreBarcode(IEnumerable<string> existing)
    {
        // This is the floor for the scan. With no 20-prefixed code in use, the result is
        // 200000000001 plus its check digit.
        long highest = 200_000_000_000;
        foreach (var raw in existing ?? [])
        {
            var c = (raw ?? "").Trim();
            // Only 13-digit codes starting 20 count, read by their first 12 digits so the check
            // digit is ignored; text that is not digits fails the parse and is skipped.
            // "2000000000057" sets the highest to 200000000005, and the next code is built on
            // 200000000006.
            if (c.Length == 13 && c.StartsWith("20") &&
                long.TryParse(c[..12], out var n) && n > highest) highest = n;
        }
        // Zero-padded to 12 digits in the invariant culture before the check digit is appended to
        // make 13.
        var twelve = (highest + 1).ToString("000000000000", CultureInfo.InvariantCulture);
        return twelve + Barcodes.BarcodeService.Gs1CheckDigit(twelve);
    }

    /// <summary>Next free PLU: continues the highest number already used, starting at
    /// 1001, so a re-open of a half-done batch keeps going.</summary>
    public static string NextPlu(IEnumerable<string> existing, int digits = 4)
    {
        // Entries that are not whole numbers count as 0, so they never raise the next value.
        var used = (existing ?? []).Select(p => int.TryParse((p ?? "").Trim(), out var n) ? n : 0).ToList();
        // The result is at least 1001, otherwise one above the highest: "1001", "1007" and "abc"
        // give 1008.
        var next = Math.Max(1001, (used.Count == 0 ? 0 : used.Max()) + 1);
        // The zero format pads to the given width without cutting: 1008 with 6 digits gives
        // "001008", and a number longer than the width stays whole.
        return next.ToString(new string('0', digits), CultureInfo.InvariantCulture);
    }

    /// <summary>Unit price for the shelf edge: the price of a marked measure with its
    /// denomination, e.g. <c>£6.50 per kg</c>, from a per-pack price and a net quantity in the
    /// given unit. Returns "" when either is missing or not a number.</summary>
    public static string UnitPrice(string? price, string? qty, string? unit, string currency = "£")
    {
        var p = Num(price);
        var q = Num(qty);
        // A zero or negative quantity also gives "", which rules out dividing by zero.
        if (p is null || q is null || q <= 0) return "";
        var u = (unit ?? "").Trim().ToLowerInvariant();
        // Amounts are formatted in en-GB with two decimals, so the decimal point is a dot whatever
        // the machine's culture.
        var inv = CultureInfo.GetCultureInfo("en-GB");
        // Small units show two prices: £3.25 for 500 g is 3.25 / 500 × 100 = £0.65 per 100 g and
        // £6.50 per kg. A 75 cl bottle at £9.00 is £12.00 per litre. An unknown unit is priced per
        // that unit as typed, in lower case.
        return u switch
        {
            "g" => $"{currency}{(p.Value / q.Value * 100m).ToString("0.00", inv)} per 100 g · {currency}{(p.Value / q.Value * 1000m).ToString("0.00", inv)} per kg",
            "ml" => $"{currency}{(p.Value / q.Value * 100m).ToString("0.00", inv)} per 100 ml · {currency}{(p.Value / q.Value * 1000m).ToString("0.00", inv)} per litre",
            "kg" => $"{currency}{(p.Value / q.Value).ToString("0.00", inv)} per kg",
            "litre" or "ltr" or "l" => $"{currency}{(p.Value / q.Value).ToString("0.00", inv)} per litre",
            "cl" => $"{currency}{(p.Value / q.Value * 100m).ToString("0.00", inv)} per litre",
            "m" => $"{currency}{(p.Value / q.Value).ToString("0.00", inv)} per metre",
            "pcs" or "each" or "pack" or "x" or "" => $"{currency}{(p.Value / q.Value).ToString("0.00", inv)} each",
            _ => $"{currency}{(p.Value / q.Value).ToString("0.00", inv)} per {u}",
        };
    }

    /// <summary>The unit a unit price is read against for a stated unit — kg, litre, metre, m² or
    /// item — with how many of the stated unit make one of it. Anything else is kept as stated.</summary>
    public static (decimal factor, string unit) StandardUnit(string? unit)
    {
        var u = (unit ?? "").Trim().ToLowerInvariant();
        // The factor converts a price per stated unit into a price per standard unit: a price per
        // g times 1000 is the price per kg. Units not listed come back trimmed and lower-cased
        // with a factor of 1.
        return u switch
        {
            "g" or "gram" or "grams" or "gr" => (1000m, "kg"),
            "ml" => (1000m, "litre"),
            "cl" => (100m, "litre"),
            "kg" or "kilo" or "kilogram" => (1m, "kg"),
            "l" or "ltr" or "litre" or "liter" or "litres" => (1m, "litre"),
            "m" or "metre" or "meter" or "metres" => (1m, "metre"),
            "cm" => (100m, "metre"),
            "m2" or "m²" or "sq m" => (1m, "m²"),
            "" or "pc" or "pcs" or "each" or "pack" or "item" or "bags" or "items" or "rolls" or "sheets" or "x" => (1m, "item"),
            _ => (1m, u),
        };
    }

    /// <summary>A number out of an operator's field, or null. Accepts a pound, euro or dollar sign
    /// and thousands commas; "" and non-numbers are simply absent.</summary>
    public static decimal? Num(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        // Only £, € and $ and commas are removed. NumberStyles.Number still allows surrounding
        // spaces, a leading or trailing sign and a decimal point, so "£1,250.50" reads as 1250.50.
        s = s.Trim().Replace("£", "").Replace("€", "").Replace("$", "").Replace(",", "");
        return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var n) ? n : null;
    }
}
