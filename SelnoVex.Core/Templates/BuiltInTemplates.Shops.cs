/*
 * Builds the shop-facing label gallery and the retail, food, round and counter templates it points
 * to. ShopGallery yields one Gallery entry per template, each pairing a title, category and
 * description with a factory method and the shop kinds that should see it; a template can carry
 * several shop kinds, so it appears under each of them. Each factory builds a new LabelDocument
 * through Doc and then adds elements positioned in millimetres within the stated label size.
 * Badge, Circle and Qr are small builders that keep repeated styling in one place. Text holding
 * {placeholders} is filled from data at print time, and a pipe adds a formatter such as money or a
 * date pattern.
 */
using SelnoVex.Core.Model;
using static SelnoVex.Core.Templates.BuiltInTemplates;

namespace SelnoVex.Core.Templates;

// The shop gallery (which kinds of shop see each template) and the retail, round and counter templates.
public static partial class BuiltInTemplates
{
    /// <summary>
    /// Entries are yielded lazily in source order, so whoever enumerates the gallery sees them in
    /// this order. Each entry holds a reference to a factory method rather than a built document,
    /// so a template is only built when that method is called.
    /// </summary>
    private static IEnumerable<Gallery> ShopGallery()
    {
        // The final arguments are the shop kinds that see this entry; the measurements quoted in
        // the description repeat the width and height passed to Doc in the matching factory.
        yield return new Gallery("Fruit & veg price card", "Retail",
            "Loose produce: name, variety, class, country of origin (in full) and price per kg or each · 70 × 50 mm",
            FruitVeg, ShopGrocery);
        yield return new Gallery("Member price shelf label", "Retail",
            "Loyalty / member price beside the normal price, with barcode · 70 × 30 mm",
            MemberPrice, ShopGrocery);
        yield return new Gallery("Age-restricted shelf label", "Retail",
            "Price with a Challenge 25 badge for alcohol, knives, energy drinks · 70 × 30 mm",
            AgeRestricted, ShopGrocery);
        // Listed for both grocery and fashion shops, so the same template shows under two shop
        // kinds.
        yield return new Gallery("New line shelf talker", "Retail",
            "\"NEW\" badge, product name and price · 50 × 30 mm", NewLine, ShopGrocery, ShopFashion);
        yield return new Gallery("Spice / dry goods packet", "Food",
            "Repacked rice, spices, dals and nuts: name, net weight, ingredients with allergens, origin, packed by, best before, barcode · 76 × 51 mm",
            SpicePacket, ShopGrocery, ShopButcher);
        yield return new Gallery("Best-before date sticker", "Small",
            "Replaces a date gun: best before date worked out from today · 30 × 15 mm",
            BestBeforeSticker, ShopGrocery, ShopCafe);
        yield return new Gallery("Percent-off sticker", "Round",
            "Round clearance sticker, e.g. −50% · Ø 30 mm", PercentOff, ShopGrocery, ShopFashion);
        yield return new Gallery("Wine shelf label", "Retail",
            "Wine name, grape, region, tasting notes, ABV, price and Challenge 25 · 90 × 45 mm",
            WineShelf, ShopGrocery);
        yield return new Gallery("Halal round sticker", "Round",
            "Halal badge with your certifier's name · Ø 40 mm", HalalSticker, ShopButcher, ShopGrocery);
        yield return new Gallery("Vegan / vegetarian sticker", "Round",
            "Diet badge for packs and boxes · Ø 30 mm", DietSticker, ShopCafe, ShopGrocery);
        yield return new Gallery("Meat counter ticket", "Retail",
            "Display card for the counter: product, £/kg, origin and halal badge · 90 × 55 mm",
            CounterTicket, ShopButcher);
        yield return new Gallery("Marinated / ready to cook", "Food",
            "Product, cooking instructions, allergens and use-by · 58 × 40 mm",
            ReadyToCook, ShopButcher);
        yield return new Gallery("Grab & go sandwich (PPDS)", "Food",
            "Name, ingredients with bold allergens, kcal, price and use-by · 76 × 51 mm",
            GrabAndGo, ShopCafe);
        yield return new Gallery("14 allergens checklist", "Food",
            "Item, made date and all 14 UK allergens ticked from the data (or by hand) · 76 × 76 mm",
            AllergenChecklist, ShopCafe, ShopButcher);
        yield return new Gallery("Cake slice / traybake", "Food",
            "Name, price, contains-allergens line and best before · 50 × 30 mm",
            CakeSlice, ShopCafe);
        yield return new Gallery("Pizza / food box sticker", "Food",
            "Order number, items, customer and time for boxes · 76 × 51 mm", PizzaBox, ShopCafe);
        yield return new Gallery("Buffet / catering tray", "Food",
            "Dish name, diet, allergens and hot-holding note · 100 × 50 mm",
            CateringTray, ShopCafe);
        yield return new Gallery("Meal prep with nutrition", "Food",
            "Meal, kcal, protein, carbs, fat, reheating and use-by · 76 × 76 mm",
            MealPrep, ShopCafe);
        yield return new Gallery("Clothing size sticker", "Clothing & gifts",
            "Big size for folded or hanging clothes, with SKU · 30 × 30 mm",
            SizeSticker, ShopFashion);
        yield return new Gallery("Shoe box label", "Clothing & gifts",
            "Style, colour, UK and EU size, price and barcode · 76 × 51 mm",
            ShoeBox, ShopFashion);
        yield return new Gallery("Candle / wax melt safety (CLP)", "Health & beauty",
            "GHS07 pictogram, name, fragrance, signal word, hazard and precaution text, allergens, supplier and UFI · 76 × 51 mm",
            CandleClp, ShopFashion, ShopHealth);
        yield return new Gallery("Charity / second-hand price", "Clothing & gifts",
            "Department, price and week code · 50 × 25 mm", CharityPrice, ShopFashion);
        yield return new Gallery("Supplement / vitamin bottle", "Health & beauty",
            "Name, strength, quantity, directions, warnings, batch and best before · 100 × 50 mm",
            Supplement, ShopHealth);
        yield return new Gallery("Prescription bag label", "Pharmacy",
            "Patient, address, items and date for collection bags · 100 × 50 mm",
            PrescriptionBag, ShopHealth);
        yield return new Gallery("Repair job ticket", "Repairs",
            "Job number, customer, phone, device, fault, date in and QR · 76 × 51 mm",
            RepairJob, ShopRepair);
        yield return new Gallery("Used phone price card", "Repairs",
            "Model, storage, grade, colour, warranty and big price · 70 × 100 mm",
            PhoneCard, ShopRepair);
        yield return new Gallery("Warranty seal sticker", "Repairs",
            "\"Warranty void if removed\" with date · 30 × 15 mm", WarrantySeal, ShopRepair);
        // Warehouse templates like this one are also offered to grocery shops, which receive their
        // own deliveries.
        yield return new Gallery("Goods-in / received", "Warehouse",
            "Supplier, PO number, date received, quantity, checked by and barcode · 100 × 75 mm",
            GoodsIn, ShopWarehouse, ShopGrocery);
        yield return new Gallery("Quality status (hold / pass)", "Warehouse",
            "Big status (QUARANTINE, PASSED, REJECTED), reason, date and signature · 76 × 51 mm",
            QualityStatus, ShopWarehouse);
        yield return new Gallery("Pallet label", "Warehouse",
            "Pallet number, contents, quantity, weight, destination and barcode · 100 × 150 mm",
            PalletLabel, ShopWarehouse);
        yield return new Gallery("Stock count tag", "Warehouse",
            "Numbered count tag: location, SKU, two counts and initials · 76 × 51 mm",
            CountTag, ShopWarehouse, ShopGrocery);
        yield return new Gallery("Key tag", "Office",
            "Numbered key label with what it opens · 38 × 13 mm", KeyTag, ShopOffice, ShopRepair);
        yield return new Gallery("Book spine label", "Office",
            "Library / classroom spine code in three lines · 25 × 38 mm", BookSpine, ShopOffice);
        yield return new Gallery("Equipment loan / hire tag", "Office",
            "Item, asset number, out to, return date and QR · 76 × 51 mm",
            LoanTag, ShopOffice, ShopRepair);
    }

