using System.Globalization;
using System.Text;

namespace SelnoVex.Core.Model;

// Icon library: data only, no UI. A small, searchable set of round label icons.
//
//   * Each icon has a stable string Key ("vegan", "chilli") that labels refer to.
//   * An icon is one IconDef: a list of vector (or text) parts with role hints:
//       Fill / Stroke         - glyph body and outlines;
//       Knockout / KnockoutStroke / KnockoutText
//                             - detail that must look "empty" inside a filled shape;
//       Accent                - part that keeps its own colour (the GHS07 diamond);
//       Text                  - typographic marks (HALAL, 5°C).
//   * Coordinates live in a 24x24 art box. The Ring / Slashed flags add the shared ring and slash parts.
public static class IconLibrary
{
    public const string CatFood = "Food & diet";
    public const string CatAllergens = "Allergens (14)";
    public const string CatStorage = "Storage & cooking";
    public const string CatHandling = "Handling & safety";
    public const string CatRetail = "Offers & shop";
    public const string CatContact = "Contact & arrows";

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static string N(double v) { return Math.Round(v, 2).ToString(Inv); }

    static IconPart F(string d) { return new IconPart(IconPartKind.Fill, d, 0, 0, true, 12, 12, "Arial"); }
    static IconPart S(string d, double w) { return new IconPart(IconPartKind.Stroke, d, w, 0, true, 12, 12, "Arial"); }
    static IconPart W(string d) { return new IconPart(IconPartKind.Knockout, d, 0, 0, true, 12, 12, "Arial"); }
    static IconPart WS(string d, double w) { return new IconPart(IconPartKind.KnockoutStroke, d, w, 0, true, 12, 12, "Arial"); }
    static IconPart A(string d) { return new IconPart(IconPartKind.Accent, d, 0, 0, true, 12, 12, "Arial"); }
    static IconPart T(string text, double x, double y, double size, bool bold = true, string font = "Arial") { return new IconPart(IconPartKind.Text, text, 0, size, bold, x, y, font); }
    static IconPart WT(string text, double x, double y, double size, bool bold = true) { return new IconPart(IconPartKind.KnockoutText, text, 0, size, bold, x, y, "Arial"); }

    // --- shared paint recipes -------------------------------------------------

    static IReadOnlyList<IconPart> SlashParts => new[]
    {
        WS("M5.2,18.8 L18.8,5.2", 3.6),
        S("M5.2,18.8 L18.8,5.2", 1.8),
    };

    static IReadOnlyList<IconPart> RingParts => new[] { S(Circle(12, 12, 10.6), 1.5) };

    static IconPart[] Wheat => new[]
    {
        S("M12,21 V7", 1.3),
        F(Grain(9, 1)), F(Grain(9, -1)),
        F(Grain(12.5, 1)), F(Grain(12.5, -1)),
        F(Grain(16, 1)), F(Grain(16, -1)),
        F("M8.4,9.6 L12,7 L15.6,9.6 L12,12.2 Z"),
    };

    static IconPart[] Milk => new[]
    {
        F("M9,4 C9,3.2 9.6,2.9 10.4,2.9 L13.6,2.9 C14.4,2.9 15,3.2 15,4 L15,22 C15,22.8 14.4,23.2 13.6,23.2 L10.4,23.2 C9.6,23.2 9,22.8 9,22 Z"),
        W("M12,20.6 C11.2,20.6 10.55,20.1 10.55,19.25 C10.55,18.3 11.35,17.5 12,15.8 C12.65,17.5 13.45,18.3 13.45,19.25 C13.45,20.1 12.8,20.6 12,20.6 Z"),
    };

    static IconPart[] Snow(double r = 9) => new[] { S(Snowflake(12, 12, r), 1.6) };

    // ---------------------------------------------------------------- library

