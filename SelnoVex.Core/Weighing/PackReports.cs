/*
 * Turns a sequence of pack records into ReportTable values, each made of a title, an ordered
 * column list, rows keyed by column name, and a footer, and writes any such table to disk. Each
 * report method filters, groups and formats on its own and keeps no state. All numbers are
 * formatted with the invariant culture, and Save parses those same strings back into numeric
 * cells, so the two halves rely on the formats staying parseable. Voided packs are listed in the
 * pack log and counted in the day summary footer, while the other pack reports drop them.
 */
using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using SelnoVex.Core.Data;

namespace SelnoVex.Core.Weighing;

/// <summary>
/// Reports over the pack log: the end-of-day summary, the per-product and per-batch breakdowns, the
/// fixed-weight compliance run, and totals with barcodes.
/// </summary>
public static class PackReports
{
    /// <summary>
    /// The invariant culture keeps "." as the decimal separator whatever the machine's locale,
    /// which is also what Save's TryParse expects.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Grams to kilograms with exactly three decimals, e.g. 1250 g gives "1.250".
    /// </summary>
    private static string Kg(decimal g) => (g / 1000m).ToString("0.000", Inv);
    /// <summary>
    /// A null amount becomes an empty string, so the cell stays blank rather than showing 0.00.
    /// </summary>
    private static string Money(decimal? v) => v?.ToString("0.00", Inv) ?? "";

    /// <summary>Every pack line.</summary>
    public static ReportTable PackLog(IEnumerable<PackRecord> packs)
    {
        // Row keys must match these names exactly, because Save looks each value up by column name
        // and writes an empty cell for any missing key.
        var cols = new List<string> { "Time", "Pack no", "Product", "PLU", "Type", "Net kg", "Tare kg", "Price/kg", "Total", "Price on label", "Priced by", "Nominal g", "Check", "Pieces", "Batch", "Date mark", "Barcode", "Operator", "Station", "Printer", "Manual weight", "Void", "Void reason", "Was", "Offer / reduction", "Trace ref", "Total no" };
        // One row per pack in input order, with no filtering, so voided packs appear with the VOID
        // marker. Nullable fields become empty strings, and the pack number is padded to six
        // digits (42 becomes "000042"), which Save keeps as text.
        var rows = packs.Select(p => new Dictionary<string, string>
        {
            ["Time"] = p.Time.ToString("yyyy-MM-dd HH:mm:ss", Inv), ["Pack no"] = p.PackNo.ToString("000000", Inv),
            ["Product"] = p.ProductName, ["PLU"] = p.Plu, ["Type"] = p.SaleType,
            ["Net kg"] = Kg(p.NetG), ["Tare kg"] = Kg(p.TareG), ["Price/kg"] = Money(p.PricePerKg), ["Total"] = Money(p.Total),
            ["Price on label"] = p.PriceShown ? "Yes" : "No", ["Priced by"] = p.PriceSource,
            ["Nominal g"] = p.NominalG?.ToString("0.#", Inv) ?? "", ["Check"] = p.Check,
            ["Pieces"] = p.Pieces?.ToString(Inv) ?? "", ["Batch"] = p.Batch, ["Date mark"] = p.DateMark,
            ["Barcode"] = p.Barcode, ["Operator"] = p.Operator, ["Station"] = p.Station, ["Printer"] = p.PrinterName,
            ["Manual weight"] = p.ManualWeight ? "Yes" : "",
            ["Void"] = p.Voided ? "VOID" : "", ["Void reason"] = p.VoidReason,
            ["Was"] = Money(p.OriginalTotal), ["Offer / reduction"] = p.Reduction,
            ["Trace ref"] = p.TraceRef, ["Total no"] = p.TotalId?.ToString(Inv) ?? "",
        }).ToList();
        // The count includes voided packs.
        return new ReportTable { Title = "Pack log", Columns = cols, Rows = rows, Footer = $"{rows.Count} packs" };
    }

