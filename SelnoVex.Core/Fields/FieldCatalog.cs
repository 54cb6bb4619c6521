/*
 * Holds the fixed list of label fields in named groups, and a case-insensitive index of them that
 * is built once from that list. IsKnown and NameOf read the index. With puts the open file's own
 * unknown columns in a group ahead of the fixed ones, and Search filters any such list by typed
 * words for the picker. The catalogue and its index are static and are built together when the
 * class is first used.
 */
namespace SelnoVex.Core.Fields;

/// <summary>
/// One field a label may name: its key, the name shown for it and an example value.
/// </summary>
public sealed record FieldInfo(string Key, string Name, string Example = "");

/// <summary>
/// Hint is a short note carried with the group; in the fixed groups it says where the values come
/// from, and the group that With builds describes the file's columns.
/// </summary>
public sealed record FieldGroup(string Name, string Hint, IReadOnlyList<FieldInfo> Fields);

public static class FieldCatalog
{
    /// <summary>
    /// Name of the group that With puts first; since Search matches group names too, typing "data"
    /// or "columns" lists every one of the file's own columns.
    /// </summary>
    public const string YourData = "Your data columns";

    // Every field the resolver knows, in groups, for the window that lists them.
    public static IReadOnlyList<FieldGroup> Groups { get; } = new List<FieldGroup>
    {
        new("Product", "From Products", new FieldInfo[]
        {
            new("name", "Product name", "Baked Beans"),
            new("size", "Size / weight shown", "415g"),
            new("description", "Description", ""),
            new("category", "Category", "Grocery"),
            new("supplier", "Supplier / brand", ""),
            new("sku", "SKU / product code", "PF-10045"),
            new("barcode", "Product barcode", "5000157024671"),
            new("plu", "PLU", "1204"),
            new("unit_qty", "Quantity for unit price", "415"),
            new("unit", "Unit", "g"),
        }),
        new("Price and offers", "Prices, was prices and offers", new FieldInfo[]
        {
            new("price", "Price", "1.40"),
            new("was_price", "Was price", "1.65"),
            new("offer", "Offer text (shelf labels)", "2 for £3"),
            new("price_per_kg", "Price per kg", "£14.99/kg"),
            new("price_per_100g", "Price per 100 g", "£1.50/100g"),
            new("promo_text", "Offer wording (Weigh & Pack)", "Weekend offer"),
            new("was_total", "Was price of the pack", "£6.78"),
            new("was_price_per_kg", "Was price per kg", "£14.99/kg"),
            new("saving", "Saving", "£3.39"),
            new("reduced", "REDUCED (when reduced)", "REDUCED"),
        }),
        new("Food information", "Ingredients, allergens, diet and origin", new FieldInfo[]
        {
            new("ingredients", "Ingredients (allergens in bold)"),
            new("allergens", "Allergens", "Milk, Mustard"),
            new("diet", "Diet (halal, vegetarian …)", "Halal"),
            new("origin", "Origin", "Origin: UK"),
            new("storage", "Storage", "Keep refrigerated below 5°C"),
            new("halal", "Halal (yes/no)"),
            new("vegetarian", "Vegetarian (yes/no)"),
            new("vegan", "Vegan (yes/no)"),
            new("gelatine", "Contains gelatine (yes/no)"),
        }),
        new("Weight and pack (Weigh & Pack)", "Filled in when a pack is weighed", new FieldInfo[]
        {
            new("net_weight", "Net weight", "452 g"),
            new("net_kg", "Net weight in kg", "0.452"),
            new("net_g", "Net weight in grams", "452"),
            new("net_kg6", "Weight for GS1 (6 digits)", "000452"),
            new("tare", "Tare", "12 g"),
            new("total_price", "Price to pay", "£6.78"),
            new("total_pence", "Price to pay in pence", "678"),
            new("piece_count", "Pieces (counted packs)", "12"),
            new("nominal", "Pack weight (fixed weight)", "250 g"),
            new("estimark", "℮ mark (fixed weight)", "℮"),
            new("scale_barcode", "Till barcode with price or weight", "0212040006786"),
        }),
        new("Dates, batch and pack number", "Packed date, use-by, batch and who packed it", new FieldInfo[]
        {
            new("date_label", "Use by / Best before (word)", "Use by"),
            new("date_mark", "Use-by or best-before date", "30/10/2026"),
            new("use_by", "Use-by date", "30/10/2026"),
            new("best_before", "Best-before date", "30/10/2026"),
            new("packed", "Packed date", "26/10/2026"),
            new("packed_time", "Packed time", "10:41"),
            new("batch", "Batch / lot", "261026-1204"),
            new("pack_no", "Pack number", "000123"),
            new("operator", "Packed by", "Staff 1"),
            new("station", "Packing station", "Packing 1"),
        }),
        new("Traceability (meat)", "From Settings → Traceability", new FieldInfo[]
        {
            new("trace_text", "Traceability block (all lines)", "Ref: SF-2643 …"),
            new("trace_ref", "Reference number", "SF-2643"),
            new("born_in", "Born in", "UK"),
            new("reared_in", "Reared in", "UK"),
            new("slaughtered_in", "Slaughtered in", "UK"),
            new("slaughter_approval", "Slaughterhouse approval no.", "UK 1234"),
            new("cut_in", "Cut in", "UK"),
            new("cutting_approval", "Cutting plant approval no.", "UK 5678"),
            new("traceability", "Traceability text (product)"),
        }),
        new("Add-up totals", "On the total label", new FieldInfo[]
        {
            new("total_packs", "Number of packs", "4"),
            new("total_weight", "Total weight", "1.807 kg"),
            new("total_value", "Total price", "£22.31"),
            new("items", "Products in the total"),
        }),
        new("Business", "From Settings → Business", new FieldInfo[]
        {
            new("business_name", "Business name", "Harbour Provisions Co"),
            new("business_phone", "Business phone", "0161 000 0000"),
        }),
        new("Product settings", "Weighing set-up from the product form", new FieldInfo[]
        {
            new("sale_type", "Sold by", "weighed"),
            new("target_g", "Pack weight (g)", "250"),
            new("tare_g", "Container tare (g)", "12"),
            new("piece_g", "Weight of one piece (g)", "51"),
            new("max_g", "Upper limit (g)"),
            new("shelf_life_days", "Shelf life (days)", "4"),
            new("date_type", "Date type", "use by"),
            new("gtin", "GTIN (cases)"),
            new("batch_prefix", "Batch prefix"),
            new("case_qty", "Case quantity"),
            new("promo_type", "Offer type"),
            new("promo_value", "Offer value"),
            new("promo_from", "Offer from"),
            new("promo_to", "Offer until"),
            new("promo_days", "Offer days"),
            new("price_mode", "Price on label setting"),
            new("template", "Label for Weigh & Pack"),
            new("trace_id", "Traceability record id"),
        }),
    };

