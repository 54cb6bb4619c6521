/*
 * Packs the shop's settings, label designs and product catalogue into one gzip-compressed JSON
 * document, and turns such a document back into database changes. On the sending side, Export
 * reads settings, templates and products from the Database, and ToBytes serialises and compresses
 * the result. On the receiving side, FromBytes decompresses, parses and checks the App name and
 * Version. ApplyTo then writes the settings, saves labels by name and replaces the product list.
 * Both sides share the product row format, including the extra "_price_changed" key that Export
 * adds and ApplyTo strips back out.
 */
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Data;

/// <summary>
/// A phone-sync file (.pxsync) - what the PC app shares with the phone
/// app, and what the phone app shares back. One file carries the
/// business details, the shelf-edge and sticker labels, and the product
/// prices; the file is gzip-compressed JSON underneath.
/// </summary>
public sealed class PhoneSyncFile
{
    public const string Extension = ".pxsync";
    /// <summary>
    /// FromBytes refuses any file whose Version is above this value; equal or lower versions are
    /// accepted.
    /// </summary>
    public const int CurrentVersion = 1;
    /// <summary>
    /// Export stamps this into App and FromBytes requires an exact match, so JSON without it is
    /// refused as not a phone file.
    /// </summary>
    public const string AppName = "SelnoVex Designer Pro";

    public int Version { get; set; } = CurrentVersion;
    public string App { get; set; } = "";
    /// <summary>
    /// Local time at construction; ApplyTo stores it in round-trip "o" form as the phone_last_sync
    /// setting.
    /// </summary>
    public DateTime Exported { get; set; } = DateTime.Now;
    public string ExportedFrom { get; set; } = "";

    // Business + label behaviour - so a phone's prints match the shop.
    public string BusinessName { get; set; } = "";
    public string BusinessPhone { get; set; } = "";
    public string Currency { get; set; } = "£";
    public string ShelfLabel { get; set; } = "";
    public string StickerLabel { get; set; } = "";

    /// <summary>The label designs: [{ name, category, updated, json }].</summary>
    public List<SyncLabel> Labels { get; set; } = new();
    /// <summary>The product catalogue, one flat record per product in the
    /// PC's own field names so nothing is lost in the round trip.</summary>
    public List<Dictionary<string, string>> Products { get; set; } = new();

