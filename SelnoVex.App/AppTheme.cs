/*
 * Defines the app's colour schemes as records of hex strings and turns the chosen one into live
 * WPF resources. Load reads the stored theme id from the settings database. It falls back to the
 * first built-in theme when the id is unknown, and rebuilds a Custom theme from two stored
 * colours. Save writes the id back and, for Custom, also writes those two colours. Custom derives
 * the other sidebar and accent shades from its two inputs by luminance and colour mixing. Apply
 * replaces one frozen brush per palette colour in the application resources and only then records
 * the theme as Current.
 */
using System.Windows;
using System.Windows.Media;

namespace SelnoVex.App;

/// <summary>
/// An app theme: the brand colour scheme only — it recolours the chrome (sidebar, accents, buttons)
/// and leaves the design surface (canvas, document, list background) untouched, so switching any
/// theme restyles the app but never the label itself.
///
/// The built-in themes switch the palette and are persisted. A Custom theme is built from two colours,
/// the sidebar (<see cref="Nav"/>) and the highlights (<see cref="Accent"/>); the sidebar text, hover
/// and accent tints are derived from them so the scheme reads as one family.
/// </summary>
public sealed record AppTheme(
    string Id, string Name, string Description,
    string Nav, string NavHover, string NavFg, string NavMuted,
    string Accent, string AccentHover, string AccentSoft,
    // Page/card/line/grid colours, also theme-driven so switching theme restyles these too.
    string AppBg  = "#F2F3F3",   // page background
    string Panel  = "#FFFFFF",   // card background
    string Line   = "#DADDDC",   // border / divider
    string Fg     = "#1B1D1D",   // primary text
    string Muted  = "#626867",   // muted text
    string Stage  = "#DADDDC",   // design-canvas surround (a theme may recolour it)
    string GridHeader = "#F2F3F3",
    string RowAlt = "#F8F9F9",
    string GridLine = "#E7E9E8");

public static class ThemeService
{
    /// <summary>
    /// Id passed as the fallback when no theme setting is stored; it matches the first entry of
    /// Themes, which Load also falls back to.
    /// </summary>
    public const string DefaultId = "garsavik";

    /// <summary>The themes shown in Settings. The first is the default.</summary>
    public static IReadOnlyList<AppTheme> Themes { get; } = new List<AppTheme>
    {
        // Full-colour themes, grey-and-white base with coloured panel + accents. Light & Orange uses a white side panel, the rest a darker one.
        new("garsavik", "GarsaVik",  "Black side panel with orange highlights (default)",   "#121212", "#2A2A2A", "#D9D9D9", "#9C9C9C", "#EF6C00", "#D35F00", "#FFE9D6",
            "#F2F2F2", "#FFFFFF", "#DDDDDD", "#1A1A1A", "#666666", "#DADADA", "#F3F3F3", "#FAF8F6", "#E8E8E8"),
        new("label-designer", "SelnoVex Designer",  "Navy side panel with the logo's orange",   "#07111F", "#13233A", "#D3DAE4", "#8E9AAD", "#EE5A24", "#D24A18", "#FDE5DA",
            "#F1F3F6", "#FFFFFF", "#D9DEE5", "#07111F", "#5B6676", "#D9DEE5", "#F2F4F7", "#F8F9FB", "#E5E8ED"),
        new("charcoal-gold","Charcoal & Gold",          "Dark grey panel with warm gold highlights",            "#2B2B2E", "#3C3C40", "#E2E2E2", "#A5A5A8", "#B8860B", "#9C7209", "#F6ECD2",
            "#F2F3F3", "#FFFFFF", "#DADDDC", "#1B1D1D", "#626867", "#DADDDC", "#F2F3F3", "#F8F9F9", "#E7E9E8"),
        new("ocean-teal",   "Ocean Teal",               "Deep teal panel with teal highlights",                 "#18302F", "#24413F", "#C9D6D4", "#8FA7A4", "#1F6A73", "#185A62", "#DCECEE",
            "#ECEEED", "#FFFFFF", "#D5DAD8", "#1B2221", "#5D6967", "#D9DDDB", "#F1F4F3", "#F7F9F8", "#E6EAE8"),
        new("midnight-blue","Midnight Blue",            "Navy panel with bright blue highlights",               "#0F1E36", "#1B2D4D", "#CBD5E6", "#8C9AB3", "#1E6FD9", "#195EB8", "#DCE9FB",
            "#EEF1F6", "#FFFFFF", "#D5DCE6", "#18202C", "#5B6677", "#D8DEE7", "#F2F3F3", "#F8F9F9", "#E7E9E8"),
        new("forest-green", "Forest Green",             "Dark green panel with fresh green highlights",         "#14281D", "#1F3A2A", "#CFE0D5", "#8FAA98", "#2E7D32", "#256A29", "#DDF0DE",
            "#EEF2EF", "#FFFFFF", "#D3DDD6", "#18221B", "#5A6B5F", "#D7DFD9", "#F2F3F3", "#F8F9F9", "#E7E9E8"),
        new("royal-purple", "Royal Purple",             "Deep purple panel with violet highlights",              "#21143A", "#30204F", "#DCD3EC", "#A193BA", "#6E3FD8", "#5C33B8", "#EAE1FB",
            "#F1EFF6", "#FFFFFF", "#DCD6E8", "#1E1A28", "#665F75", "#DDD9E6", "#F2F3F3", "#F8F9F9", "#E7E9E8"),
        new("crimson",      "Crimson",                  "Dark red panel with red highlights",                    "#2A0E12", "#3D171D", "#EED3D6", "#B1939A", "#C62828", "#A82020", "#FBE0E0",
            "#F5F0F0", "#FFFFFF", "#E3D6D7", "#251A1B", "#6E5E60", "#E3DADB", "#F2F3F3", "#F8F9F9", "#E7E9E8"),
        new("slate-cyan",   "Slate & Cyan",             "Blue-grey panel with cyan highlights",              "#263238", "#37474F", "#CFD8DC", "#90A4AE", "#00838F", "#006F79", "#D5F1F3",
            "#EFF2F3", "#FFFFFF", "#D5DCDF", "#1C2427", "#5D6A70", "#D8DFE2", "#F2F3F3", "#F8F9F9", "#E7E9E8"),
        new("light-orange", "Light & Orange",           "White side panel with orange highlights",                  "#FFFFFF", "#F3EEE9", "#2B2B2B", "#777777", "#EF6C00", "#D35F00", "#FFE9D6",
            "#F4F4F4", "#FFFFFF", "#E0E0E0", "#1A1A1A", "#666666", "#DCDCDC", "#F2F3F3", "#F8F9F9", "#E7E9E8")
    };

