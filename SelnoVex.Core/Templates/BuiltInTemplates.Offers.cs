/*
 * Builds ready-made label designs as LabelDocument objects. Each public static factory calls Doc
 * (or EdgeSheet or Card for sheet layouts) with a name, category, size and sample data, then
 * appends text, barcode, shape and rule elements in order, at positions in the stock's millimetre
 * units. Placeholders in braces such as {name} or {offer} use the field names listed on the first
 * line of the sample data, as in OfferRound, where the header top,main matches {top} and {main}.
 * PreprintedGallery lists the two pre-printed roll designs, which share the Preprinted setup and
 * the When helper.
 */
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.Core.Templates;

/// <summary>
/// A small library of ready-made label layouts.
/// </summary>
public static partial class BuiltInTemplates
{
    /// <summary>
    /// General offer shelf label on 70 × 40 stock, fed by the full Offers sample data. The three
    /// left-hand lines are 40 wide, so they end at 2.5 + 40 = 42.5, just before the barcode at x
    /// 44.
    /// </summary>
    public static LabelDocument OfferShelf()
    {
        var d = Doc("Offer shelf label (any offer)", "Offers", 70, 40, Offers);
        d.Elements.Add(Headline("{headline}", 70, 9, 14));
        d.Elements.Add(T("Name", "{name} {size}", 2.5, 10.5, 65, 6, 10, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Offer", "{offer}", 2.5, 16.5, 65, 9, 17, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Normal", "Normal price {price|money} each", 2.5, 26, 40, 4.5, 7.5, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(Only(T("Condition", "{condition}", 2.5, 30.5, 40, 4, 6.5, false, TextAlign.Left, TextFit.ShrinkToFit), "condition"));
        d.Elements.Add(T("Ends", "Ends {valid_to}", 2.5, 35, 40, 4, 6.5, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 44, 26, 24, 13, 1, false));
        return d;
    }

    public static LabelDocument BogofShelf()
    {
        var d = Doc("Buy one get one free", "Offers", 70, 40, Offers.Split('\n')[0] + "\n" + Offers.Split('\n')[1]);
        d.Elements.Add(Headline("BUY ONE GET ONE", 70, 10, 15));
        // FREE and the name stay 40 wide to end at 42.5, clear of the barcode at x 44; only the
        // Ends line spans the full 65.
        d.Elements.Add(T("Free", "FREE", 2.5, 10.5, 40, 15, 30, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{name}", 2.5, 25.5, 40, 5.5, 9, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Price", "{price|money} each · {size}", 2.5, 31, 40, 4.5, 7.5, false, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Ends", "Cheapest item free · ends {valid_to}", 2.5, 35.5, 65, 4, 6.5, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 44, 12, 24, 15, 1, false));
        return d;
    }

    public static LabelDocument MixMatch()
    {
        var d = Doc("Mix & match offer", "Offers", 70, 40, Offers.Split('\n')[0] + "\n" + Offers.Split('\n')[2]);
        d.Elements.Add(Headline("MIX & MATCH", 70, 9, 15));
        d.Elements.Add(T("Offer", "{offer}", 2.5, 10, 65, 12, 22, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Choose", "{condition}", 2.5, 22.5, 65, 5, 8, false, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Name", "{name} {size} · {price|money} each", 2.5, 28, 65, 5, 8, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Ends", "Offer ends {valid_to}", 2.5, 34, 65, 4.5, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    public static LabelDocument MultiBuyShelf()
    {
        var d = Doc("Multi-buy shelf label", "Offers", 70, 40, Offers.Split('\n')[0] + "\n" + Offers.Split('\n')[3]);
        // The border is inset 0.8 on every side: 0.8 + 68.4 + 0.8 = 70 and 0.8 + 38.4 + 0.8 = 40,
        // matching the stock size passed to Doc.
        d.Elements.Add(Box(0.8, 0.8, 68.4, 38.4, 0.8, false, 2));
        d.Elements.Add(T("Offer", "{offer}", 3, 2.5, 64, 13, 26, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{name} {size}", 3, 16, 64, 5.5, 9, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Single", "Single {price|money}", 3, 22, 38, 5, 9, false, TextAlign.Left, TextFit.ShrinkToFit));
        // The unit price line is 38 wide and starts at x 3, so it ends at 41, before the barcode
        // at x 43.
        d.Elements.Add(T("Unit price", "{unitprice:price,unit_qty,unit|money} per {unitname:unit}", 3, 27.5, 38, 4, 7, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Ends", "Ends {valid_to}", 3, 32.5, 38, 4, 7, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 43, 22, 24, 15, 1, false));
        return d;
    }

    public static LabelDocument BogohpShelf()
    {
        var d = Doc("Buy one get one half price", "Offers", 70, 40, Offers.Split('\n')[0] + "\n" + Offers.Split('\n')[6]);
        d.Elements.Add(Headline("BUY ONE GET ONE", 70, 9, 14));
        d.Elements.Add(T("Half", "HALF PRICE", 2.5, 10, 65, 10, 19, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{name} {size}", 2.5, 20.5, 40, 5.5, 9, true, TextAlign.Left, TextFit.WrapAndShrink));
        d.Elements.Add(T("Price", "{price|money} each", 2.5, 26, 40, 5, 9, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Ends", "{condition} · ends {valid_to}", 2.5, 32, 65, 4.5, 6.5, false, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(B("{barcode}", Symbology.EAN13, 44, 20, 24, 11, 1, false));
        return d;
    }

    public static LabelDocument OfferRound()
    {
        // Sample data is inline: a header naming the fields top and main, then one comma-separated
        // row per line.
        var d = Doc("Offer sticker (round)", "Offers", 40, 40, "top,main\nBUY 1 GET 1,FREE\nOFFER,3 FOR 2\nOFFER,2 FOR £3\nNOW,HALF PRICE\nOFFER,SAVE £1");
        // A corner radius of 20 is half of the 40 × 40 side, which makes the sticker a full
        // circle.
        d.Stock.CornerRadiusMm = 20;
        // The disc is inset 0.5 on each side (0.5 + 39 + 0.5 = 40) and is added ahead of the text
        // elements.
        d.Elements.Add(new ShapeElement { Name = "Disc", Shape = ShapeKind.Ellipse, X = 0.5, Y = 0.5, W = 39, H = 39, Filled = true, FillColor = "#C62828", LineColor = "#C62828", StrokeMm = 0.3 });
        var top = T("Top", "{top}", 5, 8, 30, 7, 10, true, TextAlign.Center, TextFit.ShrinkToFit);
        // The colour is set on the element before it is added, giving white text against the red
        // disc; the Main text below gets the same treatment.
        top.TextColor = "#FFFFFF";
        d.Elements.Add(top);
        var main = T("Main", "{main}", 4, 15, 32, 14, 20, true, TextAlign.Center, TextFit.WrapAndShrink);
        main.TextColor = "#FFFFFF";
        d.Elements.Add(main);
        return d;
    }

    public static LabelDocument MealDeal()
    {
        var d = Doc("Meal deal label", "Offers", 76, 51, MealDeals);
        d.Elements.Add(Headline("{title}", 76, 10, 16));
        // The price column starts at x 48, to the right of the three item lines, which end at 3 +
        // 44 = 47. The ALL 3 FOR caption above it shares the same x and width.
        d.Elements.Add(T("Price", "{price|money}", 48, 18, 25, 14, 24, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Main", "1  {main}", 3, 12.5, 44, 6, 9, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Snack", "2  {snack}", 3, 19.5, 44, 6, 9, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Drink", "3  {drink}", 3, 26.5, 44, 6, 9, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(T("Plus", "ALL 3 FOR", 48, 12.5, 25, 5, 8, true, TextAlign.Center, TextFit.ShrinkToFit));
        // A rule at y 35 separates the numbered items from the note below it.
        d.Elements.Add(Line(3, 35, 70, 0.3));
        // A fixed sentence is appended to the {note} field, so the note line is never just the
        // field value.
        d.Elements.Add(Wrap("Note", "{note}. Prices shown on each item if bought separately.", 3, 37, 70, 11, 7, false, TextAlign.Left));
        return d;
    }

    public static LabelDocument FreeGift()
    {
        // Small 50 × 30 label fed by the Gifts sample data. The icon sits at x 2, and both gift
        // text blocks start at x 16 to its right.
        var d = Doc("Free gift with purchase", "Offers", 50, 30, Gifts);
        d.Elements.Add(Headline("FREE GIFT", 50, 9, 14));
        d.Elements.Add(Icon("gift", 2, 11.5, 12, "#C62828"));
        d.Elements.Add(Wrap("Gift", "{gift}", 16, 11, 32, 10, 9, true, TextAlign.Left));
        d.Elements.Add(Wrap("When", "{when}", 16, 21, 32, 8, 7.5, false, TextAlign.Left));
        return d;
    }

    public static LabelDocument OfferEnds()
    {
        // Inline sample data holds a valid_to header followed by two rows.
        var d = Doc("Offer ends sticker", "Offers", 30, 15, "valid_to\n15/11/2026\n30/11/2026");
        d.Stock.CornerRadiusMm = 1;
        d.Elements.Add(Headline("OFFER ENDS", 30, 6, 8));
        d.Elements.Add(T("Date", "{valid_to}", 1, 6.5, 28, 7.5, 12, true, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    public static LabelDocument A4OfferStickers()
    {
        // 24 stickers on A4.
        var d = EdgeSheet("A4 offer stickers (24-up)", 70, 37, 3, 8, Offers, 0);
        // The headline is built directly as a TextElement so it can carry a red rounded background
        // with white text.
        d.Elements.Add(new TextElement
        {
            Name = "Headline", Text = "{headline}", X = 4, Y = 3, W = 62, H = 9, FontSizePt = 13, Bold = true,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle, Fit = TextFit.ShrinkToFit,
            BackgroundColor = "#C62828", TextColor = "#FFFFFF", BackgroundRadiusMm = 1.5,
        });
        // The lines below share the headline's x 4 and width 62, keeping every block centred in
        // the same column.
        d.Elements.Add(T("Offer", "{offer}", 4, 13, 62, 9, 16, true, TextAlign.Center, TextFit.ShrinkToFit));
        d.Elements.Add(T("Name", "{name} {size}", 4, 22.5, 62, 5, 8.5, false, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Ends", "Normal price {price|money} · ends {valid_to}", 4, 28, 62, 4.5, 7, false, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    public static LabelDocument A6OfferCards()
    {
        // Four A6 cards on A4.
        var d = Card("A6 offer cards (4 per A4)", 105, 148.5, 2, 2, Offers);
        // The same red headline treatment as the A4 stickers, scaled up for a 105 × 148.5 card,
        // half of A4 in each direction.
        d.Elements.Add(new TextElement
        {
            Name = "Headline", Text = "{headline}", X = 7, Y = 7, W = 91, H = 22, FontSizePt = 30, Bold = true,
            Align = TextAlign.Center, VAlign = VerticalAlign.Middle, Fit = TextFit.ShrinkToFit,
            BackgroundColor = "#C62828", TextColor = "#FFFFFF", BackgroundRadiusMm = 3,
        });
        d.Elements.Add(T("Name", "{name}", 7, 34, 91, 18, 26, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Size", "{size}", 7, 52, 91, 8, 12, false, TextAlign.Center, TextFit.ShrinkToFit));
        // The offer gets the largest box (34 tall) and may wrap as well as shrink, since offer
        // wording can run to several words.
        d.Elements.Add(T("Offer", "{offer}", 7, 63, 91, 34, 46, true, TextAlign.Center, TextFit.WrapAndShrink));
        d.Elements.Add(T("Normal", "Normal price {price|money} each", 7, 100, 91, 9, 13, false, TextAlign.Center, TextFit.ShrinkToFit));
        // Only the condition line is wrapped in Only, keyed by the field name "condition".
        d.Elements.Add(Only(T("Condition", "{condition}", 7, 110, 91, 9, 12, false, TextAlign.Center, TextFit.ShrinkToFit), "condition"));
        d.Elements.Add(T("Ends", "Offer ends {valid_to}", 7, 124, 91, 10, 14, true, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    /// <summary>
    /// Each entry passes its builder as a method group, so the label is built only when that
    /// delegate is invoked. Both entries give an explicit shop list holding ShopGrocery.
    /// </summary>
    private static IEnumerable<Gallery> PreprintedGallery() => new[]
    {
        new Gallery("Shelf label 80 × 38 – blue & yellow", "Retail",
            "For pre-printed rolls with a blue border and yellow price box: name, offer, size, barcode and big price · 80 × 38 mm, black mark",
            ShelfBlue80x38, new[] { ShopGrocery }),
        new Gallery("Shelf label 80 × 38 – purple & yellow", "Retail",
            "For pre-printed rolls with a purple border and yellow price box: name, size, offer, code, expiry, barcode and big price · 80 × 38 mm, black mark",
            ShelfPurple80x38, new[] { ShopGrocery }),
    };

    /// <summary>
    /// Shared setup for the pre-printed roll designs. Doc runs first, and the stock settings below
    /// then overwrite whatever Doc set for gap, corner radius and media. The stock is 38.1 tall
    /// rather than the 38 used in the names.
    /// </summary>
    private static LabelDocument Preprinted(string name, string artKey)
    {
        var d = Doc(name, "Retail", 80, 38.1, ShelfOffers);
        d.Stock.GapMm = 3;
        d.Stock.CornerRadiusMm = 0;
        // Black-mark sensing matches the rolls described in the gallery as black mark.
        d.Stock.Media = MediaSensing.BlackMark;
        // The roll's printed art is stored on the document as Base64 text looked up by artKey.
        d.PreprintedImage = PreprintedArt.Base64(artKey);
        return d;
    }

    /// <summary>
    /// Sets PrintIfField and returns the same element, so a construction can be wrapped inline
    /// inside Elements.Add. Callers pass the field used in the element's own placeholder, for
    /// example "offer" for {offer}.
    /// </summary>
    private static TextElement When(TextElement t, string field) { t.PrintIfField = field; return t; }

    public static LabelDocument ShelfBlue80x38()
    {
        var d = Preprinted("Shelf label 80 × 38 – blue & yellow", "shelf-80x38-blue");
        // The name spans the full 4 to 76 because nothing else shares the top row in this design.
        d.Elements.Add(T("Product name", "{name}", 4, 3, 72, 7.5, 16, true, TextAlign.Left, TextFit.ShrinkToFit));
        // Offer (4 to 44) and size (44 to 76, right-aligned) share the y 11.5 row, each tied to
        // its own field.
        d.Elements.Add(When(T("Offer", "{offer}", 4, 11.5, 40, 8, 18, true, TextAlign.Left, TextFit.ShrinkToFit), "offer"));
        d.Elements.Add(When(T("Size", "Size: {size}", 44, 11.5, 32, 8, 12, true, TextAlign.Right, TextFit.ShrinkToFit), "size"));
        // The barcode runs from 4 to 41 and has FitWidth set, leaving the right side free for the
        // price.
        var bc = B("{barcode}", Symbology.EAN13, 4, 21.5, 37, 13.5, 2, true);
        bc.FitWidth = true;
        d.Elements.Add(bc);
        // The price fills 45.5 to 79, the right-hand area the gallery description calls the yellow
        // price box.
        d.Elements.Add(T("Price", "{price|money}", 45.5, 23.5, 33.5, 13.5, 40, true, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

    public static LabelDocument ShelfPurple80x38()
    {
        var d = Preprinted("Shelf label 80 × 38 – purple & yellow", "shelf-80x38-purple");
        // The name is narrowed to 50 (4 to 54) so the size fits to its right, from 54 to 76.
        d.Elements.Add(T("Product name", "{name}", 4, 3, 50, 7.5, 16, true, TextAlign.Left, TextFit.ShrinkToFit));
        d.Elements.Add(When(T("Size", "Size: {size}", 54, 3, 22, 7.5, 11, true, TextAlign.Right, TextFit.ShrinkToFit), "size"));
        d.Elements.Add(When(T("Offer", "{offer}", 4, 10.5, 45, 7.5, 16, true, TextAlign.Left, TextFit.ShrinkToFit), "offer"));
        // Expiry and code below are each tied to their own field.
        d.Elements.Add(When(T("Expiry", "Expiry: {expiry}", 44, 16, 32, 4.5, 9, true, TextAlign.Right, TextFit.ShrinkToFit), "expiry"));
        d.Elements.Add(When(T("Code", "Code: {sku}", 4, 18.5, 38, 4, 9, true, TextAlign.Left, TextFit.ShrinkToFit), "sku"));
        var bc = B("{barcode}", Symbology.EAN13, 5, 23, 35, 12, 2, true);
        bc.FitWidth = true;
        d.Elements.Add(bc);
        // Same price coordinates as the blue design, since both rolls are described with a yellow
        // price box.
        d.Elements.Add(T("Price", "{price|money}", 45.5, 23.5, 33.5, 13.5, 40, true, TextAlign.Center, TextFit.ShrinkToFit));
        return d;
    }

#if false // Repeat of ShopTypes, which BuiltInTemplates.Gallery.cs declares with other shop names (the ones ShopTags and CategoryShops use); a member can stand once, so this copy stays out of the build.
    /// <summary>The shop types offered when picking designs for a shop.</summary>
    public static IReadOnlyList<string> ShopTypes { get; } =
        new[] { ShopGrocery, "Food & drink", "Fashion & accessories", "Gift shop", "Book shop", "Pharmacy", "Electronics", "Garden centre" };
#endif

    /// <summary>The shops wearing a template: its own tags, falling back to its category.</summary>
    public static IReadOnlyList<string> ShopsFor(Gallery g) =>
        g.Shops is { Length: > 0 } ? g.Shops
        : (ShopTags.TryGetValue(g.Name, out var own) ? own
        : (CategoryShops.TryGetValue(g.Category, out var cat) ? cat : Array.Empty<string>()));
}
