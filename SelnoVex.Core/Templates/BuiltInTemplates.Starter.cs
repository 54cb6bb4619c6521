/*
 * Builds a catalogue of ready-made label designs. Each public factory creates a document through
 * Doc with a display name, a category, two size values and sample data. It then appends text,
 * line, box and barcode elements in order and returns the document. Element text draws on data
 * fields through brace placeholders such as {name} or {price|pence}, where a pipe suffix carries a
 * format. A4Sheet starts from ShelfEdge, then replaces its stock, sheet layout and elements.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates;

public static partial class BuiltInTemplates
{
    /// <summary>
    /// Name, size and price sit above a rule at Y 16.5, and the EAN-13 runs from 17.5 to 28.5,
    /// which leaves 1.5 below it on the 30-high label. The price starts at X 22, right of the
    /// 20-wide size and unit-price column.
    /// </summary>
    public static LabelDocument ShelfEdge()
    {
        var doc = Doc("Shelf-edge price", "Retail", 50, 30, Groceries);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.5, 46, 5, 10, true));
        doc.Elements.Add(T("Size", "{size}", 2, 6.5, 20, 3.5, 7));
        doc.Elements.Add(T("Price", "{price|pence}", 22, 6, 26, 10, 26, true, TextAlign.Right));
        // This line reads the price, unit_qty and unit fields for the unit price, and the unit
        // field again for the unit name.
        doc.Elements.Add(T("Unit price", "{unitprice:price,unit_qty,unit|money} per {unitname:unit}", 2, 10.5, 20, 3.5, 6));
        doc.Elements.Add(Line(2, 16.5, 46, 0.3));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 8, 17.5, 34, 11, 2));
        return doc;
    }

    public static LabelDocument WasNow()
    {
        var doc = Doc("Was / now price", "Retail", 60, 40, Groceries);
        // The box covers the same 0,0 to 60 by 8 strip as the banner text added next.
        doc.Elements.Add(Box(0, 0, 60, 8, 0.3, true, 0));
        doc.Elements.Add(new TextElement { Name = "Banner", Text = "PRICE DROP", X = 0, Y = 0, W = 60, H = 8,
            FontSizePt = 14, Bold = true, Inverse = true, BackgroundColor = "#C62828", TextColor = "#FFFFFF",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle });
        doc.Elements.Add(T("Product name", "{name} {size}", 2, 9, 56, 6, 10, true));
        // The was price is held in a variable so Strikethrough and PrintIfField can be set before
        // it is added. PrintIfField names was_price, the same field the text reads.
        var was = T("Was price", "Was {was_price|money}", 2, 16, 24, 6, 11);
        was.Strikethrough = true;
        was.PrintIfField = "was_price";
        doc.Elements.Add(was);
        // The now price fills X 26 to 58. The was price at rows 16 to 22 stays left of X 26, so
        // the two do not collide.
        doc.Elements.Add(T("Now price", "{price|pence}", 26, 15, 32, 13, 32, true, align: TextAlign.Right));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 2, 29, 30, 10, 1));
        doc.Elements.Add(T("Date", "{today|dd/MM/yy}", 40, 34, 18, 4, 6, false, TextAlign.Right));
        return doc;
    }

    public static LabelDocument MultiBuy()
    {
        var doc = Doc("Multi-buy offer", "Retail", 58, 40, Groceries);
        // The 0.6 outline is inset by 1 on each side: 1 plus 56 reaches 57 of the 58 width, and 1
        // plus 38 reaches 39 of 40.
        doc.Elements.Add(Box(1, 1, 56, 38, 0.6, false, 2));
        doc.Elements.Add(T("Offer", "{offer}", 3, 3, 52, 14, 28, true, TextAlign.Center));
        // [^1] is the offer text added on the line above, so its PrintIfField is set without a
        // local variable.
        doc.Elements[^1].PrintIfField = "offer";
        doc.Elements.Add(T("Product name", "{name} {size}", 3, 18, 52, 6, 10, false, TextAlign.Center));
        doc.Elements.Add(T("Single price", "Single item {price|money}", 3, 24, 52, 4.5, 8, false, TextAlign.Center));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 14, 29, 30, 9, 1));
        return doc;
    }

    public static LabelDocument ProductBarcode()
    {
        var doc = Doc("Product barcode", "Retail", 40, 30, Groceries);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.5, 36, 7, 9, true, align: TextAlign.Center,
            fit: TextFit.WrapAndShrink));
        // The following line casts the element just added back to BarcodeElement to set FitWidth.
        // If anything else were added between the two lines, the cast would throw at run time.
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 3, 10, 34, 18, 2));
        ((BarcodeElement)doc.Elements[^1]).FitWidth = true;
        return doc;
    }

    public static LabelDocument PriceSticker()
    {
        var doc = Doc("Price sticker", "Retail", 38, 25, Groceries);
        // The price fills rows 1 to 11 and the barcode fills 12 to 24 of the 25 height. The cast
        // after the barcode again relies on it being the last element added.
        doc.Elements.Add(T("Price", "{price|money}", 1, 1, 36, 10, 22, true, align: TextAlign.Center));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 3, 12, 32, 12, 1));
        ((BarcodeElement)doc.Elements[^1]).FitWidth = true;
        return doc;
    }

    public static LabelDocument DeliPrep()
    {
        var doc = Doc("Deli / food prep", "Food", 58, 40, Deli);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.5, 54, 8, 14, true, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(Line(2, 10.5, 54, 0.3));
        // The prepared and use-by lines both read {today}. The use-by placeholder adds +3 before
        // its date pattern, and that pattern uses .NET custom date format letters.
        doc.Elements.Add(T("Prepared", "Prepared: {today|ddd dd/MM/yy}", 2, 12, 54, 5, 9));
        doc.Elements.Add(new TextElement { Name = "Use by", Text = "USE BY: {today+3|ddd dd/MM/yy}", X = 2, Y = 18, W = 54, H = 8,
            FontSizePt = 14, Bold = true, Inverse = true, BackgroundColor = "#C62828", TextColor = "#FFFFFF",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle });
        doc.Elements.Add(T("Storage", "{storage}", 2, 27.5, 54, 5, 7));
        doc.Elements.Add(T("Staff", "Staff: {staff}", 2, 33, 30, 5, 7));
        // Time shares the Y 33 row with Staff: the staff text ends at X 32 and the time starts at
        // 34.
        doc.Elements.Add(T("Time", "{now|HH:mm}", 34, 33, 22, 5, 7, false, TextAlign.Right));
        return doc;
    }

    public static LabelDocument Ppds()
    {
        // Ingredients get the largest area, 33 high from Y 9 to 42, and WrapAndShrink handles long
        // lists. The note, rule, use-by and business lines then stack at 42.5, 47, 48 and 53.5,
        // ending at 58 of the 60 height.
        var doc = Doc("Natasha's Law (PPDS)", "Food", 58, 60, PpdsData);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.5, 54, 7, 12, true, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Ingredients", "INGREDIENTS: {ingredients}", 2, 9, 54, 33, 7, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Allergen note", "Allergens are shown in **bold**.", 2, 42.5, 54, 4, 6));
        doc.Elements.Add(Line(2, 47, 54, 0.3));
        doc.Elements.Add(T("Use by", "Use by: {today+2|dd/MM/yyyy}", 2, 48, 54, 5, 9, true));
        doc.Elements.Add(T("Business", "{business}", 2, 53.5, 54, 4.5, 6));
        return doc;
    }

    public static LabelDocument Takeaway()
    {
        var doc = Doc("Takeaway order", "Food", 58, 40, Orders);
        // The order number block covers the top-left 26 by 10. Unlike the banners in the other
        // designs, it sets Inverse without explicit colours.
        doc.Elements.Add(new TextElement { Name = "Order no", Text = "#{order_no}", X = 0, Y = 0, W = 26, H = 10,
            FontSizePt = 22, Bold = true, Inverse = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle });
        // Channel and time split the right column into rows 0 to 5 and 5 to 10, level with the
        // order block.
        doc.Elements.Add(T("Channel", "{channel|upper}", 28, 0, 28, 5, 10, true, TextAlign.Right));
        doc.Elements.Add(T("Time", "{now|HH:mm}", 28, 5, 28, 5, 9, false, TextAlign.Right));
        doc.Elements.Add(T("Customer", "{customer}", 2, 11, 54, 6, 12, true));
        doc.Elements.Add(T("Items", "{items}", 2, 18, 54, 20, 9, fit: TextFit.WrapAndShrink));
        return doc;
    }

    public static LabelDocument Shipping()
    {
        // The sample data is inline CSV: a header of five field names, then two rows. Each quoted
        // address field contains a newline, so each address spans two lines inside one field.
        var doc = Doc("Shipping label", "Logistics", 100, 150,
            "to_name,to_address,to_postcode,order_no,weight\nSample Customer,\"1 Sample Street\nAnytown\",AB1 2CD,PF-100245,1.2 kg\nTest Customer,\"2 Example Road\nSometown\",EF3 4GH,PF-100246,0.8 kg");
        // This overrides the gap set through Doc for this 100 by 150 stock.
        doc.Stock.GapMm = 3;
        doc.Elements.Add(T("From", "FROM: Northwind Labels Ltd, 1 Example Street, Sampletown ZZ1 1ZZ", 3, 3, 94, 6, 8));
        doc.Elements.Add(Line(3, 10, 94, 0.5));
        doc.Elements.Add(T("To label", "DELIVER TO", 3, 12, 60, 5, 9, true));
        doc.Elements.Add(T("Name", "{to_name}", 3, 18, 94, 9, 18, true));
        // The address box is 22 high and uses WrapAndShrink, so the multi-line sample addresses
        // fit.
        doc.Elements.Add(T("Address", "{to_address}", 3, 28, 94, 22, 14, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Postcode", "{to_postcode|upper}", 3, 51, 94, 14, 34, true));
        doc.Elements.Add(Line(3, 67, 94, 0.5));
        doc.Elements.Add(T("Order", "Order {order_no}", 3, 70, 60, 7, 12, true));
        doc.Elements.Add(T("Weight", "{weight}", 64, 70, 33, 7, 12, false, TextAlign.Right));
        // The Code128 and the QR below both encode {order_no}, the same value printed in the Order
        // text.
        doc.Elements.Add(B("{order_no}", Symbology.Code128, 8, 80, 84, 30, 3));
        doc.Elements.Add(new BarcodeElement { Name = "QR", Data = "{order_no}", Symbology = Symbology.QRCode, X = 35, Y = 115, W = 30, H = 30 });
        return doc;
    }

    public static LabelDocument AssetTag()
    {
        // The serial text and the QR use the identical PF-{counter|00000} template, so both carry
        // the same string. The QR sits at X 31 to 48, right of the text column that ends at 30.
        var doc = Doc("Asset tag", "Logistics", 50, 25, "");
        doc.Elements.Add(T("Owner", "PROPERTY OF NORTHWIND LABELS", 2, 1.5, 28, 5, 7, true));
        doc.Elements.Add(T("Serial", "PF-{counter|00000}", 2, 8, 28, 8, 16, true));
        doc.Elements.Add(T("Contact", "If found call 01632 960000", 2, 18, 28, 5, 6));
        doc.Elements.Add(new BarcodeElement { Name = "QR", Data = "PF-{counter|00000}", Symbology = Symbology.QRCode, X = 31, Y = 2, W = 17, H = 17, ShowText = false });
        return doc;
    }

    public static LabelDocument A4Sheet()
    {
        // The design reuses ShelfEdge for everything it does not overwrite below.
        var doc = ShelfEdge();
        doc.Name = "A4 price labels (21-up)";
        doc.Category = "Sheets";
        // The stock is replaced with a new object rather than edited, so every size property is
        // set here.
        doc.Stock = new LabelStock { WidthMm = 63.5, HeightMm = 38.1, GapMm = 0, CornerRadiusMm = 2 };
        // Rows tile the page exactly: 15.15 plus 7 times 38.1 is 281.85, and adding the 15.15
        // bottom margin gives 297, the A4 height. Columns sit 66 apart on 63.5-wide labels, so the
        // gap between them is 2.5. The third column ends at 7.75 plus 132 plus 63.5, which is
        // 203.25, inside the 210 A4 width.
        doc.Sheet = new SheetLayout { Columns = 3, Rows = 7, TopMarginMm = 15.15, LeftMarginMm = 7.75,
            HorizontalPitchMm = 66, VerticalPitchMm = 38.1 };
        doc.Dpi = 300;
        doc.Target = PrintTarget.A4Sheet;
        // Clearing drops the 50 by 30 layout inherited from ShelfEdge. Without it, both layouts
        // would stack on each label.
        doc.Elements.Clear();
        doc.Elements.Add(T("Product name", "{name}", 3, 2, 57.5, 7, 12, true));
        doc.Elements.Add(T("Size", "{size}", 3, 9, 25, 5, 8));
        doc.Elements.Add(T("Price", "{price|pence}", 28, 8, 32.5, 13, 30, true, TextAlign.Right));
        doc.Elements.Add(T("Unit price", "{unitprice:price,unit_qty,unit|money} per {unitname:unit}", 3, 14, 25, 5, 7));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 14, 23, 35, 13, 2));
        return doc;
    }

    /// <summary>
    /// Replaces the stock with a new LabelStock of the given size, with gap and corner radius
    /// defaulting to 2. It returns the same document so it can wrap a factory call.
    /// </summary>
    private static LabelDocument Sized(LabelDocument d, double w, double h, double gap = 2, double radius = 2)
    {
        d.Stock = new LabelStock { WidthMm = w, HeightMm = h, GapMm = gap, CornerRadiusMm = radius };
        return d;
    }

    public static LabelDocument MiniPrice()
    {
        // The price takes the top 9 of the 15 height, and the name sits in the remaining strip
        // from 9.5 to 14.
        var doc = Doc("Mini price tag", "Small", 30, 15, Groceries);
        doc.Elements.Add(T("Price", "{price|pence}", 1, 0.5, 28, 9, 20, true, align: TextAlign.Center));
        doc.Elements.Add(T("Name", "{name}", 1, 9.5, 28, 4.5, 6, false, align: TextAlign.Center));
        return doc;
    }

    public static LabelDocument SmallBarcode()
    {
        var doc = Doc("Small barcode", "Small", 30, 20, Groceries);
        doc.Elements.Add(T("Name", "{name}", 1, 0.5, 28, 4, 6, true, align: TextAlign.Center));
        // The barcode is kept in a variable so FitWidth and a smaller 6 pt TextSizePt can be set
        // before it is added.
        var bc = B("{barcode}", Symbology.EAN13, 1.5, 5, 27, 14, 1);
        bc.FitWidth = true;
        bc.TextSizePt = 6;
        doc.Elements.Add(bc);
        return doc;
    }

    public static LabelDocument StockCode()
    {
        var doc = Doc("Stock code", "Small", 40, 20, StockData);
        doc.Elements.Add(T("SKU", "{sku}", 1.5, 0.5, 37, 5, 10, true));
        doc.Elements.Add(T("Name", "{name}", 1.5, 5, 37, 4, 6));
        // The SKU is both printed as bold text and encoded as Code128, so the human-readable code
        // matches the scan.
        var bc = B("{sku}", Symbology.Code128, 1.5, 9.5, 37, 9.5, 2, false);
        bc.FitWidth = true;
        doc.Elements.Add(bc);
        return doc;
    }

    public static LabelDocument CableTag()
    {
        var doc = Doc("Cable / asset mini", "Small", 38, 13, "");
        // The DataMatrix is 11 square at 1,1, which fits the 13 height. Its template drops the
        // hyphen used by the asset tag, and the serial text beside it starts at X 13.5 with the
        // same template.
        doc.Elements.Add(new BarcodeElement
        {
            Name = "DataMatrix", Data = "PF{counter|00000}", Symbology = Symbology.DataMatrix,
            X = 1, Y = 1, W = 11, H = 11, ShowText = false
        });
        doc.Elements.Add(T("Serial", "PF{counter|00000}", 13.5, 1, 23.5, 6, 11, true));
        doc.Elements.Add(T("Owner", "Northwind Labels", 13.5, 7, 23.5, 5, 6));
        return doc;
    }

    public static LabelDocument CoffeeOrder()
    {
        var doc = Doc("Coffee order sticker", "Food", 50, 25, Coffee);
        // The order block is 25 high, the full height passed to Doc. The text column starts at X
        // 16, just right of the block's 14 width.
        doc.Elements.Add(new TextElement { Name = "Order no", Text = "{order_no}", X = 0, Y = 0, W = 14, H = 25,
            FontSizePt = 20, Bold = true, Inverse = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle });
        doc.Elements.Add(T("Name", "{name}", 16, 1, 32, 5.5, 11, true));
        doc.Elements.Add(T("Item", "{item}", 16, 7, 32, 6, 9));
        doc.Elements.Add(T("Notes", "{notes}", 16, 13.5, 32, 6, 8, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Time", "{now|HH:mm}", 16, 20, 32, 4, 7, false, TextAlign.Right));
        return doc;
    }

    public static LabelDocument ShelfWide()
    {
        var doc = Doc("Shelf-edge wide", "Retail", 70, 30, Groceries);
        doc.Elements.Add(T("Product name", "{name}", 2, 1.5, 44, 6, 11, true));
        doc.Elements.Add(T("Size", "{size}", 2, 7.5, 22, 4, 8));
        doc.Elements.Add(T("Unit price", "{unitprice:price,unit_qty,unit|money} per {unitname:unit}", 2, 11.5, 30, 4, 7));
        doc.Elements.Add(T("Price", "{price|pence}", 34, 6, 34, 14, 34, true, TextAlign.Right));
        // The badge sits at X 48 to 68, right of the product name that ends at 46. Like the text
        // it shows, it names offer in PrintIfField.
        var badge = new TextElement { Name = "Offer badge", Text = "{offer}", X = 48, Y = 1, W = 20, H = 5,
            FontSizePt = 8, Bold = true, Inverse = true, BackgroundColor = "#E65100", TextColor = "#FFFFFF",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle, PrintIfField = "offer" };
        doc.Elements.Add(badge);
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 2, 17, 30, 12, 1));
        doc.Elements.Add(T("Date", "{today|dd/MM/yy}", 50, 25, 18, 4, 6, false, TextAlign.Right));
        return doc;
    }

    public static LabelDocument ProductInfo()
    {
        // The QR encodes {url} at X 50 to 72, beside the description, which spans X 3 to 47 and
        // wraps and shrinks to fit.
        var doc = Doc("Product info + QR", "Retail", 75, 50, Info);
        doc.Elements.Add(T("Product name", "{name}", 3, 2, 69, 7, 14, true));
        doc.Elements.Add(Line(3, 10, 69, 0.3));
        doc.Elements.Add(T("Description", "{description}", 3, 12, 44, 22, 9, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(new BarcodeElement { Name = "QR", Data = "{url}", Symbology = Symbology.QRCode, X = 50, Y = 12, W = 22, H = 22, ShowText = false });
        doc.Elements.Add(T("Price", "{price|money}", 3, 36, 44, 12, 26, true));
        doc.Elements.Add(T("Scan", "Scan for details", 48, 36, 26, 4, 6, false, TextAlign.Center));
        return doc;
    }
}
