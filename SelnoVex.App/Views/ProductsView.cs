/*
 * Loads every product from the database into an in-memory list and narrows it for the grid by a
 * text search and three drop-down filters (category, weighing type, what to show), keeping a count
 * line up to date. A shared _building flag stops filtering and layout saving while the
 * constructor, Refresh, ClearFilters_Click and BuildColumns set controls in code. Grid columns
 * come from a fixed catalogue combined with a JSON layout stored under the "products_columns"
 * setting. LoadLayout merges the two, BuildColumns creates the columns, and SaveLayout and the
 * Columns dialog write the arrangement back. The add, edit, delete, import and export actions
 * reload the list from the database after they change data, except export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using Microsoft.Win32;
using SelnoVex.App.Dialogs;
using SelnoVex.Core.Data;
using SelnoVex.Core.Weighing;

namespace SelnoVex.App.Views;

public partial class ProductsView : UserControl
{
    /// <summary>
    /// Full unfiltered list from the last Refresh; Filter narrows it for display, while Add_Click
    /// searches it and Export_Click writes all of it regardless of the active filters.
    /// </summary>
    private List<Product> _all = new();
    /// <summary>
    /// While true, Filter returns at once and display-index changes are not saved, so setting many
    /// controls in code does not refilter or save a half-built layout on every change.
    /// </summary>
    private bool _building;

    /// <summary>
    /// Matches switches on the selected index, so entries map by position: 0 means no restriction
    /// and 1–6 match the cases there, and inserting an entry shifts every later case.
    /// </summary>
    private static readonly string[] TypeChoices =
    [
        "All products", "Weighable (scale)", "Random weight (per kg)", "Fixed weight",
        "Counted by weight", "Not weighed (each)", "Simple (no weighing settings)",
    ];

    /// <summary>
    /// Also read by position in Matches: index 0 means no restriction, and each later index selects
    /// one of the cases there.
    /// </summary>
    private static readonly string[] ShowChoices =
    [
        "Everything", "Missing price", "Missing barcode / PLU",
        "Price changed in the last 7 days", "On offer", "Has traceability",
    ];

    /// <summary>
    /// JSON shape stored for each column, in display order; a Width of 0 means the catalogue width,
    /// and BuildColumns ignores any saved width of 20 or less.
    /// </summary>
    private sealed class ColumnState { public string Key { get; set; } public bool Visible { get; set; } public double Width { get; set; } }

    /// <summary>Every column the grid can show.</summary>
    private sealed record ColumnDef(string Key, string Header, string Path, double Width, bool Default,
        bool ReadOnly = false, bool Star = false);

    /// <summary>
    /// Pseudo-category offered only when some product has a blank category; Matches treats it as
    /// "category is null or whitespace".
    /// </summary>
    private const string NoCategory = "(no category)";

    /// <summary>
    /// Catalogue order is the column order on first run. For Star columns Width is a star weight
    /// (Name 2, Category and Allergens 1, so Name gets twice their share of leftover space);
    /// otherwise it is pixels. Extra[...] paths bind through the indexer on the product's Extra
    /// member, and ReadOnly columns are also shown as date-times.
    /// </summary>
    private static readonly ColumnDef[] AllColumns =
    [
        new("name",       "Name",       "Name",                    2,    true,  Star: true),
        new("size",       "Size",       "Size",                    80,   true),
        new("price",      "Price",      "Price",                   70,   true),
        new("was_price",  "Was",        "WasPrice",                60,   true),
        new("offer",      "Offer",      "Offer",                   100,  true),
        new("barcode",    "Barcode",    "Barcode",                 130,  true),
        new("sku",        "SKU",        "Sku",                     90,   true),
        new("unit_qty",   "Unit qty",   "UnitQty",                 65,   false),
        new("unit",       "Unit",       "Unit",                    50,   false),
        new("category",   "Category",   "Category",                1,    true,  Star: true),
        new("supplier",   "Supplier",   "Supplier",                110,  false),
        new("allergens",  "Allergens",  "Allergens",               1,    true,  Star: true),
        new("description","Description","Description",             160,  false),
        new("plu",        "PLU",        "Extra[plu]",              60,   true),
        new("sale_type",  "Sold by",    "Extra[sale_type]",        80,   true),
        new("price_per_kg","£/kg",      "Extra[price_per_kg]",     65,   true),
        new("target_g",   "Pack g",     "Extra[target_g]",         60,   false),
        new("piece_g",    "Piece g",    "Extra[piece_g]",          60,   false),
        new("tare_g",     "Tare g",     "Extra[tare_g]",           60,   false),
        new("shelf_life_days","Life days","Extra[shelf_life_days]",65,   false),
        new("date_type",  "Date type",  "Extra[date_type]",        85,   false),
        new("template",   "Label",      "Extra[template]",         150,  false),
        new("origin",     "Origin",     "Extra[origin]",           90,   false),
        new("promo_type", "Offer type", "Extra[promo_type]",       90,   false),
        new("promo_value","Offer value","Extra[promo_value]",      75,   false),
        new("updated",    "Updated",    "Updated",                 120,  false, ReadOnly: true),
        new("price_changed","Price changed","PriceChanged",        120,  false, ReadOnly: true),
    ];

    public ProductsView()
    {
        InitializeComponent();

        // Selection changes raised while the filter lists are filled must not run Filter before
        // any products are loaded.
        _building = true;
        TypeFilter.ItemsSource = TypeChoices;
        TypeFilter.SelectedIndex = 0;
        ShowFilter.ItemsSource = ShowChoices;
        ShowFilter.SelectedIndex = 0;
        _building = false;
        // No products are loaded here; the grid stays empty until Refresh is called.
        BuildColumns();

        // Save the arrangement when the user drags columns and when the view closes.
        Grid.ColumnReordered += (_, _) => SaveLayout();
        // The count check keeps an empty column list from overwriting the stored layout.
        Unloaded += (_, _) => { if (Grid.Columns.Count > 0) SaveLayout(); };
        // Adding columns in BuildColumns changes display indexes too; the flag stops those changes
        // from saving an intermediate layout.
        Grid.ColumnDisplayIndexChanged += (_, _) => { if (!_building) SaveLayout(); };
    }

    public void Refresh()
    {
        _all = AppServices.Db.ListProducts();
        _building = true;
        // The current category is kept across the rebuild; if it is no longer listed, the
        // selection falls back to "All categories" at index 0.
        var selected = CategoryFilter.SelectedItem as string;
        // The list is "All categories", then the database's category names, then NoCategory only
        // if at least one loaded product has a blank category.
        var cats = new List<string> { "All categories" }
            .Concat(AppServices.Db.CategoryNames())
            .Concat(_all.Any(p => string.IsNullOrWhiteSpace(p.Category)) ? [NoCategory] : Array.Empty<string>())
            .ToList();
        CategoryFilter.ItemsSource = cats;
        CategoryFilter.SelectedItem = selected != null && cats.Contains(selected) ? selected : cats[0];
        _building = false;
        Filter();
    }

    /// <summary>True when the extra fields never hold weighing settings.</summary>
    private static bool IsSimple(Product p) =>
        WeighProduct.Fields.All(k => !p.Extra.TryGetValue(k, out var v) || string.IsNullOrWhiteSpace(v));

    /// <summary>
    /// A product must pass the category, type and show filters in turn; the search text is applied
    /// separately in Filter.
    /// </summary>
    private bool Matches(Product p)
    {
        // Index 0 or no selection gives null, meaning any category. Otherwise the product's
        // category is trimmed and compared without case, so " dairy" matches "Dairy".
        var cat = CategoryFilter.SelectedIndex <= 0 ? null : CategoryFilter.SelectedItem as string;
        if (cat == NoCategory) { if (!string.IsNullOrWhiteSpace(p.Category)) return false; }
        else if (cat != null && !string.Equals((p.Category ?? "").Trim(), cat, StringComparison.OrdinalIgnoreCase)) return false;

        var wp = new WeighProduct(p);
        var simple = IsSimple(p);
        // Weighable (1) means any non-simple product not sold each, 2 needs ByWeight, 5 is
        // non-simple sold each, and 6 is simple; 3 and 4 test only the sale type, without the
        // simple test.
        var type = TypeFilter.SelectedIndex switch
        {
            1 => !simple && wp.SaleType != SaleType.Each,
            2 => !simple && wp.SaleType == SaleType.Weighed,
            3 => wp.SaleType == SaleType.FixedWeight,
            4 => wp.SaleType == SaleType.Count,
            5 => !simple && wp.SaleType == SaleType.Each,
            6 => simple,
            _ => true,
        };
        if (!type) return false;

        // For "Missing price", a non-simple by-weight product counts as missing when PricePerKg is
        // null, and every other product when FieldNumber gives null for Price. A null PriceChanged
        // never matches the 7-day case. Offers need a non-blank promo_type, and traceability needs
        // a non-blank trace_id or traceability.
        var show = ShowFilter.SelectedIndex switch
        {
            1 => wp.SaleType == SaleType.Weighed && !simple
                 ? wp.PricePerKg is null : WeighProduct.FieldNumber(p.Price) is null,
            2 => string.IsNullOrWhiteSpace(p.Barcode) && string.IsNullOrWhiteSpace(wp.Plu),
            3 => p.PriceChanged is { } pc && pc >= DateTime.Now.AddDays(-7),
            4 => !string.IsNullOrWhiteSpace(wp.Get("promo_type")),
            5 => !string.IsNullOrWhiteSpace(wp.Get("trace_id")) || !string.IsNullOrWhiteSpace(wp.Get("traceability")),
            _ => true,
        };
        return show;
    }

    private void Filter()
    {
        // Callers that set controls in bulk run Filter once after clearing the flag.
        if (_building) return;
        // Name, SKU and category are matched as lowercase substrings, but the PLU must equal the
        // whole query, so "12" finds a PLU of "12" and not "123".
        var q = (SearchBox.Text ?? "").Trim().ToLowerInvariant();
        var shown = _all
            .Where(p => q.Length == 0
                        || (p.Name ?? "").ToLowerInvariant().Contains(q)
                        || (p.Barcode ?? "").Contains(q)
                        || (p.Sku ?? "").ToLowerInvariant().Contains(q)
                        || (p.Category ?? "").ToLowerInvariant().Contains(q)
                        || new WeighProduct(p).Plu == q)
            .Where(Matches)
            .ToList();
        Grid.ItemsSource = shown;
        // Shows "N products" when nothing is hidden, otherwise "M of N products".
        CountText.Text = shown.Count == _all.Count ? $"{_all.Count} products" : $"{shown.Count} of {_all.Count} products";
    }

    private void Search_Changed(object s, TextChangedEventArgs e) => Filter();
    private void Filter_Changed(object s, SelectionChangedEventArgs e) => Filter();

    private void Categories_Click(object s, RoutedEventArgs e)
    {
        // The lists are reloaded only when Manage returns true.
        if (CategoriesWindow.Manage(Window.GetWindow(this))) Refresh();
    }

    private void ClearFilters_Click(object s, RoutedEventArgs e)
    {
        // Resetting four controls under the flag leads to a single Filter call instead of one per
        // change.
        _building = true;
        CategoryFilter.SelectedIndex = 0;
        TypeFilter.SelectedIndex = 0;
        ShowFilter.SelectedIndex = 0;
        SearchBox.Text = "";
        _building = false;
        Filter();
    }

    // --- grid layout (persisted in the settings) -------------

    private List<ColumnState> LoadLayout()
    {
        // A missing or empty setting gives "", which the deserializer rejects; the catch then
        // leaves saved null, and it becomes an empty list below.
        List<ColumnState>? saved = null;
        try
        {
            saved = JsonSerializer.Deserialize<List<ColumnState>>(
                AppServices.Db.GetSetting("products_columns", "") ?? "");
        }
        catch { }
        saved ??= [];

        // Keep only known columns, in saved order, then append anything new at the end.
        var state = saved.Where(c => AllColumns.Any(a => a.Key == c.Key)).ToList();
        foreach (var d in AllColumns.Where(a => state.All(c => c.Key != a.Key)))
            state.Add(new ColumnState { Key = d.Key, Visible = false, Width = 0 });

        // Only when nothing usable was saved do the catalogue defaults decide visibility; the
        // order is then the catalogue order.
        if (saved.Count == 0) // first run: the usual set shows
            foreach (var c in state) c.Visible = AllColumns.First(a => a.Key == c.Key).Default;
        return state;
    }

    /// <summary>
    /// Every column is recreated from the stored setting, so callers that change the layout write
    /// the setting first and then call this.
    /// </summary>
    private void BuildColumns()
    {
        _building = true;
        Grid.Columns.Clear();
        foreach (var st in LoadLayout())
        {
            var c = AllColumns.First(a => a.Key == st.Key);
            // A saved width over 20 is used as a fixed pixel width. Otherwise a Star column gets
            // its catalogue star weight and any other column its catalogue pixels. For example, a
            // saved 0 gives Name 2* and Price 70 px.
            var col = new DataGridTextColumn
            {
                Header = c.Header,
                IsReadOnly = c.ReadOnly,
                Visibility = st.Visible ? Visibility.Visible : Visibility.Collapsed,
                Binding = new System.Windows.Data.Binding(c.Path)
                {
                    StringFormat = c.ReadOnly ? "dd/MM/yy HH:mm" : null,
                },
                Width = st.Width > 20 ? new DataGridLength(st.Width)
                      : c.Star ? new DataGridLength(c.Width, DataGridLengthUnitType.Star)
                      : new DataGridLength(c.Width),
                SortMemberPath = c.Path,
            };
            // The catalogue key is kept in Tag; KeyOf reads it so SaveLayout and the Columns
            // dialog can map a grid column back to its catalogue entry.
            col.SetValue(FrameworkElement.TagProperty, c.Key);
            Grid.Columns.Add(col);
        }
        _building = false;
    }

    private static string KeyOf(DataGridColumn c) => (string)c.GetValue(FrameworkElement.TagProperty)!;

    private void SaveLayout()
    {
        // Columns are saved in on-screen (DisplayIndex) order, so LoadLayout rebuilds them as the
        // user sees them. Fixed-width columns store their rendered width, and star-sized ones
        // store 0 so they return to their star weight.
        var state = Grid.Columns.OrderBy(c => c.DisplayIndex).Select(c => new ColumnState
        {
            Key = KeyOf(c),
            Visible = c.Visibility == Visibility.Visible,
            Width = c.Width.IsAbsolute ? c.ActualWidth : 0,
        }).ToList();
        AppServices.Db.SetSetting("products_columns", JsonSerializer.Serialize(state));
    }

    /// <summary>Show/hide and reorder columns.</summary>
    private void Columns_Click(object s, RoutedEventArgs e)
    {
        // Snapshot in display order; the dialog edits only this list, and the grid is untouched
        // until OK.
        var order = Grid.Columns.OrderBy(c => c.DisplayIndex)
                        .Select(c => (Key: KeyOf(c), Header: (string)c.Header, Visible: c.Visibility == Visibility.Visible))
                        .ToList();

        var w = DialogBase.Make(Window.GetWindow(this), "Columns", 380);
        var panel = new DockPanel { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock
        {
            Text = "Tick the columns to show. Use the arrows (or drag column headers in the table) to change the order.",
            TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8),
        });
        DockPanel.SetDock(panel.Children[0], Dock.Top);

        var list = new ListBox { Height = 380 };
        // All checkboxes are recreated after each move. Tuples in the list are values, so each
        // checkbox finds its entry by key and replaces it with an updated copy.
        void Rebuild(int select)
        {
            list.Items.Clear();
            foreach (var o in order)
            {
                var cb = new CheckBox { Content = o.Header, IsChecked = o.Visible, Tag = o.Key };
                cb.Checked += (_, _) => { var i = order.FindIndex(x => x.Key == (string)cb.Tag); order[i] = order[i] with { Visible = true }; };
                cb.Unchecked += (_, _) => { var i = order.FindIndex(x => x.Key == (string)cb.Tag); order[i] = order[i] with { Visible = false }; };
                list.Items.Add(cb);
            }
            list.SelectedIndex = select;
        }
        Rebuild(0);

        void Move(int d)
        {
            // Swaps the selected entry with the one d places away. Nothing happens with no
            // selection or at either end; for example, Up on the first row gives j = -1.
            int i = list.SelectedIndex, j = i + d;
            if (i < 0 || j < 0 || j >= order.Count) return;
            (order[i], order[j]) = (order[j], order[i]);
            Rebuild(j);
        }

        var up = new Button { Content = "▲ Up", Margin = new Thickness(0, 0, 6, 0) };
        up.Click += (_, _) => Move(-1);
        var down = new Button { Content = "▼ Down", Margin = new Thickness(0, 0, 6, 0) };
        down.Click += (_, _) => Move(1);
        var reset = new Button { Content = "Reset" };
        reset.Click += (_, _) =>
        {
            // Clearing the setting makes LoadLayout take its first-run path and restore catalogue
            // order and defaults. Closing with false skips the save below, which would otherwise
            // write the dialog's list over the reset.
            AppServices.Db.SetSetting("products_columns", "");
            BuildColumns();
            w.DialogResult = false;
        };
        var ok = new Button { Content = "OK", IsDefault = true, Style = (Style)Application.Current.FindResource("Primary") };
        ok.Click += (_, _) => w.DialogResult = true;
        var cancel = new Button { Content = "Cancel", IsCancel = true };

        var bottom = DialogBase.Buttons(cancel, ok);
        DockPanel.SetDock(bottom, Dock.Bottom);
        panel.Children.Add(bottom);
        var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        bar.Children.Add(up); bar.Children.Add(down); bar.Children.Add(reset);
        DockPanel.SetDock(bar, Dock.Bottom);
        panel.Children.Add(bar);
        // The list is the last child added, so the DockPanel gives it the space left after the
        // docked text and button bars.
        panel.Children.Add(list);
        w.Content = panel;

        if (w.ShowDialog() != true) return;
        // A layout with every column hidden is refused; nothing is saved and the grid keeps its
        // current columns.
        if (!order.Any(o => o.Visible))
        {
            MainWindow.Toast("At least one column must show");
            return;
        }
        // Widths come from the live grid: fixed-width columns keep their rendered width, and
        // star-sized columns store 0.
        var state = order.Select(o => new ColumnState
        {
            Key = o.Key,
            Visible = o.Visible,
            Width = Grid.Columns.First(c => KeyOf(c) == o.Key) is { Width.IsAbsolute: true } match ? match.ActualWidth : 0,
        }).ToList();
        AppServices.Db.SetSetting("products_columns", JsonSerializer.Serialize(state));
        BuildColumns();
    }

    // Save edits made directly in the grid.
    private void Grid_RowEditEnding(object s, DataGridRowEditEndingEventArgs e)
    {
        // Only committed edits of a Product row are saved; cancelled edits are ignored.
        if (e.EditAction != DataGridEditAction.Commit || e.Row.Item is not Product p) return;
        // RowEditEnding is raised before the row's commit completes, so the save is queued on the
        // dispatcher to run afterwards. A failed save only shows a warning, and the grid keeps the
        // edited values.
        Dispatcher.BeginInvoke(() =>
        {
            try { AppServices.Db.SaveProduct(p); }
            catch (Exception ex) { MessageBox.Show(Window.GetWindow(this), "Could not save: " + ex.Message, "Products", MessageBoxButton.OK, MessageBoxImage.Warning); }
        });
    }

    /// <summary>
    /// Opens the product editor and discards its "add another" output.
    /// </summary>
    public static bool EditProduct(Window? owner, Product p, bool isNew) =>
        ProductWindow.Edit(owner, p, isNew, out _);

    /// <summary>Keeps adding while the user asks for another, prefilling category and supplier for the next product.</summary>
    private void Add_Click(object s, RoutedEventArgs e)
    {
        var p = new Product();
        Product? last = null;
        // Each completed edit records the product as last. If the user asked for another, a fresh
        // product copies its category and supplier. Cancelling the first dialog leaves last null,
        // so nothing is refreshed.
        while (ProductWindow.Edit(Window.GetWindow(this), p, true, out var again))
        {
            last = p;
            if (!again) break;
            p = new Product { Category = last.Category, Supplier = last.Supplier };
        }
        if (last == null) return;
        Refresh();
        // The last added product is found by Id in the reloaded list, then selected and scrolled
        // into view.
        Grid.SelectedItem = _all.FirstOrDefault(x => x.Id == last.Id);
        if (Grid.SelectedItem != null) Grid.ScrollIntoView(Grid.SelectedItem);
    }

    private void Edit_Click(object s, RoutedEventArgs e)
    {
        if (Grid.SelectedItem is Product p && EditProduct(Window.GetWindow(this), p, false)) Refresh();
    }

    /// <summary>Double-clicking a data cell opens the product; editable text columns edit in place instead.</summary>
    private void Grid_DoubleClick(object s, MouseButtonEventArgs e)
    {
        // Opens the editor only when the click landed on an element bound to a Product, not a
        // header or empty space, and the current column is read-only or absent. Editable columns
        // are left to the grid's in-place editing.
        if (e.OriginalSource is FrameworkElement el && el.DataContext is Product && Grid.SelectedItem is Product p
            && (Grid.CurrentColumn?.IsReadOnly ?? true) && EditProduct(Window.GetWindow(this), p, false))
            Refresh();
    }

    private void Delete_Click(object s, RoutedEventArgs e)
    {
        var sel = Grid.SelectedItems.Cast<Product>().ToList();
        if (sel.Count == 0) return;
        // One confirmation covers the whole selection; it names the product when only one is
        // selected.
        var msg = sel.Count == 1 ? $"Delete \"{sel[0].Name}\"?" : $"Delete {sel.Count} products?";
        if (MessageBox.Show(Window.GetWindow(this), msg, "Delete products",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        foreach (var p in sel) AppServices.Db.DeleteProduct(p.Id);
        Refresh();
    }

    private void Import_Click(object s, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog { Filter = "Excel or CSV|*.xlsx;*.csv;*.txt|All files|*.*" };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        DataTableLite table;
        // An unreadable file or a table with no rows stops with a message before the import window
        // opens.
        try { table = TableReader.Read(dlg.FileName); }
        catch (Exception ex) { MessageBox.Show(Window.GetWindow(this), "This file cannot be read: " + ex.Message, "Import", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
        if (table.Rows.Count == 0) { MessageBox.Show(Window.GetWindow(this), "The file has no rows.", "Import", MessageBoxButton.OK, MessageBoxImage.Information); return; }

        var win = new ImportWindow(table, System.IO.Path.GetFileName(dlg.FileName)) { Owner = Window.GetWindow(this) };
        // On success the list is reloaded and the window's added and updated counts are reported.
        if (win.ShowDialog() == true) { Refresh(); MainWindow.Toast($"Imported: {win.Added} added, {win.Updated} updated"); }
    }

    private void Export_Click(object s, RoutedEventArgs e)
    {
        // The default file name carries today's date in yyyy-MM-dd form.
        var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = $"products-{DateTime.Today:yyyy-MM-dd}.csv" };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        var rows = _all.Select(p => p.ToRow()).ToList();
        // Standard fields come first, then any other key found in any row, without duplicates and
        // ignoring case, so a key used by only one product still gets a column.
        var fields = Product.StandardFields.Concat(rows.SelectMany(r => r.Keys)).Distinct(StringComparer.OrdinalIgnoreCase);
        // UTF8Encoding(true) writes a byte-order mark at the start of the file.
        System.IO.File.WriteAllText(dlg.FileName, TableReader.ToCsv(fields, rows), new UTF8Encoding(true));
        MainWindow.Toast($"Exported {rows.Count} products");
    }
}
