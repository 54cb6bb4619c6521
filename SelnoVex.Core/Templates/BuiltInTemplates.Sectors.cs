/*
 * Builds the shop label layouts as code, one public method per design. Each method calls Doc with
 * a display name, a category, the label's two size numbers and a seed value, then appends elements
 * in reading order using the T, Badge, Line, Box, B and Qr helpers or element objects built
 * inline, and returns the document. Text keeps its curly-brace placeholders, such as {name},
 * {price|money} or {today+2|dd/MM}, so the values are filled at print time rather than here. Only
 * the seed values and the Allergens14 list are read from outside the methods; the methods never
 * call one another.
 */
using System.Linq;
using SelnoVex.Core.Model;
namespace SelnoVex.Core.Templates;

/// <summary>Sector- and function-specific templates — the ones every shop asks for:
/// shelf labels, food prep (allergens/nutrition), bakery, ready meals, pizza boxes, takeaway stickers, size labels,
/// product barcodes, weight/CLP labels, repair jobs, warranty seals, tray labels, and more.
/// Placeholders are friendly field names; dates use the today±N tokens (so labels stay current) plus a few seeded
/// fields (allergens, nutrition, expiry) fully editable in Generate/Batch.</summary>
public static partial class BuiltInTemplates
{
    // ── Food: ready-to-cook / marinated ────────────────────────────────────────────────────────
    public static LabelDocument ReadyToCook()
    {
        // The label is 58 wide and 40 high, and every element stays inside a 2-unit margin: each
        // is 54 wide starting at x 2, so it ends at 56. The rows stack at y 1.5, 9, 14.5, 25 and
        // 32, with only small gaps between them.
        var d = Doc("Marinated / ready to cook", "Food", 58, 40, Marinades);
        d.Elements.Add(T("Name", "{name}", 2, 1.5, 54, 7, 12, bold: true, fit: TextFit.ShrinkToFit));
        // A badge with fixed wording and no placeholders, so it prints the same on every label. It
        // takes two colour strings and a final number, which the later badges in this file repeat.
        d.Elements.Add(Badge("Raw", "RAW — COOK BEFORE EATING", 2, 9, 54, 4.5, 7, "#000000", "#FFFFFF", 1));
        d.Elements.Add(T("Cook", "{cook}", 2, 14.5, 54, 10, 7, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Allergens", "Contains: {allergens}", 2, 25, 54, 6, 7, fit: TextFit.WrapAndShrink));
        // The date comes from a today+2 token rather than a typed field, so each print works out
        // its own use-by date. A label printed on the 10th reads two days later, the 12th, in
        // dd/MM/yyyy form.
        d.Elements.Add(T("Use by", "Use by: {today+2|dd/MM/yyyy}", 2, 32, 54, 6.5, 11, bold: true, fit: TextFit.ShrinkToFit));
        return d;
    }

    // ── Food: grab & go sandwich (PPDS + EU14 allergens + nutrition + expiry) ─────────────────
    public static LabelDocument GrabAndGo()
    {
        // The name takes the left 52 of the width and the price sits in the 18 to its right. At 3
        // to 55 and 55 to 73, the two boxes meet without overlapping and leave a 3 margin on a
        // label 76 wide.
        var d = Doc("Grab & go sandwich (PPDS)", "Food", 76, 51, Sandwiches);
        d.Elements.Add(T("Name", "{name}", 3, 2, 52, 8, 13, bold: true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Price", "{price|money}", 55, 2, 18, 8, 13, bold: true, align: TextAlign.Right));
        d.Elements.Add(T("Ingredients", "Ingredients: {ingredients}", 3, 11, 70, 22, 7, fit: TextFit.WrapAndShrink));
        // Fixed wording about bold allergens. The **bold** markers are part of the printed text,
        // not a placeholder.
        d.Elements.Add(T("Allergen note", "Allergens in **bold**. Made in a kitchen that handles all 14 allergens.", 3, 34, 70, 5, 6.0, fit: TextFit.ShrinkToFit));
        d.Elements.Add(Line(3, 40, 70));
        d.Elements.Add(Badge("Kcal", "{kcal} kcal", 3, 42, 20, 7, 10, "#000000", "#FFFFFF", 1));
        // The kcal badge spans 3 to 23 and this line starts at 25, so the use-by date can align
        // right up to 73 without running into the badge.
        d.Elements.Add(T("Use by", "Use by: {today+1|ddd dd/MM}", 25, 42, 48, 7, 11, bold: true, align: TextAlign.Right));
        return d;
    }

    // ── Food: full EU 14-allergens checklist (per item: X next to each allergen present) ──────
    public static LabelDocument AllergenChecklist()
    {
        // Each column key is the first space-separated word of an allergen name, lower-cased. For
        // example, an entry whose first word is "Tree" gives the key "tree". These keys name both
        // the seed columns and each tick's PrintIfField, so the two stay matched by index.
        var keys = Allergens14.Select(a => a.Split(' ')[0].ToLowerInvariant()).ToArray();
        // The seed is CSV text: a header of item plus every key, then two sample rows. Each row
        // puts "yes" only under its matching keys and leaves the other cells empty. Chicken Korma
        // marks the milk and tree columns, and Vegetable Pakora marks cereals and eggs.
        var seed = "item," + string.Join(",", keys) +
                   "\nChicken Korma," + string.Join(",", keys.Select(k => k is "milk" or "tree" ? "yes" : "")) +
                   "\nVegetable Pakora," + string.Join(",", keys.Select(k => k is "cereals" or "eggs" ? "yes" : ""));
        var d = Doc("14 allergens checklist", "Food", 76, 76, seed);
        d.Elements.Add(T("Item", "{item}", 3, 2, 70, 8, 13, bold: true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Made", "Made: {today|dd/MM} · Use by: {today+2|dd/MM} · By: ____", 3, 10, 70, 5, 7, fit: TextFit.ShrinkToFit));
        d.Elements.Add(Badge("Contains", "CONTAINS (ticked)", 3, 16, 70, 5, 8, "#000000", "#FFFFFF", 1));
        // The loop count is fixed at 14 and indexes both Allergens14 and keys. Any list shorter
        // than 14 makes the indexing throw, and any entries past 14 are left off the label.
        for (int i = 0; i < 14; i++)
        {
            // Entries 0 to 6 fill a left column at x 3 and entries 7 to 13 a right column at x 39,
            // with rows 7.2 apart. For example, i = 6 gives y = 23 + 6 × 7.2 = 66.2, so that box
            // ends at 71.2 on a label 76 high, and i = 7 goes back up to y 23.
            double x = i < 7 ? 3 : 39, y = 23 + (i % 7) * 7.2;
            d.Elements.Add(Box(x, y, 5, 5, 0.4));                                // square tick box (shows ✕ when present)
            // The ✕ shares the box's exact position and size and is centred in it both ways.
            // PrintIfField ties it to that allergen's column. The font is set to Segoe UI Symbol
            // for the cross glyph.
            d.Elements.Add(new TextElement { Name = "Tick " + Allergens14[i], Text = "✕", PrintIfField = keys[i],
                X = x, Y = y, W = 5, H = 5, FontSizePt = 10, Bold = true, Align = TextAlign.Center, VAlign = VerticalAlign.Middle, FontFamily = "Segoe UI Symbol" });
            // The name starts 6.5 past the box, which is 5 wide, leaving a 1.5 gap. At 28 wide,
            // the left column's names end at 37.5, just before the right column's boxes start at
            // 39.
            d.Elements.Add(T(Allergens14[i], Allergens14[i], x + 6.5, y, 28, 5, 8, fit: TextFit.ShrinkToFit));
        }
        return d;
    }

    // ── Food: bakery / cake slice / traybake ───────────────────────────────────────────────────
    public static LabelDocument CakeSlice()
    {
        var d = Doc("Cake slice / traybake", "Food", 50, 30, Slices);
        d.Elements.Add(T("Name", "{name}", 2, 1.5, 30, 9, 11, bold: true, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Price", "{price|money}", 32, 1.5, 16, 9, 13, bold: true, align: TextAlign.Right));
        // The **...** markers wrap the contains placeholder, so the filled-in value is printed in
        // bold, following the note on the sandwich label.
        d.Elements.Add(T("Contains", "Contains: **{contains}**", 2, 12, 46, 9, 7, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Best before", "Best before {today+3|dd/MM}", 2, 22.5, 46, 6, 9, bold: true));
        return d;
    }

    // ── Takeaway: pizza box (order #, items, big time) ─────────────────────────────────────────
    public static LabelDocument PizzaBox()
    {
        var d = Doc("Pizza / food box sticker", "Food", 76, 51, Boxes);
        // The order number sits in a large badge 30 by 12, set at size 22. The time and customer
        // lines to its right both start at x 36 and align right, so they share the space from 36
        // to 73.
        d.Elements.Add(Badge("Order", "#{order_no}", 3, 2, 30, 12, 22, "#000000", "#FFFFFF", 1));
        d.Elements.Add(T("Time", "{time}", 36, 2, 37, 6, 11, bold: true, align: TextAlign.Right));
        d.Elements.Add(T("Customer", "{customer}", 36, 8, 37, 6, 10, align: TextAlign.Right));
        d.Elements.Add(T("Items", "{items}", 3, 16, 70, 22, 12, bold: true, fit: TextFit.WrapAndShrink));
        d.Elements.Add(Line(3, 40, 70));
        d.Elements.Add(T("Thanks", "Enjoy your meal! · {business_name}", 3, 42, 70, 6, 8, align: TextAlign.Center));
        return d;
    }

    // ── Catering / buffet tray (sell-by + contents) ────────────────────────────────────────────
    public static LabelDocument CateringTray()
    {
        var d = Doc("Buffet / catering tray", "Food", 100, 50, Dishes);
        // The gap between labels on the roll is set to 3 here and in the other designs 100 or 70
        // wide. The designs that leave it alone keep whatever value Doc sets.
        d.Stock.GapMm = 3;
        d.Elements.Add(T("Dish", "{dish}", 4, 3, 92, 16, 26, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Diet", "{diet}", 4, 20, 92, 7, 12, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        // The divider runs from 15 to 85, leaving 15 on each side of the 100-wide label so that it
        // sits centred under the centred text.
        d.Elements.Add(Line(15, 28, 70));
        d.Elements.Add(T("Allergens", "Allergens: {allergens}", 4, 30, 92, 9, 10, align: TextAlign.Center, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Hot", "Hot food is kept above 63°C · Ask staff about allergens", 4, 41, 92, 6, 8, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        return d;
    }

    // ── Meal prep with nutrition macros + reheat + freezer ─────────────────────────────────────
    public static LabelDocument MealPrep()
    {
        var d = Doc("Meal prep with nutrition", "Food", 76, 76, Meals);
        d.Elements.Add(T("Name", "{name}", 3, 2, 70, 12, 14, bold: true, fit: TextFit.WrapAndShrink));
        // The box spans y 15 to 35 and holds the four macro cells below, whose value and label
        // rows run from 17 to 32.
        d.Elements.Add(Box(3, 15, 70, 20, 0.4, r: 1));                      // nutrition box
        // four macro cells
        string[] hdr = { "kcal", "Protein", "Carbs", "Fat" };
        string[] val = { "{kcal}", "{protein}g", "{carbs}g", "{fat}g" };
        // Each cell is 17.5 wide, starting at 3, 20.5, 38 and 55.5. The last one ends at 73, which
        // is the right edge of the box at 3 + 70, so the four cells fill it exactly. Values and
        // headers are paired by index from the two arrays.
        for (int i = 0; i < 4; i++)
        {
            d.Elements.Add(T("Value " + hdr[i], val[i], 3 + i * 17.5, 17, 17.5, 9, 14, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
            d.Elements.Add(T("Label " + hdr[i], hdr[i], 3 + i * 17.5, 27, 17.5, 5, 7, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        }
        d.Elements.Add(T("Reheat", "{reheat}", 3, 37, 70, 14, 8, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Storage", "Keep refrigerated below 5°C. Suitable for freezing.", 3, 52, 70, 5, 7, fit: TextFit.ShrinkToFit));
        d.Elements.Add(Line(3, 58.5, 70));
        d.Elements.Add(T("Use by", "Use by: {today+3|ddd dd/MM/yyyy}", 3, 60, 70, 8, 13, bold: true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Business", "{business_name}", 3, 69, 70, 5, 7, fit: TextFit.ShrinkToFit));
        return d;
    }

    // ── Clothing: size tag (big frame, readable at a glance) ───────────────────────────────────
    public static LabelDocument SizeSticker()
    {
        var d = Doc("Clothing size sticker", "Clothing & gifts", 30, 30, Clothes);
        // The label is square at 30 by 30 with rounded corners. The divider from 4 to 26 is
        // centred on it.
        d.Stock.CornerRadiusMm = 3;
        d.Elements.Add(T("Size", "{size}", 1, 2, 28, 18, 40, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        d.Elements.Add(Line(4, 21, 22));
        d.Elements.Add(T("SKU", "{sku}", 1, 23, 28, 5, 6, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        return d;
    }

    // ── Shoes: box label — title + big value per size standard ─────────────────────────────────
    public static LabelDocument ShoeBox()
    {
        var d = Doc("Shoe box label", "Clothing & gifts", 76, 51, Shoes);
        d.Elements.Add(T("Style", "{style}", 3, 2, 50, 8, 13, bold: true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Colour", "{colour}", 3, 10, 50, 6, 10, fit: TextFit.ShrinkToFit));
        // The frame spans 55 to 73 across and 2 to 20 down. The "UK" title, from y 3 to 7, and the
        // big size value, from 7 to 19, both sit inside it.
        d.Elements.Add(Box(55, 2, 18, 18, 0.6, r: 2));                                   // size cell
        d.Elements.Add(T("UK title", "UK", 55, 3, 18, 4, 7, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("UK", "{uk}", 55, 7, 18, 12, 24, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("EU", "EU {eu}", 3, 17, 30, 6, 10, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Price", "{price|money}", 35, 22, 38, 9, 16, bold: true, align: TextAlign.Right));
        // An EAN-13 barcode from the barcode field, placed 3 to 33 across and 26 to 48 down. This
        // keeps it clear of the price, which starts at x 35.
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 3, 26, 30, 22));
        return d;
    }

    // ── H&B: candle / CLP safety label (GHS pictogram + hazard text) ───────────────────────────
    public static LabelDocument CandleClp()
    {
        var d = Doc("Candle / wax melt safety (CLP)", "Health & beauty", 76, 51, Candles);
        // The pictogram is an icon element picked by its key, with no field or placeholder, so
        // every label shows the same pictogram in the top-left 13 by 13.
        d.Elements.Add(new IconElement { Name = "Hazard pictogram (GHS07)", IconKey = "ghs07", X = 2, Y = 2, W = 13, H = 13 });
        d.Elements.Add(T("Name", "{name}", 17, 2, 56, 6, 10, bold: true));
        d.Elements.Add(T("Type", "{type} · {fragrance}", 17, 8, 56, 4.5, 7));
        // The upper modifier makes the signal word print in capitals, however it was typed.
        d.Elements.Add(T("Signal", "{signal|upper}", 17, 12.5, 56, 5, 10, bold: true));
        d.Elements.Add(T("Hazards", "{hazards}", 2, 18, 72, 8, 6, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Precautions", "{precautions}", 2, 26.5, 72, 11, 5.5, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Allergens", "{allergens}", 2, 38, 72, 4, 6, bold: true));
        d.Elements.Add(T("Supplier", "{supplier}", 2, 42, 72, 4.5, 5.5, fit: TextFit.WrapAndShrink));
        // This line is built directly rather than through T, so that it can carry PrintIfField on
        // the ufi field. That ties whether it prints to the field's value, much like the allergen
        // ticks.
        d.Elements.Add(new TextElement { Name = "UFI", Text = "UFI: {ufi}", PrintIfField = "ufi", X = 2, Y = 46.5, W = 72, H = 4, FontSizePt = 6, Bold = true, VAlign = VerticalAlign.Middle });
        return d;
    }

    // ── Charity shop: square price + dept label ────────────────────────────────────────────────
    public static LabelDocument CharityPrice()
    {
        var d = Doc("Charity / second-hand price", "Clothing & gifts", 50, 25, Charity);
        // The department prints in capitals, and the week sits to the right in the 32 to 48 strip.
        d.Elements.Add(T("Department", "{department|upper}", 2, 1.5, 30, 6, 9, bold: true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Week", "Week: {week}", 32, 1.5, 16, 6, 7, align: TextAlign.Right));
        d.Elements.Add(T("Price", "{price|money}", 2, 8, 46, 12, 24, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Thanks", "Thank you for supporting us", 2, 20, 46, 4, 6, align: TextAlign.Center));
        return d;
    }

    // ── Health & beauty: supplement bottle (service-label style) ───────────────────────────────
    public static LabelDocument Supplement()
    {
        var d = Doc("Supplement / vitamin bottle", "Health & beauty", 100, 50, Supplements);
        d.Stock.GapMm = 3;
        d.Elements.Add(T("Name", "{name}", 4, 3, 55, 10, 18, bold: true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Strength", "{strength}", 4, 13, 55, 7, 12, fit: TextFit.ShrinkToFit));
        d.Elements.Add(Badge("Qty", "{qty}", 4, 22, 30, 7, 10, "#000000", "#FFFFFF", 1));
        d.Elements.Add(T("Food supplement", "FOOD SUPPLEMENT", 4, 31, 55, 5, 8, bold: true, fit: TextFit.ShrinkToFit));
        // The best-before date comes from a today+24m token in MM/yyyy form, so it is worked out
        // fresh on each print, as the other today tokens are.
        d.Elements.Add(T("Batch", "Batch {batch} · Best before {today+24m|MM/yyyy}", 4, 37, 55, 5, 7, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Business", "{business_name}", 4, 43, 55, 5, 7, fit: TextFit.ShrinkToFit));
        // The label splits into a left block from 4 to 59 for identity and batch details and a
        // right column from 61 to 97. Directions fill the right column's top, from y 3 to 21, and
        // warnings fill the rest, from 22 to 47.
        d.Elements.Add(T("Directions", "Directions: {directions}", 61, 3, 36, 18, 7, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Warnings", "{warnings}", 61, 22, 36, 25, 6, fit: TextFit.WrapAndShrink));
        return d;
    }

    // ── Pharmacy: prescription bag label ───────────────────────────────────────────────────────
    public static LabelDocument PrescriptionBag()
    {
        var d = Doc("Prescription bag label", "Pharmacy", 100, 50, Bags);
        d.Stock.GapMm = 3;
        d.Elements.Add(T("Patient", "{patient}", 4, 3, 92, 10, 18, bold: true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Address", "{address}", 4, 14, 92, 10, 11, fit: TextFit.WrapAndShrink));
        d.Elements.Add(Line(4, 26, 92));
        d.Elements.Add(T("Items", "Items in bag: {items}", 4, 28, 45, 8, 12, bold: true, fit: TextFit.ShrinkToFit));
        // Unlike the food labels, the ready date is a typed date field rather than a today token.
        d.Elements.Add(T("Date", "Ready: {date}", 50, 28, 46, 8, 11, align: TextAlign.Right));
        d.Elements.Add(Badge("Check", "CHECK NAME AND ADDRESS BEFORE HANDING OUT", 4, 39, 92, 7, 9, "#000000", "#FFFFFF", 1));
        return d;
    }

    // ── Repairs: job ticket + device-in label + QR ─────────────────────────────────────────────
    public static LabelDocument RepairJob()
    {
        var d = Doc("Repair job ticket", "Repairs", 76, 51, Jobs);
        // The same job_no field feeds both the badge text and the QR code, so the number printed
        // and the number scanned come from one value.
        d.Elements.Add(Badge("Job", "{job_no}", 3, 2, 40, 10, 18, "#000000", "#FFFFFF", 1));
        // The check-in time is taken from today with hours and minutes, so it records when the
        // ticket was printed.
        d.Elements.Add(T("Date", "In: {today|dd/MM/yy HH:mm}", 3, 13, 40, 5, 8));
        d.Elements.Add(Qr("{job_no}", 51, 2, 22));
        d.Elements.Add(T("Customer", "{customer}", 3, 19, 46, 6, 11, bold: true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Phone", "{phone}", 3, 25, 46, 5, 9, fit: TextFit.ShrinkToFit));
        d.Elements.Add(Line(3, 31, 70));
        d.Elements.Add(T("Device", "{device}", 3, 32.5, 70, 6, 10, bold: true, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Fault", "Fault: {fault}", 3, 39, 70, 10, 9, fit: TextFit.WrapAndShrink));
        return d;
    }

    // ── Used phones: price card (model/grade/warranty) ─────────────────────────────────────────
    public static LabelDocument PhoneCard()
    {
        // This is a portrait card, 70 wide by 100 high, and its centred pieces balance on that
        // width. The grade badge runs from 18 to 52, leaving 18 on each side, and the divider runs
        // from 8 to 62.
        var d = Doc("Used phone price card", "Repairs", 70, 100, Phones);
        d.Stock.GapMm = 3;
        d.Elements.Add(T("Model", "{model}", 3, 4, 64, 14, 20, bold: true, align: TextAlign.Center, fit: TextFit.WrapAndShrink));
        d.Elements.Add(T("Storage", "{storage} · {colour}", 3, 19, 64, 7, 11, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        d.Elements.Add(Badge("Grade", "{grade}", 18, 28, 34, 8, 12, "#000000", "#FFFFFF", 1));
        d.Elements.Add(Line(8, 40, 54));
        // The price box is 24 high at size 44, with shrink-to-fit, so long amounts shrink to fit
        // rather than spill past 67.
        d.Elements.Add(T("Price", "{price|money}", 3, 43, 64, 24, 44, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Warranty", "{warranty} warranty", 3, 70, 64, 7, 11, bold: true, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Checks", "Fully tested · Data wiped · Unlocked", 3, 79, 64, 6, 8, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        d.Elements.Add(T("Business", "{business_name} {business_phone}", 3, 89, 64, 6, 7, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        return d;
    }

    // ── Repairs: warranty seal (void-if-removed) ───────────────────────────────────────────────
    public static LabelDocument WarrantySeal()
    {
        // The seed is an empty string, and none of the text has a field placeholder. Both lines
        // are filled only from today and counter tokens, so nothing needs typing at print time.
        var d = Doc("Warranty seal sticker", "Repairs", 30, 15, "");
        d.Stock.CornerRadiusMm = 1;
        d.Elements.Add(T("Void", "WARRANTY VOID IF REMOVED", 1, 1, 28, 7, 6, bold: true, align: TextAlign.Center, fit: TextFit.WrapAndShrink));
        // The counter is written with a 0000 format after the date.
        d.Elements.Add(T("Date", "{today|dd/MM/yy} · {counter|0000}", 1, 8.5, 28, 5, 7, align: TextAlign.Center, fit: TextFit.ShrinkToFit));
        return d;
    }
}
