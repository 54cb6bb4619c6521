/*
 * Builds each ready-made label design as a LabelDocument from its own static method. Each method
 * gets a base document from Sheet or Doc, then may change that document's Stock, then appends
 * elements to Elements. Sheet is given a page layout from A4 or Letter, while Doc is given a
 * category name such as "Office" or "Logistics". Text uses brace placeholders, some with a pipe
 * and a modifier. Where the sample data is written inline, its first line names the same fields
 * that the placeholders use. Methods share no state, and each can be called on its own in any
 * order.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates;

public static partial class BuiltInTemplates
{
    /// <summary>
    /// Jar-lid design: its text expects fields named flavour and weight in the data passed as Jars.
    /// The best-before line formats its date with the .NET pattern MM/yyyy, which gives a two-digit
    /// month and a four-digit year.
    /// </summary>
    public static LabelDocument A4RoundLid12()
    {
        var d = Sheet("A4 round jar lids (12-up)", 63.5, 63.5, Jars,
            A4(3, 4, 18.5, 7.75, 65.5, 65.5), 31.75);
        // The ring is inset 2 mm and is 59.5 mm across, so it ends 2 mm short of the far side of
        // the 63.5 mm square (2 + 59.5 + 2 = 63.5). Any change to X, Y, W or H should keep that
        // sum.
        d.Elements.Add(new ShapeElement { Name = "Ring", Shape = ShapeKind.Ellipse, X = 2, Y = 2, W = 59.5, H = 59.5, StrokeMm = 1, LineColor = "#C62828" });
        d.Elements.Add(T("Flavour", "{flavour}", 8, 17, 47.5, 15, 16, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Weight", "{weight}", 8, 33, 47.5, 6, 10, false, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Best before", "BB {today+6m|MM/yyyy}", 10, 41, 43.5, 6, 8, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Reads the same name, address and postcode fields as Address89x28. The postcode placeholder
    /// adds the upper modifier after its pipe, so the field name itself is still postcode.
    /// </summary>
    public static LabelDocument Letter30()
    {
        var d = Sheet("US Letter address (30-up)", 66.7, 25.4, Addresses,
            Letter(3, 10, 12.7, 4.76, 69.85, 25.4), 1.5);
        d.Elements.Add(T("Name", "{name}", 3, 1.5, 60.7, 6, 10, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Address", "{address}", 3, 7.5, 60.7, 11, 8, false, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Postcode", "{postcode|upper}", 3, 18.5, 60.7, 5.5, 9, true, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Uses the Parcels data and the fields to_name, to_address, to_postcode and tracking, as the
    /// three logistics designs at the end do. Each method writes out its own layout, so an edit to
    /// one of them does not carry over to the others.
    /// </summary>
    public static LabelDocument Letter10()
    {
        var d = Sheet("US Letter shipping (10-up)", 101.6, 50.8, Parcels,
            Letter(2, 5, 12.7, 3.97, 103.98, 50.8), 2);
        d.Elements.Add(T("To", "SHIP TO", 4, 3, 30, 4, 7, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{to_name}", 4, 7, 93, 8, 14, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Address", "{to_address}", 4, 15, 93, 14, 10, false, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Postcode", "{to_postcode|upper}", 4, 29.5, 93, 9, 18, true, TextAlign.Left, TextFit.ShrinkToFit));
        // Code128 encodes any mix of letters and digits. That suits a tracking value better than
        // EAN13, which the price designs below use and which takes digits only.
        d.Elements.Add(B("{tracking}", Symbology.Code128, 4, 40, 93, 9, 2, false));
        return d;
    }

    /// <summary>
    /// Product-info design: it needs name, description, url and price fields in the Info data.
    /// </summary>
    public static LabelDocument Letter6()
    {
        var d = Sheet("US Letter product info (6-up)", 101.6, 84.67, Info,
            Letter(2, 3, 12.7, 3.97, 103.98, 84.67), 2);
        d.Elements.Add(T("Name", "{name}", 4, 4, 93, 9, 16, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Line(4, 14, 93, 0.3));
        d.Elements.Add(T("Description", "{description}", 4, 17, 60, 40, 10, false, TextAlign.Left, TextFit.WrapAndShrink));
        // This element is built with an initializer, so ShowText can be set to false. The QR
        // square covers x 66 to 97 mm and y 17 to 48 mm, so any element added near it must stay
        // outside those ranges or it will overlap.
        d.Elements.Add(new BarcodeElement { Name = "QR", Data = "{url}", Symbology = Symbology.QRCode, X = 66, Y = 17, W = 31, H = 31, ShowText = false });
        d.Elements.Add(T("Scan", "Scan for details", 64, 50, 35, 5, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Price", "{price|money}", 4, 60, 60, 18, 32, true, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Passes an empty data string because no element here has a brace placeholder, so the design
    /// needs no fields.
    /// </summary>
    public static LabelDocument Letter80()
    {
        var d = Sheet("US Letter return address (80-up)", 44.45, 12.7, "",
            Letter(4, 20, 12.7, 7.62, 52.07, 12.7), 1);
        // The business name and address are fixed sample text. Return54x25, Ship62x100 and
        // Courier104x159 repeat the same strings, so keeping them alike means editing each of
        // those methods too.
        d.Elements.Add(T("Business", "Harbour Print Ltd", 1.5, .5, 41.5, 5, 7, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Address", "7 Example Lane, Sampletown ZZ1 1ZZ", 1.5, 5.5, 41.5, 6.5, 5, false, TextAlign.Left, TextFit.WrapAndShrink));
        return d;
    }

    /// <summary>
    /// Single-label form of the address design; it reads the same three fields as Letter30.
    /// </summary>
    public static LabelDocument Address89x28()
    {
        var d = Doc("Standard address 89 × 28", "Office", 89, 28, Addresses);
        d.Elements.Add(T("Name", "{name}", 3, 2, 83, 7, 11, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Address", "{address}", 3, 9, 83, 11, 8, false, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Postcode", "{postcode|upper}", 3, 20.5, 83, 6, 10, true, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Also passes empty data, since none of its three text lines has a placeholder.
    /// </summary>
    public static LabelDocument Return54x25()
    {
        var d = Doc("Return address 54 × 25", "Office", 54, 25, "");
        d.Elements.Add(T("Business", "Harbour Print Ltd", 2, 2, 50, 6, 9, true, TextAlign.Left, TextFit.ShrinkToFit));
        // The literal holds a newline between street and town, whereas Letter80 writes the same
        // address on one line with a comma.
        d.Elements.Add(T("Address", "7 Example Lane\nSampletown ZZ1 1ZZ", 2, 8, 50, 10, 7, false, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Web", "harbourprint.example", 2, 19, 50, 4.5, 6, false, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// The inline data starts with the line title, which is the name the {title} placeholder uses.
    /// Three sample values follow it.
    /// </summary>
    public static LabelDocument FileTab()
    {
        var d = Doc("Hanging file label", "Office", 50, 12, "title\nInvoices 2026\nVAT returns\nStaff records");
        // This runs after Doc returns, so the assignment replaces whatever corner radius Doc put
        // on Stock.
        d.Stock.CornerRadiusMm = 1;
        d.Elements.Add(T("Title", "{title}", 1, 1, 48, 10, 14, true, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// The data header title,year names exactly the two fields the design reads, {title} and
    /// {year}. Each line after it is one comma-separated pair.
    /// </summary>
    public static LabelDocument LeverArch()
    {
        var d = Doc("Lever arch file spine", "Office", 59, 190, "title,year\nINVOICES,2026\nBANK STATEMENTS,2026\nSUPPLIERS,2025");
        // GapMm is set after Doc returns as well, so this value overrides the one Doc put on
        // Stock.
        d.Stock.GapMm = 3;
        d.Elements.Add(Box(1, 1, 57, 188, 0.6, false, 2));
        d.Elements.Add(T("Owner", "HARBOUR PRINT", 4, 4, 51, 6, 9, true, TextAlign.Center, TextFit.ShrinkToFit));
        // The spine title uses an initializer so that Rotation and VAlign can be set. Its 35 mm
        // width is centred on the 59 mm spine: (59 − 35) / 2 = 12 = X. Its box runs down from 14
        // to 162 mm (14 + 148), which leaves the space below free for the year.
        d.Elements.Add(new TextElement
        {
            Name = "Title",
            Text = "{title}",
            X = 12,
            Y = 14,
            W = 35,
            H = 148,
            Rotation = Rotation.R270,
            FontSizePt = 40,
            Bold = true,
            Align = TextAlign.Center,
            VAlign = VerticalAlign.Middle,
            Fit = TextFit.ShrinkToFit
        });
        d.Elements.Add(T("Year", "{year}", 4, 166, 51, 12, 20, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Office", "Office copy", 4, 180, 51, 6, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// The data header to,from,message matches the {to}, {from} and {message} placeholders. In each
    /// row the values are split by commas, so a message containing a comma would add a column.
    /// </summary>
    public static LabelDocument GiftTag()
    {
        var d = Doc("Gift tag", "Retail", 50, 75, "to,from,message\nMum,All of us,Happy birthday!\nThe team,Harbour Print,Thank you for a great year");
        d.Stock.CornerRadiusMm = 4;
        // The hole outline is centred across the 50 mm tag: 21 + 8 / 2 = 25. Only a 0.4 mm stroke
        // is set here, with no fill colour.
        d.Elements.Add(new ShapeElement { Name = "Hole", Shape = ShapeKind.Ellipse, X = 21, Y = 3, W = 8, H = 8, StrokeMm = 0.4 });
        d.Elements.Add(T("To", "To: {to}", 4, 15, 42, 8, 12, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("From", "From: {from}", 4, 25, 42, 8, 12, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Line(4, 35, 42, .3));
        d.Elements.Add(T("Message", "{message}", 4, 38, 42, 25, 12, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Business", "Harbour Print", 4, 66, 42, 6, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Reads the Groceries data, as Tiny25x13 does, and both show {price|pence}. A change to that
    /// data's price or name column therefore shows up in both designs.
    /// </summary>
    public static LabelDocument Multi57x32()
    {
        var d = Doc("Multi-purpose price 57 × 32", "Retail", 57, 32, Groceries);
        d.Elements.Add(T("Name", "{name}", 2, 1.5, 53, 6, 9, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Size", "{size}", 2, 9, 22, 5, 8, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Price", "{price|pence}", 25, 8, 30, 12, 22, true, TextAlign.Right, TextFit.ShrinkToFit));
        // EAN13 encodes only digits: twelve data digits plus one check digit. The barcode field in
        // Groceries has to be numeric for this element.
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 2, 20, 30, 11, 1, true));
        return d;
    }

    /// <summary>
    /// Smallest price design: it keeps only the price and name fields from Groceries, with no
    /// barcode.
    /// </summary>
    public static LabelDocument Tiny25x13()
    {
        var d = Doc("Tiny price 25 × 13", "Small", 25, 13, Groceries);
        d.Stock.CornerRadiusMm = 1;
        d.Elements.Add(T("Price", "{price|pence}", 1, .5, 23, 8, 14, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{name}", 1, 9, 23, 3.5, 5, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Freezer design: its text expects item and qty fields in the Freezer data. The dates come
    /// from today, not from the data.
    /// </summary>
    public static LabelDocument FreezerLabel()
    {
        var d = Doc("Freezer label", "Food", 51, 76, Freezer);
        // The header is a full-width band: X 0 and W 51 match the 51 mm label. It has TextColor
        // #FFFFFF on a filled BackgroundColor. Fit is left unset, so it keeps TextElement's
        // default.
        d.Elements.Add(new TextElement { Name = "Header", Text = "FREEZER", X = 0, Y = 0, W = 51, H = 10, FontSizePt = 14, Bold = true, BackgroundColor = "#1565C0", TextColor = "#FFFFFF", Align = TextAlign.Center, VAlign = VerticalAlign.Middle });
        d.Elements.Add(T("Item", "{item}", 3, 12, 45, 14, 14, true, TextAlign.Center, TextFit.WrapAndShrink));
        // Both dates use dd/MM/yy, which gives a two-digit day, month and year. The Use by
        // placeholder also puts an offset, +3m, before the pipe, in the same way as the jar,
        // bottle and cosmetics dates.
        d.Elements.Add(T("Frozen", "Frozen: {today|dd/MM/yy}", 3, 28, 45, 7, 10, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Use by", "Use by: {today+3m|dd/MM/yy}", 3, 36, 45, 8, 11, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Qty", "Qty / weight: {qty}", 3, 46, 45, 6, 9, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Defrost", "Defrost fully in the fridge before use. Do not refreeze.", 3, 54, 45, 10, 7, false, TextAlign.Left, TextFit.WrapAndShrink));
        // The underscores are plain literal text and are printed as they are.
        d.Elements.Add(T("Initials", "Initials: ________", 3, 67, 45, 6, 8, false, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Bottle design: it reads name, type, abv, volume, lot and business from the Bottles data. The
    /// best-before date is taken from today plus an offset.
    /// </summary>
    public static LabelDocument BottleLabel()
    {
        var d = Doc("Bottle / drinks label", "Food", 70, 100, Bottles);
        // Set after Doc returns, so this replaces Doc's gap for this design only.
        d.Stock.GapMm = 3;
        d.Elements.Add(Box(2, 2, 66, 96, 0.6, false, 3));
        d.Elements.Add(T("Name", "{name}", 5, 8, 60, 16, 18, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Type", "{type}", 5, 25, 60, 7, 10, false, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(Line(20, 34, 30, .3));
        d.Elements.Add(T("ABV", "{abv} vol", 5, 37, 30, 8, 12, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Volume", "{volume}", 35, 37, 30, 8, 12, true, TextAlign.Right, TextFit.ShrinkToFit));
        d.Elements.Add(T("Allergens", "Contains **sulphites**", 5, 47, 60, 5, 8, false, TextAlign.Center, TextFit.ShrinkToFit));
        // The middle dot is a literal separator between the lot number and the best-before date.
        d.Elements.Add(T("Lot", "Lot {lot} · Best before {today+12m|MM/yyyy}", 5, 53, 60, 5, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Business", "{business}", 5, 84, 60, 10, 7, false, TextAlign.Center, TextFit.WrapAndShrink));
        return d;
    }

    /// <summary>
    /// Soap design: it reads name, scent, ingredients, weight and business from the Soaps data.
    /// </summary>
    public static LabelDocument Cosmetics()
    {
        var d = Doc("Cosmetics / soap label", "Retail", 76, 51, Soaps);
        d.Elements.Add(T("Name", "{name}", 3, 2, 70, 8, 14, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Scent", "{scent}", 3, 10, 70, 5, 9, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Ingredients", "Ingredients: {ingredients}", 3, 16, 70, 18, 6, false, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Weight", "{weight}", 3, 35, 30, 7, 12, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Business", "{business}", 35, 35, 38, 7, 6, false, TextAlign.Right, TextFit.WrapAndShrink));
        // yyMMdd gives a six-digit batch stamp, two digits each for year, month and day. The
        // best-before part uses MM/yyyy, as the jar and bottle designs do.
        d.Elements.Add(T("Batch", "Batch {today|yyMMdd} · Best before end {today+12m|MM/yyyy}", 3, 44, 70, 5, 6, false, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Same fields as Letter10, but on a standalone 101 × 54 mm label instead of a sheet.
    /// </summary>
    public static LabelDocument Ship101x54()
    {
        var d = Doc("Shipping 101 × 54", "Logistics", 101, 54, Parcels);
        d.Stock.GapMm = 3;
        d.Elements.Add(T("To", "SHIP TO", 4, 3, 30, 4, 7, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{to_name}", 4, 7, 93, 8, 14, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Address", "{to_address}", 4, 15, 93, 14, 10, false, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Postcode", "{to_postcode|upper}", 4, 30, 93, 10, 20, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(B("{tracking}", Symbology.Code128, 4, 41, 93, 10, 2, false));
        return d;
    }

    /// <summary>
    /// Narrow shipping design: the barcode sits between the rule and a fixed sender line, and its
    /// ShowText argument is true, unlike in Ship101x54.
    /// </summary>
    public static LabelDocument Ship62x100()
    {
        var d = Doc("Shipping 62 × 100", "Logistics", 62, 100, Parcels);
        d.Stock.GapMm = 3;
        d.Elements.Add(T("To", "SHIP TO", 3, 3, 30, 4, 7, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{to_name}", 3, 8, 56, 8, 13, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Address", "{to_address}", 3, 17, 56, 20, 10, false, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Postcode", "{to_postcode|upper}", 3, 38, 56, 10, 18, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Line(3, 50, 56, .3));
        d.Elements.Add(B("{tracking}", Symbology.Code128, 3, 53, 56, 25, 2, true));
        d.Elements.Add(T("From", "From: Harbour Print Ltd, 7 Example Lane, Sampletown ZZ1 1ZZ", 3, 88, 56, 9, 6, false, TextAlign.Left, TextFit.WrapAndShrink));
        return d;
    }

    /// <summary>
    /// Largest logistics design, with a fixed sender line, the recipient fields, two barcodes and
    /// three fixed detail lines.
    /// </summary>
    public static LabelDocument Courier104x159()
    {
        var d = Doc("Courier label 104 × 159", "Logistics", 104, 159, Parcels);
        d.Stock.GapMm = 3;
        d.Elements.Add(T("From", "FROM: Harbour Print Ltd, 7 Example Lane, Sampletown ZZ1 1ZZ", 4, 3, 96, 5, 7, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Line(4, 9, 96, .5));
        d.Elements.Add(T("To", "TO", 4, 11, 20, 5, 8, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{to_name}", 4, 16, 96, 11, 20, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Address", "{to_address}", 4, 28, 96, 24, 14, false, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Postcode", "{to_postcode|upper}", 4, 53, 96, 18, 40, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Line(4, 73, 96, .8));
        d.Elements.Add(T("Tracking title", "TRACKING", 4, 75, 40, 5, 8, true, TextAlign.Left, TextFit.ShrinkToFit));
        // The tracking value is encoded twice, here as Code128 and below as a QR code, both from
        // {tracking}.
        d.Elements.Add(B("{tracking}", Symbology.Code128, 6, 81, 92, 36, 3, true));
        // The QR square covers y 121 to 153 mm, which ends 6 mm inside the 159 mm label height,
        // and x 4 to 36 mm.
        d.Elements.Add(new BarcodeElement { Name = "QR", Data = "{tracking}", Symbology = Symbology.QRCode, X = 4, Y = 121, W = 32, H = 32, ShowText = false });
        d.Elements.Add(T("Date", "Date: {today|dd/MM/yyyy}", 40, 124, 60, 7, 11, false, TextAlign.Left, TextFit.ShrinkToFit));
        // "Parcel 1 of 1" is fixed text, not a placeholder, so every label shows the same count.
        d.Elements.Add(T("Parcel", "Parcel 1 of 1", 40, 133, 60, 7, 11, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Service", "Standard delivery", 40, 142, 60, 7, 9, false, TextAlign.Left, TextFit.ShrinkToFit));
        return d;
    }
}
