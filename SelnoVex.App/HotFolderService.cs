/*
 * Prints label tables dropped into one watched folder. Start creates the folder with Done and
 * Failed subfolders, watches for created or renamed files and queues those already there. Queue
 * keeps only csv, txt and xlsx files, and a semaphore lets one file through at a time once no
 * other handle holds it. Processing runs on the WPF dispatcher and sends one print job per printer
 * value. The file then moves to Done, or on any exception to Failed beside a .log holding the
 * message.
 */
using System.IO;
using SelnoVex.Core.Data;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.App;

/// <summary>
/// Watches a folder, and prints any table a system drops into it. The template
/// is named by the file, up to the first "__": "GB433__Net.csv" prints with the
/// "GB433" template. Printer and Qty can come from columns in the file.
/// </summary>
public sealed class HotFolderService
{
    private FileSystemWatcher? _watcher;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public string? Folder { get; private set; }
    public bool Running => _watcher != null;
    public event Action<string>? Log;

    public void Start(string folder)
    {
        // Stopping first means a second Start drops the old watcher instead of leaving two raising
        // events.
        Stop();
        if (string.IsNullOrWhiteSpace(folder)) return;
        Directory.CreateDirectory(folder);
        Directory.CreateDirectory(Path.Combine(folder, "Done"));
        Directory.CreateDirectory(Path.Combine(folder, "Failed"));
        Folder = folder;
        _watcher = new FileSystemWatcher(folder)
        {
            Filter = "*.*",
            IncludeSubdirectories = false,
            EnableRaisingEvents = true
        };
        _watcher.Created += (_, e) => Queue(e.FullPath);
        // A file can raise both events, and the gate runs the passes one after another; once the
        // first pass has moved the file out, the second finds no file and WaitUntilReady ends it.
        _watcher.Renamed += (_, e) => Queue(e.FullPath);
        // anything already there
        foreach (var f in Directory.GetFiles(folder)) Queue(f);
    }

    public void Stop()
    {
        _watcher?.Dispose();
        _watcher = null;
    }

    private void Queue(string path)
    {
        var ext = Path.GetExtension(path).ToLowerInvariant();
        if (ext is not ".csv" and not ".txt" and not ".xlsx") return;
        _ = Task.Run(async () =>
        {
            // one file at a time, on the UI thread, once the writer has let go
            await _gate.WaitAsync();
            try
            {
                if (!await WaitUntilReady(path)) return;
                // InvokeAsync on an async lambda gives a task of a task; Unwrap awaits the
                // processing itself, so the gate is not released until the file is printed and
                // moved.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => await ProcessAsync(path)).Task.Unwrap();
            }
            finally
            {
                _gate.Release();
            }
        });
    }

    private static async Task<bool> WaitUntilReady(string path)
    {
        // the writer is still copying — wait for the file to be complete
        for (int i = 0; i < 40; i++)
        {
            if (!File.Exists(path)) return false;
            try
            {
                // Opening with FileShare.None succeeds only while no other handle is open, so
                // success means the writer has finished.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    return true;
            }
            catch (IOException)
            {
                await Task.Delay(250);
            }
        }
        // After 40 failed tries 250 ms apart, about 10 seconds, the file stays in the folder
        // unprocessed until something queues it again.
        return false;
    }

    private async Task ProcessAsync(string path)
    {
        var name = Path.GetFileNameWithoutExtension(path);
        try
        {
            // "Template__anything"
            var templateName = name.Contains("__") ? name[..name.IndexOf("__", StringComparison.Ordinal)] : name;
            // For "Shelf__A.csv" the name "Shelf" is looked up; a name without "__" is used whole,
            // with surrounding spaces trimmed for the lookup only.
            long? id = AppServices.Db.FindTemplateByName(templateName.Trim());
            if (id == null) throw new InvalidOperationException($"No saved template called \"{templateName}\".");
            var design = AppServices.Db.LoadTemplate(id.Value);

            var table = TableReader.Read(path);
            // The first column named qty or quantity, in any case, sets each row's copies; a value
            // that is not a whole number gives 1.
            string? qtyCol = table.Columns.FirstOrDefault(c => c.Equals("qty", StringComparison.OrdinalIgnoreCase)
                                                            || c.Equals("quantity", StringComparison.OrdinalIgnoreCase));
            string? printerCol = table.Columns.FirstOrDefault(c => c.Equals("printer", StringComparison.OrdinalIgnoreCase));
            var printers = AppServices.Db.ListPrinters();

            // one print per printer, so "Printer" in the file is honoured
            var groups = table.Rows.GroupBy(r => printerCol != null && r.TryGetValue(printerCol, out var p) ? p : "");
            int printedLabels = 0;
            foreach (var group in groups)
            {
                var printer = string.IsNullOrWhiteSpace(group.Key)
                    ? AppServices.DefaultPrinter()
                    : printers.FirstOrDefault(p => p.Name.Equals(group.Key, StringComparison.OrdinalIgnoreCase));
                // An unknown printer name sends the whole file to Failed, though groups handled
                // before it have already printed.
                if (printer == null) throw new InvalidOperationException(string.IsNullOrWhiteSpace(group.Key)
                    ? "No printer is set up."
                    : $"No printer called \"{group.Key}\".");
                var rows = group.Select(r => (IReadOnlyDictionary<string, string>)r).ToList();
                var job = new Printing.PrintJob
                {
                    Design = design,
                    TemplateId = id,
                    Rows = rows,
                    Quantities = rows.Select(r => qtyCol != null && int.TryParse(r[qtyCol], out var q) ? q : 1).ToList(),
                    CounterStart = Printing.CounterService.Next(id, design)
                };
                var n = await Printing.PrintService.PrintAsync(job, printer, new List<string>(), null, default, true);
                printedLabels += n;
                // The counter start is read per group, and AfterPrint gets it with the job's label
                // total only after that group's print has returned.
                Printing.CounterService.AfterPrint(id, design, job.CounterStart, job.TotalLabels);
            }
            MoveTo(path, "Done");
            Log?.Invoke($"{DateTime.Now:HH:mm} Printed {printedLabels} label(s) from {Path.GetFileName(path)}");
        }
        catch (Exception ex)
        {
            var dest = MoveTo(path, "Failed");
            try { File.WriteAllText(dest + ".log", ex.Message); } catch { }
            Log?.Invoke($"{DateTime.Now:HH:mm} {Path.GetFileName(path)} failed: {ex.Message}");
        }
    }

    private string MoveTo(string path, string sub)
    {
        // The yyyyMMdd-HHmmss prefix, with a counter added when needed, keeps repeated file names
        // apart. A failed move is ignored and the intended path is still returned, so the .log is
        // named from that path.
        string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        string dest = Path.Combine(Folder!, sub, stamp + "_" + Path.GetFileName(path));
        for (int i = 1; File.Exists(dest); i++)
            dest = Path.Combine(Folder!, sub, $"{stamp}-{i}_{Path.GetFileName(path)}");
        try { File.Move(path, dest); } catch { }
        return dest;
    }
}
