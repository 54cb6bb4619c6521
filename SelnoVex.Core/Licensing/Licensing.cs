/*
 * Sets what a free install may use and lists the reasons printing is on or off. ProFeaturesUsed
 * scans a document's elements for print-if conditions, barcode types outside FreeBarcodes, and
 * text that matches two patterns, date sums on today or now and connected weight, price and trace
 * fields, and returns one message for each paid feature found. MakeLite then changes the document
 * in place: it clears the print-if conditions and turns date sums in text into fixed text through
 * FieldEngine.Fill. Template names are matched against a case-insensitive set after trimming.
 */
using System.Security.Cryptography;

namespace SelnoVex.Core.Licensing;

/// <summary>Why printing is on or off.</summary>
public enum LicenseState
{
    /// <summary>
    /// LicenseInfo.CanPrint is true only for Trial, Licensed and Lite; the other states explain why
    /// printing is off.
    /// </summary>
    Trial, Licensed, TrialExpired, Invalid, LicenseExpired, Unregistered, Lite,
}

/// <summary>
/// What a free (Lite) install may use. Data fields, worked-out dates, print
/// conditions and the business barcodes are the paid line.
/// </summary>
public static class LiteRules
{
    /// <summary>How many labels a free install may keep saved.</summary>
    public const int MaxSavedLabels = 10;

    /// <summary>The printers a free install may print from.</summary>
    public const int MaxPrinters = 1;

    /// <summary>The Pro price shown to the operator.</summary>
    public const string ProPrice = "£599";

    /// <summary>Catches <c>{today+1y}</c>, <c>{now-30d}</c>.</summary>
    private static readonly System.Text.RegularExpressions.Regex DateSum =
        new(@"\{\s*(today|now)\s*[+-]\s*\d+\s*[dwmy]?\s*(\|[^}]*)?\}",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>Catches <c>{net_weight}</c>, <c>{tare}</c>, <c>{total_price}</c> and the rest of the paid line's connected fields.</summary>
    private static readonly System.Text.RegularExpressions.Regex ScaleField =
        new(@"\{\s*(net_weight|net_kg|net_g|net_kg6|tare|price_per_kg|price_per_100g|total_price|total_pence|pack_no|batch|scale_barcode|estimark|trace_text|trace_ref|use_by|best_before)\b",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>The barcode shapes a free label gets.</summary>
    public static readonly IReadOnlySet<Model.Symbology> FreeBarcodes = new HashSet<Model.Symbology>
    {
        Model.Symbology.EAN13, Model.Symbology.EAN8, Model.Symbology.UPCA,
        Model.Symbology.Code128, Model.Symbology.Code39, Model.Symbology.QRCode,
    };

    /// <summary>The on-screen name of a barcode, for the "this part is Pro" line.</summary>
    public static string BarcodeName(Model.Symbology s) => s switch
    {
        Model.Symbology.GS1_128 => "GS1-128",
        Model.Symbology.DataMatrix => "DataMatrix",
        Model.Symbology.PDF417 => "PDF417",
        Model.Symbology.ITF14 => "ITF-14",
        Model.Symbology.EAN13_AddOn5 => "EAN-13 + 5",
        Model.Symbology.QRCode => "QR",
        Model.Symbology.UPCA => "UPC-A",
        Model.Symbology.EAN13 => "EAN-13",
        Model.Symbology.EAN8 => "EAN-8",
        Model.Symbology.Code128 => "Code 128",
        Model.Symbology.Code39 => "Code 39",
        _ => s.ToString(),
    };

    /// <summary>Templates that are free in Lite.</summary>
    public static readonly IReadOnlySet<string> FreeTemplates = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "Blank label", "Price sticker", "Product barcode", "Shelf-edge price",
        "Product label 2 × 1 in", "Multi-purpose price 57 × 32", "Gift tag", "Mini price tag",
        "Small barcode", "Round thank-you sticker", "Round price dot",
        "Allergen warning", "Jar / jam label", "Coffee order sticker",
        "Shipping label", "Fragile / handle with care", "Address label", "Name badge",
        "A4 price labels (21-up)", "A4 address labels (14-up)", "A4 barcode labels (65-up)",
    };

    /// <summary>
    /// Null becomes empty and the name is trimmed, so " gift tag " matches "Gift tag" through the
    /// set's case-insensitive comparer.
    /// </summary>
    public static bool IsFreeTemplate(string? name) => FreeTemplates.Contains((name ?? "").Trim());

    /// <summary>
    /// The paid line features a document uses, for the one-line "this part of the
    /// label is Pro" message. Empty when it is all free.
    /// </summary>
    public static List<string> ProFeaturesUsed(Model.LabelDocument? doc)
    {
        // The messages are collected in the order they are first found.
        var found = new List<string>();
        // Each message is kept once, so many elements with the same paid feature still give one
        // line. Two different paid barcode types give two lines, because their names differ.
        void Add(string s) { if (!found.Contains(s)) found.Add(s); }
        // A null document or null element list is scanned as an empty list, so the result is
        // empty.
        foreach (var e in doc?.Elements ?? new List<Model.LabelElement>())
        {
            // Any non-blank print-if field counts, on every element type.
            if (!string.IsNullOrWhiteSpace(e.PrintIfField)) Add("print only if a field has a value");
            // Only text and barcode elements have text to scan; other element types are checked
            // for print-if alone.
            var text = e is Model.TextElement t ? t.Text : e is Model.BarcodeElement b ? b.Data : "";
            // Text or Data may be null, and an empty string keeps IsMatch from receiving null.
            text ??= "";
            if (e is Model.BarcodeElement bc && !FreeBarcodes.Contains(bc.Symbology)) Add(BarcodeName(bc.Symbology) + " barcodes");
            // Matches a sum such as "{today+1y}" or "{now - 30 d|…}", but not a plain "{today}".
            if (DateSum.IsMatch(text)) Add("worked-out dates (use by, best before)");
            // The word boundary after the name means "{net_weight}" matches but "{batch_no}" does
            // not.
            if (ScaleField.IsMatch(text)) Add("weight, pack price and date fields from the scale or product");
        }
        return found;
    }

    /// <summary>
    /// Strips the paid features from a document for a free label: clears each
    /// element's print-if condition and replaces each worked-out date in text
    /// with its value on <paramref name="now"/>.
    /// </summary>
    public static Model.LabelDocument MakeLite(Model.LabelDocument doc, DateTime now)
    {
        // The document is not null-checked, and the same instance is changed and returned.
        foreach (var e in doc.Elements)
        {
            // Print-if conditions are cleared on every element, whether or not one was set.
            e.PrintIfField = "";
            // Only text elements are rewritten. Each date-sum match is filled on its own, with Now
            // set to the given time, so it becomes fixed text while other fields in the text stay
            // as they are.
            if (e is Model.TextElement t && t.Text is not null)
                t.Text = DateSum.Replace(t.Text, m => Fields.FieldEngine.Fill(m.Value, new() { Now = now }));
        }
        return doc;
    }
}
