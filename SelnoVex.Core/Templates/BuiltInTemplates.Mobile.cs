/*
 * Builds the ready-made phone-shop layouts as LabelDocument objects and lists them in a gallery.
 * MobileGallery pairs each layout's display name and description with the method group that builds
 * it, so a layout is built only when that delegate is called, and every entry shares
 * MobileCategory and the ShopRepair tag. Each builder starts a document with a fixed width and
 * height in millimetres, adds text, barcode and shape elements, and returns it. Element text uses
 * brace placeholders such as {imei} or {price|money}, and positions are millimetres inside that
 * page.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates;

public static partial class BuiltInTemplates
{
    /// <summary>
    /// Each description ends with the size in millimetres, which repeats the width and height
    /// passed to Doc in the matching builder, so a size change must be made in both places. The
    /// builder is passed as a method group, not called, so each call yields a fresh document that
    /// callers can edit without touching another.
    /// </summary>
    static IEnumerable<Gallery> MobileGallery() =>
    [
        new("Phone price tag", MobileCategory, "Brand and model, storage and colour, grade, big price, was price, warranty and IMEI barcode · 70 × 40 mm", PhonePriceTag, [ShopRepair]),
        new("Phone window card", MobileCategory, "Large display card: model, storage, RAM, battery health, network, grade, warranty and price · 100 × 70 mm", PhoneWindowCard, [ShopRepair]),
        new("IMEI label", MobileCategory, "Model and IMEI as a barcode for the box or back of the phone · 50 × 25 mm", ImeiLabel, [ShopRepair]),
        new("Tested & graded sticker", MobileCategory, "Tested tick, grade, battery health, date and staff initials · 40 × 30 mm", TestedSticker, [ShopRepair]),
        new("Battery health sticker", MobileCategory, "Battery health percentage, large · 40 × 20 mm", BatteryHealth, [ShopRepair]),
        new("Unlocked & data wiped", MobileCategory, "Unlocked to all networks, factory reset and data wiped, with date · 50 × 25 mm", UnlockedWiped, [ShopRepair]),
        new("Warranty seal", MobileCategory, "Small \"warranty void if removed\" seal with date · 30 × 15 mm", PhoneWarrantySeal, [ShopRepair]),
        new("Accessory price label", MobileCategory, "Charger, case or cable: name, what it fits, price and barcode · 50 × 30 mm", AccessoryLabel, [ShopRepair]),
        new("Screen protector / case tag", MobileCategory, "Portrait peg tag: which phones it fits, price and barcode · 40 × 60 mm", CaseTag, [ShopRepair]),
        new("Repair collection ticket", MobileCategory, "Ticket number, customer, device, fault, quote, ready time and ticket barcode · 58 × 40 mm", RepairTicket, [ShopRepair]),
        new("Repair device tag", MobileCategory, "Small tag for the phone in for repair: ticket, device, fault · 50 × 25 mm", RepairDeviceTag, [ShopRepair]),
        new("Trade-in tag", MobileCategory, "Buy-back tag: device, storage, grade, offer price, IMEI and checked by · 58 × 40 mm", TradeInTag, [ShopRepair]),
    ];

    // ---- Mobile shop ----------------------------------------------------------------------

    /// 70 × 40 mm price tag: big name and storage, grade ribbon, price with optional was-price,
    /// warranty and an Code 128 barcode of the IMEI.
    public static LabelDocument PhonePriceTag()
    {
        var doc = Doc("Phone price tag", MobileCategory, 70, 40, MobilePhones);
        doc.Elements.Add(T("Brand", "{brand}", 2.5, 1.5, 40, 4, 8, false));
        doc.Elements.Add(T("Model", "{model}", 2.5, 5, 45, 6.5, 13));
        doc.Elements.Add(T("Storage", "{storage} · {colour}", 2.5, 11.5, 45, 4.5, 8, false));
        // Built directly rather than through T so it can set Inverse, BackgroundRadiusMm and
        // VAlign; X 49 plus W 19 ends at 68 mm, leaving a 2 mm edge on the 70 mm tag.
        doc.Elements.Add(new TextElement { Name = "Grade", Text = "Grade {grade}", X = 49, Y = 2, W = 19, H = 7,
            FontSizePt = 10, Bold = true, Inverse = true, BackgroundRadiusMm = 1.5,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle, Fit = TextFit.ShrinkToFit });
        doc.Elements.Add(T("Price", "{price|money}", 30, 16, 38, 12, 26, true, TextAlign.Right));
        // The column name given to Only, was_price, is also the placeholder inside the text, so a
        // rename has to change both strings.
        doc.Elements.Add(Only(T("Was", "Was {was_price|money}", 2.5, 17, 27, 4.5, 8, false), "was_price"));
        doc.Elements.Add(T("Warranty", "{warranty} warranty", 2.5, 22, 27, 4.5, 7.5, false));
        // The IMEI appears twice from the same {imei} placeholder: encoded here as Code 128 and as
        // readable text in the next element.
        doc.Elements.Add(B("{imei}", Symbology.Code128, 2.5, 29.5, 46, 8.5, 1, false));
        doc.Elements.Add(T("IMEI", "IMEI {imei}", 49.5, 31, 18.5, 6, 5f, false, TextAlign.Right, TextFit.WrapAndShrink));
        return doc;
    }

    /// 100 × 70 mm window card: model, spec list, grade, price, was-price and a SKU barcode.
    public static LabelDocument PhoneWindowCard()
    {
        var doc = Doc("Phone window card", MobileCategory, 100, 70, MobilePhones);
        doc.Elements.Add(Headline("{brand} {model}", 100, 13, 20));
        doc.Elements.Add(T("Storage", "{storage} · {colour}", 3, 15, 60, 6, 12));
        // All four spec lines live in one element, split by \n, so a new spec line means editing
        // this string rather than adding an element.
        doc.Elements.Add(T("Specs", "• {ram} RAM\n• Battery health {battery}\n• {network}\n• {warranty} warranty", 3, 22, 58, 26, 10, false, TextAlign.Left, TextFit.WrapAndShrink));
        // X 66 plus W 31 ends at 97 mm, a 3 mm edge on the 100 mm card; Y 16 plus H 9 ends at 25
        // mm.
        doc.Elements.Add(new TextElement { Name = "Grade", Text = "GRADE {grade}", X = 66, Y = 16, W = 31, H = 9,
            FontSizePt = 14, Bold = true, Inverse = true, BackgroundRadiusMm = 2,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle, Fit = TextFit.ShrinkToFit });
        doc.Elements.Add(Only(T("Was", "Was {was_price|money}", 64, 28, 33, 6, 10, false, TextAlign.Right), "was_price"));
        doc.Elements.Add(T("Price", "{price|money}", 50, 34, 47, 18, 40, true, TextAlign.Right));
        doc.Elements.Add(Line(3, 55, 94, 0.4));
        doc.Elements.Add(T("Footer", "Fully tested · Data wiped · Ask staff for a demo", 3, 57, 60, 5, 8, false));
        // Unlike the price tag, this card encodes {sku}, not the IMEI.
        doc.Elements.Add(B("{sku}", Symbology.Code128, 66, 57, 31, 11, 1, true));
        return doc;
    }

    /// 50 × 25 mm IMEI label: model line plus an Code 128 barcode of the IMEI, with the numbers.
    public static LabelDocument ImeiLabel()
    {
        var doc = Doc("IMEI label", MobileCategory, 50, 25, MobilePhones);
        // Brand, model and storage share one line, so long combined values depend on the
        // ShrinkToFit setting to stay in one row.
        doc.Elements.Add(T("Model", "{brand} {model} {storage}", 2, 1, 46, 5, 9, fit: TextFit.ShrinkToFit));
        doc.Elements.Add(B("{imei}", Symbology.Code128, 2, 7, 46, 12, 1, false));
        doc.Elements.Add(T("IMEI", "IMEI {imei}", 2, 19.5, 46, 4.5, 8, false, TextAlign.Center));
        return doc;
    }

    /// 40 × 30 mm tested & graded: tick, grade, battery health, date and staff initials.
    public static LabelDocument TestedSticker()
    {
        var doc = Doc("Tested & graded sticker", MobileCategory, 40, 30, MobilePhones);
        // X 0 and W 40 make a full-width band across the 40 mm sticker, 9 mm tall at the very top.
        doc.Elements.Add(new TextElement { Name = "Tested", Text = "✓ TESTED", X = 0, Y = 0, W = 40, H = 9,
            FontSizePt = 13, Bold = true, Inverse = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
            Fit = TextFit.ShrinkToFit });
        doc.Elements.Add(T("Grade", "Grade {grade}", 2, 10, 36, 8, 16, align: TextAlign.Center));
        doc.Elements.Add(T("Battery", "Battery {battery}", 2, 18, 36, 4.5, 8, false, TextAlign.Center));
        // The staff initials are the fixed text "Staff 1", not a placeholder, so every print
        // carries the same initials.
        doc.Elements.Add(T("Date", "{today|dd/MM/yy} · Staff 1", 2, 23.5, 36, 4.5, 7, false, TextAlign.Center));
        return doc;
    }

    /// 40 × 20 mm battery health: the percentage, large.
    public static LabelDocument BatteryHealth()
    {
        var doc = Doc("Battery health sticker", MobileCategory, 40, 20, MobilePhones);
        doc.Elements.Add(T("Caption", "BATTERY HEALTH", 2, 1, 36, 4.5, 8, align: TextAlign.Center));
        // The template adds no percent sign to {battery}, so the data value supplies any unit that
        // is shown.
        doc.Elements.Add(T("Health", "{battery}", 2, 5.5, 36, 13, 26, align: TextAlign.Center));
        return doc;
    }

    /// 50 × 25 mm unlocked & data wiped.
    public static LabelDocument UnlockedWiped()
    {
        var doc = Doc("Unlocked & data wiped", MobileCategory, 50, 25, MobilePhones);
        // The three check lines are fixed text; only the date line below changes between prints.
        doc.Elements.Add(T("Unlocked", "✓ Unlocked to all networks", 2, 2, 46, 6, 10));
        doc.Elements.Add(T("Reset", "✓ Factory reset", 2, 8.5, 46, 5, 9, false));
        doc.Elements.Add(T("Wiped", "✓ Data securely wiped", 2, 13.5, 46, 5, 9, false));
        doc.Elements.Add(T("Date", "Checked {today|dd/MM/yyyy}", 2, 19, 46, 4.5, 7.5, false));
        return doc;
    }

    /// 30 × 15 mm "warranty void if removed" seal.
    public static LabelDocument PhoneWarrantySeal()
    {
        var doc = Doc("Warranty seal", MobileCategory, 30, 15, MobilePhones);
        doc.Elements.Add(Box(0.6, 0.6, 28.8, 13.8, 0.5, false, 1.5));
        // The \n keeps the seal wording on two set lines inside the small 30 × 15 mm label.
        doc.Elements.Add(T("Void", "WARRANTY VOID\nIF REMOVED", 1.5, 1.5, 27, 8, 7, true, TextAlign.Center, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Date", "{today|dd/MM/yy}", 1.5, 9.5, 27, 4, 6.5, false, TextAlign.Center));
        return doc;
    }

    /// 50 × 30 mm charger / cable / case: name, what it fits, price and an EAN-13 barcode.
    public static LabelDocument AccessoryLabel()
    {
        var doc = Doc("Accessory price label", MobileCategory, 50, 30, Accessories);
        doc.Elements.Add(T("Name", "{name}", 2, 1, 46, 9, 10, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Fits", "Fits: {fits}", 2, 10, 46, 4.5, 7, false));
        doc.Elements.Add(T("Price", "{price|money}", 2, 15, 22, 10, 18));
        // EAN-13 encodes only digits, twelve plus a check digit, so {barcode} must hold a numeric
        // product code rather than free text.
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 25, 15, 23, 14, 1, true));
        return doc;
    }

    /// 40 × 60 mm portrait peg tag for screen protectors and cases with a round hang hole.
    public static LabelDocument CaseTag()
    {
        var doc = Doc("Screen protector / case tag", MobileCategory, 40, 60, Accessories);
        // X 16 plus half of W 8 puts the hole's centre at 20 mm, the middle of the 40 mm width; it
        // spans Y 2 to 6 mm.
        doc.Elements.Add(new ShapeElement { Name = "Peg hole", Shape = ShapeKind.Ellipse, X = 16, Y = 2, W = 8, H = 4, StrokeMm = 0.4 });
        doc.Elements.Add(T("Name", "{name}", 2, 8, 36, 12, 11, align: TextAlign.Center, fit: TextFit.WrapAndShrink));
        doc.Elements.Add(T("Fits", "Fits\n{fits}", 2, 21, 36, 11, 9, false, TextAlign.Center, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Price", "{price|money}", 2, 33, 36, 11, 20, align: TextAlign.Center));
        doc.Elements.Add(B("{barcode}", Symbology.EAN13, 6, 45, 28, 13, 1, true));
        return doc;
    }

    /// 58 × 40 mm repair collection ticket.
    public static LabelDocument RepairTicket()
    {
        var doc = Doc("Repair collection ticket", MobileCategory, 58, 40, Repairs);
        // Occupies the top-left 30 × 9 mm with X and Y at 0; it uses the same {ticket} value that
        // the QR code below encodes.
        doc.Elements.Add(new TextElement { Name = "Ticket", Text = "{ticket}", X = 0, Y = 0, W = 30, H = 9,
            FontSizePt = 16, Bold = true, Inverse = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle,
            Fit = TextFit.ShrinkToFit });
        doc.Elements.Add(T("Shop", "{business_name}", 31, 0.5, 25, 4, 7, false, TextAlign.Right));
        // The same {today} placeholder as elsewhere, here with hours and minutes in its pattern,
        // showing when the ticket was printed.
        doc.Elements.Add(T("In", "In {today|dd/MM HH:mm}", 31, 4.5, 25, 4, 6.5, false, TextAlign.Right));
        doc.Elements.Add(T("Customer", "{customer} · {phone}", 2, 10, 54, 5, 8.5));
        doc.Elements.Add(T("Device", "{device}", 2, 15, 54, 5, 9, false));
        doc.Elements.Add(T("Fault", "Fault: {fault}", 2, 20, 54, 5, 8, false, TextAlign.Left, TextFit.WrapAndShrink));
        doc.Elements.Add(T("Quote", "Quote {quote|money}", 2, 25.5, 30, 5, 9));
        doc.Elements.Add(T("Ready", "Ready: {ready}", 2, 30.5, 30, 4.5, 8, false));
        // A QR code of {ticket}; the device tag encodes that same value as Code 128, so the ticket
        // and the phone's tag can be matched.
        doc.Elements.Add(B("{ticket}", Symbology.QRCode, 41, 24, 15, 15, 2, false));
        return doc;
    }

    /// 50 × 25 mm small tag that goes on the phone in for repair.
    public static LabelDocument RepairDeviceTag()
    {
        var doc = Doc("Repair device tag", MobileCategory, 50, 25, Repairs);
        doc.Elements.Add(T("Ticket", "{ticket}", 2, 1, 26, 7, 14));
        doc.Elements.Add(T("Date", "{today|dd/MM}", 30, 1, 18, 7, 9, false, TextAlign.Right));
        doc.Elements.Add(T("Device", "{device}", 2, 8.5, 46, 5, 9));
        doc.Elements.Add(T("Fault", "{fault}", 2, 13.5, 46, 4.5, 8, false));
        doc.Elements.Add(B("{ticket}", Symbology.Code128, 2, 18.5, 46, 5.5, 1, false));
        return doc;
    }

    /// 58 × 40 mm trade-in / buy-back tag.
    public static LabelDocument TradeInTag()
    {
        var doc = Doc("Trade-in tag", MobileCategory, 58, 40, TradeIns);
        // The second argument matches the page width, 58 here as 100 is on the window card.
        doc.Elements.Add(Headline("TRADE-IN", 58, 8, 13));
        doc.Elements.Add(T("Device", "{device} {storage}", 2, 9.5, 40, 6, 11));
        // X 44 plus W 12 ends at 56 mm, a 2 mm edge on the 58 mm tag; Y 9.5 plus H 9 ends at 18.5
        // mm, beside the device and offer lines.
        doc.Elements.Add(new TextElement { Name = "Grade", Text = "{grade}", X = 44, Y = 9.5, W = 12, H = 9,
            FontSizePt = 18, Bold = true, Inverse = true, BackgroundRadiusMm = 1.5,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle, Fit = TextFit.ShrinkToFit });
        doc.Elements.Add(T("Offer", "Offered {offer|money}", 2, 16, 40, 6, 11));
        doc.Elements.Add(T("Checked", "Checked by {checked_by} · {today|dd/MM/yyyy}", 2, 22.5, 54, 4.5, 7, false));
        // The trade-in tag uses the TradeIns data set but the same {imei} placeholder as the price
        // tag and IMEI label.
        doc.Elements.Add(B("{imei}", Symbology.Code128, 2, 28, 54, 8, 1, false));
        doc.Elements.Add(T("IMEI", "IMEI {imei}", 2, 36, 54, 3.5, 6, false, TextAlign.Center));
        return doc;
    }
}
