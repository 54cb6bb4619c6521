/*
 * Builds the app's ready-made label layouts as LabelDocument objects, one static method per
 * design, none taking arguments. Every method starts from Doc with a name, a category, a size in
 * millimetres and sample data. The round stickers wrap that call in Sized, and the A4 address
 * sheet starts from AddressLarge instead. Each method then appends elements to doc.Elements in
 * order. Text and barcode data carry merge fields in braces, some with a pipe suffix, which are
 * filled from the sample rows. The two A4 methods also replace Stock and set Sheet, Dpi and Target
 * for multi-up printing.
 */
using SelnoVex.Core.Model;
using System.Linq;

namespace SelnoVex.Core.Templates;

/// <summary>Ready-to-open label layouts, each with sample data to preview the merge fields.</summary>
public static partial class BuiltInTemplates
{
    /// <summary>Clothing swing tag with size box, price and SKU barcode — w×h in mm.</summary>
    public static LabelDocument SwingTag()
    {
        var doc = Doc(
            name: "Clothing swing tag",
            cat: "Retail",
            w: 40, h: 70, data: Clothes);
        // The 6 mm hole starts at X 17, so its centre is 17 + 3 = 20 mm, the middle of the 40 mm
        // tag.
        doc.Elements.Add(new ShapeElement { Name = "Hole", Shape = ShapeKind.Ellipse, X = 17, Y = 3, W = 6, H = 6, StrokeMm = 0.4 });
        doc.Elements.Add(T("Brand", "{brand}", 2, 11, 36, 6, 12, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Name", "{name}", 2, 18, 36, 5, 9, false, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Colour", "{colour}", 2, 23, 36, 4, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        // This frame uses the same 13, 28, 14, 12 rectangle as the Size text added next, so the
        // size value sits inside the box.
        doc.Elements.Add(Box(13, 28, 14, 12, 0.5, false, 2));
        doc.Elements.Add(T("Size", "{size}", 13, 28, 14, 12, 22, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Price", "{price|money}", 2, 42, 36, 9, 18, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        // FitWidth and the 6 pt text size are set as properties after B returns, not passed to it.
        var b = B("{sku}", Symbology.Code128, 3, 53, 34, 14, 1, true);
        b.FitWidth = true;
        b.TextSizePt = 6;
        doc.Elements.Add(b);
        return doc;
    }

    /// <summary>Paper jam/chutney jar label — w×h in mm.</summary>
    public static LabelDocument JarLabel()
    {
        var doc = Doc(
            name: "Jar / jam label",
            cat: "Food",
            w: 60, h: 40, data: Jars);
        // The border is inset 1.5 mm on every side: 1.5 + 57 + 1.5 = 60 and 1.5 + 37 + 1.5 = 40,
        // the full label size.
        doc.Elements.Add(Box(1.5, 1.5, 57, 37, 0.5, false, 3));
        doc.Elements.Add(T("Flavour", "{flavour}", 4, 6, 52, 12, 18, bold: true, TextAlign.Center, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Made by", "{made_by}", 4, 19, 52, 5, 8, false, TextAlign.Center, TextFit.ShrinkToFit));
        // This short rule starts at 14 and spans 32 mm, so it ends at 46 and is centred on the 60
        // mm width (14 + 46 = 60).
        doc.Elements.Add(Line(14, 25.5, 32, 0.3));
        // Weight and best-before share the row at Y 27. Weight takes 4 to 28 aligned left, and the
        // date takes 28 to 56 aligned right.
        doc.Elements.Add(T("Weight", "{weight}", 4, 27, 24, 6, 9, bold: true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Best before", "BB {today+6m|MM/yyyy}", 28, 27, 28, 6, 9, false, TextAlign.Right, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Cake bakery shelf label — w×h in mm.</summary>
    public static LabelDocument Bakery()
    {
        var doc = Doc(
            name: "Bakery / cake label",
            cat: "Food",
            w: 80, h: 50, data: Cakes);
        doc.Elements.Add(T("Name", "{name}", 3, 2, 50, 8, 16, bold: true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Price", "{price|money}", 52, 2, 25, 8, 16, bold: true, TextAlign.Right, TextFit.ShrinkToFit));
        doc.Elements.Add(Line(3, 11, 74, 0.3));
        // Ingredients get the tallest box, 24 mm from Y 12.5 to 36.5. It uses WrapAndShrink,
        // unlike the one-line fields, which use ShrinkToFit.
        doc.Elements.Add(T("Ingredients", "Ingredients: {ingredients}", 3, 12.5, 74, 24, 8, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Allergen note", "Allergens in **bold**. Made in a kitchen that handles nuts.", 3, 37, 74, 4, 6, false, TextAlign.Left, TextFit.ShrinkToFit));
        // This band is built with an object initializer rather than T so that Inverse and vertical
        // middle alignment can be set. It spans 3 to 77 at the foot, Y 42 to 48.
        doc.Elements.Add(new TextElement
        {
            Name = "Best before",
            Text = "BEST BEFORE {today+2|ddd dd MMM}",
            X = 3, Y = 42, W = 74, H = 6, FontSizePt = 10, Bold = true, Inverse = true,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
        });
        return doc;
    }

    /// <summary>Basic postal label — w×h in mm.</summary>
    public static LabelDocument AddressSmall()
    {
        var doc = Doc(
            name: "Address label",
            cat: "Office",
            w: 62, h: 29, data: Addresses);
        // Three rows stack down the 29 mm label: name 2 to 8, address 8.5 to 20.5, postcode 21 to
        // 27.
        doc.Elements.Add(T("Name", "{name}", 3, 2, 56, 6, 11, true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Address", "{address}", 3, 8.5, 56, 12, 9, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Postcode", "{postcode|upper}", 3, 21, 56, 6, 12, true, TextAlign.Left, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Large postal label with a return address line — w×h in mm.</summary>
    public static LabelDocument AddressLarge()
    {
        var doc = Doc(
            name: "Address label large",
            cat: "Office",
            w: 89, h: 36, data: Addresses);
        // The sender line is a fixed 4 mm row at 6 pt. The rule at Y 6 separates it from the
        // recipient block, which starts at 7.5.
        doc.Elements.Add(T("Return", "From: Brightwell Trading Ltd, 10 Sample Street, Anytown AB1 2CD", 3, 1.5, 83, 4, 6, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(Line(3, 6, 83, 0.2));
        doc.Elements.Add(T("Name", "{name}", 3, 7.5, 83, 7, 13, true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Address", "{address}", 3, 14.5, 83, 12, 10, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Postcode", "{postcode|upper}", 3, 27, 83, 7, 14, true, TextAlign.Left, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Event name badge — w×h in mm.</summary>
    public static LabelDocument NameBadge()
    {
        var doc = Doc(
            name: "Name badge",
            cat: "Office",
            w: 90, h: 55, data: Badges);
        // The filled box covers the top 12 mm across the full 90 mm width. That is the same
        // rectangle as the inverse header text that follows, which sets its own background and
        // text colours.
        doc.Elements.Add(Box(0, 0, 90, 12, 0.3, true, 0));
        doc.Elements.Add(new TextElement
        {
            Name = "Header",
            Text = "HELLO, MY NAME IS",
            X = 0, Y = 0, W = 90, H = 12, FontSizePt = 14, Bold = true,
            Inverse = true, BackgroundColor = "#1565C0", TextColor = "#FFFFFF",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
        });
        // The name gets the largest box, 18 mm tall with a 32 pt starting size, between the header
        // band and the role line.
        doc.Elements.Add(T("Name", "{name}", 4, 15, 82, 18, 32, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Role", "{role}", 4, 35, 82, 7, 14, false, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Company", "{company}", 4, 44, 82, 6, 10, false, TextAlign.Center, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Round thank-you sticker, 40mm circular — w×h in mm.</summary>
    public static LabelDocument RoundThanks()
    {
        // Sized is given the same 40 × 40 size with a 3 mm gap and a 20 mm corner, which is half
        // the side, so the rounded corners meet in a circle. The data is empty and every text here
        // is fixed.
        var doc = Sized(
            Doc(
                name: "Round thank-you sticker",
                cat: "Round",
                w: 40, h: 40, data: ""),
            w: 40, h: 40, gap: 3, radius: 20);
        // The ring is inset 2 mm: 2 + 36 + 2 = 40, so it is concentric with the round label.
        doc.Elements.Add(new ShapeElement { Name = "Ring", Shape = ShapeKind.Ellipse, X = 2, Y = 2, W = 36, H = 36, StrokeMm = 0.6 });
        doc.Elements.Add(T("Thank you", "Thank you", 6, 10, 28, 10, 18, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Message", "for shopping with us", 6, 20, 28, 5, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        // This line is narrower (8 to 32) than the rows above (6 to 34) because it sits lower in
        // the circle. At Y 31, 11 mm below the centre, the circle is only about 33 mm wide.
        doc.Elements.Add(T("Business", "BRIGHTWELL TRADING", 8, 27, 24, 4, 6, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Round ring shelf sticker for fresh items — w×h in mm.</summary>
    public static LabelDocument RoundFresh()
    {
        // This is built the same way as the thank-you sticker at 50 mm, with corner 25 = half of
        // 50. Only the Date row carries a merge field.
        var doc = Sized(
            Doc(
                name: "Round 'freshly made' sticker",
                cat: "Round",
                w: 50, h: 50, data: ""),
            w: 50, h: 50, gap: 3, radius: 25);
        // The ring is inset 2 mm (2 + 46 + 2 = 50) with a heavier 1 mm stroke.
        doc.Elements.Add(new ShapeElement { Name = "Ring", Shape = ShapeKind.Ellipse, X = 2, Y = 2, W = 46, H = 46, StrokeMm = 1.0 });
        doc.Elements.Add(T("Top", "FRESHLY", 8, 9, 34, 7, 14, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Middle", "MADE", 8, 16, 34, 11, 26, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Today", "TODAY", 8, 27, 34, 6, 12, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Date", "{today|ddd dd MMM}", 10, 35, 30, 5, 8, false, TextAlign.Center, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Carton / shipping box label — w×h in mm.</summary>
    public static LabelDocument Carton()
    {
        var doc = Doc(
            name: "Carton / box label",
            cat: "Logistics",
            w: 100, h: 50, data: Cartons);
        // The gap is changed on the stock Doc created. The parcel, location and ticket methods set
        // 3 mm in the same way.
        doc.Stock.GapMm = 3;

        // SKU (3 to 63) and quantity (64 to 97) share the 9 mm top row, with the quantity
        // right-aligned against the edge.
        doc.Elements.Add(T("SKU", "{sku}", 3, 2, 60, 9, 20, bold: true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Qty", "QTY {qty}", 64, 2, 33, 9, 18, bold: true, TextAlign.Right, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Description", "{description}", 3, 11.5, 94, 6, 11, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Batch", "Batch {batch} · Packed {today|dd/MM/yyyy}", 3, 18, 94, 4.5, 8, false, TextAlign.Left, TextFit.ShrinkToFit));

        // The {sku} field feeds both the heading text and this barcode, so the printed code and
        // the scanned value come from one field. The barcode fills Y 24 to 47, and its text size
        // is raised to 9 pt afterwards.
        var barcode = B("{sku}", Symbology.Code128, 3, 24, 94, 23, 3, true);
        barcode.TextSizePt = 9;
        doc.Elements.Add(barcode);
        return doc;
    }

    /// <summary>Parcel / courier label with tracking barcode — w×h in mm.</summary>
    public static LabelDocument ParcelSquare()
    {
        var doc = Doc(
            name: "Small parcel label",
            cat: "Logistics",
            w: 100, h: 100, data: Parcels);
        doc.Stock.GapMm = 3;

        // The recipient block fills the upper half, Y 3 to 47. The postcode gets a 14 mm box at 32
        // pt.
        doc.Elements.Add(T("To", "TO", 4, 3, 20, 5, 9, bold: true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Name", "{to_name}", 4, 8, 92, 9, 18, bold: true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Address", "{to_address}", 4, 18, 92, 14, 12, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Postcode", "{to_postcode|upper}", 4, 33, 92, 14, 32, bold: true, TextAlign.Left, TextFit.ShrinkToFit));

        // Tracking barcode below a divider.
        doc.Elements.Add(Line(4, 50, 92, 0.6));
        // The tracking barcode spans Y 54 to 86, below the divider at 50 and above the return line
        // at 92.
        doc.Elements.Add(B("{tracking}", Symbology.Code128, 6, 54, 88, 32, 3, true));

        // Return address.
        doc.Elements.Add(T("From", "From: Brightwell Trading Ltd, Anytown AB1 2CD", 4, 92, 92, 5, 7, false, TextAlign.Left, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Warehouse shelf/bin location — w×h in mm.</summary>
    public static LabelDocument Location()
    {
        var doc = Doc(
            name: "Warehouse location",
            cat: "Logistics",
            w: 102, h: 76, data: Locations);
        doc.Stock.GapMm = 3;
        // The location code is the dominant element, 30 mm tall at a 72 pt starting size. The same
        // {location} field is encoded in the barcode below.
        doc.Elements.Add(T("Location", "{location}", 3, 2, 96, 30, 72, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Zone", "{zone}", 3, 33, 96, 7, 14, false, TextAlign.Center, TextFit.ShrinkToFit));
        var barcode = B("{location}", Symbology.Code128, 8, 42, 86, 30, 4, true);
        barcode.TextSizePt = 10;
        doc.Elements.Add(barcode);
        return doc;
    }

    /// <summary>Event/seat ticket — w×h in mm.</summary>
    public static LabelDocument Ticket()
    {
        var doc = Doc(
            name: "Event ticket",
            cat: "Office",
            w: 100, h: 50, data: Tickets);
        doc.Stock.GapMm = 3;

        // The ticket body uses the left panel, X 4 to 68. The stub holds the QR code and ADMIT ONE
        // right of the divider at 71.
        doc.Elements.Add(T("Event", "{event}", 4, 3, 64, 10, 14, bold: true, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Date", "{date} · {time}", 4, 14, 64, 6, 10, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Venue", "{venue}", 4, 21, 64, 5, 9, false, TextAlign.Left, TextFit.ShrinkToFit));

        // The box shares the Seat text's rectangle, 4, 29, 64, 10, so the seat value is framed.
        doc.Elements.Add(Box(4, 29, 64, 10, 0.5, false, 2));
        doc.Elements.Add(T("Seat", "{seat}", 4, 29, 64, 10, 14, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        // This text uses the same {counter|000000} token as the QR data below, so the number
        // printed matches the number encoded.
        doc.Elements.Add(T("Number", "Ticket No. {counter|000000}", 4, 42, 64, 5, 8, false, TextAlign.Left, TextFit.ShrinkToFit));

        // The Line result is reshaped in place through Elements.Last() into a filled 0.4 × 44
        // rectangle at X 71 from Y 3 to 47, a vertical divider. The cast assumes Line added a
        // ShapeElement and throws otherwise.
        doc.Elements.Add(Line(71, 3, 0.4, 0.4));
        doc.Elements.Last().W = 0.4; doc.Elements.Last().H = 44;
        ((ShapeElement)doc.Elements.Last()).Shape = ShapeKind.Rectangle;
        ((ShapeElement)doc.Elements.Last()).Filled = true;

        // The QR code is built directly so ShowText can be false. It is a 23 mm square at X 74 to
        // 97.
        doc.Elements.Add(new BarcodeElement
        {
            Name = "QR",
            Data = "TICKET-{counter|000000}",
            Symbology = Symbology.QRCode,
            X = 74, Y = 9, W = 23, H = 23,
            ShowText = false,
        });
        doc.Elements.Add(T("Admit", "ADMIT ONE", 73, 35, 25, 6, 9, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>A4 sheet: 14-up UK address-label grid — 99.1 × 38.1mm labels,<br/>
    /// two columns × seven rows.</summary>
    public static LabelDocument A4Address()
    {
        // This reuses the elements and sample data from AddressLarge, then overwrites the name,
        // category and stock. Sheet, Dpi and Target switch the document to A4 printing.
        var doc = AddressLarge();
        doc.Name = "A4 address labels (14-up)";
        doc.Category = "Sheets";
        doc.Stock = new LabelStock { WidthMm = 99.1, HeightMm = 38.1, GapMm = 0, CornerRadiusMm = 2 };
        // Across: 4.65 + 101.6 + 99.1 = 205.35, which leaves 4.65 mm on 210 mm A4, with a 101.6 −
        // 99.1 = 2.5 mm gutter. Down: 15.15 + 7 × 38.1 = 281.85, which leaves 15.15 mm of the 297
        // mm height. The vertical pitch equals the label height, so rows touch.
        doc.Sheet = new SheetLayout
        {
            Columns = 2, Rows = 7,
            TopMarginMm = 15.15, LeftMarginMm = 4.65,
            HorizontalPitchMm = 101.6, VerticalPitchMm = 38.1,
        };
        doc.Dpi = 300;
        doc.Target = PrintTarget.A4Sheet;

        // Nudge every element inward to sit inside the larger sheet label.
        foreach (var el in doc.Elements)
        { el.X += 2.0; el.Y += 1.0; }
        return doc;
    }

    /// <summary>A4 sheet: 65-up grid of compact product barcode labels.</summary>
    public static LabelDocument A4Barcodes()
    {
        var doc = Doc(
            name: "A4 barcode labels (65-up)",
            cat: "Sheets",
            w: 38.1, h: 21.2, data: Groceries);
        // This replaces the stock Doc built, with zero gap and a 1 mm corner. Placement on the
        // page comes from Sheet.
        doc.Stock = new LabelStock { WidthMm = 38.1, HeightMm = 21.2, GapMm = 0, CornerRadiusMm = 1 };
        // 5 × 13 = 65 labels. Across: 4.65 + 4 × 40.6 + 38.1 = 205.15, which leaves 4.85 mm, with
        // 2.5 mm gutters. Down: 10.7 + 13 × 21.2 = 286.3, which leaves 10.7 mm at the bottom.
        doc.Sheet = new SheetLayout
        {
            Columns = 5, Rows = 13,
            TopMarginMm = 10.7, LeftMarginMm = 4.65,
            HorizontalPitchMm = 40.6, VerticalPitchMm = 21.2,
        };
        doc.Dpi = 300;
        doc.Target = PrintTarget.A4Sheet;

        doc.Elements.Add(T("Name", "{name}", 1.5, 0.8, 35, 4, 6, bold: true, TextAlign.Center, TextFit.ShrinkToFit));
        var barcode = B("{barcode}", Symbology.EAN13, 2, 5, 34, 15, 2, true);
        barcode.FitWidth = true;
        barcode.TextSizePt = 6;
        doc.Elements.Add(barcode);
        return doc;
    }

    /// <summary>Jewellery barbell tag with a fold zone in the middle — w×h in mm.</summary>
    public static LabelDocument JewelleryTag()
    {
        // Comma-separated sample data is passed inline. The header row names the columns, and the
        // elements below merge price, sku and metal from it.
        var doc = Doc(
            name: "Jewellery barbell tag",
            cat: "Retail",
            w: 72, h: 10,
            data: "name,price,sku,metal\nGold hoop earrings,89.00,JW-1042,9ct\nSilver chain 18in,35.00,JW-2210,925\nDiamond stud pair,249.00,JW-3307,18ct");
        doc.Stock.CornerRadiusMm = 1;
        // The 72 mm strip has three zones: text from 1 to 25, the fold zone from 28 to 44 centred
        // on 36, and the barcode from 46 to 71.
        doc.Elements.Add(T("Price", "{price|money}", 1, 0.5, 24, 5, 9, bold: true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Details", "{metal} · {sku}", 1, 5.5, 24, 4, 5, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(new ShapeElement { Name = "Fold zone", Shape = ShapeKind.Rectangle, X = 28, Y = 3.5, W = 16, H = 3, StrokeMm = 0.2 });
        var b = B("{sku}", Symbology.Code128, 46, 0.5, 25, 9, 1, false);
        b.FitWidth = true;
        doc.Elements.Add(b);
        return doc;
    }

    /// <summary>Price-reduction sticker — shows the original crossed out beside the new price — w×h in mm.</summary>
    public static LabelDocument Reduced()
    {
        var doc = Doc(
            name: "Reduced to clear",
            cat: "Retail",
            w: 50, h: 25, data: Groceries);
        doc.Elements.Add(new TextElement
        {
            Name = "Banner", Text = "REDUCED",
            X = 0, Y = 0, W = 50, H = 8, FontSizePt = 16, Bold = true, Inverse = true,
            BackgroundColor = "#F9A825", TextColor = "#000000",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
        });
        // The original price is struck through. PrintIfField names was_price, the same field this
        // text merges.
        var was = T("Was", "Was {was_price|money}", 2, 9, 22, 5, 8, false, TextAlign.Left, TextFit.ShrinkToFit);
        was.Strikethrough = true;
        was.PrintIfField = "was_price";
        doc.Elements.Add(was);
        doc.Elements.Add(T("Now", "NOW {price|pence}", 20, 8.5, 28, 9, 18, bold: true, TextAlign.Right, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Name", "{name}", 2, 18, 46, 3.5, 6, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Date", "Reduced {today|dd/MM}", 2, 21.5, 46, 3, 5, false, TextAlign.Right, TextFit.ShrinkToFit));
        return doc;
    }

    /// <summary>Retail shelf ticket, 3 × 1.5 in — w×h in mm.</summary>
    public static LabelDocument ShelfTicket()
    {
        var doc = Doc(
            name: "Shelf ticket 3 × 1.5 in",
            cat: "Retail",
            w: 76, h: 38, data: Groceries);
        doc.Elements.Add(T("Product name", "{name}", 2.5, 2, 71, 7, 13, bold: true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Size", "{size}", 2.5, 9, 30, 5, 9, false, TextAlign.Left, TextFit.ShrinkToFit));
        // Price is the largest element, 16 mm tall from Y 9 to 25 at a 40 pt start, right-aligned
        // in the right half. Size and unit price stack to its left at Y 9 and 14.5.
        doc.Elements.Add(T("Price", "{price|pence}", 34, 9, 39.5, 16, 40, bold: true, TextAlign.Right, TextFit.ShrinkToFit));
        // The unit-price expression draws on the price, unit_qty and unit fields, and the unit
        // name comes from unit.
        doc.Elements.Add(T("Unit price", "{unitprice:price,unit_qty,unit|money} per {unitname:unit}", 2.5, 14.5, 30, 5, 8, false, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(Line(2.5, 26, 71, 0.3));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 2.5, 27, 32, 10, 1, true));
        // The offer sits right of the barcode, from 37 to 73.5. Its PrintIfField is offer, the
        // field its text merges.
        var offer = T("Offer", "{offer}", 37, 27.5, 36.5, 9, 12, bold: true, TextAlign.Right, TextFit.ShrinkToFit);
        offer.PrintIfField = "offer";
        doc.Elements.Add(offer);
        return doc;
    }

    /// <summary>Basic 2 × 1 in product label — w×h in mm.</summary>
    public static LabelDocument TwoByOne()
    {
        var doc = Doc(
            name: "Product label 2 × 1 in",
            cat: "Retail",
            w: 51, h: 25, data: Groceries);
        // Name and price share the top row, name on the left and price right-aligned. The EAN-13
        // barcode fills Y 6 to 24 below them.
        doc.Elements.Add(T("Name", "{name}", 1.5, 0.8, 34, 4.5, 7, true, TextAlign.Left, TextFit.ShrinkToFit));
        doc.Elements.Add(T("Price", "{price|money}", 35, 0.8, 14.5, 4.5, 8, true, TextAlign.Right, TextFit.ShrinkToFit));
        var barcode = B("{barcode}", Symbology.EAN13, 2, 6, 47, 18, 2, true);
        barcode.FitWidth = true;
        barcode.TextSizePt = 7;
        doc.Elements.Add(barcode);
        return doc;
    }
}
