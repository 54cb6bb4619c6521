/*
 * Replaces brace tokens in a template with values taken from a row, the global fields, the current
 * time or a counter, then runs each value through pipe-separated filters. Fill scans the template
 * with the token regex and sends each token body to Evaluate. Evaluate calls Resolve for the base
 * value, applies ApplyFilter once per filter in order, and formats the result with en-GB rules.
 * ReferencedFields scans with the same regex to list the field names a template reads.
 * ParseBoldMarkup splits text into bold and plain runs on double asterisks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Fields;

public static class FieldEngine
{
    /// <summary>
    /// The alternation tries "{{" and "}}" first, so doubled braces count as escapes. A body can
    /// only be matched inside single braces that contain no other brace.
    /// </summary>
    private static readonly Regex Token = new(@"\{\{|\}\}|\{([^{}]+)\}", RegexOptions.Compiled);
    private static readonly System.Globalization.CultureInfo Uk = System.Globalization.CultureInfo.GetCultureInfo("en-GB");

    public static string Fill(string template, FieldContext ctx)
    {
        if (string.IsNullOrEmpty(template)) return template ?? "";
        return Token.Replace(template, m =>
        {
            if (m.Value == "{{") return "{";
            if (m.Value == "}}") return "}";
            var result = Evaluate(m.Groups[1].Value, ctx);
            // When a token does not resolve, it becomes either empty or stays as its literal text,
            // so "{Size}" is printed as is when MissingAsEmpty is false.
            if (result == null) return ctx.MissingAsEmpty ? "" : m.Value;
            return result;
        });
    }

    public static IEnumerable<string> ReferencedFields(string template)
    {
        if (string.IsNullOrEmpty(template)) yield break;
        foreach (Match m in Token.Matches(template))
        {
            if (!m.Groups[1].Success) continue;
            // Only the text before the first pipe names the value. Any filters after it are
            // ignored here.
            var expr = m.Groups[1].Value.Split('|')[0].Trim();
            if (expr.StartsWith("unitprice:", StringComparison.OrdinalIgnoreCase))
            {
                // The first two arguments are always field names. A third argument is reported
                // only when it does not parse as a number, because Resolve then looks it up as a
                // field.
                foreach (var p in expr[10..].Split(',').Select(p => p.Trim()).Take(2)) yield return p;
                if (expr[10..].Split(',').Length > 2 && !decimal.TryParse(expr[10..].Split(',')[2].Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out _))
                    yield return expr[10..].Split(',')[2].Trim();
                continue;
            }
            if (expr.StartsWith("unitname:", StringComparison.OrdinalIgnoreCase))
            {
                yield return expr[9..].Trim();
                continue;
            }
            // A trailing offset is removed before the keyword check, so "today + 3w" is excluded
            // like "today". The unstripped expression is what gets returned.
            var name = Regex.Replace(expr.ToLowerInvariant(), @"\s*[+-]\s*\d+\s*[dwmy]?$", "");
            if (name != "today" && name != "now" && name != "counter")
                yield return expr;
        }
    }

    private static string? Evaluate(string body, FieldContext ctx)
    {
        // The first part is the value expression and the remaining parts are filters, applied left
        // to right.
        var parts = body.Split('|');
        object? value = Resolve(parts[0].Trim(), ctx);
        if (value == null && !parts.Skip(1).Any(p => p.Trim().StartsWith("default:", StringComparison.OrdinalIgnoreCase))) return null;
        value ??= "";

        for (int i = 1; i < parts.Length; i++)
            value = ApplyFilter(value, parts[i].Trim(), ctx);

        // Dates print as day/month/year. Decimals print with at most two places, so 2.5000 becomes
        // "2.5". NowValue uses its own ToString, which includes the time.
        return value switch
        {
            DateTime d => d.ToString("dd/MM/yyyy", Uk),
            decimal n => n.ToString("0.##", Uk),
            _ => value.ToString()
        };
    }

    /// <summary>
    /// Marks a bare "now" so that it prints with hours and minutes. With an offset, "now" becomes a
    /// plain DateTime and prints as a date only.
    /// </summary>
    private sealed record NowValue(DateTime Value)
    {
        public override string ToString() => Value.ToString("dd/MM/yyyy HH:mm", FieldEngine.Uk);
    }

    private static object? Resolve(string expr, FieldContext ctx)
    {
        var lower = expr.ToLowerInvariant();

        // Groups 1 to 4 capture the offset form and group 5 captures the bare keyword. A missing
        // unit means days, so with Now on 10/03/2025, "today-2w" gives 24/02/2025.
        var dm = Regex.Match(lower, @"^(today|now)\s*([+-])\s*(\d+)\s*(d|w|m|y)?$|^(today|now)$");
        if (dm.Success)
        {
            string kind = dm.Groups[1].Success ? dm.Groups[1].Value : dm.Groups[5].Value;
            DateTime baseDate = kind == "today" ? ctx.Now.Date : ctx.Now;
            if (dm.Groups[2].Success)
            {
                int n = int.Parse(dm.Groups[3].Value) * (dm.Groups[2].Value == "-" ? -1 : 1);
                baseDate = dm.Groups[4].Value switch
                {
                    "w" => baseDate.AddDays(7 * n),
                    "m" => baseDate.AddMonths(n),
                    "y" => baseDate.AddYears(n),
                    _ => baseDate.AddDays(n)
                };
            }
            return kind == "now" && !dm.Groups[2].Success ? new NowValue(baseDate) : baseDate;
        }

        if (lower == "counter")
            return (decimal)ctx.Counter;

        if (lower.StartsWith("unitprice:"))
        {
            var args = expr[10..].Split(',').Select(s => s.Trim()).ToArray();
            if (args.Length < 2) return null;
            // Prices such as "£3.00" or "45p" are parsed by ToNumber. With a sell price of 3.00, a
            // pack of 6 and no third argument, the result is 0.5.
            var sell = ToNumber(Lookup(args[0], ctx));
            var pack = ToNumber(Lookup(args[1], ctx));
            decimal quantity = decimal.One;
            if (args.Length > 2)
            {
                if (decimal.TryParse(args[2], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var numeric))
                    quantity = numeric;
                else
                    quantity = ProductCodes.StandardUnit(Lookup(args[2], ctx)).factor;
            }
            // A missing price or a pack of zero gives "" instead of null, so the token is blanked
            // rather than left as literal text. The value is rounded to four places.
            return sell is null || pack is null or 0 ? "" : Math.Round(sell.Value / pack.Value * quantity, 4);
        }

        if (lower.StartsWith("unitname:"))
            return ProductCodes.StandardUnit(Lookup(expr[9..].Trim(), ctx)).unit;

        var value = Lookup(expr, ctx);
        return value == null ? null : (object)value;
    }

    /// <summary>
    /// An exact key match in the row wins first, then a case-insensitive match in the row, and only
    /// then the global fields.
    /// </summary>
    private static string? Lookup(string name, FieldContext ctx)
    {
        if (ctx.Row.TryGetValue(name, out var v)) return v;
        foreach (var kv in ctx.Row)
            if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
        foreach (var kv in FieldContext.GlobalFields)
            if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
        return null;
    }

    internal static decimal? ToNumber(object? v)
    {
        if (v is decimal d) return d;
        if (v is string s)
        {
            // Currency signs and commas are removed. A trailing "p" means pence, so "1,250p"
            // becomes 12.50.
            s = s.Trim().Replace("£", "").Replace("$", "").Replace("€", "").Replace(",", "");
            bool pence = s.EndsWith("p", StringComparison.OrdinalIgnoreCase);
            if (pence) s = s[..^1];
            if (decimal.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var n))
                return pence ? n / 100m : n;
        }
        return null;
    }

    private static object ApplyFilter(object value, string filter, FieldContext ctx)
    {
        if (filter.Length == 0) return value;
        var f = filter.ToLowerInvariant();
        // Holds the text form that the text filters work on, while value keeps the original type
        // for numeric and date filters.
        var display = value switch
        {
            DateTime d => d.ToString("dd/MM/yyyy", Uk),
            NowValue n => n.ToString(),
            _ => value.ToString()
        } ?? "";

        if (f.StartsWith("default:"))
            return string.IsNullOrWhiteSpace(display) ? filter[8..] : value;
        switch (f)
        {
            case "upper": return display.ToUpper(Uk);
            case "lower": return display.ToLower(Uk);
            case "title": return Uk.TextInfo.ToTitleCase(display.ToLower(Uk));
            case "trim": return display.Trim();
            case "money":
                var amount = ToNumber(value is decimal ? value : display);
                return amount is not null ? ctx.CurrencySymbol + amount.Value.ToString("#,0.00", Uk) : display;
            case "pence":
                var pence = ToNumber(value is decimal ? value : display);
                if (pence is null) return display;
                // Amounts of 1 or more are shown as money. Smaller amounts become whole pence, so
                // 0.456 gives "46p".
                if (pence.Value >= 1) return ctx.CurrencySymbol + pence.Value.ToString("#,0.00", Uk);
                var p = Math.Round(pence.Value * 100);
                return p.ToString("0", Uk) + "p";
        }
        // Any other filter is treated as a format string. It is tried against real dates, then
        // numbers if it contains 0 or #, then display text that parses as an en-GB date if it has
        // date letters. Otherwise the value is returned unchanged.
        if (value is DateTime dt) return dt.ToString(filter, Uk);
        if (value is NowValue nv) return nv.Value.ToString(filter, Uk);
        if (filter.IndexOfAny(new[] { '0', '#' }) >= 0)
        {
            var num = ToNumber(value is decimal ? value : display);
            if (num is not null) return num.Value.ToString(filter, Uk);
        }
        if (DateTime.TryParse(display, Uk, System.Globalization.DateTimeStyles.None, out var parsed)
            && Regex.IsMatch(filter, @"[dMyHhm]")) return parsed.ToString(filter, Uk);
        return value;
    }

    /// <summary>
    /// Each "**" toggles bold and empty runs are skipped, so "a**b**c" gives (a, plain), (b, bold),
    /// (c, plain). A single "*" stays as literal text, and an unclosed "**" leaves the rest of the
    /// text bold.
    /// </summary>
    public static List<(string Text, bool Bold)> ParseBoldMarkup(string? text)
    {
        var parts = new List<(string, bool)>();
        if (string.IsNullOrEmpty(text)) return parts;
        var sb = new System.Text.StringBuilder();
        bool bold = false;
        for (int i = 0; i < text.Length; i++)
        {
            if (i + 1 < text.Length && text[i] == '*' && text[i + 1] == '*')
            {
                if (sb.Length > 0) { parts.Add((sb.ToString(), bold)); sb.Clear(); }
                bold = !bold;
                i++;
                continue;
            }
            sb.Append(text[i]);
        }
        if (sb.Length > 0) parts.Add((sb.ToString(), bold));
        return parts;
    }
}
