/*
 * Pairs each catalogue field with a column of a sheet that has already been read, shows the first
 * rows beside those choices, and then turns every row into a Product that is handed to the
 * database for an add-or-update. The constructor builds one combo per field into _maps,
 * preselected from TableReader.AutoMap. DoImport reads those combos back when Import is clicked.
 * On success Added and Updated hold the counts from UpsertProducts and DialogResult becomes true.
 * On an error the dialog stays open with a warning, and the chosen matches are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SelnoVex.Core.Data;

namespace SelnoVex.App.Dialogs;

/// <summary>Matches the columns of a sheet to the catalogue columns before importing.</summary>
public sealed class ImportWindow : Window
{
    /// <summary>
    /// Tag is the key looked up in the AutoMap result and passed to Product.SetField. Caption is
    /// the visible label. The array order sets the order of the rows in the left list.
    /// </summary>
    private static readonly (string Tag, string Caption)[] Fields =
    {
        ("name", "Name"), ("barcode", "Barcode"), ("sku", "SKU / product code"), ("price", "Price"),
        ("was_price", "Was price"), ("offer", "Offer"), ("size", "Size / weight"), ("unit_qty", "Quantity for unit price"),
        ("unit", "Unit"), ("category", "Category"), ("supplier", "Supplier"), ("description", "Description"),
        ("ingredients", "Ingredients"), ("allergens", "Allergens"), ("plu", "PLU / scale code"),
        ("price_per_kg", "Price per kg"), ("sale_type", "Sold by"), ("target_g", "Pack weight (g)"),
        ("tare_g", "Container tare (g)"), ("piece_g", "Piece weight (g)"), ("shelf_life_days", "Shelf life (days)"),
        ("date_type", "Date type"), ("origin", "Origin"), ("storage", "Storage"),
    };
    private readonly DataTableLite _table;
    /// <summary>
    /// Keyed by field tag. Index 0 of each combo is "(not in file)", which DoImport treats as
    /// unmapped.
    /// </summary>
    private readonly Dictionary<string, ComboBox> _maps = new();
    private readonly CheckBox _keepExtra;
    /// <summary>
    /// Both stay 0 unless UpsertProducts returns without throwing.
    /// </summary>
    public int Added { get; private set; }
    public int Updated { get; private set; }

    public ImportWindow(DataTableLite table, string fileName)
    {
        _table = table;
        Title = "Import products"; Width = 760; Height = 640; WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false; Style = (Style)Application.Current.FindResource("AppWindow");
        ScreenFit.Fit(this, 0.95);
        ResizeMode = ResizeMode.CanResize;
        var panel = new DockPanel { Margin = new Thickness(18) };
        var header = new StackPanel();
        header.Children.Add(new TextBlock { Text = "Import products", Style = (Style)FindResource("H1") });
        header.Children.Add(new TextBlock
        {
            Text = $"{fileName} · {table.Rows.Count} rows · {table.Columns.Count} columns. Check which column fills each field. " +
                   "Products with the same barcode, SKU or name are updated; the rest are added.",
            Style = (Style)FindResource("Hint"), Margin = new Thickness(0, 0, 0, 12)
        });
        DockPanel.SetDock(header, Dock.Top);
        panel.Children.Add(header);

        var save = new Button { Content = $"Import {table.Rows.Count} rows", IsDefault = true, Style = (Style)FindResource("Primary") };
        var cancel = new Button { Content = "Cancel", IsCancel = true };
        save.Click += (_, _) => DoImport();
        _keepExtra = new CheckBox { Content = "Keep the other columns too (usable as {column} on labels)", IsChecked = true };
        var footer = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        var commands = DialogBase.Buttons(cancel, save);
        commands.Margin = new Thickness(0);
        DockPanel.SetDock(commands, Dock.Right);
        footer.Children.Add(commands);
        footer.Children.Add(_keepExtra);
        DockPanel.SetDock(footer, Dock.Bottom);
        panel.Children.Add(footer);

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(320) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        // Left: the field matches, with a scroll so they all fit.
        var maps = TableReader.AutoMap(table.Columns);
        var matches = new StackPanel();
        // All combos share this one list. Putting the placeholder at index 0 lets DoImport test
        // SelectedIndex > 0 for a real column.
        var choices = new List<string> { "(not in file)" };
        choices.AddRange(table.Columns);
        foreach (var (tag, caption) in Fields)
        {
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
            var label = new TextBlock { Text = caption, Width = 150, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(label, Dock.Left);
            // If AutoMap found no column for the tag, the combo starts on "(not in file)".
            var combo = new ComboBox { ItemsSource = choices, SelectedItem = maps.TryGetValue(tag, out var c) ? c : choices[0] };
            row.Children.Add(label);
            row.Children.Add(combo);
            matches.Children.Add(row);
            _maps[tag] = combo;
        }
        grid.Children.Add(new ScrollViewer { Content = matches, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        // Right: a sample of the file.
        var preview = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, ItemsSource = table.Rows.Take(30).ToList() };
        foreach (var c in table.Columns)
            preview.Columns.Add(new DataGridTextColumn { Header = c.Replace("_", "__"), Binding = new System.Windows.Data.Binding("[" + c.Replace("^", "^^").Replace("[", "^[").Replace("]", "^]").Replace(",", "^,") + "]") });
        var side = new DockPanel();
        var sideLabel = new TextBlock { Text = "FIRST ROWS IN THE FILE", Style = (Style)FindResource("H2"), Margin = new Thickness(0, 0, 0, 6) };
        DockPanel.SetDock(sideLabel, Dock.Top);
        side.Children.Add(sideLabel);
        side.Children.Add(preview);
        Grid.SetColumn(side, 2);
        grid.Children.Add(side);

        panel.Children.Add(grid);
        Content = panel;
    }

    private void DoImport()
    {
        // Maps each field tag to its chosen column name. Two fields may point at the same column.
        var mapping = _maps.Where(m => m.Value.SelectedIndex > 0).ToDictionary(m => m.Key, m => (string)m.Value.SelectedItem!);
        // At least one identifying field is needed, because rows without a name, barcode or SKU
        // are dropped below.
        if (!mapping.ContainsKey("name") && !mapping.ContainsKey("barcode") && !mapping.ContainsKey("sku"))
        {
            MessageBox.Show(this, "Choose at least the Name, Barcode or SKU column.", "Import", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // Case-insensitive, so an extra column counts as used even if its casing differs from the
        // mapped name.
        var used = mapping.Values.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var keep = _keepExtra.IsChecked == true;
        var products = _table.Rows.Select(r =>
        {
            var p = new Product();
            // A row missing the mapped cell gives the field an empty string rather than skipping
            // it.
            foreach (var (tag, col) in mapping) p.SetField(tag, r.TryGetValue(col, out var v) ? v : "");
            if (keep)
                foreach (var c in _table.Columns.Where(c => !used.Contains(c)))
                    if (r.TryGetValue(c, out var v) && !string.IsNullOrWhiteSpace(v))
                        p.Extra[c.Trim().Replace(' ', '_').ToLowerInvariant()] = v;
            return p;
        }).Where(p => !string.IsNullOrWhiteSpace(p.Name) || !string.IsNullOrWhiteSpace(p.Barcode) || !string.IsNullOrWhiteSpace(p.Sku)).ToList();
        try
        {
            // The finally block puts the cursor back even if the upsert throws.
            Cursor = System.Windows.Input.Cursors.Wait;
            (Added, Updated) = AppServices.Db.UpsertProducts(products);
            // Closes the modal dialog and tells the caller the import ran.
            DialogResult = true;
        }
        catch (Exception ex) { MessageBox.Show(this, "Import stopped: " + ex.Message, "Import", MessageBoxButton.OK, MessageBoxImage.Warning); }
        finally { Cursor = null; }
    }
}
