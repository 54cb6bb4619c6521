/*
 * Turns a till's export file into product upserts, and watches a folder so that each export
 * dropped there is imported once it has finished arriving. ImportFile reads the table and builds a
 * Product from each usable row, using the auto-mapped columns plus every other non-empty column.
 * It upserts them under a temporary audit user, counts the price-change audit entries that
 * appeared and logs a summary. EposWatcher sends every file event, and every file present at
 * Start, through Handle. Handle filters by extension, lets one task per path wait for the file to
 * settle, imports it, moves it into an Imported subfolder and reports through the Log and Imported
 * events.
 */
using System.Text.RegularExpressions;
using SelnoVex.Core.Data;

namespace SelnoVex.Core.Weighing
{
    /// <summary>
    /// EPOS / POS sales export import. The till writes a CSV or spreadsheet;
    /// this maps it onto the product file and counts the price changes the
    /// update recorded.
    /// </summary>
    public static class EposImport
    {
        /// <summary>
        /// Rows is the raw table row count, including rows later dropped for having no name,
        /// barcode or SKU, so Added plus Updated can be smaller.
        /// </summary>
        public sealed record Result(int Rows, int Added, int Updated, int PriceChanges, string File);

        private static readonly object AuditGate = new();

        /// <summary>
        /// Import one export file: upsert the products, count the price changes
        /// the upsert recorded in the audit trail, and log the import there.
        /// </summary>
        public static Result ImportFile(Database db, string path, string user)
        {
            var table = TableReader.Read(path);
            var map = TableReader.AutoMap(table.Columns);

            var products = new List<Product>();
            foreach (var r in table.Rows)
            {
                var p = new Product();
                // mapped columns first...
                foreach (var (field, col) in map)
                    if (r.TryGetValue(col, out var v)) p.SetField(field, v?.Trim());
                // ...then every column the file had, under its own name, so the
                // till fields the mapping doesn't know about aren't lost.
                var mapped = new HashSet<string>(map.Values, StringComparer.OrdinalIgnoreCase);
                // Unmapped columns go in under ColumnKey's snake-case form, so "Unit Price (£)"
                // becomes "unit_price". Blank cells are skipped here, whereas mapped columns are
                // set even when empty.
                foreach (var (col, v) in r)
                    if (!mapped.Contains(col) && !string.IsNullOrWhiteSpace(v))
                        p.SetField(ColumnKey(col), v.Trim());
                if (!string.IsNullOrWhiteSpace(p.Name) || !string.IsNullOrWhiteSpace(p.Barcode)
                    || !string.IsNullOrWhiteSpace(p.Sku))
                    products.Add(p);
            }

            // Audit entries are read from one second before the upsert to a minute after it, and
            // every "Price change" entry in that window is counted, up to the 5000 the query asks
            // for.
            int added, updated, priceChanges;
            lock (AuditGate)
            {
                var since = DateTime.Now.AddSeconds(-1);
                var oldUser = db.AuditUser;
                // Swapping the database's AuditUser puts the import user on the upsert's own audit
                // entries; the finally restores the previous user even when the upsert throws.
                db.AuditUser = string.IsNullOrWhiteSpace(user) ? "EPOS import" : user;
                try { (added, updated) = db.UpsertProducts(products); }
                finally { db.AuditUser = oldUser; }

                priceChanges = db.ListAudit(since, DateTime.Now.AddMinutes(1), 5000)
                    .Count(a => a.Action == "Price change");
            }

            db.AddAudit(user ?? "EPOS import", "EPOS import",
                $"{Path.GetFileName(path)}: {table.Rows.Count} rows, {added} added, {updated} updated, {priceChanges} price changes");
            return new Result(table.Rows.Count, added, updated, priceChanges, path);
        }

        /// <summary>Snake-case a till column name so it behaves predictably as an Extra key.</summary>
        public static string ColumnKey(string column)
            => Regex.Replace(column.Trim().ToLowerInvariant(), "[^a-z0-9]+", "_").Trim('_');
    }

