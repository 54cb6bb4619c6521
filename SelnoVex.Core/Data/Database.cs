/*
 * Keeps all of the shop's persistent data in one SQLite file, and every public method opens a
 * fresh connection through Open, runs one or a few statements with the Exec, Insert, Query or
 * Count helpers, and then closes it. The constructor runs Migrate and then MigratePro to create
 * any missing tables and columns, so every other method can assume the schema exists. Times are
 * stored as ISO round-trip text, and range filters such as ts >= $f compare those strings as text.
 * The settings table also holds the saved category list, the pack counter and schema markers.
 * Several writes chain: SaveProduct adds price audit entries, VoidPack and the trace saves write
 * audit rows, AddTotal stamps its id on each pack, and the version 1 import reuses SaveTemplate,
 * UpsertProducts and SavePrinter.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.Core.Data;

/// <summary>
/// All persistent data for SelnoVex, in one SQLite file: label templates, the product catalogue,
/// printer profiles, operators, print history, packs, traceability and the audit trail.
/// A connection is opened once per query.
/// </summary>
public sealed class Database
{
    /// <summary>
    /// Per-user local application data folder; the constructor uses it when no file path is given.
    /// </summary>
    public static string DefaultFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelnoVexPro");

    /// <summary>
    /// Full path of the database file, fixed at construction; Backup copies from it and Open
    /// connects to it.
    /// </summary>
    public string FilePath { get; }
    /// <summary>Name recorded against changes in the audit trail.</summary>
    public string AuditUser { get; set; } = Environment.UserName;
    /// <summary>
    /// Connection string built once in the constructor; every connection from Open reuses it.
    /// </summary>
    private readonly string _cs;
    /// <summary>
    /// Settings key under which category names are kept as a JSON array, including names that no
    /// product uses yet.
    /// </summary>
    private const string CategoriesSetting = "product_categories";

    /// <summary>
    /// Returns the saved names, or an empty list when the setting is missing, holds malformed JSON,
    /// or deserialises to null, so callers never get null.
    /// </summary>
    private List<string> SavedCategories()
    {
        try
        {
            return JsonSerializer.Deserialize<List<string>>(GetSetting(CategoriesSetting) ?? "[]") ?? new();
        }
        catch { return new(); }
    }

    /// <summary>
    /// Normalises before saving: drops blank names, trims, removes case-insensitive duplicates
    /// keeping the first spelling, and sorts culture-aware. For example, [" Beef", "beef", "",
    /// "Apple"] is stored as ["Apple","Beef"].
    /// </summary>
    private void SaveCategoryList(IEnumerable<string> names) =>
        SetSetting(CategoriesSetting, JsonSerializer.Serialize(
            names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim())
                 .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList()));

    /// <summary>Every category in use, with how many products use it. Categories recorded in the saved
    /// list but not used by any product yet are included with a count of 0, so new ones can be added.</summary>
    public List<(string Name, int Count)> ListCategories()
    {
        // Groups products by trimmed category, ignoring case and skipping blank or NULL values;
        // the name returned for each group is one spelling taken from that group.
        var used = Query("SELECT TRIM(category) AS c, COUNT(*) AS n FROM products WHERE TRIM(IFNULL(category,''))<>'' GROUP BY TRIM(category) COLLATE NOCASE",
            r => ((string)r["c"], (int)(long)r["n"]));

        // Case-insensitive keys let a saved "Beef" and a product category "BEEF" fall into one
        // entry.
        var merged = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // Seeds every saved name with 0, so a category with no products still appears in the list.
        foreach (var saved in SavedCategories()) merged[saved] = 0;
        foreach (var (name, count) in used)
        {
            // Reuses the spelling already in the dictionary, so the saved spelling wins over the
            // product's. For example, saved "Beef" plus 3 products tagged "BEEF" gives ("Beef",
            // 3).
            var key = merged.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? name;
            // Adds to any existing count instead of replacing it.
            merged[key] = (merged.TryGetValue(key, out var c) ? c : 0) + count;
        }
        // Sorted by name, culture-aware and ignoring case, the same order SaveCategoryList uses.
        return merged.Select(kv => (kv.Key, kv.Value)).OrderBy(x => x.Item1, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>
    /// Runs the full ListCategories query and discards the counts.
    /// </summary>
    public List<string> CategoryNames() => ListCategories().Select(c => c.Name).ToList();

    /// <summary>Add a category to the saved list (it also appears next to products once one is assigned it).</summary>
    public bool AddCategory(string name)
    {
        // A null name is treated as empty, and surrounding spaces are removed before checking.
        name = (name ?? "").Trim();
        if (name.Length == 0) return false;
        // Rejects a name that matches, ignoring case, any category that is saved or in use by a
        // product; the method returns false and nothing is written.
        if (CategoryNames().Any(c => c.Equals(name, StringComparison.OrdinalIgnoreCase))) return false;
        // Appends to the saved list only; SaveCategoryList trims, de-duplicates and sorts it
        // again.
        SaveCategoryList(SavedCategories().Append(name));
        return true;
    }

    /// <summary>Rename a category everywhere it is used. Returns the number of products changed.</summary>
    public int RenameCategory(string oldName, string newName)
    {
        // Both names are trimmed, and a null is treated as empty.
        oldName = (oldName ?? "").Trim();
        newName = (newName ?? "").Trim();
        // A blank old or new name changes nothing and returns 0.
        if (oldName.Length == 0 || newName.Length == 0) return 0;
        // Counted before the update, so the return value is the number of products that held the
        // old name. The match is on the trimmed stored value ignoring case, so " beef " matches
        // "Beef".
        var changed = Count("SELECT COUNT(*) FROM products WHERE TRIM(category)=$o COLLATE NOCASE", ("$o", oldName));
        // Writes the new name exactly as given, replacing every old spelling in the matched rows.
        Exec("UPDATE products SET category=$n WHERE TRIM(category)=$o COLLATE NOCASE", ("$n", newName), ("$o", oldName));
        // Saves the new name even when no product used the old one. If the new name already
        // exists, the de-duplication in SaveCategoryList merges the two entries.
        SaveCategoryList(SavedCategories().Where(c => !c.Equals(oldName, StringComparison.OrdinalIgnoreCase)).Append(newName));
        return changed;
    }

    /// <summary>Remove a category, optionally moving the products that use it to another category instead.</summary>
    public int DeleteCategory(string name, string moveTo = "")
    {
        // Empty moveTo means the products end up with an empty category, which ListCategories then
        // leaves out.
        name = (name ?? "").Trim();
        moveTo = (moveTo ?? "").Trim();
        if (name.Length == 0) return 0;
        // Returns how many products held the category before the move.
        var changed = Count("SELECT COUNT(*) FROM products WHERE TRIM(category)=$o COLLATE NOCASE", ("$o", name));
        // Uses the same trimmed, case-insensitive match as RenameCategory; with moveTo empty it
        // blanks the category on those products.
        Exec("UPDATE products SET category=$n WHERE TRIM(category)=$o COLLATE NOCASE", ("$n", moveTo), ("$o", name));
        var remaining = SavedCategories().Where(c => !c.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
        // The target category is kept in the saved list, so it stays visible even if it had no
        // products before.
        if (moveTo.Length > 0) remaining.Add(moveTo);
        SaveCategoryList(remaining);
        return changed;
    }

    /// <summary>
    /// Returns the first column of the first row as an int; null arguments are bound as SQL NULL.
    /// </summary>
    private int Count(string sql, params (string, object?)[] args)
    {
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    /// <summary>
    /// With no path given, uses selnovexpro.db in DefaultFolder. Creates the folder and brings
    /// the schema up to date before any other call can run.
    /// </summary>
    public Database(string? filePath = null)
    {
        FilePath = filePath ?? Path.Combine(DefaultFolder, "selnovexpro.db");
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        // Shared cache mode lets the many short-lived connections opened by this class share one
        // cache.
        _cs = new SqliteConnectionStringBuilder { DataSource = FilePath, Cache = SqliteCacheMode.Shared }.ToString();
        // Every statement in the migrations uses IF NOT EXISTS or checks first, so running them on
        // each construction leaves existing data alone.
        Migrate();
    }

    private SqliteConnection Open()
    {
        var conn = new SqliteConnection(_cs);
        conn.Open();
        using var pragma = conn.CreateCommand();
        // busy_timeout=5000 makes a statement wait up to 5 seconds for a lock held by another
        // connection before failing.
        pragma.CommandText = "PRAGMA foreign_keys=ON; PRAGMA busy_timeout=5000;";
        pragma.ExecuteNonQuery();
        return conn;
    }

    /// <summary>
    /// Runs one command for its side effects only; null arguments become SQL NULL.
    /// </summary>
    private void Exec(string sql, params (string, object?)[] args)
    {
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Appends SELECT last_insert_rowid() to the same command, so the id is read on the same
    /// connection that did the insert and the value returned is the new row's id.
    /// </summary>
    private long Insert(string sql, params (string, object?)[] args)
    {
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql + "; SELECT last_insert_rowid();";
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        return (long)cmd.ExecuteScalar()!;
    }

    /// <summary>
    /// Reads every row through map into a list before the reader and connection are disposed, so
    /// map must take what it needs from the reader during the call.
    /// </summary>
    private List<T> Query<T>(string sql, Func<SqliteDataReader, T> map, params (string, object?)[] args)
    {
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        using var reader = cmd.ExecuteReader();
        var list = new List<T>();
        while (reader.Read()) list.Add(map(reader));
        return list;
    }

    /// <summary>
    /// The "o" round-trip format keeps fractional seconds and, for local times, the UTC offset, so
    /// FromIso can restore the exact value.
    /// </summary>
    private static string Iso(DateTime d) => d.ToString("o", CultureInfo.InvariantCulture);
    /// <summary>
    /// NULL, non-text or unparseable values come back as DateTime.MinValue; MapProduct checks for
    /// that value to treat price_changed as unset.
    /// </summary>
    private static DateTime FromIso(object? v) =>
        v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) ? d : DateTime.MinValue;

    /// <summary>
    /// NULL becomes an empty string; other values are converted with the invariant culture, so a
    /// stored number never picks up a local decimal separator.
    /// </summary>
    private static string Str(SqliteDataReader r, string col) => r[col] is DBNull ? "" : Convert.ToString(r[col], CultureInfo.InvariantCulture) ?? "";

    private void Migrate()
    {
        // Base tables created in one multi-statement command. The printers and trace records
        // tables keep each row as a JSON document rather than as columns.
        Exec(@"
CREATE TABLE IF NOT EXISTS settings(key TEXT PRIMARY KEY, value TEXT);
CREATE TABLE IF NOT EXISTS templates(id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL, category TEXT, json TEXT NOT NULL,
    thumbnail BLOB, created TEXT, updated TEXT);
CREATE TABLE IF NOT EXISTS products(id INTEGER PRIMARY KEY AUTOINCREMENT, sku TEXT, barcode TEXT, name TEXT, description TEXT, size TEXT,
    price TEXT, was_price TEXT, offer TEXT, unit_qty TEXT, unit TEXT, ingredients TEXT, allergens TEXT, category TEXT, supplier TEXT,
    extra TEXT, updated TEXT, price_changed TEXT);
CREATE INDEX IF NOT EXISTS ix_products_barcode ON products(barcode);
CREATE INDEX IF NOT EXISTS ix_products_sku ON products(sku);
CREATE TABLE IF NOT EXISTS printers(id INTEGER PRIMARY KEY AUTOINCREMENT, json TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS users(id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL UNIQUE, role TEXT NOT NULL, pin_hash TEXT NOT NULL, active INTEGER NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS print_history(id INTEGER PRIMARY KEY AUTOINCREMENT, ts TEXT, user_name TEXT, template_id INTEGER, template_name TEXT,
    printer_name TEXT, label_count INTEGER, summary TEXT, job_json TEXT);
");
        // Written only the first time, when no schema_version row exists.
        if (GetSetting("schema_version") == null) SetSetting("schema_version", "1");
        // Runs after the base tables exist, adding the packing, totals, traceability and audit
        // tables.
        MigratePro();
    }

    /// <summary>
    /// A missing key returns fallback. A key stored with a NULL value returns "" through Str, not
    /// fallback.
    /// </summary>
    public string? GetSetting(string key, string? fallback = null) =>
        Query("SELECT value FROM settings WHERE key=$k", r => Str(r, "value"), ("$k", key)).FirstOrDefault() ?? fallback;

    /// <summary>
    /// Upsert: inserts a new key or overwrites the value of an existing one.
    /// </summary>
    public void SetSetting(string key, string value) =>
        Exec("INSERT INTO settings(key,value) VALUES($k,$v) ON CONFLICT(key) DO UPDATE SET value=excluded.value", ("$k", key), ("$v", value));

    // ---------------- templates ----------------

    public List<TemplateInfo> ListTemplates() =>
        Query("SELECT id,name,category,updated,thumbnail,json FROM templates ORDER BY category,name", r =>
        {
            // These defaults remain when the template JSON cannot be read, so one bad template
            // still appears in the list with no size.
            string size = "";
            double w = 0, h = 0;
            try
            {
                // Expects Stock.WidthMm and Stock.HeightMm in the template JSON. A failure partway
                // through leaves whatever was read so far, and the catch below swallows it.
                using var doc = JsonDocument.Parse(Str(r, "json"));
                var root = doc.RootElement.GetProperty("Stock");
                w = root.GetProperty("WidthMm").GetDouble();
                h = root.GetProperty("HeightMm").GetDouble();
                size = Units.Size(w, h);
            }
            catch { }
            // Thumbnail is null when the column is NULL, because the "as byte[]" cast fails
            // quietly.
            return new TemplateInfo
            {
                Id = (long)r["id"], Name = Str(r, "name"), Category = Str(r, "category"),
                Updated = FromIso(r["updated"]), Thumbnail = r["thumbnail"] as byte[], SizeText = size, WidthMm = w, HeightMm = h
            };
        });

    /// <summary>
    /// Returns null for an unknown id; otherwise parses the stored JSON with
    /// LabelDocument.FromJson.
    /// </summary>
    public LabelDocument? LoadTemplate(long id)
    {
        var json = Query("SELECT json FROM templates WHERE id=$id", r => Str(r, "json"), ("$id", id)).FirstOrDefault();
        return json == null ? null : LabelDocument.FromJson(json);
    }

    /// <summary>
    /// A null or non-positive id, or an id with no matching row, inserts a new template and returns
    /// the new id. An update keeps the created time and refreshes only updated.
    /// </summary>
    public long SaveTemplate(long? id, LabelDocument doc, byte[]? thumbnail = null, DateTime? updated = null)
    {
        // Local time, or the given time (a synced file's write time); on insert the same value
        // fills both created and updated.
        var now = Iso(updated ?? DateTime.Now);
        if (id is > 0)
        {
            // Checks that the row exists first, so a stale id adds a new template instead of
            // silently updating nothing.
            if (Query("SELECT 1 FROM templates WHERE id=$id", _ => 1, ("$id", id.Value)).Any())
            {
                Exec("UPDATE templates SET name=$n,category=$c,json=$j,thumbnail=$t,updated=$u WHERE id=$id",
                    ("$n", doc.Name), ("$c", doc.Category), ("$j", doc.ToJson()), ("$t", thumbnail), ("$u", now), ("$id", id.Value));
                return id.Value;
            }
        }
        return Insert("INSERT INTO templates(name,category,json,thumbnail,created,updated) VALUES($n,$c,$j,$t,$u,$u)",
            ("$n", doc.Name), ("$c", doc.Category), ("$j", doc.ToJson()), ("$t", thumbnail), ("$u", now));
    }

    /// <summary>
    /// Name match ignores case. The cast to long? makes FirstOrDefault return null rather than 0
    /// when no template has that name.
    /// </summary>
    public long? FindTemplateByName(string name) =>
        Query("SELECT id FROM templates WHERE name=$n COLLATE NOCASE", r => (long?)(long)r["id"], ("$n", name)).FirstOrDefault();

    /// <summary>
    /// Removes the row; no audit entry is written.
    /// </summary>
    public void DeleteTemplate(long id) => Exec("DELETE FROM templates WHERE id=$id", ("$id", id));

    // ---------------- products ----------------

    private static Product MapProduct(SqliteDataReader r)
    {
        // Every text column goes through Str, so NULL fields load as empty strings.
        var p = new Product
        {
            Id = (long)r["id"], Sku = Str(r, "sku"), Barcode = Str(r, "barcode"), Name = Str(r, "name"), Description = Str(r, "description"),
            Size = Str(r, "size"), Price = Str(r, "price"), WasPrice = Str(r, "was_price"), Offer = Str(r, "offer"), UnitQty = Str(r, "unit_qty"),
            Unit = Str(r, "unit"), Ingredients = Str(r, "ingredients"), Allergens = Str(r, "allergens"), Category = Str(r, "category"),
            Supplier = Str(r, "supplier"), Updated = FromIso(r["updated"])
        };
        // An unset price_changed reads as DateTime.MinValue, and in that case PriceChanged is not
        // assigned.
        var pc = FromIso(r["price_changed"]);
        if (pc != DateTime.MinValue) p.PriceChanged = pc;
        // The extra column holds a JSON object of string pairs, loaded into a case-insensitive
        // dictionary. Empty or malformed JSON leaves Extra as the Product creates it.
        try
        {
            var extra = Str(r, "extra");
            if (extra.Length > 0)
                p.Extra = new Dictionary<string, string>(
                    JsonSerializer.Deserialize<Dictionary<string, string>>(extra) ?? new(), StringComparer.OrdinalIgnoreCase);
        }
        catch { }
        return p;
    }

    /// <summary>Products, optionally filtered by a search term and/or by recent price changes.</summary>
    public List<Product> ListProducts(string? search = null, DateTime? priceChangedSince = null)
    {
        // Each filter adds a condition, and the conditions are joined with AND. With no filters,
        // every product is returned.
        var where = new List<string>();
        var args = new List<(string, object?)>();
        if (!string.IsNullOrWhiteSpace(search))
        {
            where.Add("(name LIKE $s OR barcode LIKE $s OR sku LIKE $s OR category LIKE $s)");
            // Wrapped in % for a substring match; SQLite's LIKE ignores case for ASCII letters.
            args.Add(("$s", "%" + search.Trim() + "%"));
        }
        if (priceChangedSince != null)
        {
            where.Add("price_changed >= $d");
            // Compared as ISO text against the stored price_changed; rows with NULL price_changed
            // never match.
            args.Add(("$d", Iso(priceChangedSince.Value)));
        }
        // Sorted by name, ignoring case.
        var sql = "SELECT * FROM products" + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "") + " ORDER BY name COLLATE NOCASE";
        return Query(sql, MapProduct, args.ToArray());
    }

    /// <summary>
    /// Returns the total row count with no filters.
    /// </summary>
    public int CountProducts() => Query("SELECT COUNT(*) AS n FROM products", r => Convert.ToInt32(r["n"])).First();

    /// <summary>
    /// Blank input returns null. The trimmed input must equal the barcode or the SKU exactly. If
    /// several rows match, LIMIT 1 returns just one of them.
    /// </summary>
    public Product? FindProduct(string barcodeOrSku)
    {
        if (string.IsNullOrWhiteSpace(barcodeOrSku)) return null;
        return Query("SELECT * FROM products WHERE barcode=$b OR (sku<>'' AND sku=$b) LIMIT 1", MapProduct, ("$b", barcodeOrSku.Trim())).FirstOrDefault();
    }

    public void SaveProduct(Product p)
    {
        // PriceChanged is only stamped when the stored price actually changes (or the product is new).
        // Every other field changing just updates `Updated`.
        var now = DateTime.Now;
        // Loaded before saving so AuditPriceChange can compare old and new price and price per kg.
        var before = p.Id > 0 ? GetProduct(p.Id) : null;
        // Null when the id has no stored row, and that case is treated like a new product.
        var oldPrice = p.Id > 0 ? Query("SELECT price FROM products WHERE id=$id", r => Str(r, "price"), ("$id", p.Id)).FirstOrDefault() : null;
        // Price text is compared ordinally, so a change from "2.5" to "2.50" counts as a price
        // change and restamps PriceChanged.
        if (p.Id == 0 || oldPrice == null || oldPrice != p.Price) p.PriceChanged = now;
        p.Updated = now;

        // One argument set serves both the UPDATE and the INSERT branch below.
        var args = new (string, object?)[]
        {
            ("$sku", p.Sku), ("$barcode", p.Barcode), ("$name", p.Name), ("$description", p.Description), ("$size", p.Size),
            ("$price", p.Price), ("$was", p.WasPrice), ("$offer", p.Offer), ("$uq", p.UnitQty), ("$unit", p.Unit),
            ("$ing", p.Ingredients), ("$all", p.Allergens), ("$cat", p.Category), ("$sup", p.Supplier), ("$extra", p.ExtraJson),
            ("$upd", Iso(now)), ("$pc", p.PriceChanged is { } pc ? Iso(pc) : null), ("$id", p.Id)
        };
        // Updates only when the row really exists. An id that is set but missing from the table
        // falls through to an insert, and p.Id is replaced with the new row id.
        if (p.Id > 0 && oldPrice != null)
        {
            Exec(@"UPDATE products SET sku=$sku,barcode=$barcode,name=$name,description=$description,size=$size,price=$price,was_price=$was,
                offer=$offer,unit_qty=$uq,unit=$unit,ingredients=$ing,allergens=$all,category=$cat,supplier=$sup,extra=$extra,updated=$upd,
                price_changed=$pc WHERE id=$id", args);
            // Keep an easily viewable trace of price (or price per kg) changes alongside the other audit entries.
            AuditPriceChange(before, p, AuditUser);
        }
        else
            p.Id = Insert(@"INSERT INTO products(sku,barcode,name,description,size,price,was_price,offer,unit_qty,unit,ingredients,allergens,
                category,supplier,extra,updated,price_changed) VALUES($sku,$barcode,$name,$description,$size,$price,$was,$offer,$uq,$unit,$ing,
                $all,$cat,$sup,$extra,$upd,$pc)", args);
    }

    /// <summary>
    /// Removes the row; no audit entry is written.
    /// </summary>
    public void DeleteProduct(long id) => Exec("DELETE FROM products WHERE id=$id", ("$id", id));

    /// <summary>Update existing products (matched by barcode, SKU or name) or insert new ones. Returns (added, updated).</summary>
    public (int Added, int Updated) UpsertProducts(IEnumerable<Product> items)
    {
        // Matching tries barcode first, then SKU, then a case-insensitive exact name. Each item is
        // saved on its own, so items already saved stay saved if a later one throws.
        int added = 0, updated = 0;
        foreach (var incoming in items)
        {
            Product? existing = null;
            // FindProduct compares the value with both the barcode and the SKU columns.
            if (!string.IsNullOrWhiteSpace(incoming.Barcode)) existing = FindProduct(incoming.Barcode);
            if (existing == null && !string.IsNullOrWhiteSpace(incoming.Sku)) existing = FindProduct(incoming.Sku);
            if (existing == null && !string.IsNullOrWhiteSpace(incoming.Name))
                existing = Query("SELECT * FROM products WHERE name=$n COLLATE NOCASE LIMIT 1", MapProduct, ("$n", incoming.Name)).FirstOrDefault();
            if (existing != null)
            {
                // overwrite only the fields the file provides values for
                foreach (var kv in incoming.ToRow())
                    if (!string.IsNullOrEmpty(kv.Value)) existing.SetField(kv.Key, kv.Value);
                // Goes through SaveProduct, so an update that changes the price restamps
                // PriceChanged and writes a price audit entry.
                SaveProduct(existing);
                updated++;
            }
            else
            {
                // Resets the id so SaveProduct inserts a new row instead of overwriting whatever
                // row has that id.
                incoming.Id = 0;
                SaveProduct(incoming);
                added++;
            }
        }
        // Every item counts once, either as added or as updated.
        return (added, updated);
    }

    // ---------------- printers ----------------

    private static readonly JsonSerializerOptions PJson = new() { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };

    /// <summary>
    /// The row id overrides any Id in the JSON. If the JSON deserialises to null, a new default
    /// profile is used.
    /// </summary>
    public List<PrinterProfile> ListPrinters() =>
        Query("SELECT id,json FROM printers ORDER BY id", r =>
        {
            // PJson reads and writes enums as their names, which SavePrinter relies on when it
            // edits IsDefault in place.
            var p = JsonSerializer.Deserialize<PrinterProfile>(Str(r, "json"), PJson) ?? new PrinterProfile();
            p.Id = (long)r["id"];
            return p;
        });

    /// <summary>
    /// Saving a default printer first sets IsDefault to false in every stored profile's JSON, so
    /// when saved through this method at most one profile stays the default.
    /// </summary>
    public void SavePrinter(PrinterProfile p)
    {
        if (p.IsDefault) Exec("UPDATE printers SET json=json_set(json,'$.IsDefault',json('false'))");
        var json = JsonSerializer.Serialize(p, PJson);
        if (p.Id > 0) Exec("UPDATE printers SET json=$j WHERE id=$id", ("$j", json), ("$id", p.Id));
        else p.Id = Insert("INSERT INTO printers(json) VALUES($j)", ("$j", json));
        // Sets the flag again by id after the write, so it holds whether the row was just updated
        // or just inserted.
        if (p.IsDefault) Exec("UPDATE printers SET json=json_set(json,'$.IsDefault',json('true')) WHERE id=$id", ("$id", p.Id));
    }

    public void DeletePrinter(long id) => Exec("DELETE FROM printers WHERE id=$id", ("$id", id));

    // ---------------- users (operators) ----------------

    public static string HashPin(string pin)
    {
        // A new random 16-byte salt on each call means the same PIN gives a different string every
        // time; check PINs with VerifyPin, not by comparing strings.
        var salt = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
        var hash = System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(pin, salt, 100_000,
            System.Security.Cryptography.HashAlgorithmName.SHA256, 32);
        // Stored as "salt:hash" in Base64; Base64 never contains ':', so VerifyPin can split on
        // it.
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
    }

    /// <summary>
    /// Must use the same iteration count, hash algorithm and output length as HashPin, or no PIN
    /// will verify.
    /// </summary>
    public static bool VerifyPin(string pin, string stored)
    {
        var parts = (stored ?? "").Split(':');
        // A stored value without exactly one ':' never verifies.
        if (parts.Length != 2) return false;
        var salt = Convert.FromBase64String(parts[0]);
        var expect = Convert.FromBase64String(parts[1]);
        // A null PIN is hashed as an empty string.
        var got = System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(pin ?? "", salt, 100_000,
            System.Security.Cryptography.HashAlgorithmName.SHA256, 32);
        // Compares in constant time; arrays of different lengths give false.
        return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(got, expect);
    }

    /// <summary>
    /// An unrecognised role string loads as Operator. Any non-zero active value counts as active.
    /// </summary>
    public List<AppUser> ListUsers() => Query("SELECT * FROM users ORDER BY name COLLATE NOCASE", r => new AppUser
    {
        Id = (long)r["id"], Name = Str(r, "name"),
        Role = Enum.TryParse<UserRole>(Str(r, "role"), out var ur) ? ur : UserRole.Staff,
        PinHash = Str(r, "pin_hash"), Active = Convert.ToInt64(r["active"]) != 0
    });

    /// <summary>
    /// An empty or null newPin keeps the existing PinHash. Because pin_hash is NOT NULL, a new user
    /// needs either a PIN or a PinHash, and a duplicate name fails the UNIQUE constraint.
    /// </summary>
    public void SaveUser(AppUser u, string? newPin = null)
    {
        // Hashes the new PIN before either branch, so both the update and the insert store it.
        if (!string.IsNullOrEmpty(newPin)) u.PinHash = HashPin(newPin);
        if (u.Id > 0)
            Exec("UPDATE users SET name=$n,role=$r,pin_hash=$p,active=$a WHERE id=$id",
                ("$n", u.Name), ("$r", u.Role.ToString()), ("$p", u.PinHash), ("$a", u.Active ? 1 : 0), ("$id", u.Id));
        else
            u.Id = Insert("INSERT INTO users(name,role,pin_hash,active) VALUES($n,$r,$p,$a)",
                ("$n", u.Name), ("$r", u.Role.ToString()), ("$p", u.PinHash), ("$a", u.Active ? 1 : 0));
    }

    /// <summary>
    /// Removes the operator row; no audit entry is written.
    /// </summary>
    public void DeleteUser(long id) => Exec("DELETE FROM users WHERE id=$id", ("$id", id));

    // ---------------- print history ----------------

    public long AddHistory(PrintHistoryEntry e) => Insert(
        "INSERT INTO print_history(ts,user_name,template_id,template_name,printer_name,label_count,summary,job_json) VALUES($t,$u,$tid,$tn,$p,$c,$s,$j)",
        ("$t", Iso(e.Time)), ("$u", e.UserName), ("$tid", e.TemplateId), ("$tn", e.TemplateName), ("$p", e.PrinterName),
        ("$c", e.LabelCount), ("$s", e.Summary), ("$j", e.JobJson));

    /// <summary>
    /// Newest first by id, at most limit rows (500 by default). A NULL template_id loads as null.
    /// </summary>
    public List<PrintHistoryEntry> ListHistory(int limit = 500) => Query(
        "SELECT * FROM print_history ORDER BY id DESC LIMIT $l", r => new PrintHistoryEntry
        {
            Id = (long)r["id"], Time = FromIso(r["ts"]), UserName = Str(r, "user_name"),
            TemplateId = r["template_id"] is DBNull ? null : (long?)r["template_id"],
            TemplateName = Str(r, "template_name"), PrinterName = Str(r, "printer_name"),
            LabelCount = Convert.ToInt32(r["label_count"]), Summary = Str(r, "summary"), JobJson = Str(r, "job_json")
        }, ("$l", limit));

    /// <summary>
    /// Deletes rows whose ISO timestamp text sorts before the cutoff.
    /// </summary>
    public void ClearHistoryBefore(DateTime before) => Exec("DELETE FROM print_history WHERE ts < $d", ("$d", Iso(before)));

    // ---------------- backup ----------------

    public void Backup(string destination)
    {
        // Copies the live database with SQLite's online backup into the destination file,
        // replacing that file's contents.
        using var source = Open();
        using var dest = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = destination }.ToString());
        dest.Open();
        source.BackupDatabase(dest);
    }

    // ==================================================================
    // Pro features: scale packing, traceability, audit trail.
    // ==================================================================

    // ---------------- schema migration ----------------

    private void MigratePro()
    {
        // Same IF NOT EXISTS approach as Migrate. Packs keep a voided flag instead of being
        // deleted.
        Exec(@"
CREATE TABLE IF NOT EXISTS packs(id INTEGER PRIMARY KEY AUTOINCREMENT, ts TEXT, station TEXT, operator TEXT, product_id INTEGER, product_name TEXT,
    plu TEXT, sale_type TEXT, net_g REAL, tare_g REAL, price_per_kg REAL, total REAL, price_shown INTEGER, price_source TEXT, nominal_g REAL,
    check_result TEXT, pieces INTEGER, batch TEXT, date_mark TEXT, barcode TEXT, pack_no INTEGER, labels INTEGER, template_name TEXT,
    printer_name TEXT, manual INTEGER, voided INTEGER DEFAULT 0, void_reason TEXT, voided_by TEXT, row_json TEXT);
CREATE INDEX IF NOT EXISTS ix_packs_ts ON packs(ts);
CREATE INDEX IF NOT EXISTS ix_packs_batch ON packs(batch);
CREATE TABLE IF NOT EXISTS add_up_totals(id INTEGER PRIMARY KEY AUTOINCREMENT, ts TEXT, station TEXT, operator TEXT, packs INTEGER, net_g REAL,
    value REAL, barcode TEXT, pack_ids TEXT, row_json TEXT, voided INTEGER DEFAULT 0);
CREATE TABLE IF NOT EXISTS trace_sites(id INTEGER PRIMARY KEY AUTOINCREMENT, kind TEXT, name TEXT, approval TEXT, country TEXT);
CREATE TABLE IF NOT EXISTS trace_records(id INTEGER PRIMARY KEY AUTOINCREMENT, json TEXT);
CREATE TABLE IF NOT EXISTS audit(id INTEGER PRIMARY KEY AUTOINCREMENT, ts TEXT, user_name TEXT, action TEXT, details TEXT);
CREATE INDEX IF NOT EXISTS ix_audit_ts ON audit(ts);
");
        // Extra columns on packs, added when missing.
        AddColumnIfMissing("packs", "original_total", "REAL");
        // Added when missing, so databases created before these columns existed gain them on the
        // next start.
        AddColumnIfMissing("packs", "reduction", "TEXT");
        AddColumnIfMissing("packs", "trace_ref", "TEXT");
        AddColumnIfMissing("packs", "total_id", "INTEGER");
        // Rewritten on every start.
        SetSetting("pro_schema", "2");
    }

    /// <summary>
    /// The table and column names are placed straight into the SQL text; the callers here pass
    /// fixed names.
    /// </summary>
    private void AddColumnIfMissing(string table, string column, string type)
    {
        var cols = Query($"PRAGMA table_info({table})", r => Str(r, "name"));
        if (!cols.Contains(column, StringComparer.OrdinalIgnoreCase))
            Exec($"ALTER TABLE {table} ADD COLUMN {column} {type}");
    }

    /// <summary>
    /// Money and weights are stored as REAL, so the decimal is converted to double; for example,
    /// 1.234m is written as 1.234. Null stays null and is bound as SQL NULL.
    /// </summary>
    private static object? Dec(decimal? d) => d == null ? null : (double)d.Value;
    /// <summary>
    /// NULL reads back as null. Other values are converted to decimal with the invariant culture.
    /// </summary>
    private static decimal? RDec(SqliteDataReader r, string c) => r[c] is DBNull ? null : Convert.ToDecimal(r[c], CultureInfo.InvariantCulture);

    // ---------------- packs ----------------

    public long AddPack(PackRecord p)
    {
        // Sets p.Id to the new row id as well as returning it. The voided column is left at its
        // default of 0.
        p.Id = Insert(@"INSERT INTO packs(ts,station,operator,product_id,product_name,plu,sale_type,net_g,tare_g,price_per_kg,total,price_shown,
            price_source,nominal_g,check_result,pieces,batch,date_mark,barcode,pack_no,labels,template_name,printer_name,manual,row_json,
            original_total,reduction,trace_ref,total_id)
            VALUES($ts,$st,$op,$pid,$pn,$plu,$type,$net,$tare,$ppk,$tot,$shown,$src,$nom,$chk,$pcs,$batch,$dm,$bc,$no,$lab,$tpl,$prn,$man,$row,
            $orig,$red,$trace,$tid)",
            ("$ts", Iso(p.Time)), ("$st", p.Station), ("$op", p.Operator), ("$pid", p.ProductId), ("$pn", p.ProductName),
            ("$plu", p.Plu), ("$type", p.SaleType), ("$net", Dec(p.NetG)), ("$tare", Dec(p.TareG)), ("$ppk", Dec(p.PricePerKg)),
            ("$tot", Dec(p.Total)), ("$shown", p.PriceShown ? 1 : 0), ("$src", p.PriceSource), ("$nom", Dec(p.NominalG)),
            ("$chk", p.Check), ("$pcs", p.Pieces), ("$batch", p.Batch), ("$dm", p.DateMark), ("$bc", p.Barcode), ("$no", p.PackNo),
            ("$lab", p.Labels), ("$tpl", p.TemplateName), ("$prn", p.PrinterName), ("$man", p.ManualWeight ? 1 : 0), ("$row", p.RowJson),
            ("$orig", Dec(p.OriginalTotal)), ("$red", p.Reduction), ("$trace", p.TraceRef), ("$tid", p.TotalId));
        // Returns the same id that was just written to p.Id.
        return p.Id;
    }

    /// <summary>
    /// Missing values get defaults: 0 g for net and tare weight, pack number 0, 1 label, and false
    /// for the flag columns.
    /// </summary>
    private static PackRecord MapPack(SqliteDataReader r) => new()
    {
        Id = (long)r["id"],
        Time = FromIso(r["ts"]),
        Station = Str(r, "station"),
        Operator = Str(r, "operator"),
        ProductId = r["product_id"] is DBNull ? null : (long?)r["product_id"],
        ProductName = Str(r, "product_name"),
        Plu = Str(r, "plu"),
        SaleType = Str(r, "sale_type"),
        NetG = RDec(r, "net_g") ?? 0m,
        TareG = RDec(r, "tare_g") ?? 0m,
        PricePerKg = RDec(r, "price_per_kg"),
        Total = RDec(r, "total"),
        PriceShown = Convert.ToInt64(r["price_shown"] is DBNull ? 0 : r["price_shown"]) != 0,
        PriceSource = Str(r, "price_source"),
        NominalG = RDec(r, "nominal_g"),
        Check = Str(r, "check_result"),
        Pieces = r["pieces"] is DBNull ? null : Convert.ToInt32(r["pieces"]),
        Batch = Str(r, "batch"),
        DateMark = Str(r, "date_mark"),
        Barcode = Str(r, "barcode"),
        PackNo = r["pack_no"] is DBNull ? 0 : (long)r["pack_no"],
        Labels = r["labels"] is DBNull ? 1 : Convert.ToInt32(r["labels"]),
        TemplateName = Str(r, "template_name"),
        PrinterName = Str(r, "printer_name"),
        ManualWeight = Convert.ToInt64(r["manual"] is DBNull ? 0 : r["manual"]) != 0,
        Voided = Convert.ToInt64(r["voided"] is DBNull ? 0 : r["voided"]) != 0,
        VoidReason = Str(r, "void_reason"),
        VoidedBy = Str(r, "voided_by"),
        RowJson = Str(r, "row_json"),
        OriginalTotal = RDec(r, "original_total"),
        Reduction = Str(r, "reduction"),
        TraceRef = Str(r, "trace_ref"),
        TotalId = r["total_id"] is DBNull ? null : Convert.ToInt64(r["total_id"])
    };

    /// <summary>
    /// Half-open range: from is included and to is excluded. Returns newest first, capped at limit
    /// rows, with the search matched as a substring.
    /// </summary>
    public List<PackRecord> ListPacks(DateTime from, DateTime to, string? search = null, int limit = 20000)
    {
        var sql = "SELECT * FROM packs WHERE ts >= $f AND ts < $t";
        var args = new List<(string, object?)> { ("$f", Iso(from)), ("$t", Iso(to)) };
        if (!string.IsNullOrWhiteSpace(search))
        {
            sql += " AND (product_name LIKE $s OR plu LIKE $s OR batch LIKE $s OR operator LIKE $s OR barcode LIKE $s)";
            args.Add(("$s", "%" + search.Trim() + "%"));
        }
        sql += " ORDER BY id DESC LIMIT $l";
        args.Add(("$l", limit));
        return Query(sql, MapPack, args.ToArray());
    }

    /// <summary>
    /// Returns the latest n packs by id, with no date filter.
    /// </summary>
    public List<PackRecord> RecentPacks(int n = 30) =>
        Query("SELECT * FROM packs ORDER BY id DESC LIMIT $n", MapPack, ("$n", n));

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public PackRecord? GetPack(long id) =>
        Query("SELECT * FROM packs WHERE id=$id", MapPack, ("$id", id)).FirstOrDefault();

    /// <summary>
    /// Marks the row as voided but keeps it.
    /// </summary>
    public void VoidPack(long id, string reason, string user)
    {
        Exec("UPDATE packs SET voided=1, void_reason=$r, voided_by=$u WHERE id=$id", ("$r", reason), ("$u", user), ("$id", id));
        // The pack number stays used; the void is recorded in the audit trail.
        var p = GetPack(id);
        // Reads the pack back after the update to describe it. An unknown id updates nothing, but
        // an entry is still written with blank pack fields. Pack number 42 shows as 000042.
        AddAudit(user, "Void pack", $"Pack {p?.PackNo:000000} {p?.ProductName} {p?.NetText} {p?.TotalText} — {reason}");
    }

    /// <summary>Next pack number, one continuous sequence.</summary>
    public long NextPackNo()
    {
        // A missing setting counts as 0, so the first number is 1, and an unparseable value also
        // restarts at 1. For example, a stored 41 returns 42 and stores 42.
        var cur = long.TryParse(GetSetting("pack_no", "0"), out var n) ? n + 1 : 1;
        // Saved straight away, so the number is used up even if the pack is never stored.
        SetSetting("pack_no", cur.ToString(CultureInfo.InvariantCulture));
        return cur;
    }

    /// <summary>Batch consistency: average net weight and how many packs are under nominal.</summary>
    public (int Count, decimal AverageG, int BelowNominal) BatchStats(string batch, long? productId)
    {
        // Leaves out voided packs. A null productId covers every product in the batch.
        var rows = Query("SELECT net_g, nominal_g FROM packs WHERE batch=$b AND voided=0 AND ($p IS NULL OR product_id=$p)",
            r => (net: RDec(r, "net_g") ?? 0, nominal: RDec(r, "nominal_g")), ("$b", batch), ("$p", productId));
        // A batch with no matching packs gives zeros, which also avoids averaging an empty list.
        if (rows.Count == 0) return (0, 0m, 0);
        // Only packs that have a nominal weight can count as below nominal. For example, nets of
        // 498, 502 and 497 g against 500 g nominal give (3, 499.0, 2).
        return (rows.Count, Math.Round(rows.Average(x => x.net), 1), rows.Count(x => x.nominal != null && x.net < x.nominal));
    }

    // ---------------- add-up totals ----------------

    public long AddTotal(SelnoVex.Core.Weighing.AddUpTotal t, string station, string user, string barcode, string rowJson)
    {
        // Keeps the pack ids as comma-separated text and also stamps the total's id on each pack,
        // so the link can be followed from either side.
        var id = Insert("INSERT INTO add_up_totals(ts,station,operator,packs,net_g,value,barcode,pack_ids,row_json) VALUES($t,$s,$u,$n,$g,$v,$b,$ids,$row)",
            ("$t", Iso(DateTime.Now)), ("$s", station), ("$u", user), ("$n", t.Count), ("$g", Dec(t.NetG)), ("$v", Dec(t.Value)),
            ("$b", barcode), ("$ids", string.Join(",", t.Packs.Select(p => p.Id))), ("$row", rowJson));
        // Record the total's id against each pack
        foreach (var p in t.Packs)
            Exec("UPDATE packs SET total_id=$t WHERE id=$id", ("$t", id), ("$id", p.Id));
        // Returns the new add_up_totals row id, the same value written to each pack's total_id.
        return id;
    }

    /// <summary>
    /// Half-open date range, newest first; NULL weight or value reads as 0.
    /// </summary>
    public List<(long Id, DateTime Time, string Operator, int Count, decimal NetG, decimal Value, string Barcode)> ListTotals(DateTime from, DateTime to) =>
        Query("SELECT * FROM add_up_totals WHERE ts >= $f AND ts < $t ORDER BY id DESC", r =>
            (Id: (long)r["id"], Time: FromIso(r["ts"]), Operator: Str(r, "operator"), Count: Convert.ToInt32(r["packs"]),
             NetG: RDec(r, "net_g") ?? 0m, Value: RDec(r, "value") ?? 0m, Barcode: Str(r, "barcode")),
            ("$f", Iso(from)), ("$t", Iso(to)));

    // ---------------- traceability ----------------

    public List<SelnoVex.Core.Weighing.TraceSite> ListTraceSites(SelnoVex.Core.Weighing.TraceSiteKind? kind = null) =>
        Query("SELECT * FROM trace_sites WHERE $k IS NULL OR kind=$k ORDER BY name COLLATE NOCASE", r => new SelnoVex.Core.Weighing.TraceSite
        {
            Id = (long)r["id"],
            Kind = Enum.TryParse<SelnoVex.Core.Weighing.TraceSiteKind>(Str(r, "kind"), out var k) ? k : SelnoVex.Core.Weighing.TraceSiteKind.Establishment,
            Name = Str(r, "name"), Approval = Str(r, "approval"), Country = Str(r, "country")
        }, ("$k", kind?.ToString()));

    /// <summary>
    /// Every save, whether insert or update, writes an audit entry.
    /// </summary>
    public void SaveTraceSite(SelnoVex.Core.Weighing.TraceSite t)
    {
        if (t.Id > 0)
            Exec("UPDATE trace_sites SET kind=$k,name=$n,approval=$a,country=$c WHERE id=$id",
                ("$k", t.Kind.ToString()), ("$n", t.Name), ("$a", t.Approval), ("$c", t.Country), ("$id", t.Id));
        else
            t.Id = Insert("INSERT INTO trace_sites(kind,name,approval,country) VALUES($k,$n,$a,$c)",
                ("$k", t.Kind.ToString()), ("$n", t.Name), ("$a", t.Approval), ("$c", t.Country));
        // Audit changes to the official lists
        AddAudit(AuditUser, "Traceability", $"{t.Kind} {t.Name} {t.Approval} saved");
    }

    /// <summary>
    /// Removes the site; unlike a save, no audit entry is written.
    /// </summary>
    public void DeleteTraceSite(long id) => Exec("DELETE FROM trace_sites WHERE id=$id", ("$id", id));

    /// <summary>
    /// Loads every record and filters active ones in memory afterwards, so activeOnly does not
    /// shorten the query.
    /// </summary>
    public List<SelnoVex.Core.Weighing.TraceRecord> ListTraceRecords(bool activeOnly = false) =>
        Query("SELECT * FROM trace_records ORDER BY id DESC", r =>
        {
            var t = SelnoVex.Core.Weighing.TraceRecord.FromJson(Str(r, "json"));
            t.Id = (long)r["id"];
            return t;
        }).Where(t => !activeOnly || t.Active).ToList();

    /// <summary>
    /// Every save, whether insert or update, writes an audit entry.
    /// </summary>
    public void SaveTraceRecord(SelnoVex.Core.Weighing.TraceRecord t)
    {
        if (t.Id > 0) Exec("UPDATE trace_records SET json=$j WHERE id=$id", ("$j", t.ToJson()), ("$id", t.Id));
        else
        {
            // Creates the row first with a '{}' placeholder, so the JSON below is serialised once
            // t.Id holds the new row id.
            t.Id = Insert("INSERT INTO trace_records(json) VALUES('{}')");
            Exec("UPDATE trace_records SET json=$j WHERE id=$id", ("$j", t.ToJson()), ("$id", t.Id));
        }
        // Audit changes to the official lists
        AddAudit(AuditUser, "Traceability", $"Record {t.Name} {t.Reference} saved");
    }

    /// <summary>
    /// Removes the record; no audit entry is written.
    /// </summary>
    public void DeleteTraceRecord(long id) => Exec("DELETE FROM trace_records WHERE id=$id", ("$id", id));

    /// <summary>Resolved traceability fields for a saved record id (null id → empty mapping).</summary>
    public Dictionary<string, string> TraceFields(long? recordId)
    {
        // A null id or an id with no matching record gives null.
        var rec = recordId is { } id ? ListTraceRecords().FirstOrDefault(t => t.Id == id) : null;
        // With no record, returns the fields of an empty record with blank BornIn and RearedIn and
        // no sites.
        if (rec == null) return new SelnoVex.Core.Weighing.TraceRecord { BornIn = "", RearedIn = "" }.Fields(null, null);
        // Sites are resolved by id; an id with no matching site is passed on as null.
        var sites = ListTraceSites();
        // Looks up the slaughterhouse and the cutting plant by the ids stored in the record.
        return rec.Fields(sites.FirstOrDefault(x => x.Id == rec.SlaughterhouseId), sites.FirstOrDefault(x => x.Id == rec.CuttingPlantId));
    }

    // ---------------- audit trail ----------------

    public void AddAudit(string user, string action, string details) =>
        Exec("INSERT INTO audit(ts,user_name,action,details) VALUES($t,$u,$a,$d)",
            ("$t", Iso(DateTime.Now)), ("$u", user ?? ""), ("$a", action), ("$d", details ?? ""));

    /// <summary>
    /// Half-open date range, newest first, capped at limit rows (5000 by default).
    /// </summary>
    public List<AuditEntry> ListAudit(DateTime from, DateTime to, int limit = 5000) => Query(
        "SELECT * FROM audit WHERE ts >= $f AND ts < $t ORDER BY id DESC LIMIT $l", r => new AuditEntry
        {
            Id = (long)r["id"], Time = FromIso(r["ts"]), User = Str(r, "user_name"), Action = Str(r, "action"), Details = Str(r, "details")
        }, ("$f", Iso(from)), ("$t", Iso(to)), ("$l", limit));

    /// <summary>
    /// Record a clear before/after entry when a product's price, or its price per kg, changes,
    /// so the user can see a price history in the shared audit trail.
    /// </summary>
    internal void AuditPriceChange(Product? before, Product after, string user)
    {
        // Shows a blank value as "(none)" in the audit text.
        static string Show(string? s) => string.IsNullOrWhiteSpace(s) ? "(none)" : s;

        // No previous version means a new product, so no price history entry is written.
        if (before == null) return;
        var oldPrice = before.Price ?? "";
        var newPrice = after.Price ?? "";
        // The price per kg lives in the Extra dictionary under "price_per_kg"; a missing key
        // counts as empty.
        before.Extra.TryGetValue("price_per_kg", out var oldPpk); oldPpk ??= "";
        after.Extra.TryGetValue("price_per_kg", out var newPpk); newPpk ??= "";

        // Price and price per kg are checked separately, so one save can write two entries, for
        // example "Steak: price 2.50 → 2.75".
        if (oldPrice != newPrice)
            AddAudit(user, "Price change", $"{after.Name}: price {Show(oldPrice)} → {Show(newPrice)}");
        if (oldPpk != newPpk)
            AddAudit(user, "Price change", $"{after.Name}: price per kg {Show(oldPpk)} → {Show(newPpk)}");
    }

    /// <summary>Fetch a single product by its id (independent of search filters).</summary>
    public Product? GetProduct(long id) =>
        Query("SELECT * FROM products WHERE id=$id", MapProduct, ("$id", id)).FirstOrDefault();

    // ==================================================================
    // Version 1 → 2 import (opens the old database read-only)
    // ==================================================================

    /// <summary>Full path to the version 1 database, for a one-click import inside the app.</summary>
    public static string Version1DatabasePath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelnoVex", "selnovex.db");

    /// <summary>
    /// Import labels, products and printers from a version 1 database (read-only — the old data is
    /// never modified). Templates and printers are added when not already present; products merge by
    /// barcode/SKU/name. Returns what was imported.
    /// </summary>
    public (int Templates, int Products, int Printers) ImportFromVersion1(string? v1Path = null)
    {
        // No path given means the default version 1 location; a missing file throws
        // FileNotFoundException.
        v1Path ??= Version1DatabasePath;
        if (!File.Exists(v1Path)) throw new FileNotFoundException("SelnoVex (version 1) data was not found on this PC.", v1Path);

        // Opened read-only, and the one connection serves every QueryV1 call until the method
        // returns.
        var csb = new SqliteConnectionStringBuilder { DataSource = v1Path, Mode = SqliteOpenMode.ReadOnly };
        using var v1 = new SqliteConnection(csb.ToString());
        v1.Open();

        // Works like Query but reads from the already-open version 1 connection instead of opening
        // a new one.
        List<T> QueryV1<T>(string sql, Func<SqliteDataReader, T> map, params (string, object?)[] args)
        {
            using var cmd = v1.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (pn, pv) in args) cmd.Parameters.AddWithValue(pn, pv ?? DBNull.Value);
            using var reader = cmd.ExecuteReader();
            var list = new List<T>();
            while (reader.Read()) list.Add(map(reader));
            return list;
        }

        // Counters for the result; products counts both added and updated rows.
        int labels = 0, products = 0, printers = 0;

        // Templates: keep yours; add the others (by name), so labels are ready to use straight away.
        var existing = ListTemplates().Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Skips names already present, ignoring case. A template whose JSON fails to load is
        // skipped without stopping the import.
        foreach (var (name, json, thumb) in QueryV1("SELECT name,json,thumbnail FROM templates", r => (Str(r, "name"), Str(r, "json"), r["thumbnail"] as byte[])))
        {
            if (existing.Contains(name)) continue;          // never overwrite a label you already have
            try
            {
                SaveTemplate(null, LabelDocument.FromJson(json), thumb);
                labels++;
            }
            catch { }
        }

        // Products: merge by barcode / SKU / name.
        var prods = QueryV1("SELECT * FROM products", MapProduct);
        // The version 1 rows are read with MapProduct, so they must have the same column names.
        // Ids are zeroed, and UpsertProducts merges the rows by barcode, SKU or name.
        var (pa, pu) = UpsertProducts(prods.Select(p => { p.Id = 0; return p; }));
        products = pa + pu;

        // Printer profiles: only if you have none yet.
        if (ListPrinters().Count == 0)
        {
            // Each profile goes through SavePrinter, so the single-default handling applies; a
            // profile that fails to deserialise is skipped.
            foreach (var json in QueryV1("SELECT json FROM printers", r => Str(r, "json")))
            {
                try
                {
                    var p = JsonSerializer.Deserialize<PrinterProfile>(json, PJson);
                    if (p == null) continue;
                    p.Id = 0;
                    SavePrinter(p);
                    printers++;
                }
                catch { }
            }
        }

        // App settings: only where there is something worth bringing across and nothing set on this PC yet.
        foreach (var key in new[] { "company_name", "currency", "company_address", "company_phone" })
        {
            // Copied only when version 1 has a row for the key and this database has none. A local
            // row holding NULL reads as "" and counts as already set.
            var value = QueryV1("SELECT value FROM settings WHERE key=$k", r => Str(r, "value"), ("$k", key)).FirstOrDefault();
            if (value != null && GetSetting(key) == null) SetSetting(key, value);
        }

        // One audit entry sums up the whole import.
        AddAudit(AuditUser, "Import from version 1", $"{labels} labels, {products} products, {printers} printers");
        return (labels, products, printers);
    }

    /// <summary>Replace the whole product list in one transaction (used for import in "replace" mode).</summary>
    public void ReplaceAllProducts(IReadOnlyList<Product> items)
    {
        // One connection and one transaction: if any insert throws, the transaction is disposed
        // without commit and the previous product list is kept.
        using var conn = Open();
        using var tx = conn.BeginTransaction();
        // Clears every product before inserting; no price audit entries are written for either the
        // deletes or the inserts.
        using (var del = conn.CreateCommand()) { del.Transaction = tx; del.CommandText = "DELETE FROM products"; del.ExecuteNonQuery(); }
        using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = @"INSERT INTO products(sku,barcode,name,description,size,price,was_price,offer,unit_qty,unit,ingredients,allergens,
            category,supplier,extra,updated,price_changed) VALUES($sku,$barcode,$name,$description,$size,$price,$was,$offer,$uq,$unit,$ing,
            $all,$cat,$sup,$extra,$upd,$pc)";
        // The parameters are created once and only their values change for each row, so the one
        // command is reused for every insert.
        var a = new Dictionary<string, SqliteParameter>();
        foreach (var n in new[] { "$sku", "$barcode", "$name", "$description", "$size", "$price", "$was", "$offer", "$uq", "$unit",
            "$ing", "$all", "$cat", "$sup", "$extra", "$upd", "$pc" }) a[n] = cmd.Parameters.Add(new SqliteParameter(n, DBNull.Value));
        // Every imported row gets the same updated time.
        var now = Iso(DateTime.Now);
        foreach (var p in items)
        {
            // Null text fields are written as empty strings, not NULL.
            object? V(string? s) => s == null ? "" : s;
            a["$sku"].Value = V(p.Sku); a["$barcode"].Value = V(p.Barcode); a["$name"].Value = V(p.Name); a["$description"].Value = V(p.Description);
            a["$size"].Value = V(p.Size); a["$price"].Value = V(p.Price); a["$was"].Value = V(p.WasPrice); a["$offer"].Value = V(p.Offer);
            a["$uq"].Value = V(p.UnitQty); a["$unit"].Value = V(p.Unit); a["$ing"].Value = V(p.Ingredients); a["$all"].Value = V(p.Allergens);
            a["$cat"].Value = V(p.Category); a["$sup"].Value = V(p.Supplier); a["$extra"].Value = p.ExtraJson; a["$upd"].Value = now;
            // PriceChanged is kept from the input, and an unset value is written as NULL.
            a["$pc"].Value = p.PriceChanged is { } pc ? Iso(pc) : DBNull.Value;
            cmd.ExecuteNonQuery();
        }
        // Nothing is visible to other connections until this commit.
        tx.Commit();
    }
}
