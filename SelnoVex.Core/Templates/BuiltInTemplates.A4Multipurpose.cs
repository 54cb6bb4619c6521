/*
 * Builds the shop's ready-made A4 layouts, each returned as a LabelDocument. Every public method
 * first gets a document from one sheet helper: EdgeSheet, Sheet, SpacedSheet or the private Card.
 * It then appends text, barcode, QR, line and shape elements in order. Text carries {field}
 * placeholders, often with a pipe such as {price|money}, that name columns of the layout's sample
 * data. That data comes from shared values such as UnitPriced or Jars, or from inline text with a
 * header row.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates;
public static partial class BuiltInTemplates
{
    // ===== A4 multipurpose sheets (size = the LABEL) =====

    /// <summary>70 × 42.3 mm — shelf label: name, size, price, unit price,
    /// barcode and member price.</summary>
    public static LabelDocument A4Multi21()
    {
        // The 3 × 7 grid gives the 21 in the name. 3 × 70 = 210 mm by 7 × 42.3 = 296.1 mm covers
        // nearly the whole 210 × 297 mm A4 page. The other EdgeSheet layouts multiply out the same
        // way, all within 12 mm of the page height.
        var d = EdgeSheet("A4 multipurpose 21-up (70 × 42.3)", 70, 42.3, 3, 7, UnitPriced);
        d.Elements.Add(T("Name", "{name}", 4, 3.5, 62, 7, 11, true, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Size", "{size}", 4, 10.5, 40, 4.5, 8, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Price", "{price|money}", 4, 15, 40, 13, 24, true, TextAlign.Left, TextFit.ShrinkToFit));
        // The unit price placeholder names three columns, price, unit_qty and unit, before its
        // money pipe. A second placeholder reads unit again for the word after "per".
        d.Elements.Add(T("Unit price", "{unitprice:price,unit_qty,unit|money} per {unitname:unit}", 4, 28.5, 40, 4.5, 8, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 44, 15, 22, 18));
        // Only receives member_price, the same column this line prints.
        d.Elements.Add(Only(T("Member", "Member price {member_price|money}", 4, 33.5, 62, 4.5, 7.5, true, TextAlign.Left, TextFit.ShrinkToFit), "member_price"));
        return d;
    }

    /// <summary>70 × 29.7 mm — address label: name, address, postcode.</summary>
    public static LabelDocument A4Multi30()
    {
        // 3 × 10 labels of 70 × 29.7 mm fill 210 × 297 mm exactly.
        var d = EdgeSheet("A4 multipurpose 30-up (70 × 29.7)", 70, 29.7, 3, 10, Addresses);
        d.Elements.Add(T("Name", "{name}", 5, 3, 60, 6, 10, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Wrap("Address", "{address}", 5, 9, 60, 11, 8.5, false, TextAlign.Left));
        d.Elements.Add(T("Postcode", "{postcode|upper}", 5, 21, 60, 5.5, 10, true, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>52.5 × 29.7 mm — grocery shelf: name, barcode, price, size.</summary>
    public static LabelDocument A4Multi40()
    {
        // 4 × 10 labels of 52.5 × 29.7 mm fill the page exactly. Price reads the same price column
        // as the 21-up label, but through the pence pipe rather than money.
        var d = EdgeSheet("A4 multipurpose 40-up (52.5 × 29.7)", 52.5, 29.7, 4, 10, Groceries);
        d.Elements.Add(T("Name", "{name}", 4, 2.5, 44.5, 5, 8, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 4, 8, 25, 18, text: true));
        d.Elements.Add(T("Price", "{price|pence}", 30, 9, 18.5, 10, 16, true, TextAlign.Right, TextFit.ShrinkToFit));
        d.Elements.Add(T("Size", "{size}", 30, 20, 18.5, 4.5, 7, false, TextAlign.Right, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>105 × 37.12 mm — box contents: title, contents, quantity and packing date.</summary>
    public static LabelDocument A4Multi16()
    {
        // Two 105 mm columns across, and 8 × 37.12 = 296.96 mm of the 297 mm height.
        var d = EdgeSheet("A4 multipurpose 16-up (105 × 37)", 105, 37.12, 2, 8, BoxContents);
        d.Elements.Add(T("Title", "{title}", 5, 3, 72, 8, 14, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Wrap("Contents", "{contents}", 5, 12, 72, 14, 10, false, TextAlign.Left));
        d.Elements.Add(T("Qty label", "QTY", 80, 4, 20, 5, 8, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Qty", "{qty}", 80, 9, 20, 16, 26, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Date", "Packed {today|dd/MM/yyyy}", 5, 28, 72, 5, 8, false, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>105 × 57 mm — product card: name, description, price, QR.</summary>
    public static LabelDocument A4Multi10()
    {
        // This EdgeSheet call passes no sample data, so the next line sets SampleData directly.
        // Five rows of 57 mm come to 285 mm, 12 mm short of the page.
        var d = EdgeSheet("A4 multipurpose 10-up (105 × 57)", 105, 57, 2, 5);
        // A header plus two rows. The descriptions hold no commas, so each row splits into exactly
        // the four header fields: name, description, price and url.
        d.SampleData = "name,description,price,url\nGaram Masala 100g,Warm blend of coriander and cumin. Ingredients and allergens online.,1.99,shop.example/p/garam-masala\nRose Hand Cream 75ml,Rich hand cream with rose oil. Full ingredients online.,6.50,shop.example/p/hand-cream";
        d.Elements.Add(T("Name", "{name}", 5, 4, 68, 9, 14, true, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(Wrap("Description", "{description}", 5, 14, 68, 22, 9, false, TextAlign.Left));
        d.Elements.Add(T("Price", "{price|money}", 5, 38, 50, 14, 24, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Qr("https://{url}", 76, 4, 24));
        d.Elements.Add(T("Scan", "Scan for details", 74, 29, 28, 5, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>105 × 74 mm — artisan jar label: A7, eight per sheet.</summary>
    public static LabelDocument A4Multi8()
    {
        var d = EdgeSheet("A4 multipurpose 8-up (105 × 74, A7)", 105, 74, 2, 4, Jars);
        d.Elements.Add(T("Flavour", "{flavour}", 6, 6, 93, 13, 20, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Made by", "{made_by}", 6, 20, 93, 6, 10, false, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(Line(20, 28, 65, 0.3));
        // This line has no placeholder, so every jar on the sheet prints the same words.
        d.Elements.Add(Wrap("Ingredients", "Ingredients: see jar · Allergens in BOLD", 8, 31, 89, 14, 9, false, TextAlign.Center));
        d.Elements.Add(T("Weight", "{weight} ℮", 6, 48, 93, 8, 14, true, TextAlign.Center, TextFit.ShrinkToFit));
        // Reads today plus 365 under a month-and-year pattern. The box label's Packed line reads
        // today with no offset and a day/month/year pattern.
        d.Elements.Add(T("Best before", "Best before {today+365|MMM yyyy}", 6, 58, 93, 7, 10, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>105 × 148 mm — parcel label: A6, four per sheet, barcode + QR tracking.</summary>
    public static LabelDocument A4Multi4()
    {
        // DELIVER TO is fixed text, while the name, address and postcode come from the to_
        // columns.
        var d = EdgeSheet("A4 multipurpose 4-up (105 × 148, A6)", 105, 148, 2, 2, Parcels);
        d.Elements.Add(T("To title", "DELIVER TO", 6, 6, 93, 6, 10, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{to_name}", 6, 13, 93, 12, 20, true, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(Wrap("Address", "{to_address}", 6, 27, 93, 24, 14, false, TextAlign.Left));
        d.Elements.Add(T("Postcode", "{to_postcode|upper}", 6, 52, 93, 16, 30, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Line(6, 72, 93, 0.5));
        // Set up inline with ModuleDots and FitWidth, which none of the B calls pass, and with
        // Code128 where the other barcodes use EAN13. X = 6 and W = 93 end it at 99 mm, leaving 6
        // mm on each side of the 105 mm label.
        d.Elements.Add(new BarcodeElement { Name = "Tracking", Data = "{tracking}", Symbology = Symbology.Code128, X = 6, Y = 76, W = 93, H = 30, ModuleDots = 2, ShowText = true, FitWidth = true });
        // ReturnAddress is folded onto one line: each newline becomes a comma and a space, so a
        // two-line value "A\nB" prints as "From: A, B".
        d.Elements.Add(Wrap("From", "From: " + ReturnAddress.Replace("\n", ", "), 6, 112, 62, 18, 8, false, TextAlign.Left));
        // Uses the same {tracking} placeholder as the barcode above, so both carry one tracking
        // value per row.
        d.Elements.Add(Qr("{tracking}", 72, 118, 26));
        return d;
    }

    /// <summary>210 × 148 mm — A5 poster: two per sheet.</summary>
    public static LabelDocument A4Multi2()
    {
        // Two 148 mm posters use 296 mm of the page height. A5Posters uses 148.5 mm and fills all
        // 297.
        var d = EdgeSheet("A4 multipurpose 2-up (210 × 148, A5)", 210, 148, 1, 2, Posters);
        // Built inline to set its #C62828 background, white text and 3 mm corner radius. X = 10
        // with W = 190 leaves 10 mm on each side of the 210 mm width.
        d.Elements.Add(new TextElement { Name = "Headline", Text = "{headline}", X = 10, Y = 10, W = 190, H = 26, FontSizePt = 48, Bold = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle, Fit = TextFit.ShrinkToFit, BackgroundColor = "#C62828", TextColor = "#FFFFFF", BackgroundRadiusMm = 3 });
        d.Elements.Add(T("Name", "{name}", 10, 42, 190, 22, 36, true, TextAlign.Center, TextFit.WrapAndShrink));
        // Price and Was each pass their own column to Only. Headline, Name and Dates are added
        // without it.
        d.Elements.Add(Only(T("Price", "{price|money}", 10, 66, 190, 46, 110, true, TextAlign.Center, TextFit.ShrinkToFit), "price"));
        d.Elements.Add(Only(T("Was", "Was {was|money}", 10, 112, 190, 12, 22, false, TextAlign.Center, TextFit.ShrinkToFit), "was"));
        d.Elements.Add(T("Dates", "{dates}", 10, 126, 190, 12, 18, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    // ===== Sticker Printer A4: Address Labels (3 × 11, 64 × 24.3) =====
    public static LabelDocument A4Labels33()
    {
        // The sticker layouts pass the label size to Sheet and six grid values through A4. Their
        // fifth A4 value is a little above the label width: 66 for 64, 102 for 100, 48.3 for 45.7.
        var d = Sheet("A4 labels 33-up (64 × 24.3)", 64, 24.3, Addresses,
            A4(3, 11, 14.85, 7, 66, 24.3), 2);
        d.Elements.Add(T("Name", "{name}", 2.5, 1.5, 59, 5.5, 9, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Wrap("Address", "{address}", 2.5, 7, 59, 10, 7.5, false, TextAlign.Left));
        d.Elements.Add(T("Postcode", "{postcode|upper}", 2.5, 17.5, 59, 5, 9, true, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }

    // ===== Sticker Printer A4: Box Contents (2 × 9, 100 × 30) =====
    public static LabelDocument A4Labels18()
    {
        var d = Sheet("A4 labels 18-up (100 × 30)", 100, 30, BoxContents,
            A4(2, 9, 13.5, 4, 102, 30), 2);
        d.Elements.Add(T("Title", "{title}", 3, 2, 75, 8, 13, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Wrap("Contents", "{contents}", 3, 11, 75, 12, 9, false, TextAlign.Left));
        d.Elements.Add(T("Qty", "{qty}", 80, 4, 17, 14, 22, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Qty label", "QTY", 80, 18.5, 17, 5, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    // ===== Sticker Printer A4: Small Barcode (4 × 12, 45.7 × 21.2) =====
    public static LabelDocument A4Labels48()
    {
        var d = Sheet("A4 labels 48-up (45.7 × 21.2)", 45.7, 21.2, Groceries,
            A4(4, 12, 21.3, 9.75, 48.3, 21.2), 2);
        d.Elements.Add(T("Name", "{name}", 1.5, 1, 42.7, 4.5, 7, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 1.5, 6, 24, 14, text: true));
        d.Elements.Add(T("Price", "{price|pence}", 26, 7, 18.2, 9, 14, true, TextAlign.Right, TextFit.ShrinkToFit));
        return d;
    }

    // ===== Sticker Printer A4: Mini Barcode (4 × 21, 46 × 11.1) =====
    public static LabelDocument A4Labels84()
    {
        // Inline sample data: a code,text header and three rows, none of whose text holds a comma.
        var d = Sheet("A4 labels 84-up (46 × 11.1)", 46, 11.1, "code,text\nPF-00012,Till 1 power\nPF-00013,Router — do not unplug\nPF-00014,Card terminal",
            A4(4, 21, 31.95, 8.5, 49, 11.1), 1);
        d.Elements.Add(T("Code", "{code}", 1.5, 0.8, 15, 9.5, 8, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Text", "{text}", 17, 0.8, 27.5, 9.5, 7, false, TextAlign.Left, TextFit.WrapAndShrink));
        return d;
    }

    // ===== Sticker Printer A4: Tab Barcode (7 × 27, 25.4 × 10) =====
    public static LabelDocument A4Labels189()
    {
        var d = Sheet("A4 labels 189-up (25.4 × 10)", 25.4, 10, "price\n0.99\n1.50\n2.49",
            A4(7, 27, 13.5, 8.48, 27.94, 10), 1);
        d.Elements.Add(T("Price", "{price|pence}", 0.8, 0.8, 23.8, 8.4, 12, true, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    // ===== Sticker Printer A4: Jar Label (3 × 5, 51 × 51) =====
    public static LabelDocument A4Round15()
    {
        // 3 × 5 rounds give 15. The final 25.5 is half the 51 mm diameter, as 12.5 is for the 25
        // mm dots below.
        var d = SpacedSheet("A4 round labels 15-up (Ø 51 mm)", 51, 51, 3, 5, Jars, 25.5);
        // The ring starts 2 mm in and is 47 mm across, so 2 + 47 + 2 = 51 keeps it centred on the
        // round label.
        d.Elements.Add(new ShapeElement { Name = "Ring", Shape = ShapeKind.Ellipse, X = 2, Y = 2, W = 47, H = 47, StrokeMm = 0.6 });
        d.Elements.Add(T("Flavour", "{flavour}", 7, 14, 37, 12, 13, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Weight", "{weight}", 10, 27, 31, 6, 10, false, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Best before", "BB {today+365|MMM yyyy}", 9, 34, 33, 5, 7.5, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    // ===== Sticker Printer A4: Large Dot (7 × 10, 25 × 25) =====
    public static LabelDocument A4Round70()
    {
        // 7 × 10 = 70 dots, fed by the same three-row price text as the 189-up tabs.
        var d = SpacedSheet("A4 round price dots 70-up (Ø 25 mm)", 25, 25, 7, 10, "price\n0.99\n1.50\n2.49", 12.5);
        d.Elements.Add(T("Price", "{price|pence}", 2.5, 6, 20, 13, 13, true, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    // ===== Offer signage =====
    private static LabelDocument Card(string name, double w, double h, int cols, int rows,
        string data) => Sheet(name, w, h, data, A4(cols, rows, 0, 0, w, h), 0);

    /// <summary>210 × 297 mm — A4 offer poster: one per sheet.</summary>
    public static LabelDocument A4OfferPoster()
    {
        // Card hands its width and height to Sheet twice: once as the label size, and once as the
        // last two A4 values after cols, rows and two zeros, with 0 as Sheet's final value. Every
        // Card grid fills the page: this 1 × 1 is 210 × 297, 2 × 148.5 = 297 for A5, 4 × 74.25 =
        // 297 for A7 and 3 × 99 = 297 for the strips.
        var d = Card("A4 offer poster", 210, 297, 1, 1, Posters);
        // Spans 12 to 198 mm across and 12 to 52 mm down, with a 4 mm corner radius.
        d.Elements.Add(new TextElement { Name = "Headline", Text = "{headline}", X = 12, Y = 12, W = 186, H = 40, FontSizePt = 60, Bold = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle, Fit = TextFit.ShrinkToFit, BackgroundColor = "#C62828", TextColor = "#FFFFFF", BackgroundRadiusMm = 4 });
        d.Elements.Add(T("Name", "{name}", 12, 62, 186, 50, 54, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(Only(T("Price", "{price|money}", 12, 118, 186, 90, 180, true, TextAlign.Center, TextFit.ShrinkToFit), "price"));
        d.Elements.Add(Only(T("Was", "Was {was|money}", 12, 212, 186, 22, 36, false, TextAlign.Center, TextFit.ShrinkToFit), "was"));
        d.Elements.Add(T("Dates", "{dates}", 12, 245, 186, 22, 28, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>210 × 148.5 mm — A5 poster: two per A4, horizontal strip.</summary>
    public static LabelDocument A5Posters()
    {
        var d = Card("A5 offer posters (2 per A4)", 210, 148.5, 1, 2, Posters);
        d.Elements.Add(new TextElement { Name = "Headline", Text = "{headline}", X = 12, Y = 10, W = 186, H = 24, FontSizePt = 44, Bold = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle, Fit = TextFit.ShrinkToFit, BackgroundColor = "#C62828", TextColor = "#FFFFFF", BackgroundRadiusMm = 3 });
        d.Elements.Add(T("Name", "{name}", 12, 38, 186, 22, 34, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(Only(T("Price", "{price|money}", 12, 62, 186, 48, 100, true, TextAlign.Center, TextFit.ShrinkToFit), "price"));
        d.Elements.Add(Only(T("Was", "Was {was|money}", 12, 111, 186, 12, 20, false, TextAlign.Center, TextFit.ShrinkToFit), "was"));
        d.Elements.Add(T("Dates", "{dates}", 12, 125, 186, 12, 16, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>105 × 148.5 mm — A6 price card: four per A4, with a border.</summary>
    public static LabelDocument A6PriceCards()
    {
        // 2 × 2 cards of 105 × 148.5 mm fill the page. The price uses the pence pipe, where the
        // posters and shelf tickets use money.
        var d = Card("A6 price cards (4 per A4)", 105, 148.5, 2, 2, StallCards);
        d.Elements.Add(Box(5, 5, 95, 138.5, 0.6, false, 4));
        d.Elements.Add(T("Name", "{name}", 9, 12, 87, 26, 40, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Detail", "{detail}", 9, 40, 87, 10, 14, false, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Price", "{price|pence}", 9, 56, 87, 50, 90, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Per", "{per}", 9, 108, 87, 14, 22, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>105 × 74.25 mm — A7 shelf ticket: eight per A4.</summary>
    public static LabelDocument A7ShelfTickets()
    {
        // Reads the same fields as the 21-up shelf label, but centred and with no barcode.
        var d = Card("A7 shelf tickets (8 per A4)", 105, 74.25, 2, 4, UnitPriced);
        d.Elements.Add(T("Name", "{name}", 6, 5, 93, 11, 16, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Size", "{size}", 6, 16, 93, 6, 10, false, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Price", "{price|money}", 6, 23, 93, 26, 48, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Unit price", "{unitprice:price,unit_qty,unit|money} per {unitname:unit}", 6, 50, 93, 6, 10, false, TextAlign.Center, TextFit.ShrinkToFit));
        // Only names member_price alone, though the text also reads member_text.
        d.Elements.Add(Only(T("Member", "Member price {member_price|money} · {member_text}", 6, 57, 93, 6, 9, true, TextAlign.Center, TextFit.ShrinkToFit), "member_price"));
        d.Elements.Add(Line(6, 69, 93, 0.2));
        return d;
    }

    /// <summary>210 × 99 mm — shelf strip ticket: three per A4, no barcode.</summary>
    public static LabelDocument StripTickets3()
    {
        var d = Card("Shelf strip tickets (3 per A4)", 210, 99, 1, 3, Strips);
        d.Elements.Add(Box(6, 6, 198, 87, 0.6, false, 4));
        d.Elements.Add(T("Name", "{name}", 12, 12, 116, 24, 40, true, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Detail", "{detail}", 12, 38, 116, 12, 18, false, TextAlign.Left, TextFit.ShrinkToFit));
        // Allergens is the only element here passed through Only, with the column it prints.
        d.Elements.Add(Only(T("Allergens", "{allergens}", 12, 74, 120, 12, 16, true, TextAlign.Left, TextFit.ShrinkToFit), "allergens"));
        d.Elements.Add(T("Price", "{price|money}", 130, 14, 70, 44, 64, true, TextAlign.Right, TextFit.ShrinkToFit));
        d.Elements.Add(T("Per", "{per}", 130, 60, 70, 14, 20, false, TextAlign.Right, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Gives the same bold, centred, shrink-to-fit style, #C62828 background and white text as the
    /// inline headlines. It is placed at X = 0 and Y = 0 with the caller's width, height and point
    /// size, and sets no corner radius.
    /// </summary>
    private static TextElement Headline(string text, double w, double h, double pt) =>
        new()
        {
            Name = "Headline", Text = text, X = 0, Y = 0, W = w, H = h, FontSizePt = pt,
            Bold = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
            Fit = TextFit.ShrinkToFit, BackgroundColor = "#C62828", TextColor = "#FFFFFF"
        };
}
