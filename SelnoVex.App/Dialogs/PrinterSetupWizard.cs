/*
 * Runs a five-page modal dialog that collects a label printer's connection, language, resolution,
 * label size, print offsets and darkness, then saves the printer with one roll preset. The
 * constructor builds every page once, and Go switches between them using the shared _step index.
 * Next runs Check for the current page, probes a network address when leaving the first page, and
 * on the last page saves and closes. The test buttons on pages two to four go through SendAsync.
 * SendAsync calls ApplyConnection and then Current, so each test job uses a copy of the working
 * profile _p built from whatever the controls hold right now.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Dialogs;

/// <summary>
/// First-run assistant for a label printer. Five plain-language steps, each with a Test print so the
/// person can confirm their printer answers before using it.
///
/// Everything chosen is remembered; Back works; the jargon is explained in the page text.
/// </summary>
public sealed class PrinterSetupWizard : Window
{
    /// <summary>
    /// FindResource throws when the key is missing, so every style and brush key used below must
    /// exist in the application resources.
    /// </summary>
    static Style St(string key) => (Style)Application.Current.FindResource(key);
    static Brush Br(string key) => (Brush)Application.Current.FindResource(key);
    /// <summary>
    /// Stays null until the save step in NextAsync sets it just before closing the dialog with a
    /// true result.
    /// </summary>
    public PrinterProfile Saved { get; private set; } = null!;

    /// <summary>
    /// Working profile that ApplyConnection and Current write into. Callers never get it directly:
    /// Current hands out a JSON copy.
    /// </summary>
    private readonly PrinterProfile _p = new() { Name = "Label printer", Connection = PrinterConnection.UsbRaw, Port = 9100 };
    /// <summary>
    /// Supplies the starting text of the label size boxes and the fallback values that TestStock
    /// uses when a box cannot be parsed.
    /// </summary>
    private readonly RollPreset _roll = new() { Name = "50 × 30 labels", WidthMm = 50, HeightMm = 30, GapMm = 2 };
    /// <summary>
    /// One progress pill per title is drawn by ShowSteps, so this list must stay in the same order
    /// as _pages.
    /// </summary>
    private readonly string[] _titles = { "Connect", "Printer language", "Your labels", "Line it up", "Finish" };

    private readonly ContentControl _page = new();
    private readonly StackPanel _steps = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 14) };
    private readonly TextBlock _error = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
    private readonly Button _back = new() { Content = "← Back", MinWidth = 90 };
    private readonly Button _next = new() { Content = "Next →", MinWidth = 110 };

    /// <summary>
    /// Filled once in the constructor and indexed by _step. Its length decides which page is last
    /// and gets the Save button.
    /// </summary>
    private readonly UIElement[] _pages;
    /// <summary>
    /// Changed only through Go, which keeps it between 0 and the last page index.
    /// </summary>
    private int _step;

    // ---- connection page ----
    private readonly RadioButton _usb = new() { Content = "USB cable", GroupName = "conn", IsChecked = true };
    private readonly RadioButton _net = new() { Content = "Network (Ethernet or Wi-Fi)", GroupName = "conn" };
    /// <summary>
    /// Items are the plain name strings returned for installed Windows printers. ApplyConnection
    /// stores the selected one as WindowsPrinterName.
    /// </summary>
    private readonly ComboBox _winPrinter = new() { MinWidth = 340 };          // The printer as Windows names it
    private readonly TextBox _host = new() { Width = 160 };
    private readonly TextBox _port = new() { Width = 70, Text = "9100" };
    /// <summary>
    /// Holds the FoundPrinter results of the last scan. Selecting one copies its host and port into
    /// the editable boxes below.
    /// </summary>
    private readonly ListBox _found = new() { Height = 120, Margin = new Thickness(0, 6, 0, 0) };
    private readonly ProgressBar _scanBar = new() { Height = 6, Margin = new Thickness(0, 6, 0, 0), Visibility = Visibility.Collapsed };
    private readonly Button _scan = new() { Content = "Search the network", Padding = new Thickness(10, 4, 10, 4) };
    private readonly StackPanel _usbPanel = new(), _netPanel = new();

    // ---- language page ----
    private readonly RadioButton _tspl = new() { Content = "The TSPL test printed", GroupName = "lang" };
    private readonly RadioButton _zpl = new() { Content = "The ZPL test printed", GroupName = "lang" };
    private readonly RadioButton _cpcl = new() { Content = "The CPCL test printed (mobile printers)", GroupName = "lang" };
    private readonly RadioButton _neither = new() { Content = "Neither printed properly", GroupName = "lang" };
    /// <summary>
    /// 203 is preselected, and Current maps anything other than the 300 choice to 203.
    /// </summary>
    private readonly RadioButton _dpi203 = new() { Content = "203 dpi (most label printers)", GroupName = "dpi", IsChecked = true };
    private readonly RadioButton _dpi300 = new() { Content = "300 dpi (high resolution)", GroupName = "dpi" };
    /// <summary>
    /// Its text is set when "Neither" is checked and cleared when any language is checked, so it
    /// only explains the current choice.
    /// </summary>
    private readonly TextBlock _neitherHelp = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(22, 4, 0, 0), FontSize = 12 };

    // ---- labels page ----
    private readonly TextBox _w = new() { Width = 70 }, _h = new() { Width = 70 }, _gap = new() { Width = 70 }, _cols = new() { Width = 70, Text = "1" };
    private readonly ComboBox _media = new() { Width = 220 };

    // ---- align page ----
    private readonly TextBox _ox = new() { Width = 70, Text = "0" }, _oy = new() { Width = 70, Text = "0" };
    /// <summary>
    /// Snaps to whole steps from 1 to 15, so the cast to int in Current loses nothing.
    /// </summary>
    private readonly Slider _dark = new() { Minimum = 1, Maximum = 15, Value = 8, Width = 220, IsSnapToTickEnabled = true, TickFrequency = 1 };
    private readonly TextBlock _darkText = new() { Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };

    // ---- finish page ----
    private readonly TextBox _name = new() { MinWidth = 300 };
    private readonly TextBox _rollName = new() { MinWidth = 300 };
    private readonly CheckBox _default = new() { Content = "Use as the default printer" };
    private readonly CheckBox _status = new() { Content = "Check the printer is ready before printing (paper, lid, pause)", IsChecked = true };
    private readonly TextBlock _summary = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0) };

    /// <summary>
    /// Field order matters here: each page builder adds existing field controls to its page and
    /// wires their events. That means _pages can only be built after all field initialisers have
    /// run.
    /// </summary>
    private PrinterSetupWizard(Window owner)
    {
        Owner = owner;
        Title = "Set up a label printer";
        Style = St("AppWindow");
        Width = 760; Height = 640; ShowInTaskbar = false;
        ResizeMode = ResizeMode.CanResize;                 // Resizable: a small screen or large text scale into view
        WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        ScreenFit.Fit(this, 0.95);
        _error.Foreground = Br("Danger");
        _next.Style = St("Primary");
        // The new printer is offered as the default only when the database holds no printers yet,
        // so the first printer set up becomes the default unless this box is unticked.
        _default.IsChecked = !AppServices.Db.ListPrinters().Any();

        // Declare the pages after the fields they read, otherwise their initialisers run while those
        // fields are still null and silently do nothing.
        _pages = new UIElement[] { ConnectPage(), LanguagePage(), LabelsPage(), AlignPage(), FinishPage() };

        var dock = new DockPanel { Margin = new Thickness(20) };
        var header = new StackPanel();
        header.Children.Add(new TextBlock { Text = "Set up a label printer", Style = St("H1") });
        header.Children.Add(_steps);
        DockPanel.SetDock(header, Dock.Top);
        dock.Children.Add(header);

        var footer = new DockPanel { Margin = new Thickness(0, 10, 0, 0) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 90 };
        DockPanel.SetDock(cancel, Dock.Left);
        footer.Children.Add(cancel);
        var right = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        right.Children.Add(_back); right.Children.Add(new Border { Width = 8 }); right.Children.Add(_next);
        footer.Children.Add(right);
        var bottom = new StackPanel();
        bottom.Children.Add(_error);
        bottom.Children.Add(footer);
        DockPanel.SetDock(bottom, Dock.Bottom);
        dock.Children.Add(bottom);

        // Added last, so the DockPanel gives it all the space left between header and footer. Long
        // pages scroll instead of pushing the buttons off screen.
        dock.Children.Add(new ScrollViewer { Content = _page, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(0, 0, 8, 0) });

        Content = dock;
        // Back simply moves one page down; Go clamps the index and the button is disabled on the
        // first page anyway.
        _back.Click += (_, _) => Go(_step - 1);
        _next.Click += async (_, _) => await NextAsync();
        // Shows the first page and sets the button states and step pills for it.
        Go(0);
    }

    public static PrinterProfile Run(Window owner)
    {
        var wizard = new PrinterSetupWizard(owner);
        // ShowDialog returns true only when NextAsync sets DialogResult after a successful save.
        // Cancel, or closing the window, returns null to the caller.
        return wizard.ShowDialog() == true ? wizard.Saved : null!;
    }

    // ----- helpers -----

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static TextBlock H(string text) => new()
    {
        Text = text, FontSize = 17, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6)
    };

    static TextBlock P(string text, double top = 0) => new()
    {
        Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, top, 0, 6)
    };

    static TextBlock Hint(string text, double left = 0) => new()
    {
        Text = text, Style = St("Hint"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(left, 0, 0, 6)
    };

    /// <summary>
    /// Lays items out in a row and centres them vertically. Items whose margin is still all zero
    /// get 8 units of right spacing, and items given their own margin keep it.
    /// </summary>
    static StackPanel Line(params UIElement[] items)
    {
        var s = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
        foreach (var it in items)
        {
            if (it is FrameworkElement f)
            {
                f.VerticalAlignment = VerticalAlignment.Center;
                if (f.Margin == default) f.Margin = new Thickness(0, 0, 8, 0);
            }
            s.Children.Add(it);
        }
        return s;
    }

    /// <summary>
    /// A width of 0 leaves the text block at its natural width. Column labels pass 150 so the input
    /// boxes line up.
    /// </summary>
    static TextBlock L(string text, double width = 0)
    {
        var t = new TextBlock { Text = text };
        if (width > 0) t.Width = width;
        return t;
    }

    /// <summary>Sends a test job and reports what happened instead of leaving the person guessing.</summary>
    static Button Action(string text, Func<Task> run, TextBlock note)
    {
        var b = new Button { Content = text, Padding = new Thickness(10, 5, 10, 5), Margin = new Thickness(0, 0, 8, 0) };
        // The button is disabled while its job runs so a second click cannot send a duplicate job.
        // Any exception ends up as red text in the note instead of escaping the click handler.
        b.Click += async (_, _) =>
        {
            b.IsEnabled = false;
            try { note.Foreground = Br("Muted"); note.Text = "Sending…"; await run(); }
            catch (Exception ex) { note.Foreground = Br("Danger"); note.Text = ex.Message; }
            finally { b.IsEnabled = true; }
        };
        return b;
    }

    static TextBlock Note() => new() { TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(0, 4, 0, 8) };

    /// <summary>
    /// Rebuilds the pills from scratch on each page change. For example, on step 2 the first two
    /// pills use the soft accent with a tick, the third uses the accent, and the last two stay
    /// plain.
    /// </summary>
    private void ShowSteps()
    {
        _steps.Children.Clear();
        for (var i = 0; i < _titles.Length; i++)
        {
            var current = i == _step;
            var done = i < _step;
            _steps.Children.Add(new Border
            {
                Background = current ? Br("Accent") : done ? Br("AccentSoft") : Br("RowAlt"),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(10, 3, 10, 3),
                Margin = new Thickness(0, 6, 6, 0),
                Child = new TextBlock
                {
                    Text = $"{i + 1}  {_titles[i]}" + (done ? "  ✓" : ""),
                    Foreground = current ? Br("OnAccent") : Br("Fg"),
                    FontSize = 12
                }
            });
        }
    }

    /// <summary>
    /// The single place that changes the visible page. It clears the old error, updates Back and
    /// Next, and refreshes the step pills.
    /// </summary>
    private void Go(int step)
    {
        _step = Math.Clamp(step, 0, _pages.Length - 1);
        _error.Text = "";
        _page.Content = _pages[_step];
        _back.IsEnabled = _step > 0;
        _next.Content = _step == _pages.Length - 1 ? "Save printer" : "Next →";
        // Index 4 is the finish page. Filling the summary on entry also supplies default printer
        // and roll names if those boxes are empty.
        if (_step == 4) UpdateSummary();
        ShowSteps();
    }

    // ================= Page 1: connect =================
    private UIElement ConnectPage()
    {
        var page = new StackPanel();
        page.Children.Add(H("How is the printer connected?"));
        page.Children.Add(Line(_usb, _net));

        _usbPanel.Children.Add(P("Choose the printer as it is named in Windows:", 8));
        var refreshWin = new Button { Content = "Refresh", Padding = new Thickness(8, 2, 8, 2) };
        refreshWin.Click += (_, _) => FillWindowsPrinters();
        _usbPanel.Children.Add(Line(_winPrinter, refreshWin));
        _usbPanel.Children.Add(Hint("Not in the list? Install the printer's Windows driver first (from its CD or the " +
            "maker's website), switch it on and press Refresh."));
        // Filled during construction so the USB list already has a selection before the page is
        // first shown.
        FillWindowsPrinters();

        _netPanel.Children.Add(P("Find the printer on your network, or type its IP address:", 8));
        _scan.Click += async (_, _) => await ScanAsync();
        _netPanel.Children.Add(Line(_scan));
        _netPanel.Children.Add(_scanBar);
        _netPanel.Children.Add(_found);
        // Only the host and port boxes are read later by ApplyConnection and Check, so the list
        // selection just prefills them and the person can still edit them.
        _found.SelectionChanged += (_, _) =>
        {
            if (_found.SelectedItem is FoundPrinter f)
            {
                _host.Text = f.Host;
                _port.Text = f.Port.ToString(Inv);
            }
        };
        _netPanel.Children.Add(Line(L("IP address", 90), _host, L("Port"), _port));
        _netPanel.Children.Add(Hint("Tip: most printers print a self-test page showing their IP address when you " +
            "hold the Feed button while switching on."));

        page.Children.Add(_usbPanel);
        page.Children.Add(_netPanel);
        _usb.Checked += (_, _) => ConnectVisibility();
        _net.Checked += (_, _) => ConnectVisibility();
        // Applies the starting visibility once. USB is checked by default, so only the USB panel
        // shows at first.
        ConnectVisibility();
        return page;
    }

    private void ConnectVisibility()
    {
        _usbPanel.Visibility = _usb.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        _netPanel.Visibility = _net.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Keeps the earlier selection if that printer is still installed. Otherwise it picks the first
    /// name that looks like a label printer, or else the first name at all. For example, with the
    /// names "Office Laser" and "Thermal 4x6", the first fill picks "Thermal 4x6" because "thermal"
    /// matches. The selection is null if the list is empty.
    /// </summary>
    private void FillWindowsPrinters()
    {
        var chosen = _winPrinter.SelectedItem as string;
        var names = SelnoVex.App.Printing.PrintService.InstalledPrinters();
        _winPrinter.ItemsSource = names;
        _winPrinter.SelectedItem = names.Contains(chosen) ? chosen
            : names.FirstOrDefault(n => Regex(n, "label|thermal|xp-|tsc|zebra|tsp|barcode|godex|argox|ql-|zd")) ?? names.FirstOrDefault();
    }

    /// <summary>
    /// A null name is matched as an empty string, and the match ignores case.
    /// </summary>
    static bool Regex(string s, string pattern) => System.Text.RegularExpressions.Regex.IsMatch(s ?? "", pattern,
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    /// <summary>
    /// Disables the search button, shows and resets the progress bar, and clears old results. The
    /// finally block restores both even when the scan throws.
    /// </summary>
    private async Task ScanAsync()
    {
        _scan.IsEnabled = false;
        _scanBar.Visibility = Visibility.Visible;
        _scanBar.Value = 0;
        _found.ItemsSource = null;
        try
        {
            // Scans for port 9100 with a 400 ms timeout per try, and no cancellation token is
            // passed. The Progress object is created on the UI thread, so its reports update the
            // bar on that thread.
            var list = await NetworkScan.FindAsync(9100, new Progress<int>(v => _scanBar.Value = v), default, timeoutMs: 400);
            _found.ItemsSource = list;
            if (list.Count == 0) _error.Text = "No printers answered on this network. Check the printer is switched " +
                "on and on the same network as this computer, or type its IP address.";
            else
            {
                _error.Text = "";
                // Selecting the first result fires the SelectionChanged handler, which fills the
                // host and port boxes so Next can go ahead straight away.
                _found.SelectedIndex = 0;
            }
        }
        catch (Exception ex) { _error.Text = "Search failed: " + ex.Message; }
        finally { _scan.IsEnabled = true; _scanBar.Visibility = Visibility.Collapsed; }
    }

    // ================= Page 2: language =================
    private UIElement LanguagePage()
    {
        var page = new StackPanel();
        page.Children.Add(H("Which printer language does it use?"));
        page.Children.Add(P("Label printers understand TSPL (most printers), ZPL (Zebra and \"Zebra emulation\") or CPCL (mobile belt and handheld printers). Print a test in each and say which one came out with a box, writing and a barcode."));

        // The three test buttons share this note, so it shows the result of whichever test was
        // pressed last.
        var note = Note();
        // Each test forces its own language for that job only, so all three can be tried before
        // any language option is checked. TestStock reads the label size boxes, which still hold
        // the roll defaults at this point.
        page.Children.Add(Line(
            Action("1. Print TSPL test", () => SendAsync(PrinterLanguage.TSPL, p => PrinterEncoders.TestLabel(p, TestStock())), note),
            Action("2. Print ZPL test", () => SendAsync(PrinterLanguage.ZPL, p => PrinterEncoders.TestLabel(p, TestStock())), note),
            Action("3. Print CPCL test", () => SendAsync(PrinterLanguage.CPCL, p => PrinterEncoders.TestLabel(p, TestStock())), note)));
        page.Children.Add(note);

        page.Children.Add(_tspl);
        page.Children.Add(_zpl);
        page.Children.Add(_cpcl);
        page.Children.Add(_neither);
        page.Children.Add(_neitherHelp);
        // The help text depends on the connection chosen at the moment "Neither" is checked. With
        // USB the printer will go through its Windows driver; with a network connection Check
        // later blocks this choice.
        _neither.Checked += (_, _) => _neitherHelp.Text = _usb.IsChecked == true
            ? "We will print through the printer's own Windows driver instead. It is slower but works with any printer."
            : "Check the IP address and that the printer is set to TSPL or ZPL mode (see its manual), then try again.";
        _tspl.Checked += (_, _) => _neitherHelp.Text = "";
        _zpl.Checked += (_, _) => _neitherHelp.Text = "";
        _cpcl.Checked += (_, _) => _neitherHelp.Text = "";

        page.Children.Add(H("Resolution"));
        page.Children.Add(Line(_dpi203, _dpi300));
        page.Children.Add(Hint("It is on the printer's label or in its specification. If unsure, keep 203 dpi: the " +
            "alignment label in step 4 shows if it is wrong (its millimetre marks will not match a ruler)."));
        return page;
    }

    /// <summary>
    /// Builds the label size from the label page boxes. Any box that does not parse falls back to
    /// the roll default, so a width of "abc" gives 50 mm. Columns is fixed at 1 for test jobs.
    /// </summary>
    private LabelStock TestStock() => new()
    {
        WidthMm = D(_w, _roll.WidthMm), HeightMm = D(_h, _roll.HeightMm), GapMm = D(_gap, _roll.GapMm), Columns = 1
    };

    /// <summary>
    /// A comma is turned into a dot and the text is parsed with the invariant culture, so "1,5"
    /// gives 1.5. Thousands separators are not allowed, so "1,500" also gives 1.5.
    /// </summary>
    static double D(TextBox t, double fallback) => double.TryParse((t.Text ?? "").Replace(',', '.'),
        NumberStyles.Float, Inv, out var v) ? v : fallback;

    /// <summary>
    /// Builds and sends a job for whichever connection is chosen on the first page, so it works page by page
    /// during setup without having to save the printer first. <paramref name="language"/> overrides the printer
    /// language for that job (the language page tests each one in turn).
    /// </summary>
    private async Task SendAsync(PrinterLanguage? language, Func<PrinterProfile, byte[]> build, string what = "Test")
    {
        // Only jobs that use the chosen language, such as calibration, the test label or the
        // alignment label, are refused when a USB printer goes through its Windows driver. The
        // throw surfaces in the calling button's note. Language page tests pass a language and
        // still go through.
        if (language == null && _neither.IsChecked == true && _usb.IsChecked == true)
            throw new InvalidOperationException("This printer will print through its Windows driver, so it cannot take " +
                "these commands. Set the label size, darkness and calibration in the printer's Printing Preferences " +
                "in Windows instead, then press Next.");
        // ApplyConnection has to run before Current so the copy carries the connection chosen on
        // the first page.
        ApplyConnection();
        var target = Current();
        // The override changes only the copy, so the checked language option and _p are left
        // alone.
        if (language != null) target.Language = language.Value;
        // Native is only reached here when a language was forced, for example a language test
        // after "Neither" with USB. Such a test is sent as USB instead.
        if (target.Connection == PrinterConnection.WindowsDriver) target.Connection = PrinterConnection.UsbRaw;
        // The encoder gets the same copy that is sent, so the job uses the current resolution,
        // offsets, darkness and any forced language.
        await PrinterTransport.SendAsync(target, build(target), "SelnoVex Designer Pro " + what);
    }

    // ================= Page 3: labels =================
    private UIElement LabelsPage()
    {
        var page = new StackPanel();
        page.Children.Add(H("Which labels are loaded?"));
        page.Children.Add(P("Measure one label with a ruler (not the backing paper). The gap is the space between " +
            "two labels down the roll."));

        // Seeded once from the roll defaults when the page is built, so values typed later survive
        // Back and Next.
        _w.Text = _roll.WidthMm.ToString(Inv);
        _h.Text = _roll.HeightMm.ToString(Inv);
        _gap.Text = _roll.GapMm.ToString(Inv);
        page.Children.Add(Line(L("Label width", 150), _w, L("mm")));
        page.Children.Add(Line(L("Label height", 150), _h, L("mm")));
        page.Children.Add(Line(L("Gap between labels", 150), _gap, L("mm  (usually 2 or 3)")));
        page.Children.Add(Line(L("Labels across the roll", 150), _cols));

        // Item order matters: Current maps index 1 to black mark, 2 to continuous, and anything
        // else to gap sensing.
        foreach (var m in new[] { "Labels with gaps (most rolls)", "Black mark on the back", "Continuous (no gaps)" })
            _media.Items.Add(m);
        _media.SelectedIndex = 0;
        page.Children.Add(Line(L("Label type", 150), _media));

        var calibrateNote = Note();
        page.Children.Add(P("Now let the printer measure the labels, then print a test:", 10));
        // Both buttons pass no language, so they use the checked language option, or TSPL if none
        // is checked. They share one note.
        page.Children.Add(Line(
            Action("Measure labels", () => SendAsync(null, p => PrinterEncoders.Calibrate(p, TestStock()), "Calibration"), calibrateNote),
            Action("Print test label", () => SendAsync(null, p => PrinterEncoders.TestLabel(p, TestStock())), calibrateNote)));
        page.Children.Add(calibrateNote);
        page.Children.Add(Hint("Measure labels feeds a few labels while the printer learns where each one starts. Do it " +
            "whenever you load a different kind of roll. If a test label prints across two labels, measure again."));
        return page;
    }

    // ================= Page 4: align =================
    private UIElement AlignPage()
    {
        var page = new StackPanel();
        page.Children.Add(H("Line up the print"));
        page.Children.Add(P("Print the alignment label. It has millimetre marks along every edge, starting at 0 at " +
            "the edge of the label, a box and a cross in the middle."));
        var note = Note();
        // Each alignment print reads the offset boxes through Current, clamped to ±20 mm, so new
        // values can be tried without leaving the page.
        page.Children.Add(Line(Action("Print alignment label", () => SendAsync(null, p => PrinterEncoders.AlignmentJob(p, TestStock()), "Alignment label"), note)));
        page.Children.Add(note);

        page.Children.Add(new Border
        {
            Background = Br("RowAlt"), CornerRadius = new CornerRadius(6), Padding = new Thickness(12), Margin = new Thickness(0, 0, 0, 10),
            Child = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap, LineHeight = 20,
                Text = "Look at the LEFT edge:\n" +
                       "•  Marks cut off (the first mark you see is 1, 2 …): the print is too far left. Type that number in Move right.\n" +
                       "•  Blank space before the 0 mark: the print is too far right. Measure the space and type it with a minus, e.g. -1.5.\n" +
                       "Do the same with the TOP edge for Move down. Then print again until the 0 marks sit on the edges.\n" +
                       "Hold a ruler against the marks: if 10 marks are not 10 mm, go back and change the resolution."
            }
        });
        page.Children.Add(Line(L("Move print right", 150), _ox, L("mm  (minus = left)")));
        page.Children.Add(Line(L("Move print down", 150), _oy, L("mm  (minus = up)")));

        // Marks the ends of the range; for example 3 shows "3  (light)" and 13 shows "13  (very
        // dark)". The starting text is set by hand because this handler is only wired after the
        // slider already holds 8.
        _dark.ValueChanged += (_, _) => _darkText.Text = $"{_dark.Value:0}  " +
            (_dark.Value <= 5 ? "(light)" : _dark.Value >= 12 ? "(very dark)" : "");
        _darkText.Text = "8";
        page.Children.Add(Line(L("Darkness", 150), _dark, _darkText));
        page.Children.Add(Hint("Raise the darkness if the print is faint or grey; lower it if barcode bars run together."));
        return page;
    }

    // ================= Page 5: finish =================
    private UIElement FinishPage()
    {
        var page = new StackPanel();
        page.Children.Add(H("Name and save"));
        page.Children.Add(Line(L("Printer name", 150), _name));
        page.Children.Add(Hint("A name staff will recognise, e.g. \"Shop floor printer\" or \"Packing 1\".", 150));
        page.Children.Add(Line(L("Name of this roll", 150), _rollName));
        page.Children.Add(Hint("Saved with its size, darkness and alignment. Add your other rolls later in the printer's Label rolls.", 150));
        page.Children.Add(_default);
        page.Children.Add(_status);
        page.Children.Add(_summary);
        return page;
    }

    /// <summary>
    /// Fills the printer and roll names only when they are blank, so names the person typed survive
    /// going back and returning. It then shows the settings that would be saved.
    /// </summary>
    private void UpdateSummary()
    {
        ApplyConnection();
        var p = Current();
        // Any connection that is not network, USB or driver-based, takes the Windows printer name
        // as its default, and "Label printer" when nothing is selected.
        if (string.IsNullOrWhiteSpace(_name.Text)) _name.Text = p.Connection != PrinterConnection.Network ? (_winPrinter.SelectedItem as string ?? "Label printer") : "Network label printer";
        var roll = TestStock();
        // The "0.#" format drops a trailing zero; for example 50 and 30 give "50 × 30 labels",
        // while 62.5 stays "62.5".
        if (string.IsNullOrWhiteSpace(_rollName.Text)) _rollName.Text = string.Create(Inv, $"{roll.WidthMm:0.#} × {roll.HeightMm:0.#} labels");
        _summary.Text = "Summary\n" + p.Describe() +
                        string.Create(Inv, $"\nLabels: {roll.WidthMm:0.#} × {roll.HeightMm:0.#} mm, gap {roll.GapMm:0.#} mm") +
                        string.Create(Inv, $"\nMove print: {p.OffsetXmm:0.#} mm right, {p.OffsetYmm:0.#} mm down · darkness {p.Darkness}");
    }

    // ================= Wiring =================

    /// <summary>Reads the first page into the working profile.</summary>
    private void ApplyConnection()
    {
        // The network branch takes the trimmed host and the port, falling back to 9100 when the
        // port does not parse. The other branch records the Windows printer name and picks Native
        // when "Neither" is checked.
        if (_net.IsChecked == true)
        {
            _p.Connection = PrinterConnection.Network;
            _p.Host = (_host.Text ?? "").Trim();
            _p.Port = int.TryParse(_port.Text, out var port) ? port : 9100;
        }
        else
        {
            _p.Connection = _neither.IsChecked == true ? PrinterConnection.WindowsDriver : PrinterConnection.UsbRaw;
            _p.WindowsPrinterName = _winPrinter.SelectedItem as string ?? "";
        }
    }

    /// <summary>
    /// Writes the language, resolution, sensing, offset and darkness controls into _p, then returns
    /// a JSON round-trip copy. Changes a caller makes to the result, such as a forced language or
    /// the name, do not reach _p. With no language checked, or "Neither", the language is TSPL.
    /// </summary>
    private PrinterProfile Current()
    {
        _p.Language = _zpl.IsChecked == true ? PrinterLanguage.ZPL : _cpcl.IsChecked == true ? PrinterLanguage.CPCL : PrinterLanguage.TSPL;
        _p.Dpi = _dpi300.IsChecked == true ? 300 : 203;
        _p.Media = _media.SelectedIndex switch { 1 => MediaSensing.BlackMark, 2 => MediaSensing.Continuous, _ => MediaSensing.Gap };
        _p.OffsetXmm = Math.Clamp(D(_ox, 0), -20, 20);
        _p.OffsetYmm = Math.Clamp(D(_oy, 0), -20, 20);
        _p.Darkness = (int)_dark.Value;
        return System.Text.Json.JsonSerializer.Deserialize<PrinterProfile>(
            System.Text.Json.JsonSerializer.Serialize(_p))!;     // A copy
    }

    /// <summary>
    /// Returns the error text for a page, or null when that page may be left. Pages without a case
    /// pass.
    /// </summary>
    private string? Check(int step)
    {
        switch (step)
        {
            case 0:
                if (_net.IsChecked == true)
                {
                    if (string.IsNullOrWhiteSpace(_host.Text)) return "Choose a printer from the search, or type its IP address.";
                    // The address is accepted when it parses as an IP address or is a well-formed
                    // host name.
                    if (!System.Net.IPAddress.TryParse(_host.Text.Trim(), out _)
                        && Uri.CheckHostName(_host.Text.Trim()) == UriHostNameType.Unknown)
                        return "That IP address does not look right (e.g. 192.168.1.50).";
                }
                else if (_winPrinter.SelectedItem == null) return "Choose the printer, or install its Windows driver first.";
                return null;
            case 1:
                if (_tspl.IsChecked != true && _zpl.IsChecked != true && _cpcl.IsChecked != true && _neither.IsChecked != true)
                    return "Print a test and choose which one printed.";
                if (_neither.IsChecked == true && _net.IsChecked == true)
                    return "A network printer needs TSPL or ZPL. Check the IP address and the printer's mode, then test again.";
                return null;
            case 2:
                // The fallbacks are outside the allowed ranges, so an unreadable entry fails the
                // check. For example, an empty width becomes 0 and gets the width message, and an
                // empty gap becomes -1 and gets the gap message.
                double w = D(_w, 0), h = D(_h, 0), g = D(_gap, -1);
                if (w is < 5 or > 300) return "Enter the label width in mm (5–300).";
                if (h is < 5 or > 500) return "Enter the label height in mm (5–500).";
                if (g is < 0 or > 30) return "Enter the gap in mm (0–30).";
                if (!int.TryParse(_cols.Text, out var cols) || cols is < 1 or > 6) return "Labels across must be 1 to 6.";
                return null;
            case 3:
                // 99 is the fallback, so unreadable text fails the check. For example, "-20"
                // passes and "20.5" fails.
                if (Math.Abs(D(_ox, 99)) > 20 || Math.Abs(D(_oy, 99)) > 20) return "Move print must be between -20 and 20 mm.";
                return null;
            case 4:
                if (string.IsNullOrWhiteSpace(_name.Text)) return "Give the printer a name.";
                if (string.IsNullOrWhiteSpace(_rollName.Text)) return "Give the roll a name.";
                return null;
        }
        return null;
    }

    /// <summary>
    /// Page validation comes first. Only then may the page advance or, on the last page, the
    /// printer and its roll be saved.
    /// </summary>
    private async Task NextAsync()
    {
        var problem = Check(_step);
        if (problem != null) { _error.Text = problem; return; }

        // Leaving the first page with a network connection also needs the host and port to answer
        // within 2.5 s. Next is disabled during the probe so it cannot start twice.
        if (_step == 0 && _net.IsChecked == true)
        {
            _next.IsEnabled = false;
            try
            {
                if (!await NetworkScan.IsOpenAsync(_host.Text.Trim(),
                        int.TryParse(_port.Text, out var port) ? port : 9100, timeoutMs: 2500))
                {
                    _error.Text = "No answer from " + _host.Text.Trim() + ". Check the printer is on and the address is right.";
                    return;
                }
            }
            finally { _next.IsEnabled = true; }
        }

        // Every page but the last only advances; the code below runs only when the finish page is
        // confirmed.
        if (_step < _pages.Length - 1) { Go(_step + 1); return; }

        // Builds the saved profile from a fresh copy so it picks up any last edits, then adds the
        // name and the two check boxes.
        ApplyConnection();
        var p = Current();
        p.Name = _name.Text.Trim();
        p.IsDefault = _default.IsChecked == true;
        p.CheckStatus = _status.IsChecked == true;

        var roll = TestStock();
        roll.Columns = int.TryParse(_cols.Text, out var cols) ? cols : 1;         // Across sits on the roll, not the printer
        var preset = RollPreset.FromStock(roll, p, _rollName.Text.Trim());
        // The new profile gets exactly one roll, built from the entered size, the column count and
        // the roll name, and that roll is loaded straight away.
        p.Rolls = new System.Collections.Generic.List<RollPreset> { preset };
        p.LoadRoll(preset);

        AppServices.Db.SavePrinter(p);
        // Set before DialogResult, because setting DialogResult closes the window and Run then
        // reads Saved.
        Saved = p;
        MainWindow.Toast("Printer \"" + p.Name + "\" saved");
        DialogResult = true;
    }
}
