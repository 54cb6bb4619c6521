/*
 * Builds one batch of ready-made label templates and lists them for the template gallery. Each
 * gallery entry pairs a title, a category, a description with the size, a factory passed as a
 * method group, and the shop types it is offered to. Passing a method group means a document is
 * only built when its factory is called. Each factory creates a document of fixed millimetre size
 * with sample data, then adds text, barcode, badge and icon elements at absolute positions
 * measured from the top-left corner. The small helpers (Icon, Wrap, Only, EdgeSheet, SpacedSheet)
 * wrap builders from the other parts of this class so the layouts stay short.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates;

/// <summary>More gallery templates.</summary>
public static partial class BuiltInTemplates
{
    /// <summary>The gallery templates in this file, joined onto the main library list.</summary>
    /// <returns>The more gallery templates.</returns>
    private static IEnumerable<Gallery> MoreGallery() =>
    [
        new("Unit-price shelf label (2026)", "Retail", "Price, unit price per kg / litre, and a member price with its own unit price and condition (Price Marking rules from April 2026) · 70 × 35 mm", UnitPriceShelf, [ShopGrocery]),
        new("Fish counter ticket", "Retail", "Fish name, scientific name, caught or farmed, catch area, gear, defrosted and price per kg · 90 × 55 mm", FishTicket, [ShopButcher, ShopGrocery]),
        new("Loose food allergen ticket", "Food", "Counter and bakery ticket: name, price and allergens in bold, with \"ask staff\" · 76 × 51 mm", LooseAllergen, [ShopCafe, ShopButcher, ShopGrocery]),
        new("Deposit-return shelf label", "Retail", "Drinks price with the deposit shown separately (deposit return scheme) · 70 × 30 mm", DepositShelf, [ShopGrocery]),
        new("Defrosted – do not refreeze", "Small", "Defrosted date, use-by and do not refreeze · 50 × 25 mm", Defrosted, [ShopButcher, ShopCafe, ShopGrocery]),
        new("Product safety label (GPSR)", "Retail", "For selling to Northern Ireland or the EU: product, batch, maker or importer, EU contact and warnings · 76 × 51 mm", GpsrLabel, [ShopWarehouse, ShopFashion, ShopHealth, ShopRepair]),
        new("Textile care & fibre label", "Clothing & gifts", "Size, fibre content, care instructions (in words), made in and SKU · 40 × 60 mm", TextileCare, [ShopFashion]),
        new("Honey jar label", "Food", "Honey type, net weight, country of origin, best before, producer and batch · 70 × 50 mm", HoneyJar, [ShopGrocery, ShopFashion]),
        new("Egg box label", "Food", "Number and type of eggs, class, producer code, packed and best-before dates · 76 × 51 mm", EggBox, [ShopGrocery]),
        new("Cheese label", "Food", "Cheese name, milk, unpasteurised warning, weight, price per kg and use-by · 58 × 40 mm", CheeseLabel, [ShopButcher, ShopGrocery]),
        new("Mince label", "Food", "Mince with fat % and collagen / meat protein ratio, weight, price and use-by · 58 × 40 mm", MinceLabel, [ShopButcher]),
        new("Opened on / use within", "Small", "Kitchen label: opened date, use within N days, discard date and initials · 50 × 25 mm", OpenedOn, [ShopCafe, ShopButcher]),
        new("Hamper / gift box contents", "Clothing & gifts", "What is inside, allergens, best before and price (Eid, Ramadan, Christmas) · 100 × 100 mm", HamperContents, [ShopGrocery, ShopFashion, ShopCafe]),
        new("FBA product label (FNSKU)", "Logistics", "Fulfilment barcode, product title and condition for marketplace warehouses · 50 × 25 mm", FnskuLabel, [ShopWarehouse]),
        new("A4 FBA labels (24-up)", "Sheets", "Fulfilment barcode labels · 63.5 × 33.9 mm, L7159 size", A4Fnsku24, [ShopWarehouse]),
        new("A4 FBA labels (30-up)", "Sheets", "Fulfilment barcode labels on edge-to-edge sheets · 70 × 29.7 mm", A4Fnsku30, [ShopWarehouse]),
        new("Thank-you packing insert", "Logistics", "Thank you, message, review QR and discount code for parcels · 4 × 6 in (102 × 152 mm)", ThankYouInsert, [ShopWarehouse, ShopFashion]),
        new("Click & collect label", "Logistics", "Customer, order number, collect date, shelf and QR · 76 × 51 mm", ClickCollect, [ShopGrocery, ShopFashion, ShopWarehouse]),
        new("Scan for full info (QR)", "Small", "QR code to the product page for ingredients and allergens · 40 × 25 mm", ScanForInfo, [ShopGrocery, ShopCafe, ShopHealth]),
        new("Pharmacy warning stickers", "Pharmacy", "Bright warning strips such as \"May cause drowsiness\" · 50 × 15 mm", PharmacyWarning, [ShopHealth]),
        new("Phone / device label", "Repairs", "Job number, device, IMEI or serial barcode, customer and date in · 50 × 25 mm", DeviceLabel, [ShopRepair]),
        new("Battery / electrical recycling sticker", "Repairs", "Do not put in household waste: take to a collection point (text, alongside the product's own marking) · 40 × 20 mm", RecyclingSticker, [ShopRepair]),
        new("Inspection due tag", "Office", "Equipment, asset, checked date, next due, initials and pass · 50 × 30 mm", InspectionTag, [ShopOffice, ShopRepair, ShopWarehouse]),
        new("Shelf talker", "Retail", "Headline (Price drop, Locally sourced, New in, Staff pick), product, message and price · 70 × 40 mm", ShelfTalker, [ShopGrocery, ShopFashion]),
        new("A4 multipurpose 24-up (70 × 37)", "Sheets", "Price, product and barcode on edge-to-edge sheets · 70 × 37 mm, 3474 size", A4Multi24, [ShopGrocery, ShopOffice]),
        new("A4 multipurpose 21-up (70 × 42.3)", "Sheets", "Shelf price with unit price per kg / litre · 70 × 42.3 mm, 3652 size", A4Multi21, [ShopGrocery]),
        new("A4 multipurpose 30-up (70 × 29.7)", "Sheets", "Address labels · 70 × 29.7 mm, 3489 size", A4Multi30, [ShopOffice, ShopWarehouse]),
        new("A4 multipurpose 40-up (52.5 × 29.7)", "Sheets", "Price sticker or stock code with barcode · 52.5 × 29.7 mm, 3651 size", A4Multi40, [ShopGrocery, ShopWarehouse]),
        new("A4 multipurpose 16-up (105 × 37)", "Sheets", "Address or box contents · 105 × 37 mm, 3484 size", A4Multi16, [ShopOffice, ShopWarehouse]),
        new("A4 multipurpose 10-up (105 × 57)", "Sheets", "Product info with QR · 105 × 57 mm, 3425 size", A4Multi10, [ShopGrocery, ShopHealth]),
        new("A4 multipurpose 8-up (105 × 74, A7)", "Sheets", "Jar or food label with ingredients and best-before · 105 × 74 mm, 3427 size", A4Multi8, [ShopCafe, ShopFashion]),
        new("A4 multipurpose 4-up (105 × 148, A6)", "Sheets", "Parcel label with tracking barcode · 105 × 148 mm, 3483 size", A4Multi4, [ShopWarehouse]),
        new("A4 multipurpose 2-up (210 × 148, A5)", "Sheets", "Big offer sticker or half-sheet shipping label · 210 × 148 mm, 3655 size", A4Multi2, [ShopGrocery, ShopWarehouse]),
        new("A4 labels 33-up (64 × 24.3)", "Sheets", "Small address or product label · 64 × 24.3 mm, L7157 size", A4Labels33, [ShopOffice]),
        new("A4 labels 18-up (100 × 30)", "Sheets", "Box contents, file and shelf labels · 100 × 30 mm", A4Labels18, [ShopOffice, ShopWarehouse]),
        new("A4 labels 48-up (45.7 × 21.2)", "Sheets", "Price and barcode · 45.7 × 21.2 mm, L7636 size", A4Labels48, [ShopGrocery, ShopRepair]),
        new("A4 labels 84-up (46 × 11.1)", "Sheets", "Cable, file and small code labels · 46 × 11.1 mm, L7656 size", A4Labels84, [ShopOffice, ShopRepair]),
        new("A4 labels 189-up (25.4 × 10)", "Sheets", "Tiny price or code stickers · 25.4 × 10 mm, L7658 size", A4Labels189, [ShopGrocery, ShopFashion]),
        new("A4 round labels 15-up (Ø 51 mm)", "Sheets", "Jar lids, brand seals, halal or vegan stickers · Ø 51 mm round", A4Round15, [ShopCafe, ShopFashion, ShopGrocery]),
        new("A4 round price dots 70-up (Ø 25 mm)", "Sheets", "Price dots, colour codes and day dots · Ø 25 mm round", A4Round70, [ShopGrocery, ShopCafe]),
        new("A4 offer poster", "Sheets", "Window or end-of-aisle poster: headline, product, big price and dates · on plain A4 paper or card", A4OfferPoster, [ShopGrocery, ShopFashion, ShopCafe]),
        new("A5 offer posters (2 per A4)", "Sheets", "Two posters per sheet, cut in half · 210 × 148.5 mm on plain A4", A5Posters, [ShopGrocery, ShopFashion, ShopCafe]),
        new("A6 price cards (4 per A4)", "Sheets", "Counter and market stall price cards · 105 × 148.5 mm on plain A4 card", A6PriceCards, [ShopGrocery, ShopButcher, ShopCafe]),
        new("A7 shelf tickets (8 per A4)", "Sheets", "Tickets to cut and slide into shelf strips · 105 × 74.25 mm on plain A4 card", A7ShelfTickets, [ShopGrocery]),
        new("Shelf strip tickets (3 per A4)", "Sheets", "Long counter tickets for cheese, bakery and deli · 210 × 99 mm on plain A4 card", StripTickets3, [ShopButcher, ShopCafe]),
        new("Offer shelf label (any offer)", "Offers", "Any offer from your data: buy one get one free, mix & match, 2 for £3, 3 for 2, half price, save £1 — with the normal price and end date · 70 × 40 mm", OfferShelf, [ShopGrocery, ShopFashion]),
        new("Buy one get one free", "Offers", "Big BUY ONE GET ONE FREE shelf label with product, price each and end date · 70 × 40 mm", BogofShelf, [ShopGrocery]),
        new("Mix & match offer", "Offers", "\"Any 3 for £5\" across a range: offer, what to choose from, single price · 70 × 40 mm", MixMatch, [ShopGrocery]),
        new("Multi-buy shelf label", "Offers", "\"2 for £3\" with the single price, unit price and end date · 70 × 40 mm", MultiBuyShelf, [ShopGrocery]),
        new("Buy one get one half price", "Offers", "Second item half price, with price each and end date · 70 × 40 mm", BogohpShelf, [ShopGrocery, ShopFashion]),
        new("Offer sticker (round)", "Offers", "Round sticker for packs: BOGOF, 3 FOR 2, 2 FOR £3, HALF PRICE, SAVE £1 · Ø 40 mm", OfferRound, [ShopGrocery, ShopFashion]),
        new("Meal deal label", "Offers", "Main + snack + drink for one price, with what is included · 76 × 51 mm", MealDeal, [ShopCafe, ShopGrocery]),
        new("Free gift with purchase", "Offers", "FREE GIFT sticker: what you get and when · 50 × 30 mm", FreeGift, [ShopFashion, ShopHealth, ShopGrocery]),
        new("Offer ends sticker", "Offers", "Small \"Offer ends\" date sticker for shelf labels · 30 × 15 mm", OfferEnds, [ShopGrocery, ShopFashion]),
        new("A4 offer stickers (24-up)", "Offers", "Offer headline, offer and product on edge-to-edge A4 sheets · 70 × 37 mm", A4OfferStickers, [ShopGrocery, ShopFashion]),
        new("A6 offer cards (4 per A4)", "Offers", "Counter and end-of-aisle offer cards on plain A4 card · 105 × 148.5 mm", A6OfferCards, [ShopGrocery, ShopFashion, ShopCafe])
    ];

    /// <summary>Create an icon element.</summary>
    /// <param name="key">The icon name.</param>
    /// <param name="x">Left edge in millimetres.</param>
    /// <param name="y">Top edge in millimetres.</param>
    /// <param name="size">Side length in millimetres.</param>
    /// <param name="color">The icon colour.</param>
    /// <returns>The icon element.</returns>
    private static IconElement Icon(string key, double x, double y, double size, string color = "#000000") => new()
    {
        Name = "Icon",
        IconKey = key,
        X = x,
        Y = y,
        W = size,
        H = size,
        Color = color
    };

    /// <summary>Create a left aligned paragraph that wraps onto extra lines.</summary>
    /// <param name="name">The element name.</param>
    /// <param name="text">The text to show.</param>
    /// <param name="x">Left edge in millimetres.</param>
    /// <param name="y">Top edge in millimetres.</param>
    /// <param name="w">Width in millimetres.</param>
    /// <param name="h">Height in millimetres.</param>
    /// <param name="pt">Font size in points.</param>
    /// <param name="bold">Whether the text is bold.</param>
    /// <param name="align">The horizontal alignment of the text.</param>
    /// <returns>The text element.</returns>
    private static TextElement Wrap(string name, string text, double x, double y, double w, double h, double pt, bool bold = false, TextAlign align = TextAlign.Left)
    {
        // The fit mode is always WrapAndShrink here rather than a caller choice, so every
        // paragraph built through this helper fits its box the same way.
        TextElement t = T(name, text, x, y, w, h, pt, bold, align, TextFit.WrapAndShrink);
        // Top alignment pins the first line at y whatever the number of lines the text wraps to,
        // so it stays directly under the element placed above it.
        t.VAlign = VerticalAlign.Top;
        return t;
    }

    /// <summary>Show an element only when a data field has a value.</summary>
    /// <param name="t">The element to change.</param>
    /// <param name="field">The data field to check, without braces.</param>
    /// <returns>The same element.</returns>
    private static TextElement Only(TextElement t, string field)
    {
        // The field is stored bare, e.g. member_price, not in the {member_price} placeholder form
        // used inside element text.
        t.PrintIfField = field;
        // Returning the same instance lets a call wrap T(...), Badge(...) or Wrap(...) inline
        // inside Elements.Add.
        return t;
    }

    /// <summary>An A4 sheet with no space between the labels.</summary>
    /// <param name="name">The template name.</param>
    /// <param name="w">Label width in millimetres.</param>
    /// <param name="h">Label height in millimetres.</param>
    /// <param name="cols">Columns across the sheet.</param>
    /// <param name="rows">Rows down the sheet.</param>
    /// <param name="data">The test data text.</param>
    /// <param name="radius">The corner radius in millimetres.</param>
    /// <returns>The sheet document.</returns>
    private static LabelDocument EdgeSheet(string name, double w, double h, int cols, int rows, string data = "", double radius = 0)
    {
        // Centres the grid on a 210 × 297 mm A4 sheet by halving the leftover space. For 70 × 37
        // mm labels in 3 columns and 8 rows: top = (297 − 296) / 2 = 0.5 and left = (210 − 210) /
        // 2 = 0. Math.Max clamps the result to 0 when the grid is bigger than the sheet; for
        // example, 4 columns of 70 mm would give −35, so the grid starts at the edge instead. Both
        // values are rounded to 2 decimals.
        double top = Math.Round(Math.Max(0, (297 - (rows * h)) / 2.0), 2), left = Math.Round(Math.Max(0, (210 - (cols * w)) / 2.0), 2);
        // The corner radius defaults to 0 here but to 1.5 mm in SpacedSheet, and the bare label
        // size is passed where SpacedSheet passes size plus gap.
        return Sheet(name, w, h, data, A4(cols, rows, top, left, w, h), radius);
    }

    /// <summary>An A4 sheet whose labels are spread across it in a grid.</summary>
    /// <param name="name">The template name.</param>
    /// <param name="w">Label width in millimetres.</param>
    /// <param name="h">Label height in millimetres.</param>
    /// <param name="cols">Columns across the sheet.</param>
    /// <param name="rows">Rows down the sheet.</param>
    /// <param name="data">The test data text.</param>
    /// <param name="radius">The corner radius in millimetres.</param>
    /// <returns>The sheet document.</returns>
    private static LabelDocument SpacedSheet(string name, double w, double h, int cols, int rows, string data, double radius = 1.5)
    {
        // Splits the leftover width and height into cols + 1 and rows + 1 equal gaps, so the outer
        // margins match the gaps between labels. For 63.5 × 33.9 mm labels in 3 columns and 8
        // rows: gapX = (210 − 190.5) / 4 = 4.875 and gapY = (297 − 271.2) / 9 ≈ 2.867.
        double gapX = (210 - (cols * w)) / (cols + 1), gapY = (297 - (rows * h)) / (rows + 1);
        // One gap becomes the top and left offset, rounded to 2 decimals (2.87 and 4.88 in the
        // example). The last two values are the label size plus one gap, rounded to 3 decimals
        // (68.375 and 36.767).
        return Sheet(name, w, h, data, A4(cols, rows, Math.Round(gapY, 2), Math.Round(gapX, 2), Math.Round(w + gapX, 3), Math.Round(h + gapY, 3)), radius);
    }

    /// <summary>Unit pricing: the per kg / per litre rule from April 2026, with a member price and its own unit price and condition.</summary>
    /// <returns>The label document.</returns>
    public static LabelDocument UnitPriceShelf()
    {
        // A 70 × 35 mm label filled from the UnitPriced sample set. The left column holds the
        // normal price and barcode, and the member block fills the right column from x = 44 mm.
        LabelDocument d = Doc("Unit-price shelf label (2026)", "Retail", 70, 35, UnitPriced);
        // The left column stacks down the label: name 1.5–7.5 mm, size to 11.5 mm, price to 22.5
        // mm, unit price 23–27 mm and barcode 27.5–34.5 mm, just inside the 35 mm height.
        d.Elements.Add(T("Name", "{name}", 2, 1.5, 42, 6, 9, true, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Size", "{size}", 2, 7.5, 42, 4, 7, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Price", "{price|money}", 2, 11.5, 30, 11, 22, true, fit: TextFit.ShrinkToFit));
        // The per-unit line names price, unit_qty and unit. The member line below repeats it with
        // member_price in place of price, so both unit prices share the same quantity and unit.
        d.Elements.Add(T("Unit price", "{unitprice:price,unit_qty,unit|money} per {unitname:unit}", 2, 23, 34, 4, 7.5, fit: TextFit.ShrinkToFit));
        // showText is off for this 7 mm tall barcode but on in DepositShelf, where the barcode
        // gets 15 mm of height.
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 2, 27.5, 30, 7, text: false));
        // The badge, member price and member unit line all key on member_price, so a product
        // without a member price leaves them out.
        d.Elements.Add(Only(Badge("Member", "MEMBER PRICE", 44, 1.5, 24, 5, 7.5), "member_price"));
        d.Elements.Add(Only(T("Member price", "{member_price|money}", 44, 7, 24, 11, 20, true, align: TextAlign.Center, fit: TextFit.ShrinkToFit), "member_price"));
        d.Elements.Add(Only(T("Member unit", "{unitprice:member_price,unit_qty,unit|money} per {unitname:unit}", 44, 18.5, 24, 4, 7, fit: TextFit.ShrinkToFit, align: TextAlign.Center), "member_price"));
        // The condition keys on member_text on its own, so it follows that field rather than
        // member_price. The 8 mm box at 23–31 mm lets it wrap under the member unit line.
        d.Elements.Add(Only(Wrap("Condition", "{member_text}", 44, 23, 24, 8, 6.5, align: TextAlign.Center), "member_text"));
        return d;
    }

    /// <summary>Fish counter ticket: caught or farmed, method, area, gear, defrosted and price per kg.</summary>
    /// <returns>The label document.</returns>
    public static LabelDocument FishTicket()
    {
        // A 90 × 55 mm ticket from the FishData sample set. The text runs down a 60 mm left
        // column, the icon sits top right and the price block sits bottom right.
        LabelDocument d = Doc("Fish counter ticket", "Retail", 90, 55, FishData);
        d.Elements.Add(T("Name", "{name}", 3, 2.5, 60, 9, 15, true, fit: TextFit.WrapAndShrink));
        // Italic is set on the returned element after it is built and before it is added.
        TextElement scientific = T("Scientific name", "{scientific}", 3, 11.5, 60, 5, 9, fit: TextFit.ShrinkToFit);
        scientific.Italic = true;
        d.Elements.Add(scientific);
        d.Elements.Add(T("Method", "{method}", 3, 18, 60, 5, 9, true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Area", "Area: {area}", 3, 23.5, 60, 5, 8.5, fit: TextFit.ShrinkToFit));
        // The gear line and the defrosted badge are 51 mm wide and end at x = 54 mm, just left of
        // the price column at 55 mm. They share the 29–42 mm height band with the price box.
        d.Elements.Add(Only(T("Gear", "Fishing gear: {gear}", 3, 29, 51, 5, 8.5, fit: TextFit.ShrinkToFit), "gear"));
        // The badge text is the defrosted field itself, so the same field supplies both the
        // wording and the print condition.
        d.Elements.Add(Only(Badge("Defrosted", "{defrosted}", 3, 36, 51, 6, 8), "defrosted"));
        // Fixed text with no field condition, so it prints on every ticket at 46–51.5 mm, below
        // the optional lines.
        d.Elements.Add(T("Allergen", "Contains FISH", 3, 46, 40, 5.5, 8.5, true, fit: TextFit.ShrinkToFit));
        // A 13 mm icon spanning x 74–87, clear of the name column that ends at 63 mm.
        d.Elements.Add(Icon("allergen_fish", 74, 3, 13));
        // The pound sign is literal text in front of price_kg, rather than coming from the money
        // or pence format used by the other labels here.
        d.Elements.Add(T("Price", "£{price_kg}", 55, 30, 33, 14, 24, true, align: TextAlign.Right, fit: TextFit.ShrinkToFit));
        // Sits directly under the price box (30 + 14 = 44 mm) with the same right edge at 88 mm.
        d.Elements.Add(T("Per kg", "per kg", 55, 44, 33, 6, 9, align: TextAlign.Right, fit: TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>Loose food: counter or bakery ticket with the allergens in bold.</summary>
    /// <returns>The label document.</returns>
    public static LabelDocument LooseAllergen()
    {
        // A 76 × 51 mm ticket from the LooseFood data. Name and price share the top row above a
        // line at 13 mm, and the allergen block follows.
        LabelDocument d = Doc("Loose food allergen ticket", "Food", 76, 51, LooseFood);
        d.Elements.Add(T("Name", "{name}", 3, 2.5, 48, 9, 13, true, fit: TextFit.WrapAndShrink));
        // The price box spans 52–73 mm, starting 1 mm past the end of the 48 mm name box at 51 mm.
        d.Elements.Add(T("Price", "{price|pence}", 52, 2.5, 21, 9, 15, true, align: TextAlign.Right, fit: TextFit.ShrinkToFit));
        d.Elements.Add(Line(3, 13, 70));
        d.Elements.Add(Icon("warning", 3, 15.5, 7));
        d.Elements.Add(T("Contains title", "ALLERGENS", 12, 15.5, 40, 7, 9, true, fit: TextFit.ShrinkToFit));
        // Allergens get the largest body size on this ticket: 10 pt bold in a 12 mm wrapping box
        // (24–36 mm), leaving room for a list over several lines.
        d.Elements.Add(Wrap("Allergens", "{allergens}", 3, 24, 70, 12, 10, true));
        // The note slot at 36–42 mm prints only when note has a value. The staff badge below keeps
        // its fixed place at 43 mm either way.
        d.Elements.Add(Only(Wrap("Note", "{note}", 3, 36, 70, 6, 7.5), "note"));
        // The staff prompt has no field condition, so it appears on every ticket.
        TextElement ask = Badge("Ask", "Allergies? Please ask staff before you buy.", 3, 43, 70, 6, 7.5);
        d.Elements.Add(ask);
        return d;
    }

    /// <summary>Drinks with a deposit-return charge, kept separate from the shelf price.</summary>
    /// <returns>The label document.</returns>
    public static LabelDocument DepositShelf()
    {
        // A 70 × 30 mm label from the DepositData sample set. Name, size and barcode sit on the
        // left, with price and deposit on the right.
        LabelDocument d = Doc("Deposit-return shelf label", "Retail", 70, 30, DepositData);
        d.Elements.Add(T("Name", "{name}", 2, 1.5, 42, 6, 9, true, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Size", "{size}", 2, 7.5, 42, 4, 7, fit: TextFit.ShrinkToFit));
        // This barcode runs from 13 to 28 mm down and shows its digits, unlike the shorter one on
        // the unit-price label.
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 2, 13, 32, 15, text: true));
        // The price box holds only the price field. The deposit is a separate field in the badge
        // below, so the two amounts stay as separate figures.
        d.Elements.Add(T("Price", "{price|pence}", 44, 1.5, 24, 12, 22, true, align: TextAlign.Right, fit: TextFit.ShrinkToFit));
        // The deposit badge has no field condition, unlike the gated elements elsewhere in this
        // file.
        d.Elements.Add(Badge("Deposit", "+ {deposit|pence} deposit", 40, 15, 28, 6, 8));
        // Right aligned at 6 pt so it ends on the same 68 mm edge as the price and deposit badge
        // above.
        d.Elements.Add(Wrap("Refund", "Deposit refunded when you return the container", 38, 22, 30, 7, 6, align: TextAlign.Right));
        return d;
    }

    /// <summary>Defrosted: defrost date, use-by, do not refreeze.</summary>
    /// <returns>The label document.</returns>
    public static LabelDocument Defrosted()
    {
        // The inline sample data starts with the line item, the field named by the {item}
        // placeholder below, followed by two sample values.
        LabelDocument d = Doc("Defrosted – do not refreeze", "Small", 50, 25, "item\nChicken thighs\nKing prawns");
        d.Elements.Add(Badge("Defrosted", "DEFROSTED", 2, 1.5, 34, 6, 10));
        // A 9 mm icon spanning x 39–48, to the right of the 34 mm badge and inside the 50 mm
        // width.
        d.Elements.Add(Icon("no_freeze", 39, 1, 9));
        d.Elements.Add(T("Item", "{item}", 2, 10, 46, 4, 8.5, true, fit: TextFit.ShrinkToFit));
        // Both dates come from today, with the use-by written as today+1. dd/MM prints day and
        // month only, keeping the line inside 46 mm at 7.5 pt.
        d.Elements.Add(T("Dates", "Defrosted {today|dd/MM}  ·  Use by {today+1|dd/MM}", 2, 14.5, 46, 4, 7.5, fit: TextFit.ShrinkToFit));
        // A fixed bold warning on the bottom row, at 19–23.5 mm of the 25 mm height.
        d.Elements.Add(T("Refreeze", "Do not refreeze", 2, 19, 46, 4.5, 8.5, true, fit: TextFit.ShrinkToFit));
        return d;
    }
}
