/*
 * The print dialogs. PrintWindow prints a whole job: each data row with its own tick and quantity,
 * on a label printer, a Windows driver printer, A4 sheets or a printer file. QuickPrintWindow
 * prints copies of the label on screen and can hand over to the batch window. Both build the
 * printer list the same way, run the job through PrintService and move the counter on after it,
 * except for an exact reprint from history, which prints the same numbers again.
 */
using Microsoft.Win32;
using SelnoVex.App.Printing;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Dialogs;

public sealed class PrintWindow : Window
{
    private readonly PrintJob _job;
    private readonly List<PrintRowItem> _rows;
    private readonly ComboBox _printer = PrinterList();
    private readonly TextBox _copies = new() { Text = "1", Width = 80, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBox _skip = new() { Text = "0", Width = 80, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };

    /// <summary>Set by history's "Reprint exactly": the same numbers print again, so the stored
    /// counter is left as it is.</summary>
    public bool ExactReprint { get; init; }

    public PrintWindow(PrintJob job)
    {
        _job = job;
        Title = "Print — " + job.Design.Name;
        Width = 560; SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        _rows = job.Rows.Select((r, i) => new PrintRowItem
        {
            Row = r, Title = r.Values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? "Row " + (i + 1),
            Details = string.Join(" · ", r.Values.Where(v => !string.IsNullOrWhiteSpace(v)).Skip(1).Take(3)),
            Qty = i < job.Quantities.Count ? job.Quantities[i] : 1,
        }).ToList();

        var panel = new StackPanel { Margin = new Thickness(20) };
        panel.Children.Add(new TextBlock { Text = "Printer", Margin = new Thickness(0, 0, 0, 4) });
        panel.Children.Add(_printer);
        if (_rows.Count > 0)
        {
            var grid = new DataGrid { ItemsSource = _rows, AutoGenerateColumns = false, CanUserAddRows = false, MaxHeight = 360, Margin = new Thickness(0, 12, 0, 0) };
            grid.Columns.Add(new DataGridCheckBoxColumn { Header = "Print", Binding = new System.Windows.Data.Binding(nameof(PrintRowItem.Include)) });
            grid.Columns.Add(new DataGridTextColumn { Header = "Labels", Binding = new System.Windows.Data.Binding(nameof(PrintRowItem.Qty)) });
            grid.Columns.Add(new DataGridTextColumn { Header = "Row", Binding = new System.Windows.Data.Binding(nameof(PrintRowItem.Title)), IsReadOnly = true });
            grid.Columns.Add(new DataGridTextColumn { Header = "Details", Binding = new System.Windows.Data.Binding(nameof(PrintRowItem.Details)), IsReadOnly = true });
            panel.Children.Add(grid);
        }
        else
        {
            panel.Children.Add(new TextBlock { Text = "Labels", Margin = new Thickness(0, 12, 0, 4) });
            _copies.Text = Math.Max(1, job.Quantities.FirstOrDefault()).ToString();
            panel.Children.Add(_copies);
        }
        if (job.Design.Target == PrintTarget.A4Sheet)
        {
            panel.Children.Add(new TextBlock { Text = "Labels already used on the first sheet", Margin = new Thickness(0, 12, 0, 4) });
            _skip.Text = job.SkipPositions.ToString();
            panel.Children.Add(_skip);
        }
        panel.Children.Add(_status);
        var print = new Button { Content = "Print", IsDefault = true, Style = (Style)Application.Current.FindResource("Primary") };
        print.Click += async (_, _) =>
        {
            var rows = _rows.Where(r => r.Include && r.Qty > 0).ToList();
            var run = new PrintJob
            {
                Design = _job.Design, TemplateId = _job.TemplateId, CounterStart = _job.CounterStart,
                Counter = _job.Counter,
                SkipPositions = _job.Design.Target == PrintTarget.A4Sheet && int.TryParse(_skip.Text, out var used) ? Math.Max(0, used) : _job.SkipPositions,
                Rows = rows.Select(r => r.Row).ToList(),
                Quantities = _rows.Count > 0 ? rows.Select(r => r.Qty).ToList() : [int.TryParse(_copies.Text, out var n) ? n : 1],
            };
            print.IsEnabled = false;
            try
            {
                if (await Send(this, _printer, run, m => _status.Text = m, !ExactReprint)) DialogResult = true;
            }
            catch (Exception ex) { _status.Text = ex.Message; }
            finally { print.IsEnabled = true; }
        };
        panel.Children.Add(DialogBase.Buttons(new Button { Content = "Cancel", IsCancel = true }, print));
        Content = panel;
    }

    /// <summary>Saved label printers first (the default selected), then each Windows printer
    /// through its driver, then A4 sheets and a printer file.</summary>
    internal static ComboBox PrinterList()
    {
        var choices = AppServices.Db.ListPrinters()
            .OrderByDescending(p => p.IsDefault)
            .Select(p => new PrinterChoice { Kind = PrinterChoice.Kinds.LabelPrinter, Profile = p })
            .Concat(PrintService.InstalledPrinters().Select(n => new PrinterChoice { Kind = PrinterChoice.Kinds.Driver, DriverPrinter = n }))
            .Append(new PrinterChoice { Kind = PrinterChoice.Kinds.Sheet })
            .Append(new PrinterChoice { Kind = PrinterChoice.Kinds.File })
            .ToList();
        return new ComboBox { ItemsSource = choices, SelectedIndex = 0 };
    }

    /// <summary>Prints the job on the chosen target and, unless told not to, moves the counter on;
    /// false when nothing was sent.</summary>
    internal static async Task<bool> Send(Window owner, ComboBox printer, PrintJob job, Action<string> status, bool moveCounter = true)
    {
        if (printer.SelectedItem is not PrinterChoice c) return false;
        var warnings = new List<string>();
        int printed;
        switch (c.Kind)
        {
            case PrinterChoice.Kinds.LabelPrinter:
                if (!PrinterStatusService.ConfirmRoll(owner, c.Profile!, job.Design.Stock)) return false;
                printed = await PrintService.PrintAsync(job, c.Profile!, warnings, new Progress<string>(status), default, c.Profile!.CheckStatus);
                break;
            case PrinterChoice.Kinds.Driver:
                printed = PrintService.PrintViaDriver(job, c.DriverPrinter!, warnings, 0, job.Design.Target == PrintTarget.A4Sheet);
                break;
            case PrinterChoice.Kinds.Sheet:
                if (!PrintService.PrintSheets(job, owner)) return false;
                printed = job.TotalLabels;
                break;
            default:
                // A printer file is a finished print job, so it passes the same licence and edition checks.
                if (!Edition.CanPrintDesign(owner, job.Design)) return false;
                var profile = AppServices.DefaultPrinter() ?? new SelnoVex.Core.Printing.PrinterProfile();
                var save = new SaveFileDialog { Filter = "Printer file (*.prn)|*.prn", FileName = job.Design.Name + ".prn" };
                if (save.ShowDialog(owner) != true) return false;
                await System.IO.File.WriteAllBytesAsync(save.FileName, await PrintService.BuildFileAsync(job, profile, warnings, new Progress<string>(status)));
                printed = job.TotalLabels;
                break;
        }
        if (moveCounter) CounterService.AfterPrint(job.TemplateId, job.Design, job.CounterStart, printed);
        if (warnings.Count > 0) MessageBox.Show(owner, string.Join("\n", warnings.Distinct()), "Printed with warnings");
        MainWindow.Toast($"{printed} label{(printed == 1 ? "" : "s")} printed");
        return true;
    }
}

public sealed class QuickPrintWindow : Window
{
    /// <summary>Set when the user asked for the batch window instead.</summary>
    public bool WantsBatch { get; private set; }

