/*
 * Builds the preset counter-label layouts for weighed, fixed-weight and counted food packs. Each
 * public method starts a document from Doc with the weighing category and sample data, adds its
 * elements in order, and returns a new LabelDocument on every call. Price and barcode elements are
 * passed through Show, which sets PrintIfField on the element and returns that same element, so
 * the tagged element can be added to the layout in a single expression.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates;

/// <summary>
/// Built-in starter templates surfaced in the Templates panel.
/// </summary>
public static partial class BuiltInTemplates
{
    // ------------------------------------------------------------------
    // Pure weighing — detailed counter setups 
    // ------------------------------------------------------------------

    /// <summary>Butcher/deli 58×60 mm counter label for a weighed pack.</summary>
    public static LabelDocument ButcherPack()
    {
        var doc = Doc("Butcher — weighed pack 58×60", WeighCategory, 58, 60, WeighSample);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.5, 54, 8, 13, bold: true, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Diet / origin", "{diet}  {origin}", 2, 9.5, 54, 4, 7));
        doc.Elements.Add(Line(2, 14, 54));
        doc.Elements.Add(T("Weight caption", "Net weight", 2, 15, 17, 3.5, 6));
        // Both price captions are gated on total_price rather than on their own fields, so the
        // captions, price per kg and total appear or vanish as one group.
        doc.Elements.Add(Show(T("Price/kg caption", "Price per kg", 20, 15, 17, 3.5, 6, align: TextAlign.Center), "total_price"));
        doc.Elements.Add(Show(T("Total caption", "Price", 38, 15, 18, 3.5, 6, align: TextAlign.Right), "total_price"));
        doc.Elements.Add(T("Net weight", "{net_weight}", 2, 18.5, 18, 7, 12, bold: true));
        // The per-kg value is also gated on total_price, so a row holding a per-kg rate but no
        // total still hides the rate.
        doc.Elements.Add(Show(T("Price per kg", "{price_per_kg}", 20, 18.5, 17, 7, 9, align: TextAlign.Center), "total_price"));
        doc.Elements.Add(Show(T("Total price", "{total_price}", 36, 17.5, 20, 9, 18, bold: true, align: TextAlign.Right), "total_price"));
        doc.Elements.Add(Line(2, 27.5, 54));
        // Built without a helper because it needs colours, a rounded background and its own gate.
        // Because the gate is date_mark, the whole black box, including the date_label wording, is
        // dropped when there is no date rather than printing a caption with nothing after it.
        doc.Elements.Add(new TextElement { Name = "Use by", Text = "{date_label}: {date_mark}", PrintIfField = "date_mark", X = 2, Y = 28.5, W = 54, H = 6.5, FontSizePt = 11, Bold = true,
            BackgroundColor = "#000000", TextColor = "#FFFFFF", Align = TextAlign.Center, VAlign = VerticalAlign.Middle, BackgroundRadiusMm = 1 });   // black box, white text, rounded
        doc.Elements.Add(T("Storage", "{storage}", 2, 35.5, 54, 3.5, 6));
        doc.Elements.Add(T("Packed / batch", "Packed {packed}  Batch {batch}  No. {pack_no}", 2, 39, 54, 3.5, 6));
        // Gated on scale_barcode, so a pack without a scale code prints no bars instead of an
        // empty EAN-13.
        doc.Elements.Add(Show(B("{scale_barcode}", Symbology.EAN13, 6, 43, 46, 16, text: true), "scale_barcode"));
        return doc;
    }

    /// <summary>Pick &amp; mix / sweets bulk store 50×40 mm.</summary>
    public static LabelDocument PickAndMix()
    {
        var doc = Doc("Pick and mix 50×40", WeighCategory, 50, 40, WeighSample);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.2, 46, 6, 11, bold: true, align: TextAlign.Center, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Net weight", "{net_weight}", 2, 7.5, 15, 6, 10, bold: true));
        // Same grouping as the butcher layout: the per-kg rate follows total_price, so weight
        // alone remains when there is no price.
        doc.Elements.Add(Show(T("Price per kg", "{price_per_kg}", 17, 7.5, 14, 6, 7, align: TextAlign.Center), "total_price"));
        doc.Elements.Add(Show(T("Total price", "{total_price}", 31, 6.5, 17, 7.5, 15, bold: true, align: TextAlign.Right), "total_price"));
        doc.Elements.Add(T("Allergens", "{diet}", 2, 14.5, 46, 3.5, 6, align: TextAlign.Center));
        doc.Elements.Add(T("Best before", "{date_label} {date_mark}", 2, 18, 46, 3.5, 6.5, bold: true, align: TextAlign.Center));
        doc.Elements.Add(Show(B("{scale_barcode}", Symbology.EAN13, 5, 22, 40, 17, text: true), "scale_barcode"));
        return doc;
    }

    /// <summary>Nuts etc. fixed-weight bag with nominal quantity + legal ℮ mark.</summary>
    public static LabelDocument NutsFixed()
    {
        var doc = Doc("Nuts fixed-weight bag 58×40", WeighCategory, 58, 40, WeighSample);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.2, 54, 7, 12, bold: true, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Nominal", "{nominal}", 2, 8.5, 18, 7, 14, bold: true));
        // Set up directly so it can use a symbol font for the ℮ glyph and Fit None, which keeps
        // the glyph at 14 pt instead of fitting it to the box. It prints only when the estimark
        // field has data.
        doc.Elements.Add(new TextElement { Name = "℮ mark", Text = "{estimark}", PrintIfField = "estimark", FontFamily = "Segoe UI Symbol",
            X = 20, Y = 8.5, W = 6, H = 7, FontSizePt = 14, Bold = false, VAlign = VerticalAlign.Middle, Fit = TextFit.None });
        // Only the total is price-gated here; the nominal quantity and the ℮ mark still print when
        // there is no price.
        doc.Elements.Add(Show(T("Price", "{total_price}", 32, 8, 24, 8, 18, bold: true, align: TextAlign.Right), "total_price"));
        doc.Elements.Add(T("Ingredients", "{ingredients}", 2, 16, 54, 6, 6, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Dates", "{date_label}: {date_mark}   Batch {batch}", 2, 22.5, 54, 3.5, 6.5, bold: true));
        doc.Elements.Add(Show(B("{scale_barcode}", Symbology.EAN13, 8, 26.5, 42, 13, text: true), "scale_barcode"));
        return doc;
    }

    /// <summary>Cheese / deli counter 60×40 mm.</summary>
    public static LabelDocument CheesePack()
    {
        var doc = Doc("Cheese / deli counter 60×40", WeighCategory, 60, 40, WeighSample);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.2, 56, 6.5, 12, bold: true, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Net weight", "Net {net_weight}", 2, 8, 20, 5, 9, bold: true));
        // Per-kg rate and total are both tied to total_price, matching the other weighed layouts.
        doc.Elements.Add(Show(T("Price per kg", "{price_per_kg}", 22, 8, 16, 5, 7, align: TextAlign.Center), "total_price"));
        doc.Elements.Add(Show(T("Total price", "{total_price}", 38, 7, 20, 7, 15, bold: true, align: TextAlign.Right), "total_price"));
        doc.Elements.Add(T("Storage", "{storage}", 2, 14.5, 56, 3.5, 6));
        doc.Elements.Add(T("Use by", "{date_label}: {date_mark}", 2, 18, 56, 4, 8, bold: true));
        doc.Elements.Add(Show(B("{scale_barcode}", Symbology.EAN13, 9, 22.5, 42, 17, text: true), "scale_barcode"));
        return doc;
    }

    /// <summary>Counted preset pack (e.g. 12 samosas) + total price + short dates.</summary>
    public static LabelDocument CountedPack()
    {
        // Uses its own sample instead of WeighSample because this layout needs piece_count. The
        // first line names eight columns and the second gives eight values. None of the values
        // contain commas, so each one lines up with its column name.
        var doc = Doc("Counted pack 50×30", WeighCategory, 50, 30,
            "name,piece_count,total_price,date_label,date_mark,batch,scale_barcode,net_weight\n" +
            "Vegetable Samosas,12,£4.80,Use by,29/10/2026,261026-4410,0244104004803,612 g");
        doc.Elements.Add(T("Product name", "{name}", 2, 1, 46, 5.5, 10, bold: true, fit: TextFit.WrapAndShrink));
        // The count prints with a fixed suffix, so the sample's 12 gives "12 pieces".
        doc.Elements.Add(T("Pieces", "{piece_count} pieces", 2, 6.5, 26, 6, 12, bold: true));
        doc.Elements.Add(Show(T("Total price", "{total_price}", 28, 6, 20, 7, 14, bold: true, align: TextAlign.Right), "total_price"));
        doc.Elements.Add(T("Use by", "{date_label} {date_mark} · {batch}", 2, 13, 46, 3.5, 6));
        doc.Elements.Add(Show(B("{scale_barcode}", Symbology.EAN13, 5, 16.5, 40, 13, text: true), "scale_barcode"));
        return doc;
    }

    /// <summary>Cheese / general pack that records net weight but prints no price.</summary>
    public static LabelDocument WeightOnly()
    {
        // Nothing here reads total_price or price_per_kg, so no price ever appears on this layout,
        // whatever the row holds. Only the barcode remains data-gated.
        var doc = Doc("Weight only (no price) 50×30", WeighCategory, 50, 30, WeighSample);
        doc.Elements.Add(T("Product name", "{name}", 2, 1, 46, 5.5, 10, bold: true, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Net weight", "Net weight {net_weight}", 2, 6.5, 46, 6, 12, bold: true));
        doc.Elements.Add(T("Use by", "{date_label} {date_mark} · Batch {batch}", 2, 13, 46, 3.5, 6));
        doc.Elements.Add(Show(B("{scale_barcode}", Symbology.EAN13, 5, 16.5, 40, 13, text: true), "scale_barcode"));
        return doc;
    }

    /// <summary>Wholesale case / tray label 100×75 mm with GS1-128.</summary>
    public static LabelDocument WholesaleCase()
    {
        var doc = Doc("Wholesale case 100×75", WeighCategory, 100, 75, WeighSample);
        doc.Elements.Add(T("Product name", "{name}", 3, 2, 94, 10, 20, bold: true, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(Line(3, 13, 94, 0.5));
        doc.Elements.Add(T("Weight caption", "NET WEIGHT", 3, 14.5, 30, 4, 7));
        doc.Elements.Add(T("Batch caption", "BATCH", 36, 14.5, 30, 4, 7));
        // The caption is taken from date_label, so the heading above the date follows the row's
        // own wording.
        doc.Elements.Add(T("Date caption", "{date_label}", 68, 14.5, 29, 4, 7));
        doc.Elements.Add(T("Net weight", "{net_weight}", 3, 18.5, 32, 8, 16, bold: true));
        doc.Elements.Add(T("Batch", "{batch}", 36, 18.5, 31, 8, 12, bold: true));
        doc.Elements.Add(T("Date", "{date_mark}", 68, 18.5, 29, 8, 12, bold: true));
        doc.Elements.Add(T("Origin / storage", "{origin}   {storage}", 3, 27.5, 94, 4.5, 8));
        doc.Elements.Add(T("Packed", "Packed {packed} by {operator} · Pack {pack_no}", 3, 32, 94, 4, 7));
        // GS1-128 content with application identifiers: (01) GTIN, (3103) net weight in kg with
        // three decimals, and (10) batch. Under (3103), net_kg6 must be six digits, so 1.234 kg
        // becomes 001234. Batch is variable-length and comes last, so no separator has to follow
        // it. This barcode is not passed through Show, so no field gate is set on it here.
        doc.Elements.Add(B("(01){gtin}(3103){net_kg6}(10){batch}", Symbology.GS1_128, 3, 38, 94, 34, text: true));
        return doc;
    }

    // A field-bound element shows only when its weighing field has data for the
    // current weighing — used to compose plain + weighing variants in one layout.
    static TE Show<TE>(TE e, string field) where TE : LabelElement { e.PrintIfField = field; return e; }
}