    static readonly List<IconDef> _all = new()
    {
        // ---- Food & diet ----
        new("vegan", "Vegan (leaf)", CatFood, new[]
        {
            F("M12,5 C17.5,5 21.2,9.3 21.2,15 C21.2,17.2 20.2,18.6 18.8,19.5 C15.8,21.4 7.8,21.4 6,18.7 C3.3,14.3 5.8,5 12,5 Z"),
            WS("M6.5,17.5 C10,13.5 13.5,10 18,6", 1.4),
            S("M4.5,19 L2.5,21.5", 1.8),
        }, true, "plant based leaf", false),
        new("vegetarian", "Vegetarian (V)", CatFood, new[] { S("M7,7 L12,17.5 L17,7", 2.6) }, true,
            "v veg", false),
        new("halal", "Halal", CatFood, new[]
        {
            T("حلال", 12, 12.8, 9),
            T("HALAL", 12, 19.6, 4.4),
        }, true, "halal meat arabic", false),
        new("gluten_free", "Gluten free", CatFood, Wheat, true, "no gluten coeliac wheat", true),
        new("dairy_free", "Dairy free", CatFood, Milk, true, "no milk lactose", true),
        new("nut_free", "Nut free", CatFood, new[]
        {
            F("M12,7.6 C17.6,7.6 21.4,11.9 21.4,17.3 C21.4,21.2 18.7,23.7 15.6,23.7 L8.4,23.7 C5.3,23.7 2.6,21.2 2.6,17.3 C2.6,11.9 6.4,7.6 12,7.6 Z"),
            F("M12,4.5 C13.95,1.85 17.35,1.45 20.15,1.95 C17.35,3.45 15.55,5.35 12,9.2 C8.45,5.35 6.65,3.45 3.85,1.95 C6.65,1.45 10.05,1.85 12,4.5 Z"),
        }, true, "no nuts", true),
        new("chilli", "Chilli / spicy", CatFood, new[]
        {
            F("M16.6,4.8 C13.9,4.8 12.2,6.8 11.1,9.4 C9.8,12.4 9.2,16.3 9.3,19.3 C9.4,21.6 11.2,22.7 13.3,22.7 C15.4,22.7 17.2,21.6 17.3,19.3 C17.4,16 17.3,9.8 16,6.7 C15.5,5.5 14.7,5.4 13.9,5.4 C14.6,5.4 15.2,4.9 15.3,4.1 C15.45,3.7 16.3,4.75 16.6,4.8 Z"),
            S("M18.5,4.5 C18.8,3.4 19.6,2.8 20.8,2.6", 1.3),
        }, false, "hot spicy pepper", false),
        new("chef", "Home made / chef", CatFood, new[]
        {
            F("M7,10 C7,7.2 9.2,5.6 11.4,6.2 C12,5.4 12.9,4.8 14,4.8 C15.1,4.8 16,5.4 16.6,6.2 C18.8,5.6 21,7.2 21,10 C21,12.4 19.3,14.1 17.1,14.9 L17.1,18.3 L6.9,18.3 L6.9,14.9 C4.7,14.1 3,12.4 3,10 C3,7.2 5.2,5.6 7.4,6.2 C8,5.4 8.9,4.8 10,4.8 C11.1,4.8 12,5.4 12.6,6.2 C14.8,5.6 17,7.2 17,10 Z M6.9,18.3 L6.9,21.5 L17.1,21.5 L17.1,18.3 Z"),
            F("M7,10 C5.2,10 3.8,11.2 3.8,13 C3.8,14.6 4.9,15.8 6.4,16.2"),
        }, false, "homemade fresh kitchen cook", false),
        new("kcal", "Calories (flame)", CatFood, new[]
        {
            F("M7.5,18 C6,16.3 7.2,14.1 8.6,12.9 C9.3,12.3 10.1,12.8 9.9,13.7 C9.7,15.2 10.6,15.9 11.5,14.7 C12.45,13.5 11.8,11.4 10.8,10.1 C9.4,8.4 7.2,9.3 6.7,11.3 C6.5,12.4 6.3,13.3 6.3,14.5 C6.3,17.7 9.6,20 11.8,20.2 C9.4,20.6 7.8,19.4 7.5,18 Z"),
            WT("kcal", 12, 18.2, 3.6),
        }, false, "energy calories", false),
        new("fresh", "Fresh / natural (leaves)", CatFood, new[]
        {
            F("M12,20.4 C16.2,20.4 19.5,18 19.5,14.3 C19.5,11 15.8,8.8 12,7.1 C8.2,8.8 4.5,11 4.5,14.3 C4.5,18 7.8,20.4 12,20.4 Z"),
            F("M12,20.4 L12,10.8"),
            WS("M12,19 C10.5,15 9,12 7,9", 0.9),
            WS("M12,19 C13.5,15 15.5,11.5 17.5,8", 0.9),
        }, false, "natural organic leaves", false),

        // ---- Allergens (14) ----
        new("allergen_celery", "Celery", CatAllergens, new[]
        {
            S("M12,21 V9", 2.2),
            S("M12,21 L8,10.5", 2),
            S("M12,21 L16,10.5", 2),
            F(Circle(12, 7, 2.8)), F(Circle(7.4, 8.4, 2.3)), F(Circle(16.6, 8.4, 2.3)),
        }, true, "celeriac", false),
        new("allergen_gluten", "Cereals containing gluten", CatAllergens, Wheat, true,
            "wheat barley rye oats gluten", false),
        new("allergen_crustaceans", "Crustaceans", CatAllergens, new[]
        {
            S("M17,6.5 C21,9.5 20,16 14,18 C10,19.3 6.5,18 5.5,15", 3.6),    // tail
            WS("M18.3,10 L21,10.8", 0.9), WS("M17.6,13.7 L20.2,15.2", 0.9), WS("M14.6,16.3 L15.8,19", 0.9), // swimmerets
            F("M17.4,6.2 C18,7.4 17.3,8.6 16.1,9.9 C14.9,8.9 14.7,7.1 16.5,6.5 C16.87,6.39 17.26,6.34 17.4,6.2 Z"),  // head
            S("M17,6.5 C14.5,3.5 10.5,3.2 7,4.2", 0.8), S("M17,6.5 C15,5.5 12.5,6 10.5,7.6", 0.8), // antennae
        }, true, "shrimp prawn crab lobster", false),
        new("allergen_eggs", "Eggs", CatAllergens, new[]
        {
            F("M16.8,3.05 C17.75,3.55 19.0,5.9 19.2,8.3 C19.4,10.7 18.4,15.4 18,17.3 C17.65,19.3 15.6,20.95 12,20.95 C8.4,20.95 6.35,19.3 6,17.3 C5.6,15.4 4.6,10.7 4.8,8.3 C5.0,5.9 6.25,3.55 7.2,3.05 C8.15,2.55 10.0,2.15 12,2.15 C14.0,2.15 15.85,2.55 16.8,3.05 Z"),
        }, true, "egg", false),
        new("allergen_fish", "Fish", CatAllergens, new[]
        {
            F("M18.9,12 C16.95,9.1 13.6,7.3 9.95,6.95 C7.1,7.05 5.4,9.35 5.35,12 C5.4,14.65 7.1,16.95 9.95,17.05 C13.6,16.7 16.95,14.9 18.9,12 Z"),
            W(Circle(7, 11, 1.1)),                                     // eye
        }, true, "fish", false),
        new("allergen_lupin", "Lupin", CatAllergens, new[]
        {
            S("M12,20 V4.5", 1.2),
            F(Circle(12, 4, 1.4)),
            F(Circle(10, 6.6, 1.5)), F(Circle(14, 6.6, 1.5)),
            F(Circle(9.6, 9.8, 1.7)), F(Circle(14.4, 9.8, 1.7)),
            F(Circle(9.2, 13.3, 1.9)), F(Circle(14.8, 13.3, 1.9)),
            F("M12,14.2 C10.5,17 9.9,18.7 9.85,20 Z"), F("M12,14.2 C13.5,17 14.1,18.7 14.15,20 Z"),
        }, true, "lupin flour", false),
        new("allergen_milk", "Milk", CatAllergens, Milk, true, "dairy lactose", false),
        new("allergen_molluscs", "Molluscs", CatAllergens, new[]
        {
            F("M5.2,17.2 C5.05,14 8.15,11.05 12,11.05 C15.85,11.05 18.95,14 18.8,17.2 C18.72,18.6 17.5,19.55 16.2,19.45 C15.4,19.39 14.95,18.9 14.9,18.25 C14.83,17.25 13.9,16.5 12.75,16.5 C11.03,16.5 9.37,17.2 7.65,18.2 C6.3,19 5.25,19.45 4.25,19.42 C3.2,19.39 2.15,18.7 2.5,17.95 C3.05,16.87 2.8,17.7 5.2,17.2 Z"),
            WS("M12,18.5 L6.6,7.6 M12,18.5 L9.2,5.2 M12,18.5 V4.6 M12,18.5 L14.8,5.2 M12,18.5 L17.4,7.6", 0.8),
            F("M15.1,20.7 C15.8,20.86 16.5,20.44 16.9,19.6 L19.1,15.2"),
        }, true, "mussels oysters squid shell", false),
        new("allergen_mustard", "Mustard", CatAllergens, new[]
        {
            F("M12,5 C14.4,5 16.4,7 16.4,9.4 C16.4,12.1 14.75,13.45 13.65,14.9 C13,15.8 12.64,16.7 12.55,17.75 C12.51,18.25 12.58,18.8 12.1,18.8 C11.62,18.8 11.63,18.25 11.59,17.75 C11.5,16.7 11,15.8 10.4,14.9 C9.25,13.4 7.6,12.1 7.6,9.4 C7.6,7 9.6,5 12,5 Z"),
            W(Circle(12, 14, 2.4)),
        }, true, "mustard", false),
        new("allergen_nuts", "Tree nuts", CatAllergens, new[]
        {
            F("M7.5,18 C7.65,16.55 7.9,15.25 7.8,14.2 C7.7,13.05 7.3,12.25 6.8,11.7 C6.3,11.15 5.8,10.9 5.55,11 C5.25,11.15 5.45,11.6 5.15,12.25 C4.85,12.85 4.45,13.3 4.4,13.85 C4.35,14.4 4.75,14.9 5.3,14.8 C5.55,14.75 5.95,14.65 6.2,14.35 C6.41,14.09 6.52,13.97 6.8,13.97 C7.25,13.93 7.75,14.8 7.82,16.2 C7.87,17.25 7.68,18.2 7.5,18 Z"),
            S("M12,4 C12,3 12.5,2 13.5,1.8", 1.2),     // stalk
            F("M16.8,13.1 C16.55,14.9 15.65,16.55 14.3,17.85 C12.95,19.1 11.15,19.95 9.25,19.95 C7.35,19.95 5.55,19.1 4.2,17.85 C2.85,16.55 2,14.9 2,13.1 C2.0,11.6 2.65,10.1 4,9.2 C5.7,8.05 8.3,7.65 10.5,8.3 C12.65,8.95 14.65,10.65 16.3,12.5 C16.67,12.9 16.85,13.2 16.8,13.1 Z"),
        }, true, "almond hazelnut walnut cashew", false),
        new("allergen_peanuts", "Peanuts", CatAllergens, new[]
        {
            F("M17,5.7 C19.5,7.6 20.4,10.9 19.4,14.2 C18.3,17.8 14.9,20.55 11.6,21.45 C9.35,22.05 7.4,21.5 6.6,20.2 C5.45,18.3 6.95,15 8.95,12.8 C10.9,10.65 14.2,7.9 17,5.7 Z"),
            W(Circle(11, 6, 0.7)), W(Circle(13, 8.5, 0.7)),
            W(Circle(11, 16, 0.7)), W(Circle(13, 18.5, 0.7)),
        }, true, "groundnut", false),
        new("allergen_sesame", "Sesame", CatAllergens, new[]
        {
            F(Seed(8, 8.5)), F(Seed(15.5, 7.5)), F(Seed(11.5, 15.5)),
            F(Seed(17, 15.8, 3.4, 1.9)), F(Seed(6, 16.5, 3.4, 1.9)),
        }, true, "seeds", false),
        new("allergen_soya", "Soya", CatAllergens, new[]
        {
            F("M3.1,10.8 C3.3,6.3 6.7,3.1 11.2,3.3 C13.16,3.39 15.01,4.21 16.4,5.6 C18.2,7.4 18.9,10.3 18.5,12.8 C18.12,15 16.85,16.87 15.15,18.1 L22.1,20.2 C22.37,20.26 22.46,20.64 22.22,20.8 C19.4,22.5 16,22.3 13.2,20.2 C9.3,17.6 5.2,14.8 3.5,12.3 C3.17,11.84 3.06,11.4 3.1,10.8 Z"),
            W(Circle(8, 15.5, 1.9)), W(Circle(11.6, 12, 1.9)), W(Circle(15.6, 8.5, 1.9)),
        }, true, "soy bean", false),
        new("allergen_sulphites", "Sulphites", CatAllergens, new[]
        {
            F("M12,4.5 L7.2,9 V15 C7.2,18.25 9.3,20.2 12,20.2 C14.7,20.2 16.8,18.25 16.8,15 V9 Z"),
            S("M12,12 V18.5", 1.5),
            S("M8.5,19.5 H15.5", 1.8),
        }, true, "sulphur dioxide wine", false),

        // ---- Storage & cooking ----
        new("refrigerate", "Keep refrigerated", CatStorage, new[]
        {
            F("M4,3 H20 V21 H4 Z M4,8.2 H20"),
            S(Snowflake(17.5, 7.5, 3.8), 1.1),
            T("5°C", 17.5, 19, 4.6),
        }, false, "fridge chilled cold below 5", false),
        new("freeze", "Suitable for freezing", CatStorage, Snow(9), false, "freezer frozen snowflake", false),
        new("no_freeze", "Do not freeze / refreeze", CatStorage, Snow(9), true,
            "do not refreeze", true),
        new("microwave", "Microwave", CatStorage, new[]
        {
            S("M3,5.5 H21 V18.5 H3 Z", 1.6),
            F("M6,7.7 H17.7 C18.36,7.7 18.9,8.25 18.9,8.9 V15.1 C18.9,15.75 18.36,16.3 17.7,16.3 H6 C5.34,16.3 4.8,15.75 4.8,15.1 V8.9 C4.8,8.25 5.34,7.7 6,7.7 Z"),
            WS("M7,11 C8,10 9,12 10,11 C11,10 12,12 13,11 M7,13.5 C8,12.5 9,14.5 10,13.5 C11,12.5 12,14.5 13,13.5", 0.8),
            F(Circle(18.2, 9.2, 1)), F(Circle(18.2, 12.6, 1)),
            F("M18.2,17.6 H21.2 V19.3 H18.2 Z"),
        }, false, "microwave reheat", false),
        new("oven", "Oven", CatStorage, new[]
        {
            S("M4,3 H20 V21 H4 Z", 1.6),
            S("M4,7.5 H20", 1.4),
            F(Circle(7.5, 5.2, 0.9)), F(Circle(10.5, 5.2, 0.9)),
            F("M7.5,12.3 H16.5 V17.5 C16.5,18.6 15.6,19.5 14.5,19.5 H9.5 C8.4,19.5 7.5,18.6 7.5,17.5 Z"),
            S("M8,9.2 H16", 1.2),
        }, false, "cook bake reheat", false),
        new("hob", "Hob / pan", CatStorage, new[]
        {
            F("M5,14.2 H14.8 V17.3 C14.8,19.3 12.6,20.7 9.9,20.7 C7.2,20.7 5,19.3 5,17.3 Z"),
            S("M17,12.5 H21.5", 1.8),
            S("M7,8.5 C6,7 8,6 7,4.5 M10,8.5 C9,7 11,6 10,4.5 M13,8.5 C12,7 14,6 13,4.5", 1.1),
        }, false, "pan cook heat", false),
        new("keep_dry", "Keep dry", CatStorage, new[]
        {
            F("M4,12 C4.5,7.5 8.1,4.2 12.5,4 C16.9,4.2 20.5,7.5 21,12 Z"),
            S("M12,14 V19.5 C12,21.5 9,21.5 9,19.5", 1.5),
            F("M7.8,9.6 L6.8,10.5"), F("M10.3,9.7 L9.4,10.6"),
        }, false, "umbrella rain water", false),
        new("no_sun", "Keep away from heat / sun", CatStorage, new[]
        {
            F(Circle(12, 12, 4)),
            S("M12,3.5 V6 M12,18 V20.5 M3.5,12 H6 M18,12 H20.5 M6,6 L7.8,7.8 M16.2,16.2 L18,18 M6,18 L7.8,16.2 M16.2,7.8 L18,6", 1.6),
        }, true, "cool place sunlight heat", true),
        new("use_by", "Use by / date", CatStorage, new[]
        {
            S("M3.5,5 H20.5 V20.5 H3.5 Z", 1.5),
            F("M3.5,5 H20.5 V9 H3.5 Z"),
            F("M8.3,3 H10.1 V6.9 H8.3 Z"),
            F("M13.9,3 H15.7 V6.9 H13.9 Z"),
        }, false, "calendar best before date", false),

        // ---- Handling & safety ----
        new("fragile", "Fragile (glass)", CatHandling, new[]
        {
            F("M6,3 H18 L17,8 C17,10.4 15.1,12.3 12.7,12.3 C10.3,12.3 8.4,10.4 8.4,8 Z"),
            WS("M10,3 L11.6,6 L10.3,8 L12.1,10.6", 1),
        }, false, "glass handle with care", false),
        new("this_way_up", "This way up", CatHandling, new[]
        {
            F("M9,11.6 C9,10.6 10.1,10 10.95,10.5 L14.95,12.7 C15.54,13.02 15.69,13.27 15.69,13.65 C15.69,14.03 15.54,14.28 14.95,14.6 L10.95,16.8 C10.1,17.24 9,16.7 9,15.7 Z"),
            F("M12.7,3.3 L8.3,7.2 H11 V14.9 H14.4 V7.2 H17.1 Z"),
            F("M12.8,20.7 L17.2,16.8 H14.5 V9.1 H11.3 V16.8 H8.6 Z"),
        }, false, "up arrows top", false),
        new("recycle", "Recycle (arrows)", CatHandling, new[]
        {
            S("M5,12 A7,7 0 0 1 17.2,7.3", 2.2),
            F("M11.9,4.5 L14.9,7.6 L11.9,10.7"),
            S("M19,12 A7,7 0 0 1 6.8,16.7", 2.2),
            F("M12.1,19.5 L9.1,16.4 L12.1,13.3"),
        }, false, "recycling reuse", false),
        new("warning", "Warning (!)", CatHandling, new[]
        {
            F("M3.9,19.4 C2.99,17.8 2.34,16.03 2,14.1 C1.77,12.71 1.83,11.22 2.17,9.85 C2.37,9.04 2.56,8.49 3.03,8.15 C3.68,7.68 5.42,7.59 6.59,7.29 C7.64,7.03 8.87,6.78 10,7.25 C10.95,7.64 11.48,8.3 12,9.15 C12.52,8.3 13.05,7.64 14,7.25 C15.13,6.78 16.36,7.03 17.41,7.29 C18.58,7.59 20.32,7.68 20.97,8.15 C21.44,8.49 21.63,9.04 21.83,9.85 C22.17,11.22 22.23,12.71 22,14.1 C21.66,16.03 21.01,17.8 20.1,19.4 C19.17,21.07 17.52,21.6 16,21.7 C13.2,21.87 12,17.7 12,17.7 C12,17.7 10.8,21.87 8,21.7 C6.48,21.6 4.83,21.07 3.9,19.4 Z"),
            W("M12.8,12 H11.2 L10.5,16.6 H13.5 Z"),
            F("M12,17.7 C11.1,17.7 10.45,17.03 10.45,16.2 C10.45,15.37 11.1,14.7 12,14.7 C12.9,14.7 13.55,15.37 13.55,16.2 C13.55,17.03 12.9,17.7 12,17.7 Z"),
            F(Circle(12, 16.7, 1.05)),
        }, false, "caution hazard attention", false),
        new("ghs07", "Hazard pictogram GHS07 (!)", CatHandling, new[]
        {
            A("M21.5,11.5 L12.55,2.55 C12.16,2.16 11.52,2.16 11.13,2.55 L2.17,11.5 C1.78,11.89 1.78,12.53 2.17,12.92 L11.13,21.88 C11.52,22.27 12.16,22.27 12.55,21.88 L21.5,12.92 C21.89,12.53 21.89,11.89 21.5,11.5 Z"),
            W(""),
            F("M13.25,13.2 H10.75 L11.35,6.7 H12.65 Z"),
            F(Circle(12, 16.8, 1.3)),
        }, false, "clp ghs exclamation irritant candle", false),
        new("electric", "Electrical hazard", CatHandling, new[]
        {
            F("M13.35,4 L4.9,15.6 H9.2 L8.5,20 L17.1,8.5 H12.8 Z"),
            W("M13.45,5.5 L7.7,13.4 H10.4 L9.8,17.1 L15.6,9.3 H12.8 Z"),
            F("M3.4,20.8 L20.6,3.2"),
        }, false, "electricity voltage shock", false),
        new("hot", "Hot surface / contents", CatHandling, new[]
        {
            F("M2.4,11.4 L9.1,7.6 L19.8,10.9 C20.19,11.03 20.59,11.19 20.95,11.38 C21.46,11.65 21.57,12.35 21.05,12.62 L16.05,15.22 L8.05,12.72 L2.55,12.03 C2.14,11.98 2.08,11.53 2.43,11.33 Z"),
            W(""),
            S("M9,17 C8,15.5 10,14 9,12 M12,17 C11,15.5 13,14 12,12 M15,17 C14,15.5 16,14 15,12", 1.2),
        }, false, "hot heat burn caution", false),
        new("cut_here", "Cut here (scissors)", CatHandling, new[]
        {
            S(Circle(6.5, 6.5, 2.8), 1.6),
            S(Circle(6.5, 17.5, 2.8), 1.6),
            S("M8.8,8.2 L20.5,17.8 M8.8,15.8 L20.5,6.2", 1.6),
        }, false, "scissors cut open", false),
        new("sale", "Sale (%)", CatRetail, new[]
        {
            F(Star(12, 12, 11.5, 9, 14)),
            WT("%", 12, 15.6, 10),
        }, false, "offer percent discount burst", false),
        new("new", "New (burst)", CatRetail, new[]
        {
            F(Star(12, 12, 11.5, 9, 14)),
            WT("NEW", 12, 14.3, 6.2),
        }, false, "new burst", false),
        new("star", "Star", CatRetail, new[]
        {
            F(Star(12, 12.6, 10.5, 4.3, 5)),
        }, false, "favourite best", false),
        new("heart", "Heart", CatRetail, new[]
        {
            F("M12,5.4 C12.4,4.3 13.3,3.6 14.45,3.6 C16.45,3.6 18.05,5.25 18.05,7.25 C18.05,11.4 13.5,14.15 12.35,14.85 C12.2,14.95 12,14.95 11.85,14.85 C10.7,14.15 6.15,11.4 6.15,7.25 C6.15,5.25 7.75,3.6 9.75,3.6 C10.9,3.6 11.8,4.3 12,5.4 Z"),
        }, false, "love like", false),
        new("tick", "Tick", CatRetail, new[]
        {
            F(Circle(12, 12, 10)),
            WS("M7,12.5 L10.5,16 L17.5,8.5", 2.4),
        }, false, "check ok yes approved passed", false),
        new("cross", "Cross", CatRetail, new[]
        {
            F(Circle(12, 12, 10)),
            WS("M8,8 L16,16 M16,8 L8,16", 2.4),
        }, false, "no rejected", false),
        new("info", "Information (i)", CatRetail, new[]
        {
            F(Circle(12, 12, 10)),
            W("M12.45,11.15 C12.99,11.15 13.4,11.56 13.4,12.1 L13.4,17.45 C13.4,17.99 12.99,18.4 12.45,18.4 C11.91,18.4 11.5,17.99 11.5,17.45 L11.5,12.1 C11.5,11.56 11.91,11.15 12.45,11.15 Z"),
            W(Circle(12, 7.4, 1.4)),
        }, false, "info help", false),
        new("gift", "Gift", CatRetail, new[]
        {
            F("M4.96,11.1 L22.11,11.1 V20.57 H4.96 Z"),
            F("M12,9.65 L20.67,9.65 V20.57 L12,20.57 Z"),
            W("M12,9.65 L12,20.57"),
            S("M12,7.5 C10,3 6.5,4.5 8,6.5 C9,7.5 12,7.5 12,7.5 M12,7.5 C14,3 17.5,4.5 16,6.5 C15,7.5 12,7.5 12,7.5", 1.4),
        }, false, "present gift wrap", false),
        new("tag", "Price tag", CatRetail, new[]
        {
            F("M12.86,3.66 L2.73,3.66 L2.21,10.1 L9.33,20.3 L20.95,13.1 Z"),
            W(Circle(16.8, 7.2, 1.5)),
        }, false, "price label", false),
        new("basket", "Basket", CatRetail, new[]
        {
            F("M11.9,11.5 C16.05,11.5 19.47,15.43 19.57,20.36"),
            S("M7,9 L10,3.5 M17,9 L14,3.5", 1.6),
            WS("M8,12 V17 M12,12 V17 M16,12 V17", 1.2),
        }, false, "shopping basket buy", false),
        new("phone", "Phone", CatContact, new[]
        {
            F("M17.8,3 H6.2 C5.2,3 4.4,3.8 4.4,4.8 V19.2 C4.4,20.2 5.2,21 6.2,21 H17.8 C18.8,21 19.6,20.2 19.6,19.2 V4.8 C19.6,3.8 18.8,3 17.8,3 Z"),
        }, false, "telephone call", false),
        new("email", "Email", CatContact, new[]
        {
            F("M3.6,6.05 C3.6,5.3 4.2,4.7 4.95,4.7 H19.05 C19.8,4.7 20.4,5.3 20.4,6.05 V17.95 C20.4,18.7 19.8,19.3 19.05,19.3 H4.95 C4.2,19.3 3.6,18.7 3.6,17.95 Z"),
            WS("M3.6,6.6 L12,13 L20.4,6.6", 1.5),
        }, false, "mail envelope", false),
        new("web", "Website (globe)", CatContact, new[]
        {
            S(Circle(12, 12, 9), 1.5),
            S("M12,3 C8,7 8,17 12,21 C16,17 16,7 12,3 Z", 1.3),
            S("M3,12 H21 M4.6,7.5 H19.4 M4.6,16.5 H19.4", 1.2),
        }, false, "internet online www", false),
        new("location", "Location pin", CatContact, new[]
        {
            F("M12,2.8 C8.7,2.8 6,5.3 6,8.7 C6,12.6 10.5,18.4 12,20.5 C13.5,18.4 18,12.6 18,8.7 C18,5.3 15.3,2.8 12,2.8 Z"),
            W(Circle(12, 9, 3)),
        }, false, "address map place", false),
        new("clock", "Clock / time", CatContact, new[]
        {
            S(Circle(12, 12, 9), 1.8),
            S("M12,7 V12 L15.5,14.2", 1.8),
        }, false, "time opening hours", false),
        new("delivery", "Delivery van", CatContact, new[]
        {
            F("M2.8,6.5 H15.2 V15.6 H1.8 V8.7 Z"),
            F("M15.2,9.6 H18.6 L20.6,11.8 V15.6 H15.2 Z"),
            W("M16.4,10.8 H18.2 L19.7,12.2 V12.8 H16.4 Z"),
            F(Circle(6, 17.5, 2.2)),
            F(Circle(17.5, 17.5, 2.2)),
            W(Circle(6, 17.5, 0.9)),
            W(Circle(17.5, 17.5, 0.9)),
        }, false, "van delivery shipping courier", false),
        new("arrow_right", "Arrow right", CatContact, new[]
        {
            F("M9.9,7.5 C10.62,7.47 11.27,7.91 11.5,8.55 L12.36,10.8 H19.2 C19.65,10.8 20.03,11.17 20.04,11.62 L20.07,12.38 C20.09,12.83 19.71,13.2 19.25,13.2 H12.43 L11.4,15.45 C11.09,16.14 10.23,16.47 9.49,16.14 L3.5,13.5 C3,13.23 3,12.5 3.5,12.23 L9.5,9.55 C9.67,9.49 9.8,9.46 9.9,9.45 Z"),
        }, false, "arrow next", false),
        new("arrow_up", "Arrow up", CatContact, new[]
        {
            F("M12.1,3.2 C12.43,3.2 12.78,3.36 12.9,3.6 L16.5,10.2 C16.98,10.98 16.55,12.4 14.8,12.4 H19.02 C19.76,12.39 20.06,12.73 20.47,12.86 L21.15,13.08 C21.56,13.21 21.73,13.68 21.42,14.01 L15.7,19.8 C15.36,20.15 14.81,20.15 14.4,19.8 L8.53,14.21 C7.76,13.48 8.18,12.4 9.5,12.4 H12.6 L9.42,4.5 C9.33,4.27 9.35,4.2 9.26,4.12 C9.1,3.99 8.93,3.2 9.1,3.2 Z"),
        }, false, "arrow up top", false),
    };

