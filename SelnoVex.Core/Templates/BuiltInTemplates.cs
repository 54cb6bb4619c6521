/*
 * Holds sample records for the built-in label templates as comma-separated text, plus helpers that
 * build a label document and its barcode, line, box and text elements. Each sample is one string
 * whose first line names the columns and whose later lines are records; fields that contain commas
 * or line breaks are wrapped in double quotes. Doc ties a sample to a template by storing the
 * string in SampleData beside the label size, and the element helpers fill in names and fixed
 * defaults, and cap the height of some linear barcodes. Shop and category names are public string
 * constants that callers can file templates under.
 */
using System;
using SelnoVex.Core.Barcodes;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Templates
{
    /// <summary>
    /// Ready-made label templates, grouped into galleries, each with sample data that
    /// loads into Data &amp; records when the template is opened.
    /// </summary>
    public static partial class BuiltInTemplates
    {
#if false // Repeat of a member declared with its value in BuiltInTemplates.Gallery.cs; a partial class can hold it once, so this copy stays out of the build.
        /// <summary>
        /// The shops a template belongs to (e.g. "Grocery &amp; convenience"). Some templates
        /// appear in several shops, and those carry more than one tag.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string[]> ShopTags;
        /// <summary>
        /// Has the same shape as ShopTags: a string key mapped to an array of strings. Because it
        /// is static readonly with no initializer, it can only be assigned in a static constructor.
        /// readonly fixes the reference, not the dictionary's entries or the arrays inside it.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string[]> CategoryShops;
#endif
        /// <summary>
        /// Three shelf-edge records with eight columns. An empty field means the product lacks that
        /// value: the cola has no was_price and no offer, shown by two commas in a row and a
        /// trailing comma. unit_qty and unit split the size into a bare number and a unit, so
        /// "415g" becomes 415 and g and can be used in arithmetic; for example 1.40 over 415 g is
        /// about 0.34 per 100 g.
        /// </summary>
        private const string Groceries = "name,size,price,was_price,unit_qty,unit,barcode,offer\n"
                                         + "Baked Beans,415g,1.40,1.65,415,g,5012345678900,2 for £2.50\n"
                                         + "Sparkling Cola Can,330ml,1.25,,330,ml,5012345678917,\n"
                                         + "Ready Salted Crisps,32.5g,0.95,1.10,32.5,g,5012345678924,3 for £2";

        /// <summary>
        /// Every record carries the same storage sentence, and staff holds initials, so the same
        /// initials appear on more than one record.
        /// </summary>
        private const string Deli =
            "name,storage,staff\n"
            + "Chicken Tikka Masala,Keep refrigerated below 5°C,KA\n"
            + "Vegetable Samosa (x2),Keep refrigerated below 5°C,KA\n"
            + "Mango Lassi,Keep refrigerated below 5°C,SM";

        /// <summary>
        /// Each ingredients field is quoted because it contains commas, and allergen words inside
        /// it are wrapped in double asterisks, as in **wheat**. The quotes are CSV syntax and are
        /// not part of the value, but the asterisks stay in the text. The business field uses a
        /// middle dot as its separator, so it needs no quotes.
        /// </summary>
        private const string PpdsData = "name,ingredients,business\n"
                                        + "Chicken & Mayo Sandwich,\"Malted bread (**wheat** flour, water, malted **barley** flour, yeast, salt), chicken (35%), mayonnaise (rapeseed oil, water, pasteurised free range **egg** yolk, spirit vinegar, **mustard** seed), lettuce.\",Sample Café · Anytown\n"
                                        + "Tuna Sweetcorn Wrap,\"Tortilla wrap (**wheat** flour, water, palm oil), **tuna** (30%), mayonnaise (rapeseed oil, **egg** yolk, vinegar), sweetcorn, red onion.\",Sample Café · Anytown";

        /// <summary>
        /// items joins dishes with a middle dot instead of commas, which keeps the field unquoted.
        /// Order numbers 1042 and 1043 also appear in Deliveries, so the two samples agree.
        /// </summary>
        private const string Orders = "order_no,customer,items,channel\n"
                                      + "1042,Customer A,2x Chicken Biryani · 1x Garlic Naan,Delivery\n"
                                      + "1043,Customer B,1x Lamb Karahi · 2x Rice,Collection";

        private const string StockData = "sku,name,location\n"
                                         + "PF-10045,HDMI cable 2 m,A-03-2\n"
                                         + "PF-10046,USB-C charger 65 W,A-03-3\n"
                                         + "PF-10047,Receipt roll 80 mm,B-01-1";

        private const string Coffee =
            "order_no,item,notes,name\n"
            + "58,Flat white (large),Oat milk · extra hot,Guest 1\n"
            + "59,Chai latte,No sugar,Guest 2\n"
            + "60,Americano,Splash of milk,Guest 3";

        /// <summary>
        /// Descriptions are quoted because of their commas. price is plain decimal text with two
        /// places and no currency sign, unlike Posters and WeighSample, which put the £ sign inside
        /// their values.
        /// </summary>
        private const string Info =
            "name,description,price,url\n"
            + "Smart EPOS Terminal,\"15.6 inch touch screen, fast processor, receipt printer and cash drawer ready.\",499.00,https://shop.example/epos\n"
            + "Kitchen Display Screen,\"21 inch screen that shows orders in the kitchen as they come in.\",349.00,https://shop.example/kds";

        private const string Clothes =
            "brand,name,size,colour,price,sku\n"
            + "SAMPLE WEAR,Classic Hoodie,M,Navy,29.99,PW-HD-NV-M\n"
            + "SAMPLE WEAR,Classic Hoodie,L,Navy,29.99,PW-HD-NV-L\n"
            + "SAMPLE WEAR,Logo T-shirt,S,White,14.99,PW-TS-WH-S";

        private const string Jars =
            "flavour,weight,made_by\n"
            + "Strawberry Jam,340g,Made in Manchester\n"
            + "Mango Chutney,250g,Made in Manchester\n"
            + "Lemon Curd,300g,Made in Manchester";

        private const string Cakes =
            "name,ingredients,price\n"
            + "Victoria Sponge,\"Sugar, **wheat** flour, butter (**milk**), free range **egg**, strawberry jam, raising agent.\",3.50\n"
            + "Carrot Cake,\"Carrot, sugar, **wheat** flour, rapeseed oil, **egg**, **walnuts**, cream cheese (**milk**), cinnamon.\",3.75";

        /// <summary>
        /// The address field holds a line break inside double quotes, so each record spans two
        /// physical lines of the string. Splitting this sample on \n before quotes are handled
        /// would cut every address in two and misalign the postcode column. The header still sits
        /// alone on the first line.
        /// </summary>
        private const string Addresses =
            "name,address,postcode\n"
            + "Sample Customer,\"1 Sample Street\nAnytown\",AB1 2CD\n"
            + "Test Customer,\"2 Example Road\nSometown\",EF3 4GH\n"
            + "Sample Café Ltd,\"3 High Street\nAnytown\",IJ5 6KL";

        /// <summary>
        /// The last record ends with a comma, which gives Guest an empty company field while
        /// keeping the record at three columns.
        /// </summary>
        private const string Badges =
            "name,role,company\n"
            + "Your Name,Director,Your Business Ltd\n"
            + "Staff Name,Support,Your Business Ltd\n"
            + "Guest,Visitor,";

        /// <summary>
        /// The sku and description values repeat the first two StockData records, so the two
        /// samples agree with each other.
        /// </summary>
        private const string Cartons =
            "sku,description,qty,batch\n"
            + "PF-10045,HDMI cable 2 m,50,B2610-01\n"
            + "PF-10046,USB-C charger 65 W,20,B2610-02";

        /// <summary>
        /// Unlike Addresses, the address here keeps its parts on one line, joined by a comma inside
        /// quotes, so every record is a single physical line.
        /// </summary>
        private const string Parcels =
            "to_name,to_address,to_postcode,tracking\n"
            + "Sample Customer,\"1 Sample Street, Anytown\",AB1 2CD,PF100245GB\n"
            + "Test Customer,\"2 Example Road, Sometown\",EF3 4GH,PF100246GB";

        /// <summary>
        /// zone spells out the location code with middle-dot separators; for example, A-03-2 reads
        /// Aisle A · Bay 3 · Shelf 2. The same codes appear in StockData and Counts.
        /// </summary>
        private const string Locations =
            "location,zone\n"
            + "A-03-2,Aisle A · Bay 3 · Shelf 2\n"
            + "A-03-3,Aisle A · Bay 3 · Shelf 3\n"
            + "B-01-1,Aisle B · Bay 1 · Shelf 1";

        /// <summary>
        /// The two records differ only in seat. Every other field repeats, including the date and
        /// time strings, which are free text rather than parsed values.
        /// </summary>
        private const string Tickets =
            "event,date,time,venue,seat\n"
            + "Sample Business Product Launch,Sat 14 Nov 2026,7:00 pm,Manchester Central,Row C · Seat 12\n"
            + "Sample Business Product Launch,Sat 14 Nov 2026,7:00 pm,Manchester Central,Row C · Seat 13";

        /// <summary>
        /// Each price is weight_kg × price_per_kg rounded to pence: 0.546 × 14.99 = 8.18454 gives
        /// 8.18, 0.812 × 8.49 = 6.89388 gives 6.89, and 0.500 × 9.50 gives 4.75. Every weight_kg is
        /// written with three decimals, so whole grams stay visible, as in 0.500 rather than 0.5.
        /// </summary>
        private const string Meat = "name,weight_kg,price_per_kg,price,barcode\n"
                                    + "Lamb Leg Steaks,0.546,14.99,8.18,221345008185\n"
                                    + "Chicken Breast Fillets,0.812,8.49,6.89,221346006895\n"
                                    + "Beef Mince 5% Fat,0.500,9.50,4.75,221347004751";

        /// <summary>
        /// Twelve columns: name, quoted ingredients with marked allergens, net quantity, storage,
        /// seven nutrition values written as text with their units, and the quoted business
        /// address. energy holds kJ and kcal in one field, separated by a slash. Every record must
        /// fill all twelve positions, including empty ones, or the values after a gap shift under
        /// the wrong headers.
        /// </summary>
        private const string Prepacked =
            "name,ingredients,net_qty,storage,energy,fat,saturates,carbs,sugars,protein,salt,business\n"
            + "Chicken Tikka Masala,\"Chicken (40%), tomato, onion, single cream (**milk**), yoghurt (**milk**), rapeseed oil, garlic, ginger, spices, salt, sugar, coriander.\",400g,Keep refrigerated below 5°C. Once opened eat within 24 hours.,560kJ / 134kcal,7.1g,3.2g,5.0g,3.1g,11.8g,0.9g,\"Sample Kitchen Ltd, 10 Example Street, Anytown AB1 2CD\"\n"
            + "Vegetable Biryani,\"Basmati rice (45%), mixed vegetables (carrot, peas, green beans), onion, rapeseed oil, **cashew nuts**, spices, salt, coriander.\",350g,Keep refrigerated below 5°C.,610kJ / 145kcal,4.2g,0.5g,22.1g,2.0g,3.4g,0.7g,\"Sample Kitchen Ltd, 10 Example Street, Anytown AB1 2CD\"";

        /// <summary>
        /// paid holds either a flag or a free-text amount, PAID or CASH £18.50, so it is text
        /// rather than a number. The order numbers and items match Orders, with one extra item on
        /// the first order.
        /// </summary>
        private const string Deliveries =
            "order_no,customer,address,postcode,phone,items,paid\n"
            + "1042,Customer A,\"1 Sample Street, Anytown\",AB1 2CD,07700 900123,2x Chicken Biryani · 1x Garlic Naan · 1x Mango Lassi,PAID\n"
            + "1043,Customer B,\"2 Example Road, Sometown\",EF3 4GH,07700 900456,1x Lamb Karahi · 2x Rice,CASH £18.50";

        /// <summary>
        /// The directions and warning sentences contain no commas, so they need no quotes even
        /// though they are full sentences with capitals for emphasis.
        /// </summary>
        private const string Prescriptions =
            "patient,medicine,qty,directions,warning\n"
            + "Patient A,Paracetamol 500mg tablets,32,Take ONE or TWO tablets up to FOUR times a day. Leave at least 4 hours between doses.,Do not take more than 8 tablets in 24 hours.\n"
            + "Patient B,Amoxicillin 500mg capsules,21,Take ONE capsule THREE times a day until finished.,Take at regular intervals. Complete the prescribed course.";

        /// <summary>
        /// sscc is 18 digits and gtin is 14 digits. Both are kept as text, which preserves their
        /// length and avoids the rounding a double would apply past about 15 significant digits.
        /// Both records share the gtin and differ in sscc, count and batch.
        /// </summary>
        private const string Pallets =
            "sscc,gtin,product,count,batch,best_before,customer\n"
            + "350123450000000016,15012345678907,Basmati Rice 5kg,48,B2610-01,271031,Sample Wholesale · Manchester\n"
            + "350123450000000023,15012345678907,Basmati Rice 5kg,32,B2610-02,271031,Sample Wholesale · Manchester";

        /// <summary>
        /// This is not CSV: it is one value with no header, and its three lines are separated by
        /// \n.
        /// </summary>
        private const string ReturnAddress = "Sample Business Ltd\n10 Example Street\nAnytown AB1 2CD";

        private const string Freezer =
            "item,qty\n"
            + "Chicken curry (2 portions),2 x 400g\n"
            + "Bolognese sauce,1 kg\n"
            + "Vegetable soup,4 x 300ml";

        /// <summary>
        /// abv and volume carry their units inside the value (% and ml). The business field is
        /// quoted because it contains a comma.
        /// </summary>
        private const string Bottles =
            "name,type,abv,volume,lot,business\n"
            + "Example Street Pale Ale,Craft beer,4.5%,500ml,L2610A,\"Brewed and bottled by Sample Brew Co, Anytown AB1 2CD\"\n"
            + "Strangeways Red,Red wine,13.0%,750ml,L2610B,\"Bottled for Sample Wines, Anytown AB1 2CD\"";

        private const string Soaps =
            "name,scent,ingredients,weight,business\n"
            + "Lavender Soap Bar,Lavender & oat,\"Sodium olivate, sodium cocoate, aqua, glycerin, avena sativa kernel flour, lavandula angustifolia oil, linalool.\",100g,\"Sample Naturals Ltd, 10 Example Street, Anytown AB1 2CD\"\n"
            + "Citrus Hand Cream,Orange & lemon,\"Aqua, glyceryl stearate, cetearyl alcohol, glycerin, citrus aurantium dulcis peel oil, limonene, citral.\",50ml,\"Sample Naturals Ltd, 10 Example Street, Anytown AB1 2CD\"";

        /// <summary>
        /// Public category name for the mobile-shop templates, which callers can pass as Doc's cat
        /// argument.
        /// </summary>
        public const string MobileCategory = "Mobile shop";

        /// <summary>
        /// Thirteen columns. imei is 15 digits held as text, and battery is a percentage string
        /// rather than a number. The second record leaves was_price empty, so a layout that shows
        /// the old price has nothing to print for it.
        /// </summary>
        private const string MobilePhones = "brand,model,storage,colour,ram,grade,battery,network,price,was_price,imei,warranty,sku\n"
                                            + "Brand A,Phone 14,128GB,Black,6GB,A,91%,Unlocked to all networks,429.00,479.00,356789101234567,12 months,PH-0141\n"
                                            + "Brand B,Phone S23,256GB,Graphite,8GB,B,88%,Unlocked to all networks,389.00,,352345678901234,12 months,PH-0233\n"
                                            + "Brand C,Phone 8,128GB,Blue,8GB,A,95%,Unlocked to all networks,349.00,399.00,358765432109876,6 months,PH-0318";

        private const string Accessories = "name,fits,price,barcode,sku\n"
                                           + "Fast charger 25W USB-C,All USB-C phones,14.99,5012345678900,AC-0101\n"
                                           + "Tempered glass screen protector,Phone 14 / 13,7.99,5012345678917,SP-1413\n"
                                           + "Silicone case,Phone S23,9.99,5012345678924,CS-S23";

        /// <summary>
        /// quote is plain decimal text without a currency sign, while ready is free text such as
        /// "Today 4pm" rather than a date.
        /// </summary>
        private const string Repairs = "ticket,customer,phone,device,fault,quote,ready\n"
                                       + "R-1042,Customer A,07700 900000,Phone 13,Cracked screen,89.00,Today 4pm\n"
                                       + "R-1043,Customer B,07700 900001,Phone A54,Charging port,45.00,Tomorrow";

        private const string TradeIns = "device,storage,grade,imei,offer,checked_by\n"
                                        + "Phone 12,64GB,B,356789109876543,140.00,Staff 1\n"
                                        + "Phone S21,128GB,C,352345609876543,95.00,Staff 2";

        /// <summary>
        /// member_price and member_text are either both filled or both empty. The sunflower oil has
        /// neither, so a layout that prints both has nothing for that record. unit_qty is 1000 for
        /// both the 1kg and the 1 litre sizes, with unit telling g from ml.
        /// </summary>
        private const string UnitPriced = "name,size,price,unit_qty,unit,member_price,member_text,barcode\n"
                                          + "Basmati Rice,1kg,2.49,1000,g,1.99,with your member card,501234567801\n"
                                          + "Sunflower Oil,1 litre,2.10,1000,ml,,,501234567802\n"
                                          + "Greek Yoghurt,500g,1.80,500,g,1.50,with your member card,501234567803";

        /// <summary>
        /// gear and defrosted are optional. Only the cod has a gear value and only the prawns are
        /// marked defrosted, and that defrosted value is the wording itself, not a yes/no flag.
        /// </summary>
        private const string FishData = "name,scientific,method,area,gear,defrosted,price_kg\n"
                                        + "Atlantic Cod Fillet,Gadus morhua,Caught at sea,North-East Atlantic (FAO 27),Trawls,,18.99\n"
                                        + "Scottish Salmon Fillet,Salmo salar,Farmed,Scotland (UK),,,16.50\n"
                                        + "King Prawns,Litopenaeus vannamei,Farmed,Vietnam,,Defrosted — do not refreeze,22.00";

        /// <summary>
        /// allergens is quoted wherever it has commas, and note is empty on the last two records.
        /// The pakora record puts a sentence in the allergens field instead of a list.
        /// </summary>
        private const string LooseFood = "name,price,allergens,note\n"
                                         + "Chicken Samosa (each),0.90,\"WHEAT (gluten), MUSTARD\",Fried in oil also used for fish\n"
                                         + "Almond Croissant,1.95,\"WHEAT (gluten), MILK, EGGS, ALMONDS\",\n"
                                         + "Vegetable Pakora (100g),1.20,\"GRAM FLOUR — no gluten-containing cereals\",";

        private const string DepositData = "name,size,price,deposit,barcode\n"
                                           + "Sparkling Water,500ml,0.85,0.20,501234567811\n"
                                           + "Cola,330ml can,0.99,0.20,501234567812";

        /// <summary>
        /// Eight columns. maker_address, eu_contact and warnings are each quoted for their commas.
        /// web has no scheme prefix, unlike Info's url.
        /// </summary>
        private const string Gpsr = "product,model,batch,maker,maker_address,eu_contact,warnings,web\n"
                                    + "Wooden Stacking Rings,PF-TOY-102,B2610,Sample Crafts Ltd,\"1 Sample Street, Anytown AB1 2CD, UK\",\"EU contact: Sample EU Rep, 10 Example Straat, 1000 AA Amsterdam, NL\",\"Not suitable for children under 10 months. Adult supervision required.\",shop.example/safety\n"
                                    + "Soy Wax Candle 200g,PF-CND-200,B2611,Sample Crafts Ltd,\"1 Sample Street, Anytown AB1 2CD, UK\",\"EU contact: Sample EU Rep, 10 Example Straat, 1000 AA Amsterdam, NL\",\"Never leave a burning candle unattended. Keep away from children and pets.\",shop.example/safety";

        /// <summary>
        /// fibre and care hold several lines inside quotes, so each record spans four physical
        /// lines. The first record's fibre is quoted even though it has neither a comma nor a line
        /// break, which CSV allows.
        /// </summary>
        private const string Textiles = "size,fibre,care,made_in,sku\n"
                                        + "M,\"100% Cotton\",\"Machine wash 30°C\nDo not bleach\nDo not tumble dry\nIron low\",Made in Turkey,PW-TS-NV-M\n"
                                        + "L,\"80% Cotton\n20% Polyester\",\"Machine wash 40°C\nTumble dry low\nCool iron\",Made in Portugal,PW-HD-GR-L";

        private const string Honey = "type,weight,origin,producer,batch\n"
                                     + "Wildflower Honey,340g,Produce of England,\"Hill Top Apiary, Anytown AB1 2CD\",H2610\n"
                                     + "Set Honey,227g,\"Blend of honeys from the EU and non-EU\",\"Hill Top Apiary, Anytown AB1 2CD\",H2611";

        private const string Eggs = "count,type,class,size,code,producer\n"
                                    + "6,FREE RANGE EGGS,Class A,Mixed weight,1UK12345,\"Green Lane Farm, Anytown\"\n"
                                    + "12,BARN EGGS,Class A,Large,2UK67890,\"Green Lane Farm, Anytown\"";

        /// <summary>
        /// price is the weight × price_kg: 180 g at 28.00 per kg gives 0.18 × 28.00 = 5.04, and 250
        /// g at 16.00 gives 4.00. unpasteurised is empty unless the statement applies, and then it
        /// holds the full sentence.
        /// </summary>
        private const string Cheese = "name,milk,unpasteurised,weight,price_kg,price\n"
                                      + "Farmhouse Cheddar,Cow's milk,,250 g,16.00,4.00\n"
                                      + "Blue Sheep Cheese,Sheep's milk,Made with unpasteurised milk,180 g,28.00,5.04";

        private const string Mince = "name,fat,ratio,weight,price,origin\n"
                                     + "Lean Beef Mince,Less than 7% fat,Collagen / meat protein ratio less than 12%,500 g,4.50,Origin: UK\n"
                                     + "Lamb Mince,Less than 20% fat,Collagen / meat protein ratio less than 15%,500 g,5.25,Origin: UK";

        private const string Opened = "item,days,initials\n"
                                      + "Mayonnaise (catering tub),3,KA\n"
                                      + "Coconut milk,2,SM\n"
                                      + "Tomato passata,3,KA";

        /// <summary>
        /// contents lists one item per line inside quotes, and allergens starts with "Contains:".
        /// best_before is a day/month/year string, not a parsed date.
        /// </summary>
        private const string Hampers = "title,contents,allergens,best_before,price\n"
                                       + "Eid Gift Box,\"Medjool dates 250g\nPistachio baklava (6)\nRose Turkish delight\nMint tea (20 bags)\",\"Contains: WHEAT, MILK, PISTACHIO NUTS\",31/03/2027,24.99\n"
                                       + "Christmas Hamper,\"Fruit cake 400g\nShortbread\nChutney 200g\nHot chocolate\",\"Contains: WHEAT, MILK, EGGS, SULPHITES\",28/02/2027,34.99";

        private const string Fnsku = "fnsku,title,condition\n"
                                     + "X00ABC1234,Wooden Stacking Rings — Rainbow,New\n"
                                     + "X00DEF5678,Soy Wax Candle 200g — Fig & Cedar,New";

        /// <summary>
        /// A single record. The message is quoted because it contains a comma.
        /// </summary>
        private const string ThankYou = "heading,message,review_url,code,offer\n"
                                        + "Thank you!,\"Thanks for supporting a small business. We hope you love your order.\",shop.example/review,THANKS10,10% off your next order";

        private const string Collect = "customer,order_no,collect_from,shelf,items\n"
                                       + "Customer A,CC-30412,31/10/2026,B3,3 items\n"
                                       + "Customer B,CC-30413,01/11/2026,A1,1 item";

        private const string InfoQr = "name,url\n"
                                      + "Garam Masala 100g,shop.example/p/garam-masala\n"
                                      + "Chicken Samosa,shop.example/p/samosa";

        /// <summary>
        /// One column with no commas, so each line after the header is one record and no quoting is
        /// needed.
        /// </summary>
        private const string Warnings = "warning\n"
                                        + "May cause drowsiness\n"
                                        + "Take with or after food\n"
                                        + "Do not drink alcohol while taking this medicine\n"
                                        + "For external use only\n"
                                        + "Shake the bottle well";

        /// <summary>
        /// Job numbers R-2041 and R-2042 also appear in Jobs, and the imei is kept as 15 digits of
        /// text.
        /// </summary>
        private const string Devices =
            "job_no,device,imei,customer,date_in\n"
            + "R-2041,Smartphone 13 (blue),356789101112131,Customer A,30/10/2026\n"
            + "R-2042,Smartphone S22,352345678901234,Customer B,31/10/2026";

        private const string Inspections =
            "equipment,asset,by\n"
            + "Step ladder 3-tread,PF-L003,KA\n"
            + "Fire extinguisher (CO2),PF-F011,SM";

        private const string Talkers =
            "headline,name,message,price\n"
            + "PRICE DROP,Basmati Rice 5kg,Lower price — every day,8.99\n"
            + "LOCALLY SOURCED,Free Range Eggs (12),From Green Lane Farm,3.20\n"
            + "STAFF PICK,Mango Chutney 340g,Great with poppadoms,2.49\n"
            + "NEW IN,Pistachio Baklava (6),Freshly baked,4.50";

        private const string MealDeals =
            "title,price,main,snack,drink,note\n"
            + "MEAL DEAL,3.99,Any sandwich or wrap,Crisps or fruit,Any 500ml drink,Excludes hot food\n"
            + "BREAKFAST DEAL,2.50,Bacon or egg roll,Hash brown,Regular tea or coffee,Until 11am";

        private const string Gifts =
            "gift,when\n"
            + "Free tote bag,when you spend £20\n"
            + "Free travel-size hand cream,with any gift set";

        private const string BoxContents =
            "title,contents,qty\n"
            + "Winter coats,\"Mixed sizes, ladies\",12\n"
            + "Label rolls 58 × 40,For packing station 1,24";

        /// <summary>
        /// price and was are empty on records that show only a headline and a deal. MIX &amp; MATCH
        /// leaves both empty, BUY ONE GET ONE FREE leaves only was empty, and SPECIAL OFFER fills
        /// both, so a layout must cope with any mix.
        /// </summary>
        private const string Posters = "headline,name,price,was,dates\n"
                                       + "SPECIAL OFFER,Basmati Rice 10kg,12.99,15.99,Offer ends Sunday\n"
                                       + "BUY ONE GET ONE FREE,Basmati Rice 1kg,2.49,,Offer ends 15/11/2026\n"
                                       + "MIX & MATCH,Any 3 crisp multipacks for £5,,,Offer ends 15/11/2026\n"
                                       + "HALF PRICE,All Christmas Cards,,,While stocks last";

        /// <summary>
        /// Ten columns. price is the normal shelf price and the deal is spelled out in offer; for
        /// example, HALF PRICE lists 6.00 with "Now £3.00". unit_qty is the total pack quantity, so
        /// the 6 x 25g multipack gives 6 × 25 = 150. condition is empty on the 2 FOR £3 record.
        /// </summary>
        private const string Offers =
            "headline,name,size,offer,price,unit_qty,unit,condition,valid_to,barcode\n"
            + "BUY 1 GET 1 FREE,Basmati Rice,1kg,Buy one get one free,2.49,1000,g,Cheapest item free,15/11/2026,501234567801\n"
            + "MIX & MATCH,Crisps multipack,6 x 25g,Any 3 for £5,1.99,150,g,Mix any flavours from this shelf,15/11/2026,501234567821\n"
            + "2 FOR £3,Mango Juice,1 litre,2 for £3,1.79,1000,ml,,15/11/2026,501234567822\n"
            + "3 FOR 2,Chocolate Bar,45g,3 for 2,0.85,45,g,Cheapest item free,15/11/2026,501234567823\n"
            + "HALF PRICE,Olive Oil,500ml,Now £3.00,6.00,500,ml,Was £6.00,15/11/2026,501234567824\n"
            + "BUY 1 GET 1 HALF PRICE,Hand Wash,250ml,Second one half price,1.50,250,ml,Cheapest item half price,15/11/2026,501234567826\n"
            + "SAVE £1,Washing Powder,800g,Now £4.50,5.50,800,g,Was £5.50,15/11/2026,501234567825";

        private const string StallCards = "name,detail,price,per\n"
                                          + "Mangoes,Alphonso · India,1.50,each\n"
                                          + "Tomatoes,Vine · Spain,2.80,per kg\n"
                                          + "Coriander,Large bunch,0.80,each\n"
                                          + "Okra,Kenya,4.99,per kg";

        private const string Strips = "name,detail,price,per,allergens\n"
                                      + "Mature Cheddar,Somerset · aged 12 months,16.00,per kg,Contains MILK\n"
                                      + "Sourdough Loaf,Baked this morning,3.50,each,Contains WHEAT (gluten)\n"
                                      + "Olives with Garlic,Greek Kalamata,12.50,per kg,";

        /// <summary>
        /// sku contains a slash, and expiry is a day/month/year string. The orange juice leaves
        /// both offer and expiry empty, the second one through the trailing comma.
        /// </summary>
        private const string ShelfOffers = "name,size,price,offer,barcode,sku,expiry\n"
                                           + "Still Mineral Water,500ml,0.89,2 for £1.50,5065020152127,12/4568,07/07/2027\n"
                                           + "Orange Juice,1L,1.65,,5012345678900,14/1022,\n"
                                           + "Basmati Rice,5kg,8.99,Save £2,5012345678931,21/0087,31/12/2027";

        // The shops a small business belongs to; templates are grouped under these.
        public const string ShopGrocery = "Grocery & convenience";
        /// <summary>
        /// The values contain a plain ampersand; the &amp;amp; in the doc comments is only XML
        /// escaping. Any lookup by shop name has to match these strings exactly, including the
        /// ampersand and spaces.
        /// </summary>
        public const string ShopButcher = "Butcher, deli & weighed";
        public const string ShopCafe = "Bakery, café & takeaway";
        public const string ShopFashion = "Clothing, gifts & crafts";
        public const string ShopHealth = "Health, beauty & pharmacy";
        public const string ShopRepair = "Phones, electronics & repairs";
        public const string ShopWarehouse = "Warehouse & shipping";
        public const string ShopOffice = "Office & general";

        private const string Produce = "name,variety,class,origin,price,per\n"
                                       + "Apples,Gala,Class I,South Africa,2.49,per kg\n"
                                       + "Mangoes,Kesar,Class I,India,1.25,each\n"
                                       + "Tomatoes,Vine,Class I,Spain,2.99,per kg";

        private const string Members =
            "name,size,price,member_price,barcode\n"
            + "Baked Beans,415g,1.40,1.10,5012345678900\n"
            + "Sparkling Cola Can,330ml,1.25,0.99,5012345678917";

        private const string AgeItems =
            "name,size,price,barcode\n"
            + "Premium Lager 4 x 440ml,4 x 440ml,5.50,5012345678924\n"
            + "Energy Drink,500ml,1.65,5012345678931";

        private const string DryGoods = "name,net_qty,ingredients,origin,barcode,packed_by\n"
                                        + "Basmati Rice,1kg,Basmati rice.,Pakistan,2000000000015,\"Packed by Sample Grocers, 10 Example Street, Anytown AB1 2CD\"\n"
                                        + "Garam Masala,100g,\"Coriander, cumin, black pepper, cinnamon, cardamom, cloves, nutmeg. May contain **mustard** and **celery**.\",India,2000000000022,\"Packed by Sample Grocers, 10 Example Street, Anytown AB1 2CD\"\n"
                                        + "Salted Peanuts,250g,\"**Peanuts**, sunflower oil, salt.\",Argentina,2000000000039,\"Packed by Sample Grocers, 10 Example Street, Anytown AB1 2CD\"";

        private const string Wines =
            "name,grape,region,notes,abv,price\n"
            + "Strangeways Reserve,Malbec,\"Mendoza, Argentina\",\"Rich plum and blackberry with a hint of vanilla. Great with lamb.\",13.5%,9.99\n"
            + "Example Street White,Sauvignon Blanc,\"Marlborough, New Zealand\",\"Zesty lime and passion fruit. Lovely with fish.\",12.5%,8.49";

        /// <summary>
        /// origin carries its "Origin:" prefix inside the value, as in Mince, and halal is the
        /// printed word rather than a true/false flag.
        /// </summary>
        private const string Counter = "name,price_per_kg,origin,halal\n"
                                       + "Lamb Leg (bone in),12.99,Origin: UK,HALAL\n"
                                       + "Chicken Thighs (boneless),6.49,Origin: UK,HALAL\n"
                                       + "Beef Mince 15% fat,8.99,Origin: Ireland,HALAL";

        /// <summary>
        /// The cook text contains an en dash and a degree sign, so this sample is not plain ASCII.
        /// allergens is quoted and uses double asterisks around allergen words.
        /// </summary>
        private const string Marinades =
            "name,cook,allergens\n"
            + "Chicken Tikka (marinated),\"Oven 200°C / Gas 6 for 25–30 min until piping hot and juices run clear.\",\"**Milk** (yoghurt), **mustard**\"\n"
            + "Lamb Seekh Kebab,\"Grill 15–18 min, turning, until cooked through.\",\"**Wheat** (gluten), **egg**\"";

        private const string Sandwiches = "name,ingredients,kcal,price\n"
                                          + "Chicken Tikka Wrap,\"Tortilla wrap (**wheat** flour, water, rapeseed oil, salt), chicken tikka (chicken, **yoghurt** (**milk**), spices), lettuce, mint sauce (**milk**).\",452,4.25\n"
                                          + "Egg & Cress Sandwich,\"Malted bread (**wheat** flour, water, **barley** malt, yeast, salt), free range **egg**, mayonnaise (**egg**, rapeseed oil, **mustard**), cress.\",318,3.50";

#if false // Repeat of a member declared with its value in BuiltInTemplates.Gallery.cs; a partial class can hold it once, so this copy stays out of the build.
        private static readonly string[] Allergens14;
#endif

        private const string Slices =
            "name,price,contains\n"
            + "Lemon Drizzle,2.50,\"Wheat, egg, milk\"\n"
            + "Chocolate Brownie,2.75,\"Wheat, egg, milk, soya\"\n"
            + "Carrot Cake,2.95,\"Wheat, egg, milk, walnuts\"";

        private const string Boxes =
            "order_no,items,customer,time\n"
            + "1042,\"Large Margherita, Garlic bread\",Customer A,18:42\n"
            + "1043,\"Medium Pepperoni (extra cheese)\",Customer B,18:45";

        private const string Dishes =
            "dish,diet,allergens\n"
            + "Chicken Biryani,Halal,\"**Milk**, **nuts** (almonds)\"\n"
            + "Vegetable Samosa,Vegetarian,\"**Wheat** (gluten)\"\n"
            + "Tarka Dal,Vegan,None of the 14 allergens";

        /// <summary>
        /// The first name is quoted because it contains a comma. kcal, protein, carbs and fat are
        /// bare numbers with no units.
        /// </summary>
        private const string Meals =
            "name,kcal,protein,carbs,fat,reheat\n"
            + "\"Chicken, Rice & Broccoli\",520,42,55,12,\"Pierce film. Microwave 3 min (800 W), stir, 1 min more until piping hot.\"\n"
            + "Beef Chilli & Sweet Potato,610,38,62,20,\"Pierce film. Microwave 3½ min (800 W), stir, 1 min more until piping hot.\"";

        private const string Shoes = "style,colour,uk,eu,price,barcode\n"
                                     + "Classic Trainer,White / Navy,8,42,49.99,5012345678900\n"
                                     + "Chelsea Boot,Black,10,44,69.99,5012345678917";

        /// <summary>
        /// Nine columns in a single record. The last field, ufi, is an empty quoted value, which
        /// parses to an empty string just as two adjacent commas would.
        /// </summary>
        private const string Candles =
            "name,fragrance,type,signal,hazards,precautions,allergens,supplier,ufi\n"
            + "Fig & Cassis Candle,Fig & cassis,180g soy wax candle,Warning,\"Causes skin irritation. May cause an allergic skin reaction. Harmful to aquatic life with long lasting effects.\",\"Keep out of reach of children. Avoid release to the environment. If skin irritation or rash occurs: get medical advice. Dispose of contents/container in accordance with local regulations.\",\"Contains coumarin, linalool.\",\"Sample Naturals Ltd, 10 Example Street, Anytown AB1 2CD · 0161 000 0000\",\"\"";

        private const string Charity = "department,price,week\n"
                                       + "Ladies,4.99,Blue\n"
                                       + "Men,3.50,Green\n"
                                       + "Books,1.00,Red\n"
                                       + "Home,2.50,Yellow";

        private const string Supplements = "name,strength,qty,directions,warnings,batch\n"
                                           + "Vitamin D3,1000 IU,90 tablets,\"Adults: take one tablet a day with food.\",\"Do not exceed the recommended dose. Food supplements should not replace a varied diet. Keep out of reach of children.\",VD2610\n"
                                           + "Magnesium Citrate,150 mg,60 capsules,\"Adults: take two capsules a day with water.\",\"Do not exceed the recommended dose. If pregnant or on medication, ask your doctor first. Keep out of reach of children.\",MG2610";

        private const string Bags =
            "patient,address,items,date\n"
            + "Patient A,\"1 Sample Street, Anytown AB1 2CD\",3,28/10/2026\n"
            + "Patient B,\"2 Example Road, Sometown EF3 4GH\",1,28/10/2026";

        /// <summary>
        /// Job numbers match Devices, but the second customer name differs between the two samples.
        /// </summary>
        private const string Jobs =
            "job_no,customer,phone,device,fault\n"
            + "R-2041,Customer A,07700 900123,Smartphone 13 (blue),Cracked screen\n"
            + "R-2042,Test Customer,07700 900456,Smartphone S22,Not charging";

        private const string Phones =
            "model,storage,grade,colour,price,warranty\n"
            + "Smartphone 13,128GB,Grade A,Black,379,12 months\n"
            + "Smartphone S22,256GB,Grade B,Graphite,299,6 months";

        /// <summary>
        /// po and sku are codes kept as text, and qty is a bare number with no unit.
        /// </summary>
        private const string Receipts =
            "supplier,po,sku,description,qty\n"
            + "Brakes Foods,PO-8812,BF-1102,Basmati rice 10kg,40\n"
            + "Booker,PO-8813,BK-2201,Sunflower oil 20L,12";

        private const string Statuses =
            "status,reason,item\n"
            + "QUARANTINE — DO NOT USE,Damaged outer packaging,PF-10045 HDMI cable 2 m\n"
            + "PASSED,Checked and counted,PF-10046 USB-C charger\n"
            + "REJECTED,Short-dated stock,Basmati rice 10kg";

        /// <summary>
        /// qty carries its unit word (sacks, drums), while weight_kg is a bare number.
        /// </summary>
        private const string PalletData =
            "pallet_no,contents,qty,weight_kg,destination\n"
            + "PAL-000123,Basmati rice 10kg sacks,60 sacks,612,Sample Grocers — Cheetham Hill\n"
            + "PAL-000124,Sunflower oil 20L,40 drums,820,Sample Café — Anytown";

        /// <summary>
        /// These locations and SKUs repeat those in StockData and Locations, so the warehouse
        /// samples agree with each other.
        /// </summary>
        private const string Counts =
            "location,sku,description\n"
            + "A-03-2,PF-10045,HDMI cable 2 m\n"
            + "A-03-3,PF-10046,USB-C charger 65 W";

        private const string Loans =
            "item,asset,out_to\n"
            + "Card terminal (spare),PF-A0102,Sample Café\n"
            + "Label printer 4 in,PF-A0117,Sample Grocers";

        /// <summary>
        /// Public category name for weighed packs. WeighSample below, with 26 columns, gives one
        /// weight several ways: 452 g appears as net_weight "452 g", net_kg 0.452, net_g 452 and
        /// net_kg6 000452, padded to six digits. total_price is net_kg × price_per_kg rounded to
        /// pence, so 0.452 × 14.99 = 6.77548 gives £6.78 and 0.250 × 9.90 = 2.475 gives £2.48.
        /// date_label names whichever of use_by or best_before is filled, and date_mark repeats
        /// that date.
        /// </summary>
        public const string WeighCategory = "Weighed packs";

        // Sample rows for two weighed packs, one column per weighed-pack field.
        private const string WeighSample = "name,net_weight,net_kg,net_g,net_kg6,price_per_kg,total_price,packed,use_by,best_before,date_label,date_mark,batch,pack_no,scale_barcode,ingredients,allergens,origin,storage,estimark,nominal,piece_count,diet,operator,gtin,tare\n" +
                                           "Lamb Leg Steaks,452 g,0.452,452,000452,£14.99/kg,£6.78,26/10/2026,30/10/2026,,Use by,30/10/2026,261026-1204,000123,0212040006786,,,Origin: UK,Keep refrigerated below 5°C,,,,Halal,Staff 1,95011015300038,\n" +
                                           "Cola Bottles,250 g,0.250,250,000250,£9.90/kg,£2.48,26/10/2026,,26/04/2027,Best before,26/04/2027,261026-3001,000124,0230013002481,\"Glucose syrup, sugar, **gelatine**, citric acid, flavouring\",,,Store in a cool dry place,℮,250 g,,Contains gelatine,Staff 1,95011015300038,";

#if false // Repeat of a member declared with its value in BuiltInTemplates.Gallery.cs; a partial class can hold it once, so this copy stays out of the build.
        /// <summary>
        /// The galleries exposed to callers. It is a get-only static auto-property with no
        /// initializer, so it can only be assigned in the static constructor.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<Gallery> All { get; }
#endif

        /// <summary>
        /// Builds a barcode element named "Barcode" at the given position and size. By default it
        /// uses 2 dots per module and shows the text. FitWidth is set only for symbologies that
        /// BarcodeService.IsTwoDimensional reports as not two-dimensional.
        /// </summary>
        private static BarcodeElement B(string data, Symbology s, double x, double y, double w, double h,
                                                int module = 2, bool text = true)
        {
            // The is pattern binds tighter than &&, so this reads as (EAN13, UPCA, ITF14 or
            // EAN13_AddOn5) and taller than 0.65 × the width. Any other symbology, and any of
            // these four that is already short enough, keeps the height it was given.
            if (s is Symbology.EAN13 or Symbology.UPCA or Symbology.ITF14 or Symbology.EAN13_AddOn5
                && h > w * 0.65)
            {
                // Keep these linear barcodes no taller than 0.65 × their width,
                // centred in the height they were given.
                var fitted = Math.Round(w * 0.65, 1);
                // y is moved before h is overwritten because it needs the original h. For example,
                // w = 38, h = 30 and y = 10 give fitted = 24.7 and y = 10 + (30 − 24.7) / 2 =
                // 12.65, so the barcode sits 2.65 below the top and 2.65 above the bottom of the
                // original slot.
                y = Math.Round(y + (h - fitted) / 2, 2);
                h = fitted;
            }
            return new BarcodeElement
            {
                Name = "Barcode",
                Data = data,
                Symbology = s,
                X = x,
                Y = y,
                W = w,
                H = h,
                ModuleDots = module,
                ShowText = text,
                FitWidth = !BarcodeService.IsTwoDimensional(s)
            };
        }

        /// <summary>
        /// Creates a document from a name, category, label width and height, and a sample CSV
        /// string. The gap between labels is fixed at 2 for every document made here. Width and
        /// height go into WidthMm and HeightMm, so callers pass millimetres.
        /// </summary>
        private static LabelDocument Doc(string name, string cat, double w, double h, string data = "") => new()
        {
            Name = name,
            Category = cat,
            Stock = new LabelStock { WidthMm = w, HeightMm = h, GapMm = 2 },
            SampleData = data
        };

        /// <summary>
        /// Makes a line of width w whose height and stroke both equal the thickness t (0.3 by
        /// default), so the element's box is exactly as tall as the drawn line.
        /// </summary>
        private static ShapeElement Line(double x, double y, double w, double t = 0.3) =>
            new() { Name = "Line", Shape = ShapeKind.Line, X = x, Y = y, W = w, H = t, StrokeMm = t };

        /// <summary>
        /// Makes a rectangle with stroke 0.4 and square corners by default. Passing fill = true
        /// also changes its name from "Box" to "Panel", so the name shows whether the rectangle is
        /// filled or outlined.
        /// </summary>
        private static ShapeElement Box(double x, double y, double w, double h, double t = 0.4,
                                                bool fill = false, double r = 0) => new()
                                                {
                                                    Name = fill ? "Panel" : "Box",
                                                    Shape = ShapeKind.Rectangle,
                                                    X = x,
                                                    Y = y,
                                                    W = w,
                                                    H = h,
                                                    StrokeMm = t,
                                                    Filled = fill,
                                                    CornerRadiusMm = r
                                                };

        /// <summary>
        /// Makes a text element in the given box with its font size pt in points. It defaults to
        /// left-aligned, not bold and ShrinkToFit. Every element made here is vertically centred,
        /// because VAlign is fixed to Middle and no parameter changes it.
        /// </summary>
        private static TextElement T(string name, string text, double x, double y, double w, double h,
                                             double pt = 10, bool bold = false,
                                             TextAlign align = TextAlign.Left,
                                             TextFit fit = TextFit.ShrinkToFit) => new()
                                             {
                                                 Name = name, Text = text, X = x, Y = y, W = w, H = h,
                                                 FontSizePt = pt, Bold = bold, Align = align, Fit = fit,
                                                 VAlign = VerticalAlign.Middle
                                             };
    }
}
