/*
 * Matches allergen words in free-text ingredient lines and marks them up with double-star
 * emphasis. Every search goes through WordRx, a case-insensitive whole-word pattern that also
 * refuses a word touching a star. Detect and FromText strip existing stars first and return
 * allergen names in the order of All, each at most once. Bold splits the text at the stars and
 * rewrites only the parts outside bold spans, so existing emphasis is not wrapped again.
 */
using System.Text.RegularExpressions;

namespace SelnoVex.Core.Model;

/// <summary>
/// UK FSA "Big 14" allergens and the words that signal them in an ingredients list.
/// Ingredient lines are free text, so matching is over a defined set of root words
/// (plurals included) on word boundaries. The list is an advisory aid, never a guarantee.
/// </summary>
public static class Allergens
{
    /// <summary>
    /// Words holds lower-case phrases; matching ignores case, so the list need not cover capitals.
    /// </summary>
    public sealed record Allergen(string Name, string[] Words);

    public static IReadOnlyList<Allergen> All { get; } = new[]
    {
        new Allergen("Celery", new[] { "celery", "celeriac" }),
        new Allergen("Cereals containing gluten", new[] { "wheat", "barley", "rye", "oats", "oat", "spelt", "kamut",
                                                           "gluten", "semolina", "durum" }),
        new Allergen("Crustaceans", new[] { "crustacean", "crustaceans", "prawn", "prawns", "crab", "lobster",
                                            "shrimp", "shrimps", "crayfish", "langoustine" }),
        new Allergen("Eggs", new[] { "egg", "eggs" }),
        new Allergen("Fish", new[] { "fish", "anchovy", "anchovies", "salmon", "tuna", "cod", "haddock",
                                     "mackerel", "sardine", "sardines" }),
        new Allergen("Lupin", new[] { "lupin" }),
        new Allergen("Milk", new[] { "milk", "butter", "cream", "cheese", "yoghurt", "yogurt", "ghee",
                                     "paneer", "whey", "lactose", "casein" }),
        new Allergen("Molluscs", new[] { "mollusc", "molluscs", "mussel", "mussels", "oyster", "oysters",
                                         "squid", "octopus", "clam", "clams", "scallop", "scallops" }),
        new Allergen("Mustard", new[] { "mustard" }),
        new Allergen("Tree nuts", new[] { "almond", "almonds", "hazelnut", "hazelnuts", "walnut", "walnuts",
                                          "cashew", "cashews", "pecan", "pecans", "pistachio", "pistachios",
                                          "macadamia", "brazil nut", "brazil nuts", "tree nuts" }),
        new Allergen("Peanuts", new[] { "peanut", "peanuts", "groundnut", "groundnuts" }),
        new Allergen("Sesame", new[] { "sesame" }),
        new Allergen("Soya", new[] { "soya", "soy", "soybean", "soybeans", "tofu" }),
        new Allergen("Sulphites", new[] { "sulphite", "sulphites", "sulfite", "sulfites",
                                          "sulphur dioxide", "metabisulphite" }),
    };

    /// <summary>
    /// The lookarounds act as word boundaries that also treat a star as part of a word. "oat" does
    /// not match inside "oats" or "goat", and a word directly beside a * marker is not matched. The
    /// escape makes a phrase such as "sulphur dioxide" match literally, space included.
    /// </summary>
    static Regex WordRx(string w) =>
        new(@"(?<![\p{L}*])" + Regex.Escape(w) + @"(?![\p{L}*])", RegexOptions.IgnoreCase);

    /// <summary>Allergens present in an ingredients line (emphasis markup ignored).</summary>
    public static List<string> Detect(string ingredients)
    {
        // Stars are removed so a bolded "**milk**" still counts. A null or empty line gives an
        // empty list.
        var plain = (ingredients ?? "").Replace("**", "");
        var found = new List<string>();
        foreach (var a in All)
            if (a.Words.Any(w => WordRx(w).IsMatch(plain))) found.Add(a.Name);
        return found;
    }

    /// <summary>
    /// Wrap the ingredients line's own words for the given allergens in **double stars**,
    /// the inline emphasis a text run understands. Occurrences already inside a bolded
    /// span are left alone, so re-running is harmless.
    /// </summary>
    public static string Bold(string ingredients, IEnumerable<string> allergenNames)
    {
        var text = ingredients ?? "";
        // Names are compared ignoring case, and any name not in All is ignored; a null list bolds
        // nothing.
        var names = new HashSet<string>(allergenNames ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        // Longest words come first, so a phrase is wrapped whole before a shorter word inside it
        // could be. "brazil nuts" becomes one span, and the later pass for "brazil nut" finds it
        // inside bold and skips it.
        foreach (var w in All.Where(a => names.Contains(a.Name)).SelectMany(a => a.Words)
                             .OrderByDescending(w => w.Length))    // longer phrases first
            text = BoldOutside(text, w);
        return text;
    }

    /// <summary>Bolds the word only in the parts of the text outside existing **bold** spans;
    /// spans that end up touching are merged.</summary>
    static string BoldOutside(string text, string word)
    {
        // After splitting on the markers, even indices lie outside bold and odd ones inside.
        // "**wheat**flour, egg" splits into "", "wheat" and "flour, egg", and only the first and
        // last of these are searched.
        var parts = text.Split("**");
        for (int i = 0; i < parts.Length; i += 2)
            parts[i] = WordRx(word).Replace(parts[i], m => "**" + m.Value + "**");
        // Joining back and deleting "****" fuses a new span with a bold span it touches, as when a
        // match starts a part right after a closing marker, so "**a**" followed by "**b**" becomes
        // "**ab**".
        return string.Join("**", parts).Replace("****", "");
    }

    /// <summary>The chosen allergen names as a comma-separated list.</summary>
    public static string ToText(IEnumerable<string> names) => string.Join(", ", names);

    /// <summary>Which known allergens a text names, by name or by one of their words.</summary>
    public static List<string> FromText(string text)
    {
        var t = (text ?? "").Replace("**", "");
        // An allergen counts if its full name, the first word of its name or any of its words
        // appears. So "Cereals" alone selects "Cereals containing gluten", and "prawn" selects
        // "Crustaceans".
        return All.Where(a => WordRx(a.Name).IsMatch(t)
                           || WordRx(a.Name.Split(' ')[0]).IsMatch(t)   // "Cereals" in "Cereals containing gluten"
                           || a.Words.Any(w => WordRx(w).IsMatch(t)))
                  .Select(a => a.Name).ToList();
    }
}
