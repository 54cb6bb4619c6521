/*
 * Builds the app's ready-made label templates, each from scratch on every call. Every public
 * factory starts from Doc, passing a display name, a category, the label size in millimetres and
 * sample data (either a named value or an inline CSV string whose header row names the
 * {placeholders} used in the text). It may then adjust stock settings on the result, appends its
 * elements in order and returns the document. WeighingGallery lists the weighing templates as
 * Gallery entries that hold the factory methods themselves rather than finished documents. No
 * mutable state is shared between calls; the sample CSV strings are constants.
 */
using System.Collections.Generic;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates;

/// <summary>
/// Ready-made warehouse, office and weighed-pack labels that ship with the app.
/// Each returns an independent document with its own copy of the sample data.
/// </summary>
public static partial class BuiltInTemplates
{
    // ----------------------------------------------------------------------
    //  Warehouse
    // ----------------------------------------------------------------------

    /// <summary>Goods-in / received — supplier, PO, SKU, qty, description and a Code128 PO barcode.</summary>
    public static LabelDocument GoodsIn()
    {
        var doc = Doc("Goods-in / received", "Warehouse", 100, 75, Receipts);
        // The gap is set after Doc returns, so it overrides whatever gap Doc gave the stock;
        // PalletLabel does the same.
        doc.Stock.GapMm = 3;
        // A black background with white text makes the title stand out; the same colour pair is
        // used by each Badge call in this file.
        doc.Elements.Add(Badge("Title", "GOODS IN", 4, 3, 40, 9, 14, "#000000", "#FFFFFF", 1));
        // The date placeholder carries a format after the pipe that includes the time, while
        // QualityStatus and CountTag-style labels elsewhere use the date alone.
        doc.Elements.Add(T("Date", "Received {today|dd/MM/yyyy HH:mm}", 46, 3, 50, 9, 9, false, TextAlign.Right, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Supplier", "Supplier: {supplier}", 4, 14, 92, 7, 12, true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("PO", "PO: {po}", 4, 22, 45, 7, 11, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Qty", "Qty: {qty}", 50, 22, 46, 7, 14, true, TextAlign.Right, TextFit.ShrinkToFit));
        // SKU and description share one line, and WrapAndShrink lets a long description fill the 7
        // mm high area.
        doc.Elements.Add(T("Description", "{sku} · {description}", 4, 30, 92, 7, 10, false, TextAlign.Left, TextFit.WrapAndShrink));
        // The barcode reuses the {po} placeholder, so it always encodes the same value as the PO
        // text line above it.
        doc.Elements.Add(B("{po}", Symbology.Code128, 4, 39, 60, 20, 2, true));
        doc.Elements.Add(T("Checked", "Checked by: ________", 4, 63, 60, 7, 10, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Temp", "Temp: ____ °C", 66, 63, 30, 7, 10, false, TextAlign.Right, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Quarantine / release / reject status label — inverse status banner, item, reason, date and signature.</summary>
    public static LabelDocument QualityStatus()
    {
        var doc = Doc("Quality status (hold / pass)", "Warehouse", 76, 51, Statuses);
        // Built with an object initializer because it needs Inverse and a middle vertical
        // alignment. At X 2 with W 72 on 76 mm wide stock, the banner leaves a 2 mm margin on each
        // side.
        doc.Elements.Add(new TextElement
        {
            Name = "Status",
            Text = "{status}",
            X = 2, Y = 2, W = 72, H = 16,
            FontSizePt = 20, Bold = true, Inverse = true,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
            Fit = TextFit.WrapAndShrink,
        });
        doc.Elements.Add(T("Item", "{item}", 3, 20, 70, 7, 10, true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Reason", "Reason: {reason}", 3, 27, 70, 8, 9, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Date", "Date: {today|dd/MM/yyyy}", 3, 37, 35, 6, 9, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Signed", "Signed: ________", 38, 37, 35, 6, 9, false, TextAlign.Right, TextFit.ShrinkToFit));
        // The note runs from Y 44 to 49 on 51 mm high stock, leaving 2 mm at the bottom edge.
        doc.Elements.Add(T("Note", "Only the person in charge may remove this label", 3, 44, 70, 5, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Pallet / outer carton label (100 × 150 mm) — pallet number, contents, quantity, gross weight, destination and a Code128 of the pallet number.</summary>
    public static LabelDocument PalletLabel()
    {
        var doc = Doc("Pallet label", "Warehouse", 100, 150, PalletData);
        doc.Stock.GapMm = 3;
        doc.Elements.Add(T("Title", "PALLET", 4, 3, 92, 7, 12, true, TextAlign.Left, TextFit.ShrinkToFit));
        // The pallet number is the largest text on the label (36 pt) and is centred so it reads
        // from a distance.
        doc.Elements.Add(T("Pallet no", "{pallet_no}", 4, 10, 92, 18, 36, true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(Line(4, 30, 92, 0.6));
        doc.Elements.Add(T("Contents", "{contents}", 4, 33, 92, 14, 16, true, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Qty", "Quantity: {qty}", 4, 49, 92, 9, 14, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Weight", "Gross weight: {weight_kg} kg", 4, 59, 92, 9, 14, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(Line(4, 70, 92, 0.6));
        doc.Elements.Add(T("To title", "DELIVER TO", 4, 72, 92, 6, 10, true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Destination", "{destination}", 4, 78, 92, 16, 16, true, TextAlign.Left, TextFit.WrapAndShrink));
        // Uses {pallet_no}, the same placeholder as the heading, so the scanned value and the
        // printed number match.
        doc.Elements.Add(B("{pallet_no}", Symbology.Code128, 6, 98, 88, 38, 3, true));
        doc.Elements.Add(T("Date", "Packed {today|dd/MM/yyyy}", 4, 140, 92, 7, 10, false, TextAlign.Center, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Stock count tag — location + SKU + counter with two count boxes for the count cycle.</summary>
    public static LabelDocument CountTag()
    {
        var doc = Doc("Stock count tag", "Warehouse", 76, 51, Counts);
        // The counter placeholder carries a five-zero pattern, while KeyTag uses a three-zero
        // pattern for its key number.
        doc.Elements.Add(Badge("Tag", "COUNT TAG {counter|00000}", 3, 2, 70, 8, 12, "#000000", "#FFFFFF", 1));
        doc.Elements.Add(T("Location", "Location: {location}", 3, 11, 70, 7, 12, true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("SKU", "{sku} · {description}", 3, 18, 70, 6, 9, false, TextAlign.Left, TextFit.ShrinkToFit));
        // The two Box calls and the two count captions below use matching positions offset by 1
        // (3/4 and 39/40), so each caption sits just inside its own box.
        doc.Elements.Add(Box(3, 26, 34, 14, 0.4, false, 1));
        doc.Elements.Add(Box(39, 26, 34, 14, 0.4, false, 1));
        doc.Elements.Add(T("Count 1", "1st count", 4, 27, 32, 4, 7, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Count 2", "2nd count", 40, 27, 32, 4, 7, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Initials", "Counted by: ______  Checked by: ______", 3, 43, 70, 6, 8, false, TextAlign.Left, TextFit.ShrinkToFit));
        return doc;
    }

    // ----------------------------------------------------------------------
    //  Office
    // ----------------------------------------------------------------------

    /// <summary>Key tag (38 × 13 mm) — opens what, with {counter} key number. No barcode (too small).</summary>
    public static LabelDocument KeyTag()
    {
        // The sample data is inline: a header "opens" followed by three rows separated by
        // newlines. The header name must match the {opens} placeholder used below.
        var doc = Doc("Key tag", "Office", 38, 13, "opens\nFront door\nStock room\nOffice cabinet");
        // Rounded stock corners are set only on this template in this file.
        doc.Stock.CornerRadiusMm = 1;
        doc.Elements.Add(Badge("Number", "K{counter|000}", 1, 1, 13, 11, 10, "#000000", "#FFFFFF", 1));
        doc.Elements.Add(T("Opens", "{opens}", 15, 1, 22, 11, 9, true, TextAlign.Left, TextFit.WrapAndShrink));
        return doc;
    }

    /// <summary>Book spine label (25 × 38 mm) — class number, author and year stacked in 3 rows.</summary>
    public static LabelDocument BookSpine()
    {
        // The header columns class, author and year line up one-to-one with the three placeholders
        // below.
        var doc = Doc("Book spine label", "Office", 25, 38, "class,author,year\n641.5,KHA,2024\nFIC,SMI,2021\n910.4,PRI,2019");
        doc.Elements.Add(T("Class", "{class}", 1, 3, 23, 10, 14, true, TextAlign.Center, TextFit.ShrinkToFit));
        // The sample author values are already upper case, so a preview looks the same with or
        // without the upper modifier.
        doc.Elements.Add(T("Author", "{author|upper}", 1, 14, 23, 9, 13, true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Year", "{year}", 1, 24, 23, 8, 11, false, TextAlign.Center, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Equipment loan / hire tag — asset, item and who it is out to, due date = {today} + 14 days, QR code of the asset number.</summary>
    public static LabelDocument LoanTag()
    {
        var doc = Doc("Equipment loan / hire tag", "Office", 76, 51, Loans);
        doc.Elements.Add(Badge("Title", "ON LOAN", 3, 2, 30, 8, 13, "#000000", "#FFFFFF", 1));
        doc.Elements.Add(T("Asset", "{asset}", 35, 2, 38, 8, 12, true, TextAlign.Right, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Item", "{item}", 3, 12, 48, 9, 12, true, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Out to", "Out to: {out_to}", 3, 22, 48, 7, 10, false, TextAlign.Left, TextFit.WrapAndShrink));
        // The "Out" and "Return by" lines use the same date format, so the two dates can be
        // compared at a glance.
        doc.Elements.Add(T("Out", "Out: {today|dd/MM/yyyy}", 3, 30, 48, 6, 9, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Due", "Return by: {today+14|dd/MM/yyyy}", 3, 37, 48, 7, 11, true, TextAlign.Left, TextFit.ShrinkToFit));
        // The QR code encodes {asset}, the same value printed top right.
        doc.Elements.Add(Qr("{asset}", 53, 13, 20));
        // The owner line uses the business_name and business_phone placeholders rather than loan
        // columns.
        doc.Elements.Add(T("Owner", "Property of {business_name} {business_phone}", 3, 45, 70, 5, 6, false, TextAlign.Left, TextFit.ShrinkToFit));
        return doc;
    }

    // ----------------------------------------------------------------------
    //  Weighing gallery
    // ----------------------------------------------------------------------

    private static IEnumerable<Gallery> WeighingGallery()
    {
        // Each entry passes its factory as a method group, such as ButcherPack, rather than a
        // built document. Every use of an entry can therefore get a fresh LabelDocument with its
        // own sample data.
        return new[]
        {
            new Gallery("Butcher — weighed pack 58×60", WeighCategory,
                "Name, net weight, price per kg, total price, use-by, batch and price barcode · 58 × 60 mm", ButcherPack, null),
            new Gallery("Pick and mix 50×40", WeighCategory,
                "Sweets by weight: name, weight, £/kg, total and barcode · 50 × 40 mm", PickAndMix, null),
            new Gallery("Nuts fixed-weight bag 58×40", WeighCategory,
                "Fixed weight with ℮ mark, price, best-before and batch · 58 × 40 mm", NutsFixed, null),
            new Gallery("Cheese / deli counter 60×40", WeighCategory,
                "Weight, price per kg, total, use-by and storage · 60 × 40 mm", CheesePack, null),
            new Gallery("Counted pack 50×30", WeighCategory,
                "Pieces counted by weight (e.g. 12 samosas) · 50 × 30 mm", CountedPack, null),
            new Gallery("Weight only (no price) 50×30", WeighCategory,
                "Net weight, use-by and weight barcode — for price-off mode · 50 × 30 mm", WeightOnly, null),
            new Gallery("Wholesale case 100×75", WeighCategory,
                "Case label: product, net weight, pieces, batch, dates and GS1-128 · 100 × 75 mm", WholesaleCase, null),
            new Gallery("Reduced to clear 58×40", WeighCategory,
                "Reduced / offer label: was price struck through, new price, weight, date and barcode · 58 × 40 mm", ReducedToClear, null),
            new Gallery("Add-up total 58×40", WeighCategory,
                "Total of several packs: count, total weight, total price and one barcode for the till · 58 × 40 mm", AddUpTotalLabel, null),
            new Gallery("Beef traceability 58×80", WeighCategory,
                "Butcher label with the full beef traceability block (ref, origin, slaughtered in, cut in) · 58 × 80 mm", BeefTraceability, null),
        };
    }

    /// <summary>Reduced to clear / offer label — "was" price struck through, promo banner, new price, weight, date mark and barcode. 58 × 40 mm.</summary>
    public static LabelDocument ReducedToClear()
    {
        // The two sample rows differ on purpose. The first has a "Reduced to clear" banner and
        // REDUCED in the last column; the second has "Special offer" and leaves that column empty
        // after the trailing comma.
        const string csv = "name,promo_text,was_total,total_price,net_weight,date_label,date_mark,scale_barcode,reduced\n" +
                           "Lamb Leg Steaks,Reduced to clear,£6.78,£3.39,452 g,Use by,30/10/2026,0212045003391,REDUCED\n" +
                           "Mature Cheddar,Special offer,£2.65,£1.99,230 g,Use by,05/11/2026,0222012001992,";
        var doc = Doc("Reduced to clear 58×40", WeighCategory, 58, 40, csv);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.2, 54, 6, 11, true, TextAlign.Left, TextFit.WrapAndShrink));
        // The banner is tied to promo_text through PrintIfField. It is drawn as white text on a
        // black rounded background, 54 mm wide from X 2, which fills the 58 mm width less 2 mm
        // margins.
        doc.Elements.Add(new TextElement
        {
            Name = "Offer banner", Text = "{promo_text}", PrintIfField = "promo_text",
            X = 2, Y = 7.5, W = 54, H = 6.5, FontSizePt = 13, Bold = true,
            BackgroundColor = "#000000", TextColor = "#FFFFFF", Align = TextAlign.Center,
            VAlign = VerticalAlign.Middle, BackgroundRadiusMm = 1,
        });
        // Kept in a variable so Strikethrough and PrintIfField can be set before it is added,
        // since the call takes no arguments for them.
        var was = T("Was price", "Was {was_total}", 2, 15, 24, 6, 11, false, TextAlign.Left, TextFit.ShrinkToFit);
        was.Strikethrough = true;
        was.PrintIfField = "was_total";
        doc.Elements.Add(was);
        // The now price and the barcode are each passed to Show along with the field name they
        // depend on.
        doc.Elements.Add(Show(T("Now price", "{total_price}", 26, 14, 30, 9.5, 22, true, TextAlign.Right, TextFit.ShrinkToFit), "total_price"));
        // Three spaces keep the weight visually apart from the date label on this single 4 mm
        // line.
        doc.Elements.Add(T("Weight and date", "{net_weight}   {date_label} {date_mark}", 2, 24, 54, 4, 7, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(Show(B("{scale_barcode}", Symbology.EAN13, 9, 28.5, 40, 11, 2, true), "scale_barcode"));
        return doc;
    }

    /// <summary>Add-up total — packs + weight + money total and one barcode for the till. 58 × 40 mm.</summary>
    public static LabelDocument AddUpTotalLabel()
    {
        // The items value is wrapped in double quotes because it contains commas. Under CSV
        // quoting, those commas stay inside one field instead of splitting it into extra columns.
        const string csv = "name,total_packs,total_weight,total_value,items,packed,packed_time,operator,scale_barcode\n" +
                           "Total,4,1.807 kg,£22.31,\"2 × Lamb Leg Steaks, Chicken Breast Fillets, Mature Cheddar\",26/10/2026,10:41,Staff 1,0299992022316";
        var doc = Doc("Add-up total 58×40", WeighCategory, 58, 40, csv);
        // The TOTAL banner spans X 2 to 22 and Y 1.2 to 8.2, leaving the rest of the top row for
        // the money total.
        doc.Elements.Add(new TextElement
        {
            Name = "Total banner", Text = "TOTAL", X = 2, Y = 1.2, W = 20, H = 7,
            FontSizePt = 14, Bold = true,
            BackgroundColor = "#000000", TextColor = "#FFFFFF", Align = TextAlign.Center,
            VAlign = VerticalAlign.Middle, BackgroundRadiusMm = 1,
        });
        doc.Elements.Add(T("Total value", "{total_value}", 24, 0.5, 32, 9, 22, true, TextAlign.Right, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Packs and weight", "{total_packs} packs · {total_weight}", 2, 10, 54, 5, 10, true, TextAlign.Left, TextFit.ShrinkToFit));
        // The item list gets the smallest type (6.5 pt) with WrapAndShrink, because a combined
        // total can name many packs.
        doc.Elements.Add(T("Items", "{items}", 2, 15, 54, 7, 6.5, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Packed", "{packed} {packed_time} · {operator}", 2, 22.5, 54, 4, 6.5, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(Show(B("{scale_barcode}", Symbology.EAN13, 9, 27, 40, 12.5, 2, true), "scale_barcode"));
        return doc;
    }

    /// <summary>Butcher beef traceability block ({trace_text} multi-line: Ref / Origin / Slaughtered in / Cut in) on a 58 × 80 mm label.</summary>
    public static LabelDocument BeefTraceability()
    {
        // trace_text is a quoted CSV field with embedded line breaks, so one value carries four
        // lines (Ref, Origin, Slaughtered in, Cut in). It is printed by the WrapAndShrink text at
        // 223.
        const string csv = "name,net_weight,price_per_kg,total_price,trace_text,date_label,date_mark,packed,batch,pack_no,storage,scale_barcode\n" +
                           "Sirloin Steak,412 g,£28.00/kg,£11.54,\"Ref: SF-2643\nOrigin: UK\nSlaughtered in: UK 1234\nCut in: UK 5678\",Use by,31/10/2026,26/10/2026,261026-1301,000125,Keep refrigerated below 5°C,0213014011546";
        var doc = Doc("Beef traceability 58×80", WeighCategory, 58, 80, csv);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.5, 54, 8, 13, true, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(Line(2, 10, 54, 0.3));
        doc.Elements.Add(T("Weight caption", "Net weight", 2, 11, 17, 3.5, 6, false, TextAlign.Left, TextFit.ShrinkToFit));
        // The price-per-kg and total captions and values are all tied to total_price, so the price
        // columns appear or drop out together. The net weight and its caption are not tied to any
        // field.
        doc.Elements.Add(Show(T("Price/kg caption", "Price per kg", 20, 11, 17, 3.5, 6, false, TextAlign.Center, TextFit.ShrinkToFit), "total_price"));
        doc.Elements.Add(Show(T("Total caption", "Price", 38, 11, 18, 3.5, 6, false, TextAlign.Right, TextFit.ShrinkToFit), "total_price"));
        doc.Elements.Add(T("Net weight", "{net_weight}", 2, 14.5, 18, 7, 12, true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(Show(T("Price per kg", "{price_per_kg}", 20, 14.5, 17, 7, 9, false, TextAlign.Center, TextFit.ShrinkToFit), "total_price"));
        doc.Elements.Add(Show(T("Total price", "{total_price}", 36, 13.5, 20, 9, 18, true, TextAlign.Right, TextFit.ShrinkToFit), "total_price"));
        doc.Elements.Add(Line(2, 23.5, 54, 0.3));
        doc.Elements.Add(T("Beef traceability", "{trace_text}", 2, 24.5, 54, 17, 8, false, TextAlign.Left, TextFit.WrapAndShrink));
        // The date banner depends on date_mark, not on date_label, and combines both into one line
        // such as "Use by: 31/10/2026". At Y 42.5 with H 6.5, it ends at Y 49, just above the
        // storage line at 49.5.
        doc.Elements.Add(new TextElement
        {
            Name = "Use by", Text = "{date_label}: {date_mark}", PrintIfField = "date_mark",
            X = 2, Y = 42.5, W = 54, H = 6.5, FontSizePt = 11, Bold = true,
            BackgroundColor = "#000000", TextColor = "#FFFFFF", Align = TextAlign.Center,
            VAlign = VerticalAlign.Middle, BackgroundRadiusMm = 1,
        });
        doc.Elements.Add(T("Storage", "{storage}", 2, 49.5, 54, 3.5, 6, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Packed / batch", "Packed {packed}  Batch {batch}  No. {pack_no}", 2, 53, 54, 3.5, 6, false, TextAlign.Left, TextFit.ShrinkToFit));
        // The barcode is tied to scale_barcode, like the barcodes on the other two weighing labels
        // in this file.
        doc.Elements.Add(Show(B("{scale_barcode}", Symbology.EAN13, 6, 58, 46, 20, 2, true), "scale_barcode"));
        return doc;
    }
}
