/*
 * Turns a print job into output for one of three routes and records each successful print in
 * history. Label printers get mono pages from BuildPagesAsync, which PrinterEncoders turns into
 * bytes for PrinterTransport. Driver printers get an XPS FixedDocument sized to the label media
 * from PrintViaDriver. Sheet printers get A4, Letter or custom pages whose cells are placed by
 * SheetPages and BuildSheetDocument. Each public print entry point checks the licence and the
 * edition before doing any work, and calls Record only after the output has been handed off.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Data;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;
using System.Printing;

namespace SelnoVex.App.Printing;

/// <summary>Renders a job, sends it to a printer via raw transport, and records history.</summary>
public static class PrintService
{
    /// <summary>Build every page level for a job. Slow — call off the UI thread. Identical labels in a run are rendered once.</summary>
    public static async Task<List<LabelPage>> BuildPagesAsync(PrintJob job, int dpi,
        List<string> warnings, IProgress<string>? progress = null, CancellationToken ct = default)
    {
        var pages = new List<LabelPage>();
        LabelStock stock = job.Design.Stock;
        // A stock with zero or negative Columns is treated as one column across.
        int across = Math.Max(1, stock.Columns);
        // A counter gives every label a unique barcode, so those runs can't be collapsed.
        bool counter = job.UsesCounter;
        // Keyed by the job's row index, so the repeated copies of one data row reuse a single
        // render.
        var cache = new Dictionary<int, MonoBitmap>();
        var row = new List<MonoBitmap>();
        // n counts actual renders only, since cache hits return early, so progress can stop short
        // of total.
        int n = 0, total = job.TotalLabels;

        async Task<MonoBitmap> Make((IReadOnlyDictionary<string, string> Data, long Counter, int RowIndex) item)
        {
            // With a counter every label differs, so the cache is neither read nor written.
            if (!counter && cache.TryGetValue(item.RowIndex, out var hit)) return hit;
            var bmp = Rasterizer.Render(job.Design, item.Data, item.Counter, dpi, warnings);
            if (!counter) cache[item.RowIndex] = bmp;
            // Every tenth render reports progress and yields at Background priority, so pending UI
            // work such as repainting can run between renders.
            if (++n % 10 == 0)
            {
                progress?.Report($"Preparing labels… {n} of {total}");
                await Dispatcher.Yield(DispatcherPriority.Background);
            }
            return bmp;
        }

        // Only single-column jobs without a counter take this path. A single-column counter job
        // falls through to the multi-up loop, which gives one page per label.
        if (across == 1 && !counter)
        {
            // Unique labels: each keeps its own quantity.
            for (int r = 0; r < Math.Max(1, job.Rows.Count); r++)
            {
                ct.ThrowIfCancellationRequested();
                // With no data rows there is one fixed label whose copies come from the first
                // quantity (0 if the list is empty). Rows beyond the quantity list default to 1
                // copy.
                int copies = job.Rows.Count == 0 ? job.Quantities.FirstOrDefault() : r < job.Quantities.Count ? job.Quantities[r] : 1;
                // Rows with zero or negative quantity are skipped, so a job whose quantities are
                // all zero returns no pages.
                if (copies <= 0) continue;
                var data = job.Rows.Count == 0 ? null : job.Rows[r];
                pages.Add(new LabelPage(await Make((data, job.CounterStart, r)), copies));
            }
            return pages;
        }

        // Multi-up: fill the printer's label width, one page per set of across cells.
        foreach (var item in job.Expand())
        {
            ct.ThrowIfCancellationRequested();
            row.Add(await Make(item));
        }
        // Chunks the rendered labels into sets of across. With across = 3 and 7 labels, the sets
        // hold 3, 3 and 1 labels.
        for (int i = 0; i < row.Count; i += across)
        {
            // The final set may be short. ComposeAcross receives only the labels that exist.
            List<MonoBitmap> set = row.Skip(i).Take(across).ToList();
            MonoBitmap composed = Rasterizer.ComposeAcross(set, stock, dpi);
            // A full set identical to the previous page becomes another copy of it.
            if (!counter && pages.Count > 0 && set.Count == across &&
                pages[^1].Bitmap.Data.AsSpan().SequenceEqual(composed.Data))
            {
                // Pages are immutable records, so the previous page is replaced with a copy whose
                // count is one higher. Four identical labels at 2 across give one page with Copies
                // = 2.
                pages[^1] = pages[^1] with { Copies = pages[^1].Copies + 1 };
                continue;
            }
            pages.Add(new LabelPage(composed, 1));
        }
        return pages;
    }

    /// <summary>Render and send a job. Returns the number of physical labels printed.</summary>
    public static async Task<int> PrintAsync(PrintJob job, PrinterProfile printer,
        List<string> warnings, IProgress<string>? progress = null,
        CancellationToken ct = default, bool checkStatus = true)
    {
        // The licence and edition checks run before any rendering or status query, so a blocked
        // job touches neither the printer nor history.
        if (!AppServices.License.CanPrint)
            throw new InvalidOperationException(AppServices.License.Message);
        string? blocked = Edition.PrintProblem(job.Design);
        if (blocked is { Length: > 0 }) throw new InvalidOperationException(blocked);
        // When checkStatus is true, this status check runs for every connection type, including
        // the driver route below.
        if (checkStatus)
        {
            PrinterStatusInfo status = await PrinterStatusService.CheckAsync(printer, ct, false);
            if (!status.CanPrint) throw new PrinterNotReadyException(printer, status);
        }

        // Another full-isolation printer: route through its Windows driver like the
        // other QL/PT-P7xx/PT-555 series. Its printable width is the media's print
        // area. No status pre-check: the driver queues, so a busy printer needs a
        // retry, not a modal.
        if (printer.Connection == PrinterConnection.WindowsDriver)
        {
            progress?.Report($"Sending to {printer.Name}…");
            await Dispatcher.Yield(DispatcherPriority.Background); // let the message paint before the spool
            // PrintViaDriver repeats the licence and edition checks and writes its own history
            // entry. Its return value counts the labels it placed.
            return PrintViaDriver(job, printer.WindowsPrinterName, warnings, printer.Dpi, sheets: false);
        }

        progress?.Report("Preparing labels…");
        // Cancellation here is honoured between renders. Once the bytes are built, only SendAsync
        // observes ct.
        List<LabelPage> pages = await BuildPagesAsync(job, printer.Dpi, warnings, progress, ct);
        // The stock passed to the encoder comes from the printer profile's mapping of the design's
        // stock, while the pages themselves were rendered at printer.Dpi.
        byte[] bytes = PrinterEncoders.BuildJob(printer, printer.StockFor(job.Design.Stock), pages);

        progress?.Report($"Sending to {printer.Name}…");
        await PrinterTransport.SendAsync(printer, bytes, "SelnoVex Designer Pro - " + job.Design.Name, ct);
        // History is written only after SendAsync completes. A failed or cancelled send throws
        // first and leaves no entry.
        Record(job, printer.Name);
        // Reports the job's total label count. Merging into copies does not reduce it.
        return job.TotalLabels;
    }

    /// <summary>Build the job bytes for saving to disk, without sending anything.</summary>
    public static async Task<byte[]> BuildFileAsync(PrintJob job, PrinterProfile printer,
        List<string> warnings, IProgress<string>? progress = null)
    {
        // Runs the same licence-free build as PrintAsync, with no cancellation token and no
        // history entry.
        List<LabelPage> pages = await BuildPagesAsync(job, printer.Dpi, warnings, progress);
        return PrinterEncoders.BuildJob(printer, printer.StockFor(job.Design.Stock), pages);
    }

    /// <summary>
    /// Writes one history entry per print, with the job serialised by ToRecordJson so the print can
    /// be reconstructed later.
    /// </summary>
    public static void Record(PrintJob job, string printerName)
    {
        // With rows the summary lists up to four rows with their quantities, for example six rows
        // with quantities [2, 3] give "2× Apple, 3× Pear, 1× …, 1× … and 2 more". With no rows and
        // 5 labels it reads "5 × fixed label".
        string summary = job.Rows.Count == 0
            ? $"{job.TotalLabels} × fixed label"
            : string.Join(", ", job.Rows.Take(4).Select((r, i) =>
                $"{(i < job.Quantities.Count ? job.Quantities[i] : 1)}× {FirstValue(r)}"))
              + (job.Rows.Count > 4 ? $" and {job.Rows.Count - 4} more" : "");

        AppServices.Db.AddHistory(new PrintHistoryEntry
        {
            Time = DateTime.Now,
            UserName = AppServices.UserName,
            TemplateId = job.TemplateId,
            TemplateName = job.Design.Name,
            PrinterName = printerName,
            LabelCount = job.TotalLabels,
            Summary = summary,
            JobJson = job.ToRecordJson(),
        });
    }

    /// <summary>A human-readable value for a row, for history summaries.
    /// Name/Product/Description/Order no/To name in that order, else the first non-empty value.</summary>
    private static string FirstValue(IReadOnlyDictionary<string, string>? r)
    {
        // A null row (a fixed label) is shown as "label".
        if (r is null) return "label";
        foreach (string key in new[] { "name", "product", "description", "order_no", "to_name" })
            if (r.TryGetValue(key, out var v) && !string.IsNullOrWhiteSpace(v)) return v;
        // The fallback takes the first non-blank value in the dictionary's own enumeration order.
        // A row with only blank values also gives "label".
        return r.Values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? "label";
    }

    // ------------------------------------------------------------ driver path

    /// <summary>A cell's position, data and counter.</summary>
    public readonly record struct SheetSlot(int Column, int Row, IReadOnlyDictionary<string, string>? Data, long Counter, int RowIndex);

    /// <summary>Lay out the job's labels as sheet pages. Positions respect skipped
    /// labels; every quantity is expanded (a multi-copy label takes that many slots).</summary>
    public static List<List<SheetSlot>> SheetPages(PrintJob job, SheetLayout sh)
    {
        // The outer list index is the sheet page number and each inner list holds that page's
        // filled cells.
        var pages = new List<List<SheetSlot>>();
        int i = 0;
        // i counts every label after quantity expansion, so SkipPositions shifts the whole run.
        // The layout's Position turns the index into a page, column and row.
        foreach ((IReadOnlyDictionary<string, string>? data, long counter, int rowIndex) in job.Expand())
        {
            (int page, int col, int row) = sh.Position(i++, job.SkipPositions);
            while (pages.Count <= page) pages.Add(new List<SheetSlot>());
            // The while loop above creates every page up to the returned index, so a page the
            // layout jumps over stays as an empty list.
            pages[page].Add(new SheetSlot(col, row, data, counter, rowIndex));
        }
        return pages;
    }

    /// <summary>The page media for a sheet, matched to a built-in when close.</summary>
    private static PageMediaSize SheetMedia(SheetLayout sh)
    {
        // One millimetre is 96 / 25.4 ≈ 3.78 units, so an A4 width of 210 mm becomes about 793.7
        // units.
        const double u = 96.0 / 25.4; // WPF device units per millimetre
        // Within 1 mm of A4 portrait, the size is tagged with the standard name and keeps the
        // sheet's own dimensions. A landscape 297 × 210 sheet does not match and falls through to
        // a custom size.
        if (Math.Abs(sh.PageWidthMm - 210) < 1 && Math.Abs(sh.PageHeightMm - 297) < 1)
            return new PageMediaSize(PageMediaSizeName.ISOA4, sh.PageWidthMm * u, sh.PageHeightMm * u);
        if (Math.Abs(sh.PageWidthMm - 215.9) < 1 && Math.Abs(sh.PageHeightMm - 279.4) < 1)
            return new PageMediaSize(PageMediaSizeName.NorthAmericaLetter, sh.PageWidthMm * u, sh.PageHeightMm * u);
        return new PageMediaSize(sh.PageWidthMm * u, sh.PageHeightMm * u);
    }

    /// <summary>Build the FixedDocument for a sheet print, with ink-style pages.</summary>
    private static (FixedDocument Doc, SheetLayout Sheet, int Placed) BuildSheetDocument(PrintJob job)
    {
        // The sheet layout is resolved for the design's stock, so pitch and margins follow the
        // label size.
        SheetLayout sh = job.Design.Sheet.For(job.Design.Stock);
        const double u = 96.0 / 25.4;
        var doc = new FixedDocument();
        // The paginator page size matches every FixedPage, so no page is scaled on output.
        doc.DocumentPaginator.PageSize = new Size(sh.PageWidthMm * u, sh.PageHeightMm * u);
        var cache = new Dictionary<int, System.Windows.Media.Imaging.BitmapSource>();
        bool counter = job.UsesCounter;
        int placed = 0;
        foreach (List<SheetSlot> labels in SheetPages(job, sh))
        {
            var page = new FixedPage { Width = sh.PageWidthMm * u, Height = sh.PageHeightMm * u };
            foreach ((int col, int row, IReadOnlyDictionary<string, string>? data, long ctr, int rowIndex) in labels)
            {
                // Sheet labels are rendered smoothly at a fixed 300 DPI, whatever printer is used,
                // and are cached per data row when no counter is in use.
                if (counter || !cache.TryGetValue(rowIndex, out System.Windows.Media.Imaging.BitmapSource? img))
                {
                    img = Rasterizer.RenderSmooth(job.Design, data, ctr, 300);
                    if (!counter) cache[rowIndex] = img;
                }
                var image = new Image
                {
                    Source = img,
                    Width = job.Design.Stock.WidthMm * u,
                    Height = job.Design.Stock.HeightMm * u,
                    Stretch = System.Windows.Media.Stretch.Fill
                };
                // The cell origin is the margin plus column × pitch. For example, a 5 mm left
                // margin, 70 mm pitch and column 2 give 145 mm, about 548 units.
                FixedPage.SetLeft(image, (sh.LeftMarginMm + col * sh.HorizontalPitchMm) * u);
                FixedPage.SetTop(image, (sh.TopMarginMm + row * sh.VerticalPitchMm) * u);
                page.Children.Add(image);
                placed++;
            }
            doc.Pages.Add(new PageContent { Child = page });
        }
        return (doc, sh, placed);
    }

    /// <summary>Send a sheet job to a common printer (laser/inkjet), as ink-style pages.</summary>
    public static bool PrintSheets(PrintJob job, Window owner)
    {
        if (!AppServices.License.CanPrint)
            throw new InvalidOperationException(AppServices.License.Message);
        string? blocked = Edition.PrintProblem(job.Design);
        if (blocked is { Length: > 0 }) throw new InvalidOperationException(blocked);
        // Page ranges are disabled because the pages come from the job's own quantities and skip
        // positions.
        var dialog = new PrintDialog { UserPageRangeEnabled = false };
        // Cancelling the dialog returns false before anything is built or recorded.
        if (dialog.ShowDialog() != true) return false;

        (FixedDocument doc, SheetLayout sh, int _) = BuildSheetDocument(job);
        // If the chosen printer rejects the media or orientation, the dialog's ticket stays as the
        // user left it and printing continues.
        try
        {
            dialog.PrintTicket.PageMediaSize = SheetMedia(sh);
            dialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;
        }
        catch { }
        dialog.PrintDocument(doc.DocumentPaginator, "SelnoVex Designer Pro - " + job.Design.Name);
        // History takes the queue's name, or the fixed text when the dialog reports no queue.
        Record(job, dialog.PrintQueue?.Name ?? "Windows printer");
        return true;
    }

    /// <summary>Send a sheet job straight to a named Windows printer (batch runner).</summary>
    public static int PrintSheetsTo(PrintJob job, string printerName)
    {
        if (!AppServices.License.CanPrint)
            throw new InvalidOperationException(AppServices.License.Message);
        string? blocked = Edition.PrintProblem(job.Design);
        if (blocked is { Length: > 0 }) throw new InvalidOperationException(blocked);
        using System.Printing.PrintQueue queue = OpenQueue(printerName);
        (FixedDocument doc, SheetLayout sh, int placed) = BuildSheetDocument(job);
        // A job that places no labels returns 0 without printing or writing history. The queue has
        // already been opened, so an unknown printer still throws first.
        if (placed == 0) return 0;
        // Clones the user ticket, or the default when there is none, so the queue's stored ticket
        // is not modified.
        System.Printing.PrintTicket ticket = (queue.UserPrintTicket ?? queue.DefaultPrintTicket).Clone();
        ticket.PageMediaSize = SheetMedia(sh);
        ticket.PageOrientation = System.Printing.PageOrientation.Portrait;
        ticket.CopyCount = 1;
        // If validation fails, the hand-built ticket is written unvalidated.
        try { ticket = queue.MergeAndValidatePrintTicket(queue.UserPrintTicket ?? queue.DefaultPrintTicket, ticket).ValidatedPrintTicket; }
        catch { }
        var writer = System.Printing.PrintQueue.CreateXpsDocumentWriter(queue);
        // Writes synchronously, so the method returns after the document has been handed to the
        // spooler.
        writer.Write(doc.DocumentPaginator, ticket);
        Record(job, printerName);
        // Returns the number of labels placed, not the number of pages.
        return placed;
    }

    /// <summary>Names of installed Windows printers.</summary>
    public static List<string> InstalledPrinters()
    {
        try
        {
            // Lists local and connected queues by full name in default string order. On any
            // failure it falls back to the transport's own list.
            return new System.Printing.LocalPrintServer()
                .GetPrintQueues(new[] {
                    System.Printing.EnumeratedPrintQueueTypes.Local,
                    System.Printing.EnumeratedPrintQueueTypes.Connections })
                .Select(q => q.FullName)
                .OrderBy(n => n).ToList();
        }
        catch { return PrinterTransport.ListWindowsPrinters(); }
    }

    /// <summary>Windows' current default printer, by full name — null when there is none.</summary>
    public static string? DefaultWindowsPrinter()
    {
        // Any failure, including no default printer, yields null.
        try { return System.Printing.LocalPrintServer.GetDefaultPrintQueue().FullName; }
        catch { return null; }
    }

    /// <summary>
    /// The caller owns and disposes the returned queue.
    /// </summary>
    private static System.Printing.PrintQueue OpenQueue(string name)
    {
        var server = new System.Printing.LocalPrintServer();
        // An exact lookup is tried first. If it fails, the lookup falls back to a case-insensitive
        // match on either full name or short name, and throws a readable error when nothing
        // matches.
        try { return server.GetPrintQueue(name); }
        catch
        {
            // Match by full name or queue name.
            return server.GetPrintQueues(new[] {
                    System.Printing.EnumeratedPrintQueueTypes.Local,
                    System.Printing.EnumeratedPrintQueueTypes.Connections })
                .FirstOrDefault(q => q.FullName.Equals(name, StringComparison.OrdinalIgnoreCase) ||
                                    q.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"Printer \"{name}\" cannot be found.");
        }
    }

    /// <summary>Send a job through a driver.</summary>
    /// <param name="sheets">True (default): a sheet-target design is laid out as labels
    /// separated by gaps in its sheet paper, preserving spacing. False: full isolation at
    /// the media's own size — what label printers (QL/PT-P7xx/PT-555) expect.</param>
    /// <param name="dpi">Render resolution; 0 asks the printer's driver.</param>
    public static int PrintViaDriver(PrintJob job, string printerName, List<string> warnings, int dpi = 0, bool sheets = true)
    {
        if (!AppServices.License.CanPrint)
            throw new InvalidOperationException(AppServices.License.Message);
        string? blocked = Edition.PrintProblem(job.Design);
        if (blocked is { Length: > 0 }) throw new InvalidOperationException(blocked);

        // Only sheet-target designs with sheets = true take the sheet layout. PrintAsync passes
        // false, so a sheet design sent to a label printer is rendered one label per page below.
        if (sheets && job.Design.Target == PrintTarget.A4Sheet)
            return PrintSheetsTo(job, printerName);

        using var queue = OpenQueue(printerName);
        var ticket = (queue.UserPrintTicket ?? queue.DefaultPrintTicket).Clone();
        LabelStock stock = job.Design.Stock;
        const double u = 96.0 / 25.4; // WPF device units per millimetre
        // The page is the full media width by one label's height, so each FixedPage is exactly one
        // label strip.
        double pw = stock.MediaWidthMm * u, ph = stock.HeightMm * u;
        ticket.PageMediaSize = new System.Printing.PageMediaSize(pw, ph);
        ticket.PageOrientation = System.Printing.PageOrientation.Portrait;
        try { ticket.PageBorderless = System.Printing.PageBorderless.Borderless; } catch { } // no alignment nudges
        ticket.CopyCount = 1;

        // Use the driver's resolution when it reports one; label printers expect 203 or 300 DPI sharply.
        if (dpi <= 0) dpi = ticket.PageResolution?.X is int res and >= 150 ? res : 203;

        // dpi is settled before validation. A driver reporting 600 renders at 600, while one
        // reporting 96 or no resolution uses 203.
        try
        {
            ticket = queue.MergeAndValidatePrintTicket(
                    queue.UserPrintTicket ?? queue.DefaultPrintTicket, ticket)
                .ValidatedPrintTicket;
            // MergeAndValidate can shift an XPS source rect fractionally; re-assert ours.
            ticket.PageMediaSize = new System.Printing.PageMediaSize(pw, ph);
        }
        catch { /* driver rejected; use the ticket as built */ }

        var doc = new System.Windows.Documents.FixedDocument();
        // Each call appends one page holding a single image stretched to the whole page.
        void AddPage(System.Windows.Media.Imaging.BitmapSource img)
        {
            var page = new System.Windows.Documents.FixedPage { Width = pw, Height = ph };
            // Stretch to the full page: sparse 1-bit rows can measure narrower than the paper.
            var image = new Image { Source = img, Width = pw, Height = ph, Stretch = System.Windows.Media.Stretch.Fill };
            // Nearest-neighbour scaling keeps 1-bit pixels hard-edged if the driver resamples,
            // instead of blurring them into grey.
            System.Windows.Media.RenderOptions.SetBitmapScalingMode(image, System.Windows.Media.BitmapScalingMode.NearestNeighbor);
            page.Children.Add(image);
            doc.Pages.Add(new System.Windows.Documents.PageContent { Child = page });
        }

        doc.DocumentPaginator.PageSize = new Size(pw, ph);
        var cache = new Dictionary<int, System.Windows.Media.Imaging.BitmapSource>();

        bool counter = job.UsesCounter;
        // placed counts expanded labels, so with across = 3, seven labels give three pages and a
        // return value of 7.
        int across = Math.Max(1, stock.Columns), placed = 0;
        var row = new List<SelnoVex.Core.Printing.MonoBitmap>();
        foreach ((IReadOnlyDictionary<string, string>? data, long ctr, int rowIndex) in job.Expand())
        {
            placed++;
            // Multi-up labels are rendered every time without the cache, and a page is emitted
            // each time a row fills.
            if (across > 1)
            {
                row.Add(Rasterizer.Render(job.Design, data, ctr, dpi, warnings));
                if (row.Count == across)
                {
                    AddPage(Rasterizer.ToBitmapSource(Rasterizer.ComposeAcross(row, stock, dpi)));
                    row.Clear();
                }
            }
            else
            {
                // Single-column pages are cached per data row unless a counter makes every label
                // unique. Each copy still becomes its own page, with nothing merged into copies.
                if (counter || !cache.TryGetValue(rowIndex, out System.Windows.Media.Imaging.BitmapSource? img))
                {
                    // A sheet-target design reaches this line only when sheets is false, and it
                    // renders smoothly at no less than 300 DPI. Other designs use the mono render
                    // at the chosen dpi.
                    img = job.Design.Target == PrintTarget.A4Sheet
                        ? Rasterizer.RenderSmooth(job.Design, data, ctr, Math.Max(dpi, 300))
                        : Rasterizer.ToBitmapSource(Rasterizer.Render(job.Design, data, ctr, dpi, warnings));
                    if (!counter) cache[rowIndex] = img;
                }
                AddPage(img);
            }
        }
        // A partial final row is still printed, composed from only the labels left over.
        if (row.Count > 0)
            AddPage(Rasterizer.ToBitmapSource(Rasterizer.ComposeAcross(row, stock, dpi)));
        // An empty result prints nothing, writes no history and returns 0.
        if (doc.Pages.Count == 0) return 0;

        var writer = System.Printing.PrintQueue.CreateXpsDocumentWriter(queue);
        writer.Write(doc.DocumentPaginator, ticket);
        Record(job, printerName);
        return placed;
    }
}