    /// <summary>
    /// Watches a folder the EPOS drops its export into and imports each new or
    /// changed file.
    /// </summary>
    public sealed class EposWatcher : IDisposable
    {
        private System.IO.FileSystemWatcher? _w;
        private readonly Database _db;
        public event Action<string>? Log;
        public event Action<EposImport.Result>? Imported;
        public string? Folder { get; private set; }
        public bool Running => _w != null;

        public EposWatcher(Database db) { _db = db; }

        public void Start(string folder)
        {
            // Stopping first means a second Start replaces the old watcher instead of leaving two
            // watching.
            Stop();
            if (string.IsNullOrWhiteSpace(folder))
                throw new ArgumentException("Choose the folder the EPOS exports to.");
            Directory.CreateDirectory(folder);
            Folder = folder;
            _w = new System.IO.FileSystemWatcher(folder)
            {
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite
            };
            _w.Created += (_, e) => Handle(e.FullPath);
            _w.Changed += (_, e) => Handle(e.FullPath);
            _w.Renamed += (_, e) => Handle(e.FullPath);
            _w.EnableRaisingEvents = true;
            // Pick up files already waiting when the watcher starts.
            foreach (var f in Directory.GetFiles(folder)) Handle(f);
        }

        public void Stop()
        {
            _w?.Dispose();
            _w = null;
        }

        public void Dispose() => Stop();

        private readonly object _lock = new();
        private readonly HashSet<string> _busy = new(StringComparer.OrdinalIgnoreCase);

        private void Handle(string path)
        {
            // Only tabular exports. A CSV can arrive in pieces, so give it a moment
            // and only act once the file has stopped growing.
            var ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext is not (".csv" or ".xlsx" or ".txt")) return;

            // One import per file at a time.
            bool busy; lock (_lock) busy = !_busy.Add(path);
            // A path that is already being waited on or imported is ignored, so events raised
            // while its task runs are dropped rather than queued; paths compare
            // case-insensitively.
            if (busy) return;
            Task.Run(async () =>
            {
                // Any failure is logged with the file name and leaves the file in the folder,
                // where a later event or the next Start picks it up again.
                try
                {
                    long last = -1;
                    // Polls every half second for up to 40 rounds, about 20 seconds, and stops
                    // once two polls see the same non-zero length and the file opens exclusively.
                    // If it never settles, the import goes ahead after the last round.
                    for (int i = 0; i < 40; i++)
                    {
                        await Task.Delay(500);
                        if (!File.Exists(path)) return;
                        var len = new FileInfo(path).Length;
                        if (len == last && len > 0 && CanOpen(path)) break;
                        last = len;
                    }
                    var r = EposImport.ImportFile(_db, path, "EPOS import");
                    // Move it aside so a restart doesn't import it again.
                    var done = Path.Combine(Folder!, "Imported");
                    Directory.CreateDirectory(done);
                    // The local time prefix in yyyyMMdd-HHmmss form gives repeated exports of the
                    // same name distinct names. The Imported subfolder raises no events because
                    // IncludeSubdirectories is false.
                    File.Move(path, Path.Combine(done,
                        $"{DateTime.Now:yyyyMMdd-HHmmss}-{Path.GetFileName(path)}"));
                    Log?.Invoke($"EPOS import: {r.Added} new, {r.Updated} updated, {r.PriceChanges} price changes ({Path.GetFileName(path)})");
                    Imported?.Invoke(r);
                }
                catch (Exception ex) { Log?.Invoke($"EPOS import of {Path.GetFileName(path)} failed: {ex.Message}"); }
                finally { lock (_lock) _busy.Remove(path); }
            });
        }

        private static bool CanOpen(string path)
        {
            // FileShare.None fails while any other process still holds the file open, which is how
            // a write still in progress is detected.
            try { using var s = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None); return true; }
            catch { return false; }
        }
    }
}
