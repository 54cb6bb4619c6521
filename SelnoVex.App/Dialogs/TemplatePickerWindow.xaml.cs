/*
 * Shows a modal picker in two modes: built-in designs for starting a new label, or labels saved in
 * the database for reopening. Load builds the full item list (_all) for the current mode and print
 * target. FillGroups derives the category list and its counts from that list, and Filter narrows
 * and sorts it into the visible list. ShowDetails then fills the side panel for the selection.
 * Built-in previews render afterwards in the background into a static cache shared by every
 * instance, while the OK, blank, delete and duplicate handlers close the dialog or write to the
 * database and reload.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Data;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Licensing;
using SelnoVex.Core.Model;
using SelnoVex.Core.Templates;

namespace SelnoVex.App.Dialogs;

public partial class TemplatePickerWindow : Window
{
    /// <summary>
    /// Built-in template names that join the offers group even when their category is not "Offers";
    /// matching ignores case.
    /// </summary>
    static readonly HashSet<string> OfferNames = new(StringComparer.OrdinalIgnoreCase) { "Was / now price", "Multi-buy offer", "Reduced to clear", "Percent-off sticker", "Promo QR sticker", "Member price shelf label", "Unit-price shelf label (2026)", "Shelf talker", "A4 offer poster", "A5 offer posters (2 per A4)", "A4 full-sheet offer sticker (1-up)", "A4 multipurpose 2-up (210 × 148, A5)" };
    /// <summary>
    /// Width filters in millimetres, where a Max of 0 means no upper bound and a Min of 0 no lower
    /// bound. The extra half millimetre keeps exact sizes inside, so a 58 mm label still passes the
    /// 58.5 limit, and Large takes only widths above 108.5.
    /// </summary>
    static readonly (string Label, double Max, double Min)[] SizeChoices =
    {
        ("Any size", 0, 0),
        ("Small — up to 40 mm (1.5 in) wide", 40.5, 0),
        ("Fits a 2 in printer (up to 58 mm)", 58.5, 0),
        ("Fits a 3 in printer (up to 80 mm)", 80.5, 0),
        ("Fits a 4 in printer (up to 108 mm)", 108.5, 0),
        ("Large — wider than 4 in", 0, 108.5),
    };
    /// <summary>
    /// Sort names for built-in mode. Filter switches on these exact strings, and a name it doesn't
    /// match, such as Recommended, falls back to the Order sort.
    /// </summary>
    static readonly string[] SortChoices = { "Recommended", "Name A–Z", "Smallest first", "Largest first" };
    /// <summary>
    /// Strips a trailing stock size, optionally after a dot, dash or em dash: "Jar label · 60 × 40
    /// mm" becomes "Jar label", and a diameter such as "Ø 40 mm" is removed too.
    /// </summary>
    static readonly System.Text.RegularExpressions.Regex TrailingSize = new(
        @"\s*[·—-]?\s*(Ø\s*[\d.,]+\s*mm|[\d.,]+\s*[×x]\s*[\d.,]+\s*(mm|in)?)\s*$",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    /// <summary>
    /// True for saved-label mode and false for built-in templates; it is fixed for the life of the
    /// dialog and switches layout, data source and OK behaviour.
    /// </summary>
    readonly bool _saved;
    /// <summary>
    /// Rendered previews keyed by template name, plus name + "|sheet" for A4 sheet previews. The
    /// field is static, so pictures rendered once are reused when the dialog opens again.
    /// </summary>
    static Dictionary<string, ImageSource>? _thumbs;
    /// <summary>
    /// Stays false until the constructor has set up the controls, so change events raised during
    /// InitializeComponent and the first combo selections don't run Load or Filter early;
    /// FillGroups also clears it briefly.
    /// </summary>
    bool _ready;
    /// <summary>
    /// Pseudo-group keys start with "*" so that ShowDetails can drop them from the shop list.
    /// </summary>
    const string GroupAll = "*all", GroupFav = "*fav", GroupRecent = "*recent", GroupRound = "*round", GroupSheets = "*sheets", GroupWeigh = "*weigh", GroupOffers = "*offers";
    /// <summary>
    /// Setting keys under which favourites and recent picks are stored as newline-separated
    /// template names.
    /// </summary>
    const string FavSetting = "template_favourites", RecentSetting = "template_recent";

    /// <summary>For a new label: the template picked (null if cancelled).</summary>
    public LabelDocument? PickedDocument { get; private set; }
    /// <summary>For an open dialog: the chosen saved label's id.</summary>
    public long? PickedId { get; private set; }

    TemplatePickerWindow(bool saved, string title)
    {
        InitializeComponent();
        BlankSizeLabel.Text = $"Blank size ({Units.Suffix()}):";
        CustomW.Text = Units.Format(50); CustomH.Text = Units.Format(30);
        _saved = saved;
        Title = title;
        Heading.Text = title;
        DeleteButton.Visibility = DuplicateButton.Visibility = saved ? Visibility.Visible : Visibility.Collapsed;
        CustomSize.Visibility = saved ? Visibility.Collapsed : Visibility.Visible;
        TargetPanel.Visibility = saved ? Visibility.Collapsed : Visibility.Visible;    // saved labels were made for their target already
        GroupsTitle.Text = saved ? "CATEGORIES" : "FOR YOUR SHOP";
        SearchHint.Text = saved ? "Search your labels" : "Search templates, e.g. jar, allergens, 4x6";
        OkButton.Content = saved ? "Open" : "Use this design";
        SizeFilter.ItemsSource = SizeChoices.Select(c => c.Label).ToList(); SizeFilter.SelectedIndex = 0;
        // Saved mode adds Category and Last changed; Category falls back to the Order sort, which
        // keeps the database's listing order.
        SortBox.ItemsSource = saved
            ? new[] { "Category", "Name A–Z", "Smallest first", "Largest first", "Last changed" }
            : SortChoices;
        SortBox.SelectedIndex = 0;
        // Only from here on may events rebuild the list, and Load then runs once with every
        // control filled.
        _ready = true;
        Load();
        ScreenFit.Fit(this, 0.95);
        // Runs once the window is shown: it picks the first item and puts the cursor in the search
        // box, so typing filters straight away.
        Loaded += (_, _) =>
        {
            if (List.Items.Count > 0) List.SelectedIndex = 0;
            SearchBox.Focus();
        };
    }

    /// <summary>
    /// Returns the chosen design already adapted to the print target, or null when the dialog is
    /// cancelled or closed.
    /// </summary>
    public static LabelDocument? PickNew(Window owner)
    {
        var w = new TemplatePickerWindow(false, "Start a new label") { Owner = owner };
        return w.ShowDialog() == true ? w.PickedDocument : null;
    }

    public static long? PickSaved(Window owner, string title = "Open a saved label")
    {
        var w = new TemplatePickerWindow(true, title) { Owner = owner };
        return w.ShowDialog() == true ? w.PickedId : null;
    }

    /// <summary>
    /// Read from the radio buttons on every access, so Load and Ok_Click use whichever button is
    /// checked at that moment.
    /// </summary>
    PrintTarget Target => TargetA4.IsChecked == true ? PrintTarget.A4Sheet : PrintTarget.ThermalRoll;
    /// <summary>
    /// The whole list is rebuilt because sizes, groups and search text all depend on the target.
    /// </summary>
    void Target_Changed(object s, RoutedEventArgs e) { if (_ready) Load(); }

    /// <summary>
    /// An empty or missing setting gives an empty list because empty entries are dropped; a
    /// database failure also yields an empty list.
    /// </summary>
    static List<string> ReadList(string key)
    {
        try { return (AppServices.Db.GetSetting(key, "") ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList(); }
        catch { return new List<string>(); }
    }
    /// <summary>
    /// Joins with newlines to match ReadList; a failed write is ignored, so the list simply isn't
    /// stored.
    /// </summary>
    static void WriteList(string key, IEnumerable<string> items) { try { AppServices.Db.SetSetting(key, string.Join("\n", items)); } catch { } }

    /// <summary>
    /// If fewer than three characters would remain, as for a name that is only "60 × 40 mm", the
    /// full name is returned instead.
    /// </summary>
    public static string ShortName(string name)
    {
        var s = TrailingSize.Replace(name ?? "", "").Trim();
        return s.Length >= 3 ? s : name!;
    }
    /// <summary>
    /// Round means square stock whose corner radius is at least half the width, within 0.01 mm. For
    /// example, 40 × 40 with a 20 mm radius counts, while 40 × 30 never does.
    /// </summary>
    static bool IsRound(LabelStock st) => Math.Abs(st.WidthMm - st.HeightMm) < 0.01 && st.CornerRadiusMm >= st.WidthMm / 2 - 0.01;
    /// <summary>
    /// Round stock shows a single diameter, such as "Ø 40 mm round"; other stock uses the usual
    /// width × height text.
    /// </summary>
    static string SizeLine(double w, double h, bool round) => !round ? Units.Size(w, h) : Units.Current == LengthUnit.Inch ? "Ø " + Units.Format(w) + " in round" : $"Ø {Units.Format(w)} {Units.Suffix()} round";

    /// <summary>
    /// Fields the app fills itself, which are left out of the field list shown for a design.
    /// </summary>
    static readonly HashSet<string> BuiltInFields = new(StringComparer.OrdinalIgnoreCase) { "today", "now", "counter", "business_name", "business_phone", "date", "time" };
    /// <summary>The {fields} a design uses, minus built-ins.</summary>
    static List<string> FieldsOf(LabelDocument d)
    {
        // Names keep first-seen order and are compared ignoring case, so Price and price appear
        // only once.
        var fields = new List<string>();
        foreach (var e in d.Elements)
        {
            var t = e is TextElement te ? te.Text : (e as BarcodeElement)?.Data;
            foreach (var f in FieldEngine.ReferencedFields(t))
                if (!BuiltInFields.Contains(f) && !fields.Contains(f, StringComparer.OrdinalIgnoreCase)) fields.Add(f);
            // The element's PrintIfField name is added with the same duplicate check, but it isn't
            // filtered against the built-ins.
            if (!string.IsNullOrEmpty(e.PrintIfField) && !fields.Contains(e.PrintIfField, StringComparer.OrdinalIgnoreCase)) fields.Add(e.PrintIfField);
        }
        return fields;
    }

    void Load()
    {
        if (List is null) return;
        // Read once per load; the favourite flags are copied onto the items here and then live on
        // the items themselves.
        var favs = new HashSet<string>(ReadList(FavSetting), StringComparer.OrdinalIgnoreCase);
        if (_saved)
        {
            // Each saved row becomes an item whose Order is its position in the database listing,
            // whose Key is its id as text, and whose single group is its category or "General".
            // The star is hidden in this mode.
            _all = AppServices.Db.ListTemplates().Select((t, i) => new PickItem
            {
                Name = t.Name, Size = t.SizeText,
                Desc = $"{(string.IsNullOrWhiteSpace(t.Category) ? "No category" : t.Category)} · changed {t.Updated:dd MMM yyyy}",
                Tip = t.Name, Thumb = Rasterizer.FromPng(t.Thumbnail), Tag = t.Id,
                Key = t.Id.ToString(), WidthMm = t.WidthMm, HeightMm = t.HeightMm, Order = i, Updated = t.Updated,
                Groups = new[] { string.IsNullOrWhiteSpace(t.Category) ? "General" : t.Category },
                FavVisibility = Visibility.Collapsed,
                Search = (t.Name + " " + t.Category + " " + t.SizeText).ToLowerInvariant(),
            }).ToList();
            EmptyText.Text = "No saved labels yet. Design one and press Save, or start from a ready-made template with New.";
            // In saved mode this message appears only when nothing is saved at all, and Filter
            // leaves it alone.
            EmptyText.Visibility = _all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        else
        {
            var target = Target;
            // Thumbnails are only looked up here, not rendered, so the list appears at once and
            // FillThumbnailsAsync fills in the gaps.
            _thumbs ??= new Dictionary<string, ImageSource>();
            _all = BuiltInTemplates.All.Select((g, i) =>
            {
                // Size, groups, fields and search text come from the copy adapted to the target,
                // while roundness comes from the original stock.
                var doc = g.Create();
                var resized = doc.ForTarget(target);
                bool round = IsRound(doc.Stock);
                // On thermal, a warning appears above 108.5 mm, the widest size filter. On A4, the
                // per-page count is appended, so a PerPage of 12 gives "… · 12 per A4".
                string extra = target == PrintTarget.ThermalRoll
                    ? (resized.Stock.WidthMm > 108.5 ? "⚠ wider than 4 in" : "")
                    : $"{resized.Sheet.PerPage} per A4";
                string size = SizeLine(resized.Stock.WidthMm, resized.Stock.HeightMm, round) + (extra.Length > 0 ? " · " + extra : "");
                string desc = TrailingSize.Replace(g.Description, "").Trim().TrimEnd('·').Trim();   // no stock size to repeat twice
                var groups = BuiltInTemplates.ShopsFor(g).ToList();
                if (round) groups.Add(GroupRound);
                // A design counts as a sheet layout if its category is Sheets or the unadapted
                // design already targets A4.
                if (g.Category == "Sheets" || doc.Target == PrintTarget.A4Sheet) groups.Add(GroupSheets);
                if (g.Category == "Offers" || OfferNames.Contains(g.Name)) groups.Add(GroupOffers);
                if (g.Category == "Weighed packs") groups.Add(GroupWeigh);
                var fields = FieldsOf(resized);
                // Adds both inches and rounded millimetres to the search text, so a 101.6 × 152.4
                // mm label matches both "4x6" and "102x152".
                string metric = $"{resized.Stock.WidthMm / 25.4:0.##}x{resized.Stock.HeightMm / 25.4:0.##} {resized.Stock.WidthMm:0}x{resized.Stock.HeightMm:0}";
                return new PickItem
                {
                    Name = ShortName(g.Name), Size = size, Desc = desc, Tip = g.Name + "\n" + g.Description, Key = g.Name,
                    Locked = !Edition.IsPro && !LiteRules.IsFreeTemplate(g.Name),
                    WidthMm = resized.Stock.WidthMm, HeightMm = resized.Stock.HeightMm,
                    Order = !Edition.IsPro && !LiteRules.IsFreeTemplate(g.Name) ? i + 10000 : i,
                    Groups = groups, Fields = fields,
                    Thumb = _thumbs.TryGetValue(g.Name, out var t) ? t : null, Tag = g, Fav = favs.Contains(g.Name),
                    Search = (g.Name + " " + g.Category + " " + g.Description + " " + string.Join(" ", BuiltInTemplates.ShopsFor(g))
                        + " " + string.Join(" ", fields) + " " + metric + " " + size).ToLowerInvariant(),
                };
            }).ToList();
            TargetHint.Text = target == PrintTarget.A4Sheet
                ? "Each template is laid out to fit as many labels as possible on A4. Use plain A4 sticker paper or matching label sheets."
                : "Prints straight to a thermal label printer (TSPL or ZPL), one label per gap.";
        }
        FillGroups();
        Filter();
        // Fire-and-forget, so previews render after the list is shown. Saved labels need none
        // because their thumbnails come stored with them.
        if (!_saved) _ = FillThumbnailsAsync();
    }

    /// <summary>Render previews in small chunks, yielding between them, so the
    /// window opens instantly and pictures fill in rather than freezing it.</summary>
    bool _filling;
    void FillGroups()
    {
        // The group is remembered by key because the PickGroup objects are rebuilt, so the old
        // selected object won't be in the new list.
        var keep = (Groups.SelectedItem as PickGroup)?.Key;
        List<PickGroup> groups = new()
        {
            new PickGroup(GroupAll, _saved ? "All labels" : "All templates", _all.Count),
        };
        if (_saved)
        {
            // Saved mode lists each distinct category once, sorted by name, with counts that
            // ignore case.
            foreach (var c in _all.SelectMany(i => i.Groups).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(c => c))
                groups.Add(new PickGroup(c, c, _all.Count(i => i.Groups.Contains(c, StringComparer.OrdinalIgnoreCase))));
        }
        else
        {
            var recent = ReadList(RecentSetting);
            groups.Add(new PickGroup(GroupFav, "★ Favourites", _all.Count(i => i.Fav)));
            groups.Add(new PickGroup(GroupRecent, "Recently used", _all.Count(i => recent.Contains(i.Key))));
            foreach (var shop in BuiltInTemplates.ShopTypes)
                groups.Add(new PickGroup(shop, shop, _all.Count(i => i.Groups.Contains(shop))));
            groups.Add(new PickGroup(GroupOffers, "Offers & promotions", _all.Count(i => i.Groups.Contains(GroupOffers))));
            groups.Add(new PickGroup(GroupWeigh, "Weighed packs (scale)", _all.Count(i => i.Groups.Contains(GroupWeigh))));
            groups.Add(new PickGroup(GroupRound, "Round stickers", _all.Count(i => i.Groups.Contains(GroupRound))));
            groups.Add(new PickGroup(GroupSheets, "A4 & Letter sheet layouts", _all.Count(i => i.Groups.Contains(GroupSheets))));
        }
        // Swapping ItemsSource and the selection raises Groups_Changed. With _ready false, that
        // Filter call is skipped, and callers filter once afterwards.
        _ready = false;
        Groups.ItemsSource = groups;
        // Falls back to the first entry, the All group, when the remembered group no longer
        // exists, for example after deleting the last label in a category.
        Groups.SelectedItem = groups.FirstOrDefault(g => g.Key == keep) ?? groups[0];
        _ready = true;
    }

    async Task FillThumbnailsAsync()
    {
        // A second call while a pass is running returns at once. The running pass works from its
        // own snapshot but assigns each picture by key to whatever _all holds at that moment, so
        // items built by a later Load still receive it.
        if (_filling) return;
        _filling = true;
        try
        {
            // Visible items come first so that what the user sees fills in before the rest of
            // _all. Items met twice are skipped on the second visit because their Thumb is already
            // set.
            var todo = (List.ItemsSource as IEnumerable<PickItem>)?.ToList() ?? new List<PickItem>();
            foreach (var item in todo.Concat(_all).ToList())
            {
                // Stops once the window has been shown and then hidden or closed. Before the first
                // show IsLoaded is false, so the pass may start while the constructor is still
                // running.
                if (!IsVisible && IsLoaded) break;
                if (item.Thumb != null) continue;
                // Only built-in mode starts this pass, so Tag holds a Gallery here.
                var g = (BuiltInTemplates.Gallery)item.Tag;
                if (!_thumbs!.TryGetValue(g.Name, out var img))
                {
                    // Rendered from the unadapted design, so one cached picture serves both print
                    // targets.
                    img = Rasterizer.FromPng(Rasterizer.Thumbnail(g.Create(), 260));
                    _thumbs[g.Name] = img;
                }
                foreach (var x in _all.Where(x => x.Key == item.Key)) x.Thumb = img;
                // Refreshes the side panel when the item just rendered is selected, since the
                // panel may have shown no picture for it.
                if (List.SelectedItem == item) ShowDetails(item);
                // Yields at background priority so that input and layout run between previews.
                await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        finally { _filling = false; }
    }

    List<PickItem> _all = new();

    void Filter()
    {
        if (!_ready || List is null) return;
        string search = (SearchBox.Text ?? "").Trim().ToLowerInvariant();
        SearchHint.Visibility = search.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Each search word must appear in the item's search text, with × treated as x on both
        // sides, so "jar 4x6" needs both words.
        var words = search.Replace("×", "x").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string group = (Groups.SelectedItem as PickGroup)?.Key ?? GroupAll;
        var recent = ReadList(RecentSetting);
        // Math.Max guards against a SelectedIndex of -1.
        var size = SizeChoices[Math.Max(0, SizeFilter.SelectedIndex)];
        var view = _all.Where(i =>
            words.All(w => i.Search.Replace("×", "x").Contains(w)) &&
            (group == GroupAll || (group == GroupFav ? i.Fav : group == GroupRecent ? recent.Contains(i.Key) : i.Groups.Contains(group, StringComparer.OrdinalIgnoreCase))) &&
            (size.Max == 0 || i.WidthMm <= size.Max) && (size.Min == 0 || i.WidthMm > size.Min));
        // Recommended and Category use Order, except in the recent group, which follows the stored
        // recent list, newest first.
        view = (SortBox.SelectedItem as string ?? "") switch
        {
            "Name A–Z" => view.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase),
            "Smallest first" => view.OrderBy(i => i.WidthMm * i.HeightMm),
            "Largest first" => view.OrderByDescending(i => i.WidthMm * i.HeightMm),
            "Last changed" => view.OrderByDescending(i => i.Updated),
            _ => group == GroupRecent ? view.OrderBy(i => recent.IndexOf(i.Key)) : view.OrderBy(i => i.Order),
        };
        var list = view.ToList();
        var previous = List.SelectedItem as PickItem;
        List.ItemsSource = list;
        // Shows "12 of 80" while filtered, and "80 templates" or "80 labels" otherwise.
        CountText.Text = list.Count != _all.Count ? $"{list.Count} of {_all.Count}" : $"{list.Count} {(_saved ? "labels" : "templates")}";
        // Keeps the previous selection when it survives the filter; otherwise it selects the first
        // item, or nothing.
        List.SelectedItem = list.Contains(previous) ? previous : list.FirstOrDefault();
        // Built-in mode only: shows the no-match hint when filtering empties a non-empty list and
        // hides it otherwise.
        if (!_saved && list.Count == 0 && _all.Count > 0)
        {
            EmptyText.Text = "Nothing matches. Try fewer words, another shop type or Any size — or start a blank label below.";
            EmptyText.Visibility = Visibility.Visible;
        }
        else if (!_saved) EmptyText.Visibility = Visibility.Collapsed;
        // Called directly because reassigning the same SelectedItem raises no SelectionChanged.
        ShowDetails(List.SelectedItem as PickItem);
    }

    void ShowDetails(PickItem? item)
    {
        // Hidden rather than Collapsed, so the panel keeps its space and the list doesn't shift.
        DetailPanel.Visibility = item == null ? Visibility.Hidden : Visibility.Visible;
        DetailPro.Visibility = item?.Locked == true ? Visibility.Visible : Visibility.Collapsed;
        if (!_saved) OkButton.Content = item?.Locked == true ? "Unlock with Pro…" : "Use this design";
        if (item == null) return;
        DetailImage.Source = item.Thumb;
        // Resets the frame to 200 each time, because the A4 branch below raises it to 300.
        if (DetailImage.Parent is System.Windows.Controls.Border frame) frame.Height = 200;
        if (!_saved && Target == PrintTarget.A4Sheet && item.Tag is BuiltInTemplates.Gallery g)
        {
            // Sheet previews share the static cache under a separate key and are rendered only for
            // the selected item.
            var key = g.Name + "|sheet";
            if (!_thumbs!.TryGetValue(key, out var sheet))
            {
                try { sheet = Rasterizer.SheetThumbnail(g.Create().ForTarget(PrintTarget.A4Sheet), 520); }
                catch { sheet = item.Thumb; }
                _thumbs[key] = sheet;
            }
            DetailImage.Source = sheet;
            var border = DetailImage.Parent as System.Windows.Controls.Border;
            if (border is not null) border.Height = 300; // give the sheet room
        }
        DetailName.Text = item.Name;
        DetailSize.Text = item.Size;
        DetailDesc.Text = item.Desc;
        // Drops pseudo-groups such as round or sheets, leaving only shop types or the saved
        // category.
        var shops = item.Groups.Where(g => !g.StartsWith("*")).ToList();
        DetailShops.Text = string.Join("\n", shops);
        DetailShopsTitle.Text = _saved ? "CATEGORY" : "GOOD FOR";
        DetailShopsTitle.Visibility = DetailShops.Visibility = shops.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        DetailFields.Text = string.Join(", ", item.Fields);
        DetailFieldsTitle.Visibility = DetailFields.Visibility = item.Fields.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    void Search_Changed(object s, TextChangedEventArgs e) => Filter();
    void Filter_Changed(object s, SelectionChangedEventArgs e) => Filter();
    void Groups_Changed(object s, SelectionChangedEventArgs e) => Filter();
    void List_SelectionChanged(object s, SelectionChangedEventArgs e) => ShowDetails(List.SelectedItem as PickItem);
    void List_DoubleClick(object s, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is DependencyObject d && FindParent<ToggleButton>(d) is not null) return;   // a star, not the open button
        if (List.SelectedItem != null) Ok_Click(s, e);
    }

    void Fav_Click(object s, RoutedEventArgs e)
    {
        // The star's IsChecked binds two-way to Fav and toggles before Click is raised, so Fav
        // already holds the new state. The handler saves every favourite, refreshes the counts and
        // refilters only in the favourites group, where an unstarred item must disappear.
        if ((s as FrameworkElement)?.DataContext is not PickItem item) return;
        WriteList(FavSetting, _all.Where(i => i.Fav).Select(i => i.Key));
        var group = Groups.SelectedItem as PickGroup;
        FillGroups();
        if (group?.Key == GroupFav) Filter();
        List.SelectedItem = item;
    }

    void Ok_Click(object s, RoutedEventArgs e)
    {
        if (List.SelectedItem is not PickItem item) return;
        if (_saved)
            PickedId = (long)item.Tag;
        else
        {
            var g = (BuiltInTemplates.Gallery)item.Tag;
            // Locked templates ask for Pro first. If the user declines, the dialog stays open; if
            // the upgrade succeeds, Load rebuilds the list so the lock badges match the new
            // edition.
            if (!Edition.IsPro && !LiteRules.IsFreeTemplate(g.Name))
            {
                if (!Edition.RequirePro(this, $"\"{g.Name}\" is a Pro label"))
                    return;
                Load();
            }
            // A fresh copy adapted to the checked target; the free edition then has LiteRules
            // applied with the current time.
            PickedDocument = g.Create().ForTarget(Target);
            if (!Edition.IsPro) LiteRules.MakeLite(PickedDocument, DateTime.Now);
            var recent = ReadList(RecentSetting);
            // Moves the pick to the front and keeps twelve, so picking C from [A, B, C] stores [C,
            // A, B].
            recent.Remove(item.Key); recent.Insert(0, item.Key);
            WriteList(RecentSetting, recent.Take(12));
        }
        DialogResult = true;
    }

    void Blank_Click(object s, RoutedEventArgs e)
    {
        // Sizes are parsed from the user's current unit into millimetres and must lie within 5–300
        // mm wide and 5–500 mm high; the check stops at the first failure.
        if (!Units.TryParseToMm(CustomW.Text, out double w) || w < 5 || w > 300 ||
            !Units.TryParseToMm(CustomH.Text, out double h) || h < 5 || h > 500)
        {
            MessageBox.Show(this, $"Enter a width between {Units.WithUnit(5)} and {Units.WithUnit(300)} and a height between {Units.WithUnit(5)} and {Units.WithUnit(500)}.", "Blank label", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        PickedDocument = new LabelDocument { Name = "Untitled label", Stock = new LabelStock { WidthMm = w, HeightMm = h } }.ForTarget(Target);
        DialogResult = true;
    }

    void Delete_Click(object s, RoutedEventArgs e)
    {
        if (List.SelectedItem is not PickItem item) return;
        if (MessageBox.Show(this, $"Delete \"{item.Name}\" for good? Print history keeps its own copy.", "Delete label",
            MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        // Load afterwards rebuilds the list and group counts, and FillGroups keeps the category
        // selected if it still exists.
        AppServices.Db.DeleteTemplate((long)item.Tag);
        Load();
    }

    void Duplicate_Click(object s, RoutedEventArgs e)
    {
        if (List.SelectedItem is not PickItem item) return;
        // Loads the full design, since items carry only a summary; a missing row ends the action
        // quietly.
        var doc = AppServices.Db.LoadTemplate((long)item.Tag);
        if (doc is null) return;
        string? name = InputDialog.Ask(this, "Duplicate label", "Name for the copy", doc.Name + " copy");
        if (string.IsNullOrWhiteSpace(name)) return;
        // The edition check runs only after a name is given, so cancelling the name prompt never
        // reaches it.
        if (!Edition.CanSaveNewLabel(this)) return;    // a duplicate is a new saved label
        doc.Name = name;
        // Saved with no id and a thumbnail rendered at size 260, the same size used for built-in
        // previews; Load then shows the copy.
        AppServices.Db.SaveTemplate(null, doc, Rasterizer.Thumbnail(doc, 260));
        Load();
    }
}
