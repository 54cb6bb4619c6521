/*
 * Builds an editing form from an object's [Prop]-tagged, writable properties. FromObject turns
 * each property into a FieldDesc whose Get and Set closures read and write the live target. Show
 * walks the ordered list, adds a heading when the group changes, batches runs of toggles and
 * half-width fields, and has Build pick one editor per field from its flags and type. Every editor
 * registers a refresh delegate in _items, so RefreshValues can pull model values back into the
 * form. User edits go through FieldDesc.Set and then raise Changed with the field key, while the
 * shared _updating flag mutes that path during programmatic updates.
 */
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Licensing;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Designer
{
    /// <summary>
    /// WHAT: turns an object's own [Prop] declarations into a form. WHY: the editor shows
    /// exactly the fields a template defined, no more. Fields are grouped by section and keep
    /// their declared order; colours get a picker. New { get; set; } properties with attributes
    /// appear here automatically.
    /// </summary>
    public sealed partial class PropertyPanel : StackPanel
    {
        /// <summary>
        /// One entry per live editor: the field, the control tested for keyboard focus, and a
        /// delegate that copies the model value into the control. A field can appear twice when a
        /// validation line is added. Show and ShowMessage clear the list.
        /// </summary>
        private readonly List<(FieldDesc Field, FrameworkElement Editor, Action Refresh)> _items = [];
        /// <summary>
        /// While true, editor events neither write to the model nor raise Changed. It is set around
        /// form building, RefreshValues and every programmatic text or selection change, so those
        /// changes do not echo back as user edits.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// The sorted system font list is built on first use by a font picker and then shared by
        /// every panel for the life of the process.
        /// </summary>
        private static List<string>? _fonts;
        /// <summary>
        /// Raised with FieldDesc.Key after a user edit has been written to the model. It is not
        /// raised while _updating is set.
        /// </summary>
        public event Action<string>? Changed;
        /// <summary>Rotate the object's template: true = anticlockwise, false = clockwise.</summary>
        public event Action<bool>? RotateRequested;
        /// <summary>Field names to offer for the {} field pickers.</summary>
        public Func<IEnumerable<string>> FieldNames { get; set; } = () => Array.Empty<string>();

        /// <summary>
        /// Properties must be public, instance, carry PropAttribute and have a setter. keyPrefix is
        /// prepended to the property name to form Key. The sequence is lazy, and Show materialises
        /// it once with ToList.
        /// </summary>
        public static IEnumerable<FieldDesc> FromObject(object target, string keyPrefix = "")
        {
            // The sort is by group rank, then by the attribute's Order. OrderBy is stable, so
            // fields with equal rank and Order keep reflection order. Groups that share a rank,
            // such as Icon and Content, are ordered only by Order and may interleave.
            foreach (var (prop, a) in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Select(p => (p, attr: p.GetCustomAttribute<PropAttribute>()))
                         .Where(x => x.attr is not null && x.p.CanWrite)
                         .OrderBy(x => GroupRank(x.attr!.Group)).ThenBy(x => x.attr!.Order))
            {
                // Get and Set capture the target and the PropertyInfo, so they always act on the
                // current value of that object rather than on a snapshot.
                yield return new FieldDesc
                {
                    Key = keyPrefix + prop.Name,
                    Group = a!.Group, Label = a.Label, Help = a.Help,
                    Type = prop.PropertyType,
                    Get = () => prop.GetValue(target),
                    Set = v => prop.SetValue(target, v),
                    Min = a.Min, Max = a.Max, Step = a.Step, Multiline = a.Multiline,
                    FontPicker = a.FontPicker, FieldText = a.FieldText, Icon = a.Icon,
                    Half = a.Half, ColorPicker = a.ColorPicker, AllowNone = a.AllowNone,
                    IconPicker = a.IconPicker, FieldPicker = a.FieldPicker
                };
            }
        }

        /// <summary>Groups with smaller rank sort first; ties sort by declared order.</summary>
        private static int GroupRank(string g) => g switch
        {
            "Icon" or "Content" => 0,
            "Font" => 1,
            "Layout" => 2,
            "Barcode" or "Image" or "Shape" => 3,
            "Colour" => 4,
            "Position" => 5,
            // Extras: rarely used properties, after the frequently used groups.
            "Behaviour" => 9,
            _ => 6
        };

        /// <summary>Icons for enum swatches.</summary>
        private static string? ChoiceIcon(object v) => v switch
        {
            TextAlign.Left => "\uE8E4",
            TextAlign.Center => "\uE8E3",
            TextAlign.Right => "\uE8E2",
            ShapeKind.Rectangle => "\uE739",
            ShapeKind.Ellipse => "\uEA3A",
            ShapeKind.Line => "\uE738",
            _ => null
        };

        /// <summary>A swatch's face: a letter or a font icon, with its label beside it.</summary>
        private static readonly FontFamily IconFont = new("Segoe Fluent Icons, Segoe MDL2 Assets");

        // Common print colours.
        private static readonly (string Hex, string Name)[] Swatches =
        {
            ("#000000","Black"),("#FFFFFF","White"),("#5F6368","Grey"),("#D0D4D2","Light grey"),
            ("#C62828","Red"),("#E65100","Orange"),("#F9A825","Yellow"),("#FFF176","Light yellow"),
            ("#2E7D32","Green"),("#A5D6A7","Light green"),("#1565C0","Blue"),("#90CAF9","Light blue"),
            ("#6A1B9A","Purple"),("#AD1457","Pink"),("#F8BBD0","Light pink"),("#795548","Brown"),
            ("#1F6A73","Teal"),("#FFD54F","Gold")
        };

        /// <summary>
        /// Returns text only when there is no icon, a styled letter for single characters below the
        /// private-use range, and otherwise an icon-font glyph with optional trailing text.
        /// </summary>
        private static object ButtonContent(string? icon, string? text)
        {
            if (icon is null)
                return new TextBlock { Text = text, FontSize = 12 };
            // U+E000 starts the Unicode private-use area, where icon fonts keep their glyphs. A
            // single character below it is treated as a letter face. For example "B" becomes a
            // bold serif B, while any glyph from the icon font goes to the horizontal panel below.
            if (icon.Length == 1 && icon[0] < '\uE000')
            {
                var t = new TextBlock { Text = icon, FontSize = 15, FontFamily = new FontFamily("Georgia"), Width = 16, TextAlignment = TextAlignment.Center };
                switch (icon)
                {
                    case "B": t.FontWeight = FontWeights.Bold; break;
                    case "I": t.FontStyle = FontStyles.Italic; break;
                    case "U": t.TextDecorations = TextDecorations.Underline; break;
                    case "S": t.TextDecorations = TextDecorations.Strikethrough; break;
                }
                return t;
            }
            var sp = new StackPanel { Orientation = Orientation.Horizontal };
            sp.Children.Add(new TextBlock { Text = icon, FontFamily = IconFont, FontSize = 14, VerticalAlignment = VerticalAlignment.Center });
            if (!string.IsNullOrEmpty(text))
                sp.Children.Add(new TextBlock { Text = " " + text, FontSize = 12, VerticalAlignment = VerticalAlignment.Center });
            return sp;
        }

        /// <summary>Builds the form: a heading per group, icon toggles in rows, half-width fields in pairs.</summary>
        public void Show(IEnumerable<FieldDesc> fields)
        {
            // Nullable bools count as toggles too. A bool field without an Icon falls through to a
            // plain CheckBox in Build.
            static bool IsToggle(FieldDesc x) => x.Icon is not null && (Nullable.GetUnderlyingType(x.Type) ?? x.Type) == typeof(bool);

            Children.Clear();
            _items.Clear();
            string? group = null;
            // Building an editor runs its refresh, which sets IsChecked, Text or SelectedItem and
            // fires change events. The flag keeps those initial loads from writing back or raising
            // Changed.
            _updating = true;
            try
            {
                var list = fields.ToList();
                for (var i = 0; i < list.Count; i++)
                {
                    var f = list[i];
                    // A heading is added each time the group differs from the previous field's
                    // group, so the headings follow the sorted order.
                    if (f.Group != group)
                    {
                        group = f.Group;
                        Children.Add(new TextBlock { Text = group.ToUpperInvariant(), Style = (Style)FindResource("H2") });
                    }
                    // Consecutive toggles in the same group share one wrapping row. The inner loop
                    // consumes them and stops at the first field that is not a toggle or belongs
                    // to another group.
                    if (IsToggle(f))
                    {
                        var row = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
                        while (i < list.Count && list[i].Group == group && IsToggle(list[i]))
                            row.Children.Add(BuildToggle(list[i++]));
                        // The inner loop leaves i one past the run, and the for loop is about to
                        // add one more. Stepping back keeps the next field from being skipped. For
                        // example, with [T1, T2, Text] the run ends with i = 2, goes back to 1,
                        // and the loop moves on to 2, which is Text.
                        i--;
                        Children.Add(row);
                    }
                    else if (f.Half)
                    {
                        // Half-width fields fill a two-column grid in order. An odd count leaves
                        // the last field alone in the left column.
                        var pair = new System.Windows.Controls.Primitives.UniformGrid { Columns = 2 };
                        while (i < list.Count && list[i].Group == group && list[i].Half)
                        {
                            var e = Build(list[i++]);
                            // Even child indices are left-column cells and get a 6 px right gap.
                            // Right-column cells get none, so the two halves sit 6 px apart.
                            e.Margin = new Thickness(0, 0, pair.Children.Count % 2 == 0 ? 6 : 0, 8);
                            pair.Children.Add(e);
                        }
                        i--;
                        Children.Add(pair);
                    }
                    else
                        Children.Add(Build(f));
                }
            }
            finally
            {
                // This is in finally so an exception from a resource lookup or an editor cannot
                // leave the panel muted for good.
                _updating = false;
            }
        }

        /// <summary>Shows a hint in place of the fields.</summary>
        public void ShowMessage(string text)
        {
            // Clearing _items as well means later RefreshValues calls have nothing to update and
            // FocusField returns false.
            Children.Clear();
            _items.Clear();
            Children.Add(new TextBlock
            {
                Text = text, Style = (Style)FindResource("Hint"),
                Margin = new Thickness(0, 6, 0, 0)
            });
        }

        /// <summary>Push current model values into editors - after drags, undo/redo and refits.</summary>
        public void RefreshValues()
        {
            // This is called after the model changes elsewhere. The flag stops refreshed controls
            // from echoing their new values back as edits.
            _updating = true;
            try
            {
                // An editor that holds keyboard focus is skipped, so the text a user is still
                // typing is not overwritten mid-edit.
                foreach (var (_, editor, refresh) in _items)
                    if (!editor.IsKeyboardFocusWithin)
                        refresh();
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>Select and scroll to one field's editor. Returns false if it is not shown.</summary>
        public bool FocusField(string key)
        {
            // The match is on the key's ending, so a bare property name finds a prefixed key. The
            // first editor in build order wins. With no match the default tuple has a null Editor.
            var match = _items.FirstOrDefault(i => i.Field.Key.EndsWith(key, StringComparison.Ordinal));
            if (match.Editor is null) return false;
            // A numeric field registers its TextBox directly. Other editors are searched with
            // FindChild, and an editor holding no TextBox, such as a checkbox, returns false.
            var box = match.Editor as TextBox ?? FindChild<TextBox>(match.Editor);
            if (box is null) return false;
            box.Focus();
            box.SelectAll();
            return true;
        }

        private void Fire(FieldDesc f)
        {
            // All user-edit notifications pass through here, so setting _updating silences every
            // editor at once.
            if (!_updating) Changed?.Invoke(f.Key);
        }

        /// <summary>
        /// Gives display text for values. A few enum members have fixed wording. Other enum names
        /// turn underscores into hyphens and get a space before each capital that follows a
        /// lower-case letter, so RollLabel would read "Roll Label". Rotation shows its numeric
        /// value with a degree sign. Null gives an empty string.
        /// </summary>
        public static string Friendly(object? v)
        {
            return v switch
            {
                Rotation r => $"{(int)r}°",
                SelnoVex.Core.Model.TextFit.Wrap => "Wrap",
                SelnoVex.Core.Model.TextFit.WrapAndShrink => "Wrap + shrink",
                PrintTarget.ThermalRoll => "Thermal roll",
                PrintTarget.A4Sheet => "A4 sheets",
                SelnoVex.Core.Printing.PrinterConnection.UsbRaw => "USB (raw)",
                SelnoVex.Core.Printing.PrinterConnection.WindowsDriver => "Windows driver",
                SelnoVex.Core.Printing.PrinterConnection.Network => "Network (IP)",
                Symbology.EAN13_AddOn5 => "EAN-13 + 5 add-on",
                Enum e => System.Text.RegularExpressions.Regex.Replace(e.ToString().Replace("_", "-"), "(?<=[a-z])(?=[A-Z])", " "),
                _ => v?.ToString() ?? ""
            };
        }

        private System.Windows.FrameworkElement BuildToggle(FieldDesc f)
        {
            var letters = f.Icon.Length == 1 && f.Icon[0] < '\uE000'; // glyph buttons have no text
            var tg = new System.Windows.Controls.Primitives.ToggleButton
            {
                Style = (Style)FindResource("Chip"),
                Content = ButtonContent(f.Icon, letters ? null : f.Label),
                ToolTip = f.Help ?? f.Label, Margin = new Thickness(0, 0, 4, 4), MinWidth = 34
            };
            // Both handlers check _updating themselves as well, so the model is not written during
            // refreshes.
            tg.Checked += (_, _) => { if (!_updating) { f.Set(true); Fire(f); } };
            tg.Unchecked += (_, _) => { if (!_updating) { f.Set(false); Fire(f); } };
            // A null value shows as unchecked.
            void R() => tg.IsChecked = (bool?)f.Get() ?? false;
            R();
            _items.Add((f, tg, R));
            return tg;
        }

        /// <summary>Lengths display in the user's chosen units (model stays mm).</summary>
        private static FieldDesc InUnits(FieldDesc f)
        {
            // Only double fields whose label says "(mm)" are wrapped, and only when the user's
            // units are not metric. Everything else passes through unchanged. The model keeps
            // millimetres, and conversion happens in the Get and Set closures.
            if ((Nullable.GetUnderlyingType(f.Type) ?? f.Type) != typeof(double) || f.Label is null || !f.Label.Contains("(mm)")
                || Units.Current == LengthUnit.Millimetre) return f;
            // Members not listed here take their FieldDesc defaults in the copy. This only affects
            // double length fields, because other fields returned early. A NaN Min or Max means
            // unbounded and is passed through unconverted.
            return new FieldDesc
            {
                Key = f.Key, Group = f.Group, Label = f.Label.Replace("(mm)", "(" + Units.Suffix() + ")"), Help = f.Help,
                Type = f.Type,
                Get = () => Units.FromMm(Convert.ToDouble(f.Get(), System.Globalization.CultureInfo.InvariantCulture)),
                Set = v => f.Set(Units.ToMm(Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture))),
                Min = double.IsNaN(f.Min) ? f.Min : Units.FromMm(f.Min),
                Max = double.IsNaN(f.Max) ? f.Max : Units.FromMm(f.Max),
                Step = Units.Step(f.Step), Half = f.Half, Icon = f.Icon
            };
        }

        /// <summary>Lengths display in the chosen working unit; the number box accepts 2.5cm or 3/4".</summary>
        private static bool IsLength(FieldDesc f) => f.Label is not null && (f.Label.Contains("(mm)") || f.Label.Contains("(cm)") || f.Label.Contains("(in)"));

        /// <summary>
        /// The cases are tested in a fixed order: action button, icon picker, bool, colour picker,
        /// rotation, small enum, large enum, number, choice list, password, font, and then text.
        /// The first match decides the editor, so a field flagged for two of them gets only the
        /// earlier one.
        /// </summary>
        private FrameworkElement Build(FieldDesc f)
        {
            // Length fields are converted first. From here on, Get, Set, Min, Max, Step and Label
            // are in display units.
            f = InUnits(f);
            var box = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
            var type = Nullable.GetUnderlyingType(f.Type) ?? f.Type;

            // Action fields are a single button that runs Click. They have no value, so they are
            // not added to _items and never refresh.
            if (f.Click is not null)
            {
                var inside = new StackPanel { Orientation = Orientation.Horizontal };
                if (f.ButtonImage is not null)
                    inside.Children.Add(new Image { Source = f.ButtonImage, Width = 18, Height = 18, Margin = new Thickness(0, 0, 6, 0) });
                inside.Children.Add(new TextBlock { Text = f.Label, VerticalAlignment = VerticalAlignment.Center });
                var btn = new Button { Content = inside, HorizontalAlignment = HorizontalAlignment.Left, ToolTip = f.Help, Padding = new Thickness(10, 5, 10, 5) };
                btn.Click += (_, _) => f.Click!();
                box.Children.Add(btn);
                if (f.HelpBelow && !string.IsNullOrEmpty(f.Help))
                    box.Children.Add(new TextBlock
                    {
                        Text = f.Help, Style = (Style)FindResource("Hint"), FontSize = 11,
                        TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 3, 0, 0)
                    });
                return box;
            }
            if (f.IconPicker)
            {
                box.Children.Add(new TextBlock { Text = f.Label, Foreground = (Brush)FindResource("Muted"), FontSize = 12, Margin = new Thickness(0, 0, 0, 3) });
                Image img = new() { Width = 32, Height = 32, Margin = new Thickness(0, 0, 10, 0) };
                TextBlock name = new() { VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, MaxWidth = 150 };
                // Reads the stored icon key, looks it up in IconLibrary and redraws the preview
                // and name. It also serves as the refresh delegate.
                void Show() { var d = IconLibrary.Find((string?)f.Get()); img.Source = Rendering.IconDrawing.Preview(d); name.Text = d.Name + "  ·  change…"; }
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(new Border { Background = Brushes.White, CornerRadius = new CornerRadius(4), Padding = new Thickness(3), Margin = new Thickness(0, 0, 8, 0), Child = img });
                row.Children.Add(name);
                var pick = new Button
                {
                    Content = row, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(6), ToolTip = "Choose another icon"
                };
                // Choose returns null when the dialog is cancelled, and the value is then left
                // untouched. This handler is user-driven, so it does not check _updating.
                pick.Click += (_, _) =>
                {
                    var chosen = Dialogs.IconPickerWindow.Choose(Window.GetWindow(this), (string?)f.Get());
                    if (chosen is null) return;
                    f.Set(chosen);
                    Show();
                    Fire(f);
                };
                Show();
                _items.Add((f, pick, Show));
                box.Children.Add(pick);
                return box;
            }
            // This check comes before the label is added because a CheckBox carries its own label.
            if (type == typeof(bool))
            {
                var cb = new CheckBox { Content = f.Label, ToolTip = f.Help };
                cb.Checked += (_, _) => { if (!_updating) { f.Set(true); Fire(f); } };
                cb.Unchecked += (_, _) => { if (!_updating) { f.Set(false); Fire(f); } };
                void R() => cb.IsChecked = (bool?)f.Get() ?? false;
                R();
                _items.Add((f, cb, R));
                box.Children.Add(cb);
                return box;
            }

            box.Children.Add(new TextBlock
            {
                Text = f.Label, Foreground = (Brush)FindResource("Muted"),
                FontSize = 12, Margin = new Thickness(0, 0, 0, 3), ToolTip = f.Help
            });
            if (f.ColorPicker)
            {
                box.Children.Add(BuildColorPicker(f));
                return box;
            }

            // The rotate buttons never set the field. They raise RotateRequested, where true means
            // anticlockwise, and the angle text only catches up when RefreshValues runs RA.
            if (type == typeof(Rotation))
            {
                var sp = new StackPanel { Orientation = Orientation.Horizontal };
                // The anticlockwise button shows the clockwise icon mirrored.
                Button ccw = new() { Style = (Style)FindResource("ChipButton"), ToolTip = "Rotate 90° anticlockwise", Content = ButtonContent("\uE7AD", null) };
                ((System.Windows.FrameworkElement)ccw.Content).LayoutTransform = new ScaleTransform(-1, 1);
                Button cw = new() { Style = (Style)FindResource("ChipButton"), ToolTip = "Rotate 90° clockwise (Ctrl+R)", Content = ButtonContent("\uE7AD", null), Margin = new Thickness(4, 0, 0, 0) };
                TextBlock angle = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 0, 0), FontWeight = FontWeights.SemiBold };
                ccw.Click += (_, _) => RotateRequested?.Invoke(true);
                cw.Click += (_, _) => RotateRequested?.Invoke(false);
                sp.Children.Add(ccw);
                sp.Children.Add(cw);
                sp.Children.Add(angle);
                void RA() => angle.Text = Friendly(f.Get());
                RA();
                _items.Add((f, sp, RA));
                box.Children.Add(sp);
            }
            else if (type.IsEnum && Enum.GetValues(type).Length <= 4)
            {
                // A segment row is used for enums of up to four values. Icons are used only if
                // every value has one, because a mixed row of glyphs and text is avoided.
                // Otherwise each segment shows its Friendly name.
                var cats = Enum.GetValues(type).Cast<object>().ToList();
                var iconed = cats.All(v => ChoiceIcon(v) is not null);
                var rowp = new System.Windows.Controls.Primitives.UniformGrid { Rows = 1 };
                // Radio buttons that share a GroupName uncheck each other. A fresh GUID per field
                // keeps separate enum rows, and panels built later, from interfering.
                var group = "g" + Guid.NewGuid().ToString("N");
                var buttons = new List<RadioButton>();
                foreach (var v in cats)
                {
                    var rb = new RadioButton
                    {
                        Style = (Style)FindResource("Segment"), GroupName = group, Tag = v,
                        Content = iconed ? ButtonContent(ChoiceIcon(v), null) : new TextBlock { Text = Friendly(v), FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis },
                        ToolTip = Friendly(v)
                    };
                    // The enum value travels on Tag, so the model receives the boxed enum itself
                    // rather than its display text.
                    rb.Checked += (_, _) => { if (!_updating) { f.Set(rb.Tag); Fire(f); } };
                    buttons.Add(rb);
                    rowp.Children.Add(rb);
                }
                // If the current value matches no Tag, all segments end up unchecked.
                void R()
                {
                    var cur = f.Get();
                    foreach (var b in buttons) b.IsChecked = Equals(b.Tag, cur);
                }
                R();
                _items.Add((f, rowp, R));
                box.Children.Add(rowp);
            }
            else if (type.IsEnum)
            {
                var combo = new ComboBox();
                foreach (var v in Enum.GetValues(type))
                    combo.Items.Add(new ComboBoxItem { Content = Friendly(v) + (RequiresPro(v) ? "   (Pro)" : ""), Tag = v });
                // Larger enums use a drop-down. The "(Pro)" suffix is worked out once when the
                // list is built.
                combo.SelectionChanged += (_, _) => {
                    if (_updating || combo.SelectedItem is not ComboBoxItem it) return;
                    // Only Symbology values can need Pro, so the cast holds. If RequirePro
                    // refuses, R puts the selection back to the model value under _updating, and
                    // the re-entrant SelectionChanged returns at once, so the locked choice is
                    // never stored.
                    if (RequiresPro(it.Tag) && !Edition.RequirePro(Window.GetWindow(combo),
                        LiteRules.BarcodeName((SelnoVex.Core.Model.Symbology)it.Tag) + " barcodes"))
                    {
                        _updating = true;
                        R();
                        _updating = false;
                        return;
                    }
                    f.Set(it.Tag);
                    Fire(f);
                };
                void R()
                {
                    var cur = f.Get();
                    combo.SelectedItem = combo.Items.Cast<ComboBoxItem>().FirstOrDefault(i => Equals(i.Tag, cur));
                }
                R();
                _items.Add((f, combo, R));
                box.Children.Add(combo);
            }
            else if (type == typeof(double) || type == typeof(int))
            {
                var tb = new TextBox { ToolTip = f.Help, BorderThickness = new Thickness(0), TextAlignment = TextAlignment.Center };
                var isInt = type == typeof(int);
                var length = IsLength(f);
                // Integers use invariant digits. Doubles use the current culture with two
                // decimals, or three for non-metric lengths. For example, 1.23456 shows "1.23" in
                // mm but "1.235" in inches.
                string Format(object? v) => isInt
                    ? Convert.ToString(v, CultureInfo.InvariantCulture) ?? ""
                    : Convert.ToDouble(v, CultureInfo.InvariantCulture).ToString(length && Units.Current != LengthUnit.Millimetre ? "0.###" : "0.##", CultureInfo.CurrentCulture);
                // Works in display units. It clamps to Min and Max when they are not NaN, then
                // rounds: integers with Math.Round's default midpoint rounding, so 2.5 gives 2,
                // and doubles to three places. It then stores the value and raises Changed.
                void Apply(double d)
                {
                    if (!double.IsNaN(f.Min)) d = Math.Max(f.Min, d);
                    if (!double.IsNaN(f.Max)) d = Math.Min(f.Max, d);
                    f.Set(isInt ? (object)(int)Math.Round(d) : Math.Round(d, 3));
                    Fire(f);
                }
                void Nudge(int dir)
                {
                    var cur = Convert.ToDouble(f.Get(), CultureInfo.InvariantCulture);
                    // Shift multiplies the step by ten. Direction is +1 or -1.
                    var step = f.Step * ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? 10 : 1) * dir;
                    // The result is snapped to a multiple of Step. From 7.3 with Step 0.5, going
                    // up gives 7.8 / 0.5 = 15.6, which rounds to 16 and yields 8.0, so nudging
                    // lands back on the step grid.
                    Apply(Math.Round((cur + step) / f.Step) * f.Step);
                    // The text box is rewritten under the flag so its TextChanged does not parse
                    // and apply the same value again. The caret then goes to the end.
                    _updating = true;
                    tb.Text = Format(f.Get());
                    _updating = false;
                    tb.CaretIndex = tb.Text.Length;
                }
                // Every keystroke that parses is applied at once and raises Changed. Text that
                // does not parse leaves the model unchanged until it does.
                tb.TextChanged += (_, _) =>
                {
                    if (_updating) return;
                    // The current culture is tried first so a decimal comma works. Invariant
                    // parsing then catches a point typed under a comma locale.
                    if (double.TryParse(tb.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var d)
                        || double.TryParse(tb.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        Apply(d);
                    else if (length && Units.TryParseToMm(tb.Text, out var mm))
                        Apply(Units.FromMm(mm));
                };
                tb.PreviewKeyDown += (_, e) =>
                {
                    // Up and Down nudge by one step. Handling the key stops the caret from moving.
                    if (e.Key is not (Key.Up or Key.Down)) return;
                    Nudge(e.Key == Key.Up ? 1 : -1);
                    e.Handled = true;
                };
                tb.PreviewMouseWheel += (_, e) =>
                {
                    // The wheel only nudges while the box has focus, so scrolling the panel over a
                    // number box does not change values.
                    if (!tb.IsKeyboardFocusWithin) return;
                    Nudge(e.Delta > 0 ? 1 : -1);
                    e.Handled = true;
                };
                // On leaving the box, the text is replaced with the formatted model value. This
                // shows any clamping or rounding and discards text that never parsed.
                tb.LostFocus += (_, _) =>
                {
                    _updating = true;
                    tb.Text = Format(f.Get());
                    _updating = false;
                };
                var less = new System.Windows.Controls.Primitives.RepeatButton { Content = "−", Style = (Style)FindResource("SpinButton"), ToolTip = "Less (hold Shift for bigger steps)" };
                var more = new System.Windows.Controls.Primitives.RepeatButton { Content = "+", Style = (Style)FindResource("SpinButton"), ToolTip = "More (hold Shift for bigger steps)" };
                less.Click += (_, _) => Nudge(-1);
                more.Click += (_, _) => Nudge(1);
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
                // The minus button is left in column 0 by default.
                Grid.SetColumn(tb, 1);
                Grid.SetColumn(more, 2);
                grid.Children.Add(less);
                grid.Children.Add(tb);
                grid.Children.Add(more);
                var frame = new Border
                {
                    BorderBrush = (Brush)FindResource("Line"), BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4), Child = grid, Background = Brushes.White
                };
                void RN() => tb.Text = Format(f.Get());
                RN();
                // The TextBox is registered rather than the frame, so the focus check in
                // RefreshValues and the match in FocusField work on it directly.
                _items.Add((f, tb, RN));
                box.Children.Add(frame);
            }
            else if (f.Choices is not null)
            {
                // The list of choices is captured once, when the editor is built. The box is
                // editable, so free text is stored as well as listed picks.
                var combo = new ComboBox { IsEditable = true, ItemsSource = f.Choices().ToList(), ToolTip = f.Help };
                combo.SelectionChanged += (_, _) =>
                {
                    if (!_updating && combo.SelectedItem is string s) { f.Set(s); Fire(f); }
                };
                // The inner text box of an editable ComboBox raises a routed TextChanged. Handling
                // it here stores typed text on each keystroke.
                combo.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, _) =>
                {
                    if (!_updating) { f.Set(combo.Text); Fire(f); }
                }));
                void RC() => combo.Text = (string?)f.Get() ?? "";
                RC();
                _items.Add((f, combo, RC));
                box.Children.Add(combo);
            }
            else if (f.Password)
            {
                var pb = new PasswordBox { ToolTip = f.Help };
                pb.PasswordChanged += (_, _) => { if (!_updating) { f.Set(pb.Password); Fire(f); } };
                // The refresh does nothing, so a stored password is never loaded into the box.
                // Only new typing is written to the model.
                _items.Add((f, pb, () => { }));
                box.Children.Add(pb);
            }
            else if (f.FontPicker)
            {
                _fonts ??= Fonts.SystemFontFamilies.Select(x => x.Source).OrderBy(x => x).ToList();
                var combo = new ComboBox { IsEditable = true, ItemsSource = _fonts };
                // Each list item shows the family name rendered in that family.
                var item = new FrameworkElementFactory(typeof(TextBlock));
                item.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding());
                item.SetBinding(TextBlock.FontFamilyProperty, new System.Windows.Data.Binding());
                item.SetValue(TextBlock.FontSizeProperty, 14d);
                combo.ItemTemplate = new DataTemplate { VisualTree = item };
                // Virtualisation means only visible rows are created, so the list does not render
                // every installed font when it opens.
                VirtualizingPanel.SetIsVirtualizing(combo, true);
                combo.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
                combo.SelectionChanged += (_, _) =>
                {
                    if (!_updating && combo.SelectedItem is string s) { f.Set(s); Fire(f); }
                };
                // Typed font names are committed when focus leaves, and only if the text is
                // non-blank and differs from the model. Selections from the list are stored
                // immediately by SelectionChanged.
                combo.LostFocus += (_, _) =>
                {
                    if (!string.IsNullOrWhiteSpace(combo.Text) && combo.Text != (string?)f.Get()) { f.Set(combo.Text); Fire(f); }
                };
                void RF() => combo.Text = (string?)f.Get();
                RF();
                _items.Add((f, combo, RF));
                box.Children.Add(combo);
            }
            else
            {
                var tb = new TextBox { ToolTip = f.Help };
                if (f.Multiline)
                {
                    tb.AcceptsReturn = true;
                    tb.TextWrapping = TextWrapping.Wrap;
                    tb.MinHeight = 64;
                    tb.MaxHeight = 160;
                    tb.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    tb.VerticalContentAlignment = VerticalAlignment.Top;
                }
                // Plain text is stored on every keystroke.
                tb.TextChanged += (_, _) => { if (!_updating) { f.Set(tb.Text); Fire(f); } };
                void RT() => tb.Text = (string?)f.Get() ?? "";
                RT();
                _items.Add((f, tb, RT));
                if (f.FieldPicker)
                {
                    var grid = new Grid();
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    var pick = new Button { Content = "▾", ToolTip = "Choose a field", Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
                    // The field menu shows bare keys, and choosing one replaces the whole text
                    // with that key rather than inserting it.
                    pick.Click += (_, _) => ShowFieldMenu(pick, key => { tb.Text = key; tb.Focus(); }, bare: true, open: true);
                    Grid.SetColumn(pick, 1);
                    grid.Children.Add(tb);
                    grid.Children.Add(pick);
                    box.Children.Add(grid);
                    var friendly = new TextBlock { Style = (Style)FindResource("Hint"), FontSize = 11, Margin = new Thickness(0, 2, 0, 0) };
                    // The hint looks up a display name for the trimmed key in FieldCatalog. It is
                    // re-run on each edit through the extra TextChanged handler below.
                    void Describe() => friendly.Text = string.IsNullOrWhiteSpace(tb.Text)
                        ? "Always prints"
                        : "Prints only when " + SelnoVex.Core.Fields.FieldCatalog.NameOf(tb.Text.Trim()) + " has a value";
                    tb.TextChanged += (_, _) => Describe();
                    Describe();
                    box.Children.Add(friendly);
                }
                else if (f.FieldText)
                {
                    var grid = new Grid();
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    var insert = new Button
                    {
                        Content = "{ }", ToolTip = "Insert a data field, date, counter or price format",
                        Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(6, 2, 6, 2),
                        VerticalAlignment = VerticalAlignment.Top, FontFamily = new FontFamily("Consolas")
                    };
                    insert.Click += (_, _) => ShowInsertMenu(insert, tb);
                    Grid.SetColumn(insert, 1);
                    grid.Children.Add(tb);
                    grid.Children.Add(insert);
                    box.Children.Add(grid);
                    // Quick entries are label and value pairs. Clicking one replaces the whole
                    // text and moves the caret to the end, and an empty value clears the box.
                    var quick = f.Quick;
                    if (quick is not null && quick.Count > 0)
                    {
                        var chips = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
                        foreach (var (label, value) in quick)
                        {
                            var chip = new Button
                            {
                                Content = label, FontSize = 11, Padding = new Thickness(7, 1, 7, 1), Margin = new Thickness(0, 0, 4, 4),
                                ToolTip = value.Length == 0 ? "Clear the box and type a number" : value
                            };
                            chip.Click += (_, _) =>
                            {
                                tb.Text = value;
                                tb.Focus();
                                tb.CaretIndex = tb.Text.Length;
                            };
                            chips.Children.Add(chip);
                        }
                        box.Children.Add(chips);
                    }
                    // Check returns an ok flag and a message, shown in the accent or danger
                    // colour. The line is added to _items so RefreshValues re-validates after the
                    // model changes. The text box was registered first, so FocusField still finds
                    // the box.
                    if (f.Check is not null)
                    {
                        var line = new TextBlock { FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0) };
                        void Validate()
                        {
                            var (ok, message) = f.Check!(tb.Text);
                            line.Text = message;
                            line.Foreground = (Brush)FindResource(ok ? "Accent" : "Danger");
                        }
                        tb.TextChanged += (_, _) => Validate();
                        Validate();
                        _items.Add((f, line, Validate));
                        box.Children.Add(line);
                    }
                }
                else
                    box.Children.Add(tb);
            }

            // Help under the box is only added for field-text and multiline editors. Other fields
            // keep help in their tooltip.
            if (!string.IsNullOrEmpty(f.Help) && (f.FieldText || f.Multiline))
                box.Children.Add(new TextBlock
                {
                    Text = f.Help, Style = (Style)FindResource("Hint"), FontSize = 11, Margin = new Thickness(0, 3, 0, 0)
                });
            return box;
        }

        /// <summary>
        /// Returns true only for a Symbology value when the edition is not Pro and the value is not
        /// in LiteRules.FreeBarcodes.
        /// </summary>
        internal static bool RequiresPro(object? v)
            => v is SelnoVex.Core.Model.Symbology s && !Edition.IsPro && !LiteRules.FreeBarcodes.Contains(s);

        /// <summary>Preset swatches, a hex field and the system colour dialog.</summary>
        private FrameworkElement BuildColorPicker(FieldDesc f)
        {
            var panel = new StackPanel();
            var row = new WrapPanel();
            var hex = new TextBox { Width = 84, Margin = new Thickness(0, 6, 6, 0), FontFamily = new FontFamily("Consolas"), ToolTip = "Colour code, e.g. #C62828" };
            var preview = new Border
            {
                Width = 26, Height = 26, CornerRadius = new CornerRadius(4),
                BorderBrush = (Brush)FindResource("Line"), BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 6, 6, 0)
            };
            // This local function shadows the Changed event inside this method. It stores the
            // value, raises Changed through Fire, and refreshes so the highlight and hex text
            // follow.
            void Changed(string value)
            {
                if (_updating) return;
                f.Set(value);
                Fire(f);
                Refresh();
            }
            var buttons = new List<(Border Swatch, string Value)>();
            // The "None" swatch stores an empty string. It is offered only when the field allows
            // no colour.
            if (f.AllowNone)
                row.Children.Add(Swatch("", "None"));
            foreach (var (h, name) in Swatches)
                row.Children.Add(Swatch(h, name));
            panel.Children.Add(row);
            // Each swatch is recorded in buttons so Refresh can mark the one whose value matches
            // the model.
            Border Swatch(string value, string name)
            {
                var border = new Border
                {
                    Width = 24, Height = 24, Margin = new Thickness(0, 0, 4, 4),
                    CornerRadius = new CornerRadius(4), Cursor = Cursors.Hand,
                    BorderThickness = new Thickness(1), BorderBrush = (Brush)FindResource("Line"),
                    ToolTip = name,
                    Background = value == "" ? Brushes.White : new SolidColorBrush((Color)ColorConverter.ConvertFromString(value))
                };
                if (value == "")
                    border.Child = new TextBlock { Text = "\uE711", FontFamily = IconFont, FontSize = 12, Foreground = Brushes.Gray, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                border.MouseLeftButtonUp += (_, _) => Changed(value);
                buttons.Add((border, value));
                return border;
            }
            var more = new Button { Content = "More colours…", Margin = new Thickness(0, 6, 0, 0), Padding = new Thickness(8, 3, 8, 3) };
            more.Click += (_, _) =>
            {
                // The Windows Forms dialog starts at the current colour without alpha, and the
                // chosen colour is stored as #RRGGBB.
                using var dlg = new System.Windows.Forms.ColorDialog { FullOpen = true, AnyColor = true };
                var cur = ColorFrom((string?)f.Get());
                if (cur is { } c0) dlg.Color = System.Drawing.Color.FromArgb(c0.R, c0.G, c0.B);
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    Changed($"#{dlg.Color.R:X2}{dlg.Color.G:X2}{dlg.Color.B:X2}");
            };
            var bar = new StackPanel { Orientation = Orientation.Horizontal };
            bar.Children.Add(preview);
            bar.Children.Add(hex);
            bar.Children.Add(more);
            panel.Children.Add(bar);
            // Hex text is committed on losing focus. A missing # is added, so "c62828" becomes
            // "#C62828". Empty text means None when allowed. Text that ColorConverter rejects is
            // thrown away by Refresh, which restores the model value.
            hex.LostFocus += (_, _) =>
            {
                var text = hex.Text.Trim();
                if (text.Length > 0 && !text.StartsWith('#')) text = "#" + text;
                if (text.Length == 0 && f.AllowNone) Changed("");
                else if (ColorFrom(text) is not null) Changed(text.ToUpperInvariant());
                else Refresh();
            };
            // Enter clears keyboard focus, which raises LostFocus and so commits the text.
            hex.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Enter) System.Windows.Input.Keyboard.ClearFocus(); };
            void Refresh()
            {
                // A null model value is treated as empty, which shows a blank hex box and a white
                // preview.
                var v = (string?)f.Get() ?? "";
                hex.Text = v;
                var c = ColorFrom(v);
                preview.Background = c is { } cc ? new SolidColorBrush(cc) : Brushes.White;
                foreach (var (border, value) in buttons)
                {
                    // The comparison ignores case, so a lower-case stored code still highlights
                    // its uppercase swatch.
                    var selected = string.Equals(value, v, StringComparison.OrdinalIgnoreCase);
                    border.BorderBrush = selected ? (Brush)FindResource("Accent") : (Brush)FindResource("Line");
                    border.BorderThickness = new Thickness(selected ? 3 : 1);
                }
            }
            Refresh();
            _items.Add((f, panel, Refresh));
            if (!string.IsNullOrEmpty(f.Help)) panel.Children.Add(new TextBlock
            {
                Text = f.Help, Style = (Style)FindResource("Hint"), FontSize = 11, Margin = new Thickness(0, 4, 0, 0)
            });
            return panel;
        }

        /// <summary>
        /// Returns null for blank input or anything ColorConverter cannot parse. The exception is
        /// swallowed so callers can test the result.
        /// </summary>
        private static Color? ColorFrom(string? hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return null;
            try { return (Color)ColorConverter.ConvertFromString(hex.Trim()); } catch { return null; }
        }
        /// <summary>The Insert {} menu: every field grouped by section, then the formats.</summary>
        private void ShowInsertMenu(Button anchor, TextBox target)
        {
            // Inserts the token at the caret and places the caret just after it. Setting Text
            // fires the box's TextChanged, so the model updates and Changed is raised.
            void Paste(string token)
            {
                var caret = target.CaretIndex;
                target.Text = target.Text.Insert(caret, token);
                target.CaretIndex = caret + token.Length;
                target.Focus();
            }
            void Item(ItemsControl parent, string header, string token)
            {
                var m = new MenuItem { Header = header, Tag = token };
                m.Click += (_, _) => Paste(token);
                parent.Items.Add(m);
            }
            // The field menu is built unopened, with braces around each key, so the date, counter
            // and text sections can be appended before it opens.
            var menu = ShowFieldMenu(anchor, key => Paste("{" + key + "}"), bare: false, open: false);
            menu.Items.Add(new Separator());
            var dates = new MenuItem { Header = "Date and time" };
            Item(dates, "Today  (25/10/2026)", "{today}");
            Item(dates, "Today, short  (25/10/26)", "{today|dd/MM/yy}");
            Item(dates, "Today with day  (Sun 25 Oct)", "{today|ddd dd MMM}");
            Item(dates, "Use by: today + 3 days", "{today+3|dd/MM/yyyy}");
            Item(dates, "Best before: today + 1 month", "{today+1m|MMM yyyy}");
            Item(dates, "Time now  (14:30)", "{now|HH:mm}");
            menu.Items.Add(dates);
            var counters = new MenuItem { Header = "Counter and price formats" };
            Item(counters, "Serial counter  (00001)", "{counter|00000}");
            Item(counters, "Price as money  (£1.40)", "{price|money}");
            Item(counters, "Price in pence under £1  (95p)", "{price|pence}");
            Item(counters, "Unit price per 100g", "{unitprice:price,unit_qty,100|money} per 100{unit}");
            Item(counters, "Multi-buy  (2 for £3.00)", "{offer}");
            menu.Items.Add(counters);
            var style = new MenuItem { Header = "Text tricks" };
            Item(style, "Bold part  (**allergen**)", "****");
            Item(style, "UPPER CASE field", "{name|upper}");
            Item(style, "Field or default", "{was_price|default:-}");
            menu.Items.Add(style);
            // The menu opens over its anchor only after all sections are added.
            menu.IsOpen = true;
        }

        /// <summary>
        /// Shared by the field picker and the insert menu. pick receives the bare key. bare only
        /// decides whether keys show with braces, and open decides whether the menu shows at once
        /// or is returned for further items.
        /// </summary>
        private ContextMenu ShowFieldMenu(Button anchor, Action<string> pick, bool bare, bool open = true)
        {
            var menu = new ContextMenu { PlacementTarget = anchor };
            // FieldNames is called when the menu is built, so the menu lists the names the host
            // offers at that moment.
            var grouped = SelnoVex.Core.Fields.FieldCatalog.With(FieldNames());
            var find = new MenuItem { Header = "Find a field…", InputGestureText = "type to search", FontWeight = FontWeights.SemiBold };
            // The search dialog returns null when cancelled, and nothing is picked.
            find.Click += (_, _) =>
            {
                var chosen = Dialogs.FieldPickerWindow.Choose(Window.GetWindow(this), FieldNames());
                if (chosen is not null) pick(chosen);
            };
            menu.Items.Add(find);
            menu.Items.Add(new Separator());
            foreach (var group in grouped)
            {
                var sub = new MenuItem { Header = group.Name, ToolTip = group.Hint };
                foreach (var item in group.Fields)
                {
                    var entry = new MenuItem
                    {
                        ToolTip = string.IsNullOrEmpty(item.Example) ? null : "e.g. " + item.Example,
                        Header = new DockPanel
                        {
                            MinWidth = 280,
                            Children =
                            {
                                new TextBlock { Text = bare ? item.Key : "{" + item.Key + "}", FontFamily = new FontFamily("Consolas"), Foreground = (Brush)FindResource("Muted"), Margin = new Thickness(16, 0, 0, 0) },
                                new TextBlock { Text = item.Name }
                            }
                        }
                    };
                    // The first child, the key text, docks right, and the name fills the rest.
                    // This sets the key against the right edge.
                    DockPanel.SetDock(((DockPanel)entry.Header).Children[0], Dock.Right);
                    // The key is copied so each entry's handler keeps its own value.
                    var key = item.Key;
                    entry.Click += (_, _) => pick(key);
                    sub.Items.Add(entry);
                }
                menu.Items.Add(sub);
            }
            if (open) menu.IsOpen = true;
            return menu;
        }
    }
}