    /// <summary>True for a key listed in the catalogue.</summary>
    public static bool IsKnown(string key) => ByKey.ContainsKey(key ?? "");

    /// <summary>
    /// Returns the display name, matching keys case-insensitively, or the key itself when it is not
    /// listed: "PRICE" gives "Price", and "colour" stays "colour".
    /// </summary>
    public static string NameOf(string key) =>
        ByKey.TryGetValue(key ?? "", out var hit) ? hit.Field.Name : key;

    /// <summary>The catalogue plus the open file's own columns, which are always real.</summary>
    public static List<FieldGroup> With(IEnumerable<string> dataColumns)
    {
        // Blank names and any name the catalogue already has, compared ignoring case, are dropped;
        // duplicates that differ only in case then collapse to the first spelling. Each remaining
        // column uses its own text as key and name, so for "Colour", "colour", "price" and "" only
        // "Colour" is kept.
        var mine = (dataColumns ?? [])
            .Where(c => !string.IsNullOrWhiteSpace(c) && !IsKnown(c))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(c => new FieldInfo(c, c))
            .ToList();

        var all = new List<FieldGroup>();
        // The own-columns group is added only when it is non-empty and sits ahead of the fixed
        // groups, which are added as the same shared instances.
        if (mine.Count > 0) all.Add(new FieldGroup(YourData, "Columns in this label's sample data or your imports", mine));
        all.AddRange(Groups);
        return all;
    }

    /// <summary>
    /// Yields each field whose key, name and group name together contain every typed word, in any
    /// order, keeping group and field order; it runs lazily, when enumerated.
    /// </summary>
    public static IEnumerable<(FieldGroup Group, FieldInfo Field)> Search(
        IEnumerable<FieldGroup> groups, string text)
    {
        // Text is split on spaces only; null or blank text gives no words, so every field matches
        // and the whole list comes back.
        var words = (text ?? "").ToLowerInvariant()
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Both sides are lower-cased invariantly, so "kg was" finds was_price_per_kg ("Was price
        // per kg") but not price_per_kg, whose text lacks "was".
        foreach (var g in groups)
            foreach (var f in g.Fields)
                if (words.All(w => (f.Key + " " + f.Name + " " + g.Name).ToLowerInvariant().Contains(w)))
                    yield return (g, f);
    }

    /// <summary>
    /// Built after Groups because static initialisers run in textual order; placed above it, Groups
    /// would still be null here. Keys compare ignoring case, and if two fields shared a key only
    /// the first one listed would be indexed.
    /// </summary>
    private static readonly Dictionary<string, (FieldGroup Group, FieldInfo Field)> ByKey =
        Groups.SelectMany(g => g.Fields.Select(f => (Group: g, Field: f)))
              .GroupBy(x => x.Field.Key, StringComparer.OrdinalIgnoreCase)
              .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);
}
