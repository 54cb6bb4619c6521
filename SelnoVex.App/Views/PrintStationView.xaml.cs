/*
 * Backs the print station. Refresh loads saved label designs and products from the database and
 * restores the chosen design and each product's tick and quantity across reloads. Staff tick
 * products by scanning, searching or picking a changed-since date, and every tick or quantity edit
 * updates the summary line through property-change events. Print builds a job from the chosen
 * design and the ticked products, then clears the ticks once the print dialog reports success.
 * Until Refresh runs, _all is empty, so scans and prints find no products.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SelnoVex.App.Dialogs;
using SelnoVex.App.Printing;
using SelnoVex.Core.Data;

namespace SelnoVex.App.Views;

public partial class PrintStationView : UserControl
{
    /// <summary>
    /// Full list of design cards. Templates only ever shows a filtered copy of it.
    /// </summary>
    private List<PickItem> _templates = [];
    /// <summary>
    /// Full product list. The grid may show a search-filtered subset, but the summary, scanning,
    /// Clear and Print all read this list.
    /// </summary>
    private List<Product> _all = [];
    /// <summary>Tick and quantity are kept here by product id, so a re-import (which replaces
    /// the table) doesn't throw them away.</summary>
    private readonly Dictionary<long, (bool Selected, int Qty)> _state = [];

    public PrintStationView()
    {
        InitializeComponent();
        // A week back by default, so Tick changed covers the last seven days unless staff pick
        // another date.
        SinceDate.SelectedDate = System.DateTime.Today.AddDays(-7);
        // The scan box gets focus on load, so scanner keystrokes land there.
        Loaded += (_, _) => ScanBox.Focus();
    }

    public void Refresh()
    {
        EditTemplateButton.Visibility = DeleteTemplateButton.Visibility = AppServices.IsAdmin
            ? Visibility.Visible : Visibility.Collapsed;

        // Templates: remember what was picked, rebuild the cards.
        var lastId = (Templates.SelectedItem as PickItem)?.Tag as long?;
        _templates = AppServices.Db.ListTemplates().Select(t => new PickItem
        {
            Name = t.Name,
            Sub = t.Category + " · " + t.SizeText,
            Thumb = Rendering.Rasterizer.FromPng(t.Thumbnail),
            Tag = t.Id,
            Search = (t.Name + " " + t.Category).ToLowerInvariant()
        }).ToList();
        FilterTemplates();
        // Picks the card chosen before the rebuild first, then the id saved in the
        // station_template setting, then none. If the setting is missing or doesn't parse, id is
        // null, nothing matches and the first visible card is chosen.
        long? id = lastId
                  ?? (long.TryParse(AppServices.Db.GetSetting("station_template", null), out var s) ? s : null);
        // Only cards left visible by the template search can match. If the remembered design is
        // filtered out, the first visible card wins.
        Templates.SelectedItem = Templates.Items.Cast<PickItem>().FirstOrDefault(i => (long)i.Tag == id)
                                 ?? Templates.Items.Cast<PickItem>().FirstOrDefault();

        // Products: keep the selection state across the rebuild.
        foreach (var p in _all) _state[p.Id] = (p.Selected, p.PrintQty);
        // Each reload creates new Product objects, so the state of the old ones is copied into
        // _state just before this.
        _all = AppServices.Db.ListProducts();
        foreach (var p in _all)
        {
            if (_state.TryGetValue(p.Id, out var st)) { p.Selected = st.Selected; p.PrintQty = st.Qty; }
            // Only the new objects are wired up, so edits in the grid keep refreshing the summary.
            p.PropertyChanged += Product_Changed;
        }
        FilterProducts();
    }

    private void Product_Changed(object? s, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is "Selected" or "PrintQty") UpdateSelectionText();
    }

    private void FilterTemplates()
    {
        var q = (TemplateSearch.Text ?? "").Trim().ToLowerInvariant();
        // Case-insensitive substring match on the name and category text prepared in Refresh. An
        // empty query shows every card.
        Templates.ItemsSource = _templates.Where(t => q.Length == 0 || t.Search!.Contains(q)).ToList();
    }

    private void FilterProducts()
    {
        var q = (SearchBox.Text ?? "").Trim().ToLowerInvariant();
        // An empty query binds _all itself. Otherwise a new filtered list is bound, and its items
        // are the same objects as in _all.
        Grid.ItemsSource = q.Length == 0 ? _all : _all.Where(p =>
            (p.Name ?? "").ToLowerInvariant().Contains(q) || (p.Barcode ?? "").Contains(q)
            || (p.Sku ?? "").ToLowerInvariant().Contains(q) || (p.Category ?? "").ToLowerInvariant().Contains(q)).ToList();
        UpdateSelectionText();
    }

    private void UpdateSelectionText()
    {
        var sel = _all.Where(p => p.Selected).ToList();
        // A product ticked with quantity 3 and one with 1 give "2 products · 4 labels".
        SelectionText.Text = sel.Count == 0
            ? "No products ticked — Print gives a fixed label"
            : $"{sel.Count} product{(sel.Count == 1 ? "" : "s")} · {sel.Sum(p => p.PrintQty)} label{(sel.Sum(p => p.PrintQty) == 1 ? "" : "s")}";
    }

    private void TemplateSearch_Changed(object s, TextChangedEventArgs e) => FilterTemplates();
    private void Search_Changed(object s, TextChangedEventArgs e) => FilterProducts();

    private void Template_Changed(object s, SelectionChangedEventArgs e)
    {
        // Saved so the next Refresh can restore this design when no card is picked yet.
        if (Templates.SelectedItem is PickItem i)
            AppServices.Db.SetSetting("station_template", ((long)i.Tag).ToString());
    }

    /// <summary>Scan → tick that product and add one label. Scan the same barcode again to
    /// bump its quantity (scan-and-stick-on-the-pile workflow).</summary>
    private void Scan_KeyDown(object s, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        var code = ScanBox.Text.Trim();
        // Cleared before the lookup, so the next scan starts empty even when this one fails.
        ScanBox.Clear();
        if (code.Length == 0) return;

        // Barcode must match exactly. SKU ignores case. The first matching product wins.
        var p = _all.FirstOrDefault(x =>
            x.Barcode == code || (!string.IsNullOrEmpty(x.Sku) && x.Sku.Equals(code, System.StringComparison.OrdinalIgnoreCase)));
        if (p is null)
        {
            MainWindow.Toast("No product with barcode or SKU " + code);
            return;
        }
        // The first scan ticks the product and lifts a zero quantity to 1. Each later scan adds
        // one, so 1 then 2 then 3.
        if (p.Selected) p.PrintQty++;
        else { p.Selected = true; p.PrintQty = System.Math.Max(1, p.PrintQty); }

        Grid.ScrollIntoView(p);
        Grid.SelectedItem = p;
        MainWindow.Toast($"{p.Name}: {p.PrintQty} label{(p.PrintQty == 1 ? "" : "s")}");
    }

    private void SelectChanged_Click(object s, RoutedEventArgs e)
    {
        // Tick every product whose data has changed since the chosen date.
        var since = SinceDate.SelectedDate ?? System.DateTime.Today;
        // Only the ids are used. The ticks go onto the objects in _all, so the grid and the
        // summary see them.
        var changed = AppServices.Db.ListProducts(null, since).Select(p => p.Id).ToHashSet();
        int n = 0;
        foreach (var p in _all.Where(p => changed.Contains(p.Id)))
        {
            p.Selected = true;
            // Keeps a larger quantity already entered and turns 0 into 1.
            p.PrintQty = System.Math.Max(1, p.PrintQty);
            n++;
        }
        MainWindow.Toast(n == 0 ? $"No price changes since {since:dd MMM}" : $"Ticked {n} product{(n == 1 ? "" : "s")} with new prices");
    }

    /// <summary>
    /// Ticks only the rows the current search shows and leaves their quantities unchanged.
    /// </summary>
    private void SelectAll_Click(object s, RoutedEventArgs e) { foreach (var p in Grid.ItemsSource.Cast<Product>()) p.Selected = true; }
    /// <summary>
    /// Resets every product, hidden ones included, and puts each quantity back to 1.
    /// </summary>
    private void ClearSel_Click(object s, RoutedEventArgs e) { foreach (var p in _all) { p.Selected = false; p.PrintQty = 1; } }

    private void EditTemplate_Click(object s, RoutedEventArgs e)
    {
        if (Templates.SelectedItem is PickItem i &&
            Window.GetWindow(this) is MainWindow w) w.EditTemplate((long)i.Tag);
    }

    private void DeleteTemplate_Click(object s, RoutedEventArgs e)
    {
        if (Templates.SelectedItem is not PickItem i) return;
        if (MessageBox.Show(Window.GetWindow(this), $"Delete the saved label \"{i.Name}\" for good?",
                "Delete label", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        // Refresh afterwards rebuilds the cards. The deleted one is gone, so the selection falls
        // back to the saved setting or the first card.
        AppServices.Db.DeleteTemplate((long)i.Tag);
        MainWindow.Toast("Deleted \"" + i.Name + "\"");
        Refresh();
    }

    private void Print_Click(object s, RoutedEventArgs e)
    {
        if (Templates.SelectedItem is not PickItem ti)
        {
            MainWindow.Toast("Choose a label first. Create one in the Designer and press Save.");
            return;
        }
        var id = (long)ti.Tag;
        var doc = AppServices.Db.LoadTemplate(id);
        // A design that can't be loaded ends Print with no message.
        if (doc is null) return;

        // Ticked products with quantity 0 are left out of the job.
        var selected = _all.Where(p => p.Selected && p.PrintQty > 0).ToList();
        // Quantities pairs with Rows index by index. With nothing ticked, Rows is empty and the
        // single quantity 1 prints one fixed label.
        var job = new PrintJob
        {
            Design = doc,
            TemplateId = id,
            Rows = selected.Select(p => p.ToRow()).ToList(),
            Quantities = selected.Count > 0 ? selected.Select(p => p.PrintQty).ToList() : [1],
            // Counter start: a continuing run is picked up from the last print of
            // this label, so Print again carries on instead of resetting to the default.
            CounterStart = CounterService.Next(id, doc)
        };
        var win = new PrintWindow(job) { Owner = Window.GetWindow(this) };
        // Only a true result clears the ticks. Cancelling keeps them for another try.
        if (win.ShowDialog() == true) ClearSel_Click(s, e);   // printed — ready for the next pile
    }

    private void PdfLabels_Click(object s, RoutedEventArgs e)
        => PdfLabelsWindow.Show(Window.GetWindow(this));

    /// <summary>Paste a ZPL label → open it in the Designer as a template to edit.</summary>
    private void Zpl_Click(object s, RoutedEventArgs e)
    {
        var doc = ZplImportWindow.Show(Window.GetWindow(this));
        // A cancelled import returns null, and nothing opens.
        if (doc is not null && Window.GetWindow(this) is MainWindow w) w.OpenInDesigner(doc);
    }
}