    /// <summary>Every icon, in display order.</summary>
    public static IReadOnlyList<IconDef> All => _all;

    /// <summary>Look up by key (case-insensitive). Unknown keys fall back to the first icon.</summary>
    public static IconDef Find(string key) =>
        _all.FirstOrDefault(i => string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase)) ?? _all[0];

    /// <summary>Search by free text (every word must appear in name, category or keywords),
    /// optionally filtered to one category. Empty query returns the whole category / library.</summary>
    public static IEnumerable<IconDef> Search(string text, string category = null)
    {
        var words = (text ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return _all.Where(i => (category == null || i.Category == category) &&
            words.All(w => (i.Name + " " + i.Category + " " + i.Keywords + " " + i.Key).ToLowerInvariant().Contains(w)));
    }

    public static IReadOnlyList<string> Categories { get; } = new[]
    {
        CatFood, CatAllergens, CatStorage, CatHandling, CatRetail, CatContact,
    };

    // Renderer hints for ringed and slashed icons.
    public static double SymbolScale(IconDef d) => d.Ring ? 0.66 : 1; // shrink factor so the inner symbol sits inside its ring
    public static IReadOnlyList<IconPart> RingFor(IconDef d) => d.Ring ? RingParts : Array.Empty<IconPart>();
    public static IReadOnlyList<IconPart> SlashFor(IconDef d) => d.Slashed ? SlashParts : Array.Empty<IconPart>();

    public static string Circle(double cx, double cy, double r)
    {
        var s = N(cx - r) + "," + N(cy);
        return $"M{s} A{N(r)},{N(r)} 0 1 0 {N(cx + r)},{N(cy)} A{N(r)},{N(r)} 0 1 0 {N(cx - r)},{N(cy)} Z";
    }

    public static string Star(double cx, double cy, double outer, double inner, int points, double rotateDeg = -90)
    {
        var sb = new StringBuilder();
        for (var i = 0; i < points * 2; i++)
        {
            var rr = i % 2 == 0 ? outer : inner;
            var a = (rotateDeg + i * 180.0 / points) * Math.PI / 180.0;
            sb.Append(i == 0 ? "M" : " L").Append(N(cx + rr * Math.Cos(a))).Append(',').Append(N(cy + rr * Math.Sin(a)));
        }
        return sb.Append(" Z").ToString();
    }

    // Six-armed flake, each arm with a forked pair of side branches.
    public static string Snowflake(double cx, double cy, double r)
    {
        var sb = new StringBuilder();
        for (var i = 0; i < 6; i++)
        {
            var a = (90 + i * 60) * Math.PI / 180.0;
            var x = cx + r * Math.Cos(a);
            var y = cy - r * Math.Sin(a);
            sb.Append($"M{N(cx)},{N(cy)} L{N(x)},{N(y)} ");
            var mx = cx + r * 0.62 * Math.Cos(a);
            var my = cy - r * 0.62 * Math.Sin(a);
            foreach (var side in new[] { -1, 1 })
            {
                var b = a + side * 40 * Math.PI / 180.0;
                sb.Append($"M{N(mx)},{N(my)} L{N(mx + r * 0.32 * Math.Cos(b))},{N(my - r * 0.32 * Math.Sin(b))} ");
            }
        }
        return sb.ToString().Trim();
    }

    // Lens-shaped seed centred on (cx, cy); h is the half-height, w the half-width.
    static string Seed(double cx, double cy, double h = 4, double w = 2.2)
        => $"M{N(cx)},{N(cy - h)} C{N(cx + w)},{N(cy - h / 2)} {N(cx + w)},{N(cy + h / 2)} {N(cx)},{N(cy + h)} C{N(cx - w)},{N(cy + h / 2)} {N(cx - w)},{N(cy - h / 2)} {N(cx)},{N(cy - h)} Z";

    // One wheat-grain blade sprouting from the stalk axis, curving outward.
    static string Grain(double y, int side)
        => $"M12,{N(y)} C{N(12 - side * 2.4)},{N(y)} {N(12 - side * 3.4)},{N(y - 1.5)} {N(12 - side * 3.1)},{N(y - 3.5)} C{N(12 - side)},{N(y - 3.2)} 12,{N(y - 2)} 12,{N(y)} Z";
}