    /// <summary>
    /// Holds the first built-in theme until Apply runs; Load alone does not change it.
    /// </summary>
    public static AppTheme Current { get; private set; } = Themes[0];

    /// <summary>
    /// Malformed text makes ColorConverter throw; Custom catches that, while the other callers rely
    /// on the strings already being valid.
    /// </summary>
    private static Color C(string hex) => (Color)ColorConverter.ConvertFromString(hex)!;

    public static AppTheme Load()
    {
        var id = AppServices.Db.GetSetting("theme", DefaultId);
        // A Custom theme is not in Themes, so it is rebuilt from its two stored colours, and
        // Custom replaces either one if it no longer parses.
        if (id == "custom")
            return Custom(AppServices.Db.GetSetting("theme_custom_nav", "#121212"),
                          AppServices.Db.GetSetting("theme_custom_accent", "#EF6C00"));
        // An id that matches no built-in theme falls back to the first theme rather than failing.
        return Themes.FirstOrDefault(t => t.Id == id) ?? Themes[0];
    }

    public static void Save(AppTheme t)
    {
        AppServices.Db.SetSetting("theme", t.Id);
        // Built-in themes are found again by id alone; choosing one leaves any earlier custom
        // colours stored.
        if (t.Id == "custom")
        {
            AppServices.Db.SetSetting("theme_custom_nav", t.Nav);
            AppServices.Db.SetSetting("theme_custom_accent", t.Accent);
        }
    }

