/*
 * Builds ready-made label layouts, one public static method per layout, each returning a
 * LabelDocument. Every method follows the same order. It first creates the document from a title,
 * a category, a size and sample data, then adjusts stock settings such as gap or corner radius,
 * and finally appends text, barcode, line and box elements. Braced placeholders in text and
 * barcode data carry the variable content; where inline CSV is given, their names match its header
 * row. Dates and times come from {today}, {now} and offset forms such as {today+3}, each followed
 * by a .NET custom format pattern after a pipe.
 */
using SelnoVex.Core.Model;
// using SelnoVex.Core.Stock;  (no such namespace; nothing in this file needs it)

namespace SelnoVex.Core.Templates;

/// <summary>
/// Seed layouts for common use cases. Imported as ordinary user templates,
/// so they're freely editable. Sample data is fictional.
/// </summary>
public static partial class BuiltInTemplates
{
    // ------------------------------------------------------------------ retail
    public static LabelDocument PromoQr()
    {
        // Three columns with two sample rows. The first row's offers.example/offer value reaches
        // the QR code through {url}, and its 10% offer text reaches the caption through {offer}.
        var doc = Doc("Promo QR sticker", "Retail", 76, 76,
            "headline,offer,url\n" +
            "SCAN ME,10% off your next order,https://offers.example/offer\n" +
            "FOLLOW US,Win a free meal every month,https://offers.example/win");
        doc.Stock.CornerRadiusMm = 4;
        doc.Elements.Add(T("Headline", "{headline}", 4, 3, 68, 10, 22, bold: true, align: TextAlign.Center));
        // X 18 plus width 40 on a 76 mm wide sticker leaves 18 mm on each side, so the code is
        // centred. Its vertical span of Y 14 to 54 places it between the headline and the offer
        // caption.
        doc.Elements.Add(new BarcodeElement { Name = "QR", Data = "{url}", Symbology = Symbology.QRCode,
            X = 18, Y = 14, W = 40, H = 40, ShowText = false });
        doc.Elements.Add(T("Offer", "{offer}", 4, 56, 68, 9, 12, true, TextAlign.Center, TextFit.WrapAndShrink));
        // The token puts a +1m offset after today, and dd MMM yyyy after the pipe is a .NET custom
        // date pattern.
        doc.Elements.Add(T("Small print", "Terms apply. Valid until {today+1m|dd MMM yyyy}.",
            4, 67, 68, 5, 6, align: TextAlign.Center));
        return doc;
    }

    public static LabelDocument PriceDot()
    {
        // The Doc result is passed straight into Sized along with 25, 25 again. The final 12.5 is
        // half of that 25 mm size.
        var doc = Sized(Doc("Round price dot", "Round", 25, 25, Groceries), 25, 25, 3, 12.5);
        // The price goes through the pence filter here, while the weigh label below pipes its
        // prices through money.
        doc.Elements.Add(T("Price", "{price|pence}", 3, 7, 19, 11, 16, bold: true, align: TextAlign.Center));
        return doc;
    }