    /// <summary>End-of-day: totals per product over the kept packs.</summary>
    public static ReportTable DaySummary(IEnumerable<PackRecord> packs)
    {
        // Materialised once because it is read again for the footer totals. The input itself is
        // enumerated more than once in this method, so it should be a re-readable collection.
        var kept = packs.Where(p => !p.Voided).ToList();
        // Groups on the name and PLU pair, so one name with two PLUs gives two rows. Each group
        // has at least one pack, so Average cannot fail; it is rounded to whole grams. A missing
        // total counts as zero in Value.
        var by = kept.GroupBy(p => (p.ProductName, p.Plu)).OrderBy(g => g.Key.ProductName).Select(g => new Dictionary<string, string>
        {
            ["Product"] = g.Key.ProductName, ["PLU"] = g.Key.Plu, ["Packs"] = g.Count().ToString(Inv),
            ["Labels"] = g.Sum(p => p.Labels).ToString(Inv), ["Total kg"] = Kg(g.Sum(p => p.NetG)),
            ["Average g"] = g.Average(p => p.NetG).ToString("0", Inv), ["Value"] = Money(g.Sum(p => p.Total ?? 0)),
            ["Manual weights"] = g.Count(p => p.ManualWeight).ToString(Inv),
        }).ToList();
        // Counted from the unfiltered input, since kept has already dropped these.
        var voided = packs.Count(p => p.Voided);
        return new ReportTable
        {
            Title = "End of day summary", Columns = new() { "Product", "PLU", "Packs", "Labels", "Total kg", "Average g", "Value", "Manual weights" }, Rows = by,
            Footer = $"{kept.Count} packs · {Kg(kept.Sum(p => p.NetG))} kg · value {Money(kept.Sum(p => p.Total ?? 0))} · {voided} voided",
        };
    }

    /// <summary>Batch traceability: each batch with its packs, weights and operators.</summary>
    public static ReportTable Traceability(IEnumerable<PackRecord> packs)
    {
        // The key is batch plus product, so one batch code used for two products forms two rows.
        // Rows are ordered newest first by each group's latest pack time.
        var groups = packs.Where(p => !p.Voided).GroupBy(p => (p.Batch, p.ProductName)).OrderByDescending(g => g.Max(p => p.Time)).ToList();
        // "Pack numbers" shows only the lowest and highest number, so gaps are hidden: packs 12,
        // 15 and 20 show "000012–000020". Date marks skip empty values and are de-duplicated.
        var rows = groups.Select(g => new Dictionary<string, string>
        {
            ["Batch"] = g.Key.Batch, ["Product"] = g.Key.ProductName,
            ["First pack"] = g.Min(p => p.Time).ToString("yyyy-MM-dd HH:mm", Inv),
            ["Last pack"] = g.Max(p => p.Time).ToString("yyyy-MM-dd HH:mm", Inv),
            ["Packs"] = g.Count().ToString(Inv), ["Total kg"] = Kg(g.Sum(p => p.NetG)),
            ["Pack numbers"] = $"{g.Min(p => p.PackNo):000000}–{g.Max(p => p.PackNo):000000}",
            ["Date marks"] = string.Join(", ", g.Select(p => p.DateMark).Where(d => d != "").Distinct()),
            ["Operators"] = string.Join(", ", g.Select(p => p.Operator).Distinct()),
        }).ToList();
        return new ReportTable
        {
            Title = "Batch traceability", Columns = new() { "Batch", "Product", "First pack", "Last pack", "Packs", "Total kg", "Pack numbers", "Date marks", "Operators" }, Rows = rows,
            Footer = $"{rows.Count} batches",
        };
    }