    /// <summary>A user theme from two colours. If the sidebar is dark the text is light, and vice-versa.</summary>
    public static AppTheme Custom(string navHex, string accentHex)
    {
        // Formats without alpha, so every derived shade comes out as opaque #RRGGBB.
        string Hex(Color f) => $"#{f.R:X2}{f.G:X2}{f.B:X2}";
        Color nav;
        // An unparsable input falls back to the default sidebar colour and also replaces navHex,
        // so the returned Nav string matches the colour the shades were derived from.
        try { nav = C(navHex); } catch { nav = C("#121212"); navHex = "#121212"; }
        Color acc;
        // Same repair for the accent, keeping Accent and its derived hover and tint in agreement.
        try { acc = C(accentHex); } catch { acc = C("#EF6C00"); accentHex = "#EF6C00"; }

        // Perceived brightness on a 0 to 255 scale. #121212 gives 18, so it counts as dark and
        // gets light text. Its hover shade is mixed 12% towards white: 18 + (255 − 18) × 0.12 =
        // 46.44, truncated to 46, giving #2E2E2E.
        var dark = Lum(nav) <= 150;                                   // sidebar is dark → light text
        // With accent #EF6C00, the hover mixes 14% towards black to give #CD5C00, and the soft
        // tint mixes 85% towards white to give #FCE8D8, each channel truncated by the byte cast.
        return new AppTheme("custom", "Custom", "Your own colours",
            navHex,
            Hex(Mix(nav, dark ? Colors.White : Colors.Black, 0.12)),   // hover/active nav row
            dark ? "#DDDDDD" : "#2B2B2B",                              // sidebar text
            dark ? "#A0A0A0" : "#777777",                              // sidebar muted text
            accentHex,
            Hex(Mix(acc, Colors.Black, 0.14)),                          // accent hover
            Hex(Mix(acc, Colors.White, 0.85)),                          // accent soft tint
            // Page/panel/line/grid colours: the standard grey-and-white base.
            "#F2F3F3", "#FFFFFF", "#DADDDC", "#1B1D1D", "#626867", "#DADDDC", "#F2F3F3", "#F8F9F9", "#E7E9E8");
    }

    /// <summary>
    /// The weights sum to 1, so the result stays within 0 to 255: black gives 0 and white gives
    /// 255.
    /// </summary>
    private static double Lum(Color c) => 0.299 * c.R + 0.587 * c.G + 0.114 * c.B;

    /// <summary>
    /// Linear blend where t = 0 returns a and t = 1 returns b. Every call here passes t between 0
    /// and 1, so each channel stays in byte range, and the cast truncates rather than rounds.
    /// </summary>
    private static Color Mix(Color a, Color b, double t) =>
        Color.FromRgb((byte)(a.R + (b.R - a.R) * t), (byte)(a.G + (b.G - a.G) * t), (byte)(a.B + (b.B - a.B) * t));

    /// <summary>The colour for text that sits ON an accent fill (e.g. the Print button) — black on a pale
    /// accent, white on a dark one, so it's always legible.</summary>
    public static Color OnAccent(AppTheme t) => Lum(C(t.Accent)) > 170 ? Colors.Black : Colors.White;

    /// <summary>Recolours the live palette resources — every view binds to these, so switching theme restyles the whole app.</summary>
    public static void Apply(AppTheme t)
    {
        // Writes into the application-wide dictionary so every window sees the new entries. Views
        // referencing these as dynamic resources pick up the replaced entry, since the old brush
        // is never edited.
        var r = System.Windows.Application.Current.Resources;
        // Palette brushes, one resource per theme colour.
        (string Res, Func<AppTheme, string> Hex)[] map =
        {
            ("Nav", x => x.Nav), ("NavHover", x => x.NavHover), ("NavFg", x => x.NavFg), ("NavMuted", x => x.NavMuted),
            ("Accent", x => x.Accent), ("AccentHover", x => x.AccentHover), ("AccentSoft", x => x.AccentSoft),
            ("AppBg", x => x.AppBg), ("Panel", x => x.Panel), ("Line", x => x.Line),
            ("Fg", x => x.Fg), ("Muted", x => x.Muted), ("Stage", x => x.Stage),
            ("GridHeader", x => x.GridHeader), ("RowAlt", x => x.RowAlt), ("GridLine", x => x.GridLine),
        };
        // Each brush is frozen before storing, making it read-only and cheaper for WPF to render;
        // a later Apply swaps in new brushes instead of changing these.
        foreach (var (resource, pick) in map)
        {
            var b = new SolidColorBrush(C(pick(t))); b.Freeze();
            r[resource] = b;
        }
        // For the default accent #EF6C00, luminance is about 134.9, under the 170 cut-off, so text
        // on it is white.
        var onAccent = new SolidColorBrush(OnAccent(t)); onAccent.Freeze();
        r["OnAccent"] = onAccent;
        // The sidebar title: near-black on a pale sidebar (e.g. Light & Orange), white on a dark one.
        var navTitle = new SolidColorBrush(Lum(C(t.Nav)) > 150 ? Color.FromRgb(0x1A, 0x1A, 0x1A) : Colors.White); navTitle.Freeze();
        // Uses the same 150 cut-off as Custom's dark-sidebar test, so the title and the sidebar
        // text flip together.
        r["NavTitle"] = navTitle;
        r["AccentColor"] = C(t.Accent);   // the raw accent colour, for tinted overlays that can't bind a brush
        // Set last, so Current changes only after every resource above has been replaced; a bad
        // colour string throws before this and leaves Current as it was.
        Current = t;
    }
}