    /// <summary>
    /// Builds a bold, rounded label that is centred on both axes. Its defaults are white text on
    /// black with a 1 mm corner radius, and ShrinkToFit makes long text shrink to fit the box
    /// instead of overflowing. For example, MemberPrice places "MEMBER PRICE" in a 25 × 6 mm badge
    /// at 8 pt.
    /// </summary>
    private static TextElement Badge(string name, string text, double x, double y, double w, double h, double pt,
        string bg = "#000000", string fg = "#FFFFFF", double r = 1) => new()
    {
        Name = name, Text = text, X = x, Y = y, W = w, H = h, FontSizePt = pt, Bold = true,
        Align = TextAlign.Center,
        VAlign = VerticalAlign.Middle,
        BackgroundColor = bg, TextColor = fg, BackgroundRadiusMm = r,
        Fit = TextFit.ShrinkToFit
    };

    /// <summary>
    /// x and y are the top-left corner of the bounding square, and d is both its width and height,
    /// so the ellipse is always a circle. To centre a ring on a label of size S, use x = (S − d) /
    /// 2: on the 40 mm halal sticker, Circle(1.5, 1.5, 37) gives 1.5 + 37 + 1.5 = 40. Every ring
    /// built here is named "Ring".
    /// </summary>
    private static ShapeElement Circle(double x, double y, double d, double t = 0.6) => new()
    {
        Name = "Ring", Shape = ShapeKind.Ellipse, X = x, Y = y, W = d, H = d, StrokeMm = t
    };

