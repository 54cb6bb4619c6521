/*
 * Builds and runs a modal dialog that edits a label document's counter settings on a copy and
 * writes them back only when OK passes validation. The constructor builds two settings cards and a
 * preview strip, fills them from the cloned settings and the label's current {counter|…} pattern,
 * then hooks every input to Refresh. Refresh re-reads the controls through Read, shows any error,
 * disables OK and redraws the summary and preview chips. Save runs Read once more, stores the next
 * number through CounterService when a template id exists, replaces the document's counter
 * settings, and rewrites every {counter} marker in text and barcode elements when the chosen digit
 * format differs from the one found at open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using SelnoVex.App.Printing;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Dialogs;

/// <summary>
/// Counter settings: direction, step, limit, display format, remembering the next number or
/// asking at print, and a preview of the first numbers.
/// </summary>
public sealed class CounterWindow : Window
{
    /// <summary>
    /// Working copy cloned from the document at open; Read clones it again, so the controls never
    /// change this copy or the document directly.
    /// </summary>
    private readonly CounterSettings _c;
    /// <summary>
    /// Null when the label has no saved template; the next-number box is disabled in that case and
    /// SetNext is skipped.
    /// </summary>
    private readonly long? _templateId;
    private readonly LabelDocument _doc;
    /// <summary>
    /// Format found in the label's elements at open; Save compares the chosen format with it to
    /// decide whether to rewrite the markers.
    /// </summary>
    private readonly string _initialFormat;

    // Every control.
    private readonly RadioButton _up, _down;
    private readonly TextBox _step, _repeat, _initial;
    private readonly CheckBox _useLimit;
    private readonly TextBox _limit;
    private readonly ComboBox _format;
    private readonly TextBox _next;
    private readonly CheckBox _remember, _prompt;
    private readonly TextBox _promptText;
    private readonly CheckBox _required;
    private readonly TextBlock _summary;
    private readonly WrapPanel _chips;
    private readonly TextBlock _nextNote;
    private readonly TextBlock _error;
    private readonly Button _ok;

    /// <summary>
    /// FindResource throws when the key is missing, so every style and brush key used here must
    /// exist in the application's resources.
    /// </summary>
    private static Style St(string key) => (Style)Application.Current.FindResource(key)!;
    private static Brush Br(string key) => (Brush)Application.Current.FindResource(key)!;

    /// <summary>Edits a clone; changes go back to <paramref name="doc"/> only when saved.</summary>
    private CounterWindow(Window owner, LabelDocument doc, long? templateId)
    {
        _doc = doc;
        _templateId = templateId;
        // Cancelling leaves doc.Counter untouched because only the clone is edited.
        _c = doc.Counter.Clone();
        Owner = owner;
        Title = "Counter settings";
        Style = St("AppWindow");
        Width = 820;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        // Edit passes owner through with the null-forgiving operator, so a null owner reaches here
        // and the window centres on the screen instead.
        WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        _initialFormat = CounterFormat(doc);

        _up = new RadioButton { Content = "▲  Count up", GroupName = "dir", MinWidth = 120 };
        _down = new RadioButton { Content = "▼  Count down" , GroupName = "dir", MinWidth = 120 };
        _step = NumBox();
        _repeat = NumBox();
        _initial = NumBox(130);
        _useLimit = new CheckBox { Content = "Start again after", VerticalAlignment = VerticalAlignment.Center };
        _limit = NumBox(130);
        _format = new ComboBox { IsEditable = true, Width = 130 };
        _next = NumBox(130);
        _remember = new CheckBox { Content = "Carry on from the last label printed" };
        _prompt = new CheckBox { Content = "Ask for the first number when printing" };
        _promptText = new TextBox { Width = 220 };
        _required = new CheckBox { Content = "A number must be entered" };
        _summary = new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 0) };
        _chips = new WrapPanel();
        _nextNote = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11, Margin = new Thickness(0, 3, 0, 0) };
        _error = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        _ok = new Button { Content = "OK", IsDefault = true, MinWidth = 90, Margin = new Thickness(8, 0, 0, 0) };

        _up.Style = _down.Style = St("Segment");
        _ok.Style = St("Primary");
        _error.Foreground = Br("Danger");
        _nextNote.Foreground = Br("Muted");

        var panel = new StackPanel { Margin = new Thickness(18) };
        panel.Children.Add(new TextBlock { Text = "Counter settings", Style = St("H1") });
        panel.Children.Add(new TextBlock { Style = St("Hint"), Margin = new Thickness(0, 2, 0, 0), TextWrapping = TextWrapping.Wrap, Text = "How {counter} numbers this label. These settings belong to the label, so every text or barcode that uses {counter} shares them." });
        panel.Children.Add(_summary);

        var columns = new Grid { Margin = new Thickness(0, 12, 0, 0) };
        columns.ColumnDefinitions.Add(new ColumnDefinition());
        columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
        columns.ColumnDefinitions.Add(new ColumnDefinition());
        columns.Children.Add(Card("1  Counting", CountingPanel()));
        var printing = Card("2  When printing", PrintingPanel());
        Grid.SetColumn(printing, 2);
        columns.Children.Add(printing);
        panel.Children.Add(columns);

        var preview = new StackPanel();
        preview.Children.Add(new TextBlock { Text = "The next labels will show", Foreground = Br("Muted"), FontSize = 12, Margin = new Thickness(0, 0, 0, 6) });
        preview.Children.Add(_chips);
        panel.Children.Add(new Border { Style = St("Card"), Margin = new Thickness(0, 12, 0, 0), Child = preview });
        panel.Children.Add(_error);

        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 90 };
        _ok.Click += (_, _) => Save();
        panel.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0),
            Children = { cancel, _ok }
        });

        // The scroll viewer is capped just under the work-area height so the fixed-width,
        // height-sized window still fits on small screens.
        Content = new ScrollViewer
        {
            Content = panel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = SystemParameters.WorkArea.Height - 60
        };

        // Fill in.
        (_c.Direction == CounterDirection.Decremental ? _down : _up).IsChecked = true;
        // Controls are filled before any change handler is attached, so filling does not trigger
        // Refresh; one explicit Refresh runs at the end.
        _step.Text = _c.Step.ToString();
        _repeat.Text = _c.Repeat.ToString();
        _initial.Text = _c.Initial.ToString();
        _useLimit.IsChecked = _c.Limit.HasValue;
        // With no limit set, the box still shows 999 as a ready value, but Read ignores it while
        // the checkbox is off.
        _limit.Text = _c.Limit?.ToString() ?? "999";

        // Common ways to show a number; the label's own format is shown as typed.
        foreach (var f in new[] { "As it is (1, 2, 3)", "00", "000", "0000", "00000", "000000" })
            _format.Items.Add(f);
        // A format found in the label is shown even when it is not one of the listed items;
        // FormatText maps the "As it is" entry back to "".
        _format.Text = _initialFormat is { Length: > 0 } ? _initialFormat : "As it is (1, 2, 3)";

        _prompt.IsChecked = _c.PromptAtPrint;
        _promptText.Text = _c.PromptText;
        _required.IsChecked = _c.ValueRequired;
        _remember.IsChecked = _c.Remember;
        // CounterService supplies the stored next number for this template; the box is disabled
        // without a template, so Read and Save then skip it.
        _next.Text = CounterService.Next(templateId, doc).ToString();
        _next.IsEnabled = templateId.HasValue;

        // Re-summarise on every change.
        foreach (var tb in new[] { _step, _repeat, _initial, _limit, _next })
            tb.TextChanged += (_, _) => Refresh();
        // The editable combo box's inner text box raises TextChanged, which bubbles here, so
        // typing a custom format refreshes the preview.
        _format.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler((_, _) => Refresh()));
        // Deferred so Refresh runs after the editable combo box has copied the picked item into
        // its Text.
        _format.SelectionChanged += (_, _) => Dispatcher.BeginInvoke(Refresh);
        foreach (var t in new ToggleButton[] { _up, _down, _useLimit, _prompt, _remember, _required })
        {
            t.Checked += (_, _) => Refresh();
            t.Unchecked += (_, _) => Refresh();
        }
        Refresh();
    }

    /// <summary>Returns false when cancelled; counter settings are on <see cref="CounterSettings"/>-
    /// carrying doc afterwards.</summary>
    public static bool Edit(Window? owner, LabelDocument doc, long? templateId)
    {
        // ShowDialog returns true only when Save sets DialogResult; closing or Cancel returns
        // false.
        var window = new CounterWindow(owner!, doc, templateId);
        return window.ShowDialog() == true;
    }

    private FrameworkElement CountingPanel()
    {
        var sp = new StackPanel();
        // Count up / Count down.
        sp.Children.Add(Row("Direction", new StackPanel { Orientation = Orientation.Horizontal, Children = { _up, new Border { Width = 6 }, _down } }, labelWidth: 130));
        // Step and labels-per-number get steppers with a minimum of 1, matching the lower bound
        // Read enforces.
        sp.Children.Add(Row("Step", Spin(_step, 1), help: "Added (or taken off) each time", labelWidth: 130));
        sp.Children.Add(Row("Labels per number", Spin(_repeat, 1), help: "2 gives 1, 1, 2, 2, 3, 3 …", labelWidth: 130));
        sp.Children.Add(Row("First number", _initial, help: "Where the count begins", labelWidth: 130));

        var limitRow = new StackPanel { Orientation = Orientation.Horizontal };
        limitRow.Children.Add(_limit);
        // The limit checkbox itself is the row label, so Row receives a control rather than a
        // string.
        sp.Children.Add(Row(_useLimit, limitRow, help: "e.g. 999 counts 1 … 999, then 1 again", labelWidth: 130));
        sp.Children.Add(Row("Digits", _format, help: "00000 shows 00001, 00002 … on every {counter}", labelWidth: 130));
        return sp;
    }

    private FrameworkElement PrintingPanel()
    {
        var sp = new StackPanel();
        // Reset: put the next number back to the first one.
        var reset = new Button { Content = "Reset", Margin = new Thickness(6, 0, 0, 0), ToolTip = "Start again at the first number" };
        // Copies the first-number text as typed; the TextChanged handler on _next then refreshes
        // the summary and preview.
        reset.Click += (_, _) => _next.Text = _initial.Text;

        var nextRow = new StackPanel();
        nextRow.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Children = { _next, reset } });
        nextRow.Children.Add(_nextNote);
        sp.Children.Add(Row("Next print starts at", nextRow));

        sp.Children.Add(new Border { Height = 4 });
        sp.Children.Add(_remember);
        // Matches Refresh, which previews from the first number instead of the next number while
        // carry-on is off.
        sp.Children.Add(new TextBlock { Text = "Off: every print starts at the first number.", Style = St("Hint"), FontSize = 11, Margin = new Thickness(22, 1, 0, 10) });
        sp.Children.Add(_prompt);
        var ask = new StackPanel { Margin = new Thickness(22, 6, 0, 0) };
        ask.Children.Add(Row("Question", _promptText, labelWidth: 80));
        ask.Children.Add(_required);
        sp.Children.Add(ask);
        // The question and required box sit indented under the ask checkbox; Refresh enables them
        // only while it is ticked.
        sp.Children.Add(new TextBlock { Style = St("Hint"), FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0), Text = "Numbers are worked out by this computer and sent as part of the label picture, so it works the same on every printer." });
        return sp;
    }

    /// <summary>A settings card: an accent-coloured heading over its rows.</summary>
    private static Border Card(string title, FrameworkElement body)
    {
        var sp = new StackPanel();
        sp.Children.Add(new TextBlock { Text = title, Foreground = Br("Accent"), FontWeight = FontWeights.SemiBold, FontSize = 14, Margin = new Thickness(0, 0, 0, 10) });
        sp.Children.Add(body);
        return new Border { Style = St("Card"), Child = sp };
    }

    /// <summary>One settings row: a fixed-width label, then the control.</summary>
    private static FrameworkElement Row(object label, FrameworkElement editor, string? help = null, double labelWidth = 130)
    {
        var grid = new Grid { Margin = new Thickness(0, 0, 0, 9) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(labelWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // A string label becomes a wrapping text block; any other non-control value would fail the
        // string cast.
        FrameworkElement l = label as FrameworkElement ?? new TextBlock { Text = (string)label, TextWrapping = TextWrapping.Wrap };
        l.VerticalAlignment = VerticalAlignment.Top;
        l.Margin = new Thickness(0, 5, 8, 0);
        grid.Children.Add(l);

        var right = new StackPanel();
        right.Children.Add(editor);
        if (help is not null)
            right.Children.Add(new TextBlock { Text = help, Style = St("Hint"), FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0) });
        Grid.SetColumn(right, 1);
        grid.Children.Add(right);
        return grid;
    }

    /// <summary>A number box that takes digits and minus signs only.</summary>
    private static TextBox NumBox(double width = 70)
    {
        var t = new TextBox { Width = width, VerticalContentAlignment = VerticalAlignment.Center };
        // Only typed characters are filtered, and a minus is allowed anywhere, so a value like
        // "1-2" can still reach Read, whose TryParse rejects it.
        t.PreviewTextInput += (_, e) => e.Handled = !e.Text.All(ch => char.IsDigit(ch) || ch == '-');
        return t;
    }

    /// <summary>A stepper: the box with − and + beside it.</summary>
    private static FrameworkElement Spin(TextBox tb, int min)
    {
        // Unparseable text counts as min before the nudge, so "abc" with + becomes min + 1, i.e. 2
        // when min is 1; results are clamped to min..100000.
        void Nudge(int d)
        {
            if (!int.TryParse(tb.Text, out var v)) v = min;
            tb.Text = Math.Clamp(v + d, min, 100_000).ToString();
        }
        var minus = new RepeatButton { Content = "−", Width = 30, Style = St("SpinButton"), Margin = new Thickness(4, 0, 0, 0) };
        var plus = new RepeatButton { Content = "+", Width = 30, Style = St("SpinButton"), Margin = new Thickness(2, 0, 0, 0) };
        minus.Click += (_, _) => Nudge(-1);
        plus.Click += (_, _) => Nudge(1);
        // Handling the wheel and arrow keys stops them from also scrolling the dialog or moving
        // the caret.
        tb.PreviewMouseWheel += (_, e) => { Nudge(e.Delta > 0 ? 1 : -1); e.Handled = true; };
        tb.PreviewKeyDown += (_, e) => { if (e.Key == Key.Up) { Nudge(1); e.Handled = true; } else if (e.Key == Key.Down) { Nudge(-1); e.Handled = true; } };
        return new StackPanel { Orientation = Orientation.Horizontal, Children = { tb, minus, plus } };
    }

    /// <summary>
    /// The label's current format text: the pattern after {counter| in its text or barcode, or
    /// "" when {counter} stands bare.
    /// </summary>
    private static string CounterFormat(LabelDocument doc)
    {
        foreach (var element in doc.Elements)
        {
            // Only text and barcode elements can carry the counter marker; other element kinds are
            // skipped.
            string? source = element switch { TextElement t => t.Text, BarcodeElement b => b.Data, _ => null };
            if (source is null) continue;
            // Matches {counter} or {counter|pattern} in any letter case; group 1 holds the
            // pattern, e.g. "Lot {counter|0000}" gives "0000".
            var m = System.Text.RegularExpressions.Regex.Match(source, @"\{counter(?:\|([^}]*))?\}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // The first matching element in document order decides the format; later elements with
            // a different pattern are not consulted.
            if (m.Success)
                return m.Groups[1].Success ? m.Groups[1].Value : "";
        }
        return "";
    }

    /// <summary>The typed format (without the "as it is" row), or "" when counting is kept as-is.</summary>
    private string FormatText => _format.Text.Trim().StartsWith("As it is", StringComparison.OrdinalIgnoreCase)
        ? "" : _format.Text.Trim();

    /// <summary>Reads the controls into settings; sets an error line when they don't add up.</summary>
    private CounterSettings Read(out string? error)
    {
        // Fields are checked in order and the first failure returns at once, so the returned
        // settings hold only the values read before it.
        error = null;
        var c = _c.Clone();
        c.Direction = _down.IsChecked == true ? CounterDirection.Decremental : CounterDirection.Incremental;
        // Step and labels per number must parse as int and be at least 1; "0" and "-2" are both
        // rejected.
        if (!int.TryParse(_step.Text, out var step) || step < 1) { error = "Step must be a whole number of 1 or more."; return c; }
        if (!int.TryParse(_repeat.Text, out var repeat) || repeat < 1) { error = "Labels per number must be 1 or more."; return c; }
        // The first number may be negative or zero; it only has to parse as a long.
        if (!long.TryParse(_initial.Text, out var initial)) { error = "First number must be a whole number."; return c; }
        c.Step = step; c.Repeat = repeat; c.Initial = initial;

        if (_useLimit.IsChecked != true) c.Limit = null;
        else if (!long.TryParse(_limit.Text, out var limit)) { error = "Start again after needs a whole number."; return c; }
        else if (c.Direction == CounterDirection.Incremental ? limit < initial : limit > initial)
        { error = c.Direction == CounterDirection.Incremental ? "Start again after must be more than the first number." : "When counting down, start again after must be less than the first number."; return c; }
        else c.Limit = limit;

        // The format is checked so a typo (commas, letters) is caught here, not silently printed.
        if (error is null && FormatText.Length > 0 && !FormatText.All(ch => ch == '#' || ch == '0'))
            error = "Digits use 0 (always shown) and # (shown when needed), e.g. 00000.";

        // The next number is validated only while its box is enabled, that is only when a template
        // id exists.
        if (error is null && _next.IsEnabled && !long.TryParse(_next.Text, out _))
            error = "Next print starts at must be a whole number.";

        c.PromptAtPrint = _prompt.IsChecked == true;
        // A blank question falls back to "First number"; other text is stored trimmed.
        c.PromptText = string.IsNullOrWhiteSpace(_promptText.Text) ? "First number" : _promptText.Text.Trim();
        c.ValueRequired = _required.IsChecked == true;
        c.Remember = _remember.IsChecked == true;
        return c;
    }

    /// <summary>Ticks the enabled states, re-describes, shows the first numbers.</summary>
    private void Refresh()
    {
        // Enabled states are set before validation so they follow the checkboxes even while the
        // settings have an error.
        _limit.IsEnabled = _useLimit.IsChecked == true;
        _promptText.IsEnabled = _required.IsEnabled = _prompt.IsChecked == true;

        var c = Read(out var error);
        _error.Text = error ?? "";
        // Any error blanks the summary and leaves the preview empty, and OK stays disabled until
        // the input reads cleanly.
        _ok.IsEnabled = error is null;
        _chips.Children.Clear();
        if (error is not null) { _summary.Text = ""; return; }

        // With carry-on on and a readable next number, the preview starts there; otherwise it
        // starts at the first number, matching what a print would use.
        var shownNext = c.Remember && long.TryParse(_next.Text, out var nn) ? nn : c.Initial;
        var format = FormatText;
        _summary.Text = c.Describe(shownNext, format);
        _nextNote.Text = _templateId is null ? "Save the label first to keep a next number."
            : c.Remember ? "Goes up by itself after each print." : "Not used: “carry on” is off.";
        if (c.PromptAtPrint) _nextNote.Text += " You can change it when printing.";

        // Preview 12 to 48 labels, more when each number repeats.
        var cap = Math.Min(48, Math.Max(12, c.Repeat * 8));
        // Each group is one displayed number with how many consecutive labels carry it; a count
        // above 1 gets a small ×n tag.
        foreach (var (text, times) in c.PreviewGroups(shownNext, cap, format))
        {
            var inner = new StackPanel { Orientation = Orientation.Horizontal };
            inner.Children.Add(new TextBlock { Text = text, FontFamily = new FontFamily("Consolas"), FontWeight = FontWeights.SemiBold, FontSize = 13 });
            if (times > 1)
                inner.Children.Add(new TextBlock { Text = " ×" + times, Foreground = Br("Muted"), FontSize = 11, VerticalAlignment = VerticalAlignment.Bottom });
            _chips.Children.Add(new Border
            {
                Background = Br("AccentSoft"),
                BorderBrush = Br("Line"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(8, 3, 8, 3),
                Margin = new Thickness(0, 0, 6, 6),
                Child = inner
            });
        }
        // A trailing ellipsis marks that the count continues past the preview.
        _chips.Children.Add(new TextBlock { Text = "…", Foreground = Br("Muted"), VerticalAlignment = VerticalAlignment.Center });
    }

    private void Save()
    {
        // Read runs again because OK can be pressed via the default-button Enter key, so the
        // controls are revalidated at the moment of saving.
        var c = Read(out var error);
        if (error is not null) { _error.Text = error; return; }

        // The remembered next number, when there is a template to keep it on.
        if (_templateId is { } id && _next.IsEnabled && long.TryParse(_next.Text, out var next))
            CounterService.SetNext(id, next);

        // The whole settings object is replaced, so the clone edited in this dialog becomes the
        // document's counter.
        _doc.Counter = c;
        // The label's format is in its text - write what the chooser says so the two agree.
        var format = FormatText;
        // Markers are left untouched when the format is unchanged, which keeps each element's own
        // text as it was.
        if (format != _initialFormat)
        {
            var rx = new System.Text.RegularExpressions.Regex(@"\{counter(?:\|[^}]*)?\}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // An empty format writes bare {counter}; "00000" writes {counter|00000}.
            var marker = format.Length == 0 ? "{counter}" : "{counter|" + format + "}";
            foreach (var element in _doc.Elements)
            {
                // Every marker in every text and barcode element is replaced, including ones that
                // had a different pattern or letter case, so all uses end up with the same format.
                if (element is TextElement t && t.Text is not null) t.Text = rx.Replace(t.Text, marker);
                if (element is BarcodeElement b && b.Data is not null) b.Data = rx.Replace(b.Data, marker);
            }
        }
        // Setting DialogResult closes the dialog and makes Edit return true.
        DialogResult = true;
    }
}