    // -------------------------------------------------------------------- food
    public static LabelDocument WeighLabel()
    {
        // Meat is passed in the position where other templates pass inline CSV text.
        var doc = Doc("Weigh / butcher label", "Food", 58, 60, Meat);

        doc.Elements.Add(T("Product name", "{name}", 2, 1.5, 54, 8, 12, true, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(Line(2, 10.5, 54, 0.3));
        // The three captions share one row with starts at 2, 20 and 38 and widths of 18. They are
        // aligned left, centre and right, and the values on the next row follow the same columns.
        doc.Elements.Add(T("Weight label", "Net weight", 2, 12, 18, 4, 6));
        doc.Elements.Add(T("Per kg label", "Price per kg", 20, 12, 18, 4, 6, align: TextAlign.Center));
        doc.Elements.Add(T("To pay label", "Price", 38, 12, 18, 4, 6, align: TextAlign.Right));
        doc.Elements.Add(T("Weight", "{weight_kg} kg", 2, 16, 18, 6, 10, bold: true));
        doc.Elements.Add(T("Per kg", "{price_per_kg|money}", 20, 16, 18, 6, 10, align: TextAlign.Center));
        // The price value starts earlier and is wider than its caption, at 34 with width 22. Its
        // right edge, 34 + 22 = 56, still lines up with the caption's 38 + 18.
        doc.Elements.Add(T("Price", "{price|money}", 34, 15, 22, 8, 16, bold: true, align: TextAlign.Right));
        doc.Elements.Add(T("Packed", "Packed: {today|dd/MM/yy}", 2, 24.5, 26, 4.5, 7));
        // Use by applies a +3 offset to today, where the packed line uses plain today. Both lines
        // print with the two-digit year pattern dd/MM/yy.
        doc.Elements.Add(T("Use by", "Use by: {today+3|dd/MM/yy}", 28, 24.5, 28, 4.5, 7, bold: true, align: TextAlign.Right));
        doc.Elements.Add(T("Storage", "Keep refrigerated 0-5°C. Cook thoroughly.", 2, 29.5, 54, 4, 6));
        // EAN-13 encodes 13 digits, the last a check digit, so the barcode column must hold digits
        // the symbology accepts.
        var bc = B("{barcode}", Symbology.EAN13, 6, 34.5, 46, 19);
        bc.FitWidth = true;
        bc.TextSizePt = 7;
        doc.Elements.Add(bc);
        doc.Elements.Add(T("Business", "Sample Butchers · Sampletown AB1 2CD", 2, 55, 54, 4, 6, align: TextAlign.Center));
        return doc;
    }

    public static LabelDocument PrepackedFood()
    {
        var doc = Doc("Prepacked food label", "Food", 100, 75, Prepacked);

        // Sets a 3 mm gap on the stock. The returns, fragile and GS1 layouts set the same value.
        doc.Stock.GapMm = 3;
        doc.Elements.Add(T("Product name", "{name}", 3, 2, 66, 8, 16, bold: true));
        doc.Elements.Add(T("Net quantity", "{net_qty}", 70, 2, 27, 8, 16, bold: true, align: TextAlign.Right));
        doc.Elements.Add(Line(3, 11, 94, 0.3));
        doc.Elements.Add(T("Ingredients", "INGREDIENTS: {ingredients}", 3, 12.5, 58, 30, 7, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Allergen note", "For allergens, see ingredients in **bold**.", 3, 43, 58, 4, 6));
        doc.Elements.Add(Box(63, 12.5, 34, 37, 0.3));
        doc.Elements.Add(T("Nutrition title", "NUTRITION per 100g", 64, 13, 32, 4.5, 6.5, bold: true));
        // A single string holds all seven nutrition rows. Lines are separated by \n, and two
        // leading spaces indent the two "of which" rows under their parents.
        doc.Elements.Add(T("Nutrition", "Energy {energy}\nFat {fat}\n  of which saturates {saturates}\nCarbohydrate {carbs}\n  of which sugars {sugars}\nProtein {protein}\nSalt {salt}",
            64, 18, 32, 31, 6.5, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Storage", "{storage}", 3, 48, 58, 8, 7, false, TextAlign.Left, TextFit.WrapAndShrink));

        // Uses an object initializer so the band can set Inverse together with middle vertical
        // alignment. X 3 plus W 58 ends at 61, the same span as the ingredients text above.
        var use = new TextElement
        {
            Name = "Use by",
            Text = "USE BY {today+3|dd/MM/yyyy}",
            X = 3, Y = 57, W = 58, H = 7,
            FontSizePt = 11, Bold = true, Inverse = true,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
        };
        doc.Elements.Add(use);
        doc.Elements.Add(T("Business", "{business}", 3, 66, 94, 6, 7, false, TextAlign.Left, TextFit.WrapAndShrink));
        // The batch text is built only from the today token in yyMMdd form, so it takes no value
        // from the data row.
        doc.Elements.Add(T("Batch", "Batch {today|yyMMdd}", 63, 51, 34, 4, 6, align: TextAlign.Right));
        return doc;
    }

    public static LabelDocument AllergenWarning()
    {
        // Each allergen value is wrapped in double quotes because it contains commas. Under
        // standard CSV quoting, "MILK, NUTS (almond, cashew)" therefore stays one field rather
        // than splitting into three.
        var doc = Doc("Allergen warning", "Food", 50, 30,
            "name,allergens\n" +
            "Chicken Korma,\"MILK, NUTS (almond, cashew)\"\n" +
            "Garlic Naan,\"GLUTEN (wheat), MILK\"\n" +
            "Prawn Puri,\"CRUSTACEANS, GLUTEN (wheat)\"");
        doc.Elements.Add(Box(1, 1, 48, 28, 0.8, fill: false, r: 2));
        // The header sets Inverse together with explicit hex BackgroundColor and TextColor values.
        // The returns and PAT headers repeat this pattern.
        doc.Elements.Add(new TextElement { Name = "Header", Text = "ALLERGY ADVICE", X = 1, Y = 1, W = 48, H = 7,
            FontSizePt = 11, Bold = true, Inverse = true, BackgroundColor = "#C62828", TextColor = "#FFFFFF",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle });
        doc.Elements.Add(T("Name", "{name}", 3, 9, 44, 5, 8));
        doc.Elements.Add(T("Contains", "CONTAINS: {allergens}", 3, 14.5, 44, 13, 10, true, TextAlign.Left, TextFit.WrapAndShrink));
        return doc;
    }

    public static LabelDocument DayDot()
    {
        // Each sample row pairs an item with a shelf life in days and a staff code. These are read
        // back through {item}, {shelf_life_days} and {staff}.
        var doc = Doc("Kitchen day-dot / rotation", "Food", 50, 50,
            "item,shelf_life_days,staff\nCooked rice,1,KA\nOnion bhaji mix,2,SM\nMint yoghurt sauce,3,KA");
        // Two pipe stages are chained here: dddd is the .NET full day-name pattern, and upper is
        // applied to the result.
        doc.Elements.Add(new TextElement { Name = "Day", Text = "{today|dddd|upper}",
            X = 0, Y = 0, W = 50, H = 12, FontSizePt = 20, Bold = true, Inverse = true,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle });
        doc.Elements.Add(T("Item", "{item}", 2, 13.5, 46, 9, 13, true, TextAlign.Center, TextFit.WrapAndShrink));
        // Takes the date part from today and the time part from now, so both come from separate
        // tokens on one line.
        doc.Elements.Add(T("Prepared", "Prepared  {today|dd/MM}  {now|HH:mm}", 2, 24, 46, 5.5, 8));
        doc.Elements.Add(T("Use by", "Use by  {today+1|ddd dd/MM}", 2, 30, 46, 7, 11, bold: true));
        doc.Elements.Add(T("Shelf life", "Shelf life: {shelf_life_days} day(s) · check use-by", 2, 38, 46, 4.5, 6));
        doc.Elements.Add(T("Staff", "Staff: {staff}", 2, 43.5, 46, 5, 8));
        return doc;
    }

    public static LabelDocument BagSeal()
    {
        var doc = Doc("Delivery bag seal", "Food", 76, 25, Orders);
        doc.Elements.Add(Box(1, 1, 74, 23, 0.6, fill: false, r: 2));
        doc.Elements.Add(T("Sealed", "SEALED FOR YOUR SAFETY", 3, 2.5, 48, 6, 10, bold: true));
        doc.Elements.Add(T("Message", "Do not accept if this seal is broken", 3, 9, 48, 4.5, 7));
        doc.Elements.Add(T("Order", "Order #{order_no} · {now|HH:mm}", 3, 15, 48, 6, 9, bold: true));
        // The QR data puts a fixed ORDER- prefix before the order number, so the encoded text
        // differs from the printed #{order_no}. X 55 plus W 19 ends at 74, 2 mm inside the 76 mm
        // width.
        doc.Elements.Add(new BarcodeElement { Name = "QR", Data = "ORDER-{order_no}", Symbology = Symbology.QRCode,
            X = 55, Y = 3, W = 19, H = 19, ShowText = false });
        return doc;
    }

    public static LabelDocument DeliveryOrder()
    {
        var doc = Doc("Delivery order label", "Food", 76, 51, Deliveries);
        // The 24 × 11 order block sits in the top-left corner. The paid and time lines start at
        // 26, just past its right edge.
        doc.Elements.Add(new TextElement { Name = "Order", Text = "#{order_no}", X = 0, Y = 0, W = 24, H = 11,
            FontSizePt = 20, Bold = true, Inverse = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle });
        doc.Elements.Add(T("Paid", "{paid}", 26, 0.5, 48, 6, 12, bold: true, align: TextAlign.Right));
        doc.Elements.Add(T("Time", "{now|HH:mm}", 26, 6, 48, 5, 9, align: TextAlign.Right));
        doc.Elements.Add(T("Customer", "{customer} · {phone}", 2, 12.5, 72, 6, 10, bold: true));
        // The upper filter is applied only to the postcode; the address placeholder carries no
        // filter.
        doc.Elements.Add(T("Address", "{address} {postcode|upper}", 2, 18.5, 72, 9, 9, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(Line(2, 28.5, 72, 0.3));
        doc.Elements.Add(T("Items", "{items}", 2, 30, 72, 19, 8, false, TextAlign.Left, TextFit.WrapAndShrink));
        return doc;
    }

    public static LabelDocument Dispensing()
    {
        var doc = Doc("Pharmacy dispensing label", "Pharmacy", 70, 35, Prescriptions);
        doc.Elements.Add(T("Medicine", "{qty} x {medicine}", 2, 1, 66, 5, 8, bold: true));
        doc.Elements.Add(T("Directions", "{directions}", 2, 6, 66, 10, 7.5, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Warning", "{warning}", 2, 16, 66, 5, 6, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Patient", "{patient}", 2, 21.5, 42, 4.5, 7, bold: true));
        doc.Elements.Add(T("Date", "{today|dd/MM/yyyy}", 44, 21.5, 24, 4.5, 7, align: TextAlign.Right));
        doc.Elements.Add(T("Children", "Keep out of the reach and sight of children", 2, 26, 66, 4, 6, bold: true));
        doc.Elements.Add(T("Pharmacy", "Sample Pharmacy, 1 Example Street, Sampletown AB1 2CD · 01632 960000", 2, 30.5, 66, 4, 5));
        return doc;
    }

    // --------------------------------------------------------------- logistics
    public static LabelDocument Gs1Logistics()
    {
        // The pallet layout on 100 × 150 stock is built around two GS1-128 barcodes, with the
        // readable fields above them.
        var doc = Doc("GS1 logistics label (SSCC)", "Logistics", 100, 150, Pallets);
        doc.Stock.GapMm = 3;

        doc.Elements.Add(T("From", "FROM: Sample Trading Ltd, 1 Example Street, Sampletown AB1 2CD", 4, 3, 92, 5, 8));
        doc.Elements.Add(T("To", "TO: {customer}", 4, 8.5, 92, 5, 8, bold: true));
        doc.Elements.Add(Line(4, 15, 92, 0.5));
        doc.Elements.Add(T("SSCC title", "SSCC", 4, 17, 20, 5, 9, bold: true));
        doc.Elements.Add(T("SSCC", "{sscc}", 4, 22, 92, 8, 16, bold: true));
        doc.Elements.Add(T("Content", "CONTENT (GTIN)  {gtin}", 4, 31, 92, 5, 9));
        doc.Elements.Add(T("Product", "{product}", 4, 36.5, 92, 6, 11, bold: true));
        doc.Elements.Add(T("Count", "COUNT  {count}", 4, 43.5, 44, 5.5, 10));
        doc.Elements.Add(T("Batch", "BATCH  {batch}", 50, 43.5, 46, 5.5, 10));
        doc.Elements.Add(T("Best before", "BEST BEFORE (yymmdd)  {best_before}", 4, 49.5, 92, 5.5, 10));
        doc.Elements.Add(Line(4, 57, 92, 0.5));

        // Bracketed GS1 application identifiers label each field. (02) is the GTIN of contained
        // items, (15) the best-before date as YYMMDD, (37) the item count and (10) the batch or
        // lot. The BEST BEFORE caption above uses the same yymmdd form.
        var content = B("(02){gtin}(15){best_before}(37){count}(10){batch}", Symbology.GS1_128, 4, 60, 92, 38);
        content.Name = "Content barcode";
        content.TextSizePt = 8;
        doc.Elements.Add(content);

        // (00) is the SSCC identifier, whose value is 18 digits ending in a check digit. It gets
        // its own barcode below the content barcode, at Y 103.
        var sscc = B("(00){sscc}", Symbology.GS1_128, 4, 103, 92, 40, 3);
        sscc.Name = "SSCC barcode";
        sscc.TextSizePt = 9;
        doc.Elements.Add(sscc);
        return doc;
    }

    public static LabelDocument ReturnsLabel()
    {
        var doc = Doc("Returns label", "Logistics", 100, 75,
            "rma,customer,reason\n" +
            "RMA-20451,Sample Customer,Faulty item\n" +
            "RMA-20452,Test Customer,Wrong size");
        doc.Stock.GapMm = 3;
        doc.Elements.Add(new TextElement { Name = "Header", Text = "RETURNS", X = 0, Y = 0, W = 100, H = 11,
            FontSizePt = 20, Bold = true, Inverse = true, BackgroundColor = "#1565C0", TextColor = "#FFFFFF",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle });

        doc.Elements.Add(T("Return to", "RETURN TO:", 4, 13, 40, 4.5, 8, bold: true));
        doc.Elements.Add(T("Address", "Returns Department\nSample Trading Ltd\n1 Example Street\nSampletown AB1 2CD",
            4, 18, 55, 22, 11, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("From", "From: {customer}\nReason: {reason}", 62, 13, 34, 14, 8, false, TextAlign.Left, TextFit.WrapAndShrink));
        // The barcode carries only {rma}, for example RMA-20451 from the first sample row. Code
        // 128 encodes letters and hyphens as well as digits.
        doc.Elements.Add(B("{rma}", Symbology.Code128, 6, 44, 88, 27, 3));
        return doc;
    }

    public static LabelDocument Fragile()
    {
        // Passes an empty sample string. Every element below is fixed text with no braced
        // placeholders.
        var doc = Doc("Fragile / handle with care", "Logistics", 100, 50, "");
        doc.Stock.GapMm = 3;
        doc.Elements.Add(Box(1.5, 1.5, 97, 47, 1.2, fill: false, r: 3));
        doc.Elements.Add(T("Fragile", "FRAGILE", 5, 4, 90, 20, 44, bold: true, align: TextAlign.Center));
        doc.Elements.Add(T("Handle", "HANDLE WITH CARE · THIS WAY UP ↑", 5, 26, 90, 9, 14, bold: true, align: TextAlign.Center));
        doc.Elements.Add(T("Do not", "Do not drop · Do not stack", 5, 37, 90, 7, 10, align: TextAlign.Center));
        return doc;
    }

    public static LabelDocument BinLabel()
    {
        // The 76 × 25 given to Doc is the millimetre size of the 3 × 1 in in the title: 3 × 25.4 =
        // 76.2 and 1 × 25.4 = 25.4, rounded down.
        var doc = Doc("Bin / shelf location 3 × 1 in", "Logistics", 76, 25, Locations);
        doc.Elements.Add(T("Location", "{location}", 2, 1, 34, 14, 26, bold: true));
        doc.Elements.Add(T("Zone", "{zone}", 2, 16, 34, 7, 7, false, TextAlign.Left, TextFit.WrapAndShrink));
        // Encodes the same {location} value that is printed in large text on the left half.
        var bc = B("{location}", Symbology.Code128, 38, 2, 36, 21, module: 2, text: false);
        bc.FitWidth = true;
        doc.Elements.Add(bc);
        return doc;
    }

    // ------------------------------------------------------------------ office
    public static LabelDocument PatTest()
    {
        // Both sample rows share one tester and differ only by asset number.
        var doc = Doc("PAT test label", "Office", 50, 25,
            "tester,asset\nTester 1,PF-00012\nTester 1,PF-00013");
        doc.Elements.Add(new TextElement { Name = "Header", Text = "PASSED", X = 0, Y = 0, W = 50, H = 7,
            FontSizePt = 14, Bold = true, Inverse = true, BackgroundColor = "#2E7D32", TextColor = "#FFFFFF",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle });
        doc.Elements.Add(T("Title", "Electrical safety test", 2, 7.5, 46, 4, 7, bold: true, align: TextAlign.Center));
        doc.Elements.Add(T("Tested", "Tested: {today|dd/MM/yyyy}", 2, 12, 46, 4, 7));
        // Next test applies a +1y offset to today, against the Tested line's plain today. Both
        // dates use the dd/MM/yyyy pattern.
        doc.Elements.Add(T("Next", "Next test: {today+1y|dd/MM/yyyy}", 2, 16, 46, 4, 7, bold: true));
        doc.Elements.Add(T("By", "By: {tester} · Asset {asset}", 2, 20.5, 46, 4, 6));
        return doc;
    }
}
