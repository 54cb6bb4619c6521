/*
 * Shows pack records and the named reports built from them for a chosen date range and search
 * text, and lets staff save the shown report or void a pack. Any change to the report choice,
 * either date or the search box calls Refresh. Refresh reloads the packs, builds a ReportTable for
 * the chosen report and rebuilds the grid columns from that table. Save and VoidSelected both work
 * on what the last Refresh left in the table and pack fields. Voiding needs the Pack log report, a
 * reason, and an admin user or a manager's PIN.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;
using WpfPanel = System.Windows.Controls.Panel;
using System.Windows.Controls;
using System.Windows.Media;
using SelnoVex.App.Dialogs;
using SelnoVex.Core.Data;
using SelnoVex.Core.Weighing;

namespace SelnoVex.App.Views;

/// <summary>Records → Pack Records: every pack, searchable by date range and free text, with the named reports,
/// CSV and Excel export, and admin void. The deli manager's day in one screen.</summary>
public sealed class PackRecordsView : UserControl
{
    /// <summary>
    /// The order matters: Refresh maps each index to a report builder, and VoidSelected accepts
    /// only index 0, so reordering this list changes both.
    /// </summary>
    private static readonly string[] Reports =
    [
        "Pack log", "End of day summary", "Batch traceability", "Fixed-weight check records",
        "Audit log (prices, voids, manual weights)", "Offers and reductions", "Add-up totals"
    ];

    private readonly DatePicker _from, _to;
    private readonly ComboBox _report;
    private readonly TextBox _search;
    private readonly DataGrid _grid;
    private readonly TextBlock _footer;
    /// <summary>
    /// Null until the first Refresh; Save does nothing until then.
    /// </summary>
    private ReportTable? _table;
    private List<PackRecord> _packs = [];

    /// <summary>
    /// Looks up a named application style; the cast throws if the key is missing or holds something
    /// other than a Style.
    /// </summary>
    private static Style S(string key) => (Style)Application.Current.FindResource(key);

    public PackRecordsView()
    {
        var root = new DockPanel { Margin = new Thickness(16) };
        root.Children.Add(new TextBlock { Text = "Pack records", Style = S("H1"), Margin = new Thickness(0, 0, 0, 10) });
        DockPanel.SetDock(root.Children[^1], Dock.Top);

        var bar = new WrapPanel { Margin = new Thickness(0, 0, 0, 10) };
        _report = new ComboBox { Width = 230, Margin = new Thickness(0, 0, 12, 0) };
        _report.ItemsSource = Reports;
        _report.SelectedIndex = 0;
        _from = new DatePicker { Width = 130, Margin = new Thickness(0, 0, 6, 0), SelectedDate = DateTime.Today };
        _to = new DatePicker { Width = 130, Margin = new Thickness(0, 0, 12, 0), SelectedDate = DateTime.Today };
        bar.Children.Add(_report);
        bar.Children.Add(new TextBlock { Text = "From", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
        bar.Children.Add(_from);
        bar.Children.Add(new TextBlock { Text = "to", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
        bar.Children.Add(_to);
        // The day counts include today, so "7 days" sets the range from six days ago to today,
        // seven calendar days in all.
        foreach (var (label, days) in new[] { ("Today", 0), ("7 days", 6), ("30 days", 29) })
        {
            var b = new Button { Content = label, Margin = new Thickness(0, 0, 6, 0) };
            int d = days;
            // Changing either date also raises SelectedDateChanged, which calls Refresh as well,
            // so one click can refresh more than once.
            b.Click += (_, _) => { _from.SelectedDate = DateTime.Today.AddDays(-d); _to.SelectedDate = DateTime.Today; Refresh(); };
            bar.Children.Add(b);
        }
        _search = new TextBox { Width = 200, Margin = new Thickness(0, 0, 12, 0), ToolTip = "Search product, PLU, batch, operator or barcode" };
        bar.Children.Add(_search);
        var excel = new Button { Content = "Save to Excel", Style = S("Primary"), Margin = new Thickness(0, 0, 6, 0) };
        excel.Click += (_, _) => Save("xlsx");
        var csv = new Button { Content = "Save CSV", Margin = new Thickness(0, 0, 12, 0) };
        csv.Click += (_, _) => Save("csv");
        var vd = new Button { Content = "Void pack…", Style = S("DangerButton") };
        vd.Click += (_, _) => VoidSelected();
        bar.Children.Add(excel);
        bar.Children.Add(csv);
        bar.Children.Add(vd);
        DockPanel.SetDock(bar, Dock.Top);
        root.Children.Add(bar);

        _grid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = false, SelectionMode = DataGridSelectionMode.Single };

        _footer = new TextBlock { Foreground = (Brush)Application.Current.FindResource("Muted"), Margin = new Thickness(0, 8, 0, 0), Style = null! };
        DockPanel.SetDock(_footer, Dock.Bottom);
        // The footer is docked before the grid is added, so the grid, as the last child, fills the
        // space that is left.
        root.Children.Add(_footer);
        root.Children.Add(_grid);
        Content = root;

        // Handlers are attached only now, because setting SelectedIndex and SelectedDate above
        // would otherwise call Refresh before _grid and _footer exist.
        _report.SelectionChanged += (_, _) => Refresh();
        _from.SelectedDateChanged += (_, _) => Refresh();
        _to.SelectedDateChanged += (_, _) => Refresh();
        _search.TextChanged += (_, _) => Refresh();
    }

    public void Refresh()
    {
        var from = (_from.SelectedDate ?? DateTime.Today).Date;
        // The end is the midnight after the "to" day, so with both pickers on today the range runs
        // from today's midnight to tomorrow's midnight and includes all of today. An empty picker
        // counts as today.
        var to = (_to.SelectedDate ?? DateTime.Today).Date.AddDays(1);
        var db = AppServices.Db;
        _packs = db.ListPacks(from, to, _search.Text, 20000);
        _table = _report.SelectedIndex switch
        {
            1 => PackReports.DaySummary(_packs),
            2 => PackReports.Traceability(_packs),
            3 => PackReports.FixedWeightChecks(_packs),
            4 => PackReports.Audit(db.ListAudit(from, to, 5000).Where(a => string.IsNullOrWhiteSpace(_search.Text)
                 || (a.Action + a.Details + a.User).Contains(_search.Text.Trim(), StringComparison.OrdinalIgnoreCase))),
            5 => PackReports.Reductions(_packs),
            6 => PackReports.Totals(db.ListTotals(from, to)),
            _ => PackReports.PackLog(_packs)
        };
        _grid.Columns.Clear();
        foreach (var col in _table.Columns)
            _grid.Columns.Add(new DataGridTextColumn { Header = col, Binding = new System.Windows.Data.Binding("[" + col + "]") });
        _grid.ItemsSource = _table.Rows;
        // When the report gives no footer of its own, the row count is shown instead.
        _footer.Text = string.IsNullOrEmpty(_table.Footer) ? $"{_table.Rows.Count} rows" : _table.Footer;
    }

    private void Save(string ext)
    {
        if (_table is null) return;
        var dlg = new SaveFileDialog
        {
            Filter = ext == "xlsx" ? "Excel (*.xlsx)|*.xlsx" : "CSV (*.csv)|*.csv",
            FileName = $"{_table.Title.ToLowerInvariant().Replace(' ', '-')}-{_from.SelectedDate:yyyyMMdd}-{_to.SelectedDate:yyyyMMdd}.{ext}"
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        // Any failure while writing is shown in a message box instead of being thrown out of the
        // click handler.
        try { PackReports.Save(_table, dlg.FileName); MainWindow.Toast("Saved " + Path.GetFileName(dlg.FileName)); }
        catch (Exception ex) { MessageBox.Show(Window.GetWindow(this), "Could not save: " + ex.Message, "Pack records"); }
    }

    private void VoidSelected()
    {
        if (_report.SelectedIndex != 0 || _grid.SelectedItem is not Dictionary<string, string> row)
        { MainWindow.Toast("Choose a pack in the pack log first"); return; }
        // The row holds only text, so the pack is found again by formatting its number and time
        // the way the row does; pack 42 must appear as 000042, and both values have to match.
        var pack = _packs.FirstOrDefault(p => p.PackNo.ToString("000000") == row["Pack no"]
                                              && p.Time.ToString("yyyy-MM-dd HH:mm:ss") == row["Time"]);
        // If no loaded pack matches, or the pack is already voided, the method returns without any
        // message.
        if (pack is null || pack.Voided) return;
        var reason = SelnoVex.App.Dialogs.ReasonDialog.Ask(Window.GetWindow(this), "Void pack",
            $"Void pack {pack.PackNo:000000} — {pack.ProductName} {pack.NetText}? Why?",
            ["Label printed wrong", "Wrong product", "Pack re-weighed", "Damaged pack", "Customer return"]);
        if (reason is null) return;
        // An admin voids under their own name; anyone else needs ConfirmAdmin to return a name,
        // and a null result stops the void.
        string? by = AppServices.IsAdmin ? AppServices.UserName
            : ProServices.ConfirmAdmin(Window.GetWindow(this), "Voiding a pack needs a manager's PIN.");
        if (by is null) return;
        AppServices.Db.VoidPack(pack.Id, reason, by);
        // Refreshing reloads the packs, so the grid shows the void at once.
        Refresh();
    }
}
