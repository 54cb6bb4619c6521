/*
 * Builds and reads back 13-digit scale-label barcodes from a 13-letter layout pattern, one letter
 * per digit. Build finds each field's width by counting its letter, formats the PLU, price, weight
 * and the extra fields to exactly that width, walks the first 12 letters to assemble the digits,
 * adds a price/weight check digit where V appears, and appends the EAN-13 check digit. Decode
 * reverses this by position for the PLU, price and weight, checking both check digits. Describe
 * turns a pattern into readable text, and the two layout lists supply ready-made patterns.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using SelnoVex.Core.Barcodes;

namespace SelnoVex.Core.Weighing;

/// <summary>
/// EAN-13 in-store weight / price barcodes for scale labels (prefix 02, 2 or 20 ‑ 29).
///
/// A layout pattern is 13 characters, one per digit of the barcode:
///   I  internal product code / PLU        P  price field (cents)  W  weight field (grams)
///   V  price / weight check digit         C  EAN‑13 check digit
///   Q  quantity          U  unit price (cents)      O  packed date        B  pack number
///   L  operator number   0 ‑ 9  a fixed digit
/// </summary>
public static class ScaleBarcode
{
    /// <summary>A barcode layout pattern and its description.</summary>
    public sealed record Layout(string Pattern, string Description)
    {
        /// <summary>
        /// A Layout turned into text shows only its pattern.
        /// </summary>
        public override string ToString() => Pattern;
    }

    // Weighting tables for the price / weight check digit, indexed by digit:
    private static readonly int[] W2Minus = { 0, 2, 4, 6, 8, 9, 1, 3, 5, 7 };
    private static readonly int[] W3 = { 0, 3, 6, 9, 2, 5, 8, 1, 4, 7 };
    private static readonly int[] W5Plus = { 0, 5, 1, 6, 2, 7, 3, 8, 4, 9 };
    private static readonly int[] W5Minus = { 0, 5, 9, 4, 8, 3, 7, 2, 6, 1 };
    // The price barcode layouts.
    private static List<Layout> BuildPriceLayouts()
    {
        List<Layout> list = new List<Layout>
        {
            new Layout("02IIIIVPPPPPC", "UK standard: 02 · 4-digit PLU · price check · 5-digit price (up to £999.99)"),
            new Layout("02IIIIIPPPPPC", "02 · 5-digit PLU · 5-digit price · no price check"),
            new Layout("02IIIIIVPPPPC", "02 · 5-digit PLU · price check · 4-digit price (up to £99.99)"),
            new Layout("02IIIIPPPPPPC", "02 · 4-digit PLU · 6-digit price (up to £9,999.99)"),
            new Layout("02IIIPPPPPPPC", "02 · 3-digit PLU · 7-digit price"),
            new Layout("2IIIIIIPPPPPC", "2 · 6-digit PLU · 5-digit price"),
            new Layout("2IIIIIVPPPPPC", "2 · 5-digit PLU · price check · 5-digit price")
        };
        // Adds a layout with a check digit and one without for each prefix 20 to 29, so the list
        // holds 7 + 20 = 27 layouts.
        for (int i = 20; i <= 29; i++)
        {
            list.Add(new Layout($"{i}IIIIIPPPPPC", $"{i} · 5-digit PLU · 5-digit price · no price check"));
            list.Add(new Layout($"{i}IIIIVPPPPPC", $"{i} · 4-digit PLU · price check · 5-digit price"));
        }
        return list;
    }

    // The weight barcode layouts, plus the choice of no weight barcode.
    private static List<Layout> BuildWeightLayouts()
    {
        List<Layout> list = new List<Layout>
        {
            new Layout("02IIIIIWWWWWC", "UK: 02 · 5-digit PLU · weight in grams (up to 99.999 kg)"),
            new Layout("02IIIIVWWWWWC", "02 · 4-digit PLU · weight check · weight in grams"),
            new Layout("02IIIIWWWWWWC", "02 · 4-digit PLU · 6-digit weight in grams (up to 999.999 kg)"),
            new Layout("2IIIIIIWWWWWC", "2 · 6-digit PLU · weight in grams")
        };
        for (int i = 20; i <= 29; i++)
        {
            list.Add(new Layout($"{i}IIIIIWWWWWC", $"{i} · 5-digit PLU · weight in grams"));
        }
        // Build rejects this empty pattern because it is not 13 characters long.
        list.Add(new Layout("", "No weight barcode — print the product's own barcode"));
        return list;
    }

    // The price barcode layouts.
    public static IReadOnlyList<Layout> PriceLayouts { get; } = BuildPriceLayouts();

    // The weight barcode layouts.
    public static IReadOnlyList<Layout> WeightLayouts { get; } = BuildWeightLayouts();

    /// <summary>
    /// Returns the stored description for a known pattern, or else builds one from the runs of
    /// letters.
    /// </summary>
    public static string Describe(string pattern)
    {
        // Trimming and upper-casing the pattern lets it match the stored patterns, and a null
        // pattern is treated as "".
        pattern = (pattern ?? "").Trim().ToUpperInvariant();
        Layout? layout = PriceLayouts.Concat(WeightLayouts).FirstOrDefault(x => x.Pattern == pattern);
        if (layout != null)
        {
            return layout.Description;
        }
        if (pattern.Length == 0)
        {
            return "No weight barcode — print the product's own barcode";
        }
        List<string> list = new List<string>();
        for (int i = 0; i < pattern.Length;)
        {
            char c = pattern[i];
            int num;
            // Finds the end of the run that starts at i: the same letter repeated, or any mix of
            // digits. For "21IIIIQQPPPPC" the runs are "21", IIII, QQ, PPPP and C.
            for (num = i; num < pattern.Length && (pattern[num] == c || (char.IsDigit(c) && char.IsDigit(pattern[num]))); num++)
            {
            }
            int width = num - i;
            // With that example the result is "Custom: 21 · 4-digit PLU · 2-digit quantity ·
            // 4-digit price · EAN check digit". A run of any other letter shows as that letter in
            // quotes with a question mark, and a run such as VV is listed once.
            list.Add(c switch
            {
                'I' => $"{width}-digit PLU",
                'P' => $"{width}-digit price",
                'W' => $"{width}-digit weight (g)",
                'V' => "check digit",
                'C' => "EAN check digit",
                'Q' => $"{width}-digit quantity",
                'U' => $"{width}-digit unit price",
                'O' => $"packed date ({width} digits)",
                'B' => $"{width}-digit pack number",
                'L' => $"{width}-digit operator no.",
                _ => char.IsDigit(c) ? pattern.Substring(i, num - i) : $"'{c}'?",
            });
            i = num;
        }
        return "Custom: " + string.Join(" · ", list);
    }

    /// <summary>The weighted check digit of a 4‑ or 5‑digit price (or weight) field.</summary>
    public static int PriceCheckDigit(string price)
    {
        // Only 4 or 5 digits can be checked, so patterns whose V sits beside a wider price fail
        // here.
        if (!Regex.IsMatch(price, "^[0-9]{4,5}$"))
        {
            throw new ArgumentException("Price field must be 4 or 5 digits.");
        }
        int[] d = price.Select(c => c - 48).ToArray();
        if (d.Length == 4)
        {
            // Example "1234": 2 + 4 + 9 + 8 = 23, and 23 × 3 = 69, giving 9.
            return (W2Minus[d[0]] + W2Minus[d[1]] + W3[d[2]] + W5Minus[d[3]]) * 3 % 10;
        }
        // Example "12345": 5 + 4 + 4 + 6 + 9 = 28. ix = (10 − 8) % 10 = 2, and 2 sits at index 7
        // of W5Minus, so the check digit is 7.
        int sum = W5Plus[d[0]] + W2Minus[d[1]] + W5Minus[d[2]] + W5Plus[d[3]] + W2Minus[d[4]];
        int ix = (10 - sum % 10) % 10;
        return Array.IndexOf(W5Minus, ix);
    }

    /// <summary>Fill a weight‑barcode pattern with a product code, a price, and/or a weight — giving an EAN‑13.</summary>
    /// <param name="pattern">E.g. "02IIIIIPPPPPC" or "02IIIIIWWWWWC" / "20IIIIIWWWWWC".</param>
    /// <param name="itemCode">The product code — its digits are the PLU field.</param>
    /// <param name="total">The price (money), when the pattern has a price field.</param>
    /// <param name="weightG">The weight in grams, when the pattern has a weight field.</param>
    public static string Build(string pattern, string itemCode, decimal? total, decimal weightG) => Build(pattern, itemCode, total, weightG, null);

    /// <summary>
    /// As <see cref="Build(string,string,decimal?,decimal)"/>, but with the extra fields a custom barcode layout can carry — quantity, unit price, packed date, pack number and operator number.
    /// Fill a weight‑barcode pattern with a product code, a price, and/or a weight — giving an EAN‑13.
    /// </summary>
    /// <param name="pattern">E.g. "02IIIIIPPPPPC" or "02IIIIIWWWWWC" / "20IIIIIWWWWWC".</param>
    /// <param name="itemCode">The product code — its digits are the PLU field.</param>
    /// <param name="total">The price (money), when the pattern has a price field.</param>
    /// <param name="weightG">The weight in grams, when the pattern has a weight field.</param>
    /// <param name="extras">The extra fields the pattern carries (quantity, unit price, packed date, pack number, operator number), or none.</param>
    public static string Build(string pattern, string itemCode, decimal? total, decimal weightG, BarcodeExtras? extras)
    {
        pattern = (pattern ?? "").Trim().ToUpperInvariant();
        // A C anywhere in the first 12 places is refused later, in the letter switch.
        if (pattern.Length != 13 || !pattern.EndsWith('C'))
        {
            throw new ArgumentException("The barcode layout must be 13 characters ending in C (EAN-13).");
        }
        int width = pattern.Count(c => c == 'I');
        int width2 = pattern.Count(c => c == 'P');
        int width3 = pattern.Count(c => c == 'W');
        // Formats an optional field to the n places its letter takes. It gives "" when the letter
        // is absent and throws when the value is null. A value that is too long keeps its
        // rightmost n characters, so a pack number of 1234 under BB becomes "34", and a short
        // value is padded with zeros.
        string Field(char letter, string? value, string what)
        {
            int n = pattern.Count(x => x == letter);
            if (n == 0)
            {
                return "";
            }
            if (value == null)
            {
                throw new ArgumentException("This barcode layout needs " + what + ".");
            }
            if (value.Length > n)
            {
                value = value[^n..];
            }
            return value.PadLeft(n, '0');
        }
        string str = new string((itemCode ?? "").Where(char.IsDigit).ToArray());
        if (str.Length == 0)
        {
            throw new ArgumentException("This product has no PLU / item code for the barcode.");
        }
        if (str.Length > width)
        {
            throw new ArgumentException($"The PLU {itemCode} is longer than the {width} digits in the barcode layout.");
        }
        string plu = str.PadLeft(width, '0');
        string price = "";
        if (width2 > 0)
        {
            if (!total.HasValue)
            {
                throw new ArgumentException("This barcode layout needs a price.");
            }
            // The price is turned into cents, rounding halves away from zero: 3.455 becomes 346,
            // written "00346" in five P places. Unlike the extra fields, a price that is too long
            // throws instead of being cut.
            long l = (long)Math.Round(total.Value * 100m, MidpointRounding.AwayFromZero);
            price = l.ToString(CultureInfo.InvariantCulture);
            if (price.Length > width2)
            {
                throw new ArgumentException($"The price is too large for {width2} digits in the barcode.");
            }
            price = price.PadLeft(width2, '0');
        }
        string weight = "";
        if (width3 > 0)
        {
            // Weight is rounded to whole grams, and a negative weight is refused.
            long l = (long)Math.Round(weightG, MidpointRounding.AwayFromZero);
            weight = l.ToString(CultureInfo.InvariantCulture);
            if (l < 0 || weight.Length > width3)
            {
                throw new ArgumentException($"The weight does not fit the {width3} digits in the barcode.");
            }
            weight = weight.PadLeft(width3, '0');
        }
        // The optional fields a custom layout can carry, formatted to the places each letter takes (no such letter → blank) …
        CultureInfo ci = CultureInfo.InvariantCulture;
        // Quantity, pack number and operator number fall back to 1, 0 and 0, so only a missing
        // unit price can make Field throw here.
        string qty = Field('Q', extras?.Quantity?.ToString(ci) ?? "1", "a quantity");
        // The unit price uses Math.Round's default rounding, which sends halves to the even
        // number, so 0.125 gives 12 cents.
        string up = Field('U', extras?.UnitPrice is decimal p ? ((long)Math.Round(p * 100)).ToString(ci) : null, "a unit price");
        int oDigits = pattern.Count(c => c == 'O');
        // Six or more O places take yyMMdd, exactly four take ddMM (7 March gives "0703"), and any
        // other count takes the first places of yyMMdd. Past six places the date is padded with
        // leading zeros. With no extras, today's date is used.
        string packed = oDigits == 0 ? "" : (extras?.Packed ?? DateTime.Today).ToString(oDigits >= 6 ? "yyMMdd" : oDigits == 4 ? "ddMM" : "yyMMdd", ci)[..Math.Min(oDigits, 6)].PadLeft(oDigits, '0');
        string pack = Field('B', (extras?.PackNo ?? 0).ToString(ci), "a pack number");
        string op = Field('L', (extras?.OperatorNo ?? 0).ToString(ci), "an operator number");
        // … then the letters fill in their place in the pattern.
        StringBuilder sb = new StringBuilder();
        // Each letter has its own counter into its field string. Every field is exactly as long as
        // its letter count, so a counter stops at the end of its field.
        int i1 = 0; int i2 = 0, i3 = 0, iq = 0, iu = 0, io = 0, ib = 0, ilo = 0;
        foreach (char c in pattern[..12])
        {
            switch (c)
            {
                case 'I': sb.Append(plu[i1++]); break;
                case 'P': sb.Append(price[i2++]); break;
                case 'W': sb.Append(weight[i3++]); break;
                case 'Q': sb.Append(qty[iq++]); break;
                case 'U': sb.Append(up[iu++]); break;
                case 'O': sb.Append(packed[io++]); break;
                case 'B': sb.Append(pack[ib++]); break;
                case 'L': sb.Append(op[ilo++]); break;
                case 'V':
                    // V prefers the price field and falls back to a 4- or 5-digit weight field.
                    // With neither, it writes 0.
                    sb.Append(width2 > 0 ? PriceCheckDigit(price).ToString(CultureInfo.InvariantCulture)
                        : width3 == 4 || width3 == 5 ? PriceCheckDigit(weight).ToString(CultureInfo.InvariantCulture) : "0");
                    break;
                case var digit when digit >= '0' && digit <= '9': sb.Append(digit); break;
                default: throw new ArgumentException($"Unknown letter '{c}' in the barcode layout. Use I, V, P, W, Q, U, O, B, L, C or digits.");
            }
        }
        string code = sb.ToString();
        // The 13th digit is the check digit from BarcodeService.Gs1CheckDigit over the 12 digits
        // built.
        return code + BarcodeService.Gs1CheckDigit(code).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Read a product code, a price and/or a weight back out of a 13‑digit barcode — the inverse of Build, to recognise a label a scale (or this app) printed.</summary>
    public static (string ItemCode, decimal? Total, decimal? WeightG, bool PriceOk, bool GsOk) Decode(string pattern, string code)
    {
        // The pattern is not trimmed, and it must have at least as many characters as the code
        // positions read, up to 12.
        pattern = pattern.ToUpperInvariant();
        // GsOk is false for any code that is not 13 characters, and otherwise compares the last
        // digit with one recomputed over the first 12.
        bool gsOk = code.Length == 13 && BarcodeService.Gs1CheckDigit(code[..12]) == code[12] - 48;
        string plu = "";
        string priceDigits = "";
        string weightDigits = "";
        string checkDigit = "";
        // Only I, P, W and V positions are collected. Q, U, O, B, L and fixed digits are skipped.
        for (int i = 0; i < Math.Min(12, code.Length); i++)
        {
            switch (pattern[i])
            {
                case 'I': plu += code[i]; break;
                case 'P': priceDigits += code[i]; break;
                case 'W': weightDigits += code[i]; break;
                case 'V': checkDigit += code[i]; break;
            }
        }
        // With no V in the pattern, the price check counts as passed. With a V, a price field of 4
        // or 5 digits is checked, otherwise a 4- or 5-digit weight field, and anything else fails.
        bool priceOk = checkDigit.Length == 0;
        if (!priceOk)
        {
            priceOk = priceDigits.Length switch
            {
                4 or 5 => PriceCheckDigit(priceDigits).ToString() == checkDigit,
                _ => weightDigits.Length is 4 or 5 && PriceCheckDigit(weightDigits).ToString() == checkDigit
            };
        }
        // The price is read back from cents, so "00346" gives 3.46. The weight is returned in
        // whole grams, and a field the pattern lacks comes back null.
        return (plu,
            priceDigits.Length > 0 ? long.Parse(priceDigits) / 100m : null,
            weightDigits.Length > 0 ? long.Parse(weightDigits) : null,
            priceOk, gsOk);
    }
}
