/*
 * Builds a modal editor for one product that works on a private copy and writes back only on a
 * successful save. The constructor copies the product into `_copy` and builds the window: a name
 * header, a footer with the save buttons and messages, a preview card on the right, and five tabs.
 * Every editor writes through `S` into the copy and then calls `Changed`. `Changed` refreshes the
 * unit price, the barcode and PLU checks and the warnings, and restarts a 250 ms timer that
 * redraws the preview. `Save` runs `Errors`; only when that returns null does it copy the fields
 * and extras back onto the original, store it and close with a true result.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Data;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Model;
using SelnoVex.Core.Weighing;

namespace SelnoVex.App.Dialogs;

/// <summary>
/// The product editor for a shop that is not packing thousands of products: the fields a trade
/// uses every day come first, a label preview sits beside them, and everything else is tucked
/// under tabs — including the weighing, traceability and other columns a product can carry but
/// that most never need.
/// </summary>
public sealed class ProductWindow : Window
{
    // ---- item ----
    private readonly Product _orig;
    /// <summary>
    /// Cancel closes without touching `_orig`, because every editor writes only here.
    /// </summary>
    private readonly Product _copy = new();  // edited in working memory; only copied back on save
    private readonly bool _isNew;
    private readonly List<Product> _others;  // every other product, for barcode / PLU checks and pick-lists
    // ---- chrome ----
    private readonly TextBlock _error;
    private readonly TextBlock _warn;
    private readonly TextBlock _unitPrice = new TextBlock { Margin = new Thickness(0, 2, 0, 8), FontWeight = FontWeights.SemiBold };
    private readonly TextBlock _barcodeCheck = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11, Margin = new Thickness(0, 2, 0, 6) };
    private readonly TextBlock _pluCheck = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11, Margin = new Thickness(0, 2, 0, 6) };
    /// <summary>
    /// Debounces the preview: each `Changed` restarts it, and the tick stops it before rendering,
    /// so one render follows 250 ms after the last edit.
    /// </summary>
    private readonly DispatcherTimer _timer;
    // ---- preview ----
    private readonly Image _preview;
    private readonly ComboBox _previewLabel;
    private readonly TextBlock _previewNote;
    // ---- fields ----
    private readonly Dictionary<string, TextBox> _boxes = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<CheckBox> _allergenBoxes = new();
    private bool _syncing;

    /// <summary>
    /// Returns true only when `ShowDialog` gave true, which only `Save` sets. `addAnother` is true
    /// only when that save came from "Save and add another".
    /// </summary>
    public static bool Edit(Window owner, Product p, bool isNew, out bool addAnother)
    {
        var win = new ProductWindow(owner, p, isNew);
        var ok = win.ShowDialog() == true;
        addAnother = ok && win._addAnother;
        return ok;
    }

    private ProductWindow(Window owner, Product p, bool isNew)
    {
        _orig = p;
        _isNew = isNew;
        // The working copy is filled by a round trip through `ToRow` and `SetField`, then the
        // extra columns are copied key by key, so the editors never write into `p` itself.
        foreach (var kv in p.ToRow()) _copy.SetField(kv.Key, kv.Value);
        foreach (var kv in p.Extra) _copy.Extra[kv.Key] = kv.Value;
        // With `isNew`, the `|| isNew` keeps every product. When editing, the product's own Id is
        // dropped so its own barcode and PLU are not reported as duplicates of themselves.
        _others = AppServices.Db.ListProducts().Where(x => x.Id != p.Id || isNew).ToList();

        Title = isNew ? "Add product" : "Edit product — " + p.Name;
        Owner = owner;
        Style = (Style)Application.Current.FindResource("AppWindow");
        Width = 1180;
        Height = 780;
        MinWidth = 760;
        MinHeight = 520;
        WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        ShowInTaskbar = false;
        ScreenFit.Fit(this, 0.95);

        var root = new DockPanel { Margin = new Thickness(18) };

        // ---- header: the name, big ----
        var head = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        // `Box` registers this in `_boxes` and binds it to "name"; the `Loaded` handler later
        // focuses it.
        var nameBox = Box("name");
        nameBox.FontSize = 20;
        nameBox.FontWeight = FontWeights.SemiBold;
        nameBox.Padding = new Thickness(8, 6, 8, 6);
        head.Children.Add(Labelled("Product name *", nameBox, "As it should print on the label, e.g. Basmati Rice 1kg."));
        DockPanel.SetDock(head, Dock.Top);
        root.Children.Add(head);

        // ---- footer ----
        var foot = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 90, Margin = new Thickness(8, 0, 0, 0) };
        var end = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
        // The second save button exists only for new products; it calls `Save(true)`, which
        // records that choice in `_addAnother` for `Edit` to return.
        if (isNew)
        {
            var another = new Button { Content = "Save and add another", MinWidth = 150, Margin = new Thickness(8, 0, 0, 0),
                ToolTip = "Save, then start a new product with the same category and supplier" };
            another.Click += (_, _) => Save(true);
            end.Children.Add(another);
        }
        end.Children.Add(cancel);
        // `IsDefault` lets Enter press Save, and the Cancel button's `IsCancel` lets Escape close
        // the dialog with no result.
        var save = new Button { Content = "Save", IsDefault = true, Style = (Style)Application.Current.FindResource("Primary"), MinWidth = 100, Margin = new Thickness(8, 0, 0, 0) };
        save.Click += (_, _) => Save(false);
        end.Children.Add(save);
        DockPanel.SetDock(end, Dock.Right);
        foot.Children.Add(end);

        // `_error` is set only by a failed `Save` and cleared by each `Changed`; `_warn` shows the
        // joined `Warnings`, and its brush is reused for the duplicate-barcode text.
        _error = new TextBlock { Foreground = Br("Danger"), TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.SemiBold };
        _warn = new TextBlock { Foreground = new SolidColorBrush(Color.FromRgb(178, 106, 0)), TextWrapping = TextWrapping.Wrap };
        foot.Children.Add(new StackPanel { Children = { _error, _warn }, VerticalAlignment = VerticalAlignment.Center });
        DockPanel.SetDock(foot, Dock.Bottom);
        root.Children.Add(foot);

        // ---- preview on the right ----
        _preview = new Image { Stretch = Stretch.Uniform, SnapsToDevicePixels = true };
        _previewLabel = new ComboBox { Margin = new Thickness(0, 4, 0, 8) };
        _previewNote = new TextBlock { Foreground = Br("Muted"), FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        // The preview card is docked right before the tabs are added, so the tab control, as the
        // dock panel's last child, takes the remaining space.
        root.Children.Add(PreviewPanel());

        // ---- tabs ----
        var tabs = new TabControl { Padding = new Thickness(14) };
        tabs.Items.Add(new TabItem { Header = "Product & codes", Content = Scroll(ProductTab()) });
        tabs.Items.Add(new TabItem { Header = "Price & offer", Content = Scroll(PriceTab()) });
        tabs.Items.Add(new TabItem { Header = "Weighing", Content = Scroll(WeighTab()) });
        tabs.Items.Add(new TabItem { Header = "Food & allergens", Content = Scroll(FoodTab()) });
        tabs.Items.Add(new TabItem { Header = "Other columns", Content = Scroll(OtherTab()) });
        root.Children.Add(tabs);

        // `Changed` returns early until the window is loaded, so nothing starts this timer before
        // it is assigned here.
        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        _timer.Tick += (_, _) => { _timer.Stop(); RenderPreview(); };
        Content = root;

        // `Changed` does nothing before loading, so it runs here once to show the checks and
        // warnings at opening. The direct `RenderPreview` draws the label at once instead of
        // waiting for the timer that `Changed` starts.
        Loaded += (_, _) =>
        {
            nameBox.Focus();
            nameBox.SelectAll();
            Changed();
            RenderPreview();
        };
        PreviewKeyDown += (_, e) =>
        {
            // `PreviewKeyDown` tunnels from the window down, so Ctrl+S saves even while a text box
            // has focus. Ctrl must be the only modifier held.
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control) { Save(false); e.Handled = true; }
        };
    }

    // ================= plumbing =================

    private static Style St(string key) => (Style)Application.Current.FindResource(key);
    /// <summary>
    /// Both helpers cast an application resource found by key.
    /// </summary>
    private static Brush Br(string key) => (Brush)Application.Current.FindResource(key);

    /// <summary>The live value of one field — from the product's own data.</summary>
    private string G(string key) =>
        _copy.ToRow().TryGetValue(key, out var v) ? v ?? "" : "";

    /// <summary>Write a field, routing it to its proper place on the product.</summary>
    private void S(string key, string value)
    {
        // Known product fields, matched without regard to case, go through `SetField`; any other
        // key is stored as an extra column under the key as given. A null value is stored as "".
        if (Product.StandardFields.Contains(key, StringComparer.OrdinalIgnoreCase))
            _copy.SetField(key, value ?? "");
        else
            _copy.Extra[key] = value ?? "";
    }

    /// <summary>
    /// Wraps a tab's content so long tabs scroll vertically; the right padding keeps the scroll bar
    /// off the editors.
    /// </summary>
    private static ScrollViewer Scroll(UIElement content) =>
        new ScrollViewer { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(0, 0, 8, 0) };

    /// <summary>
    /// Section headings are shown in upper case in the hint style.
    /// </summary>
    private static TextBlock Heading(string text) => new TextBlock
    {
        Text = text.ToUpperInvariant(), Style = St("Hint"),
        FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 6),
    };

    /// <summary>
    /// The help line is added only when help text is given. The returned stack carries a 10-pixel
    /// bottom margin, which the barcode and PLU fields reset to zero.
    /// </summary>
    private static FrameworkElement Labelled(string label, FrameworkElement editor, string help = null)
    {
        var stack = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
        stack.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 3) });
        stack.Children.Add(editor);
        if (!string.IsNullOrEmpty(help))
            stack.Children.Add(new TextBlock { Text = help, Style = St("Hint"), FontSize = 11, Margin = new Thickness(0, 2, 0, 0) });
        return stack;
    }

    /// <summary>Two (or three) editors side by side, sharing the width.</summary>
    private static Grid Row(params FrameworkElement[] items)
    {
        // Each editor gets a star column, with a fixed 12-pixel gap column between neighbours, and
        // editor `i` goes in column `2i`. For three editors the grid has columns star, 12, star,
        // 12, star, with the editors in columns 0, 2 and 4.
        var g = new Grid();
        for (int i = 0; i < items.Length; i++)
        {
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            if (i < items.Length - 1) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            Grid.SetColumn(items[i], i * 2);
            g.Children.Add(items[i]);
        }
        return g;
    }

    /// <summary>A text box bound to one field — every change updates the product and the preview.</summary>
    private TextBox Box(string key, bool multi = false, double height = 80)
    {
        // The text is set before the `TextChanged` handler is attached, so filling the box does
        // not write back or call `Changed`.
        var tb = new TextBox { Text = G(key) };
        if (multi)
        {
            tb.AcceptsReturn = true;
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Height = height;
            tb.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            tb.VerticalContentAlignment = VerticalAlignment.Top;
        }
        tb.TextChanged += (_, _) =>
        {
            if (_syncing) return;
            S(key, tb.Text);
            Changed();
        };
        // The last box built for a key wins here. `SyncAllergenText` finds the allergens box
        // through this map, and `FillOther` replaces the entries for extra columns when it
        // rebuilds them.
        _boxes[key] = tb;
        return tb;
    }

    private FrameworkElement Field(string label, string key, string help = null, bool multi = false, double height = 80) =>
        Labelled(label, Box(key, multi, height), help);

    /// <summary>A drop-down of fixed choices. A value already in the data that is not on the list stays possible.</summary>
    private ComboBox Choice(string key, params (string Value, string Label)[] options)
    {
        // Matching is case-insensitive. A stored non-blank value that is not an option is appended
        // with itself as its label, so opening and saving keeps it; for example a `date_type` of
        // "frozen" appears and stays selected. A blank value that matches no option shows the
        // first option. The field stays blank until the user picks, because the handler is
        // attached after the first selection.
        var box = new ComboBox { DisplayMemberPath = nameof(KeyValueItem.Label), SelectedValuePath = nameof(KeyValueItem.Value) };
        var items = options.Select(o => new KeyValueItem(o.Value, o.Label)).ToList();
        var current = G(key);
        if (!string.IsNullOrWhiteSpace(current) && items.All(i => !string.Equals(i.Value, current, StringComparison.OrdinalIgnoreCase)))
            items.Add(new KeyValueItem(current, current));
        box.ItemsSource = items;
        box.SelectedItem = items.FirstOrDefault(i => string.Equals(i.Value, current, StringComparison.OrdinalIgnoreCase)) ?? items[0];
        box.SelectionChanged += (_, _) =>
        {
            if (box.SelectedItem is KeyValueItem kv) { S(key, kv.Value); Changed(); }
        };
        return box;
    }

    /// <summary>An editable combo that remembers the values already used in the products — pick or type, both.</summary>
    private ComboBox Editable(string key, IEnumerable<string> suggestions)
    {
        // Suggestions drop blanks, lose case-insensitive duplicates and are sorted.
        var box = new ComboBox { IsEditable = true, IsTextSearchEnabled = true,
            ItemsSource = suggestions.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(s => s).ToList() };
        box.Text = G(key);
        // The inner text box's `TextChanged` bubbles up to the combo, so both typing and picking
        // write the field on every change. The text is set before this handler exists.
        box.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler((_, _) => { S(key, box.Text); Changed(); }));
        return box;
    }

    /// <summary>The category picker, with a way to add or tidy categories without leaving the window.</summary>
    private FrameworkElement CategoryPicker()
    {
        // Suggestions combine the stored category names with the categories other products already
        // use.
        var combo = Editable("category", AppServices.Db.CategoryNames().Concat(_others.Select(o => o.Category)));
        var manage = new Button
        {
            Content = "…", Width = 32, Margin = new Thickness(6, 0, 0, 0),
            ToolTip = "Add, rename or delete categories",
        };
        manage.Click += (_, _) =>
        {
            if (!CategoriesWindow.Manage(this)) return;              // nothing changed: no need to touch the pick-list
            var typed = combo.Text;                                  // what is in the product may not be saved yet
            // After managing categories, the list holds only the stored names, without the ones
            // used only by other products.
            combo.ItemsSource = AppServices.Db.CategoryNames();
            combo.Text = typed;                                      // the combo's text resets when its items are replaced
        };
        var dock = new DockPanel();
        DockPanel.SetDock(manage, Dock.Right);
        dock.Children.Add(manage);
        dock.Children.Add(combo);
        return dock;
    }

    // ================= the tabs =================

    private UIElement ProductTab()
    {
        // Builds the descriptive fields first, then the barcode and PLU boxes, each with its live
        // check line beneath it.
        var stack = new StackPanel();
        stack.Children.Add(Heading("Product"));

        stack.Children.Add(Row(
            Field("Size / weight shown on the label", "size", "e.g. 415g, 330ml, Pack of 6"),
            Labelled("Category", CategoryPicker(), "Pick one or type a new one; … manages the list")));

        stack.Children.Add(Row(
            Labelled("Supplier / brand", Editable("supplier", _others.Select(o => o.Supplier))),
            Field("SKU / product code", "sku")));

        stack.Children.Add(Field("Description", "description", multi: true, height: 60));

        stack.Children.Add(Heading("Codes"));

        // Barcode with the check digit shown, and a helper that mints one if you need to.
        var barcode = Box("barcode");
        var makeBarcode = new Button { Content = "Make in-store barcode", Margin = new Thickness(8, 0, 0, 0),
            ToolTip = "For products without a maker's barcode: a new EAN-13 starting 20, unique in your list" };
        makeBarcode.Click += (_, _) =>
        {
            // An existing barcode is replaced only after the user answers Yes; an empty box is
            // filled without asking.
            if (!string.IsNullOrWhiteSpace(barcode.Text) &&
                MessageBox.Show(this, "Replace the barcode with a new in-store code?", "Barcode",
                    MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            // The current text is added to the other products' codes, so the new code differs from
            // the one it replaces. Setting `Text` fires the box's handler, which stores the code
            // and reruns the checks.
            barcode.Text = ProductCodes.NextInStoreBarcode(_others.Select(o => o.Barcode).Append(barcode.Text));
        };
        var barcodeLine = new DockPanel();
        DockPanel.SetDock(makeBarcode, Dock.Right);
        barcodeLine.Children.Add(makeBarcode);
        barcodeLine.Children.Add(barcode);
        var barcodeField = new StackPanel
        {
            Children = { Labelled("Barcode (EAN / UPC)", barcodeLine), _barcodeCheck },
        };
        ((StackPanel)barcodeField.Children[0]).Margin = new Thickness(0);

        var plu = Box("plu");
        var nextPlu = new Button { Content = "Next free", Margin = new Thickness(8, 0, 0, 0),
            ToolTip = "The next PLU number not used by another product" };
        // Other products' PLUs are read through `WeighProduct`. The result goes into the box,
        // which stores it and reruns the PLU check.
        nextPlu.Click += (_, _) => plu.Text = ProductCodes.NextPlu(_others.Select(o => new WeighProduct(o).Plu), 4);
        var pluLine = new DockPanel();
        DockPanel.SetDock(nextPlu, Dock.Right);
        pluLine.Children.Add(nextPlu);
        pluLine.Children.Add(plu);
        var pluField = new StackPanel { Children = { Labelled("PLU / scale and till item code", pluLine), _pluCheck } };
        ((StackPanel)pluField.Children[0]).Margin = new Thickness(0);

        stack.Children.Add(Row(barcodeField, pluField));

        // Stored as text like the other codes; no check here looks at this field.
        stack.Children.Add(Field("GTIN for cases (GS1-128)", "gtin",
            "14 digits; starts with 9 for variable-weight trade items. Leave blank if you do not label cases."));
        return stack;
    }

    /// <summary>
    /// Builds the shelf price fields, the live unit price line and the timed offer used on Weigh
    /// &amp; Pack.
    /// </summary>
    private UIElement PriceTab()
    {
        var stack = new StackPanel();
        stack.Children.Add(Heading("Price"));

        stack.Children.Add(Row(
            Field("Price", "price", "Per item or pack, e.g. 1.40. Weighed products use price per kg (Weighing tab)."),
            Field("Was price", "was_price", "Shows struck through on offer labels; blank = no was price")));
        stack.Children.Add(Row(
            Field("Quantity for unit price", "unit_qty", "e.g. 415 for a 415 g can"),
            Labelled("Unit", Editable("unit", new[] { "g", "kg", "ml", "l", "cl", "each", "m" }), "g, kg, ml, l, each…")));
        // `Changed` fills this from the price, quantity and unit.
        stack.Children.Add(_unitPrice);

        stack.Children.Add(Field("Offer text for shelf labels", "offer",
            "e.g. 2 for £3 · Any 3 for £5 — prints with {offer}", false));

        // ---- the offer the Weigh & Pack screen runs on its own ----
        stack.Children.Add(Heading("Offer on Weigh & Pack (runs by itself)"));
        // The first value of each pair is what `promo_type` stores, and "" means no offer.
        // `Errors` refuses a positive offer value while this stays "".
        stack.Children.Add(Row(
            Labelled("Offer type", Choice("promo_type",
                ("", "No offer"),
                ("percent", "Percent off"),
                ("price_per_kg", "New price per kg"),
                ("amount_off_kg", "Amount off per kg"),
                ("fixed_price", "New pack price"),
                ("amount_off", "Amount off the pack"))),
            Field("Offer value", "promo_value", "20 = 20% off, or a price such as 9.99")));
        stack.Children.Add(Row(
            DateField("From", "promo_from", "Blank = from now"),
            DateField("Until", "promo_to", "Blank = no end date")));

        stack.Children.Add(new TextBlock { Text = "Only on these days (none ticked = every day)", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
        var days = new WrapPanel { Margin = new Thickness(0, 0, 0, 10) };
        var dayBoxes = new List<CheckBox>();
        // Stored days are split on commas, semicolons and spaces, tokens shorter than three
        // characters are dropped, and the first three letters are kept, case-insensitive. For
        // example, "monday; Sat" ticks Mon and Sat.
        var chosen = G("promo_days").Split(new[] { ',', ';', ' ' }).Select(d => d.Trim()).Where(d => d.Length >= 3).Select(d => d[..3]).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var day in new[] { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" })
        {
            var cb = new CheckBox { Content = day, IsChecked = chosen.Contains(day), Margin = new Thickness(0, 0, 14, 0) };
            // `Click` is used rather than `Checked`, so setting the starting ticks writes nothing.
            // A click rewrites the field from all seven boxes in week order, such as "Mon,Sat",
            // which drops any other stored tokens.
            cb.Click += (_, _) =>
            {
                S("promo_days", string.Join(",", dayBoxes.Where(x => x.IsChecked == true).Select(x => (string)x.Content)));
                Changed();
            };
            dayBoxes.Add(cb);
            days.Children.Add(cb);
        }
        stack.Children.Add(days);
        stack.Children.Add(Field("Offer wording on the label", "promo_text", "e.g. Weekend offer — blank = Special offer"));
        return stack;
    }

    /// <summary>
    /// Stored dates are read with British culture, so day comes before month, and are written back
    /// as dd/MM/yyyy with the invariant culture, so a date survives the round trip. A cleared
    /// picker stores "".
    /// </summary>
    private FrameworkElement DateField(string label, string key, string help)
    {
        var picker = new DatePicker { SelectedDateFormat = DatePickerFormat.Short };
        if (DateTime.TryParse(G(key), CultureInfo.GetCultureInfo("en-GB"), DateTimeStyles.None, out var d))
            picker.SelectedDate = d;
        picker.SelectedDateChanged += (_, _) =>
        {
            S(key, picker.SelectedDate?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "");
            Changed();
        };
        return Labelled(label, picker, help);
    }

    private UIElement WeighTab()
    {
        var stack = new StackPanel();
        stack.Children.Add(Heading("Sold by"));

        // What kind of product this is — and what the other boxes on this screen mean.
        var sale = G("sale_type").Trim().ToLowerInvariant();
        var w = new WeighProduct(_copy);
        var mode = string.IsNullOrEmpty(sale)
            ? (w.PricePerKg != null ? "weighed" : w.TargetG != null ? "fixed" : "")
            : (w.SaleType == SaleType.FixedWeight ? "fixed" : w.SaleType == SaleType.Count ? "count" : w.SaleType == SaleType.Each ? "each" : "weighed");

        var group = new[] { ("", "Not set up for the scale", "A normal product: printed from the print station with its own price."),
            ("weighed", "Random weight — priced per kg", "Meat, cheese, pick and mix: price = weight × price per kg."),
            ("fixed", "Fixed-weight pack", "e.g. 250 g nuts: checked against the pack weight, ℮ on the label, price from the Price tab."),
            ("count", "Counted by weight", "e.g. samosas: pieces = weight ÷ weight of one piece; price per piece from the Price tab."),
            ("each", "Each — not weighed", "Sold on Weigh & Pack by the item, without weighing.") };
        var options = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
        foreach (var (value, title, help) in group)
        {
            // `IsChecked` is set before the `Checked` handler is attached, so the starting tick
            // writes nothing.
            var rb = new RadioButton
            {
                GroupName = "soldby", IsChecked = value == mode, Margin = new Thickness(0, 0, 0, 6), Tag = value,
                Content = new StackPanel
                {
                    Children =
                    {
                        new TextBlock { Text = title, FontWeight = FontWeights.SemiBold },
                        new TextBlock { Text = help, Style = St("Hint"), FontSize = 11 },
                    },
                },
            };
            // `Checked` fires only for the button becoming checked. It stores its `Tag`, shows the
            // matching panels and reruns the checks.
            rb.Checked += (_, _) => { S("sale_type", (string)rb.Tag); ShowSaleType((string)rb.Tag); Changed(); };
            options.Children.Add(rb);
        }
        stack.Children.Add(options);

        // The panel fields are assigned here; `ShowSaleType` returns early while they are null.
        _weighedPanel = new StackPanel();
        _weighedPanel.Children.Add(Row(
            Field("Price per kg", "price_per_kg", "e.g. 14.99"),
            Field("Container tare (g)", "tare_g", "Taken off automatically, e.g. 12 for a tub")));
        _fixedPanel = new StackPanel();
        _fixedPanel.Children.Add(Row(
            Field("Pack weight (g)", "target_g", "The declared quantity, e.g. 250. Underweight packs are refused."),
            Field("Upper limit (g) — optional", "max_g", "Warns when a pack gives too much away")));
        _countPanel = new StackPanel();
        // The empty `Border` fills the second column, so the single field takes half the width
        // like the other rows.
        _countPanel.Children.Add(Row(Field("Weight of one piece (g)", "piece_g", "e.g. 51 for samosas"), new Border()));
        stack.Children.Add(_weighedPanel);
        stack.Children.Add(_fixedPanel);
        stack.Children.Add(_countPanel);

        stack.Children.Add(Heading("Dates and label"));
        stack.Children.Add(Row(
            Field("Shelf life (days)", "shelf_life_days", "Date on the label = packed date + this"),
            Labelled("Date type", Choice("date_type", ("use by", "Use by"), ("best before", "Best before"), ("none", "No date")))));

        // The template choice stores the template name; "" leaves the station's default.
        var templates = AppServices.Db.ListTemplates().Select(t => t.Name).ToList();
        stack.Children.Add(Row(
            Labelled("Label for Weigh & Pack", Choice("template", new[] { ("", "The station's default label") }.Concat(templates.Select(t => (t, t))).ToArray())),
            Labelled("Price on the label", Choice("price_mode", ("", "Follow the station switch"), ("on", "Always show the price"), ("off", "Never — weight only")))));

        stack.Children.Add(Row(
            Field("Batch prefix", "batch_prefix", "Blank = the station's automatic batch code"),
            Field("Case quantity", "case_qty", "Packs per case, for case labels")));

        ShowSaleType(mode);
        return stack;
    }

    /// <summary>
    /// The weighed panel, holding price per kg and tare, shows for weighed, fixed and count. The
    /// fixed panel shows only for fixed and the count panel only for count, so each and "" hide all
    /// three.
    /// </summary>
    private void ShowSaleType(string v)
    {
        if (_weighedPanel == null) return;
        _weighedPanel.Visibility = v is "weighed" or "fixed" or "count" ? Visibility.Visible : Visibility.Collapsed;
        _fixedPanel.Visibility = v == "fixed" ? Visibility.Visible : Visibility.Collapsed;
        _countPanel.Visibility = v == "count" ? Visibility.Visible : Visibility.Collapsed;
        // The price-per-kg field is made `Hidden` rather than collapsed, so the tare field stays
        // in its column. For a fixed pack, tare shows beside an empty gap, above the pack weight
        // row.
        if (_weighedPanel.Children[0] is Grid g && g.Children.Count > 0)     // per kg only applies to weighed goods
            g.Children[0].Visibility = v == "weighed" ? Visibility.Visible : Visibility.Hidden;
    }

    private UIElement FoodTab()
    {
        var stack = new StackPanel();
        stack.Children.Add(Heading("Ingredients"));
        var ingr = Box("ingredients", multi: true, height: 110);
        stack.Children.Add(Labelled("Ingredients", ingr, "Allergens in **double stars** print in bold. Use the buttons to find and bold them for you."));

        var row = new WrapPanel { Margin = new Thickness(0, -4, 0, 10) };
        var find = new Button { Content = "Find allergens in ingredients", Margin = new Thickness(0, 0, 8, 0) };
        find.Click += (_, _) =>
        {
            // Detection only ticks boxes and never unticks them. The allergens text is then
            // rebuilt from all ticks, replacing anything typed into it.
            var found = Allergens.Detect(ingr.Text);
            foreach (var box in _allergenBoxes)
                if (found.Contains((string)box.Tag)) box.IsChecked = true;
            SyncAllergenText();
            MainWindow.Toast(found.Count == 0 ? "No allergen words found — check the list by hand" : "Ticked: " + string.Join(", ", found));
        };
        var bold = new Button { Content = "Bold the ticked allergens" };
        // The result replaces the ingredients text, so the box's handler stores it and reruns the
        // checks.
        bold.Click += (_, _) => ingr.Text = Allergens.Bold(ingr.Text, _allergenBoxes.Where(c => c.IsChecked == true).Select(c => (string)c.Tag));
        row.Children.Add(find);
        row.Children.Add(bold);
        stack.Children.Add(row);

        stack.Children.Add(Heading("Contains (the 14 allergens)"));
        var grid = new UniformGrid { Columns = 3, Margin = new Thickness(0, 0, 0, 8) };
        // The starting ticks come from the stored allergens text. Each checkbox's `Tag` holds the
        // allergen name that detection, bolding and syncing compare against.
        var ticked = Allergens.FromText(G("allergens"));
        foreach (var a in Allergens.All)
        {
            var cb = new CheckBox { Content = a.Name, Tag = a.Name, IsChecked = ticked.Contains(a.Name),
                Margin = new Thickness(0, 0, 8, 6) };
            // Each tick rebuilds the allergens text from all ticks, overwriting text typed into
            // that box.
            cb.Click += (_, _) => SyncAllergenText();
            _allergenBoxes.Add(cb);
            grid.Children.Add(cb);
        }
        stack.Children.Add(grid);
        stack.Children.Add(Field("Allergens text on the label", "allergens",
            "Filled in from the ticks; you can also type, e.g. May contain nuts.", multi: true, height: 44));

        stack.Children.Add(Heading("Diet, origin and storage"));
        // "" shows "Not set", so an unset flag stays blank rather than being saved as "no".
        var tri = new[] { ("", "Not set"), ("yes", "Yes"), ("no", "No") };
        stack.Children.Add(Row(
            Labelled("Halal", Choice("halal", tri)),
            Labelled("Vegetarian", Choice("vegetarian", tri)),
            Labelled("Vegan", Choice("vegan", tri)),
            Labelled("Contains gelatine", Choice("gelatine", tri))));
        stack.Children.Add(Row(
            Field("Origin", "origin", "e.g. Origin: UK"),
            Field("Storage", "storage", "e.g. Keep refrigerated below 5°C")));

        stack.Children.Add(Heading("Traceability (meat)"));
        // Each record's stored value is the text "Id · Name", and its label is the record's
        // `ToString()`.
        var records = AppServices.Db.ListTraceRecords(true);
        stack.Children.Add(Row(
            Labelled("Traceability record", Choice("trace_id", new[] { ("", "None") }.Concat(records.Select(r => ($"{r.Id} · {r.Name}", r.ToString()))).ToArray()),
                "Set records up in Settings → Traceability"),
            Field("Traceability text", "traceability", "Free text, e.g. a reference number")));
        return stack;
    }

    private void SyncAllergenText()
    {
        // Writing the box's text fires its handler, which is how ticks reach the product and
        // trigger `Changed`. The method does nothing when no allergens box was registered.
        if (!_boxes.TryGetValue("allergens", out var box)) return;
        box.Text = Allergens.ToText(_allergenBoxes.Where(c => c.IsChecked == true).Select(c => (string)c.Tag));
    }

    /// <summary>
    /// Lists the extra columns as text boxes and lets the user add a new, empty one.
    /// </summary>
    private UIElement OtherTab()
    {
        var stack = new StackPanel();
        stack.Children.Add(new TextBlock
        {
            Text = "Extra columns from your imports or EPOS. Each one can go on a label as {column name}.",
            Style = St("Hint"), Margin = new Thickness(0, 0, 0, 10),
        });
        _otherColumns = new StackPanel();
        stack.Children.Add(_otherColumns);
        var add = new Button { Content = "Add a column…", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 6, 0, 0) };
        add.Click += (_, _) =>
        {
            var name = InputDialog.Ask(this, "Add a column", "Column name (letters, numbers and _ only)", "");
            if (string.IsNullOrWhiteSpace(name)) return;
            // The name is trimmed and lower-cased, spaces become underscores, and every other
            // character that is not a letter, digit or underscore is removed. For example, "Best
            // Shop Code!" becomes "best_shop_code".
            name = new string(name.Trim().ToLowerInvariant().Replace(' ', '_').Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            // A name that is empty after cleaning, or that clashes with a product field, a
            // weighing field or an existing extra column, is turned away.
            if (name.Length == 0 || Product.StandardFields.Contains(name) || WeighProduct.Fields.Contains(name) || _copy.Extra.ContainsKey(name))
                { MainWindow.Toast("That column already exists"); return; }
            // The column exists only in the working copy until `Save` copies the extras back.
            _copy.Extra[name] = "";
            FillOther();
        };
        stack.Children.Add(add);
        FillOther();
        return stack;
    }

    private StackPanel _otherColumns;

    private void FillOther()
    {
        // Rebuilds the list from scratch, showing extra keys that are neither weighing fields nor
        // standard fields, in name order. Each gets a bound box whose hint shows its placeholder,
        // for example "{origin}".
        _otherColumns.Children.Clear();
        var weighKeys = new HashSet<string>(WeighProduct.Fields, StringComparer.OrdinalIgnoreCase);
        var other = _copy.Extra.Keys.Where(k => !weighKeys.Contains(k) && !Product.StandardFields.Contains(k, StringComparer.OrdinalIgnoreCase))
                                    .OrderBy(k => k).ToList();
        if (other.Count == 0)
            _otherColumns.Children.Add(new TextBlock { Text = "No other columns.", Style = St("Hint") });
        foreach (var key in other)
            _otherColumns.Children.Add(Field(key, key, "{" + key + "}"));
    }

    // ================= the label preview =================

    private UIElement PreviewPanel()
    {
        // A fixed-width card docked to the right of the tabs.
        var card = new Border
        {
            Style = St("Card"), Padding = new Thickness(14), Width = 340,
            Margin = new Thickness(14, 0, 0, 0),
        };
        DockPanel.SetDock(card, Dock.Right);

        var stack = new StackPanel();
        stack.Children.Add(new TextBlock { Text = "PREVIEW ON A LABEL", Style = St("Hint"), FontWeight = FontWeights.SemiBold });
        var labels = AppServices.Db.ListTemplates();
        _previewLabel.ItemsSource = labels;
        _previewLabel.DisplayMemberPath = nameof(TemplateInfo.Name);
        var wanted = new WeighProduct(_copy).Template;
        var last = AppServices.Db.GetSetting("product_preview_label", "");
        // The label named in the product's template field comes first, then the last preview label
        // stored in the settings by Id, then the first label. This is set before the handler is
        // attached, so opening does not overwrite the stored choice.
        _previewLabel.SelectedItem = labels.FirstOrDefault(t => t.Name == wanted)
            ?? labels.FirstOrDefault(t => t.Id.ToString() == last) ?? labels.FirstOrDefault();
        _previewLabel.SelectionChanged += (_, _) =>
        {
            // The chosen label is remembered by Id and drawn at once, without waiting for the
            // timer.
            if (_previewLabel.SelectedItem is TemplateInfo t) AppServices.Db.SetSetting("product_preview_label", t.Id.ToString());
            RenderPreview();
        };
        stack.Children.Add(_previewLabel);
        stack.Children.Add(new Border
        {
            Background = Br("RowAlt"), CornerRadius = new CornerRadius(6), Padding = new Thickness(10), Height = 300,
            Child = _preview,
        });
        stack.Children.Add(_previewNote);
        // When no labels exist, this note explains the empty preview, and `RenderPreview` clears
        // the image.
        if (labels.Count == 0)
            _previewNote.Text = "Save a label in the Designer to see the product on it here.";
        card.Child = stack;
        return card;
    }

    private void RenderPreview()
    {
        // Without a selected label the image is cleared. If the template cannot be loaded, the
        // previous image and note stay as they were.
        if (_previewLabel.SelectedItem is not TemplateInfo ti) { _preview.Source = null; return; }
        try
        {
            var doc = AppServices.Db.LoadTemplate(ti.Id);
            if (doc == null) return;
            var row = _copy.ToRow();
            _preview.Source = Rasterizer.RenderSmooth(doc, row, 1, 150);

            // Fields that come from weighing or packing are never reported as empty, because they
            // have no value until Weigh & Pack.
            var weighFields = new HashSet<string>(PackCalculator.LabelFields.Concat(WeighProduct.Fields), StringComparer.OrdinalIgnoreCase);
            // Placeholders are gathered from text and barcode elements only, deduplicated without
            // regard to case, and the self-filling fields are removed.
            var used = doc.Elements.SelectMany(e => FieldEngine.ReferencedFields(e is TextElement t ? t.Text
                : e is BarcodeElement b ? b.Data : ""))
                .Distinct(StringComparer.OrdinalIgnoreCase).Where(f => !ComputedFields.Contains(f)).ToList();   // clock and serial columns fill themselves in
            // For example, a label using {name}, {price} and {today} with a blank price gives
            // "Empty on this label: price", while {today} is never counted.
            var empty = used.Where(f => !weighFields.Contains(f) && (!row.TryGetValue(f, out var v) || string.IsNullOrWhiteSpace(v))).ToList();
            var leftToWeigh = used.Where(f => PackCalculator.LabelFields.Contains(f, StringComparer.OrdinalIgnoreCase)).ToList();
            var notes = new List<string>();
            if (empty.Count > 0) notes.Add("Empty on this label: " + string.Join(", ", empty));
            if (leftToWeigh.Count > 0) notes.Add("Filled in on Weigh & Pack: " + string.Join(", ", leftToWeigh));
            // Any exception while loading or drawing shows its message in the note instead of
            // reaching the dialog.
            _previewNote.Text = notes.Count == 0 ? "Everything this label uses is filled in." : string.Join("\n", notes);
        }
        catch (Exception ex) { _previewNote.Text = "Cannot draw this label: " + ex.Message; }
    }

    // ================= validation =================

    private StackPanel _weighedPanel, _fixedPanel, _countPanel;

    private void Changed()
    {
        // Returns before loading; the `Loaded` handler makes the first real call.
        if (!IsLoaded) return;
        var unit = ProductCodes.UnitPrice(G("price"), G("unit_qty"), G("unit"), FieldContext.DefaultCurrency);
        _unitPrice.Text = !string.IsNullOrEmpty(unit) ? "Unit price: " + unit : "";

        // A format problem takes precedence over a duplicate. The duplicate test compares the
        // trimmed code exactly with each other product's barcode. A blank barcode clears the line.
        var barcodeProblem = ProductCodes.CheckBarcode(G("barcode"));
        var dup = string.IsNullOrWhiteSpace(G("barcode")) ? null
            : _others.FirstOrDefault(o => o.Barcode == G("barcode").Trim());
        _barcodeCheck.Text = barcodeProblem ?? (dup != null ? "Also used by \"" + dup.Name + "\"." :
            string.IsNullOrWhiteSpace(G("barcode")) ? "" : "✓ Barcode looks right");
        // Red marks a format problem, the warning brush marks a duplicate, and muted marks a good
        // code.
        _barcodeCheck.Foreground = barcodeProblem != null ? Br("Danger") : dup != null ? _warn.Foreground : Br("Muted");

        var plu = G("plu").Trim();
        var pluDup = plu.Length == 0 ? null :
            _others.FirstOrDefault(o => new WeighProduct(o).Plu.Trim() == plu);
        // A non-digit PLU is reported before any duplicate, and a blank PLU clears the line. The
        // brush is always red because this line only ever shows problems.
        _pluCheck.Text = plu.Length > 0 && plu.Any(c => !char.IsDigit(c)) ? "A PLU is digits only."
            : pluDup == null ? "" : $"PLU {plu} is already used by \"{pluDup.Name}\".";
        _pluCheck.Foreground = Br("Danger");

        // Clearing here makes a save error vanish as soon as the user edits anything.
        _error.Text = "";
        _warn.Text = string.Join("  ·  ", Warnings());
        _timer.Stop();
        _timer.Start();                // redraw the preview once the typing pauses
    }

    /// <summary>
    /// These only advise and never block `Save`. For example, a price of 1.40 with a was price of
    /// 1.40 warns that the was price is not higher. With no sale type and neither a price nor a
    /// price per kg, the warning is "No price yet."
    /// </summary>
    private IEnumerable<string> Warnings()
    {
        var price = ProductCodes.Num(G("price"));
        var was = ProductCodes.Num(G("was_price"));
        if (price != null && was != null && was <= price) yield return "The was price is not higher than the price.";
        var w = new WeighProduct(_copy);
        var sale = G("sale_type").Trim().ToLowerInvariant();
        if (sale == "weighed" && w.PricePerKg == null) yield return "Add a price per kg (Weighing tab) — or tick Weight only.";
        if ((sale == "fixed" || sale == "count" || sale == "each") && price == null) yield return "Add a price (Price tab) for packs or pieces.";
        if (sale == "" && price == null && w.PricePerKg == null) yield return "No price yet.";
    }

    private string Errors()
    {
        // Returns only the first problem, in this order: name, numbers, barcode, PLU, sale-type
        // needs, offer type.
        if (string.IsNullOrWhiteSpace(G("name"))) return "Enter a product name.";
        // Every key in `NumberKeys` has a `Friendly` entry, so the lookup always finds a label.
        // For example, a shelf life of "ten" gives "Shelf life must be a number (you typed
        // "ten")."
        foreach (var key in NumberKeys)
            if (!string.IsNullOrWhiteSpace(G(key)) && WeighProduct.FieldNumber(G(key)) == null)
                return Friendly[key] + " must be a number (you typed \"" + G(key) + "\").";
        var barcodeProblem = ProductCodes.CheckBarcode(G("barcode"));
        if (barcodeProblem != null) return "Barcode: " + barcodeProblem;
        var plu = G("plu").Trim();
        if (plu.Length > 0 && plu.Any(c => !char.IsDigit(c))) return "A PLU is digits only.";
        if (plu.Length > 0)
        {
            var dup = _others.FirstOrDefault(o => new WeighProduct(o).Plu.Trim() == plu);
            if (dup != null) return $"PLU {plu} is already used by \"{dup.Name}\".";
        }
        var sale = G("sale_type").Trim().ToLowerInvariant();
        // These checks use the stored `sale_type`, so a mode that was only guessed on the Weighing
        // tab is not held to them.
        if (sale == "fixed" && new WeighProduct(_copy).TargetG == null) return "Fixed-weight packs need a pack weight (Weighing tab).";
        if (sale == "count" && new WeighProduct(_copy).PieceG == null) return "Counted products need the weight of one piece (Weighing tab).";
        // A zero or negative offer value without a type passes.
        if (ProductCodes.Num(G("promo_value")) is { } pv && pv > 0 && string.IsNullOrWhiteSpace(G("promo_type")))
            return "Choose an offer type for the offer value (Price & offer tab), or clear the value.";
        return null;
    }

    private bool _addAnother;

    private void Save(bool another)
    {
        // On any error the message shows in the footer and the dialog stays open with nothing
        // written.
        var problem = Errors();
        if (problem != null) { _error.Text = problem; return; }
        // Standard fields are copied back through `SetField`, then every extra column by key,
        // before the original is stored. Setting `DialogResult` then closes the dialog.
        foreach (var kv in _copy.ToRow()) _orig.SetField(kv.Key, kv.Value);
        foreach (var kv in _copy.Extra) _orig.Extra[kv.Key] = kv.Value;
        AppServices.Db.SaveProduct(_orig);
        _addAnother = another;
        DialogResult = true;
    }

    /// <summary>
    /// The fields `Errors` requires to parse as numbers when they are not blank; each one needs a
    /// matching `Friendly` label.
    /// </summary>
    private static readonly string[] NumberKeys =
    {
        "price", "was_price", "unit_qty", "price_per_kg", "target_g", "max_g", "piece_g",
        "tare_g", "shelf_life_days", "promo_value",
    };

    /// <summary>
    /// The names used for these fields in error messages, matched without regard to case.
    /// </summary>
    private static readonly Dictionary<string, string> Friendly = new(StringComparer.OrdinalIgnoreCase)
    {
        ["price"] = "Price", ["was_price"] = "Was price", ["unit_qty"] = "Quantity for unit price",
        ["price_per_kg"] = "Price per kg", ["target_g"] = "Pack weight", ["max_g"] = "Upper limit",
        ["piece_g"] = "Weight of one piece", ["tare_g"] = "Container tare",
        ["shelf_life_days"] = "Shelf life", ["promo_value"] = "Offer value",
    };

    /// <summary>Fields the label fills in itself — a label that uses them is not missing anything.</summary>
    private static readonly HashSet<string> ComputedFields = new(StringComparer.OrdinalIgnoreCase)
    { "today", "now", "counter", "business_name", "business_phone", "date", "time" };

    /// <summary>A value and its label, for a drop-down.</summary>
    public sealed record KeyValueItem(string Value, string Label);
}
