/*
 * Builds a tabbed settings screen in code and moves values between its controls and the
 * application's stored settings, printers, users, scale and packing-station configuration. The
 * constructor calls one builder per tab; each builder lays out controls that live in fields and
 * wires their buttons, and ProTab wraps the tabs that need the Pro edition so that in other
 * editions they show disabled behind an unlock banner. Refresh later reloads every field from the
 * database and service objects, including the Pro tabs through RefreshPro and the phone tab
 * through RefreshPhone. Save buttons read the fields back, write settings and restart the affected
 * services. Button handlers run inside Btn, which turns any exception into a warning box, so
 * several checks here simply throw to report a problem.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;

namespace SelnoVex.App.Views;

public sealed class SettingsView : UserControl
{
    /// <summary>
    /// The owning main window, called back after theme, unit, business-detail and licence changes
    /// so the rest of the shell can redraw or reload.
    /// </summary>
    private readonly MainWindow _main;
    /// <summary>
    /// Holds one ListBoxItem per saved printer, with the PrinterProfile in Tag; SelectedPrinter
    /// reads it back from there, so items must keep that shape.
    /// </summary>
    private readonly ListBox _printers = new() { MinHeight = 160, BorderBrush = Brush("Line") };
    private readonly ListBox _users = new() { MinHeight = 140, BorderBrush = Brush("Line") };
    /// <summary>
    /// Its Checked and Unchecked handlers, wired in UsersTab, are what change
    /// AppServices.RequireLogin; Refresh assigning IsChecked can raise them too when the value
    /// changes.
    /// </summary>
    private readonly CheckBox _requireLogin = new() { Content = "Ask people to sign in with their PIN when the app starts" };
    private readonly TextBox _company = new() { Width = 320, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBox _phone = new() { Width = 220, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBox _currency = new() { Width = 60, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBox _syncFolder = new() { Width = 420 };
    private readonly CheckBox _syncOnStart = new() { Content = "Sync automatically when the app starts" };
    private readonly TextBox _hotFolder = new() { Width = 420 };
    private readonly CheckBox _hotEnabled = new() { Content = "Watch this folder and print files dropped into it" };
    /// <summary>
    /// Hot-folder messages are put at the top of this text as they arrive, so the newest line is
    /// always first.
    /// </summary>
    private readonly TextBlock _hotLog = new() { TextWrapping = TextWrapping.Wrap, Foreground = Brush("Muted"), FontSize = 12 };
    private readonly TextBlock _licenseText = new() { TextWrapping = TextWrapping.Wrap, FontSize = 14 };
    /// <summary>
    /// Assigned in AppearanceTab before BuildThemeCards first uses it; the null! only covers the
    /// time before the constructor reaches that builder.
    /// </summary>
    private WrapPanel _themeCards = null!;
    /// <summary>
    /// Working copies of the custom side-panel and highlight colours while the picker edits them;
    /// nothing is applied until "Use custom colours" builds a theme from them.
    /// </summary>
    private string? _customNav, _customAccent;

    // phone tab
    private readonly ComboBox _phoneShelf = new() { Width = 360, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly ComboBox _phoneSticker = new() { Width = 360, HorizontalAlignment = HorizontalAlignment.Left };
    /// <summary>
    /// Multiple selection lets each ticked label go into the phone file; RefreshPhone ticks all of
    /// them after every reload.
    /// </summary>
    private readonly ListBox _phoneLabels = new() { Height = 220, Width = 520, HorizontalAlignment = HorizontalAlignment.Left, SelectionMode = SelectionMode.Multiple };
    private readonly TextBlock _phoneInfo = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };

    // scales tab
    private readonly ComboBox _brand = new() { Width = 300, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly ComboBox _protocol = new() { Width = 380, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly ComboBox _port = new() { Width = 120, IsEditable = true };
    /// <summary>
    /// Editable, so a rate not in the list can be typed; ReadScale falls back to 9600 when the text
    /// does not parse as a whole number.
    /// </summary>
    private readonly ComboBox _baud = new() { Width = 100, IsEditable = true, ItemsSource = new[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" } };
    private readonly ComboBox _dataBits = new() { Width = 60, ItemsSource = new[] { "7", "8" } };
    /// <summary>
    /// The items are the enum's own names, so ShowScale can select one with Parity.ToString() and
    /// ReadScale can parse the selected name back.
    /// </summary>
    private readonly ComboBox _parity = new() { Width = 90, ItemsSource = Enum.GetNames<SelnoVex.Core.Weighing.SerialParity>() };
    private readonly ComboBox _stopBits = new() { Width = 60, ItemsSource = new[] { "1", "2" } };
    private readonly TextBox _decimals = new() { Width = 50 };
    private readonly TextBox _division = new() { Width = 60 };
    private readonly TextBox _minG = new() { Width = 70 };
    private readonly TextBox _maxG = new() { Width = 80 };
    private readonly TextBox _stableMs = new() { Width = 70 };
    private readonly TextBox _pollMs = new() { Width = 70 };
    private readonly CheckBox _mask7 = new() { Content = "Ignore the top bit of each byte (7-bit scales)" };
    /// <summary>
    /// The item order is a contract with ShowScale and ReadScale: index 0 stands for offset -1,
    /// index 1 for offset 0, index 2 for offset 1.
    /// </summary>
    private readonly ComboBox _lfOffset = new() { Width = 330, ItemsSource = new[] { "Try COM number, then one lower", "COM number as it is (COM3 → 3) — recommended", "COM number minus 1 (COM6 → 5)" } };
    /// <summary>
    /// Index 0 stands for shake grade -1; index n from 1 to 8 stands for grade n - 1, so "3 — 800
    /// g" at index 4 is grade 3.
    /// </summary>
    private readonly ComboBox _lfShake = new() { Width = 200, ItemsSource = new[] { "Scale's own setting", "0 — 100 g", "1 — 200 g", "2 — 400 g", "3 — 800 g", "4 — 1600 g", "5 — 3200 g", "6 — 6400 g", "7 — 12800 g" } };
    /// <summary>
    /// Fields of the custom protocol: request text, weight regular expression, stable and moving
    /// markers, and zero and tare commands, kept as typed with their escape sequences.
    /// </summary>
    private readonly TextBox _cReq = new() { Width = 160 }, _cPat = new() { Width = 420 }, _cStable = new() { Width = 80 }, _cMotion = new() { Width = 80 }, _cZero = new() { Width = 100 }, _cTare = new() { Width = 100 };
    /// <summary>
    /// Groups of controls whose visibility ShowProtocolBoxes switches on and off according to the
    /// chosen protocol.
    /// </summary>
    private readonly StackPanel _longflyBox = new(), _customBox = new(), _simBox = new(), _serialBox = new();
    private readonly TextBlock _liveWeight = new() { FontSize = 30, FontWeight = FontWeights.Bold, FontFamily = new FontFamily("Consolas") };
    private readonly TextBlock _liveState = new() { FontSize = 13 };
    private readonly TextBox _raw = new() { IsReadOnly = true, Height = 170, FontFamily = new FontFamily("Consolas"), FontSize = 11, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, TextWrapping = TextWrapping.Wrap, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly TextBlock _tradeNote = new() { TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(0, 8, 0, 0) };
    /// <summary>
    /// Rolling buffer of timestamped raw scale lines behind _raw; the RawLog handler caps it at 120
    /// lines, "Copy log" copies it and FindScale empties it.
    /// </summary>
    private readonly List<string> _rawLines = [];
    /// <summary>
    /// True while ShowScale writes into the controls, so the brand SelectionChanged handler does
    /// not load a preset over the values being shown.
    /// </summary>
    private bool _loadingScale;

    // pack station tab
    private readonly TextBox _stName = new() { Width = 220 };
    private readonly ComboBox _stTemplate = new() { Width = 320 };
    private readonly ComboBox _stPrinter = new() { Width = 320 };
    private readonly CheckBox _stPriceOn = new() { Content = "Print the price on labels (each product can override: price_mode on / off)" };
    private readonly ComboBox _stRounding = new() { Width = 260, ItemsSource = new[] { "Nearest penny", "Round down (customer's favour)" } };
    /// <summary>
    /// LayoutBox runs in a field initializer and looks up a brush resource, so application
    /// resources must already be loaded when this view is constructed.
    /// </summary>
    private readonly ComboBox _stPattern = LayoutBox(SelnoVex.Core.Weighing.ScaleBarcode.PriceLayouts);
    private readonly ComboBox _stWPattern = LayoutBox(SelnoVex.Core.Weighing.ScaleBarcode.WeightLayouts);
    private readonly TextBlock _stPatternDesc = new() { Foreground = Brush("Muted"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Width = 290 };
    private readonly TextBlock _stWPatternDesc = new() { Foreground = Brush("Muted"), FontSize = 12, TextWrapping = TextWrapping.Wrap, Width = 290 };
    private readonly TextBlock _stPatternTest = new() { FontFamily = new FontFamily("Consolas"), Margin = new Thickness(0, 4, 0, 0) };
    private readonly TextBox _stBatch = new() { Width = 200 };
    private readonly TextBox _stTares = new() { Width = 520 };
    /// <summary>
    /// The empty first entry stands for no pedal key; RefreshPro selects it when the saved key is
    /// null.
    /// </summary>
    private readonly ComboBox _stPedal = new() { Width = 120, ItemsSource = new[] { "", "F12", "F11", "F10", "F9", "Space", "Enter", "PageDown", "B" } };
    private readonly CheckBox _stManual = new() { Content = "Allow manual weight entry (manager PIN each time, logged)" };
    private readonly CheckBox _stOverride = new() { Content = "Allow a manager to change the price for one pack (logged)" };
    private readonly CheckBox _stAuto = new() { Content = "Print automatically when the weight is stable (the pan must go back to zero between packs)" };
    private readonly CheckBox _stStartWeigh = new() { Content = "Open on the Weigh & Pack screen" };
    /// <summary>
    /// Optional layouts per way of selling; SaveStation only test-builds the ones that are not
    /// blank.
    /// </summary>
    private readonly ComboBox _stCountPattern = LayoutBox(SelnoVex.Core.Weighing.ScaleBarcode.PriceLayouts);
    private readonly ComboBox _stFixedPattern = LayoutBox(SelnoVex.Core.Weighing.ScaleBarcode.PriceLayouts);
    private readonly ComboBox _stEachPattern = LayoutBox(SelnoVex.Core.Weighing.ScaleBarcode.PriceLayouts);
    /// <summary>
    /// Items are added in StationTab with Tag "normal" or "prepack", and RefreshPro selects them by
    /// index, so their order must stay normal first.
    /// </summary>
    private readonly ComboBox _stMode = new() { Width = 420, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBox _stTotalPlu = new() { Width = 90 };
    private readonly ComboBox _stTotalTemplate = new() { Width = 300 };
    private readonly ComboBox _stTotalPattern = LayoutBox(SelnoVex.Core.Weighing.ScaleBarcode.PriceLayouts);
    private readonly CheckBox _stAddUpItems = new() { Content = "Print a label for every pack while adding up (untick to print only the total label)" };
    private readonly TextBox _stReducePresets = new() { Width = 160 };
    private readonly ComboBox _stReducedTemplate = new() { Width = 300 };
    private readonly CheckBox _stReducePin = new() { Content = "Reductions need a manager's PIN" };
    private readonly TextBox _stEpos = new() { Width = 420 };
    private readonly CheckBox _stEposWatch = new() { Content = "Watch this folder and import new EPOS exports automatically" };
    /// <summary>
    /// Each list holds ListBoxItems whose Tag is the site or record object that the edit and delete
    /// callbacks in TraceTab cast back.
    /// </summary>
    private readonly ListBox _slaughter = new() { Height = 130 }, _cutting = new() { Height = 130 }, _records = new() { Height = 200 };

    /// <summary>
    /// Both look up application-wide resources by key; FindResource throws when a key is absent, so
    /// every key used here must exist in the application's resources.
    /// </summary>
    private static Brush Brush(string key) => (Brush)Application.Current.FindResource(key);
    private static Style St(string key) => (Style)Application.Current.FindResource(key);

    /// <summary>
    /// Returns a plain tab in the Pro edition; otherwise adds an edition badge to the header, puts
    /// an unlock banner above the content and dims and disables the content, so the settings stay
    /// visible but cannot be changed.
    /// </summary>
    private TabItem ProTab(string header, UIElement content, string what)
    {
        if (Edition.IsPro) return new TabItem { Header = header, Content = content };
        var head = new StackPanel { Orientation = Orientation.Horizontal };
        head.Children.Add(new TextBlock { Text = header });
        head.Children.Add(Edition.Badge());
        var banner = new Border {
            Background = new SolidColorBrush(Color.FromRgb(0xFF, 0xF1, 0xE6)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xEF, 0x6C, 0x00)),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 8, 12, 8), Margin = new Thickness(0, 0, 0, 12)
        };
        var row = new DockPanel();
        // The unlock button hands the feature name to Edition.RequirePro, which is given the
        // hosting window as its owner.
        var unlock = Btn("Unlock with Pro…", () => Edition.RequirePro(Window.GetWindow(this), what), "Primary");
        DockPanel.SetDock(unlock, Dock.Right);
        row.Children.Add(unlock);
        row.Children.Add(new TextBlock { Text = what + " is part of SelnoVex Designer Pro.", VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap,
            Foreground = new SolidColorBrush(Color.FromRgb(0x7A, 0x3A, 0x00)) });
        banner.Child = row;
        // Disabling the root element disables every control inside it, so nothing in a locked tab
        // can be edited or clicked.
        if (content is FrameworkElement fe) { fe.IsEnabled = false; fe.Opacity = 0.5; }
        var p = new DockPanel();
        DockPanel.SetDock(banner, Dock.Top);
        p.Children.Add(banner);
        // Added after the banner, the content is the DockPanel's last child and so fills the space
        // left under the docked banner.
        p.Children.Add(content);
        return new TabItem { Header = head, Content = p };
    }

    /// <summary>
    /// Every tab is built, Pro or not, so the Pro fields always exist and RefreshPro can load them
    /// in any edition; the controls stay empty until Refresh is called.
    /// </summary>
    public SettingsView(MainWindow main)
    {
        _main = main;
        var tabs = new TabControl { Margin = new Thickness(16), Padding = new Thickness(16) };
        tabs.Items.Add(new TabItem { Header = "Appearance", Content = AppearanceTab() });
        tabs.Items.Add(new TabItem { Header = "Printers", Content = PrintersTab() });
        tabs.Items.Add(ProTab("Scales", ScalesTab(), "Scales"));
        tabs.Items.Add(ProTab("Packing station", StationTab(), "The packing station"));
        tabs.Items.Add(ProTab("Traceability", TraceTab(), "Meat traceability"));
        tabs.Items.Add(ProTab("Users & sign-in", UsersTab(), "Staff sign-in with PINs"));
        tabs.Items.Add(new TabItem { Header = "Business", Content = BusinessTab() });
        tabs.Items.Add(ProTab("Shared templates", SyncTab(), "Sharing labels between shops"));
        tabs.Items.Add(ProTab("Phone app", PhoneTab(), "Sending labels and products to the phone app"));
        tabs.Items.Add(ProTab("Automatic printing", HotFolderTab(), "Automatic printing and the EPOS link"));
        tabs.Items.Add(new TabItem { Header = "Licence", Content = LicenseTab() });
        tabs.Items.Add(new TabItem { Header = "Backup", Content = BackupTab() });
        tabs.Items.Add(new TabItem { Header = "About", Content = AboutTab() });
        Content = tabs;

        // The hot-folder service may report from another thread, so each message is handed to the
        // dispatcher before it touches the text block.
        AppServices.HotFolder.Log += m => Dispatcher.BeginInvoke(() => _hotLog.Text = m + "\n" + _hotLog.Text);
    }

    /// <summary>
    /// Reloads every tab from the database and services; it is also called after edits that change
    /// printers, users or the licence, so it rebuilds the lists rather than patching them.
    /// </summary>
    public void Refresh()
    {
        var ps = AppServices.Db.ListPrinters();
        // Each item shows name (with a star for the default), the printer's own description and a
        // roll line: the loaded roll, else the number of saved rolls, else a note that none are
        // saved. With three rolls saved and none loaded the line reads "3 rolls saved · none
        // loaded"; a null Rolls list falls through to the last text.
        _printers.ItemsSource = ps.Select(p =>
        {
            var item = new ListBoxItem
            {
                Tag = p,
                Padding = new Thickness(8, 6, 8, 6),
                Content = new StackPanel {
                    Children = {
                        new TextBlock { Text = p.Name + (p.IsDefault ? "   ★ default" : ""), FontWeight = FontWeights.SemiBold },
                        new TextBlock { Text = p.Describe(), Style = St("Hint") },
                        new TextBlock {
                            Text = p.CurrentRoll is { } roll ? $"Loaded roll: {roll} ({roll.SizeText})"
                                 : p.Rolls?.Count > 0 ? $"{p.Rolls.Count} rolls saved · none loaded"
                                 : "No label rolls saved",
                            Style = St("Hint"), FontSize = 11
                        }
                    }
                }
            };
            return item;
        }).ToList();

        var users = AppServices.Db.ListUsers();
        // Each user becomes an item showing role and whether sign-in is switched off, with the
        // AppUser kept in Tag for SelectedUser.
        _users.ItemsSource = users.Select(u => (object)new ListBoxItem
        {
            Tag = u,
            Padding = new Thickness(8, 6, 8, 6),
            Content = new TextBlock { Text = u.Name + "   ·   " + (u.IsAdmin ? "Admin (everything)" : "Staff (print only)") + (u.Active ? "" : "   ·   switched off") }
        }).ToList();

        // Flag settings here are stored as "1" or "0"; anything other than "1" counts as off.
        _requireLogin.IsChecked = AppServices.Db.GetSetting("require_login", "0") == "1";
        _company.Text = AppServices.CompanyName;
        _phone.Text = AppServices.CompanyPhone;
        _currency.Text = AppServices.Db.GetSetting("currency", "£");
        _syncFolder.Text = AppServices.Db.GetSetting("sync_folder", "");
        _syncOnStart.IsChecked = AppServices.Db.GetSetting("sync_on_start", "0") == "1";
        // With no saved setting, the watched folder defaults to a "Print queue" folder under the
        // user's Documents folder.
        _hotFolder.Text = AppServices.Db.GetSetting("hot_folder", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SelnoVex Designer Pro", "Print queue"));
        _hotEnabled.IsChecked = AppServices.Db.GetSetting("hot_folder_on", "0") == "1";
        _licenseText.Text = AppServices.License.Message;
        // Pro and phone fields are reloaded with the rest, whatever the edition, because their
        // tabs were built in the constructor.
        RefreshPro();
        RefreshPhone();
    }

    // ---- layout helpers ----

    private static StackPanel Section(string title, string? hint = null)
    {
        // MaxWidth keeps long hint text from spreading across wide windows; callers add their
        // controls after the title and optional hint.
        var p = new StackPanel { MaxWidth = 760, HorizontalAlignment = HorizontalAlignment.Left };
        p.Children.Add(new TextBlock { Text = title, Style = St("H1"), FontSize = 17 });
        if (hint != null) p.Children.Add(new TextBlock { Text = hint, Style = St("Hint"), Margin = new Thickness(0, 0, 0, 12) });
        return p;
    }

    /// <summary>
    /// Puts controls side by side, wrapping onto new lines when the window is narrow.
    /// </summary>
    private static WrapPanel Row(params UIElement[] items)
    {
        var w = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        foreach (var i in items)
        {
            // The margin is overwritten, not added to, so any margin set on a control before it is
            // passed in is lost.
            if (i is FrameworkElement fe) fe.Margin = new Thickness(0, 0, 8, 6);
            w.Children.Add(i);
        }
        return w;
    }

    private static Button Btn(string text, Action click, string? style = null)
    {
        var b = new Button { Content = text };
        if (style != null) b.Style = St(style);
        // Any exception from the click action is shown as a warning box with its message, which is
        // why handlers such as user removal, the shared-folder save and SaveStation can report a
        // problem by throwing.
        b.Click += (_, _) => { try { click(); } catch (Exception e) { MessageBox.Show(Application.Current.MainWindow, e.Message, "SelnoVex Designer Pro", MessageBoxButton.OK, MessageBoxImage.Warning); } };
        return b;
    }

    /// <summary>
    /// The top padding spaces each caption from the control above it in a Section.
    /// </summary>
    private static Label L(string text) => new() { Content = text, Padding = new Thickness(0, 10, 0, 3), Foreground = Brush("Muted") };

    // ---- appearance ----

    private UIElement AppearanceTab()
    {
        var panel = Section("Colour theme", "Choose the colours for the side panel and highlights. Changes show straight away and are remembered.");
        _themeCards = new WrapPanel();
        panel.Children.Add(_themeCards);

        panel.Children.Add(new TextBlock { Text = "CUSTOM COLOURS", Style = St("H2"), Margin = new Thickness(0, 18, 0, 6) });
        panel.Children.Add(new TextBlock { Text = "Pick your own side panel and highlight colours, for example to match your brand.", Style = St("Hint"), Margin = new Thickness(0, 0, 0, 8) });
        var t = ThemeService.Current;
        // The custom colours start from the saved custom choice, or from the current theme's
        // colours when none has been saved.
        _customNav = AppServices.Db.GetSetting("theme_custom_nav", t.Nav);
        _customAccent = AppServices.Db.GetSetting("theme_custom_accent", t.Accent);
        var picker = new SelnoVex.App.Designer.PropertyPanel { MaxWidth = 520, HorizontalAlignment = HorizontalAlignment.Left };
        // The two fields read and write the working-copy strings, so the picker edits _customNav
        // and _customAccent directly.
        picker.Show([
            new() { Key = "nav", Group = "Custom", Label = "Side panel colour", ColorPicker = true, Get = () => _customNav, Set = v => _customNav = (string)v! },
            new() { Key = "acc", Group = "Custom", Label = "Highlight colour (buttons, selection)", ColorPicker = true, Get = () => _customAccent, Set = v => _customAccent = (string)v! },
        ]);
        // Removes the first child that Show put in the property panel before the panel is placed
        // in the tab.
        picker.Children.RemoveAt(0);
        panel.Children.Add(picker);
        // Both buttons go through ChooseTheme, so a custom or default theme is applied, saved and
        // marked on the cards in the same way.
        panel.Children.Add(Row(Btn("Use custom colours", () => ChooseTheme(ThemeService.Custom(_customNav, _customAccent)), "Primary"), Btn("Back to GarsaVik (default)", () => ChooseTheme(ThemeService.Themes[0]))));
        BuildThemeCards();

        panel.Children.Add(new TextBlock { Text = "MEASUREMENTS", Style = St("H2"), Margin = new Thickness(0, 22, 0, 6) });
        panel.Children.Add(new TextBlock {
            Text = "Show label sizes and positions in millimetres, centimetres or inches (e.g. 4 × 3 in). Designs are kept exactly; you can also type a unit in any size box, such as 4in or 76mm.",
            Style = St("Hint"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8)
        });
        var units = new ComboBox { Width = 220, HorizontalAlignment = HorizontalAlignment.Left };
        foreach (var u in Enum.GetValues<SelnoVex.Core.Model.LengthUnit>())
            units.Items.Add(new ComboBoxItem { Content = SelnoVex.Core.Model.Units.Name(u), Tag = u });
        // Assumes the unit enum's values match the order GetValues lists them, the first member
        // being 0; this is set before the handler below is attached, so loading raises no unit
        // change.
        units.SelectedIndex = (int)SelnoVex.Core.Model.Units.Current;
        units.SelectionChanged += (_, _) =>
        {
            // Ignores selections that are not a unit item or that pick the unit already in force,
            // so reselecting the current unit does nothing.
            if (units.SelectedItem is not ComboBoxItem { Tag: SelnoVex.Core.Model.LengthUnit u } || u == SelnoVex.Core.Model.Units.Current) return;
            AppServices.SetUnits(u);
            // OnThemeChanged is reused here so the main window redraws its sizes in the new unit.
            _main.OnThemeChanged();
            MainWindow.Toast("Measurements: " + SelnoVex.Core.Model.Units.Name(u));
        };
        panel.Children.Add(units);
        return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    /// <summary>
    /// Rebuilds the whole card set from scratch, which is how the border and check mark move to a
    /// newly chosen theme.
    /// </summary>
    private void BuildThemeCards()
    {
        // Turns a theme's colour text into a brush; ColorConverter throws on text it cannot read,
        // so every theme colour must be a valid colour string.
        SolidColorBrush B(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        _themeCards.Children.Clear();
        foreach (var t in ThemeService.Themes)
        {
            // Themes are compared by Id, so a custom theme counts as current only when its Id
            // matches the applied one.
            var current = ThemeService.Current.Id == t.Id;

            // a miniature of the shell: side panel, banner and content
            var preview = new Grid { Height = 74, ClipToBounds = true };
            // A fixed 46-pixel first column draws the side panel; the second column takes the rest
            // for the banner and content area.
            preview.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(46) });
            preview.ColumnDefinitions.Add(new ColumnDefinition());
            var nav = new StackPanel { Background = B(t.Nav) };
            nav.Children.Add(new Border { Height = 8, Margin = new Thickness(6, 8, 10, 6), Background = B(t.NavMuted), CornerRadius = new CornerRadius(2) });
            nav.Children.Add(new Border { Height = 10, Margin = new Thickness(4, 0, 4, 4), Background = B(t.Accent), CornerRadius = new CornerRadius(3) });
            nav.Children.Add(new Border { Height = 6, Margin = new Thickness(6, 2, 12, 4), Background = B(t.NavFg), CornerRadius = new CornerRadius(2), Opacity = 0.7 });
            nav.Children.Add(new Border { Height = 6, Margin = new Thickness(6, 2, 16, 4), Background = B(t.NavFg), CornerRadius = new CornerRadius(2), Opacity = 0.7 });
            var work = new DockPanel { Background = B(t.AppBg) };
            var banner = new Border { Height = 16, Background = B(t.Panel), BorderBrush = B(t.Line), BorderThickness = new Thickness(0, 0, 0, 1),
                Child = new Border { Width = 26, Height = 9, Background = B(t.Accent), CornerRadius = new CornerRadius(2), HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 0, 6, 0) } };
            DockPanel.SetDock(banner, Dock.Top);
            work.Children.Add(banner);
            work.Children.Add(new Border { Background = Brushes.White, Margin = new Thickness(18, 12, 18, 12), CornerRadius = new CornerRadius(3), BorderBrush = B(t.Line), BorderThickness = new Thickness(1) });
            Grid.SetColumn(work, 1);
            preview.Children.Add(nav);
            preview.Children.Add(work);

            var card = new Border {
                Width = 210, Margin = new Thickness(0, 0, 12, 12), CornerRadius = new CornerRadius(8),
                Background = Brush("Panel"), Cursor = System.Windows.Input.Cursors.Hand,
                BorderThickness = new Thickness(current ? 3 : 1), BorderBrush = current ? Brush("Accent") : Brush("Line"),
                Padding = new Thickness(6)
            };
            var stack = new StackPanel();
            stack.Children.Add(new Border { Child = preview, CornerRadius = new CornerRadius(5), ClipToBounds = true });
            stack.Children.Add(new TextBlock { Text = t.Name + (current ? "  ✓" : ""), FontWeight = FontWeights.SemiBold, Margin = new Thickness(2, 6, 0, 0) });
            stack.Children.Add(new TextBlock { Text = t.Description, Style = St("Hint"), FontSize = 11, Margin = new Thickness(2, 0, 0, 2) });
            card.Child = stack;
            var theme = t;
            // Clicking anywhere on the card applies and saves that theme.
            card.MouseLeftButtonUp += (_, _) => ChooseTheme(theme);
            _themeCards.Children.Add(card);
        }
    }

    /// <summary>
    /// Applies, saves, then rebuilds the cards so the new current theme is marked, and finally
    /// tells the main window to redraw with it.
    /// </summary>
    private void ChooseTheme(AppTheme t)
    {
        ThemeService.Apply(t);
        ThemeService.Save(t);
        BuildThemeCards();
        _main.OnThemeChanged();
        MainWindow.Toast("Theme: " + t.Name);
    }

    // ---- printers ----

    private UIElement PrintersTab()
    {
        var panel = Section("Label printers", "Add each label printer once. USB printers: install the printer's Windows driver first, then pick it here. Network printers: enter the IP address (print a self-test page on the printer to find it). Use 'Print test label' to check position and darkness.");
        panel.Children.Add(_printers);
        // Double-click opens the same editor as "Edit / test"; the list reloads only when the
        // editor reports a change.
        _printers.MouseDoubleClick += (_, _) => { if (SelectedPrinter() is { } p && SelnoVex.App.Dialogs.PrinterEditor.Edit(Window.GetWindow(this), p)) Refresh(); };
        panel.Children.Add(Row(
            Btn("Set up a printer…", () => { if (Edition.CanAddPrinter(Window.GetWindow(this)) && SelnoVex.App.Dialogs.PrinterSetupWizard.Run(Window.GetWindow(this)) is not null) Refresh(); }, "Primary"),
            Btn("Add manually", () => { if (!Edition.CanAddPrinter(Window.GetWindow(this))) return;
                // The first printer ever added is marked default, so there is always a default
                // when printers exist.
                var fresh = new SelnoVex.Core.Printing.PrinterProfile { IsDefault = !AppServices.Db.ListPrinters().Any() };
                if (SelnoVex.App.Dialogs.PrinterEditor.Edit(Window.GetWindow(this), fresh)) Refresh(); }),
            Btn("Edit / test", () => { if (SelectedPrinter() is { } p && SelnoVex.App.Dialogs.PrinterEditor.Edit(Window.GetWindow(this), p)) Refresh(); }),
            Btn("Label rolls…", () => { if (SelectedPrinter() is { } p && SelnoVex.App.Dialogs.RollsWindow.Manage(Window.GetWindow(this), p, null!, true)) Refresh(); }),
            Btn("Make default", () => { if (SelectedPrinter() is { } p) { p.IsDefault = true; AppServices.Db.SavePrinter(p); Refresh(); } }),
            Btn("Remove", () =>
            {
                if (SelectedPrinter() is not { } p) return;
                // Removal asks for confirmation first; Refresh then drops the printer from the
                // list.
                if (MessageBox.Show(Window.GetWindow(this), $"Remove \"{p.Name}\"?", "Printers", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    AppServices.Db.DeletePrinter(p.Id);
                    Refresh();
                }
            }, "DangerButton")));
        panel.Children.Add(new TextBlock { Style = St("Hint"), Margin = new Thickness(0, 14, 0, 0),
            Text = "New printer? 'Set up a printer…' walks you through connecting, the printer language, the labels and lining up the print. Tips: if labels print in the wrong place, adjust 'Move print right/down'. If the printer skips labels or stops mid-label, use 'Measure labels' after loading a new roll. Most thermal label printers use TSPL at 203 dpi." });
        return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    // ---- users ----

    private UIElement UsersTab()
    {
        var panel = Section("Users and sign-in", "Admins can design labels, edit products and change settings. Staff can only use the Print station and history. Sign-in is optional — leave it off for a single-user shop.");
        // Sign-in cannot be turned on without an active admin; the box is set back and the service
        // flag stays unchanged, so no one is locked out of settings.
        _requireLogin.Checked += (_, _) =>
        {
            if (!AppServices.Db.ListUsers().Any(u => u.Active && u.IsAdmin))
            {
                MessageBox.Show(Window.GetWindow(this), "Add an admin user with a PIN first, so you can always get back into the settings.", "Sign-in", MessageBoxButton.OK, MessageBoxImage.Information);
                // Unticking here raises the Unchecked handler below, which sets RequireLogin to
                // false as well.
                _requireLogin.IsChecked = false;
                return;
            }
            AppServices.RequireLogin = true;
        };
        _requireLogin.Unchecked += (_, _) => AppServices.RequireLogin = false;
        panel.Children.Add(_requireLogin);
        panel.Children.Add(new Border { Height = 10 });
        panel.Children.Add(_users);
        panel.Children.Add(Row(
            Btn("Add user", () => { if (EditUser(new SelnoVex.Core.Data.AppUser { Role = AppServices.Db.ListUsers().Any() ? SelnoVex.Core.Data.UserRole.Staff : SelnoVex.Core.Data.UserRole.Admin })) Refresh(); }, "Primary"),
            Btn("Edit", () => { if (SelectedUser() is { } u && EditUser(u)) Refresh(); }),
            Btn("Remove", () =>
            {
                if (SelectedUser() is not { } u) return;
                // Counts the other active admins; removing an admin is refused while sign-in is on
                // and no other active admin would remain, and Btn shows the thrown message.
                var others = AppServices.Db.ListUsers().Where(x => x.Id != u.Id && x.Active && x.IsAdmin).ToList();
                if (u.IsAdmin && others.Count == 0 && AppServices.RequireLogin)
                    throw new InvalidOperationException("Keep at least one admin while sign-in is on.");
                if (MessageBox.Show(Window.GetWindow(this), $"Remove {u.Name}?", "Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    AppServices.Db.DeleteUser(u.Id);
                    Refresh();
                }
            }, "DangerButton")));
        return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    /// <summary>
    /// Edits local copies of the user's values, writing them back to the object only after the form
    /// is confirmed, so cancelling leaves the user unchanged; returns true when the user was saved.
    /// </summary>
    private bool EditUser(SelnoVex.Core.Data.AppUser u)
    {
        var name = u.Name;
        // Both PIN boxes start blank; for an existing user a blank PIN means keep the current one.
        var pin = "";
        var pin2 = "";
        var role = u.Role;
        var active = u.Active;
        var fields = new List<SelnoVex.App.Designer.FieldDesc>
        {
            new() { Key = "n", Group = "User", Label = "Name", Get = () => name, Set = v => name = (string)v! },
            new() { Key = "r", Group = "User", Label = "Role", Type = typeof(SelnoVex.Core.Data.UserRole), Get = () => role, Set = v => role = (SelnoVex.Core.Data.UserRole)v!, Help = "Admin: everything. Staff: print station and history only." },
            new() { Key = "a", Group = "User", Label = "Can sign in", Type = typeof(bool), Get = () => active, Set = v => active = (bool)v! },
            new() { Key = "p", Group = u.Id == 0 ? "PIN" : "Change PIN (leave blank to keep)", Label = "PIN (4 to 8 digits)", Password = true, Get = () => pin, Set = v => pin = (string)v! },
            new() { Key = "p2", Group = u.Id == 0 ? "PIN" : "Change PIN (leave blank to keep)", Label = "Type the PIN again", Password = true, Get = () => pin2, Set = v => pin2 = (string)v! }
        };
        // The validator returns an error message to show, or null to let the form close.
        if (!SelnoVex.App.Dialogs.FormWindow.Show(
            Window.GetWindow(this), u.Id == 0 ? "Add user" : "Edit user", fields,
            () =>
            {
                if (string.IsNullOrWhiteSpace(name)) return "Enter a name.";
                // Names are compared trimmed and ignoring case against every other user, so "anna
                // " clashes with an existing "Anna".
                if (AppServices.Db.ListUsers().Any(x => x.Id != u.Id && x.Name.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase))) return "Someone already has that name.";
                // A PIN is required for a new user (Id 0) and checked whenever one is typed:
                // "0123" passes, while "123" or "123456789" fails on length, and "12a4" fails on
                // the digit test.
                if (u.Id == 0 || pin.Length > 0)
                {
                    if (pin.Length < 4 || pin.Length > 8 || !pin.All(char.IsDigit)) return "The PIN must be 4 to 8 digits.";
                    if (pin != pin2) return "The two PINs are different.";
                }
                return null;
            })) return false;
        u.Name = name.Trim();
        u.Role = role;
        u.Active = active;
        // A null PIN tells SaveUser to keep the existing PIN.
        AppServices.Db.SaveUser(u, pin.Length > 0 ? pin : null);
        return true;
    }

    // ---- business ----

    private UIElement BusinessTab()
    {
        var panel = Section("Business details", "Shown in the app, and on any label where you add {business_name} or {business_phone}.");
        panel.Children.Add(L("Business name  ·  label field {business_name}")); panel.Children.Add(_company);
        panel.Children.Add(L("Phone number  ·  label field {business_phone}")); panel.Children.Add(_phone);
        panel.Children.Add(L("Currency symbol for {price|money}")); panel.Children.Add(_currency);
        panel.Children.Add(Row(Btn("Save", () =>
        {
            // Trimmed values replace the service's business name and phone, then
            // RefreshBusinessFields updates the label fields that show them.
            AppServices.CompanyName = _company.Text.Trim();
            AppServices.CompanyPhone = _phone.Text.Trim();
            AppServices.RefreshBusinessFields();
            // An empty or blank currency box saves "£".
            var currency = string.IsNullOrWhiteSpace(_currency.Text) ? "£" : _currency.Text.Trim();
            AppServices.Db.SetSetting("currency", currency);
            // Setting the field engine's default currency makes price fields use the new symbol
            // without a restart.
            SelnoVex.Core.Fields.FieldContext.DefaultCurrency = currency;
            // Re-applies the current user to the main window while keeping the page open, so the
            // shell picks up the new details.
            _main.ApplyUserKeepPage();
            MainWindow.Toast("Saved");
        }, "Primary")));
        return panel;
    }

    // ---- shared templates folder ----

    private UIElement SyncTab()
    {
        var panel = Section("Share labels between shops", "Choose a folder every shop can reach — a shared network drive, or a OneDrive, Dropbox or Google Drive folder. Sync sends your newer labels to the folder and brings in newer ones from other shops. Products stay separate per shop.");
        panel.Children.Add(L("Shared folder"));
        panel.Children.Add(Row(_syncFolder, Btn("Browse…", () =>
        {
            var d = new OpenFolderDialog { Title = "Choose the shared folder" };
            if (d.ShowDialog(Window.GetWindow(this)) == true) _syncFolder.Text = d.FolderName;
        })));
        panel.Children.Add(_syncOnStart);
        panel.Children.Add(Row(Btn("Save and sync now", () =>
        {
            // The folder and start-up choice are saved before syncing, so they are kept even when
            // the sync itself throws.
            AppServices.Db.SetSetting("sync_folder", _syncFolder.Text.Trim());
            AppServices.Db.SetSetting("sync_on_start", _syncOnStart.IsChecked == true ? "1" : "0");
            // Sync is given a renderer that draws 260-pixel thumbnails, and returns counts of
            // labels sent and received with a list of errors.
            var r = SelnoVex.Core.Data.TemplateSync.Sync(AppServices.Db, _syncFolder.Text.Trim(),
                d => SelnoVex.App.Rendering.Rasterizer.Thumbnail(d, 260));
            MessageBox.Show(Window.GetWindow(this), $"Sent {r.Sent} label(s), received {r.Received}." +
                (r.Errors.Count > 0 ? "\n\nProblems:\n" + string.Join("\n", r.Errors.Take(10)) : ""),
                "Shared templates", MessageBoxButton.OK, r.Errors.Count > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }, "Primary")));
        return panel;
    }

    // ---- phone app ----

    private UIElement PhoneTab()
    {
        var panel = Section("Phone app", "The SelnoVex phone app (Android) scans a product's barcode and prints its shelf label or price sticker on a Bluetooth or network label printer, prints courier labels from PDFs, and prints your saved labels. Make a phone file here, then open it on the phone — send it by email or WhatsApp, or put it in a shared Google Drive / OneDrive folder. Make a new file whenever prices change.");
        panel.Children.Add(L("Label to print when a product is scanned (shelf label)")); panel.Children.Add(_phoneShelf);
        panel.Children.Add(L("Label for price stickers")); panel.Children.Add(_phoneSticker);
        panel.Children.Add(L("Labels to put on the phone (all are ticked to start with)")); panel.Children.Add(_phoneLabels);
        panel.Children.Add(Row(Btn("Save phone file…", () =>
        {
            // The suggested file name carries today's date, so each save by default makes a new
            // file.
            var d = new SaveFileDialog { Filter = "SelnoVex phone file (*.pxsync)|*.pxsync", FileName = $"SelnoVex-phone-{DateTime.Now:yyyy-MM-dd}.pxsync" };
            if (d.ShowDialog(Window.GetWindow(this)) != true) return;
            WritePhoneFile(d.FileName);
        }, "Primary"), Btn("Save to the shared folder", () =>
        {
            var folder = AppServices.Db.GetSetting("sync_folder", "");
            // A blank or missing shared folder is reported by throwing, which Btn turns into a
            // message.
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                throw new DirectoryNotFoundException("Choose a shared folder first on the Shared templates tab.");
            // Always writes the same file name, so each save replaces the previous phone file in
            // the shared folder.
            WritePhoneFile(Path.Combine(folder, "SelnoVex-phone.pxsync"));
        })));
        panel.Children.Add(_phoneInfo);
        panel.Children.Add(new TextBlock { Style = St("Hint"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0),
            Text = "Designing labels and Weigh & Pack stay on this PC. On the phone, labels made for A4 sheets are not shown — they need a normal printer." });
        return panel;
    }

    /// <summary>
    /// Reloads the label lists and picks the shelf and sticker labels, matching saved choices by
    /// label name, so a renamed label falls back to the name search.
    /// </summary>
    private void RefreshPhone()
    {
        var labels = AppServices.Db.ListTemplates().Select(t => new PhoneLabelItem(t.Id, t.Name, t.SizeText)).ToList();
        var shelf = AppServices.Db.GetSetting("phone_shelf_label", "");
        var sticker = AppServices.Db.GetSetting("phone_sticker_label", "");
        _phoneShelf.ItemsSource = labels;
        _phoneSticker.ItemsSource = labels;
        // Shelf label choice: the saved name, else the first label whose name contains "shelf" in
        // any case, else the first label; with no labels it stays null.
        _phoneShelf.SelectedItem = labels.FirstOrDefault(l => l.Name == shelf)
            ?? labels.FirstOrDefault(l => l.Name.Contains("shelf", StringComparison.OrdinalIgnoreCase))
            ?? labels.FirstOrDefault();
        // The sticker label follows the same order with "sticker", and finally falls back to the
        // shelf choice, so with labels "Shelf-edge" and "Price sticker" and nothing saved the
        // picks are "Shelf-edge" and "Price sticker".
        _phoneSticker.SelectedItem = labels.FirstOrDefault(l => l.Name == sticker)
            ?? labels.FirstOrDefault(l => l.Name.Contains("sticker", StringComparison.OrdinalIgnoreCase))
            ?? _phoneShelf.SelectedItem;
        _phoneLabels.ItemsSource = labels;
        // Every label starts ticked after each reload.
        _phoneLabels.SelectAll();
        _phoneInfo.Text = $"{labels.Count} saved labels and {AppServices.Db.CountProducts()} products will go to the phone.";
    }

    private void WritePhoneFile(string path)
    {
        var shelf = _phoneShelf.SelectedItem as PhoneLabelItem;
        var sticker = _phoneSticker.SelectedItem as PhoneLabelItem;
        // The set is built from the ticked labels and the shelf and sticker labels are added, so
        // those two go in even when unticked; a HashSet keeps each Id once.
        var ids = _phoneLabels.SelectedItems.Cast<PhoneLabelItem>().Select(i => i.Id).ToHashSet();
        if (shelf != null) ids.Add(shelf.Id);
        if (sticker != null) ids.Add(sticker.Id);
        // The chosen names are saved before export, so RefreshPhone picks the same labels next
        // time; no choice saves an empty string.
        AppServices.Db.SetSetting("phone_shelf_label", shelf?.Name ?? "");
        AppServices.Db.SetSetting("phone_sticker_label", sticker?.Name ?? "");
        var file = SelnoVex.Core.Data.PhoneSyncFile.Export(AppServices.Db, ids, shelf?.Name, sticker?.Name);
        // WriteAllBytes replaces any existing file at the path.
        File.WriteAllBytes(path, file.ToBytes());
        _phoneInfo.Text = $"Saved {file.Labels.Count} labels and {file.Products.Count} products to {path}. Open this file on the phone to load them.";
        MainWindow.Toast("Phone file saved");
    }

    /// <summary>
    /// ToString supplies the text the combo boxes and list show, since they have no item template.
    /// </summary>
    private sealed record PhoneLabelItem(long Id, string Name, string Size)
    {
        public override string ToString() => Name + "   ·   " + Size;
    }

    // ---- hot folder ----

    private UIElement HotFolderTab()
    {
        var panel = Section("Automatic printing (link to your EPOS or other software)",
            "Other software can print labels without anyone opening this app's screens: it saves a CSV file into the folder below and the labels print on the default printer. Keep SelnoVex Designer Pro running (it can sit minimised).");
        panel.Children.Add(L("Folder to watch"));
        panel.Children.Add(Row(_hotFolder, Btn("Browse…", () =>
        {
            var d = new OpenFolderDialog { Title = "Choose the folder to watch" };
            if (d.ShowDialog(Window.GetWindow(this)) == true) _hotFolder.Text = d.FolderName;
        })));
        panel.Children.Add(_hotEnabled);
        panel.Children.Add(Row(Btn("Save", () =>
        {
            // The folder and switch are saved first, then the watcher is started on the trimmed
            // path or stopped, so the running state follows what was saved.
            AppServices.Db.SetSetting("hot_folder", _hotFolder.Text.Trim());
            AppServices.Db.SetSetting("hot_folder_on", _hotEnabled.IsChecked == true ? "1" : "0");
            if (_hotEnabled.IsChecked == true) { AppServices.HotFolder.Start(_hotFolder.Text.Trim()); MainWindow.Toast("Watching the folder"); }
            else { AppServices.HotFolder.Stop(); MainWindow.Toast("Automatic printing is off"); }
        }, "Primary"), Btn("Open folder", () =>
        {
            // The folder is created first so Explorer has something to open; if it already exists
            // this does nothing.
            Directory.CreateDirectory(_hotFolder.Text.Trim());
            // The path is quoted so folders with spaces open as one argument.
            Process.Start(new ProcessStartInfo("explorer.exe", $"\"{_hotFolder.Text.Trim()}\"") { UseShellExecute = true });
        })));
        panel.Children.Add(new TextBlock { Text = "HOW TO SEND A JOB", Style = St("H2"), Margin = new Thickness(0, 16, 0, 6) });
        panel.Children.Add(new TextBox
        {
            IsReadOnly = true, FontFamily = new FontFamily("Consolas"), TextWrapping = TextWrapping.Wrap,
            Background = Brush("AppBg"), Padding = new Thickness(10),
            Text =
"File name:  <saved label name>__<anything>.csv   e.g.  Shelf-edge price__20261025-1412.csv\n" +
"Columns:    any columns your label uses, plus optional  qty  (labels per row) and  printer  (printer name)\n\n" +
"name,price,barcode,qty\nHeinz Baked Beans,1.40,5000157024671,3\n\n" +
"Printed files move to the Done folder; problem files move to Failed with a .log explaining why.\n\n" +
"Command line (for scripts):\nSelnoVexPro.exe --print \"Shelf-edge price\" --data C:\\path\\items.csv [--qty 2] [--printer \"Shop printer\"]"
        });
        panel.Children.Add(new TextBlock { Text = "RECENT ACTIVITY", Style = St("H2"), Margin = new Thickness(0, 16, 0, 6) });
        panel.Children.Add(_hotLog);
        return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    // ---- licence ----

    private UIElement LicenseTab()
    {
        var panel = Section("Licence");
        panel.Children.Add(_licenseText);
        panel.Children.Add(new TextBlock { Text = "This PC's code: " + AppServices.MachineCode, FontFamily = new FontFamily("Consolas"), Margin = new Thickness(0, 8, 0, 0) });
        panel.Children.Add(Row(
            Btn("Licence and Pro key…", () => { SelnoVex.App.Dialogs.LicenseWindow.ShowFor(Window.GetWindow(this)); _main.RefreshLicense(); Refresh(); }, "Primary"),
            Btn("Lite and Pro compared…", () => UpgradeWindow.ShowFor(Window.GetWindow(this)))));
        return panel;
    }

    // ---- backup ----

    private UIElement BackupTab()
    {
        var panel = Section("Backup and restore", "Everything — labels, products, printers, users and history — is in one database file. Back it up regularly, for example to a USB stick or cloud folder.");
        panel.Children.Add(new TextBox { Text = AppServices.Db.FilePath, IsReadOnly = true, Width = 560, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 4) });
        panel.Children.Add(Row(
            Btn("Back up now…", () =>
            {
                // The suggested backup name carries the date and time down to the minute.
                var d = new SaveFileDialog { Filter = "SelnoVex Designer Pro backup (*.db)|*.db", FileName = $"selnovexpro-backup-{DateTime.Now:yyyyMMdd-HHmm}.db" };
                if (d.ShowDialog(Window.GetWindow(this)) != true) return;
                // Backup writes a copy of the live database to the chosen file.
                AppServices.Db.Backup(d.FileName);
                MainWindow.Toast("Backup saved");
            }, "Primary"),
            Btn("Restore a backup…", () =>
            {
                var d = new OpenFileDialog { Filter = "SelnoVex Designer Pro backup (*.db)|*.db" };
                if (d.ShowDialog(Window.GetWindow(this)) != true) return;
                if (MessageBox.Show(Window.GetWindow(this), "Replace ALL current labels, products, printers, users and history with this backup? The app will restart.", "Restore backup", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
                // Keep the database we are about to replace, just in case.
                var safety = AppServices.Db.FilePath + $".before-restore-{DateTime.Now:yyyyMMddHHmmss}";
                AppServices.Db.Backup(safety);
                // Microsoft.Data.Sqlite keeps pooled connections open; clearing the pools closes
                // them so the database file can be overwritten.
                SqliteConnection.ClearAllPools();
                File.Copy(d.FileName, AppServices.Db.FilePath, overwrite: true);
                // A new copy of the program is started on the restored file and this one exits, so
                // no code keeps using state loaded from the old database.
                Process.Start(new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = true });
                Application.Current.Shutdown();
            }),
            Btn("Open data folder", () => Process.Start(new ProcessStartInfo("explorer.exe", $"\"{Path.GetDirectoryName(AppServices.Db.FilePath)}\"") { UseShellExecute = true }))));
        return panel;
    }

    /// <summary>
    /// Each returns the model stored in the selected item's Tag, or null when nothing is selected.
    /// </summary>
    private SelnoVex.Core.Printing.PrinterProfile? SelectedPrinter() => (_printers.SelectedItem as ListBoxItem)?.Tag as SelnoVex.Core.Printing.PrinterProfile;
    private SelnoVex.Core.Data.AppUser? SelectedUser() => (_users.SelectedItem as ListBoxItem)?.Tag as SelnoVex.Core.Data.AppUser;

    private static UIElement AboutTab()
    {
        var panel = Section(Edition.ProductName);
        var logo = new Border {
            Background = System.Windows.Media.Brushes.White,
            CornerRadius = new CornerRadius(6), Padding = new Thickness(12),
            Margin = new Thickness(0, 0, 0, 12), HorizontalAlignment = HorizontalAlignment.Left,
            Child = new System.Windows.Controls.Image {
                Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/logo-wide.png")),
                Width = 360
            }
        };
        // Inserted at index 0, the logo sits above the product-name heading that Section added.
        panel.Children.Insert(0, logo);
        var ver = typeof(SettingsView).Assembly.GetName().Version;
        // ToString(3) shows major, minor and build, such as "2.4.1"; a missing version leaves only
        // "Version ".
        panel.Children.Add(new TextBlock { Text = "Version " + ver?.ToString(3), Margin = new Thickness(0, 0, 0, 8) });
        var updateText = new TextBlock { TextWrapping = TextWrapping.Wrap, Style = St("Hint"), Margin = new Thickness(0, 0, 0, 6),
            Text = UpdateService.IsInstalled
                ? "New versions download by themselves and install the next time the program starts."
                : "This copy is the portable version, so it does not update itself. Install with Setup from garsavik.example to get automatic updates." };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 10) };
        Button restart = null!;
        // RestartToUpdate returns false when no update has been downloaded, and then the user is
        // told so.
        restart = Btn("Restart and update now", () => { if (!UpdateService.RestartToUpdate()) MessageBox.Show("There is no downloaded update waiting.", Edition.ProductName); });
        // Hidden until a check reports a downloaded version.
        restart.Visibility = Visibility.Collapsed;
        // The async lambda is passed where Btn expects an Action, so it runs as a fire-and-forget
        // handler.
        var check = Btn("Check for updates", async () =>
        {
            updateText.Text = "Checking for updates…";
            var status = await UpdateService.CheckAndDownloadAsync();
            updateText.Text = status;
            // Only a status that starts with "Version " shows the restart button; any other text,
            // or null, leaves it hidden.
            if (status is not null && status.StartsWith("Version ")) restart.Visibility = Visibility.Visible;
        });
        check.Margin = new Thickness(0, 0, 8, 0);
        // Portable copies cannot update themselves, so the check button is disabled for them.
        if (!UpdateService.IsInstalled) check.IsEnabled = false;
        buttons.Children.Add(check);
        buttons.Children.Add(restart);
        panel.Children.Add(updateText);
        panel.Children.Add(buttons);
        panel.Children.Add(new TextBlock { Text = "Label design and printing for shops, restaurants and takeaways.\nMade by GarsaVik Ltd, 1 Example Street, Exampletown.",
            TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock { Text = "Works with thermal label printers in TSPL or ZPL mode (USB or network), and with any Windows printer for A4 sticker sheets.",
            Style = St("Hint"), Margin = new Thickness(0, 10, 0, 0) });

        panel.Children.Add(new TextBlock { Text = "WEIGHING (LEGAL METROLOGY)", Style = St("H2"), Margin = new Thickness(0, 18, 0, 6) });
        // Shows the program version, the software checksum, the files it covers and the data
        // folder, as plain text that can be selected and copied.
        panel.Children.Add(new TextBox { IsReadOnly = true, FontFamily = new FontFamily("Consolas"), Background = Brush("AppBg"), Padding = new Thickness(10), TextWrapping = TextWrapping.Wrap,
            Text = $"Program: SelnoVex Designer Pro {ProServices.Version}\n" +
                   $"Software checksum (SHA-256, first 16): {ProServices.Checksum}\n" +
                   "Files checked: SelnoVexPro.dll, SelnoVex.Core.dll\n" +
                   $"Data folder: {Path.GetDirectoryName(AppServices.Db.FilePath)}" });
        panel.Children.Add(new TextBlock { Text = "For packs sold by weight the scale must be a Class III approved (legal-for-trade) scale. When the price is printed, the safest route is a price-computing scale that works the price out itself (Dialog 06); if this PC works out the price, the scale-plus-PC system needs its own approval before trade use. Keep this checksum with your approval papers, lock the PC down (staff user without admin rights, no other programs), and use sign-in so every pack, price change, void and manual weight is recorded against a person.",
            TextWrapping = TextWrapping.Wrap, Style = St("Hint"), Margin = new Thickness(0, 8, 0, 0) });
        return panel;
    }

    // ---- Pro: scales ----

    private UIElement ScalesTab()
    {
        var panel = Section("Scale", "Choose the make of scale, then the port. Use the live test to check the weight matches the scale's own display before you pack.");

        // Both lists are filled from the enums, with the enum value kept in Tag for ShowScale and
        // ReadScale to match.
        foreach (SelnoVex.Core.Weighing.ScaleBrand b in Enum.GetValues(typeof(SelnoVex.Core.Weighing.ScaleBrand)))
            _brand.Items.Add(new ComboBoxItem { Content = SelnoVex.Core.Weighing.ScaleSettings.BrandName(b), Tag = b });
        foreach (SelnoVex.Core.Weighing.ScaleProtocol p in Enum.GetValues(typeof(SelnoVex.Core.Weighing.ScaleProtocol)))
            _protocol.Items.Add(new ComboBoxItem { Content = SelnoVex.Core.Weighing.ScaleSettings.ProtocolName(p), Tag = p });

        _brand.SelectionChanged += (_, _) =>
        {
            // Ignored while ShowScale is filling the controls; otherwise the chosen brand's preset
            // replaces the form.
            if (_loadingScale || _brand.SelectedItem is not ComboBoxItem { Tag: SelnoVex.Core.Weighing.ScaleBrand brand }) return;
            var preset = SelnoVex.Core.Weighing.ScaleSettings.Preset(brand);
            // A port already typed is kept over the preset's port, so changing brand does not lose
            // the port.
            preset.Port = string.IsNullOrWhiteSpace(_port.Text) ? preset.Port : _port.Text;
            ShowScale(preset);
        };
        // This handler has no loading guard, so it also runs while ShowScale sets the protocol.
        _protocol.SelectionChanged += (_, _) => ShowProtocolBoxes();

        panel.Children.Add(L("Make of scale")); panel.Children.Add(_brand);
        panel.Children.Add(L("Protocol")); panel.Children.Add(_protocol);

        _serialBox.Children.Add(Row(Labelled("Port", _port), Labelled("Baud", _baud), Labelled("Data bits", _dataBits),
            Labelled("Parity", _parity), Labelled("Stop bits", _stopBits),
            Btn("Refresh ports", () => _port.ItemsSource = SelnoVex.Core.Weighing.ScaleDrivers.PortNames())));
        _serialBox.Children.Add(_mask7);
        panel.Children.Add(_serialBox);
        panel.Children.Add(Row(Labelled("Division (g)", _division), Labelled("Minimum weight (g)", _minG), Labelled("Capacity (g)", _maxG), Labelled("Decimals sent", _decimals), Labelled("Stable for (ms)", _stableMs), Labelled("Read every (ms)", _pollMs)));
        panel.Children.Add(new TextBlock { Style = St("Hint"), TextWrapping = TextWrapping.Wrap,
            Text = "Division = the scale's step (e), e.g. 2 g or 5 g. Minimum weight is normally 20 divisions (e.g. 100 g on a 5 g scale) — labels are not printed below it." });

        _longflyBox.Children.Add(L("Port number for the Longfly driver"));
        _longflyBox.Children.Add(_lfOffset);
        _longflyBox.Children.Add(L("Anti-shake range"));
        _longflyBox.Children.Add(_lfShake);
        _longflyBox.Children.Add(new TextBlock { Style = St("Hint"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0),
            Text = "Uses lf_pos_dll.dll from the Longfly SDK (installed with SelnoVex Designer Pro). Zero and tare are done in the scale. The driver only accepts 9600, 19200, 38400, 57600 or 115200 baud. If the vendor driver gives trouble, choose \"Longfly — direct serial\" (115200 baud)." });
        panel.Children.Add(_longflyBox);

        _customBox.Children.Add(Row(Labelled("Ask for weight with", _cReq), Labelled("Stable when line contains", _cStable), Labelled("Moving when line contains", _cMotion)));
        _customBox.Children.Add(Row(Labelled("Weight pattern (regular expression with (?<w>…) and optional (?<u>kg|g))", _cPat)));
        _customBox.Children.Add(Row(Labelled("Zero command", _cZero), Labelled("Tare command", _cTare)));
        _customBox.Children.Add(new TextBlock { Style = St("Hint"), Text = "Use \\r \\n and \\x05 for control characters, e.g. W\\r or \\x05." });
        panel.Children.Add(_customBox);

        var sim = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        sim.Children.Add(new TextBlock { Text = "Put on the pretend scale:  ", VerticalAlignment = VerticalAlignment.Center });
        // Weights in grams offered for the simulator; each button writes its value into the
        // simulator's load, and 0 is labelled "Empty".
        foreach (var grams in new[] { 0, 12, 248, 252, 452, 612, 1234, 2500 })
        {
            // Captured per button so each click sets its own weight.
            var weight = grams;
            var b = new Button { Content = weight == 0 ? "Empty" : SelnoVex.Core.Weighing.PackCalculator.FormatWeight(weight), Margin = new Thickness(0, 0, 6, 6) };
            b.Click += (_, _) => SelnoVex.Core.Weighing.SimulatorScale.Load = weight;
            sim.Children.Add(b);
        }
        _simBox.Children.Add(sim);
        panel.Children.Add(_simBox);

        // "Test these settings" starts the scale service with the form's unsaved values; only
        // "Save and connect" keeps them.
        panel.Children.Add(Row(Btn("Save and connect", SaveScale, "Primary"), Btn("Test these settings", () => { ProServices.Scale.Start(ReadScale()); MainWindow.Toast("Testing — not saved yet"); }), Btn("Find my scale…", () => _ = FindScale())));

        panel.Children.Add(new TextBlock { Text = "LIVE TEST", Style = St("H2"), Margin = new Thickness(0, 14, 0, 6) });
        var live = new Border { Style = St("Card"), Padding = new Thickness(12) };
        var lp = new StackPanel();
        lp.Children.Add(_liveWeight);
        lp.Children.Add(_liveState);
        lp.Children.Add(new TextBlock { Text = "What the scale sends (→ sent, ← received):", Style = St("Hint"), Margin = new Thickness(0, 8, 0, 4) });
        lp.Children.Add(_raw);
        lp.Children.Add(Row(Btn("Zero", () => ProServices.Scale.Zero()), Btn("Tare", () => ProServices.Scale.Tare()), Btn("Clear tare", () => ProServices.Scale.ClearTare()), Btn("Copy log", () => Clipboard.SetText(string.Join(Environment.NewLine, _rawLines)))));
        live.Child = lp;
        panel.Children.Add(live);
        panel.Children.Add(_tradeNote);

        // Status updates are marshalled to the dispatcher before they touch controls.
        ProServices.Scale.StatusChanged += status => Dispatcher.BeginInvoke(() =>
        {
            // Display order: no connection wins, then overload, otherwise the net weight.
            _liveWeight.Text = !status.Connected ? "not connected"
                : status.Overload ? "OVERLOAD"
                : SelnoVex.Core.Weighing.PackCalculator.FormatWeight(status.NetG);
            // An error replaces the whole state line; otherwise the non-null parts are joined with
            // dots: stable or moving, zero, tare, under minimum (hidden at zero) and the scale's
            // price shown to two decimals, then any message.
            _liveState.Text = status.Error ?? string.Join(" · ", new[]
            {
                status.Stable ? "stable" : "moving",
                status.AtZero ? "zero" : null,
                status.Net ? "tare " + SelnoVex.Core.Weighing.PackCalculator.FormatWeight(status.TareG) : null,
                status.UnderMin && !status.AtZero ? "under minimum" : null,
                status.ScaleTotalPrice is { } sp ? $"scale price {sp:0.00}" : null,
                status.Message
            }.Where(x => x != null));
        });
        ProServices.Scale.RawLog += line => Dispatcher.BeginInvoke(() =>
        {
            // Lines arriving while the view is hidden are dropped, so the buffer only records what
            // was received while shown.
            if (!IsVisible) return;
            _rawLines.Add($"{DateTime.Now:HH:mm:ss.fff} {line}");
            // Trims to the latest 120 lines: when the 121st arrives the oldest one is removed.
            if (_rawLines.Count > 120) _rawLines.RemoveRange(0, _rawLines.Count - 120);
            _raw.Text = string.Join(Environment.NewLine, _rawLines);
            _raw.ScrollToEnd();
        });
        return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    /// <summary>
    /// Stacks a small muted caption above an editor so the pair wraps as one unit inside Row.
    /// </summary>
    private static StackPanel Labelled(string label, FrameworkElement editor)
    {
        var p = new StackPanel();
        p.Children.Add(new TextBlock { Text = label, Foreground = Brush("Muted"), FontSize = 12, Margin = new Thickness(0, 6, 0, 3) });
        p.Children.Add(editor);
        return p;
    }

    /// <summary>
    /// Writes the settings into the controls, with _loadingScale set so the brand handler does not
    /// overwrite them with a preset, then shows the boxes for the chosen protocol.
    /// </summary>
    private void ShowScale(SelnoVex.Core.Weighing.ScaleSettings s)
    {
        _loadingScale = true;
        _brand.SelectedItem = _brand.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (SelnoVex.Core.Weighing.ScaleBrand)i.Tag! == s.Brand);
        _protocol.SelectedItem = _protocol.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (SelnoVex.Core.Weighing.ScaleProtocol)i.Tag! == s.Protocol);
        var ports = SelnoVex.Core.Weighing.ScaleDrivers.PortNames().ToList();
        // A saved port not found on this PC is put first in the list so it still shows and can be
        // kept.
        if (!ports.Contains(s.Port)) ports.Insert(0, s.Port);
        _port.ItemsSource = ports;
        _port.Text = s.Port;
        // Numbers are written in the invariant culture so ReadScale parses them back the same way
        // whatever the Windows locale.
        _baud.Text = s.Baud.ToString(Inv);
        _dataBits.SelectedItem = s.DataBits.ToString(Inv);
        _parity.SelectedItem = s.Parity.ToString();
        _stopBits.SelectedItem = s.StopBits.ToString(Inv);
        _decimals.Text = s.Decimals.ToString(Inv);
        // "0.##" drops needless decimals: 2 shows as "2" and 2.5 as "2.5"; capacity uses "0", so
        // it shows as a whole number.
        _division.Text = s.DivisionG.ToString("0.##", Inv);
        _minG.Text = s.MinWeightG.ToString("0.##", Inv);
        _maxG.Text = s.MaxWeightG.ToString("0", Inv);
        _stableMs.Text = s.StableMs.ToString(Inv);
        _pollMs.Text = s.PollMs.ToString(Inv);
        _mask7.IsChecked = s.Mask7Bit;
        // Offset 0 selects index 1, offset 1 selects index 2, and any other offset selects index
        // 0, "Try COM number, then one lower".
        _lfOffset.SelectedIndex = s.LongflyPortOffset switch { 0 => 1, 1 => 2, _ => 0 };
        // Grades 0 to 7 select indexes 1 to 8; anything else selects index 0, the scale's own
        // setting.
        _lfShake.SelectedIndex = s.LongflyShakeGrade is >= 0 and <= 7 ? s.LongflyShakeGrade + 1 : 0;
        _cReq.Text = s.CustomRequest;
        _cPat.Text = s.CustomPattern;
        _cStable.Text = s.CustomStableText;
        _cMotion.Text = s.CustomMotionText;
        _cZero.Text = s.CustomZeroCommand;
        _cTare.Text = s.CustomTareCommand;
        _loadingScale = false;
        ShowProtocolBoxes();
    }

    /// <summary>
    /// Reads the form into new settings, using a default wherever a box is empty or does not parse.
    /// </summary>
    private SelnoVex.Core.Weighing.ScaleSettings ReadScale()
    {
        // Local parsers that return the given default when the text is not a number in the
        // invariant culture.
        int I(TextBox t, int d) => int.TryParse(t.Text, System.Globalization.NumberStyles.Integer, Inv, out var v) ? v : d;
        decimal D(TextBox t, decimal d) => decimal.TryParse(t.Text, System.Globalization.NumberStyles.Number, Inv, out var v) ? v : d;
        return new SelnoVex.Core.Weighing.ScaleSettings
        {
            Brand = _brand.SelectedItem as ComboBoxItem is { Tag: SelnoVex.Core.Weighing.ScaleBrand b } ? b : SelnoVex.Core.Weighing.ScaleBrand.Other,
            Protocol = _protocol.SelectedItem as ComboBoxItem is { Tag: SelnoVex.Core.Weighing.ScaleProtocol p } ? p : SelnoVex.Core.Weighing.ScaleProtocol.Simulator,
            Port = (_port.Text ?? "COM3").Trim().ToUpperInvariant(),
            Baud = int.TryParse(_baud.Text, out var baud) ? baud : 9600,
            DataBits = int.TryParse(_dataBits.SelectedItem as string, out var db) ? db : 8,
            Parity = Enum.TryParse<SelnoVex.Core.Weighing.SerialParity>(_parity.SelectedItem as string, out var par) ? par : SelnoVex.Core.Weighing.SerialParity.None,
            StopBits = _stopBits.SelectedItem as string == "2" ? 2 : 1,
            Decimals = I(_decimals, 3),
            DivisionG = D(_division, 2m),
            MinWeightG = D(_minG, 40m),
            MaxWeightG = D(_maxG, 15000m),
            StableMs = I(_stableMs, 600),
            PollMs = I(_pollMs, 150),
            Mask7Bit = _mask7.IsChecked == true,
            LongflyPortOffset = _lfOffset.SelectedIndex switch { 1 => 0, 2 => 1, _ => -1 },
            LongflyShakeGrade = _lfShake.SelectedIndex - 1,
            CustomRequest = _cReq.Text,
            CustomPattern = _cPat.Text,
            CustomStableText = _cStable.Text,
            CustomMotionText = _cMotion.Text,
            CustomZeroCommand = _cZero.Text,
            CustomTareCommand = _cTare.Text
        };
    }

    private void ShowProtocolBoxes()
    {
        // With no protocol selected the boxes are shown as for the simulator.
        var p = _protocol.SelectedItem as ComboBoxItem is { Tag: SelnoVex.Core.Weighing.ScaleProtocol x } ? x : SelnoVex.Core.Weighing.ScaleProtocol.Simulator;
        // Serial settings are hidden only for the simulator; the vendor-driver and custom boxes
        // show only for their own protocol, and the simulator's weight buttons only for the
        // simulator.
        _serialBox.Visibility = p == SelnoVex.Core.Weighing.ScaleProtocol.Simulator ? Visibility.Collapsed : Visibility.Visible;
        _longflyBox.Visibility = p == SelnoVex.Core.Weighing.ScaleProtocol.LongflyDll ? Visibility.Visible : Visibility.Collapsed;
        _customBox.Visibility = p == SelnoVex.Core.Weighing.ScaleProtocol.Custom ? Visibility.Visible : Visibility.Collapsed;
        _simBox.Visibility = p == SelnoVex.Core.Weighing.ScaleProtocol.Simulator ? Visibility.Visible : Visibility.Collapsed;
        // The 7-bit option is hidden for the two protocols named here and shown for all others.
        _mask7.Visibility = p is SelnoVex.Core.Weighing.ScaleProtocol.LongflySerial or SelnoVex.Core.Weighing.ScaleProtocol.LongflyDll ? Visibility.Collapsed : Visibility.Visible;
        // The trade note explains where the label price comes from for the chosen protocol.
        _tradeNote.Text = p switch
        {
            SelnoVex.Core.Weighing.ScaleProtocol.Simulator => "The pretend scale is for training and testing only — never label goods for sale with it.",
            SelnoVex.Core.Weighing.ScaleProtocol.Dialog06 => "Price-computing scale: the scale is sent the price per kg and works out the total itself, so the price on the label comes from the approved scale.",
            _ => "This scale sends weight only. With the price switched on, this PC works out the price: for trade use the scale and PC together need approval (or use a price-computing scale with Dialog 06, or weight-only labels with the price worked out at the till from the barcode)."
        };
    }

    /// <summary>
    /// Takes the form values as the live settings, restarts the scale with them and writes an audit
    /// line naming brand, protocol, port, baud, minimum weight and division.
    /// </summary>
    private void SaveScale()
    {
        var s = ReadScale();
        ProServices.ScaleSettings = s;
        ProServices.StartScale();
        AppServices.Db.AddAudit(AppServices.UserName, "Scale settings", $"{SelnoVex.Core.Weighing.ScaleSettings.BrandName(s.Brand)} · {SelnoVex.Core.Weighing.ScaleSettings.ProtocolName(s.Protocol)} · {s.Port} {s.Baud} · min {s.MinWeightG} g · e {s.DivisionG} g");
        MainWindow.Toast("Scale settings saved");
    }

    /// <summary>
    /// Tries the common protocols on every COM port until a scale answers.
    /// </summary>
    private async Task FindScale()
    {
        // With no serial ports there is nothing to try, so the user is told and the running scale
        // is left alone.
        var foundPorts = SelnoVex.Core.Weighing.ScaleDrivers.PortNames();
        if (foundPorts.Length == 0)
        {
            MessageBox.Show(Window.GetWindow(this), "No COM ports found. Plug the scale in (and install its USB driver if it has one), then try again.", "Find my scale");
            return;
        }
        // The running scale is stopped first so its port is free for the probes.
        ProServices.StopScale();
        var tries = new List<SelnoVex.Core.Weighing.ScaleSettings>();
        // Builds twelve attempts per port: one vendor-driver setting at 115200 baud, five serial
        // formats each tried with two protocols, and one price-computing setting at 9600 baud, 7
        // bits, odd parity; two ports give 24 attempts.
        foreach (var p in foundPorts)
        {
            tries.Add(new SelnoVex.Core.Weighing.ScaleSettings { Brand = SelnoVex.Core.Weighing.ScaleBrand.Longfly, Protocol = SelnoVex.Core.Weighing.ScaleProtocol.LongflySerial, Port = p, Baud = 115200, Mask7Bit = false, PollMs = 300 });
            foreach (var (baud, bits, parity) in new[] { (9600, 8, SelnoVex.Core.Weighing.SerialParity.None), (9600, 7, SelnoVex.Core.Weighing.SerialParity.Even), (9600, 7, SelnoVex.Core.Weighing.SerialParity.Odd), (2400, 8, SelnoVex.Core.Weighing.SerialParity.None), (4800, 7, SelnoVex.Core.Weighing.SerialParity.Even) })
            {
                tries.Add(new SelnoVex.Core.Weighing.ScaleSettings { Brand = SelnoVex.Core.Weighing.ScaleBrand.CasPdn, Protocol = SelnoVex.Core.Weighing.ScaleProtocol.EcrWeightRequest, Port = p, Baud = baud, DataBits = bits, Parity = parity, PollMs = 500 });
                tries.Add(new SelnoVex.Core.Weighing.ScaleSettings { Brand = SelnoVex.Core.Weighing.ScaleBrand.Other, Protocol = SelnoVex.Core.Weighing.ScaleProtocol.ContinuousText, Port = p, Baud = baud, DataBits = bits, Parity = parity, PollMs = 300 });
            }
            tries.Add(new SelnoVex.Core.Weighing.ScaleSettings { Brand = SelnoVex.Core.Weighing.ScaleBrand.Dibal, Protocol = SelnoVex.Core.Weighing.ScaleProtocol.Dialog06, Port = p, Baud = 9600, DataBits = 7, Parity = SelnoVex.Core.Weighing.SerialParity.Odd, PollMs = 300 });
        }
        _rawLines.Clear();
        SelnoVex.Core.Weighing.ScaleSettings? found = null;
        // Attempts run one at a time and the loop ends at the first success; the counters update
        // between attempts because each await resumes on the UI thread.
        for (int i = 0; i < tries.Count && found == null; i++)
        {
            var s = tries[i];
            _liveWeight.Text = $"Trying {i + 1} of {tries.Count}";
            // The format text shows data bits, the parity's first letter and always 1 stop bit,
            // e.g. "9600 7E1".
            _liveState.Text = $"{s.Port} · {SelnoVex.Core.Weighing.ScaleSettings.ProtocolName(s.Protocol)} · {s.Baud} {s.DataBits}{s.Parity.ToString()[0]}1";
            // Each attempt opens the port off the UI thread, so slow or failing ports do not
            // freeze the window.
            found = await Task.Run(() =>
            {
                try
                {
                    using var d = SelnoVex.Core.Weighing.ScaleDrivers.Create(s);
                    d.Open();
                    // Up to four reads; a reading counts as a scale when it has no message or
                    // reports overload, and that settings object is returned.
                    for (int k = 0; k < 4; k++) { var r = d.Read(); if (r != null && (r.Message == null || r.Overload)) return s; }
                }
                catch { }
                return null;
            });
        }
        if (found == null)
        {
            _liveWeight.Text = "No scale found";
            _liveState.Text = "Check the cable, that the scale is on, and that no other program (such as the EPOS) has the COM port open. For Longfly, choose the vendor driver.";
            // With nothing found, the saved scale is started again so the station keeps working as
            // before.
            ProServices.StartScale();
            return;
        }
        // keep the brand and geometry the user already entered
        var current = ReadScale();
        // The user's brand is kept unless it is one of the two brand values checked here, in which
        // case the detected brand is used.
        found.Brand = current.Brand == SelnoVex.Core.Weighing.ScaleBrand.Simulator || current.Brand == SelnoVex.Core.Weighing.ScaleBrand.Other ? found.Brand : current.Brand;
        // Division, minimum, capacity and stable time come from the form, as the probe settings do
        // not know them.
        found.DivisionG = current.DivisionG;
        found.MinWeightG = current.MinWeightG;
        found.MaxWeightG = current.MaxWeightG;
        found.StableMs = current.StableMs;
        ShowScale(found);
        // The found settings are shown and started but not saved; the message asks the user to
        // check and then save.
        ProServices.Scale.Start(found);
        MessageBox.Show(Window.GetWindow(this), $"Found a scale on {found.Port}: {SelnoVex.Core.Weighing.ScaleSettings.ProtocolName(found.Protocol)} at {found.Baud} baud.\n\nCheck the weight matches the scale's display, then press Save and connect.", "Find my scale");
    }

    /// <summary>
    /// Shared invariant culture, so a division typed as "2.5" is read and written with a dot on any
    /// locale.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// An editable barcode layout box listing the known layouts, each shown with its description.
    /// </summary>
    private static ComboBox LayoutBox(IReadOnlyList<SelnoVex.Core.Weighing.ScaleBarcode.Layout> layouts)
    {
        var box = new ComboBox { Width = 290, IsEditable = true, ItemsSource = layouts,
            MaxDropDownHeight = 420, FontFamily = new FontFamily("Consolas, Segoe UI") };
        // Selecting an item puts its Pattern into the edit box, rather than the item's ToString
        // text.
        System.Windows.Controls.TextSearch.SetTextPath(box, "Pattern");
        var template = new FrameworkElementFactory(typeof(StackPanel));
        template.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 2, 0, 2));
        var pattern = new FrameworkElementFactory(typeof(TextBlock));
        // A layout whose pattern is null is shown as "(none)".
        pattern.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Pattern") { TargetNullValue = "(none)" });
        pattern.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        pattern.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Consolas"));
        var desc = new FrameworkElementFactory(typeof(TextBlock));
        desc.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Description"));
        desc.SetValue(TextBlock.FontSizeProperty, 11.0);
        desc.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Segoe UI"));
        desc.SetValue(TextBlock.ForegroundProperty, Brush("Muted"));
        template.AppendChild(pattern);
        template.AppendChild(desc);
        box.ItemTemplate = new System.Windows.DataTemplate { VisualTree = template };
        return box;
    }

    // ---- Pro: packing station settings ----

    private UIElement StationTab()
    {
        var panel = Section("Packing station", "Settings for this packing PC: label, printer, price mode, barcode layout, batch codes, tares and the EPOS link.");
        panel.Children.Add(Row(Labelled("Station name", _stName), Labelled("Default label", _stTemplate), Labelled("Label printer", _stPrinter)));
        panel.Children.Add(new TextBlock { Text = "PRICE", Style = St("H2"), Margin = new Thickness(0, 14, 0, 4) });
        panel.Children.Add(_stPriceOn);
        panel.Children.Add(Row(Labelled("Price rounding", _stRounding)));
        panel.Children.Add(new TextBlock { Text = "BARCODE FOR THE TILL", Style = St("H2"), Margin = new Thickness(0, 14, 0, 4) });
        panel.Children.Add(new TextBlock { Style = St("Hint"), TextWrapping = TextWrapping.Wrap,
            Text = "Match the layout your EPOS reads. I = PLU digits, V = price check digit, P = price in pence, W = weight in grams, C = check digit; other digits are fixed. UK default: 02 + 4-digit PLU + price check + 5-digit price + check." });
        var withPrice = Labelled("With price", _stPattern);
        withPrice.Children.Add(_stPatternDesc);
        var weightOnly = Labelled("Weight only (price off)", _stWPattern);
        weightOnly.Children.Add(_stWPatternDesc);
        panel.Children.Add(Row(withPrice, weightOnly));
        panel.Children.Add(_stPatternTest);
        // The editable combo box raises TextChanged from its inner text box, so the routed event
        // is caught to re-test the layouts on every keystroke.
        _stPattern.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler((_, _) => TestPattern()));
        _stWPattern.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler((_, _) => TestPattern()));

        panel.Children.Add(new TextBlock { Text = "PACKING", Style = St("H2"), Margin = new Thickness(0, 14, 0, 4) });
        panel.Children.Add(Row(Labelled("Batch code ({date} {plu} {station})", _stBatch), Labelled("Foot pedal / print key", _stPedal)));
        panel.Children.Add(Row(Labelled("Preset container tares (name=grams; …)", _stTares)));
        panel.Children.Add(_stAuto);
        panel.Children.Add(_stManual);
        panel.Children.Add(_stOverride);
        panel.Children.Add(_stStartWeigh);
        // The packing mode
        _stMode.Items.Add(new ComboBoxItem { Content = "Normal — the pan goes back to zero between packs", Tag = "normal" });
        _stMode.Items.Add(new ComboBoxItem { Content = "Prepack — continuous; a new stable weight is a new pack", Tag = "prepack" });
        panel.Children.Add(Row(Labelled("Packing mode", _stMode)));

        panel.Children.Add(new TextBlock { Text = "BARCODE BY WAY OF SELLING", Style = St("H2"), Margin = new Thickness(0, 14, 0, 4) });
        panel.Children.Add(new TextBlock { Style = St("Hint"), TextWrapping = TextWrapping.Wrap,
            Text = "Optional: a different till barcode for counted, fixed-weight and not-weighed products. Leave blank to use the 'With price' layout above. Extra letters: Q quantity, U price per kg, O packed date, B pack number, L operator number." });
        panel.Children.Add(Row(Labelled("Counted products", _stCountPattern), Labelled("Fixed weight", _stFixedPattern), Labelled("Not weighed (each)", _stEachPattern)));

        panel.Children.Add(new TextBlock { Text = "ADD-UP TOTALS", Style = St("H2"), Margin = new Thickness(0, 14, 0, 4) });
        panel.Children.Add(new TextBlock { Style = St("Hint"), TextWrapping = TextWrapping.Wrap,
            Text = "Add several packs into one total label — a case, a tray, or one customer's order at the counter. The total barcode sells the whole amount under one PLU: set up a matching item (e.g. \"Counter total\") in your EPOS." });
        panel.Children.Add(Row(Labelled("Total PLU", _stTotalPlu), Labelled("Total label", _stTotalTemplate), Labelled("Total barcode layout", _stTotalPattern)));
        panel.Children.Add(_stAddUpItems);

        panel.Children.Add(new TextBlock { Text = "REDUCTIONS", Style = St("H2"), Margin = new Thickness(0, 14, 0, 4) });
        panel.Children.Add(Row(Labelled("Quick % off buttons (e.g. 25;50;75)", _stReducePresets), Labelled("Reduced label", _stReducedTemplate)));
        panel.Children.Add(_stReducePin);

        panel.Children.Add(new TextBlock { Text = "EPOS LINK", Style = St("H2"), Margin = new Thickness(0, 14, 0, 4) });
        panel.Children.Add(new TextBlock { Style = St("Hint"), TextWrapping = TextWrapping.Wrap,
            Text = "Export products and prices from the EPOS as CSV or Excel. Columns such as Name, Barcode, PLU, Price, Price per kg, Sale type, Shelf life, Ingredients and Allergens are matched automatically; other columns are kept and can be used on labels." });
        panel.Children.Add(Row(_stEpos, Btn("Browse…", () =>
        {
            var dialog = new OpenFolderDialog { Title = "Folder the EPOS exports to" };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true) _stEpos.Text = dialog.FolderName;
        })));
        panel.Children.Add(_stEposWatch);
        panel.Children.Add(Row(Btn("Save", SaveStation, "Primary"), Btn("Import an EPOS file now…", () =>
        {
            // Picks one EPOS export and imports it at once, reporting rows, new products, updates
            // and price changes.
            var d = new OpenFileDialog { Filter = $"CSV or Excel|*.csv;*.xlsx;*.txt" };
            if (d.ShowDialog(Window.GetWindow(this)) != true) return;
            var r = SelnoVex.Core.Weighing.EposImport.ImportFile(AppServices.Db, d.FileName, AppServices.UserName);
            MessageBox.Show(Window.GetWindow(this), $"{r.Rows} rows: {r.Added} new products, {r.Updated} updated, {r.PriceChanges} price changes (see Pack records → Audit log).", "EPOS import");
        }), Btn("Open folder", () => { if (!string.IsNullOrWhiteSpace(_stEpos.Text)) { Directory.CreateDirectory(_stEpos.Text.Trim()); Process.Start(new ProcessStartInfo("explorer.exe", $"\"{_stEpos.Text.Trim()}\"") { UseShellExecute = true }); } })));

        panel.Children.Add(new TextBlock { Text = "SELNOVEX VERSION 1", Style = St("H2"), Margin = new Thickness(0, 14, 0, 4) });
        panel.Children.Add(new TextBlock { Style = St("Hint"), TextWrapping = TextWrapping.Wrap,
            Text = "Copy labels, products and printers from SelnoVex (version 1) on this PC. Version 1 is only read, never changed." });
        panel.Children.Add(Row(Btn("Copy from version 1", () =>
        {
            // Returns counts of labels, products and printers copied, which are shown to the user.
            var (t, p, pr) = AppServices.Db.ImportFromVersion1();
            MessageBox.Show(Window.GetWindow(this), $"Copied {t} labels, {p} products and {pr} printers.", "SelnoVex Designer Pro");
        })));

        return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    // ---- Pro: traceability ----

    private UIElement TraceTab()
    {
        var panel = Section("Meat traceability", "Slaughterhouses, cutting plants and traceability records (e.g. one per carcass or delivery). Pick a record on the Weigh & Pack screen, or set one on a product; labels show it with {trace_text} or the single fields.");

        // Builds one heading, list and Add, Edit and Delete buttons for a kind of traceability
        // item; each action reloads all three lists with RefreshTrace afterwards, whether or not
        // the dialog saved anything.
        StackPanel Block(string title, ListBox list, Action add, Action<object> edit, Action<object> delete)
        {
            var s = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
            s.Children.Add(new TextBlock { Text = title, Style = St("H2"), Margin = new Thickness(0, 4, 0, 6) });
            // Double-click edits the selected item, as the Edit button does.
            list.MouseDoubleClick += (_, _) => { if (list.SelectedItem is ListBoxItem it) { edit(it.Tag); RefreshTrace(); } };
            s.Children.Add(list);
            s.Children.Add(Row(
                Btn("Add…", () => { add(); RefreshTrace(); }, "Primary"),
                Btn("Edit…", () => { if (list.SelectedItem is ListBoxItem it) { edit(it.Tag); RefreshTrace(); } }),
                Btn("Delete", () => { if (list.SelectedItem is not ListBoxItem it) return;
                    // Deletion asks first, quoting the item's display text.
                    if (MessageBox.Show(Window.GetWindow(this), $"Delete \"{it.Content}\"? Packs already labelled keep their traceability text.", "Traceability", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
                    delete(it.Tag); RefreshTrace(); }, "DangerButton")));
            return s;
        }

        panel.Children.Add(Block("TRACEABILITY RECORDS", _records,
            () => EditRecord(new SelnoVex.Core.Weighing.TraceRecord()),
            t => EditRecord((SelnoVex.Core.Weighing.TraceRecord)t),
            t => AppServices.Db.DeleteTraceRecord(((SelnoVex.Core.Weighing.TraceRecord)t).Id)));
        panel.Children.Add(Block("SLAUGHTERHOUSES", _slaughter,
            () => EditSite(new SelnoVex.Core.Weighing.TraceSite { Kind = SelnoVex.Core.Weighing.TraceSiteKind.Slaughterhouse }),
            t => EditSite((SelnoVex.Core.Weighing.TraceSite)t),
            t => AppServices.Db.DeleteTraceSite(((SelnoVex.Core.Weighing.TraceSite)t).Id)));
        panel.Children.Add(Block("CUTTING PLANTS", _cutting,
            () => EditSite(new SelnoVex.Core.Weighing.TraceSite { Kind = SelnoVex.Core.Weighing.TraceSiteKind.CuttingPlant }),
            t => EditSite((SelnoVex.Core.Weighing.TraceSite)t),
            t => AppServices.Db.DeleteTraceSite(((SelnoVex.Core.Weighing.TraceSite)t).Id)));
        panel.Children.Add(new TextBlock {
            Style = St("Hint"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0),
            Text = "UK beef labels must show a reference number linking the meat to the animal or group, where it was born, reared and slaughtered (with the slaughterhouse approval number) and where it was cut (with the cutting plant approval number). When born, reared and slaughtered in the same country, \"Origin: <country>\" can replace the three lines — {trace_text} does this for you." });
        return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    /// <summary>
    /// Country choices offered in the site and record forms.
    /// </summary>
    private static readonly string[] Countries = ["UK", "England", "Scotland", "Wales", "Northern Ireland", "Ireland", "France", "Netherlands", "Germany", "Poland", "Spain", "Italy", "Denmark", "Belgium", "New Zealand", "Australia", "Brazil", "Argentina", "Uruguay", "USA", "Pakistan", "India"];

    /// <summary>
    /// Reloads the three lists from the database, splitting sites into slaughterhouses and cutting
    /// plants by Kind and marking records that are not in use.
    /// </summary>
    private void RefreshTrace()
    {
        var sites = AppServices.Db.ListTraceSites();
        _slaughter.ItemsSource = sites.Where(x => x.Kind == SelnoVex.Core.Weighing.TraceSiteKind.Slaughterhouse)
            .Select(x => new ListBoxItem { Tag = x, Content = $"{x.Name} · {x.Approval} · {x.Country}" }).ToList();
        _cutting.ItemsSource = sites.Where(x => x.Kind == SelnoVex.Core.Weighing.TraceSiteKind.CuttingPlant)
            .Select(x => new ListBoxItem { Tag = x, Content = $"{x.Name} · {x.Approval} · {x.Country}" }).ToList();
        _records.ItemsSource = AppServices.Db.ListTraceRecords().Select(x => new ListBoxItem
        { Tag = x, Content = $"{x.Name} · ref {x.Reference} · born {x.BornIn} · reared {x.RearedIn}" + (x.Active ? "" : "   (not in use)") }).ToList();
    }

    /// <summary>
    /// Edits a copy so cancelling leaves the original site untouched, then saves the copy, which
    /// keeps the original's Id and Kind.
    /// </summary>
    private void EditSite(SelnoVex.Core.Weighing.TraceSite t)
    {
        var c = new SelnoVex.Core.Weighing.TraceSite { Id = t.Id, Kind = t.Kind, Name = t.Name, Approval = t.Approval, Country = t.Country };
        var fields = new List<SelnoVex.App.Designer.FieldDesc>
        {
            new() { Key = "n", Group = t.Kind == SelnoVex.Core.Weighing.TraceSiteKind.Slaughterhouse ? "Slaughterhouse" : "Cutting plant", Label = "Name", Get = () => c.Name, Set = v => c.Name = (string)v! },
            new() { Key = "a", Group = t.Kind == SelnoVex.Core.Weighing.TraceSiteKind.Slaughterhouse ? "Slaughterhouse" : "Cutting plant", Label = "Approval number (e.g. UK 1234)", Get = () => c.Approval, Set = v => c.Approval = (string)v! },
            new() { Key = "c", Group = t.Kind == SelnoVex.Core.Weighing.TraceSiteKind.Slaughterhouse ? "Slaughterhouse" : "Cutting plant", Label = "Country", Get = () => c.Country, Set = v => c.Country = (string)v!, Choices = () => Countries }
        };
        // Only a name is required; the title reads "Add" for a site with Id 0.
        if (!SelnoVex.App.Dialogs.FormWindow.Show(Window.GetWindow(this), t.Id == 0 ? "Add" : "Edit", fields,
            () => string.IsNullOrWhiteSpace(c.Name) ? "Enter a name." : null)) return;
        AppServices.Db.SaveTraceSite(c);
    }

    /// <summary>
    /// Edits a deep copy made by a JSON round trip, with the Id set on the copy separately, so
    /// cancelling leaves the record unchanged.
    /// </summary>
    private void EditRecord(SelnoVex.Core.Weighing.TraceRecord t)
    {
        var sites = AppServices.Db.ListTraceSites();
        // Sites are picked by their display text in the form; an unknown or missing Id shows as an
        // empty choice.
        string SiteText(long? id) => sites.FirstOrDefault(x => x.Id == id)?.ToString() ?? "";
        var c = SelnoVex.Core.Weighing.TraceRecord.FromJson(t.ToJson()); c.Id = t.Id;
        var sh = SiteText(c.SlaughterhouseId); var cp = SiteText(c.CuttingPlantId);
        // Maps chosen text back to the first site of that kind with the same text, or null when
        // none matches, so two sites with identical text resolve to the first.
        long? PickSite(string text, SelnoVex.Core.Weighing.TraceSiteKind k) =>
            sites.FirstOrDefault(x => x.Kind == k && x.ToString() == text)?.Id;
        var fields = new List<SelnoVex.App.Designer.FieldDesc>
        {
            new() { Key = "n", Group = "Traceability record", Label = "Name (e.g. Beef — Green Lane Farm, week 43)", Get = () => c.Name, Set = v => c.Name = (string)v! },
            new() { Key = "r", Group = "Traceability record", Label = "Reference number (links the meat to the animal or group)", Get = () => c.Reference, Set = v => c.Reference = (string)v! },
            new() { Key = "b", Group = "Traceability record", Label = "Born in", Get = () => c.BornIn, Set = v => c.BornIn = (string)v!, Choices = () => Countries },
            new() { Key = "re", Group = "Traceability record", Label = "Reared in", Get = () => c.RearedIn, Set = v => c.RearedIn = (string)v!, Choices = () => Countries },
            new() { Key = "s", Group = "Traceability record", Label = "Slaughtered at", Get = () => sh, Set = v => sh = (string)v!, Choices = () => sites.Where(x => x.Kind == SelnoVex.Core.Weighing.TraceSiteKind.Slaughterhouse).Select(x => x.ToString()) },
            new() { Key = "cu", Group = "Traceability record", Label = "Cut at", Get = () => cp, Set = v => cp = (string)v!, Choices = () => sites.Where(x => x.Kind == SelnoVex.Core.Weighing.TraceSiteKind.CuttingPlant).Select(x => x.ToString()) },
            new() { Key = "no", Group = "Traceability record", Label = "Notes", Get = () => c.Notes, Set = v => c.Notes = (string)v! },
            new() { Key = "act", Group = "Traceability record", Label = "In use (shown on the Weigh & Pack screen)", Type = typeof(bool), Get = () => c.Active, Set = v => c.Active = (bool)v! }
        };
        if (!SelnoVex.App.Dialogs.FormWindow.Show(Window.GetWindow(this), t.Id == 0 ? "Add traceability record" : "Edit traceability record", fields,
            () => string.IsNullOrWhiteSpace(c.Name) ? "Enter a name." : null)) return;
        // The site choices are turned back into Ids only after the form is confirmed.
        c.SlaughterhouseId = PickSite(sh, SelnoVex.Core.Weighing.TraceSiteKind.Slaughterhouse);
        c.CuttingPlantId = PickSite(cp, SelnoVex.Core.Weighing.TraceSiteKind.CuttingPlant);
        AppServices.Db.SaveTraceRecord(c);
    }

    /// <summary>
    /// Updates both descriptions, then builds samples for PLU 1204, 452 g and 6.78; any error from
    /// Build is shown in the danger colour in place of the samples.
    /// </summary>
    private void TestPattern()
    {
        _stPatternDesc.Text = SelnoVex.Core.Weighing.ScaleBarcode.Describe(_stPattern.Text);
        _stWPatternDesc.Text = SelnoVex.Core.Weighing.ScaleBarcode.Describe(_stWPattern.Text);
        try
        {
            var sample = SelnoVex.Core.Weighing.ScaleBarcode.Build(_stPattern.Text, "1204", 6.78m, 452m);
            // A blank weight-only layout shows "(product barcode)" instead of a sample.
            var weightTestText = string.IsNullOrWhiteSpace(_stWPattern.Text) ? "(product barcode)" : SelnoVex.Core.Weighing.ScaleBarcode.Build(_stWPattern.Text, "1204", null, 452m);
            _stPatternTest.Text = "Example, PLU 1204, 452 g, £6.78:  with price " + sample + "   ·   weight only " + weightTestText;
            _stPatternTest.Foreground = Brush("Fg");
        }
        catch (Exception ex) { _stPatternTest.Text = ex.Message; _stPatternTest.Foreground = Brush("Danger"); }
    }

    /// <summary>
    /// Loads the scale and packing-station settings into the Pro tabs, then the traceability lists
    /// and the barcode test.
    /// </summary>
    private void RefreshPro()
    {
        ShowScale(ProServices.ScaleSettings);
        var st = ProServices.Station;
        _stName.Text = st.StationName;
        var templates = AppServices.Db.ListTemplates().Select(t => t.Name).ToList();
        _stTemplate.ItemsSource = templates;
        // A saved default label that no longer exists falls back to the first label, or nothing
        // when there are none.
        _stTemplate.SelectedItem = templates.Contains(st.DefaultTemplate) ? st.DefaultTemplate : templates.FirstOrDefault();
        var printers = AppServices.Db.ListPrinters();
        // The first choice has a null Tag and stands for the default printer; other entries carry
        // the printer Id, and an unmatched saved Id selects the first choice.
        var items = new List<ComboBoxItem> { new() { Content = "Default label printer", Tag = null } };
        items.AddRange(printers.Select(x => new ComboBoxItem { Content = x.Name, Tag = x.Id }));
        _stPrinter.ItemsSource = items;
        _stPrinter.SelectedItem = items.FirstOrDefault(i => i.Tag is long l && l == st.PrinterId) ?? items[0];
        _stPriceOn.IsChecked = st.PriceOn;
        // Only "down" selects rounding down; any other stored value shows nearest penny.
        _stRounding.SelectedIndex = st.PriceRounding == "down" ? 1 : 0;
        _stPattern.Text = st.BarcodePattern;
        _stWPattern.Text = st.WeightBarcodePattern;
        _stBatch.Text = st.BatchFormat;
        _stTares.Text = st.PresetTares;
        _stPedal.SelectedItem = st.PedalKey ?? "";
        _stManual.IsChecked = st.AllowManualWeight;
        _stOverride.IsChecked = st.AllowPriceOverride;
        _stAuto.IsChecked = st.AutoPrint;
        // The box is ticked unless the start page is saved as "designer", so with no saved value
        // the Weigh & Pack screen is the start page.
        _stStartWeigh.IsChecked = AppServices.Db.GetSetting("start_page", "weigh") != "designer";
        _stEpos.Text = st.EposFolder;
        _stEposWatch.IsChecked = st.EposWatch;
        _stCountPattern.Text = st.CountBarcodePattern;
        _stFixedPattern.Text = st.FixedBarcodePattern;
        _stEachPattern.Text = st.EachBarcodePattern;
        _stMode.SelectedIndex = st.PackingMode == "prepack" ? 1 : 0;
        _stTotalPlu.Text = st.TotalPlu;
        _stTotalPattern.Text = st.TotalBarcodePattern;
        _stAddUpItems.IsChecked = st.AddUpItemLabels;
        _stTotalTemplate.ItemsSource = templates;
        // A missing total label leaves nothing selected, and SaveStation then keeps the old value.
        _stTotalTemplate.SelectedItem = templates.Contains(st.TotalTemplate) ? st.TotalTemplate : null;
        _stReducedTemplate.ItemsSource = new[] { "(the product's normal label)" }.Concat(templates).ToList();
        // The first entry stands for the product's normal label and is chosen when the saved
        // reduced label is not among the labels.
        _stReducedTemplate.SelectedItem = templates.Contains(st.ReducedTemplate) ? st.ReducedTemplate : "(the product's normal label)";
        _stReducePresets.Text = st.ReductionPresets;
        _stReducePin.IsChecked = st.ReductionNeedsPin;
        RefreshTrace();
        // Runs the test even when the layout texts did not change, since TextChanged only fires on
        // a change.
        TestPattern();
    }

    /// <summary>
    /// Builds new station settings from the form, checks the barcode layouts, and only then stores
    /// them, saves the start page, audits changes and restarts the EPOS link.
    /// </summary>
    private void SaveStation()
    {
        var old = ProServices.Station;
        var s = new SelnoVex.Core.Weighing.StationSettings
        {
            StationName = string.IsNullOrWhiteSpace(_stName.Text) ? "Packing 1" : _stName.Text.Trim(),
            DefaultTemplate = _stTemplate.SelectedItem as string ?? old.DefaultTemplate,
            PrinterId = (_stPrinter.SelectedItem as ComboBoxItem)?.Tag as long?,
            PriceOn = _stPriceOn.IsChecked == true,
            PriceRounding = _stRounding.SelectedIndex == 1 ? "down" : "nearest",
            BarcodePattern = (_stPattern.Text ?? "").Trim().ToUpperInvariant(),
            WeightBarcodePattern = (_stWPattern.Text ?? "").Trim().ToUpperInvariant(),
            BatchFormat = _stBatch.Text.Trim(),
            PresetTares = _stTares.Text.Trim(),
            PedalKey = _stPedal.SelectedItem as string ?? "",
            AllowManualWeight = _stManual.IsChecked == true,
            AllowPriceOverride = _stOverride.IsChecked == true,
            AutoPrint = _stAuto.IsChecked == true,
            EposFolder = _stEpos.Text.Trim(),
            EposWatch = _stEposWatch.IsChecked == true,
            CountBarcodePattern = (_stCountPattern.Text ?? "").Trim().ToUpperInvariant(),
            FixedBarcodePattern = (_stFixedPattern.Text ?? "").Trim().ToUpperInvariant(),
            EachBarcodePattern = (_stEachPattern.Text ?? "").Trim().ToUpperInvariant()
        };
        s.PackingMode = (_stMode.SelectedItem as ComboBoxItem)?.Tag as string ?? "normal";
        s.TotalPlu = _stTotalPlu.Text.Trim();
        s.TotalTemplate = _stTotalTemplate.SelectedItem as string ?? old.TotalTemplate;
        s.TotalBarcodePattern = (_stTotalPattern.Text ?? "").Trim().ToUpperInvariant();
        s.AddUpItemLabels = _stAddUpItems.IsChecked == true;
        s.ReductionPresets = _stReducePresets.Text.Trim();
        // The normal-label placeholder is saved as an empty string.
        s.ReducedTemplate = _stReducedTemplate.SelectedItem as string is { } rt && rt != "(the product's normal label)" ? rt : "";
        s.ReductionNeedsPin = _stReducePin.IsChecked == true;
        // check the patterns can be built from a sample label before saving them
        SelnoVex.Core.Weighing.ScaleBarcode.Build(s.BarcodePattern, "1", 1m, 1m);
        foreach (var extra in new[] { s.CountBarcodePattern, s.FixedBarcodePattern, s.EachBarcodePattern, s.TotalBarcodePattern }.Where(x => !string.IsNullOrWhiteSpace(x)))
            SelnoVex.Core.Weighing.ScaleBarcode.Build(extra!, "1", 1m, 1m, new SelnoVex.Core.Weighing.BarcodeExtras(1, 1m, DateTime.Today, 1, 1));
        ProServices.Station = s;
        AppServices.Db.SetSetting("start_page", _stStartWeigh.IsChecked == true ? "weigh" : "designer");
        // Only changes to the price mode and the main barcode layout get audit lines, each
        // recorded with the signed-in user's name.
        if (old.PriceOn != s.PriceOn) AppServices.Db.AddAudit(AppServices.UserName, "Price mode", s.PriceOn ? "Price on labels" : "Weight only (price off)");
        if (old.BarcodePattern != s.BarcodePattern) AppServices.Db.AddAudit(AppServices.UserName, "Barcode layout", $"{old.BarcodePattern} → {s.BarcodePattern}");
        // The EPOS link restarts with the new settings, and its messages are marshalled to the UI
        // thread before they show as toasts.
        ProServices.StartEpos(msg => Dispatcher.BeginInvoke(() => MainWindow.Toast(msg)));
        MainWindow.Toast("Packing station saved");
    }

}