    /// <summary>The fixed-weight compliance check per batch: average ≥ nominal, limits on
    /// the minus side, giveaway.</summary>
    public static ReportTable FixedWeightChecks(IEnumerable<PackRecord> packs)
    {
        var rows = new List<Dictionary<string, string>>();
        // Only kept fixed-weight packs that carry a nominal weight are checked. The nominal is
        // part of the key, so a batch packed at two nominal weights yields two rows.
        foreach (var g in packs.Where(p => !p.Voided && p.NominalG.HasValue && p.SaleType == "FixedWeight")
                               .GroupBy(p => (p.Batch, p.ProductName, nominal: p.NominalG!.Value)).OrderByDescending(g => g.Max(p => p.Time)))
        {
            var nominal = g.Key.nominal;
            var nets = g.Select(p => p.NetG).ToList();
            // Every group has at least one pack, so Average, Min and Max are safe here.
            var avg = nets.Average();
            // Going by the footer and column names, under counts packs below Qn−TNE and deep
            // counts those below Qn−2×TNE, using the limits PackRules returns.
            var under = nets.Count(n => n < PackRules.MinimumG(nominal));
            var deep = nets.Count(n => n < PackRules.InadequateBelowG(nominal));
            // Worked example: 1 pack below the limit out of 40 gives 2.5%, which still passes
            // because the test is ≤ 2.5.
            var pct = nets.Count == 0 ? 0 : 100m * under / nets.Count;
            // All three conditions must hold. Failing any one marks the row "CHECK".
            var ok = avg >= nominal && pct <= 2.5m && deep == 0;
            rows.Add(new Dictionary<string, string>
            {
                ["Batch"] = g.Key.Batch, ["Product"] = g.Key.ProductName, ["Nominal g"] = nominal.ToString("0.#", Inv),
                ["TNE g"] = PackRules.TneG(nominal).ToString("0.#", Inv),
                ["Packs"] = nets.Count.ToString(Inv), ["Average g"] = avg.ToString("0.0", Inv),
                ["Lowest g"] = nets.Min().ToString("0.#", Inv), ["Highest g"] = nets.Max().ToString("0.#", Inv),
                ["Under nominal"] = nets.Count(n => n < nominal).ToString(Inv), ["Below Qn−TNE"] = $"{under} ({pct:0.0}%)",
                ["Below Qn−2TNE"] = deep.ToString(Inv), ["Giveaway g"] = (nets.Sum() - nominal * nets.Count).ToString("0", Inv),
                ["Result"] = ok ? "PASS" : "CHECK",
            });
        }
        return new ReportTable
        {
            Title = "Fixed-weight check records", Columns = new() { "Batch", "Product", "Nominal g", "TNE g", "Packs", "Average g", "Lowest g", "Highest g", "Under nominal", "Below Qn−TNE", "Below Qn−2TNE", "Giveaway g", "Result" }, Rows = rows,
            Footer = "Rules: average at least nominal; at most 2.5% of packs below Qn−TNE; none below Qn−2×TNE.",
        };
    }

    /// <summary>Offers / reductions run.</summary>
    public static ReportTable Reductions(IEnumerable<PackRecord> packs)
    {
        // Takes kept packs that have both an original total and non-empty reduction text, grouped
        // by product and that text. Saving is the original total minus the sold total, with a
        // missing total counted as zero.
        var rows = packs.Where(p => !p.Voided && p.OriginalTotal.HasValue && !string.IsNullOrEmpty(p.Reduction))
            .GroupBy(p => (p.ProductName, p.Reduction)).OrderBy(g => g.Key.ProductName).Select(g => new Dictionary<string, string>
            {
                ["Product"] = g.Key.ProductName, ["Offer / reduction"] = g.Key.Reduction, ["Packs"] = g.Count().ToString(Inv),
                ["Was"] = Money(g.Sum(p => p.OriginalTotal ?? 0)), ["Sold for"] = Money(g.Sum(p => p.Total ?? 0)),
                ["Saving"] = Money(g.Sum(p => (p.OriginalTotal ?? 0) - (p.Total ?? 0))),
            }).ToList();
        // The footer saving covers every kept pack with an original total, including those with no
        // reduction text, so it can be larger than the sum of the rows.
        return new ReportTable
        {
            Title = "Offers and reductions", Columns = new() { "Product", "Offer / reduction", "Packs", "Was", "Sold for", "Saving" }, Rows = rows,
            Footer = $"{rows.Count} lines · total saving {Money(packs.Where(p => !p.Voided && p.OriginalTotal.HasValue).Sum(p => (p.OriginalTotal ?? 0) - (p.Total ?? 0)))}",
        };
    }

