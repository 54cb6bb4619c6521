/*
 * Shows past print jobs in a grid and lets staff search them or reprint one. Refresh loads the
 * history from the database into a cached list, and Filter narrows that list for the grid and the
 * count line. Typing in the search box calls only Filter, so searching never goes back to the
 * database. Reprint turns the selected entry back into a print job, either unchanged or with its
 * saved template reloaded, and opens the print dialog. A confirmed print or a history purge calls
 * Refresh again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SelnoVex.App.Printing;
using SelnoVex.Core.Data;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Views;

/// <summary>The print history: search past jobs, and reprint one exactly (same design, same data) or
/// with the label as it is saved now.</summary>
public sealed class HistoryView : UserControl
{
    private readonly DataGrid _grid;
    private readonly TextBlock _count;
    private readonly TextBox _search;
    /// <summary>
    /// Full list from the last Refresh; Filter reads this and never changes it.
    /// </summary>
    private List<PrintHistoryEntry> _all = [];

    public HistoryView()
    {
        var root = new DockPanel { Margin = new Thickness(16) };

        var top = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
        top.Children.Add(new TextBlock { Text = "Print history", Style = (Style)Application.Current.FindResource("H1"), VerticalAlignment = VerticalAlignment.Center });
        _count = new TextBlock { Style = (Style)Application.Current.FindResource("Hint"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 4, 0, 0) };
        top.Children.Add(_count);
        DockPanel.SetDock(top, Dock.Top);
        root.Children.Add(top);

        var bar = new WrapPanel { Margin = new Thickness(0, 0, 0, 10) };
        _search = new TextBox { Width = 240, Margin = new Thickness(0, 0, 10, 0), ToolTip = "Search by label, user, printer or product" };
        _search.TextChanged += (_, _) => Filter();
        bar.Children.Add(_search);

        var reprint = new Button { Content = "Reprint exactly", Style = (Style)Application.Current.FindResource("Primary"),
            Margin = new Thickness(0, 0, 6, 0), ToolTip = "Prints the same design and data again." };
        reprint.Click += (_, _) => Reprint(false);
        var reprintNow = new Button { Content = "Reprint with current label design", Margin = new Thickness(0, 0, 18, 0),
            ToolTip = "Same products and quantities, using the label as it is saved now." };
        reprintNow.Click += (_, _) => Reprint(true);
        var clear = new Button { Content = "Delete entries older than 90 days", Style = (Style)Application.Current.FindResource("DangerButton") };
        clear.Click += (_, _) =>
        {
            // The purge runs only on an explicit Yes; closing the box or choosing No leaves
            // history untouched.
            if (MessageBox.Show(Window.GetWindow(this), "Delete print history older than 90 days?", "Print history",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            // The cutoff keeps the time of day, so pressing this at 14:00 removes entries older
            // than 14:00 ninety days back.
            AppServices.Db.ClearHistoryBefore(DateTime.Now.AddDays(-90));
            Refresh();
        };
        bar.Children.Add(reprint);
        bar.Children.Add(reprintNow);
        bar.Children.Add(clear);
        DockPanel.SetDock(bar, Dock.Top);
        root.Children.Add(bar);

        _grid = new DataGrid { IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single };
        _grid.Columns.Add(new DataGridTextColumn { Header = "When", Width = 170, Binding = new Binding("Time") { StringFormat = "ddd dd MMM yyyy  HH:mm" } });
        _grid.Columns.Add(new DataGridTextColumn { Header = "Label", Width = new DataGridLength(1, DataGridLengthUnitType.Star), Binding = new Binding("TemplateName") });
        _grid.Columns.Add(new DataGridTextColumn { Header = "Labels", Width = 60, Binding = new Binding("LabelCount") });
        _grid.Columns.Add(new DataGridTextColumn { Header = "What", Width = new DataGridLength(2, DataGridLengthUnitType.Star), Binding = new Binding("Summary") });
        _grid.Columns.Add(new DataGridTextColumn { Header = "Printer", Width = 150, Binding = new Binding("PrinterName") });
        _grid.Columns.Add(new DataGridTextColumn { Header = "By", Width = 110, Binding = new Binding("UserName") });
        // A double-click does the same as the Reprint exactly button, using whatever row is
        // selected.
        _grid.MouseDoubleClick += (_, _) => Reprint(false);
        root.Children.Add(_grid);

        Content = root;
    }

    public void Refresh()
    {
        // The grid shows only what this call returns, so entries it leaves out can't be found by
        // searching.
        _all = AppServices.Db.ListHistory(2000);
        Filter();
    }

    private void Filter()
    {
        // The query is trimmed and lowercased, so "  HAM " and "ham" match the same rows.
        var q = (_search.Text ?? "").Trim().ToLowerInvariant();
        // Label, user, printer and summary are joined with spaces and searched as one string, so a
        // query can span two fields; for example, "ham bob" matches a Ham label printed by Bob. A
        // null field adds nothing to the joined string.
        var rows = q.Length == 0 ? _all : _all.Where(h =>
            (h.TemplateName + " " + h.UserName + " " + h.PrinterName + " " + h.Summary).ToLowerInvariant().Contains(q)).ToList();
        _grid.ItemsSource = rows;
        // The count and label total cover only the filtered rows; two jobs of 12 and 30 labels
        // show "2 print jobs · 42 labels".
        _count.Text = $"{rows.Count} print jobs · {rows.Sum(h => h.LabelCount)} labels";
    }

    private void Reprint(bool currentDesign)
    {
        if (_grid.SelectedItem is not PrintHistoryEntry entry)
        {
            MainWindow.Toast("Choose a print job first");
            return;
        }
        try
        {
            // Parsing the stored job can throw, and the catch below turns that into a warning
            // instead of a crash.
            var job = PrintJob.FromRecordJson(entry.JobJson, entry.TemplateId);
            if (currentDesign)
            {
                // A job with no template id is treated like a deleted template, because only a
                // saved template can supply a current design.
                var fresh = entry.TemplateId is { } id ? AppServices.Db.LoadTemplate(id) : null;
                if (fresh is null)
                {
                    MainWindow.Toast("That label is no longer saved — use Reprint exactly");
                    return;
                }
                // Only the products and quantities are kept from the old job; the design comes
                // from the template as saved now, and the counter start is asked again from
                // CounterService.
                job = new PrintJob
                {
                    Design = fresh,
                    TemplateId = entry.TemplateId,
                    Rows = job.Rows,
                    Quantities = job.Quantities,
                    CounterStart = CounterService.Next(entry.TemplateId, fresh)
                };
            }
            var dialog = new Dialogs.PrintWindow(job) { Owner = Window.GetWindow(this), ExactReprint = !currentDesign };
            // History is reloaded only when the print dialog returns true, so a cancelled dialog
            // leaves the list as it was.
            if (dialog.ShowDialog() == true) Refresh();
        }
        catch (Exception ex)
        {
            MessageBox.Show(Window.GetWindow(this), "This job cannot be reprinted: " + ex.Message, "Reprint",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