    public QuickPrintWindow(LabelDocument doc, IReadOnlyDictionary<string, string>? row, long? templateId, long counterStart)
    {
        Title = "Print — " + doc.Name;
        Width = 420; SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var printer = PrintWindow.PrinterList();
        var copies = new TextBox { Text = "1", Width = 80, HorizontalAlignment = HorizontalAlignment.Left };
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        var panel = new StackPanel { Margin = new Thickness(20) };
        panel.Children.Add(new TextBlock { Text = "Printer", Margin = new Thickness(0, 0, 0, 4) });
        panel.Children.Add(printer);
        panel.Children.Add(new TextBlock { Text = "Copies", Margin = new Thickness(0, 12, 0, 4) });
        panel.Children.Add(copies);
        panel.Children.Add(status);
        var batch = new Button { Content = "Print with data…" };
        batch.Click += (_, _) => { WantsBatch = true; DialogResult = false; };
        var print = new Button { Content = "Print", IsDefault = true, Style = (Style)Application.Current.FindResource("Primary") };
        print.Click += async (_, _) =>
        {
            var job = new PrintJob
            {
                Design = doc, TemplateId = templateId, CounterStart = counterStart,
                Rows = row == null ? [] : [row],
                Quantities = [int.TryParse(copies.Text, out var n) ? n : 1],
            };
            print.IsEnabled = false;
            try { if (await PrintWindow.Send(this, printer, job, m => status.Text = m)) DialogResult = true; }
            catch (Exception ex) { status.Text = ex.Message; }
            finally { print.IsEnabled = true; }
        };
        panel.Children.Add(DialogBase.Buttons(batch, new Button { Content = "Cancel", IsCancel = true }, print));
        Content = panel;
    }
}