    /// <summary>
    /// W and H are both set to size, so the code is always square, and ShowText is off, so no
    /// readable text prints under it.
    /// </summary>
    private static BarcodeElement Qr(string data, double x, double y, double size) => new()
    {
        Name = "QR", Data = data, Symbology = Symbology.QRCode,
        X = x, Y = y, W = size, H = size, ShowText = false
    };

    /// <summary>
    /// The layout keeps a 3 mm margin on each side of the 70 mm card: the name runs from 3 to 67
    /// mm. The variety (3–43 mm) and the class (44–67 mm) share one row.
    /// </summary>
    public static LabelDocument FruitVeg()
    {
        var doc = Doc("Fruit & veg price card", "Retail", 70, 50, Produce);
        doc.Elements.Add(T("Name", "{name}", 3, 2, 64, 11, 22, bold: true,
            fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Variety", "Variety: {variety}", 3, 13, 40, 6, align: TextAlign.Left));
        doc.Elements.Add(T("Class", "{class}", 44, 13, 23, 6, bold: true, align: TextAlign.Right));
        doc.Elements.Add(T("Origin", "Origin: {origin}", 3, 20, 64, 7, 12, bold: true,
            fit: TextFit.ShrinkToFit));
        // A rule at 28.5 mm divides the descriptive text, which ends at 27 mm, from the price
        // block, which starts at 30 mm.
        doc.Elements.Add(Line(3, 28.5, 64, 0.3));
        doc.Elements.Add(T("Price", "{price|money}", 3, 30, 44, 18, 36, bold: true,
            fit: TextFit.ShrinkToFit));
        // This sits in the 20 mm strip to the right of the price box (47–67 mm) and near its
        // bottom, so the unit reads after the price.
        doc.Elements.Add(T("Per", "{per}", 47, 38, 20, 8, 12, align: TextAlign.Right));
        return doc;
    }

    /// <summary>
    /// The label is split into two columns: product details and barcode on the left (2–42 mm), and
    /// the member offer on the right (43–68 mm).
    /// </summary>
    public static LabelDocument MemberPrice()
    {
        var doc = Doc("Member price shelf label", "Retail", 70, 30, Members);
        doc.Elements.Add(T("Name", "{name}", 2, 1.5, 40, 6, 9, bold: true,
            fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Size", "{size}", 2, 8, 40, 4.5, 7, align: TextAlign.Left));
        // Shows the normal price as a small secondary line, so the larger member price on the
        // right stands out.
        doc.Elements.Add(T("Normal", "Normal price {price|money}", 2, 13, 40, 4.5, 7,
            align: TextAlign.Left));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 2, 18, 34, 11, 1, true));
        doc.Elements.Add(Badge("Member", "MEMBER PRICE", 43, 1.5, 25, 6, 8));
        doc.Elements.Add(T("Member price", "{member_price|money}", 43, 8, 25, 14, 24, bold: true,
            align: TextAlign.Center));
        doc.Elements.Add(T("Saving", "with your card", 43, 22, 25, 5, 7, align: TextAlign.Center));
        return doc;
    }

    public static LabelDocument AgeRestricted()
    {
        // The Challenge 25 mark is drawn as a 20 mm ring at 48–68 × 3–23 mm, and its two text
        // lines sit just inside it (49–67 mm), both centred.
        var doc = Doc("Age-restricted shelf label", "Retail", 70, 30, AgeItems);
        doc.Elements.Add(T("Name", "{name}", 2, 1.5, 44, 7, 10, bold: true,
            fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Price", "{price|money}", 2, 9, 44, 11, 22, bold: true));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 2, 20, 30, 9, 1, false));
        doc.Elements.Add(new ShapeElement
        {
            Name = "Badge ring", Shape = ShapeKind.Ellipse,
            X = 48, Y = 3, W = 20, H = 20, StrokeMm = 1.2
        });
        doc.Elements.Add(T("Challenge", "CHALLENGE", 49, 7, 18, 4, 6, bold: true,
            align: TextAlign.Center));
        doc.Elements.Add(T("25", "25", 49, 11, 18, 8, 16, bold: true, align: TextAlign.Center));
        // Set slightly wider than the ring (46–69 mm) and below it at 24 mm, so the note does not
        // overlap the circle.
        doc.Elements.Add(T("ID", "We may ask for ID", 46, 24, 23, 4.5, 6,
            align: TextAlign.Center));
        return doc;
    }

    public static LabelDocument NewLine()
    {
        var doc = Doc("New line shelf talker", "Retail", 50, 30, Groceries);
        doc.Elements.Add(Badge("New", "NEW", 2, 2, 16, 8, 14));
        doc.Elements.Add(T("Tagline", "Just arrived", 20, 2, 28, 8, 9, align: TextAlign.Right));
        doc.Elements.Add(T("Name", "{name}", 2, 11, 46, 8, 11, bold: true,
            fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Size", "{size}", 2, 20, 20, 8, 8, align: TextAlign.Left));
        doc.Elements.Add(T("Price", "{price|money}", 20, 19, 28, 10, 18, bold: true,
            align: TextAlign.Right));
        return doc;
    }

    public static LabelDocument SpicePacket()
    {
        // The name takes the left 50 mm of the top row, and the net quantity is right-aligned in
        // the remaining space up to 73 mm.
        var doc = Doc("Spice / dry goods packet", "Food", 76, 51, DryGoods);
        doc.Elements.Add(T("Name", "{name}", 3, 2, 50, 8, 14, bold: true,
            fit: TextFit.ShrinkToFit));
        // ℮ is the estimated sign used on prepacked goods, printed after the net quantity.
        doc.Elements.Add(T("Net", "{net_qty} ℮", 54, 2, 19, 8, 13, bold: true,
            align: TextAlign.Right));
        doc.Elements.Add(T("Ingredients", "Ingredients: {ingredients}", 3, 11, 70, 13, 7,
            fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Origin", "Origin: {origin}", 3, 25, 38, 5, 8));
        // The date is an offset from today, written with the .NET date pattern that follows the
        // pipe, so each print gets a date worked out from the day it is printed.
        doc.Elements.Add(T("Best before", "Best before: {today+6m|dd/MM/yyyy}", 3, 30, 38, 5, 8,
            bold: true, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Storage", "Store in a cool, dry place.", 3, 35, 38, 4.5, 7));
        // The barcode takes the right column (42–73 mm) beside the origin, best-before and storage
        // lines, which stay left of 41 mm.
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 42, 25, 31, 15, 1, true));
        // This spans the full width at the bottom, and WrapAndShrink lets a long packer name and
        // address wrap across lines before it shrinks.
        doc.Elements.Add(T("Packed by", "{packed_by}", 3, 42, 70, 7, 6, fit: TextFit.WrapAndShrink));
        return doc;
    }

    public static LabelDocument BestBeforeSticker()
    {
        // Rounds the stock corners by 1 mm; on a 30 × 15 mm sticker the badge and date are inset 1
        // mm on each side to match.
        var doc = Doc("Best-before date sticker", "Small", 30, 15, "");
        doc.Stock.CornerRadiusMm = 1;
        doc.Elements.Add(Badge("Title", "BEST BEFORE", 1, 1, 28, 5, 7));
        // Like the spice packet, the date is an offset from today, here in a short two-digit-year
        // pattern so it fits the 28 mm width.
        doc.Elements.Add(T("Date", "{today+7|dd/MM/yy}", 1, 6.5, 28, 8, 14, bold: true,
            align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        return doc;
    }

    public static LabelDocument PercentOff()
    {
        // The text passed to Doc is newline-separated: its first line, percent, matches the
        // {percent} placeholder, and the following lines hold the values 50, 25 and 75. The final
        // argument to Sized, 15, is half the 30 mm width.
        var doc = Sized(Doc("Percent-off sticker", "Round", 30, 30, "percent\n50\n25\n75"),
            30, 30, 3, 15);
        // The stroke uses the same red as the fill, so the disc edge blends into the fill rather
        // than showing as a separate ring.
        doc.Elements.Add(new ShapeElement
        {
            Name = "Disc", Shape = ShapeKind.Ellipse, X = 1, Y = 1, W = 28, H = 28,
            Filled = true, StrokeMm = 0.3, FillColor = "#D32F2F", LineColor = "#D32F2F"
        });
        // The text begins with a true minus sign (−) rather than a hyphen, so 50 prints as −50%.
        doc.Elements.Add(new TextElement
        {
            Name = "Percent", Text = "−{percent}%", X = 3, Y = 7, W = 24, H = 11,
            FontSizePt = 20, Bold = true, TextColor = "#FFFFFF",
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle
        });
        doc.Elements.Add(new TextElement
        {
            Name = "Off", Text = "OFF", X = 7, Y = 18, W = 16, H = 5, FontSizePt = 9, Bold = true,
            TextColor = "#FFFFFF", Align = TextAlign.Center, VAlign = VerticalAlign.Middle
        });
        return doc;
    }

    /// <summary>
    /// Text runs down the left 60 mm, while the price and the Challenge 25 ring share the right
    /// column, from about 62 to 87 mm.
    /// </summary>
    public static LabelDocument WineShelf()
    {
        var doc = Doc("Wine shelf label", "Retail", 90, 45, Wines);
        doc.Elements.Add(T("Name", "{name}", 3, 2, 60, 8, 13, bold: true,
            fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Grape", "{grape} · {region}", 3, 10, 60, 5, 8));
        doc.Elements.Add(T("Notes", "{notes}", 3, 16, 60, 16, 8, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("ABV", "{abv} vol", 3, 34, 25, 6, 8));
        doc.Elements.Add(T("Price", "{price|money}", 62, 4, 25, 14, 22, bold: true,
            align: TextAlign.Right));
        // This 17 mm ring is smaller than the 20 mm one on the age-restricted label, and its text
        // is scaled down to match (5 pt and 13 pt instead of 6 pt and 16 pt).
        doc.Elements.Add(new ShapeElement
        {
            Name = "Badge ring", Shape = ShapeKind.Ellipse, X = 70, Y = 22, W = 17, H = 17,
            StrokeMm = 1
        });
        doc.Elements.Add(T("Challenge", "CHALLENGE", 71, 25, 15, 3.5, 5, bold: true,
            align: TextAlign.Center));
        doc.Elements.Add(T("25", "25", 71, 29, 15, 7, 13, bold: true, align: TextAlign.Center));
        return doc;
    }

    public static LabelDocument HalalSticker()
    {
        // The sample text works the same way as on the percent sticker: a first line naming the
        // certifier field, then values for it. The final 20 is half of 40.
        var doc = Sized(Doc("Halal round sticker", "Round", 40, 40,
            "certifier\nCertificate no. ______\nCertified halal"), 40, 40, 3, 20);
        // Two concentric rings, a 1 mm outer ring and a 0.4 mm inner ring; both are centred
        // because 1.5 + 37 + 1.5 and 4 + 32 + 4 each come to 40 mm.
        doc.Elements.Add(Circle(1.5, 1.5, 37, 1));
        doc.Elements.Add(Circle(4, 4, 32, 0.4));
        // The Arabic-script heading, the English word and the certifier line all share the same 24
        // mm column (8–32 mm), so they stack centred inside the inner ring.
        doc.Elements.Add(T("Arabic", "حلال", 8, 7, 24, 11, 20, bold: true,
            align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Halal", "HALAL", 8, 18, 24, 8, 15, bold: true,
            align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Certifier", "{certifier}", 8, 27, 24, 5, 6, align: TextAlign.Center));
        return doc;
    }

    public static LabelDocument DietSticker()
    {
        var doc = Sized(Doc("Vegan / vegetarian sticker", "Round", 30, 30,
            "diet\nVEGAN\nVEGETARIAN"), 30, 30, 3, 15);
        // No StrokeMm is set here, unlike the percent disc, so the outline keeps the ShapeElement
        // default, drawn in the same green as the fill.
        doc.Elements.Add(new ShapeElement
        {
            Name = "Disc", Shape = ShapeKind.Ellipse, X = 1, Y = 1, W = 28, H = 28,
            Filled = true, FillColor = "#2E7D32", LineColor = "#2E7D32"
        });
        doc.Elements.Add(new TextElement
        {
            Name = "V", Text = "V", X = 8, Y = 4, W = 14, H = 13, FontSizePt = 26, Bold = true,
            TextColor = "#FFFFFF", Align = TextAlign.Center, VAlign = VerticalAlign.Middle
        });
        // ShrinkToFit lets the longer VEGETARIAN value fit the same 24 mm line as VEGAN.
        doc.Elements.Add(new TextElement
        {
            Name = "Diet", Text = "{diet}", X = 3, Y = 17, W = 24, H = 6, FontSizePt = 8, Bold = true,
            TextColor = "#FFFFFF", Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
            Fit = TextFit.ShrinkToFit
        });
        return doc;
    }

    public static LabelDocument CounterTicket()
    {
        var doc = Doc("Meat counter ticket", "Retail", 90, 55, Counter);
        // Sets a 3 mm gap between labels on this stock.
        doc.Stock.GapMm = 3;
        // A border inset 1 mm on every side of the 90 × 55 mm card (1 + 88 + 1 = 90, 1 + 53 + 1 =
        // 55), with 3 mm rounded corners.
        doc.Elements.Add(Box(1, 1, 88, 53, 0.8, r: 3));
        doc.Elements.Add(T("Name", "{name}", 4, 4, 82, 14, 20, bold: true,
            align: TextAlign.Center, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(Line(10, 19, 70, 0.3));
        // The price is right-aligned to end at 64 mm, so the "per kg" text that starts at 65 mm
        // always sits straight after the digits, however many there are.
        doc.Elements.Add(T("Price", "{price_per_kg|money}", 4, 21, 60, 20, 40, bold: true,
            align: TextAlign.Right, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(T("Per kg", "per kg", 65, 31, 21, 8, 13));
        doc.Elements.Add(T("Origin", "{origin}", 4, 44, 50, 7, 11));
        // PrintIfField names the halal field, so whether this badge prints depends on that field's
        // value. The badge shows that field's own text in inverse style with rounded corners.
        doc.Elements.Add(new TextElement
        {
            Name = "Halal", Text = "{halal}", PrintIfField = "halal",
            X = 60, Y = 43, W = 26, H = 8, FontSizePt = 12, Bold = true,
            Inverse = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
            BackgroundRadiusMm = 1
        });
        return doc;
    }
}
