/*
 * Shows a modal dialog that loads a ZPL file, turns it into label designs through
 * ZplImport.Convert, and previews each label. It can also send the file's raw bytes to a printer
 * set up for ZPL over raw LAN or USB. Open decodes the file, checks it for ^XA and picks the
 * guessed dpi, which leads to Convert. Convert fills the label list, and selecting a label runs
 * ShowSelected. The fields _zpl, _bytes and _file are shared by conversion and sending. Update
 * recomputes which buttons are enabled after each of these steps. Show returns the label only when
 * the Open in Designer button closed the dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Dialogs;

/// <summary>Opening a .zpl file: it can be sent to a ZPL printer as it is, or brought into the
/// Designer as a label.</summary>
public sealed class ZplImportWindow : Window
{
    /// <summary>
    /// Decoded text of the loaded file, used for conversion, the ^XA check and the format count;
    /// empty means no file has been accepted yet.
    /// </summary>
    private string _zpl = "";
    /// <summary>
    /// The file's bytes exactly as read, which are what gets sent to the printer.
    /// </summary>
    private byte[] _bytes = System.Array.Empty<byte>();
    private string _file = "";
    private ZplImportResult? _result;

    private readonly TextBlock _fileText;
    private readonly ComboBox _dpi;
    private readonly ListBox _labels;
    private readonly Image _preview;
    private readonly TextBlock _info, _warnings;
    private readonly ComboBox _printer;
    private readonly Button _send, _open;
    private readonly TextBlock _status;

    /// <summary>
    /// FindResource throws if the key is missing from the application resources, so each style and
    /// brush key used here must exist there.
    /// </summary>
    private static Style St(string key) => (Style)Application.Current.FindResource(key);
    private static System.Windows.Media.Brush Br(string key) => (System.Windows.Media.Brush)Application.Current.FindResource(key);

    /// <summary>The label the user chose to build on.</summary>
    public LabelDocument? Picked { get; private set; }

    private ZplImportWindow(Window? owner, string? file)
    {
        Owner = owner;
        Title = "Open a ZPL file";
        Style = St("AppWindow");
        Width = 900; Height = 680;
        ShowInTaskbar = false; AllowDrop = true;
        WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        ScreenFit.Fit(this, 0.95);

        _fileText = new TextBlock { Style = St("Hint"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 0, 0) };

        _dpi = new ComboBox { Width = 170 };
        // Each item's Tag holds the dpi as an int, and Open and Convert cast it back.
        foreach (var d in new[] { 203, 300, 600 })
            _dpi.Items.Add(new ComboBoxItem { Content = $"Written for {d} dpi", Tag = d });
        // Positions in ZPL are printer dots, so a new resolution changes the label size and the
        // file must be converted again.
        _dpi.SelectionChanged += (_, _) => Convert();

        _labels = new ListBox { Width = 260 };
        {
            // The item template is built in code so that each list entry shows the label's Name
            // property.
            var f = new System.Windows.FrameworkElementFactory(typeof(TextBlock));
            f.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Name"));
            f.SetValue(MarginProperty, new Thickness(2, 4, 2, 4));
            _labels.ItemTemplate = new System.Windows.DataTemplate { VisualTree = f };
        }
        _labels.SelectionChanged += (_, _) => ShowSelected();

        _preview = new Image { Stretch = System.Windows.Media.Stretch.Uniform, MaxHeight = 380 };
        _info = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        _warnings = new TextBlock { Foreground = Br("Danger"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0), FontSize = 12 };

        _printer = new ComboBox { MinWidth = 240 };
        _send = new Button { Content = "Send to printer as it is", Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(8, 0, 0, 0) };
        _open = new Button { Content = "Open in Designer", Style = St("Primary"), Padding = new Thickness(14, 6, 14, 6) };
        _status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };

        // Only printers this app can send ZPL to directly.
        var zebra = AppServices.Db.ListPrinters()
            .Where(p => p.Language == PrinterLanguage.ZPL && p.Connection is PrinterConnection.Network or PrinterConnection.UsbRaw)
            .ToList();
        _printer.ItemsSource = zebra;
        // The default printer is preferred, otherwise the first one; with an empty list this is
        // null, which also keeps Update from enabling Send.
        _printer.SelectedItem = zebra.FirstOrDefault(p => p.IsDefault) ?? zebra.FirstOrDefault();
        if (zebra.Count == 0)
        {
            _send.IsEnabled = _printer.IsEnabled = false;
            _status.Text = "No printer is set to ZPL in Settings → Printers, so the file can't be sent as it is. "
                         + "Open it in the Designer to print it on any printer.";
            _status.Foreground = Br("Muted");
        }

        _open.Visibility = AppServices.IsAdmin ? Visibility.Visible : Visibility.Collapsed;

        _send.Click += async (_, _) => await SendAsync();
        _open.Click += (_, _) =>
        {
            // Setting DialogResult to true closes the dialog, and Show then returns Picked.
            if (_labels.SelectedItem is LabelDocument d) { Picked = d; DialogResult = true; }
        };
        Drop += (_, e) =>
        {
            // Only the first dropped file is opened.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] f && f.Length > 0) Open(f[0]);
        };
        // Opening waits until the window is loaded, so the file dialog opens over this window and
        // any error appears in a visible status line.
        Loaded += (_, _) =>
        {
            if (file != null) Open(file);
            else Browse();
        };

        Content = BuildLayout();
        // Runs with no file loaded yet, so both Send and Open in Designer start disabled.
        Update();
    }

    /// <summary>Shows the window. Returns the label to open in the Designer, or null.</summary>
    public static LabelDocument? Show(Window? owner, string? file = null)
    {
        var w = new ZplImportWindow(owner, file);
        // The Close button is IsCancel, so closing with it or with Esc gives no label.
        return w.ShowDialog() == true ? w.Picked : null;
    }

    /// <summary>
    /// The DockPanel docks children in the order they are added: top, bottom, then the list on the
    /// left, and the last child, the preview scroller, fills the rest.
    /// </summary>
    private object BuildLayout()
    {
        var root = new DockPanel { Margin = new Thickness(18) };

        var top = new StackPanel();
        top.Children.Add(new TextBlock { Text = "Open a ZPL file", Style = St("H1") });
        top.Children.Add(new TextBlock
        {
            Style = St("Hint"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 8),
            Text = "ZPL is the printer language of Zebra and compatible printers (.zpl, .prn or .txt files from ZebraDesigner, couriers or older systems). "
                 + "Send it to a ZPL printer as it is, or open it as a label design you can change and print on any printer."
        });
        var pick = new Button { Content = "Open file…", Padding = new Thickness(12, 5, 12, 5) };
        pick.Click += (_, _) => Browse();
        // The button takes the DockPanel's default left dock, and the file name fills the
        // remaining width.
        var browse = new DockPanel();
        browse.Children.Add(pick);
        browse.Children.Add(_fileText);
        top.Children.Add(browse);

        var dpiRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 8) };
        dpiRow.Children.Add(new TextBlock { Text = "Printer resolution  ", VerticalAlignment = VerticalAlignment.Center });
        dpiRow.Children.Add(_dpi);
        dpiRow.Children.Add(new TextBlock { Text = "  Positions are in printer dots, so this sets the size. It is guessed from the file.", Style = St("Hint"), VerticalAlignment = VerticalAlignment.Center });
        top.Children.Add(dpiRow);
        DockPanel.SetDock(top, Dock.Top);
        root.Children.Add(top);

        // Printing the file as it is. That doesn't need a design at all, so it sits at the bottom.
        var send = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
        var sendRow = new WrapPanel();
        sendRow.Children.Add(new TextBlock { Text = "ZPL printer ", VerticalAlignment = VerticalAlignment.Center });
        sendRow.Children.Add(_printer);
        sendRow.Children.Add(_send);
        send.Children.Add(sendRow);
        send.Children.Add(_status);
        var bottom = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        bottom.Children.Add(new Button { Content = "Close", IsCancel = true, MinWidth = 90, Margin = new Thickness(0, 0, 8, 0) });
        bottom.Children.Add(_open);
        send.Children.Add(bottom);
        DockPanel.SetDock(send, Dock.Bottom);
        root.Children.Add(send);

        // The labels in the file.
        DockPanel.SetDock(_labels, Dock.Left);
        root.Children.Add(_labels);

        var right = new StackPanel { Margin = new Thickness(14, 0, 0, 0) };
        right.Children.Add(new Border { Background = Br("Stage"), CornerRadius = new CornerRadius(8), Padding = new Thickness(12),
            Child = new Border { Background = System.Windows.Media.Brushes.White, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Child = _preview } });
        right.Children.Add(_info);
        right.Children.Add(_warnings);
        root.Children.Add(new System.Windows.Controls.ScrollViewer { Content = right, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

        return root;
    }

    private void Browse()
    {
        var d = new OpenFileDialog
        {
            Filter = "ZPL files (*.zpl;*.prn;*.txt)|*.zpl;*.prn;*.txt|All files|*.*",
            Title = "Open a ZPL file"
        };
        if (d.ShowDialog(this) == true) Open(d.FileName);
    }

    private void Open(string file)
    {
        try
        {
            var bytes = File.ReadAllBytes(file);
            string zpl;
            // Strict UTF-8 throws on invalid bytes, and Latin-1 then maps every byte to one
            // character. For example, a lone 0xE9 byte fails UTF-8 and becomes é.
            try { zpl = new System.Text.UTF8Encoding(false, true).GetString(bytes); }
            catch { zpl = System.Text.Encoding.Latin1.GetString(bytes); }

            // A rejected file leaves the previously loaded file, its labels and its state
            // unchanged.
            if (!zpl.Contains("^XA", StringComparison.OrdinalIgnoreCase))
            {
                _status.Text = "This file has no ZPL labels in it (no ^XA). It may be in another printer language.";
                _status.Foreground = Br("Danger");
                return;
            }
            _zpl = zpl; _bytes = bytes; _file = file;
            _fileText.Text = Path.GetFileName(file);
            var guessed = ZplImport.GuessDpi(zpl);
            // First needs the guessed dpi to be 203, 300 or 600; any other value throws, and the
            // catch below reports it.
            _dpi.SelectedItem = _dpi.Items.Cast<ComboBoxItem>().First(i => (int)i.Tag! == guessed);
            // When the guessed dpi equals the current selection, no SelectionChanged event fires,
            // so Convert is called here as well; when it differs, Convert runs twice.
            Convert();
        }
        catch (Exception ex) { _status.Text = "This file cannot be opened: " + ex.Message; _status.Foreground = Br("Danger"); }
    }

    private void Convert()
    {
        // Guards against dpi changes before any file is loaded.
        if (string.IsNullOrEmpty(_zpl) || _dpi.SelectedItem is not ComboBoxItem i) return;
        _result = ZplImport.Convert(_zpl, (int)i.Tag!, Path.GetFileNameWithoutExtension(_file));
        _labels.ItemsSource = _result.Labels;
        // Selecting the first label triggers ShowSelected, which fills the preview and the info
        // line.
        _labels.SelectedIndex = _result.Labels.Count > 0 ? 0 : -1;
        // Two warnings A and B give "⚠ A", a new line, then "⚠ B".
        _warnings.Text = _result.Warnings.Count == 0 ? "" : "⚠ " + string.Join("\n⚠ ", _result.Warnings);
        if (_result.Labels.Count == 0) { _info.Text = "No labels could be read from this file."; _preview.Source = null; }
        Update();
    }

    private void ShowSelected()
    {
        // With no selection the preview clears but the info text is kept, so the "no labels"
        // message from Convert stays visible.
        if (_labels.SelectedItem is not LabelDocument d) { _preview.Source = null; Update(); return; }
        try
        {
            _preview.Source = SelnoVex.App.Rendering.Rasterizer.FromPng(SelnoVex.App.Rendering.Rasterizer.Thumbnail(d, 420));
            // Null sample data counts as empty text, so it gives no rows. One row reads "1 row of
            // data", three read "3 rows of data", and zero leaves the part out.
            var rows = SelnoVex.Core.Data.TableReader.ParseCsv(d.SampleData ?? "").Rows.Count;
            _info.Text = $"{d.Name} · {d.Stock.WidthMm:0.#} × {d.Stock.HeightMm:0.#} mm · {d.Elements.Count} items"
                       + (rows > 0 ? $" · {rows} row{(rows == 1 ? "" : "s")} of data" : "")
                       + ". Fonts are matched to Arial, so check text sizes in the Designer.";
        }
        catch (Exception ex) { _info.Text = ex.Message; }
        Update();
    }

    private void Update()
    {
        // Sending needs only a loaded file and a printer, not a converted label.
        _send.IsEnabled = !string.IsNullOrEmpty(_zpl) && _printer.SelectedItem != null;
        _open.IsEnabled = _labels.SelectedItem != null;
    }

    private async Task SendAsync()
    {
        if (_printer.SelectedItem is not PrinterProfile p || string.IsNullOrEmpty(_zpl)) return;
        // The licence is checked before the button is disabled, so a refusal leaves the dialog as
        // it was.
        if (!AppServices.License.CanPrint) { _status.Text = AppServices.License.Message; _status.Foreground = Br("Danger"); return; }
        // Prevents a second send while this one is awaited; Update in the finally block restores
        // the state.
        _send.IsEnabled = false;
        try
        {
            // The readiness check reports progress through the status line. If it returns false
            // the status is cleared and nothing is sent, and the finally block still runs.
            if (!await SelnoVex.App.Printing.PrinterStatusService.EnsureReadyAsync(this, p, m => _status.Text = m)) { _status.Text = ""; return; }
            // The raw bytes are sent instead of the decoded text, so the printer gets the file
            // byte for byte whichever decoding was used.
            await PrinterTransport.SendAsync(p, _bytes, "SelnoVex Designer Pro - " + Path.GetFileName(_file));
            // Each ^XA, in any case, counts as one format, so a file with three gives "3 formats".
            var n = System.Text.RegularExpressions.Regex.Matches(_zpl, @"\^XA", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count;
            _status.Text = $"Sent {Path.GetFileName(_file)} ({n} format{(n == 1 ? "" : "s")}) to {p.Name}.";
            _status.Foreground = Br("Muted");
            MainWindow.Toast("ZPL file sent to " + p.Name);
        }
        catch (Exception ex) { _status.Text = "Could not send: " + ex.Message; _status.Foreground = Br("Danger"); }
        finally { Update(); }
    }
}