    /// <summary>Totals with barcodes: the add-up runs and their barcodes.</summary>
    public static ReportTable Totals(IEnumerable<(long Id, DateTime Time, string Operator, int Packs, decimal NetG, decimal Value, string Barcode)> totals)
    {
        // One row per total in input order. The barcode and total number stay text in Save.
        var rows = totals.Select(t => new Dictionary<string, string>
        {
            ["Total no"] = t.Id.ToString(Inv), ["Time"] = t.Time.ToString("yyyy-MM-dd HH:mm", Inv),
            ["Packs"] = t.Packs.ToString(Inv), ["Total kg"] = Kg(t.NetG), ["Value"] = Money(t.Value),
            ["Barcode"] = t.Barcode, ["Operator"] = t.Operator,
        }).ToList();
        return new ReportTable
        {
            Title = "Add-up totals", Columns = new() { "Total no", "Time", "Packs", "Total kg", "Value", "Barcode", "Operator" },
            Rows = rows,
            Footer = $"{rows.Count} totals",
        };
    }

    /// <summary>The audit log as a report table.</summary>
    public static ReportTable Audit(IEnumerable<AuditEntry> entries)
        => new()
        {
            Title = "Audit log", Columns = new() { "Time", "User", "Action", "Details" },
            Rows = entries.Select(a => new Dictionary<string, string>
            {
                ["Time"] = a.Time.ToString("yyyy-MM-dd HH:mm:ss", Inv), ["User"] = a.User, ["Action"] = a.Action, ["Details"] = a.Details,
            }).ToList(),
        };

    /// <summary>Save a report as CSV (.csv) or as a formatted .xlsx workbook.
    /// Numeric cells are written as numbers so the spreadsheet sorts and sums.</summary>
    public static void Save(ReportTable t, string path)
    {
        // The choice rests only on a case-insensitive ".xlsx" ending. Any other path gets CSV
        // through TableReader.ToCsv in UTF-8 with a byte-order mark, holding only the columns and
        // rows, with no title or footer.
        if (path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            using var wb = new XLWorkbook();
            // Long titles are cut to 31 characters to fit Excel's limit on sheet names.
            var ws = wb.Worksheets.Add(t.Title.Length > 31 ? t.Title[..31] : t.Title);
            // Headers go in row 1; ClosedXML cells are 1-based, hence c + 1.
            for (var c = 0; c < t.Columns.Count; c++) ws.Cell(1, c + 1).Value = t.Columns[c];
            ws.Row(1).Style.Font.Bold = true;
            for (var r = 0; r < t.Rows.Count; r++)
                for (var c = 0; c < t.Columns.Count; c++)
                {
                    var raw = t.Rows[r].TryGetValue(t.Columns[c], out var v) ? v : "";
                    // Data starts on row 2. A value such as "1.250" parses to 1.25 and is stored
                    // as a number, while an empty string fails to parse and stays text.
                    var cell = ws.Cell(r + 2, c + 1);
                    // numbers stay numbers; codes (pack no, barcode, PLU…) stay text.
                    if (decimal.TryParse(raw, System.Globalization.NumberStyles.Number, Inv, out var n)
                        && t.Columns[c] is not ("Pack no" or "Barcode" or "PLU" or "Batch" or "Pack numbers" or "Trace ref" or "Total no"))
                        cell.Value = n;
                    else cell.Value = raw;
                }
            // Data ends on row Rows.Count + 1, so the footer sits after one blank row: with 10
            // rows, data fills rows 2–11 and the footer goes in row 13.
            if (!string.IsNullOrEmpty(t.Footer)) ws.Cell(t.Rows.Count + 3, 1).Value = t.Footer;
            // Keeps the header visible while scrolling.
            ws.SheetView.FreezeRows(1);
            // Widths are measured from the header and at most the first 299 data rows, which keeps
            // the footer out of the measurement.
            ws.Columns().AdjustToContents(1, Math.Min(t.Rows.Count + 1, 300));
            wb.SaveAs(path);
        }
        else File.WriteAllText(path, TableReader.ToCsv(t.Columns, t.Rows.Cast<IDictionary<string, string>>()), new UTF8Encoding(true));
    }
}
