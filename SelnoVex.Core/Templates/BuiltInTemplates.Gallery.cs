/*
 * Describes the templates offered when a new label is started and records which kinds of shop each
 * one suits. Each gallery card pairs a display name, a category and a description with a Create
 * factory, so a LabelDocument is built only when that delegate is invoked, not when the list is
 * set up. All gathers every card into one list. Shop suitability is recorded in three places: the
 * optional Shops array on a card, ShopTags keyed by card name, and CategoryShops keyed by
 * category. Both dictionaries ignore case when matching keys. ShopTypes lists the shop types
 * offered as filters, and Allergens14 holds the allergen names that food labels emphasise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates;

/// <summary>Templates shown in the new-label dialog.</summary>
public static partial class BuiltInTemplates
{
    /// <summary>One gallery card.</summary>
    public sealed partial record Gallery(string Name, string Category, string Description,Func<LabelDocument> Create, params string[] Shops);

    /// <summary>
    /// Built once, when the type is first initialised: the inline cards keep their written order,
    /// then the cards from ShopGallery, WeighingGallery, MoreGallery, MobileGallery and
    /// PreprintedGallery follow in that order, and ToList copies the result into one List. Concat
    /// keeps duplicate names, and readonly fixes only the field, so the list's contents can still
    /// be changed. The size in a description is display text only; the factory passes the real
    /// dimensions. For example, the "Blank label" card calls Doc("Untitled
    /// label","General",50,30,""), so the document's title differs from the card's name. Its
    /// "Blank" category maps to an empty array in CategoryShops.
    /// </summary>
    public static readonly List<Gallery> All = new List<Gallery> { new Gallery("Blank label","Blank","Empty 50 × 30 mm label",()=>Doc("Untitled label","General",50,30,"")), new Gallery("Shelf-edge price","Retail","Name, size, big price, unit price and EAN-13 · 50 × 30 mm",()=>ShelfEdge()), new Gallery("Was / now price","Retail","Promotion with struck-through was price · 60 × 40 mm",()=>WasNow()), new Gallery("Multi-buy offer","Retail","\"2 for £3\" style offer label · 58 × 40 mm",()=>MultiBuy()), new Gallery("Product barcode","Retail","Product name and barcode for stock · 40 × 30 mm",()=>ProductBarcode()), new Gallery("Price sticker","Retail","Small price and barcode sticker · 38 × 25 mm",()=>PriceSticker()), new Gallery("Deli / food prep","Food","Prepared and use-by dates worked out for you · 58 × 40 mm",()=>DeliPrep()), new Gallery("Natasha's Law (PPDS)","Food","Name, full ingredients with allergens in bold, use-by · 58 × 60 mm",()=>Ppds()), new Gallery("Takeaway order","Food","Order number, customer, items and time · 58 × 40 mm",()=>Takeaway()), new Gallery("Shipping label","Logistics","Sender, recipient, Code 128 and QR · 100 × 150 mm",()=>Shipping()), new Gallery("Asset tag","Logistics","Serial number counter with QR code · 50 × 25 mm",()=>AssetTag()), new Gallery("A4 price labels (21-up)","Sheets","63.5 × 38.1 mm labels on A4 sheets for a normal printer",()=>A4Sheet()), new Gallery("Mini price tag","Small","Big price and code on a tiny tag · 30 × 15 mm",()=>MiniPrice()), new Gallery("Small barcode","Small","Short name and EAN-13 · 30 × 20 mm",()=>SmallBarcode()), new Gallery("Stock code","Small","SKU with Code 128 for shelves and bins · 40 × 20 mm",()=>StockCode()), new Gallery("Cable / asset mini","Small","Serial counter with DataMatrix · 38 × 13 mm",()=>CableTag()), new Gallery("Coffee order sticker","Food","Order number, drink, notes and time · 50 × 25 mm",()=>CoffeeOrder()), new Gallery("Shelf-edge wide","Retail","Wide shelf strip with offer badge · 70 × 30 mm",()=>ShelfWide()), new Gallery("Product info + QR","Retail","Name, description, price and QR to your website · 75 × 50 mm",()=>ProductInfo()), new Gallery("Clothing swing tag","Retail","Brand, item, size, price and barcode (portrait) · 40 × 70 mm",()=>SwingTag()), new Gallery("Jar / jam label","Food","Flavour, weight and best-before · 60 × 40 mm",()=>JarLabel()), new Gallery("Bakery / cake label","Food","Name, ingredients with bold allergens, price, best-before · 80 × 50 mm",()=>Bakery()), new Gallery("Address label","Office","Name and address · 62 × 29 mm",()=>AddressSmall()), new Gallery("Address label large","Office","Name and address with a return line · 89 × 36 mm",()=>AddressLarge()), new Gallery("Name badge","Office","Visitor or staff badge · 90 × 55 mm",()=>NameBadge()), new Gallery("Round thank-you sticker","Round","Circle sticker for bags and boxes · Ø 40 mm",()=>RoundThanks()), new Gallery("Round 'freshly made' sticker","Round","Circle food sticker with today's date · Ø 50 mm",()=>RoundFresh()), new Gallery("Carton / box label","Logistics","SKU, description, quantity, batch and barcode · 100 × 50 mm",()=>Carton()), new Gallery("Small parcel label","Logistics","Recipient and tracking barcode · 100 × 100 mm",()=>ParcelSquare()), new Gallery("Warehouse location","Logistics","Huge location code with barcode · 102 × 76 mm",()=>Location()), new Gallery("Event ticket","Office","Event, date, seat and numbered QR · 100 × 50 mm",()=>Ticket()), new Gallery("A4 address labels (14-up)","Sheets","99.1 × 38.1 mm labels on A4 for a normal printer",()=>A4Address()), new Gallery("A4 barcode labels (65-up)","Sheets","38.1 × 21.2 mm tiny barcode labels on A4",()=>A4Barcodes()), new Gallery("Jewellery barbell tag","Retail","Fold-over tag: price on one end, barcode on the other · 72 × 10 mm",()=>JewelleryTag()), new Gallery("Reduced to clear","Retail","Yellow-sticker style markdown with new price · 50 × 25 mm",()=>Reduced()), new Gallery("Shelf ticket 3 × 1.5 in","Retail","Price, unit price and barcode · 76 × 38 mm",()=>ShelfTicket()), new Gallery("Product label 2 × 1 in","Retail","Classic barcode label size · 51 × 25 mm",()=>TwoByOne()), new Gallery("Promo QR sticker","Retail","Square sticker with QR to an offer page · 76 × 76 mm",()=>PromoQr()), new Gallery("Round price dot","Round","Tiny round price sticker · Ø 25 mm",()=>PriceDot()), new Gallery("Weigh / butcher label","Food","Net weight, price per kg, price to pay, packed and use-by dates, variable-weight EAN-13 · 58 × 60 mm",()=>WeighLabel()), new Gallery("Prepacked food label","Food","UK prepacked food: name, ingredients with bold allergens, net quantity, best before, storage, business address, nutrition · 100 × 75 mm",()=>PrepackedFood()), new Gallery("Allergen warning","Food","\"Contains\" allergen sticker for boxes and tubs · 50 × 30 mm",()=>AllergenWarning()), new Gallery("Kitchen day-dot / rotation","Food","Big day of week, item, prepared and use-by dates · 50 × 50 mm",()=>DayDot()), new Gallery("Delivery bag seal","Food","Tamper-evident seal for takeaway bags with order number · 76 × 25 mm",()=>BagSeal()), new Gallery("Delivery order label","Food","Order, customer, address, items and paid status for drivers · 76 × 51 mm",()=>DeliveryOrder()), new Gallery("Pharmacy dispensing label","Pharmacy","Standard UK dispensing label layout: patient, medicine, directions, warning, pharmacy · 70 × 35 mm",()=>Dispensing()), new Gallery("GS1 logistics label (SSCC)","Logistics","Pallet/case label: SSCC, content GTIN, count, batch, best before, GS1-128 barcodes · 100 × 150 mm",()=>Gs1Logistics()), new Gallery("Returns label","Logistics","Return address, RMA number and barcode · 100 × 75 mm",()=>ReturnsLabel()), new Gallery("Fragile / handle with care","Logistics","Bold warning label for parcels · 100 × 50 mm",()=>Fragile()), new Gallery("Bin / shelf location 3 × 1 in","Logistics","Large location code with Code 128 · 76 × 25 mm",()=>BinLabel()), new Gallery("PAT test label","Office","Electrical safety test pass label with next test date · 50 × 25 mm",()=>PatTest()), new Gallery("A4 price stickers (40-up)","Sheets","45.7 × 25.4 mm price and barcode labels on A4",()=>A4Forty()), new Gallery("A4 address labels (16-up)","Sheets","Name and address · 99.1 × 33.9 mm",()=>A4Address16()), new Gallery("A4 return address (24-up)","Sheets","Your business name and address · 63.5 × 33.9 mm",()=>A4Return24()), new Gallery("A4 freezer / name labels (27-up)","Sheets","Item, frozen date and use-within date · 63.5 × 29.6 mm",()=>A4Freezer27()), new Gallery("A4 price tags (18-up)","Sheets","Name, price, barcode and offer · 63.5 × 46.6 mm",()=>A4Tag18()), new Gallery("A4 jar labels (12-up)","Sheets","Portrait jar label with best-before · 63.5 × 72 mm",()=>A4Jar12()), new Gallery("A4 product info (10-up)","Sheets","Name, description, price and QR · 99.1 × 57 mm",()=>A4Info10()), new Gallery("A4 parcel labels (8-up)","Sheets","From, to, postcode and tracking barcode · 99.1 × 67.7 mm",()=>A4Parcel8()), new Gallery("A4 food labels (6-up)","Sheets","Prepacked food label with nutrition and use-by · 99.1 × 93.1 mm",()=>A4Food6()), new Gallery("A4 shipping labels (4-up)","Sheets","Large recipient and tracking barcode · 99.1 × 139 mm",()=>A4Ship4()), new Gallery("A4 shelf strips (4-up)","Sheets","Long shelf-edge strip with big price · 200 × 60 mm",()=>A4Strip4()), new Gallery("A4 shipping half-sheet (2-up)","Sheets","Big shipping label with QR and barcode · 199.6 × 143.5 mm",()=>A4Ship2()), new Gallery("A4 full-sheet offer sticker (1-up)","Sheets","Poster-size promotion sticker · 199.6 × 289.1 mm",()=>A4Poster1()), new Gallery("A4 file spine labels (16-up)","Sheets","Box file and binder spines · 145 × 17 mm",()=>A4Spine16()), new Gallery("A4 round seal stickers (24-up)","Sheets","Handmade / brand seal · Ø 40 mm round",()=>A4Round24()), new Gallery("A4 round jar lids (12-up)","Sheets","Lid label with flavour and best-before · Ø 63.5 mm round",()=>A4RoundLid12()), new Gallery("US Letter address (30-up)","Sheets","1 × 2⅝ in address labels",()=>Letter30()), new Gallery("US Letter shipping (10-up)","Sheets","2 × 4 in shipping labels",()=>Letter10()), new Gallery("US Letter product info (6-up)","Sheets","3⅓ × 4 in labels with QR",()=>Letter6()), new Gallery("US Letter return address (80-up)","Sheets","½ × 1¾ in mini labels",()=>Letter80()), new Gallery("Standard address 89 × 28","Office","Desktop label printer address size · 89 × 28 mm",()=>Address89x28()), new Gallery("Return address 54 × 25","Office","Your business address · 54 × 25 mm",()=>Return54x25()), new Gallery("Hanging file label","Office","File tab title · 50 × 12 mm",()=>FileTab()), new Gallery("Lever arch file spine","Office","Tall spine with rotated title and year · 59 × 190 mm",()=>LeverArch()), new Gallery("Gift tag","Retail","To, from and message with a hole for ribbon · 50 × 75 mm",()=>GiftTag()), new Gallery("Multi-purpose price 57 × 32","Retail","Name, size, price and barcode · 57 × 32 mm",()=>Multi57x32()), new Gallery("Tiny price 25 × 13","Small","Smallest price sticker · 25 × 13 mm",()=>Tiny25x13()), new Gallery("Freezer label","Food","Item, frozen date, use-by and defrost note · 51 × 76 mm",()=>FreezerLabel()), new Gallery("Bottle / drinks label","Food","Name, type, ABV, volume, sulphites and lot · 70 × 100 mm",()=>BottleLabel()), new Gallery("Cosmetics / soap label","Retail","Name, scent, ingredients, weight, batch and responsible person · 76 × 51 mm",()=>Cosmetics()), new Gallery("Shipping 101 × 54","Logistics","Recipient and tracking barcode · 101 × 54 mm",()=>Ship101x54()), new Gallery("Shipping 62 × 100","Logistics","Portrait shipping label · 62 × 100 mm",()=>Ship62x100()), new Gallery("Courier label 104 × 159","Logistics","Full courier layout: from, to, postcode, tracking, QR (4 × 6 in XL) · 104 × 159 mm",()=>Courier104x159()) }.Concat(ShopGallery()).Concat(WeighingGallery()).Concat(MoreGallery()).Concat(MobileGallery()).Concat(PreprintedGallery()).ToList();

    /// <summary>Shop types the gallery can be filtered by.</summary>
    public static readonly string[] ShopTypes = { ShopGrocery, ShopButcher, ShopCafe, ShopFashion, ShopHealth, ShopRepair, ShopWarehouse, ShopOffice };

    /// <summary>Shop types each template suits, by template name.</summary>
    public static readonly Dictionary<string, string[]> ShopTags = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
    {
        ["Shelf-edge price"] = new[] { ShopGrocery },
        ["Was / now price"] = new[] { ShopGrocery, ShopFashion },
        ["Multi-buy offer"] = new[] { ShopGrocery },
        ["Product barcode"] = new[] { ShopGrocery, ShopFashion, ShopHealth, ShopRepair, ShopWarehouse },
        ["Price sticker"] = new[] { ShopGrocery, ShopFashion, ShopHealth, ShopRepair },
        ["Deli / food prep"] = new[] { ShopButcher, ShopCafe },
        ["Natasha's Law (PPDS)"] = new[] { ShopCafe, ShopButcher },
        ["Takeaway order"] = new[] { ShopCafe },
        ["Shipping label"] = new[] { ShopWarehouse },
        ["Asset tag"] = new[] { ShopOffice, ShopRepair },
        ["Mini price tag"] = new[] { ShopGrocery, ShopFashion },
        ["Small barcode"] = new[] { ShopGrocery, ShopRepair },
        ["Stock code"] = new[] { ShopWarehouse, ShopRepair },
        ["Cable / asset mini"] = new[] { ShopRepair, ShopOffice },
        ["Coffee order sticker"] = new[] { ShopCafe },
        ["Shelf-edge wide"] = new[] { ShopGrocery },
        ["Product info + QR"] = new[] { ShopGrocery, ShopFashion, ShopHealth, ShopRepair },
        ["Clothing swing tag"] = new[] { ShopFashion },
        ["Jar / jam label"] = new[] { ShopCafe, ShopFashion },
        ["Bakery / cake label"] = new[] { ShopCafe },
        ["Address label"] = new[] { ShopOffice, ShopWarehouse },
        ["Address label large"] = new[] { ShopOffice, ShopWarehouse },
        ["Name badge"] = new[] { ShopOffice },
        ["Round thank-you sticker"] = new[] { ShopFashion, ShopHealth, ShopCafe },
        ["Round 'freshly made' sticker"] = new[] { ShopCafe, ShopButcher },
        ["Carton / box label"] = new[] { ShopWarehouse },
        ["Small parcel label"] = new[] { ShopWarehouse },
        ["Warehouse location"] = new[] { ShopWarehouse },
        ["Event ticket"] = new[] { ShopOffice },
        ["Jewellery barbell tag"] = new[] { ShopFashion },
        ["Reduced to clear"] = new[] { ShopGrocery, ShopButcher, ShopCafe },
        ["Shelf ticket 3 × 1.5 in"] = new[] { ShopGrocery },
        ["Product label 2 × 1 in"] = new[] { ShopGrocery, ShopFashion, ShopRepair, ShopWarehouse },
        ["Promo QR sticker"] = new[] { ShopGrocery, ShopFashion, ShopCafe },
        ["Round price dot"] = new[] { ShopGrocery, ShopFashion },
        ["Weigh / butcher label"] = new[] { ShopButcher },
        ["Prepacked food label"] = new[] { ShopGrocery, ShopCafe, ShopButcher },
        ["Allergen warning"] = new[] { ShopCafe, ShopButcher },
        ["Kitchen day-dot / rotation"] = new[] { ShopCafe, ShopButcher },
        ["Delivery bag seal"] = new[] { ShopCafe },
        ["Delivery order label"] = new[] { ShopCafe },
        ["Pharmacy dispensing label"] = new[] { ShopHealth },
        ["GS1 logistics label (SSCC)"] = new[] { ShopWarehouse },
        ["Returns label"] = new[] { ShopWarehouse, ShopFashion },
        ["Fragile / handle with care"] = new[] { ShopWarehouse },
        ["Bin / shelf location 3 × 1 in"] = new[] { ShopWarehouse },
        ["PAT test label"] = new[] { ShopOffice, ShopRepair },
        ["Standard address 89 × 28"] = new[] { ShopOffice },
        ["Return address 54 × 25"] = new[] { ShopOffice, ShopFashion },
        ["Hanging file label"] = new[] { ShopOffice },
        ["Lever arch file spine"] = new[] { ShopOffice },
        ["Gift tag"] = new[] { ShopFashion },
        ["Multi-purpose price 57 × 32"] = new[] { ShopGrocery, ShopFashion },
        ["Tiny price 25 × 13"] = new[] { ShopGrocery, ShopFashion },
        ["Freezer label"] = new[] { ShopCafe, ShopButcher },
        ["Bottle / drinks label"] = new[] { ShopCafe, ShopGrocery },
        ["Cosmetics / soap label"] = new[] { ShopHealth, ShopFashion },
        ["Shipping 101 × 54"] = new[] { ShopWarehouse },
        ["Shipping 62 × 100"] = new[] { ShopWarehouse },
        ["Courier label 104 × 159"] = new[] { ShopWarehouse },
        ["A4 round seal stickers (24-up)"] = new[] { ShopFashion, ShopHealth },
        ["A4 jar labels (12-up)"] = new[] { ShopCafe, ShopHealth, ShopFashion },
    };

    /// <summary>Default shop types for each gallery category.</summary>
    public static readonly Dictionary<string, string[]> CategoryShops = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
    {
        ["Retail"] = new[] { ShopGrocery },
        ["Food"] = new[] { ShopCafe },
        ["Logistics"] = new[] { ShopWarehouse },
        ["Office"] = new[] { ShopOffice },
        ["Pharmacy"] = new[] { ShopHealth },
        ["Small"] = new[] { ShopGrocery },
        ["Round"] = new[] { ShopFashion },
        ["Sheets"] = new[] { ShopOffice },
        [WeighCategory] = new[] { ShopButcher },
        ["Repairs"] = new[] { ShopRepair },
        ["Health & beauty"] = new[] { ShopHealth },
        ["Clothing & gifts"] = new[] { ShopFashion },
        ["Warehouse"] = new[] { ShopWarehouse },
        ["Offers"] = new[] { ShopGrocery },
        ["Blank"] = Array.Empty<string>(),
    };

    /// <summary>The 14 allergens that must be emphasised on food labels.</summary>
    public static readonly string[] Allergens14 = { "Celery", "Cereals with gluten", "Crustaceans", "Eggs", "Fish", "Lupin", "Milk", "Molluscs", "Mustard", "Tree nuts", "Peanuts", "Sesame", "Soya", "Sulphites" };
}
