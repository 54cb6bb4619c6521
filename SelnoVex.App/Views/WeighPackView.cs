/*
 * Builds a weigh-and-pack screen in code and drives it from scale status events, keys and buttons.
 * Each scale update reaches the UI thread through OnStatus: ShowScale draws the reading, Recalc
 * prices and checks the pack through Compute and PackCalculator using a peeked pack number, and
 * TryAutoPrint may start a print. PrintPack recomputes with a real number from NextPackNo, prints,
 * stores a PackRecord, feeds the add-up total and disarms the scale. Fields shared by these steps
 * hold the product, the last status, the one-pack manual weight and price override, the reduction
 * and the session totals. Select resets most of them, and Refresh loads settings, products and
 * designs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SelnoVex.App.Dialogs;
using SelnoVex.App.Printing;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Data;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;
using SelnoVex.Core.Weighing;

namespace SelnoVex.App.Views;

/// <summary>Weigh &amp; Pack: scale weight + product + price → a print-ready label with the
/// net weight, tare, price and traceability on it. Works from a barcode scanner, the scale
/// and a pedal key without the mouse.</summary>
public sealed class WeighPackView : UserControl
{
    /// <summary>
    /// Both helpers look resources up application-wide by key. FindResource throws when the key is
    /// absent, while a resource of the wrong type comes back as null through the as cast, so
    /// controls can end up with a null style or brush.
    /// </summary>
    static Style? S(string key) => Application.Current.FindResource(key) as Style;
    static Brush? B(string key) => Application.Current.FindResource(key) as Brush;

    // ---- data ---------------------------------------------------------------
    List<Product> _products = new();
    /// <summary>
    /// Text of the chosen category chip. "All" is a sentinel meaning no category filter, and
    /// BuildCats falls back to it when the chosen category no longer appears among the products.
    /// </summary>
    string _cat = "All";
    /// <summary>
    /// Null until a tile is picked or a code is found, and set back to null by Refresh when the
    /// product has gone. Recalc, printing, reductions and the manager actions all check for null
    /// before doing anything.
    /// </summary>
    WeighProduct? _product;
    /// <summary>
    /// Replaced on each scale StatusChanged event. It starts as a default instance so ShowScale,
    /// Recalc and Compute can read it before the first event arrives.
    /// </summary>
    ScaleStatus _status = new();
    /// <summary>
    /// Station settings as last read from or written to ProServices.Station. SetStationPrice and
    /// SaveAuto write the changed value back there and then keep the same instance here.
    /// </summary>
    StationSettings _station = new();
    /// <summary>
    /// Read before the scale's own net weight by CurrentNetG and ShowScale. It is cleared after
    /// each printed pack and on every Select.
    /// </summary>
    decimal? _manualG;                 // typed in instead of weighing (needs a manager)
    /// <summary>
    /// Applies to one pack only. PrintPack clears it once the pack is stored and Select clears it
    /// on a product change. Until then it is passed to PackCalculator and sent to a scale that
    /// prices the pack.
    /// </summary>
    decimal? _overridePpk;             // price changed for the next pack
    /// <summary>
    /// Shared by the manual-weight and price-override gates, so it holds whoever approved most
    /// recently. It is quoted in the audit lines PrintPack writes.
    /// </summary>
    string? _overrideBy;
    /// <summary>
    /// Re-entry guard for PrintPack, because the button, the pedal key and auto print can all fire
    /// while a print is still being awaited. Recalc also uses it to disable the print button.
    /// </summary>
    bool _printing;
    /// <summary>
    /// Last calculation made by Recalc with a peeked pack number. The preview and TryAutoPrint read
    /// it; PrintPack recomputes with the real number before it prints.
    /// </summary>
    PackResult? _result;
    /// <summary>
    /// Session totals start at zero when the view is built and are not read back from the database.
    /// PrintPack adds to them, and VoidPack subtracts only for packs dated at or after
    /// _sessionStart.
    /// </summary>
    int _sessionPacks;
    decimal _sessionG;
    decimal _sessionValue;
    /// <summary>
    /// Null when nothing was sent or the scale refused it. PrintPack compares it with the scale's
    /// reported unit price only when it holds a value.
    /// </summary>
    decimal? _sentUnitPrice;         // to the scale, which then prices the net weight

    // ---- controls -----------------------------------------------------------
    readonly TextBox _search;
    readonly WrapPanel _cats;
    readonly WrapPanel _tiles;
    readonly TextBlock _scaleName;
    readonly TextBlock _weight;
    readonly TextBlock _unit;
    readonly WrapPanel _chips;
    readonly TextBlock _tareText;
    readonly TextBlock _scaleMsg;
    readonly TextBlock _prodName;
    readonly TextBlock _prodMode;
    readonly TextBlock _ppk;
    readonly TextBlock _total;
    readonly Border _checkBox;
    readonly TextBlock _checkText;
    readonly System.Windows.Controls.ProgressBar _checkBar;
    readonly TextBlock _batchStats;
    readonly RadioButton _priceOn, _priceOff;
    readonly TextBlock _priceSource;
    /// <summary>
    /// Shown or collapsed by Refresh from the station's AllowManualWeight and AllowPriceOverride
    /// flags.
    /// </summary>
    Button _manualBtn = null!, _overrideBtn = null!;
    readonly WrapPanel _simRow;
    /// <summary>
    /// Unlike the one-pack price override, a reduction stays in force for every following pack
    /// until Full price is pressed or another product is selected.
    /// </summary>
    Reduction? _reduction;
    readonly WrapPanel _reduceRow;
    readonly Border _offerBadge;
    readonly TextBlock _offerText;
    /// <summary>
    /// PrintPack adds each stored pack, VoidPack removes a voided one, and PrintTotal and Cancel
    /// total clear it.
    /// </summary>
    readonly AddUpTotal _addUp = new();
    readonly System.Windows.Controls.Primitives.ToggleButton _addUpToggle;
    readonly TextBlock _addUpText;
    readonly Button _addUpPrint, _addUpCancel;
    readonly ComboBox _trace;
    readonly Image _preview;
    readonly ComboBox _template;
    readonly TextBox _batch;
    readonly TextBox _qty;
    readonly Button _print;
    readonly CheckBox _auto;
    readonly TextBlock _session;
    readonly ListBox _recent;
    readonly TextBlock _legal;
    readonly Grid _root;
    readonly FrameworkElement _rightPanel;
    readonly DispatcherTimer _previewTimer;
    /// <summary>
    /// VoidPack takes a voided pack off the session totals only when its Time is at or after this
    /// moment.
    /// </summary>
    readonly DateTime _sessionStart = DateTime.Now;
    /// <summary>
    /// UpdatePreview skips rendering when its key equals this. Handlers set it to null so the next
    /// preview renders even if the key comes out the same.
    /// </summary>
    string? _lastPreviewKey;
    /// <summary>
    /// _stats is re-read from the database only when batch, product or session pack count changes,
    /// so the Recalc run on every scale update does not query each time. The pack count in the key
    /// forces a refresh after each print.
    /// </summary>
    string? _statsKey;
    (int packs, decimal totalG, int inadequate) _stats;

    /// <summary>
    /// Builds three areas in code: search and product tiles, the scale and product column, and the
    /// label and print column. Layout then places them in the grid. Scale events are hooked on
    /// Loaded and unhooked on Unloaded, so a view taken out of the window stops reacting to the
    /// shared scale. The scale is started only if ProServices has not started it yet.
    /// </summary>
    public WeighPackView()
    {
        // The control itself takes focus after button clicks, so its PreviewKeyDown keeps seeing
        // the F-keys, the pedal key and scanner input.
        Focusable = true;
        var body = new DockPanel { Margin = new Thickness(12, 12, 6, 12) };

        // ---- left: search + categories + product tiles ----
        _search = new TextBox
        {
            FontSize = 18,
            Padding = new Thickness(8, 6, 8, 6),
            ToolTip = "Scan a barcode, type a PLU or a name, then Enter",
        };
        var searchRow = new DockPanel();
        var findBtn = new Button { Content = "Find", MinWidth = 64, Margin = new Thickness(6, 0, 0, 0), FontSize = 15 };
        findBtn.Click += (_, _) => FindTyped();
        DockPanel.SetDock(findBtn, Dock.Right);
        searchRow.Children.Add(findBtn);
        searchRow.Children.Add(_search);
        // Enter and the Find button both run FindTyped. Enter is marked handled so it goes no
        // further.
        _search.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { FindTyped(); e.Handled = true; }
        };
        // Each keystroke refilters the tiles; an exact pick happens only through Enter or Find.
        _search.TextChanged += (_, _) => BuildTiles();
        DockPanel.SetDock(searchRow, Dock.Top);
        body.Children.Add(searchRow);

        _cats = new WrapPanel { Margin = new Thickness(0, 8, 0, 6) };
        DockPanel.SetDock(_cats, Dock.Top);
        body.Children.Add(_cats);

        // Added last, so the DockPanel gives the scrolling tile list all the height left under the
        // search row and category chips.
        body.Children.Add(new ScrollViewer
        {
            Content = _tiles = new WrapPanel(),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            PanningMode = System.Windows.Controls.PanningMode.VerticalOnly,
        });

        // ---- middle: scale and product ----
        var right = new StackPanel { Margin = new Thickness(6, 12, 6, 12) };
        right.Children.Add(_scaleName = new TextBlock { Foreground = Brushes.Gray, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis });

        var weighBox = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(0x14, 0x14, 0x14)),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(18, 8, 18, 12),
            Margin = new Thickness(0, 4, 0, 10),
        };
        var weighStack = new StackPanel();
        var weightRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        weightRow.Children.Add(_weight = new TextBlock
        {
            FontSize = 96,
            FontWeight = FontWeights.Bold,
            FontFamily = new FontFamily("Consolas, Segoe UI"),
            Foreground = Brushes.White,
            HorizontalAlignment = HorizontalAlignment.Right,
        });
        weightRow.Children.Add(_unit = new TextBlock
        {
            FontSize = 30,
            Foreground = Brushes.Gainsboro,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(10, 0, 0, 18),
        });
        weighStack.Children.Add(_chips = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 4, 0, 0) });
        // DownOnly lets the large reading shrink to fit a narrow column but never grow past its
        // set font size.
        weighStack.Children.Add(new Viewbox
        {
            Child = weightRow,
            StretchDirection = StretchDirection.DownOnly,
            HorizontalAlignment = HorizontalAlignment.Right,
        });
        var tareRow = new DockPanel();
        tareRow.Children.Add(_tareText = new TextBlock { Foreground = Brushes.Gainsboro, FontSize = 14 });
        weighStack.Children.Add(tareRow);
        weighStack.Children.Add(_scaleMsg = new TextBlock { Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0xB7, 0x4D)), FontSize = 14, TextWrapping = TextWrapping.Wrap });
        weighBox.Child = weighStack;
        right.Children.Add(weighBox);

        var keys = new System.Windows.Controls.Primitives.UniformGrid { Columns = 4, Margin = new Thickness(0, 0, 0, 10) };
        // Zero, Tare and Clear call the scale directly. BigKey refocuses the view after each
        // click, so F1 to F3 and the pedal keep working.
        keys.Children.Add(BigKey("ZERO", "\uE7A7", "Set the scale to zero with the pan empty (F1)", () => ProServices.Scale.Zero()));
        keys.Children.Add(BigKey("TARE", "\uE7C3", "Take off the weight of the container on the pan (F2)", () => ProServices.Scale.Tare()));
        // Given no action, so BigKey adds no click handler; the preset menu needs the button
        // itself as its placement anchor.
        var preset = BigKey("TUB", "\uE7B8", "Preset container tares", null);
        preset.Click += (_, _) => ShowPresetTares(preset);
        keys.Children.Add(preset);
        keys.Children.Add(BigKey("CLEAR", "\uE894", "Clear the tare (F3)", () => ProServices.Scale.ClearTare()));
        right.Children.Add(keys);

        _simRow = new WrapPanel { Margin = new Thickness(0, 0, 0, 10) };
        _simRow.Children.Add(new TextBlock { Text = "Pretend scale (training): ", VerticalAlignment = VerticalAlignment.Center, Foreground = B("Muted") });
        // Training buttons set the simulator's load directly. Refresh shows the row only when the
        // scale protocol is Simulator. Each value is copied into gg before the handler captures
        // it.
        foreach (var g in new[] { 0, 12, 248, 252, 452, 612, 1234 })
        {
            var gg = g;
            var b = new Button { Content = g == 0 ? "Empty" : PackCalculator.FormatWeight(g), Margin = new Thickness(0, 0, 6, 6), MinWidth = 60 };
            b.Click += (_, _) =>
            {
                SimulatorScale.Load = gg;
                Focus();
            };
            _simRow.Children.Add(b);
        }
        right.Children.Add(_simRow);

        // product box
        var prodBox = new Border { Style = S("Card"), Padding = new Thickness(16, 12, 16, 14) };
        var prodStack = new StackPanel();
        prodStack.Children.Add(_prodName = new TextBlock { FontSize = 26, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Text = "Choose a product" });
        prodStack.Children.Add(_prodMode = new TextBlock { FontSize = 14, Foreground = B("Muted") });
        _offerBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 3, 8, 3),
            Margin = new Thickness(0, 6, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Visibility = Visibility.Collapsed,
            Background = new SolidColorBrush(Color.FromRgb(0xC6, 0x28, 0x28)),
        };
        _offerBadge.Child = _offerText = new TextBlock { Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 14 };
        prodStack.Children.Add(_offerBadge);
        var priceBlock = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
        DockPanel.SetDock(_total = new TextBlock { FontSize = 54, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Right }, Dock.Right);
        priceBlock.Children.Add(_total);
        var ppkStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        ppkStack.Children.Add(_ppk = new TextBlock { FontSize = 18 });
        priceBlock.Children.Add(ppkStack);
        prodStack.Children.Add(priceBlock);

        // the label check
        _checkBox = new Border { CornerRadius = new CornerRadius(6), Padding = new Thickness(12, 8, 12, 8), Margin = new Thickness(0, 10, 0, 0), Visibility = Visibility.Collapsed };
        _checkBox.Child = new StackPanel
        {
            Children =
            {
                (_checkText = new TextBlock { FontSize = 15, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White }),
                (_checkBar = new System.Windows.Controls.ProgressBar { Height = 10, Margin = new Thickness(0, 6, 0, 0), Minimum = 0, Maximum = 100 }),
                (_batchStats = new TextBlock { FontSize = 12, Foreground = Brushes.White, Margin = new Thickness(0, 4, 0, 0) }),
            },
        };
        prodStack.Children.Add(_checkBox);

        // price on the label, or weight only
        var priceRow = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
        _priceOn = new RadioButton { Content = "Price on label", GroupName = "pricemode", MinWidth = 130 };
        _priceOff = new RadioButton { Content = "Weight only", GroupName = "pricemode", MinWidth = 130 };
        _priceSource = new TextBlock { FontSize = 11, Foreground = B("Muted"), Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
        _priceOn.Style = S("Segment");
        _priceOff.Style = S("Segment");
        // Checked also fires when code sets IsChecked. SetStationPrice returns at once when the
        // value already matches the station, so Refresh and the revert inside SetStationPrice do
        // not ask for a PIN again.
        _priceOn.Checked += (_, _) => SetStationPrice(true);
        _priceOff.Checked += (_, _) => SetStationPrice(false);
        priceRow.Children.Add(_priceOn);
        priceRow.Children.Add(_priceOff);
        priceRow.Children.Add(_priceSource);
        prodStack.Children.Add(priceRow);

        // weigh by hand / change the price, both manager-gated and audited
        var extraRow = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
        extraRow.Children.Add(_manualBtn = new Button { Content = "Manual weight…", Margin = new Thickness(0, 0, 8, 0), ToolTip = "Type a weight when the scale cannot be used (manager PIN, logged)" });
        extraRow.Children.Add(_overrideBtn = new Button { Content = "Change price for this pack…", ToolTip = "Manager PIN, logged in the audit" });
        _manualBtn.Click += (_, _) => ManualWeight();
        _overrideBtn.Click += (_, _) => OverridePrice();
        prodStack.Children.Add(extraRow);

        // Filled by BuildReduceRow from the station's reduction presets on each Refresh.
        _reduceRow = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
        prodStack.Children.Add(_reduceRow);

        prodBox.Child = prodStack;
        right.Children.Add(prodBox);

        _legal = new TextBlock { FontSize = 10, Foreground = B("Muted"), Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
        right.Children.Add(_legal);

        var middle = new ScrollViewer { Content = right, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        // ---- right: label preview, print, add-up, recent packs ----
        _trace = new ComboBox { FontSize = 13 };
        _template = new ComboBox { FontSize = 13, IsEditable = false };

        _preview = new Image { Stretch = Stretch.Uniform, MaxHeight = 320, SnapsToDevicePixels = true };

        var legend = new StackPanel
        {
            Margin = new Thickness(6, 12, 12, 12),
            Children =
            {
                new TextBlock { Text = "LABEL", Style = S("H2") },
                new Border { Background = B("Stage"), CornerRadius = new CornerRadius(6), Padding = new Thickness(10), Child = _preview, MinHeight = 140 },
                Caption("Label design"), _template,
                Caption("Traceability (meat)"), _trace,
                Caption("Batch / lot"),
                (_batch = new TextBox { FontSize = 15, ToolTip = "Batch / lot for traceability. Leave blank to use the automatic code." }),
            },
        };
        // Batch, trace record and label design all feed the label row, so each change resets the
        // preview key and recomputes.
        _batch.TextChanged += (_, _) => { _lastPreviewKey = null; Recalc(); };
        _trace.SelectionChanged += (_, _) => { _lastPreviewKey = null; Recalc(); };
        _template.SelectionChanged += (_, _) => { _lastPreviewKey = null; Recalc(); };

        var labels = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        labels.Children.Add(new TextBlock { Text = "Labels per pack", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) });
        _qty = new TextBox { Text = "1", FontSize = 18, Width = 56, TextAlignment = TextAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
        var minus = new Button { Content = "−", Width = 44, Height = 40, FontSize = 18 };
        var plus = new Button { Content = "+", Width = 44, Height = 40, FontSize = 18 };
        // The buttons keep the count within 1 to 99, the same range that Qty clamps typed text to.
        minus.Click += (_, _) => _qty.Text = Math.Max(1, Qty - 1).ToString();
        plus.Click += (_, _) => _qty.Text = Math.Min(99, Qty + 1).ToString();
        labels.Children.Add(minus); labels.Children.Add(_qty); labels.Children.Add(plus);
        legend.Children.Add(labels);

        _print = new Button { Style = S("Primary"), Height = 84, FontSize = 26, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 10, 0, 0) };
        _print.Content = PrintContent("PRINT");
        // A second press while a print is running is ignored by the _printing check in PrintPack.
        _print.Click += async (_, _) => await PrintPack(false);
        legend.Children.Add(_print);

        // ---- add up several packs into one total label (a case, a tray, or one customer's order) ----
        _addUpToggle = new System.Windows.Controls.Primitives.ToggleButton
        {
            Content = "Add up packs",
            Padding = new Thickness(10, 6, 10, 6),
            Margin = new Thickness(0, 0, 8, 0),
            ToolTip = "Add the next packs into one total label (a case, a tray, or one customer's order)",
        };
        _addUpText = new TextBlock { FontSize = 13, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
        _addUpPrint = new Button { Content = "Print total", Margin = new Thickness(0, 6, 8, 0), IsEnabled = false };
        _addUpCancel = new Button { Content = "Cancel total", Margin = new Thickness(0, 6, 0, 0), IsEnabled = false };
        var addUpBox = new Border { Style = S("Card"), Padding = new Thickness(10, 8, 10, 8), Margin = new Thickness(0, 10, 0, 0) };
        var addUpStack = new StackPanel();
        var addUpRow = new DockPanel();
        addUpRow.Children.Add(_addUpToggle);
        addUpRow.Children.Add(_addUpText);
        addUpStack.Children.Add(addUpRow);
        var addUpButtons = new WrapPanel();
        _addUpPrint.Style = S("Primary");
        addUpButtons.Children.Add(_addUpPrint);
        addUpButtons.Children.Add(_addUpCancel);
        addUpStack.Children.Add(addUpButtons);
        addUpBox.Child = addUpStack;
        legend.Children.Add(addUpBox);
        // Unchecking only switches Active off; packs already gathered stay until Print total or
        // Cancel total clears them.
        _addUpToggle.Checked += (_, _) => { _addUp.Active = true; ShowAddUp(); };
        _addUpToggle.Unchecked += (_, _) => { _addUp.Active = false; ShowAddUp(); };
        _addUpPrint.Click += async (_, _) => await PrintTotal();
        _addUpCancel.Click += (_, _) =>
        {
            // The question is asked only when packs have been gathered. An empty total is
            // cancelled at once, and the toggle is turned off either way.
            if (_addUp.Count > 0 && MessageBox.Show(Window.GetWindow(this), $"Forget the total of {_addUp.Count} packs? The pack labels already printed stay valid.", "Add up", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            _addUp.Clear();
            _addUpToggle.IsChecked = false;
            ShowAddUp();
        };

        // station options
        _auto = new CheckBox { Content = "Print automatically when the weight is stable", Margin = new Thickness(0, 8, 0, 0), FontSize = 13 };
        // Stored in the station settings straight away, with no manager PIN.
        _auto.Checked += (_, _) => SaveAuto(true);
        _auto.Unchecked += (_, _) => SaveAuto(false);
        legend.Children.Add(_auto);

        legend.Children.Add(_session = new TextBlock { FontSize = 13, Margin = new Thickness(0, 10, 0, 6), TextWrapping = TextWrapping.Wrap });
        legend.Children.Add(new TextBlock { Text = "LAST PACKS", Style = S("H2"), Margin = new Thickness(0, 4, 0, 4) });
        legend.Children.Add(_recent = new ListBox { MinHeight = 120, FontSize = 13, FontFamily = new FontFamily("Consolas, Segoe UI") });
        var tools = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        var reprint = new Button { Content = "Reprint", Margin = new Thickness(0, 0, 8, 0), MinWidth = 90 };
        reprint.Click += async (_, _) => await Reprint();
        var void1 = new Button { Content = "Void…", Style = S("DangerButton"), MinWidth = 90 };
        void1.Click += (_, _) => VoidPack();
        tools.Children.Add(reprint);
        tools.Children.Add(void1);
        legend.Children.Add(tools);

        _rightPanel = new ScrollViewer { Content = legend, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        _root = new Grid();
        _root.Children.Add(body);
        _root.Children.Add(middle);
        _root.Children.Add(_rightPanel);
        Content = _root;
        Background = B("AppBg");
        // Runs on every resize and once now, while ActualWidth is still 0, so the first
        // arrangement is the wide one.
        SizeChanged += (_, _) => Layout();
        Layout();

        // The timer fires once, stops itself and then renders. SchedulePreview only starts it when
        // it is idle.
        _previewTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
        _previewTimer.Tick += (_, _) => { _previewTimer.Stop(); UpdatePreview(); };

        // PreviewKeyDown tunnels, so OnKey sees keys before the focused child control does.
        PreviewKeyDown += OnKey;

        Loaded += (_, _) =>
        {
            ProServices.Scale.StatusChanged += OnStatus;
            ProServices.Scale.Notice += OnNotice;
            if (!ProServices.ScaleStarted) ProServices.StartScale();
            Focus();
        };
        Unloaded += (_, _) =>
        {
            ProServices.Scale.StatusChanged -= OnStatus;
            ProServices.Scale.Notice -= OnNotice;
        };
    }

    /// <summary>
    /// Text outside 1 to 99 is clamped and anything unparsable counts as 1: "0" gives 1, "150"
    /// gives 99, "abc" gives 1.
    /// </summary>
    int Qty => int.TryParse(_qty.Text, out var n) ? Math.Clamp(n, 1, 99) : 1;

    static TextBlock Caption(string t) => new()
    {
        Text = t,
        Foreground = B("Muted"),
        FontSize = 12,
        Margin = new Thickness(0, 10, 0, 3),
    };

    /// <summary>
    /// A new panel is built on each call because a WPF element can have only one parent, and Recalc
    /// replaces the print button's content every time it runs.
    /// </summary>
    static object PrintContent(string text)
    {
        var sp = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
        sp.Children.Add(new TextBlock { Text = "\uE749", FontFamily = (FontFamily)Application.Current.FindResource("IconFont"), FontSize = 30, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 14, 0) });
        sp.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        return sp;
    }

    /// <summary>Big button with an icon and a caption, the size a working hand can hit.</summary>
    Button BigKey(string text, string icon, string tip, Action? click)
    {
        // With a null click no handler is added, so the caller wires its own Click, as the preset
        // tare key does.
        var content = new StackPanel();
        content.Children.Add(new TextBlock { Text = icon, FontFamily = (FontFamily)Application.Current.FindResource("IconFont"), FontSize = 22, HorizontalAlignment = HorizontalAlignment.Center });
        content.Children.Add(new TextBlock { Text = text, FontWeight = FontWeights.Bold, FontSize = 15, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 0) });
        var b = new Button { Content = content, Height = 70, Margin = new Thickness(0, 0, 6, 0), ToolTip = tip };
        if (click != null) b.Click += (_, _) => { click(); Focus(); };
        return b;
    }

    void Layout()
    {
        // The grid definitions are rebuilt on every call. Children[0] and Children[1] are the
        // product body and the middle column only because of the order the constructor added them
        // in, so that order must stay.
        _root.ColumnDefinitions.Clear();
        _root.RowDefinitions.Clear();
        var wide = ActualWidth == 0 || ActualWidth >= 1180;
        _root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 220 });
        _root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(wide ? 1.35 : 1.6, GridUnitType.Star), MinWidth = 340 });
        var body = (FrameworkElement)_root.Children[0];
        var right = (FrameworkElement)_root.Children[1];

        // At 1180 px or more, or before the first measure, the three areas sit side by side in one
        // row.
        if (wide)
        {
            _root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 280 });
            Grid.SetColumn(body, 0); Grid.SetRow(body, 0); Grid.SetRowSpan(body, 1);
            Grid.SetColumn(right, 1); Grid.SetRow(right, 0);
            Grid.SetColumn(_rightPanel, 2); Grid.SetRow(_rightPanel, 0);
            _weight.FontSize = 96;
        }
        else
        {
            // Narrower, for example 1000 px: the product body spans both rows on the left, the
            // scale column sits on top at the right, the label panel sits below it, and the weight
            // font drops to 72.
            _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.3, GridUnitType.Star) });
            _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(body, 0); Grid.SetRow(body, 0); Grid.SetRowSpan(body, 2);
            Grid.SetColumn(right, 1); Grid.SetRow(right, 0);
            Grid.SetColumn(_rightPanel, 1); Grid.SetRow(_rightPanel, 1);
            _weight.FontSize = 72;
        }
    }

    // ---- load ---------------------------------------------------------------

    public void Refresh()
    {
        // Reloads station settings and products. Until this has run the product list is empty and
        // Recalc shows the empty state.
        _station = ProServices.Station;
        _products = AppServices.Db.ListProducts();

        // Setting these raises Checked and Unchecked. SetStationPrice returns at once because the
        // value matches, and SaveAuto writes the same value back.
        _priceOn.IsChecked = _station.PriceOn;
        _priceOff.IsChecked = !_station.PriceOn;
        _auto.IsChecked = _station.AutoPrint;
        _manualBtn.Visibility = _station.AllowManualWeight ? Visibility.Visible : Visibility.Collapsed;
        _overrideBtn.Visibility = _station.AllowPriceOverride ? Visibility.Visible : Visibility.Collapsed;

        var templates = AppServices.Db.ListTemplates().Select(t => t.Name).ToList();
        // The design already chosen is kept if it still exists. Otherwise the station default is
        // used, then the first design, or none when the list is empty.
        var sel = _template.SelectedItem as string;
        _template.ItemsSource = templates;
        _template.SelectedItem = sel != null && templates.Contains(sel) ? sel
            : templates.FirstOrDefault(n => n == _station.DefaultTemplate) ?? templates.FirstOrDefault();

        // Rewraps the selected product from the fresh list so edits made elsewhere take effect. If
        // its Id has gone, _product becomes null.
        if (_product != null)
            _product = _products.Where(p => p.Id == _product.Product.Id).Select(p => new WeighProduct(p)).FirstOrDefault();

        BuildCats();
        BuildTiles();
        LoadRecent();
        _legal.Text = $"SelnoVex Designer Pro {ProServices.Version} · software checksum {ProServices.Checksum} · {_station.StationName}";
        _scaleName.Text = ProServices.Scale.Description;
        _simRow.Visibility = ProServices.ScaleSettings.Protocol == ScaleProtocol.Simulator
            ? Visibility.Visible : Visibility.Collapsed;
        // The scale's Prepack flag is set only when the station's packing mode is exactly
        // "prepack".
        ProServices.Scale.Prepack = _station.PackingMode == "prepack";
        LoadTraceList();
        BuildReduceRow();
        ShowAddUp();
        Recalc();
    }

    void BuildCats()
    {
        // Rebuilt on every chip click so each chip's checked state follows _cat. Categories are
        // de-duplicated ignoring case and sorted, with "All" always first, and blank categories
        // get no chip.
        _cats.Children.Clear();
        var cats = new List<string> { "All" };
        cats.AddRange(_products.Select(p => p.Category).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(c => c));
        if (!cats.Contains(_cat)) _cat = "All";
        foreach (var c in cats)
        {
            var b = new System.Windows.Controls.Primitives.ToggleButton { Content = c, Style = S("Chip"), IsChecked = c == _cat, Margin = new Thickness(0, 0, 6, 6), FontSize = 14, Padding = new Thickness(12, 6, 12, 6) };
            b.Click += (_, _) => { _cat = c; BuildCats(); BuildTiles(); };
            _cats.Children.Add(b);
        }
    }

    void BuildTiles()
    {
        // The search term is trimmed and lower-cased. A product is shown when its name contains
        // the term, or its PLU, barcode or lower-cased SKU equals it. At most 300 tiles are built,
        // and the selected product's tile gets the accent border, so Select rebuilds this list.
        _tiles.Children.Clear();
        var term = (_search.Text ?? "").Trim().ToLowerInvariant();
        var cur = FieldContext.DefaultCurrency;
        var shown = _products
            .Where(p => _cat == "All" || string.Equals(p.Category, _cat, StringComparison.OrdinalIgnoreCase))
            .Where(p => term.Length == 0
                        || (p.Name ?? "").ToLowerInvariant().Contains(term)
                        || new WeighProduct(p).Plu == term
                        || p.Barcode == term
                        || (p.Sku ?? "").ToLowerInvariant() == term)
            .Take(300)
            .ToList();
        foreach (var p in shown)
        {
            var w = new WeighProduct(p);
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock { Text = p.Name, FontWeight = FontWeights.SemiBold, FontSize = 15, TextWrapping = TextWrapping.Wrap, MaxHeight = 42, TextTrimming = TextTrimming.CharacterEllipsis });
            stack.Children.Add(new TextBlock { Text = (string.IsNullOrEmpty(w.Plu) ? "" : "PLU " + w.Plu + " · ") + w.PriceText(cur), FontSize = 12, Foreground = B("Muted"), Margin = new Thickness(0, 4, 0, 0) });
            stack.Children.Add(new TextBlock { Text = ModeText(w), FontSize = 11, Foreground = B("Accent") });
            var selected = _product?.Product.Id == p.Id;
            var tile = new Button
            {
                Content = stack,
                Width = 168,
                Height = 92,
                Margin = new Thickness(0, 0, 8, 8),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Top,
                Padding = new Thickness(10, 8, 8, 6),
                BorderBrush = selected ? B("Accent") : B("Line"),
                BorderThickness = new Thickness(selected ? 3 : 1),
                Background = selected ? B("AccentSoft") : B("Panel"),
            };
            tile.Click += (_, _) => Select(p);
            _tiles.Children.Add(tile);
        }
        // The hint tells an empty catalogue apart from a search that matched nothing.
        if (shown.Count == 0)
            _tiles.Children.Add(new TextBlock { Text = _products.Count == 0 ? "No products yet. Add them in Products, or import your EPOS export (Settings → Packing station)." : "Nothing matches.", Style = S("Hint"), TextWrapping = TextWrapping.Wrap, Width = 300 });
    }

    /// <summary>
    /// Any sale type other than Catch, Fixed or Count is shown as not weighed, matching the Each
    /// handling in Recalc and Compute.
    /// </summary>
    static string ModeText(WeighProduct w) => w.SaleType switch
    {
        SaleType.Weighed => "Random weight",
        SaleType.FixedWeight => w.TargetG is decimal g ? $"Fixed {PackCalculator.FormatWeight(g)} ℮" : "Fixed weight",
        SaleType.Count => "Count by weight",
        _ => "Each (not weighed)",
    };

    void FindTyped()
    {
        // An exact barcode, PLU or case-insensitive SKU wins first, then an exact name ignoring
        // case, then a name fragment that matches only one product. An empty query does nothing.
        var q = (_search.Text ?? "").Trim();
        if (q.Length == 0) return;
        var p = _products.FirstOrDefault(x => x.Barcode == q || new WeighProduct(x).Plu == q || string.Equals(x.Sku, q, StringComparison.OrdinalIgnoreCase))
                ?? _products.FirstOrDefault(x => string.Equals(x.Name, q, StringComparison.OrdinalIgnoreCase));
        if (p == null)
        {
            // one match by name fragment
            var hits = _products.Where(x => (x.Name ?? "").Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
            if (hits.Count == 1) p = hits[0];
        }
        if (p == null)
        {
            MainWindow.Toast("No product with that code");
            // The text is selected so the next scan or typed code replaces it.
            _search.SelectAll();
            return;
        }
        // Clearing the box refills the tiles through TextChanged before Select rebuilds them with
        // the new selection marked.
        _search.Text = "";
        Select(p);
    }

    void LoadTraceList()
    {
        // The chosen record is kept by its id across reloads. The "(none)" item has a null tag and
        // is the fallback when that id is gone.
        var sel = SelectedTraceId;
        var items = new List<ComboBoxItem> { new() { Content = "(none)", Tag = null } };
        items.AddRange(AppServices.Db.ListTraceRecords(true).Select(t => new ComboBoxItem { Content = t.ToString(), Tag = t.Id }));
        _trace.ItemsSource = items;
        _trace.SelectedItem = items.FirstOrDefault(i => i.Tag is long l && l == sel) ?? items[0];
    }

    void Select(Product p)
    {
        // A new product starts clean: no reduction, manual weight, price override, approver, sent
        // unit price or batch text. Clearing the batch box also triggers a Recalc through its
        // TextChanged handler.
        _product = new WeighProduct(p);
        _reduction = null;

        // a product linked to a trace record picks that record; otherwise the current one stays
        string? tr;
        // Only the first space-separated token of the trace_id extra is read. For example, "12
        // Lamb" gives 12, and a missing key gives "" and no link.
        var traceId = WeighProduct.FieldNumber(_product.Product.Extra.TryGetValue("trace_id", out tr) ? (tr ?? "").Split(' ')[0] : "");
        var linked = _trace.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag is long l && traceId != null && l == (long)traceId.Value);
        // With no linked record, the current selection stays if it is a real record; otherwise the
        // first item, "(none)", is taken.
        _trace.SelectedItem = linked
                              ?? (_trace.SelectedItem is ComboBoxItem { Tag: long } ? _trace.SelectedItem
                              : _trace.Items.OfType<ComboBoxItem>().FirstOrDefault());

        _manualG = null;
        _overridePpk = null;
        _overrideBy = null;
        _sentUnitPrice = null;
        _batch.Text = "";

        // The product's own design is used when it exists in the list, otherwise the station
        // default. If neither is listed, the current choice stays.
        var tpl = _product.Template;
        if (!string.IsNullOrWhiteSpace(tpl) && _template.Items.Contains(tpl)) _template.SelectedItem = tpl;
        else if (_template.Items.Contains(_station.DefaultTemplate)) _template.SelectedItem = _station.DefaultTemplate;

        // The product's container tare is sent to the scale only when it is positive.
        if (_product.TareG is decimal ptare && ptare > 0) ProServices.Scale.PresetTare(ptare);

        BuildTiles();
        _lastPreviewKey = null;
        Recalc();
        // Not awaited. The screen carries on while the scale answers, and SendUnitPrice reports a
        // refusal itself with a toast.
        _ = SendUnitPrice();
        Focus();
    }

    /// <summary>Send the price per kg of a random-weight product to a scale that prices the
    /// net weight itself, and remember what was sent so the scale's own figures can be
    /// checked before printing.</summary>
    async Task SendUnitPrice()
    {
        // Runs only for random-weight products on a scale that computes the price itself. The
        // one-pack override is preferred over the product's own price per kg.
        if (_product == null || !ProServices.Scale.Settings.ScaleComputesPrice
            || _product.SaleType != SaleType.Weighed) return;
        var ppk = _overridePpk ?? _product.PricePerKg;
        if (ppk == null) return;
        var (ok, why) = await ProServices.Scale.SetUnitPriceAsync(ppk.Value);
        // Remembered only on success, so PrintPack's mismatch check is skipped after a refusal.
        _sentUnitPrice = ok ? ppk : null;
        if (!ok) MainWindow.Toast(why ?? "The scale did not take the unit price");
    }

    /// <summary>
    /// Dispatcher.BeginInvoke queues the toast on the UI thread, whichever thread raised the scale
    /// event.
    /// </summary>
    void OnNotice(string msg) =>
        Dispatcher.BeginInvoke(() => MainWindow.Toast(msg));

    void OnStatus(ScaleStatus s)
    {
        // The order matters. _status must be stored before ShowScale and Recalc read it, and
        // TryAutoPrint relies on the _result that Recalc has just set.
        Dispatcher.BeginInvoke(() =>
        {
            _status = s;
            ShowScale();
            Recalc();
            TryAutoPrint();
        }, DispatcherPriority.Background);
    }

    void ShowScale()
    {
        var s = _status;
        _scaleName.Text = ProServices.Scale.Description;
        var net = _manualG ?? s.NetG;
        // Kilograms are used once the net weight reaches 1000 g or the scale's capacity exceeds
        // 3000 g. For example, 452 on a 3000 g scale shows "452" g, and 1234 shows "1.234" kg.
        var big = Math.Abs(net) >= 1000 || ProServices.Scale.Settings.MaxWeightG > 3000;
        // A manual weight is shown even with no scale connected. Overload takes precedence over
        // any number.
        _weight.Text = !s.Connected && _manualG == null ? "-.---"
            : s.Overload ? "OVER"
            : big ? (net / 1000m).ToString("0.000", CultureInfo.InvariantCulture)
            : net.ToString("0", CultureInfo.InvariantCulture);
        _unit.Text = big ? "kg" : "g";
        // Three colours: one for a usable reading or a manual weight, another for overload or no
        // connection, and white otherwise.
        var live = s.Weighable || _manualG != null;
        _weight.Foreground = live ? new SolidColorBrush(Color.FromRgb(0x7C, 0xFC, 0x8C))
            : s.Overload || !s.Connected ? new SolidColorBrush(Color.FromRgb(0xFF, 0x6E, 0x5A))
            : Brushes.White;

        _chips.Children.Clear();
        // A manual weight or a missing scale shows a single chip. Otherwise the chips describe the
        // live status, and UNDER ZERO suppresses UNDER MIN.
        if (_manualG != null) Chip("MANUAL", "#C62828");
        else if (!s.Connected) Chip("NO SCALE", "#C62828");
        else
        {
            Chip(s.Stable ? "STABLE" : "MOVING", s.Stable ? "#2E7D32" : "#6D6D6D");
            if (s.AtZero) Chip("ZERO", "#1565C0");
            if (s.Net) Chip("NET", "#EF6C00");
            if (s.Overload) Chip("OVERLOAD", "#C62828");
            if (s.Underload) Chip("UNDER ZERO", "#C62828");
            else if (s.UnderMin && !s.AtZero && s.NetG > 0) Chip("UNDER MIN", "#8D6E00");
            // Armed is read as the pan having gone back to zero since the last label, as
            // PrintPack's prompt says. Until then the packer is told to take the item off.
            if (!s.Armed) Chip("TAKE OFF", "#6A1B9A");
        }
        // The suffix says whether the tare is held by this program or by the scale itself. No text
        // is shown when the tare is zero.
        _tareText.Text = s.TareG != 0 ? "Tare " + PackCalculator.FormatWeight(s.TareG) + (ProServices.Scale.UsesSoftwareTare || ProServices.Scale.SoftTareG != 0 ? " (set in SelnoVex)" : " (in the scale)") : "";
        // the scale's own message, or the minimum weight while the load is under it
        _scaleMsg.Text = s.Error ?? s.Message ?? (s.UnderMin && s.NetG > 0 && !s.AtZero ? "Minimum weight is " + PackCalculator.FormatWeight(ProServices.Scale.Settings.MinWeightG) : "");
    }

    void Chip(string text, string colour)
    {
        // The colour string is parsed by ColorConverter, so callers pass hex forms that it
        // accepts.
        _chips.Children.Add(new Border
        {
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colour)),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(6, 0, 0, 0),
            Child = new TextBlock { Text = text, Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 13 },
        });
    }

    void ShowPresetTares(Button anchor)
    {
        // Each parsed (name, grams) pair becomes a menu item that presets that tare on the scale
        // and refocuses the view.
        var menu = new ContextMenu { PlacementTarget = anchor, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
        foreach (var t in StationSettings.ParseTares(_station.PresetTares))
        {
            var (name, g) = t;
            var mi = new MenuItem { Header = $"{name} — {g:0.#} g", FontSize = 16, Padding = new Thickness(8, 6, 8, 6) };
            mi.Click += (_, _) => { ProServices.Scale.PresetTare(g); Focus(); };
            menu.Items.Add(mi);
        }
        // An empty preset list still opens a menu, with a single disabled hint item.
        if (menu.Items.Count == 0)
        {
            menu.Items.Add(new MenuItem { Header = "No preset tares — add them in Settings → Packing station", IsEnabled = false });
        }
        menu.IsOpen = true;
    }

    void SetStationPrice(bool on)
    {
        // The early return also stops the revert below from re-entering through the Checked
        // handlers.
        if (_station.PriceOn == on) return;
        // Non-admins need a PIN, and a null from ConfirmAdmin is taken as refusal. The radio
        // buttons are then put back to the station's value.
        if (!AppServices.IsAdmin && ProServices.ConfirmAdmin(Window.GetWindow(this), "Changing price on / off needs a manager's PIN.") == null)
        {
            _priceOn.IsChecked = _station.PriceOn;
            _priceOff.IsChecked = !_station.PriceOn;
            return;
        }
        // Written to ProServices.Station before the audit line, and the tiles are rebuilt because
        // their price text can depend on this mode.
        var s = ProServices.Station;
        s.PriceOn = on;
        ProServices.Station = s;
        _station = s;
        AppServices.Db.AddAudit(AppServices.UserName, "Price mode", on ? "Price on labels" : "Weight only (price off)");
        _lastPreviewKey = null;
        BuildTiles();
        Recalc();
    }

    void SaveAuto(bool on)
    {
        // Read, change and write back through ProServices.Station, then keep the same settings
        // object here.
        var s = ProServices.Station;
        s.AutoPrint = on;
        ProServices.Station = s;
        _station = s;
    }

    // ---- maths --------------------------------------------------------------

    decimal CurrentNetG => _manualG ?? _status.NetG;

    /// <summary>The current pack, before it is printed.</summary>
    void Recalc()
    {
        // With no product, the panel shows prompts and the print button stays disabled; nothing is
        // calculated.
        if (_product == null)
        {
            _prodName.Text = _products.Count == 0 ? "No products yet" : "Choose a product";
            _prodMode.Text = "Tap a product on the left, or scan / type its PLU.";
            _ppk.Text = ""; _total.Text = "";
            _checkBox.Visibility = Visibility.Collapsed;
            _print.IsEnabled = false;
            _priceSource.Text = "";
            return;
        }
        var w = _product;
        var p = w.Product;
        _prodName.Text = p.Name;
        // For example, "Random weight · PLU 123 · use by +3 days". The date part appears only when
        // the product has a shelf life.
        _prodMode.Text = ModeText(w) + (string.IsNullOrEmpty(w.Plu) ? "" : " · PLU " + w.Plu)
                         + (w.ShelfLifeDays is int d ? (w.DateKind == DateKind.BestBefore ? " · best before" : " · use by") + " +" + d + " days" : "");

        // A not-weighed product is priced with a weight of 0 whatever is on the pan.
        var weightForPack = w.SaleType == SaleType.Each ? 0 : CurrentNetG;
        var s = _status;

        // Uses the number the next print would take, without taking it, so the preview shows a
        // realistic pack number.
        var r = Compute(NextPackNoPeek());
        _result = r;

        // The badge shows only for a discounted result and names whether the reduction was manual
        // or an offer, with the pre-reduction total.
        _offerBadge.Visibility = r.Discounted ? Visibility.Visible : Visibility.Collapsed;
        _offerText.Text = r.Discounted
            ? (r.Reduction.Manual ? "REDUCED" : "OFFER") + ": " + r.Reduction.Text + " · " + r.Reduction.Describe(FieldContext.DefaultCurrency)
              + " · was " + FieldContext.DefaultCurrency + r.OriginalTotal?.ToString("0.00")
            : "";

        var cur = FieldContext.DefaultCurrency;
        // Count products show pieces times the product's Price field. Fixed products show the
        // nominal against the net weight. Other types leave the line empty.
        _ppk.Text = w.SaleType switch
        {
            SaleType.Weighed => (r.PricePerKg is decimal k ? cur + k.ToString("0.00", Uk) + " per kg" + (_overridePpk != null ? "  (changed for this pack)" : "") : "No price per kg"),
            SaleType.Count => r.Pieces is int pc ? $"{pc} pieces × {cur}{WeighProduct.FieldNumber(p.Price)?.ToString("0.00", Uk)}" : "",
            SaleType.FixedWeight => r.NominalG is decimal ng ? "Pack " + PackCalculator.FormatWeight(ng) + " · net " + PackCalculator.FormatWeight(weightForPack) : "",
            _ => "",
        };
        _total.Text = r.Total == null ? "" : cur + r.Total.Value.ToString("0.00", Uk);
        // When the price is not printed the total is still shown, only dimmed.
        _total.Opacity = r.ShowPrice ? 1 : 0.35;
        // PriceSource decides the wording. A PC-priced pack on a scale that does not compute price
        // gets a pointer to the scale settings.
        _priceSource.Text = !r.ShowPrice ? "Price not printed"
            : r.PriceSource == PriceSource.Scale ? "Priced by the scale"
            : r.PriceSource == PriceSource.Computer ? (ProServices.Scale.Settings.ScaleComputesPrice ? "Priced by this PC" : "Priced by this PC (see Settings → Scales about trade use)")
            : "";

        // a fixed-weight pack is checked against its nominal weight
        if (w.SaleType == SaleType.FixedWeight && r.NominalG is decimal nominal && weightForPack > 0)
        {
            _checkBox.Visibility = Visibility.Visible;
            _checkBox.Background = new SolidColorBrush(
                r.Check == CheckResult.Ok ? (Color)ColorConverter.ConvertFromString("#2E7D32")
                : r.Check == CheckResult.Under ? (Color)ColorConverter.ConvertFromString("#8D6E00")
                : r.Check == CheckResult.Inadequate ? (Color)ColorConverter.ConvertFromString("#E65100")
                : (Color)ColorConverter.ConvertFromString("#C62828"));
            _checkText.Text = r.CheckMessage ?? $"OK — {PackCalculator.FormatWeight(weightForPack)} (+{weightForPack - nominal:0.#} g over {PackCalculator.FormatWeight(nominal)})";

            // the bar runs from the inadequate limit to the product's maximum,
            // or to nominal plus three times the tolerable negative error
            var below = PackRules.InadequateBelowG(nominal);
            var max = w.MaxG ?? nominal + 3 * PackRules.TneG(nominal);
            // For example, with below at 200 g and max at 300 g, a 250 g pack sets the bar to 50,
            // and anything outside that range clamps to 0 or 100. Math.Max keeps the divisor at
            // least 1 when max does not exceed below.
            _checkBar.Value = (double)Math.Clamp((weightForPack - below) / Math.Max(1m, max - below) * 100m, 0, 100);

            // this batch so far: the packer watches these as the shift goes on
            var key = $"{r.Batch}|{p.Id}|{_sessionPacks}";
            // Queried only when the key changes; see _statsKey.
            if (key != _statsKey) { _stats = AppServices.Db.BatchStats(r.Batch, p.Id); _statsKey = key; }
            var (n, grams, below2) = _stats;
            // For example, "Batch A1: 5 packs · average 248.0 g — BELOW NOMINAL, pack heavier · 2
            // under nominal" when the average falls under the nominal.
            _batchStats.Text = n == 0
                ? $"Batch {r.Batch}: first pack"
                : $"Batch {r.Batch}: {n} packs · average {grams:0.0} g{(grams < nominal ? " — BELOW NOMINAL, pack heavier" : "")} · {below2} under nominal";
        }
        else if (!r.Allowed && r.CheckMessage != null)
        {
            // a pack that may not be printed still shows why
            _checkBox.Visibility = Visibility.Visible;
            _checkBox.Background = new SolidColorBrush(Color.FromRgb(0xC6, 0x28, 0x28));
            _checkText.Text = r.CheckMessage;
            _checkBar.Visibility = Visibility.Collapsed;
            _batchStats.Text = "";
        }
        else _checkBox.Visibility = Visibility.Collapsed;
        // The not-allowed branch collapses the bar, so it is shown again here whenever the box is
        // visible for a fixed-weight pack.
        if (_checkBox.Visibility == Visibility.Visible && w.SaleType == SaleType.FixedWeight) _checkBar.Visibility = Visibility.Visible;

        // A weighed pack needs a usable reading above zero or a manual weight. A not-weighed
        // product can always print.
        var canWeigh = w.SaleType == SaleType.Each || _manualG != null || (s.Weighable && weightForPack > 0);
        _print.IsEnabled = !_printing && r.Allowed && canWeigh;
        // The caption explains why printing is blocked, checking the printing state, then the
        // weight, then the calculator's verdict.
        _print.Content = PrintContent(_printing ? "PRINTING…"
            : !canWeigh ? (s.Connected ? (s.Stable ? "PUT ITEM ON SCALE" : "WAIT — MOVING") : "NO SCALE")
            : !r.Allowed ? "CANNOT PRINT"
            : Qty > 1 ? $"PRINT × {Qty}" : "PRINT");
        // The barcode error replaces the scale message until the next ShowScale writes it again.
        if (r.BarcodeError != null) _scaleMsg.Text = "Barcode: " + r.BarcodeError;
        // Rendering is throttled through the timer rather than done on every scale update.
        SchedulePreview();
    }

    /// <summary>Work out a pack from the current weight, without printing.</summary>
    PackResult Compute(long packNo)
    {
        // Shared by Recalc, with a peeked number, and PrintPack, with the real one, so both work
        // from the same inputs. The operator id is 0 when no user is signed in.
        var w = _product!;
        var s = _status;
        var weightForPack = w.SaleType == SaleType.Each ? 0 : CurrentNetG;
        // The scale's own unit and total prices are used only for random-weight packs on a scale
        // that prices them, and never with a manual weight.
        var useScaleFigures = ProServices.Scale.Settings.ScaleComputesPrice && _manualG == null
            && w.SaleType == SaleType.Weighed;
        return PackCalculator.Calculate(
            w, weightForPack, s.TareG, _station, DateTime.Now,
            string.IsNullOrWhiteSpace(_batch.Text) ? null : _batch.Text.Trim(),
            useScaleFigures ? s.ScaleUnitPrice : null,
            useScaleFigures ? s.ScaleTotalPrice : null,
            _overridePpk,
            _reduction,
            packNo,
            (int)(AppServices.CurrentUser?.Id ?? 0));
    }

    /// <summary>
    /// Null for the "(none)" item, whose tag is null.
    /// </summary>
    long? SelectedTraceId => (_trace.SelectedItem as ComboBoxItem)?.Tag as long?;

    Dictionary<string, string> RowFor(PackResult r, long packNo)
    {
        // Trace record fields are written after the calculator's row, so a trace field with the
        // same key replaces the calculated value.
        var row = PackCalculator.LabelRow(_product!.Product, r, packNo, AppServices.UserName, FieldContext.DefaultCurrency, _station.StationName);
        foreach (var kv in AppServices.Db.TraceFields(SelectedTraceId)) row[kv.Key] = kv.Value;
        return row;
    }

    // ---- reductions ----------------------------------------------------------

    /// <summary>The packer's own quick reductions: the percentage presets from the station
    /// settings, a free-entry button for a reduced price, and Full price.</summary>
    void BuildReduceRow()
    {
        // Rebuilt from the station's percentage presets on each Refresh.
        _reduceRow.Children.Clear();
        _reduceRow.Children.Add(new TextBlock { Text = "Reduce: ", VerticalAlignment = VerticalAlignment.Center, Foreground = B("Muted") });
        foreach (var pct in _station.ParseReductionPresets())
        {
            var pc = pct;
            var b = new Button { Content = $"{pc:0.#}% off", Margin = new Thickness(0, 0, 6, 6), MinWidth = 70 };
            // Each preset creates a percentage reduction flagged as manual, which Recalc's badge
            // shows as REDUCED.
            b.Click += (_, _) => SetReduction(new Reduction(ReductionKind.PercentOff, pc, "Reduced to clear", true));
            _reduceRow.Children.Add(b);
        }
        var customPct = new Button { Content = "New price…", Margin = new Thickness(0, 0, 6, 6) };
        customPct.Click += (_, _) =>
        {
            if (_product == null) { MainWindow.Toast("Choose a product first"); return; }
            // Random-weight products get a new price per kg; every other sale type gets a new
            // price for the whole pack.
            var kind = _product.SaleType == SaleType.Weighed ? ReductionKind.NewPricePerKg : ReductionKind.NewPrice;
            var unit = kind == ReductionKind.NewPricePerKg ? "per kg" : "for the pack";
            var text = InputDialog.Ask(Window.GetWindow(this), "Reduced price", $"New price {unit} (e.g. {(kind == ReductionKind.NewPricePerKg ? "7.50" : "1.99")})", "");
            if (text == null) return;
            // Negative values are refused, but 0 is accepted as a price.
            if (WeighProduct.FieldNumber(text) is not decimal v || v < 0) { MainWindow.Toast("Enter a price"); return; }
            SetReduction(new Reduction(kind, v, "Reduced to clear", true));
        };
        _reduceRow.Children.Add(customPct);
        var full = new Button { Content = "Full price", Margin = new Thickness(0, 0, 6, 6), ToolTip = "Stop reducing" };
        // Clears the reduction without a PIN or an audit line and puts the product's usual design
        // back.
        full.Click += (_, _) => { _reduction = null; ApplyReducedTemplate(false); _lastPreviewKey = null; Recalc(); };
        _reduceRow.Children.Add(full);
    }

    /// <summary>Mark the next pack down. A manager's PIN is wanted when the station asks for
    /// one, and the reduction is written to the audit.</summary>
    void SetReduction(Reduction r)
    {
        if (_product == null) { MainWindow.Toast("Choose a product first"); return; }
        // A PIN is asked only when the station requires one and the user is not an admin.
        if (_station.ReductionNeedsPin && !AppServices.IsAdmin
            && ProServices.ConfirmAdmin(Window.GetWindow(this), "Reducing prices needs a manager's PIN.") == null)
            return;
        // The reduction is stored and audited before the design switch and Recalc, so the preview
        // is drawn with it.
        _reduction = r;
        AppServices.Db.AddAudit(AppServices.UserName, "Reduction",
            $"{_product.Product.Name}: {r.Text} ({r.Describe(FieldContext.DefaultCurrency)})");
        ApplyReducedTemplate(true);
        _lastPreviewKey = null;
        Recalc();
        MainWindow.Toast(_product.Product.Name + ": " + r.Describe(FieldContext.DefaultCurrency) + " until you press Full price or choose another product");
    }

    void ApplyReducedTemplate(bool on)
    {
        // Switching on uses the station's reduced design only if it is set and listed. Switching
        // off returns to the product's design, or the station default when the product has none.
        if (on && !string.IsNullOrWhiteSpace(_station.ReducedTemplate) && _template.Items.Contains(_station.ReducedTemplate))
            _template.SelectedItem = _station.ReducedTemplate;
        else if (!on && _product != null)
        {
            var tpl = string.IsNullOrWhiteSpace(_product.Template) ? _station.DefaultTemplate : _product.Template;
            if (_template.Items.Contains(tpl)) _template.SelectedItem = tpl;
        }
    }

    // ---- add-up total --------------------------------------------------------

    void ShowAddUp()
    {
        // For example, "  3 packs · 1.234 kg · £12.50" while gathering, or "  Off" when inactive
        // with nothing gathered.
        var cur = FieldContext.DefaultCurrency;
        _addUpText.Text = _addUp.Active || _addUp.Count > 0
            ? $"  {_addUp.Count} pack{(_addUp.Count == 1 ? "" : "s")} · {PackCalculator.FormatWeight(_addUp.NetG)} · {cur}{_addUp.Value.ToString("0.00", Uk)}"
            : "  Off";
        _addUpPrint.IsEnabled = _addUp.Count > 0;
        // Cancel stays enabled while the toggle is on even with no packs, so it can also switch
        // add-up off.
        _addUpCancel.IsEnabled = _addUp.Count > 0 || _addUp.Active;
    }

    /// <summary>Print the add-up total, one label for the lot, and clear the running pack
    /// list.</summary>
    async Task PrintTotal()
    {
        // Nothing is printed for an empty total.
        if (_addUp.Count == 0) return;
        var tplName = string.IsNullOrWhiteSpace(_station.TotalTemplate) ? null : _station.TotalTemplate;
        long? tid = tplName != null ? AppServices.Db.FindTemplateByName(tplName) : null;
        // tid is null both when no total design is set and when the named one is missing, and both
        // cases show the same message.
        if (tid == null)
        {
            MessageBox.Show(Window.GetWindow(this), "The total label \"" + tplName + "\" was not found. Choose one in Settings → Packing station.", "Add up");
            return;
        }

        long? pid = _station.PrinterId;
        // The station's printer is used when its id is still listed, otherwise the application
        // default.
        var printer = (pid != null ? AppServices.Db.ListPrinters().FirstOrDefault(x => x.Id == pid) : null)
                      ?? AppServices.DefaultPrinter();
        if (printer == null)
        {
            MainWindow.Toast("No label printer is set up");
            return;
        }
        // Readiness is checked before a pack number is taken, so a refused check does not use up a
        // number.
        if (!await PrinterStatusService.EnsureReadyAsync(Window.GetWindow(this), printer)) return;

        try
        {
            var packNo = AppServices.Db.NextPackNo();  // the lot's own reference for its traceability
            // The barcode is shown from the row so staff can check it against the label; when it
            // could not be made, the out parameter's error is shown instead.
            var row = _addUp.LabelRow(_station, FieldContext.DefaultCurrency, AppServices.UserName, packNo, DateTime.Now, out var barcodeError);
            if (barcodeError == null) MainWindow.Toast("Total barcode: " + row["scale_barcode"]);
            else MessageBox.Show(Window.GetWindow(this), "The total barcode could not be made: " + barcodeError, "Add up", MessageBoxButton.OK, MessageBoxImage.Warning);
            await PrintService.PrintAsync(new PrintJob
            {
                Design = AppServices.Db.LoadTemplate(tid.Value),
                TemplateId = tid,
                Rows = new List<IReadOnlyDictionary<string, string>> { row },
                Quantities = new List<int> { 1 },
                CounterStart = packNo,
                Counter = CounterSettings.Simple,
            }, printer, new List<string>(), null, default, false);

            // Both keys are read straight from the row built by AddUpTotal.LabelRow; if one were
            // absent the indexer throws into the catch below, by which point the label has already
            // been sent to the printer.
            var id = AppServices.Db.AddTotal(_addUp, _station.StationName, AppServices.UserName,
                row["scale_barcode"], System.Text.Json.JsonSerializer.Serialize(row));
            AppServices.Db.AddAudit(AppServices.UserName, "Add-up total", $"Total {id}: {_addUp.Count} packs, {PackCalculator.FormatWeight(_addUp.NetG)}, {row["total_value"]}");
            MainWindow.Toast($"Printed total: {_addUp.Count} packs · {row["total_value"]}");
            // Only the gathered packs are cleared; the toggle stays as it was, so a new total can
            // start at once.
            _addUp.Clear();
            ShowAddUp();
            LoadRecent();
        }
        catch (Exception ex)
        {
            MessageBox.Show(Window.GetWindow(this), "Could not print the total: " + ex.Message, "Add up");
        }
    }

    void UpdatePreview()
    {
        // Nothing is shown before a product is selected and calculated.
        if (_product == null || _result == null)
        {
            _preview.Source = null;
            return;
        }
        var tpl = _template.SelectedItem as string;
        // The key covers every input that changes the picture, so repeated scale updates with the
        // same figures skip rendering.
        var key = $"{tpl}|{_product.Product.Id}|{_result.NetG}|{_result.Total}|{_result.ShowPrice}|{_result.Batch}|{SelectedTraceId}|{_result.Reduction}";
        if (key == _lastPreviewKey) return;
        _lastPreviewKey = key;
        try
        {
            // The design document is reloaded only when the chosen design name changes.
            if (_cachedName != tpl || _cachedDoc == null)
            {
                _cachedDoc = CurrentTemplate().tpl;
                _cachedName = tpl;
            }
            if (_cachedDoc == null) { _preview.Source = null; return; }
            // The row uses the peeked number, matching the pack number Recalc calculated with.
            var row = RowFor(_result, NextPackNoPeek());
            // Rendering errors are only logged; the previous picture stays on screen.
            _preview.Source = Rasterizer.ToBitmapSource(Rasterizer.Render(_cachedDoc, row, 1, 203));
        }
        catch (Exception ex) { App.Log("Weigh preview: " + ex.Message); }
    }

    LabelDocument? _cachedDoc;
    string? _cachedName;

    /// <summary>The label design chosen in the list.</summary>
    (LabelDocument? tpl, long? id) CurrentTemplate()
    {
        // Loads a fresh document on each call, by name then id. An unselected or missing design
        // gives a pair of nulls.
        var name = _template.SelectedItem as string;
        if (string.IsNullOrEmpty(name)) return (null, null);
        var id = AppServices.Db.FindTemplateByName(name);
        return id != null ? (AppServices.Db.LoadTemplate(id.Value), id.Value) : (null, null);
    }

    /// <summary>The number the next print will use, without taking it.</summary>
    static long NextPackNoPeek()
    {
        // The stored counter plus one. For example, "41" gives 42, while a missing or unparsable
        // setting gives 1.
        return long.TryParse(AppServices.Db.GetSetting("pack_no", "0"), out var n) ? n + 1 : 1;
    }

    void OnKey(object sender, KeyEventArgs e)
    {
        // typing into a box stays with the box
        if (e.OriginalSource is TextBox && e.Key is not (Key.F1 or Key.F2 or Key.F3 or Key.F12)) return;
        // The pedal key is a key name from the station settings, matched ignoring case, for
        // example "F12". It prints even when a text box has focus, because F12 is let through the
        // text-box check above.
        var pedal = _station.PedalKey;
        if (!string.IsNullOrEmpty(pedal) && Enum.TryParse<Key>(pedal, true, out var pk) && e.Key == pk)
        {
            _ = PrintPack(false);
            e.Handled = true;
            return;
        }
        // F1 to F3 also work inside text boxes, because the earlier check lets them through.
        switch (e.Key)
        {
            case Key.F1: ProServices.Scale.Zero(); e.Handled = true; break;
            case Key.F2: ProServices.Scale.Tare(); e.Handled = true; break;
            case Key.F3: ProServices.Scale.ClearTare(); e.Handled = true; break;
            default:
                // Letters and digits typed while focus is elsewhere move focus to the search box.
                if (!((e.OriginalSource as TextBox) != null) && (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key >= Key.A && e.Key <= Key.Z))
                    _search.Focus();
                break;
        }
    }

    // ---- printing -----------------------------------------------------------

    void SchedulePreview()
    {
        // The timer is only started when idle, so a burst of Recalc calls produces one render 350
        // ms after the first of them.
        if (!_previewTimer.IsEnabled) _previewTimer.Start();
    }

    void TryAutoPrint()
    {
        // Auto print is skipped while printing, with no product or result, with a manual weight,
        // and for products that are not weighed.
        if (!_station.AutoPrint || _printing || _product == null || _manualG != null || _result == null) return;
        if (_product.SaleType == SaleType.Each) return;
        var s = _status;
        // Armed is required here, so after a label the pan must return to zero before the next
        // auto print, and the not-zero question in PrintPack never comes up for auto prints.
        if (s.Weighable && s.Armed && _result.Allowed && s.NetG > 0) _ = PrintPack(true);
    }

    /// <summary>
    /// Prices are formatted with en-GB so the decimal point stays a dot whatever the machine's
    /// culture.
    /// </summary>
    static readonly System.Globalization.CultureInfo Uk = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
    /// <summary>
    /// Flow: recalculate, check the weight and the zero return, confirm the scale's unit price,
    /// resolve design and printer, check the printer, then take the real pack number, recompute,
    /// print, store and audit. The auto flag skips the not-zero question and turns auto print off
    /// after a failure.
    /// </summary>
    async Task PrintPack(bool auto)
    {
        if (_printing || _product == null) return;
        // Recalculated first so the checks below use the current weight and status, not the last
        // scale event's result.
        Recalc();
        var r = _result;
        if (r == null || !r.Allowed)
        {
            MainWindow.Toast(r?.CheckMessage ?? "Choose a product");
            return;
        }
        var weighed = _product.SaleType != SaleType.Each;
        // A weighed product needs a usable reading unless a manual weight was entered.
        if (weighed && _manualG == null && !_status.Weighable)
        {
            MainWindow.Toast(_status.Connected ? "Wait for a stable weight" : "The scale is not connected");
            return;
        }
        // A manual press while the scale is not armed asks before printing another label for what
        // may be the same pack.
        if (weighed && _manualG == null && !_status.Armed && !auto
            && MessageBox.Show(Window.GetWindow(this), "The pan has not gone back to zero since the last label. Print another label for the same pack?",
                "Weigh & Pack", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        // a scale that prices the pack must still hold this product's unit price
        if (r.PriceSource == PriceSource.Scale && _sentUnitPrice != null && _status.ScaleUnitPrice != null
            && _status.ScaleUnitPrice != _sentUnitPrice)
        {
            // The print is abandoned after resending; the packer presses again once the scale
            // holds the right price.
            MainWindow.Toast("The scale's unit price does not match this product — sending it again");
            await SendUnitPrice();
            return;
        }

        // Loaded fresh here, so a design edited elsewhere is picked up for printing even if the
        // preview still shows the cached one.
        var (tpl, tid) = CurrentTemplate();
        if (tpl == null) { MainWindow.Toast("Choose a label design"); return; }

        long? pid = _station.PrinterId;
        // Same printer choice as PrintTotal and Reprint: the station's printer by id, else the
        // default.
        var printer = (pid != null ? AppServices.Db.ListPrinters().FirstOrDefault(x => x.Id == pid) : null)
                      ?? AppServices.DefaultPrinter();
        if (printer == null)
        {
            MessageBox.Show(Window.GetWindow(this), "No label printer is set up. Add one in Settings → Printers.", "Weigh & Pack");
            return;
        }

        // With add-up on and item labels off, no label is printed for the pack, so the
        // printer is not checked.
        _printing = true;
        // _printing is set before the await, so the pedal, auto print and the button cannot start
        // a second print during the printer check.
        try
        {
            // Asked before the counter is taken, so a cancelled print leaves the number for the
            // next pack.
            if (!(_addUp.Active && !_station.AddUpItemLabels)
                && !await PrinterStatusService.EnsureReadyAsync(Window.GetWindow(this), printer))
            { _printing = false; Recalc(); return; }
        }
        catch { }   // a transient printer-state check must not stop the pack being weighed
        // With _printing set, this redraws the button as PRINTING… and keeps it disabled until the
        // finally block.
        Recalc();

        try
        {
            // The counter is taken only now, after every check that can cancel the print.
            var packNo = AppServices.Db.NextPackNo();
            r = Compute(packNo);                 // re-work it with the real counter, so traceability is right
            var row = RowFor(r, packNo);
            // No item label is printed only when add-up is active and the station turns item
            // labels off.
            var printItem = !_addUp.Active || _station.AddUpItemLabels;

            var job = new PrintJob
            {
                Design = tpl,
                TemplateId = tid,
                Rows = new List<IReadOnlyDictionary<string, string>> { row },
                Quantities = new List<int> { Qty },
                CounterStart = packNo,
                Counter = CounterSettings.Simple,
            };
            var warnings = new List<string>();
            if (printItem)
                await PrintService.PrintAsync(job, printer, warnings);

            // The stored record holds the exact label row as JSON, which Reprint uses to print the
            // same label again.
            var rec = new PackRecord
            {
                Time = r.Packed,
                Station = _station.StationName,
                Operator = AppServices.UserName,
                ProductId = _product.Product.Id,
                ProductName = _product.Product.Name,
                Plu = _product.Plu,
                SaleType = r.SaleType.ToString(),
                NetG = r.NetG,
                TareG = r.TareG,
                PricePerKg = r.PricePerKg,
                Total = r.Total,
                PriceShown = r.ShowPrice,
                PriceSource = r.PriceSource == PriceSource.Scale ? "scale" : r.PriceSource == PriceSource.Computer ? "computer" : "",
                NominalG = r.NominalG,
                Check = r.SaleType == SaleType.FixedWeight ? r.Check.ToString() : "",
                Pieces = r.Pieces,
                Batch = r.Batch,
                DateMark = r.DateMark?.ToString("yyyy-MM-dd") ?? "",
                Barcode = r.Barcode,
                PackNo = packNo,
                Labels = Qty,
                TemplateName = tpl.Name,
                PrinterName = printer.Name,
                ManualWeight = _manualG != null,
                RowJson = System.Text.Json.JsonSerializer.Serialize(row),
                OriginalTotal = r.Discounted ? r.OriginalTotal : null,
                Reduction = r.Discounted ? r.Reduction.Text + " (" + r.Reduction.Describe(FieldContext.DefaultCurrency) + ")" : "",
                TraceRef = row.TryGetValue("trace_ref", out var trace) ? trace : "",
            };
            if (!printItem)  // the record still counts, but no label was printed for it
                rec.Labels = 0;
            // Stored before it joins the add-up total, so the total refers to packs that exist in
            // the log.
            AppServices.Db.AddPack(rec);
            _addUp.Add(rec);
            ShowAddUp();
            // With no recorded approver, the manual-weight audit line falls back to the operator's
            // name.
            if (_manualG != null) AppServices.Db.AddAudit(AppServices.UserName, "Manual weight", $"Pack {packNo:000000} {rec.ProductName} {rec.NetText} (approved by {_overrideBy ?? AppServices.UserName})");
            if (_overridePpk != null) AppServices.Db.AddAudit(AppServices.UserName, "Price override", $"Pack {packNo:000000} {rec.ProductName} at {_overridePpk:0.00}/kg (approved by {_overrideBy})");
            // Session totals count every stored pack, including packs that went into an add-up
            // total without a label.
            _sessionPacks++;
            _sessionG += r.NetG;
            _sessionValue += r.Total ?? 0;
            // Only weighed products disarm the scale, which is what blocks auto print until the
            // pan goes back to zero.
            if (weighed) ProServices.Scale.Disarm();
            // a manual weight is per pack
            _manualG = null;
            // The price override lasts for one pack, like the manual weight. _overrideBy is not
            // cleared and is replaced at the next approval.
            _overridePpk = null;
            LoadRecent();
            // Pack numbers are padded to six digits, so 123 shows as "000123". The price is added
            // only when it was printed.
            MainWindow.Toast($"Printed pack {packNo:000000} · {PackCalculator.FormatWeight(r.NetG)}" + (r.ShowPrice && r.Total != null ? $" · {FieldContext.DefaultCurrency}{r.Total.Value.ToString("0.00", Uk)}" : ""));
            if (warnings.Count > 0) App.Log("Weigh print warnings: " + string.Join("; ", warnings));
        }
        catch (Exception ex)
        {
            MessageBox.Show(Window.GetWindow(this), "Could not print: " + ex.Message, "Weigh & Pack", MessageBoxButton.OK, MessageBoxImage.Warning);
            // Auto print is switched off after a failure so the next stable reading does not retry
            // the failing print.
            if (auto) _auto.IsChecked = false;
        }
        finally
        {
            // Always runs, so the guard is released and the button returns to normal after
            // success, failure or an early return from the try.
            _printing = false;
            Recalc();
            Focus();
        }
    }

    // ---- recent / reprint / void -------------------------------------------

    void LoadRecent()
    {
        // Shows the 20 latest packs in fixed-width columns, for example "000123 14:05 Pork loin
        // steaks      452 g    4.52". Voided packs are marked VOID and dimmed.
        var rows = AppServices.Db.RecentPacks(20);
        _recent.ItemsSource = rows.Select(p => new ListBoxItem
        {
            Tag = p,
            Content = $"{p.PackNo:000000} {p.Time:HH:mm} {Trim(p.ProductName, 18),-18} {p.NetText,9} {p.Total?.ToString("0.00", Uk),7}" + (p.Voided ? " VOID" : ""),
            Opacity = p.Voided ? 0.5 : 1,
        }).ToList();
        // The session line is built from the fields, not from the list, so it covers every pack
        // printed since the view was built.
        _session.Text = _sessionPacks == 0 ? "This session: no packs yet"
            : $"This session: {_sessionPacks} packs · {PackCalculator.FormatWeight(_sessionG)} · {FieldContext.DefaultCurrency}{_sessionValue.ToString("0.00", Uk)}";
    }

    /// <summary>
    /// For example, with n of 18, "Smoked back bacon rashers" becomes its first 17 characters plus
    /// "…". Shorter or null names come back unchanged or as "".
    /// </summary>
    static string Trim(string s, int n) => (s ?? "").Length <= n ? s ?? "" : s.Substring(0, n - 1) + "…";

    /// <summary>
    /// Each list item carries its PackRecord in Tag.
    /// </summary>
    PackRecord? SelectedPack => (_recent.SelectedItem as ListBoxItem)?.Tag as PackRecord;

    async Task Reprint()
    {
        // Voided packs cannot be reprinted.
        var r = SelectedPack;
        if (r == null) { MainWindow.Toast("Choose a pack in the list first"); return; }
        if (r.Voided) { MainWindow.Toast("That pack was voided"); return; }
        try
        {
            // The stored row is printed as it was, without recalculating, so weight, price and
            // traceability match the original label.
            var row = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(r.RowJson) ?? new();
            // The design is found by the stored name, so a renamed or deleted design stops the
            // reprint.
            var tid = AppServices.Db.FindTemplateByName(r.TemplateName);
            if (tid == null) { MainWindow.Toast("The label design \"" + r.TemplateName + "\" no longer exists"); return; }
            long? pid = _station.PrinterId;
            var printer = (pid != null ? AppServices.Db.ListPrinters().FirstOrDefault(x => x.Id == pid) : null)
                          ?? AppServices.DefaultPrinter();
            if (printer == null) { MainWindow.Toast("No label printer is set up"); return; }
            // One label with the counter set to the original pack number, so the reprint keeps the
            // pack's own number.
            var job = new PrintJob
            {
                Design = AppServices.Db.LoadTemplate(tid.Value),
                TemplateId = tid,
                Rows = new List<IReadOnlyDictionary<string, string>> { row },
                Quantities = new List<int> { 1 },
                CounterStart = r.PackNo,
                Counter = CounterSettings.Simple,
            };
            // A refused readiness check returns silently, with no audit line.
            if (!await PrinterStatusService.EnsureReadyAsync(Window.GetWindow(this), printer)) return;
            await PrintService.PrintAsync(job, printer, new List<string>());
            AppServices.Db.AddAudit(AppServices.UserName, "Reprint", $"Pack {r.PackNo:000000} {r.ProductName} {r.NetText}");
            MainWindow.Toast($"Reprinted pack {r.PackNo:000000}");
        }
        catch (Exception ex)
        {
            MessageBox.Show(Window.GetWindow(this), "Could not reprint: " + ex.Message, "Weigh & Pack");
        }
    }

    void VoidPack()
    {
        // Nothing happens without a selection or for a pack that is already voided.
        var r = SelectedPack;
        if (r == null) { MainWindow.Toast("Choose a pack in the list first"); return; }
        if (r.Voided) return;
        var reason = ReasonDialog.Ask(Window.GetWindow(this), "Void pack",
            $"Void pack {r.PackNo:000000} — {r.ProductName} {r.NetText}? Take the label off the pack. Why?",
            "Label printed wrong", "Wrong product", "Pack re-weighed", "Damaged pack", "Customer return");
        if (reason == null) return;
        // The reason is asked before the PIN. An admin's own name is recorded, and otherwise the
        // approving manager's name from ConfirmAdmin.
        var by = AppServices.IsAdmin ? AppServices.UserName : ProServices.ConfirmAdmin(Window.GetWindow(this), "Voiding a pack needs a manager's PIN.");
        if (by == null) return;
        AppServices.Db.VoidPack(r.Id, reason, by);
        // The voided pack is also taken out of an add-up total that is still being gathered.
        _addUp.Remove(r.Id);
        ShowAddUp();
        // Only packs from this session change the session totals, and the pack count never goes
        // below 0.
        if (r.Time >= _sessionStart)
        {
            _sessionPacks = Math.Max(0, _sessionPacks - 1);
            _sessionG -= r.NetG;
            _sessionValue -= r.Total ?? 0;
        }
        LoadRecent();
        MainWindow.Toast($"Pack {r.PackNo:000000} voided");
    }

    // ---- manual weight and price overrides (manager-gated, logged) ----------

    void ManualWeight()
    {
        // Unlike SetStationPrice and SetReduction, the PIN is asked even for an admin.
        if (_product == null) { MainWindow.Toast("Choose a product first"); return; }
        var by = ProServices.ConfirmAdmin(Window.GetWindow(this), "Typing a weight by hand needs a manager's PIN. It is recorded in the pack log and audit.");
        if (by is null) return;
        var text = InputDialog.Ask(Window.GetWindow(this), "Manual weight", "Net weight in grams (e.g. 452)", "");
        if (text == null) return;
        // "g" is stripped and the rest parsed with the invariant culture. For example, "452g"
        // gives 452 and "1,200" gives 1200, while 0, negative values and anything over 100000 are
        // refused.
        if (!decimal.TryParse(text.Replace("g", "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var g) || g <= 0 || g > 100000)
        {
            MainWindow.Toast("Enter a weight in grams");
            return;
        }
        // Held until the next printed pack or product change, and ShowScale shows it with the
        // MANUAL chip.
        _manualG = g;
        _overrideBy = by;
        ShowScale();
        Recalc();
    }

    void OverridePrice()
    {
        // Only random-weight products can have their price per kg changed.
        if (_product == null || _product.SaleType != SaleType.Weighed) { MainWindow.Toast("Choose a weighed product first"); return; }
        var by = ProServices.ConfirmAdmin(Window.GetWindow(this), "Changing the price needs a manager's PIN. It is recorded in the audit.");
        if (by is null) return;
        // The box is prefilled with the product's current price per kg when it has one.
        var text = InputDialog.Ask(Window.GetWindow(this), "Price for this pack", "Price per kg (e.g. 12.99)", _product.PricePerKg?.ToString("0.00", CultureInfo.InvariantCulture) ?? "");
        if (text == null) return;
        // Zero and negative prices are refused, unlike the reduced-price entry, which accepts 0.
        if (WeighProduct.FieldNumber(text) is not decimal v || v <= 0) { MainWindow.Toast("Enter a price per kg"); return; }
        _overridePpk = v;
        _overrideBy = by;
        _ = SendUnitPrice();   // a scale that prices the pack is repriced, not left at the old unit price
        Recalc();
    }
}