    // ---- transport: gzip(JSON) ----------------------------------------
    private static readonly JsonSerializerOptions Opt = new()
    {
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    public byte[] ToBytes()
    {
        using var ms = new MemoryStream();
        // The GZipStream is disposed at the end of this using block, before ToArray runs, so the
        // compressed data is fully flushed; leaveOpen keeps the MemoryStream readable after that.
        using (var gz = new GZipStream(ms, CompressionLevel.Optimal, leaveOpen: true))
            JsonSerializer.Serialize(gz, this, Opt);
        return ms.ToArray();
    }

    /// <summary>Parse a .pxsync - gzip-compressed JSON, or plain JSON.</summary>
    public static PhoneSyncFile FromBytes(byte[] data)
    {
        // Two bytes are needed because the header check below reads data[0] and data[1], so a
        // one-byte file is refused as empty.
        if (data == null || data.Length < 2)
            throw new InvalidDataException("The file is empty.");
        Stream src = new MemoryStream(data);
        // gzip magic - decompress.
        if (data[0] == 0x1F && data[1] == 0x8B)
            src = new GZipStream(src, CompressionMode.Decompress);
        // The App and Version checks throw InvalidDataException inside the try, which the
        // JsonException handler passes through unchanged; malformed JSON is mapped to the same
        // not-a-phone-file message, and finally disposes the stream in every case.
        try
        {
            var s = JsonSerializer.Deserialize<PhoneSyncFile>(src, Opt);
            if (s == null || s.App != AppName)
                throw new InvalidDataException("This is not a SelnoVex phone file.");
            if (s.Version > CurrentVersion)
                throw new InvalidDataException("This file was made by a newer version of the PC app. Update the phone app.");
            return s;
        }
        catch (JsonException)
        {
            throw new InvalidDataException("This is not a SelnoVex phone file.");
        }
        finally { src.Dispose(); }
    }

    // ---- export (PC side) ---------------------------------------------
    /// <summary>Build the file the phone app takes from the shop.
    /// labelIds null = every label.</summary>
    public static PhoneSyncFile Export(Database db, IEnumerable<long>? labelIds = null,
        string? shelfLabel = null, string? stickerLabel = null)
    {
        var s = new PhoneSyncFile
        {
            App = AppName,
            ExportedFrom = Environment.MachineName,
            BusinessName = db.GetSetting("company_name", ""),
            BusinessPhone = db.GetSetting("company_phone", ""),
            Currency = db.GetSetting("currency", "£"),
            ShelfLabel = shelfLabel ?? "",
            StickerLabel = stickerLabel ?? "",
        };
        // Null means every template, while a non-null but empty sequence exports no labels at all.
        var idlist = labelIds?.ToHashSet();
        foreach (var t in db.ListTemplates())
        {
            if (idlist != null && !idlist.Contains(t.Id)) continue;
            var doc = db.LoadTemplate(t.Id);
            // A template that fails to load is left out rather than failing the whole export.
            if (doc == null) continue;
            s.Labels.Add(new SyncLabel
            {
                Name = t.Name,
                Category = t.Category,
                Updated = t.Updated,
                Json = doc.ToJson(),
            });
        }
        foreach (var p in db.ListProducts())
        {
            var row = p.ToRow();
            // Written in round-trip "o" format so that ApplyTo's RoundtripKind parse gives back
            // the same value and Kind.
            if (p.PriceChanged.HasValue) row["_price_changed"] = p.PriceChanged.Value.ToString("o");
            // Empty values are dropped to keep the file small; on import those fields are simply
            // never set on the new Product.
            s.Products.Add(row.Where(kv => !string.IsNullOrEmpty(kv.Value))
                              .ToDictionary(kv => kv.Key, kv => kv.Value));
        }
        return s;
    }

    // ---- apply (phone side) -------------------------------------------
    /// <summary>What a sync changed - for the toast it shows.</summary>
    public sealed record ImportResult(int Labels, int Products);

    /// <summary>Bring a database in line with this file: the shop's
    /// business details, every label (matched by name, so a phone
    /// reimport updates rather than duplicates) and the whole product
    /// catalogue.</summary>
    public ImportResult ApplyTo(Database db)
    {
        // Null fields, which can come from a file that carries explicit nulls, are stored as empty
        // strings.
        db.SetSetting("company_name", BusinessName ?? "");
        db.SetSetting("company_phone", BusinessPhone ?? "");
        // An empty currency falls back to the default symbol instead of clearing the setting.
        db.SetSetting("currency", string.IsNullOrEmpty(Currency) ? "\u00A3" : Currency);
        db.SetSetting("phone_shelf_label", ShelfLabel ?? "");
        db.SetSetting("phone_sticker_label", StickerLabel ?? "");
        db.SetSetting("phone_last_sync", Exported.ToString("o"));

        // ---- labels: match an incoming design to the existing one by
        // name, so a re-synced file replaces designs rather than
        // stacking duplicates.
        int nLabels = 0;
        foreach (var l in Labels)
        {
            LabelDocument? doc;
            // A design whose JSON can't be parsed, or parses to null, is skipped and not counted,
            // so one bad label doesn't abort the sync.
            try { doc = LabelDocument.FromJson(l.Json); }
            catch { continue; }
            if (doc == null) continue;
            doc.Name = l.Name;
            doc.Category = l.Category;
            db.SaveTemplate(db.FindTemplateByName(l.Name), doc);
            nLabels++;
        }

        // ---- products: the phone's catalogue becomes the shop's. A
        // wholesale replace, so a product removed on the phone leaves
        // the shop too.
        var list = Products.Select(row =>
        {
            var p = new Product();
            foreach (var kv in row)
            {
                // This key is the date Export added and not a product field; a value that won't
                // parse leaves PriceChanged unset.
                if (kv.Key == "_price_changed")
                {
                    if (DateTime.TryParse(kv.Value, null,
                            System.Globalization.DateTimeStyles.RoundtripKind, out var t))
                        p.PriceChanged = t;
                    continue;
                }
                p.SetField(kv.Key, kv.Value);
            }
            return p;
        }).ToList();
        db.ReplaceAllProducts(list);
        // Labels counts only designs actually saved; Products counts every row, since no row is
        // skipped.
        return new ImportResult(nLabels, list.Count);
    }

    // ---- nested types ---------------------------------------------------
    public sealed class SyncLabel
    {
        public string Name { get; set; } = "";
        public string Category { get; set; } = "";
        public DateTime Updated { get; set; }
        /// <summary>
        /// Holds LabelDocument.ToJson output, which ApplyTo reads back with LabelDocument.FromJson.
        /// </summary>
        public string Json { get; set; } = "";
    }
}
