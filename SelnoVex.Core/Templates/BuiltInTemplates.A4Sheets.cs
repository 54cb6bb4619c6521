/*
 * Each public method builds and returns a new LabelDocument for one sticker sheet. The Sheet shell
 * fixes the label size, stock, resolution and print target, and the A4 helper supplies the page
 * size, grid and margins. The method then appends elements positioned in millimetres inside one
 * label. The grid is set by margins plus pitch, where pitch is label size plus the gap to the next
 * label, so changing a label dimension means rechecking pitch and margins too. Text and barcode
 * contents use brace placeholders naming data columns, such as title and year in the spine sheet's
 * inline sample. A4Forty builds its stock and layout inline rather than through Sheet.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates;

/// <summary>
/// Built-in A4 label templates.
/// </summary>
public static partial class BuiltInTemplates
{
    /// <summary>
    /// Four columns at 48.3 mm pitch leave 2.6 mm between 45.7 mm stickers: 9.75 + 3 × 48.3 + 45.7
    /// = 200.35 mm, so the right edge sits 9.65 mm in from the 210 mm page. Rows touch, because the
    /// vertical pitch equals the 25.4 mm height: 21.5 + 10 × 25.4 = 275.5 mm, which leaves 21.5 mm
    /// at the bottom as at the top.
    /// </summary>
    public static LabelDocument A4Forty()
    {
        // 4 columns × 10 rows of 45.7 × 25.4 mm. Pitch 48.3 × 25.4.
        var doc = Doc("A4 price stickers (40-up)", "Sheets", 45.7, 25.4, Groceries);
        doc.Stock = new LabelStock { WidthMm = 45.7, HeightMm = 25.4, GapMm = 0, CornerRadiusMm = 1.5 };
        // This layout is set directly rather than through A4, so page width and height are not
        // assigned here.
        doc.Sheet = new SheetLayout
        {
            Columns = 4, Rows = 10,
            TopMarginMm = 21.5, LeftMarginMm = 9.75,
            HorizontalPitchMm = 48.3, VerticalPitchMm = 25.4
        };
        doc.Dpi = 300;
        doc.Target = PrintTarget.A4Sheet;

        // Name spans 1.5 to 44.2 mm, leaving 1.5 mm at each side of the sticker, and ShrinkToFit
        // keeps long names inside its 4.5 mm band.
        doc.Elements.Add(T(name: "Name", text: "{name}", x: 1.5, y: 1.0, w: 42.7, h: 4.5,
            pt: 7, bold: true, fit: TextFit.ShrinkToFit));
        // Price takes the right half, 22 to 44 mm, and Size the left, 1.5 to 21.5 mm, so both
        // share the band under the name without overlapping.
        doc.Elements.Add(T(name: "Price", text: "{price|pence}", x: 22, y: 5.5, w: 22, h: 8,
            pt: 16, bold: true, align: TextAlign.Right, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T(name: "Size", text: "{size}", x: 1.5, y: 6, w: 20, h: 4,
            pt: 6, fit: TextFit.ShrinkToFit));
        // The next line casts the last element to BarcodeElement to set its text size to 5 pt, so
        // this barcode must stay the last element added before that cast; any other element type
        // there would throw InvalidCastException. Its bottom at 24.5 mm sits 0.9 mm above the
        // sticker edge.
        doc.Elements.Add(B(data: "{barcode}", Symbology.EAN13, x: 1.5, y: 14,
            w: 30, h: 10.5, module: 1, text: true));
        ((BarcodeElement)doc.Elements[^1]).TextSizePt = 5;

        return doc;
    }

    // A4 page, 210 × 297 mm.
    static SheetLayout A4(int cols, int rows, double top, double left, double hp, double vp) =>
        new()
        {
            PageWidthMm = 210, PageHeightMm = 297,
            Columns = cols, Rows = rows,
            TopMarginMm = top, LeftMarginMm = left,
            HorizontalPitchMm = hp, VerticalPitchMm = vp
        };

    // US Letter page, 215.9 × 279.4 mm.
    static SheetLayout Letter(int cols, int rows, double top, double left, double hp, double vp) =>
        new()
        {
            PageWidthMm = 215.9, PageHeightMm = 279.4,
            Columns = cols, Rows = rows,
            TopMarginMm = top, LeftMarginMm = left,
            HorizontalPitchMm = hp, VerticalPitchMm = vp
        };

    // Builds the full-sheet document shell every template below shares.
    static LabelDocument Sheet(string name, double w, double h, string data,
        SheetLayout layout, double radius = 2)
    {
        // The stock takes the same width and height as the label with no gap; the corner radius is
        // 2 mm unless a template passes its own.
        LabelDocument doc = Doc(name, "Sheets", w, h, data);
        doc.Stock = new LabelStock { WidthMm = w, HeightMm = h, GapMm = 0, CornerRadiusMm = radius };
        doc.Sheet = layout;
        doc.Dpi = 300;
        doc.Target = PrintTarget.A4Sheet;
        return doc;
    }

    /// <summary>
    /// 4.67 + 101.6 + 99.1 = 205.37 mm across, with 2.5 mm between columns; 12.9 + 8 × 33.9 = 284.1
    /// mm down, leaving 12.9 mm at the bottom as at the top.
    /// </summary>
    public static LabelDocument A4Address16()
    {
        // 2 × 8 × 99.1 × 33.9
        var doc = Sheet("A4 address labels (16-up)", 99.1, 33.9, Addresses,
            A4(2, 8, 12.9, 4.67, 101.6, 33.9), radius: 2);
        doc.Elements.Add(T("Name", "{name}", 3, 2, 93, 7, 12, bold: true, fit: TextFit.ShrinkToFit));
        // The address band runs from 9 to 24 mm and WrapAndShrink lets several lines fit there;
        // the postcode then starts at 25 and ends at 32 of the 33.9 mm height.
        doc.Elements.Add(T("Address", "{address}", 3, 9, 93, 15, 9, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Postcode", "{postcode|upper}", 3, 25, 93, 7, 11, bold: true, fit: TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>
    /// 7.21 + 2 × 66.04 + 63.5 = 202.79 mm, so the right margin matches the 7.21 mm left one, with
    /// 2.54 mm between columns.
    /// </summary>
    public static LabelDocument A4Return24()
    {
        // Sticker size for printing the same return address repeatedly on
        // envelopes/letters. 3 × 8 × 63.5 × 33.9.
        var doc = Sheet("A4 return address (24-up)", 63.5, 33.9, "",
            A4(3, 8, 12.9, 7.21, 66.04, 33.9), radius: 2);
        doc.Elements.Add(T("From", "If undelivered please return to:", 3, 2, 57.5, 4, 6, fit: TextFit.ShrinkToFit));
        // The address text is a fixed value rather than a braced field, so every sticker on the
        // sheet prints the same.
        doc.Elements.Add(T("Address", ReturnAddress, 3, 6.5, 57.5, 19, 10, bold: true, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Web", "northgatebakery.example", 3, 27, 57.5, 5, 7, fit: TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>
    /// Nine rows of 29.6 mm starting at 15.3 end at 281.7 mm, leaving 15.3 mm at the bottom.
    /// </summary>
    public static LabelDocument A4Freezer27()
    {
        var doc = Sheet("A4 freezer / name labels (27-up)", 63.5, 29.6, Freezer,
            A4(3, 9, 15.3, 7.21, 66.04, 29.6), radius: 2);
        doc.Elements.Add(T("Item", "{item}", 3, 2, 57.5, 9, 13, bold: true, fit: TextFit.ShrinkToFit));
        // Both dates come from the same today token; the +3m offset in the next line sits beside
        // the printed "3 months" wording, so changing one means changing the other.
        doc.Elements.Add(T("Frozen", "Frozen: {today|dd/MM/yy}", 3, 12, 57.5, 5, 8, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Use within", "Use within 3 months: {today+3m|dd/MM/yy}", 3, 17.5, 57.5, 5, 8,
            bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Qty", "Qty: {qty}", 3, 23, 57.5, 5, 7, fit: TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>
    /// Six rows of 46.6 mm from 8.7 end at 288.3 mm, leaving 8.7 mm below.
    /// </summary>
    public static LabelDocument A4Tag18()
    {
        var doc = Sheet("A4 price tags (18-up)", 63.5, 46.6, Groceries,
            A4(3, 6, 8.7, 7.21, 66.04, 46.6), radius: 2);
        doc.Elements.Add(T("Name", "{name}", 3, 2, 57.5, 7, 11, bold: true, fit: TextFit.ShrinkToFit));
        // Price and barcode share the left column, 3 to 38 mm, while the offer badge and size
        // share the right column, 40 to 60.5 mm.
        doc.Elements.Add(T("Price", "{price|pence}", 3, 10, 35, 14, 24, bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 3, 26, 35, 18, module: 2, text: true));
        // Built directly to set colours, background radius and PrintIfField, which names the same
        // offer field that the text draws on.
        doc.Elements.Add(new TextElement
        {
            Name = "Offer", Text = "{offer}", X = 40, Y = 10, W = 20.5, H = 14,
            FontSizePt = 9, Bold = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
            Fit = TextFit.WrapAndShrink, BackgroundColor = "#E65100", TextColor = "#FFFFFF",
            BackgroundRadiusMm = 2, PrintIfField = "offer"
        });
        doc.Elements.Add(T("Size", "{size}", 40, 27, 20.5, 6, 8, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>
    /// Four 72 mm rows from 4.5 end at 292.5 mm, leaving 4.5 mm at the bottom.
    /// </summary>
    public static LabelDocument A4Jar12()
    {
        var doc = Sheet("A4 jar labels (12-up)", 63.5, 72, Jars,
            A4(3, 4, 4.5, 7.21, 66.04, 72), radius: 2);
        // The border is inset 2 mm on every side, ending at 61.5 of 63.5 and 70 of 72 mm. It is
        // added first, so it comes before the texts in the element list.
        doc.Elements.Add(Box(2, 2, 59.5, 68, t: 0.5, r: 3));
        doc.Elements.Add(T("Flavour", "{flavour}", 5, 8, 53.5, 18, 16, bold: true,
            align: TextAlign.Center, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Made by", "{made_by}", 5, 27, 53.5, 6, 8, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        // The divider runs from 15 to 48.5 mm, leaving 15 mm on each side so it sits centred under
        // the centred text.
        doc.Elements.Add(Line(15, 35, 33.5, t: 0.3));
        doc.Elements.Add(T("Weight", "{weight}", 5, 38, 53.5, 7, 11, bold: true,
            align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Best before", "Best before {today+6m|MM/yyyy}", 5, 47, 53.5, 6, 9,
            align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Business", "Northgate Bakery · Sampletown", 5, 58, 53.5, 7, 6,
            align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>
    /// Five rows of 57 mm from 6 end at 291 mm, leaving 6 mm below.
    /// </summary>
    public static LabelDocument A4Info10()
    {
        var doc = Sheet("A4 product info (10-up)", 99.1, 57, Info,
            A4(2, 5, 6, 4.67, 101.6, 57), radius: 2);
        doc.Elements.Add(T("Name", "{name}", 4, 3, 91, 8, 14, bold: true, fit: TextFit.ShrinkToFit));
        // Description stops at 64 mm to leave room for the 27 mm square QR at 68 to 95; the
        // caption at 66 to 97 starts at 41, below the QR's 39 mm bottom.
        doc.Elements.Add(T("Description", "{description}", 4, 12, 60, 30, 9, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(new BarcodeElement
        {
            Name = "QR", Data = "{url}", Symbology = Symbology.QRCode,
            X = 68, Y = 12, W = 27, H = 27, ShowText = false
        });
        doc.Elements.Add(T("Price", "{price|money}", 4, 44, 60, 10, 20, bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Scan", "Scan for details", 66, 41, 31, 4, 6, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>
    /// Four rows of 67.7 mm from 13.1 end at 283.9 mm, leaving 13.1 mm below.
    /// </summary>
    public static LabelDocument A4Parcel8()
    {
        var doc = Sheet("A4 parcel labels (8-up)", 99.1, 67.7, Parcels,
            A4(2, 4, 13.1, 4.67, 101.6, 67.7), radius: 2);
        doc.Elements.Add(T("From", "From: Northgate Bakery Ltd, 1 Example Road, Sampletown AB1 2CD",
            3, 2, 93, 4, 6, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(Line(3, 7, 93, t: 0.3));
        doc.Elements.Add(T("To", "TO", 3, 9, 20, 4, 7, bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Name", "{to_name}", 3, 13, 93, 8, 14, bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Address", "{to_address}", 3, 22, 93, 22, 11, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Postcode", "{to_postcode|upper}", 3, 44.5, 93, 10, 20, bold: true, fit: TextFit.ShrinkToFit));
        // The tracking barcode spans 56 to 66.5 mm, 1.2 mm above the bottom edge.
        doc.Elements.Add(B("{tracking}", Symbology.Code128, 3, 56, 93, 10.5, module: 2, text: false));
        return doc;
    }

    /// <summary>
    /// Three rows of 93.1 mm from 8.85 end at 288.15 mm, leaving 8.85 mm below.
    /// </summary>
    public static LabelDocument A4Food6()
    {
        // 2 × 3 × 99.1 × 93.1 — the prepacked-food proportions.
        var doc = Sheet("A4 food labels (6-up)", 99.1, 93.1, Prepacked,
            A4(2, 3, 8.85, 4.67, 101.6, 93.1), radius: 2);

        // Name (4 to 68 mm) and the right-aligned net quantity (70 to 95 mm) share the top row,
        // above the divider at 12 mm.
        doc.Elements.Add(T("Product name", "{name}", 4, 3, 64, 8, 14, bold: true,
            fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Net quantity", "{net_qty}", 70, 3, 25, 8, 14, bold: true,
            align: TextAlign.Right, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(Line(4, 12, 91, t: 0.3));
        doc.Elements.Add(T("Ingredients", "INGREDIENTS: {ingredients}", 4, 14, 91, 30, 8,
            fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Allergen note", "For allergens, see ingredients in **bold**.",
            4, 44.5, 91, 4, 6, fit: TextFit.ShrinkToFit));

        // Nutrition: declaration block per 100 g in a bordered box.
        doc.Elements.Add(Box(3, 49, 57, 28, t: 0.3));
        // This text box, 4 to 59 by 50 to 76 mm, sits 1 mm inside the bordered box at 3 to 60 by
        // 49 to 77 mm. The embedded newlines put each nutrient on its own line.
        doc.Elements.Add(T("Nutrition", "NUTRITION per 100g\n" +
            "Energy {energy}\n" +
            "Fat {fat} (saturates {saturates})\n" +
            "Carbohydrate {carbs} (sugars {sugars})\n" +
            "Protein {protein}\n" +
            "Salt {salt}",
            4, 50, 55, 26, 6.5, fit: TextFit.WrapAndShrink));

        // Storage fills 62 to 95 by 50 to 68 mm, and the use-by badge below it spans 69 to 77,
        // ending level with the nutrition box.
        doc.Elements.Add(T("Storage", "{storage}", 62, 50, 33, 18, 6.5,
            fit: TextFit.WrapAndShrink));
        doc.Elements.Add(new TextElement
        {
            Name = "Use by", Text = "USE BY {today+3|dd/MM/yy}",
            X = 62, Y = 69, W = 33, H = 8, FontSizePt = 9, Bold = true,
            BackgroundColor = "#C62828", TextColor = "#FFFFFF", BackgroundRadiusMm = 1.5,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle
        });
        doc.Elements.Add(T("Business", "{business}", 4, 80, 91, 10, 6.5, fit: TextFit.WrapAndShrink));

        return doc;
    }

    /// <summary>
    /// Two 139 mm rows from 9.5 end at 287.5 mm, leaving 9.5 mm below.
    /// </summary>
    public static LabelDocument A4Ship4()
    {
        // 2 × 2 × 99.1 × 139, with the postcode in 34 pt.
        var doc = Sheet("A4 shipping labels (4-up)", 99.1, 139, Parcels,
            A4(2, 2, 9.5, 4.67, 101.6, 139), radius: 2);
        doc.Elements.Add(T("To", "DELIVER TO", 4, 4, 40, 5, 9, bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Name", "{to_name}", 4, 10, 91, 10, 18, bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Address", "{to_address}", 4, 21, 91, 22, 13, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Postcode", "{to_postcode|upper}", 4, 44, 91, 16, 34,
            bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(Line(4, 63, 91, t: 0.6));
        // The barcode runs from 6 to 93 mm across and from 67 to 102 mm down, inside the 4 to 95
        // mm text column.
        doc.Elements.Add(B("{tracking}", Symbology.Code128, 6, 67, 87, 35,
            module: 3, text: true));
        doc.Elements.Add(T("Date", "Sent {today|dd/MM/yyyy}", 4, 108, 91, 6, 9, fit: TextFit.ShrinkToFit));
        // From line ends at 134 mm of the 139 mm height.
        doc.Elements.Add(T("From", "From: Northgate Bakery Ltd, 1 Example Road, Sampletown AB1 2CD",
            4, 128, 91, 6, 7, fit: TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>
    /// One 200 mm column from 5 ends at 205, leaving 5 mm at the right; 28.5 + 4 × 60 = 268.5 mm,
    /// leaving 28.5 mm below.
    /// </summary>
    public static LabelDocument A4Strip4()
    {
        // 1 × 4 × 200 × 60 shelf strips.
        var doc = Sheet("A4 shelf strips (4-up)", 200, 60, Groceries,
            A4(1, 4, 28.5, 5, 200, 60), radius: 2);
        doc.Elements.Add(T("Product name", "{name}", 4, 4, 120, 12, 22, bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Size", "{size}", 4, 17, 60, 8, 12, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Unit price", "{unitprice:price,unit_qty,unit|money} per {unitname:unit}",
            4, 26, 80, 7, 10, fit: TextFit.ShrinkToFit));
        // Price fills 120 to 196 by 4 to 36 mm, with the offer badge beneath at 40 to 55. The
        // barcode keeps to the left at 4 to 64 by 35 to 57.
        doc.Elements.Add(T("Price", "{price|pence}", 120, 4, 76, 32, 60, bold: true,
            align: TextAlign.Right, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 4, 35, 60, 22, module: 2, text: true));
        doc.Elements.Add(new TextElement
        {
            Name = "Offer badge", Text = "{offer}", X = 130, Y = 40, W = 66, H = 15,
            FontSizePt = 16, Bold = true, BackgroundColor = "#E65100", TextColor = "#FFFFFF",
            BackgroundRadiusMm = 3, Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
            PrintIfField = "offer"
        });
        return doc;
    }

    /// <summary>
    /// 5.2 + 199.6 = 204.8 mm across and 5 + 2 × 143.5 = 292 mm down.
    /// </summary>
    public static LabelDocument A4Ship2()
    {
        // 1 × 2 × 199.6 × 143.5. Tracking goes in a QR as well as a Code 128.
        var doc = Sheet("A4 shipping half-sheet (2-up)", 199.6, 143.5, Parcels,
            A4(1, 2, 5, 5.2, 199.6, 143.5), radius: 2);
        doc.Elements.Add(T("To", "DELIVER TO", 8, 3, 60, 5, 10, bold: true, fit: TextFit.ShrinkToFit));
        // Name, address and postcode stop at 133 mm, clear of the QR that starts at 140.
        doc.Elements.Add(T("Name", "{to_name}", 8, 9, 125, 14, 28, bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Address", "{to_address}", 8, 24, 125, 34, 18, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Postcode", "{to_postcode|upper}", 8, 60, 125, 22, 48,
            bold: true, fit: TextFit.ShrinkToFit));
        // The QR and the Code 128 below both carry the tracking field; the QR spans 140 to 192 by
        // 8 to 60 mm.
        doc.Elements.Add(new BarcodeElement
        {
            Name = "QR", Data = "{tracking}", Symbology = Symbology.QRCode,
            X = 140, Y = 8, W = 52, H = 52, ShowText = false
        });
        doc.Elements.Add(T("Tracking text", "{tracking}", 138, 62, 56, 6, 10,
            bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(Line(8, 88, 184, t: 0.6));
        doc.Elements.Add(T("From", "From: Northgate Bakery Ltd, 1 Example Road, Sampletown AB1 2CD · " +
            "Sent {today|dd/MM/yyyy}", 8, 91, 184, 8, 10, fit: TextFit.ShrinkToFit));
        // The barcode runs from 102 to 138 mm within the 143.5 mm height.
        doc.Elements.Add(B("{tracking}", Symbology.Code128, 8, 102, 184, 36,
            module: 4, text: true));
        return doc;
    }

    /// <summary>
    /// 4 + 289.1 = 293.1 mm, leaving 3.9 mm at the bottom.
    /// </summary>
    public static LabelDocument A4Poster1()
    {
        var doc = Sheet("A4 full-sheet offer sticker (1-up)", 199.6, 289.1, Groceries,
            A4(1, 1, 4.0, 5.2, 199.6, 289.1), radius: 2);

        // At X 0 with width 199.6, the banner spans the whole label width, 40 mm deep.
        doc.Elements.Add(new TextElement
        {
            Name = "Banner", Text = "SPECIAL OFFER", X = 0, Y = 0, W = 199.6, H = 40,
            FontSizePt = 54, Bold = true, BackgroundColor = "#C62828", TextColor = "#FFFFFF",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle
        });
        // 10 + 179.6 + 10 = 199.6, so each centred text keeps a 10 mm margin on both sides.
        doc.Elements.Add(T("Name", "{name} {size}", 10, 48, 179.6, 30, 40, bold: true,
            align: TextAlign.Center, fit: TextFit.WrapAndShrink));
        // Built with T and then adjusted, so PrintIfField and colour are set before it is added.
        var offer = T("Offer", "{offer}", 10, 82, 179.6, 60, 90, bold: true,
            align: TextAlign.Center, fit: TextFit.ShrinkToFit);
        offer.PrintIfField = "offer";
        offer.TextColor = "#C62828";
        doc.Elements.Add(offer);
        doc.Elements.Add(T("Price", "Now only {price|money}", 10, 146, 179.6, 40, 54,
            bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        // PrintIfField names the same was_price field the text draws on.
        var was = T("Was", "Was {was_price|money}", 10, 190, 179.6, 20, 28,
            align: TextAlign.Center, fit: TextFit.ShrinkToFit);
        was.Strikethrough = true;
        was.PrintIfField = "was_price";
        doc.Elements.Add(was);
        doc.Elements.Add(T("Ends", "Offer ends {today+7|dddd dd MMMM}", 10, 216,
            179.6, 12, 18, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        // 60 + 80 = 140, leaving 60 mm on the left and 59.6 mm on the right.
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 60, 240, 80, 40, module: 3, text: true));
        return doc;
    }

    /// <summary>
    /// 32.5 + 145 = 177.5 mm, leaving 32.5 mm at the right; 12.5 + 16 × 17 = 284.5 mm, leaving 12.5
    /// mm below.
    /// </summary>
    public static LabelDocument A4Spine16()
    {
        // 1 × 16 × 145 × 17 file spine labels.
        var doc = Sheet("A4 file spine labels (16-up)", 145, 17,
            "title,year\nInvoices,2026\nBank statements,2026\nPayroll,2026\nSupplier contracts,2025",
            A4(1, 16, 12.5, 32.5, 145, 17), radius: 1);
        // The header row of the inline data names title and year, matching these placeholders.
        // Title spans 3 to 113 mm and Year 115 to 142 mm, both ending at 15.5 of 17 mm.
        doc.Elements.Add(T("Title", "{title}", 3, 1.5, 110, 14, 16, bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Year", "{year}", 115, 1.5, 27, 14, 14, bold: true,
            align: TextAlign.Right, fit: TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>
    /// 15.5 + 3 × 46 + 40 = 193.5 mm, leaving 16.5 mm at the right; 17.5 + 5 × 45 + 40 = 282.5 mm,
    /// leaving 14.5 mm below. That gives 6 mm gaps across and 5 mm down, and the 20 mm radius is
    /// half the 40 mm size.
    /// </summary>
    public static LabelDocument A4Round24()
    {
        // 4 × 6 × 40 mm circles on A4.
        var doc = Sheet("A4 round seal stickers (24-up)", 40, 40, "",
            A4(4, 6, 17.5, 15.5, 46, 45), radius: 20);
        // The ring is inset 1.5 mm, running from 1.5 to 38.5 mm each way.
        doc.Elements.Add(new ShapeElement { Name = "Ring", Shape = ShapeKind.Ellipse, X = 1.5, Y = 1.5, W = 37, H = 37, StrokeMm = 0.5 });
        // Each text box is centred with equal side margins (5 to 35, 4 to 36, then 8 to 32 mm) to
        // stay inside the ring.
        doc.Elements.Add(T("Top", "HANDMADE", 5, 9, 30, 6, 10, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Business", "Northgate Bakery", 4, 16, 32, 8, 11, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Date", "{today|MMM yyyy}", 8, 26, 24, 5, 7, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        return doc;
    }
}
