/*
 * Builds a modal icon chooser entirely in code. It has a category list on the left, a search box
 * in the header, and a wrapping grid of preview tiles. Choose creates the window, shows it
 * modally, and returns PickedKey only when the dialog result is true. A change to either the
 * category selection or the search text calls Fill, which rebuilds the tiles from
 * IconLibrary.Search and keeps the previously selected key selected when it is still listed. The
 * OK button, a double-click on a tile and Enter all lead to Pick, which does nothing while no tile
 * is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Dialogs;

/// <summary>
/// Pick an icon from the library: search, filter by category, see a preview of each.
/// </summary>
public sealed class IconPickerWindow : Window
{
    private readonly ListBox _cats = new() { Width = 190, Margin = new Thickness(0, 0, 12, 0) };
    private readonly ListBox _grid = new();
    private readonly TextBox _search = new() { Width = 260 };
    /// <summary>
    /// The hint shares the search box's Grid cell and draws over it. Turning off hit testing lets
    /// clicks reach the TextBox underneath.
    /// </summary>
    private readonly TextBlock _hint = new() { IsHitTestVisible = false, Text = "Search, e.g. vegan, frozen, fragile",
        VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };

    /// <summary>Key of the icon the owner should draw, set when the user confirms.</summary>
    public string? PickedKey { get; private set; }

    /// <summary>One icon as it is shown in the grid.</summary>
    private sealed record Tile(IconDef Def, ImageSource Image)
    {
        /// <summary>
        /// Gives the tile template's TextBlock a direct property to bind to, alongside Image.
        /// </summary>
        public string Name => Def.Name;
    }

    /// <summary>
    /// A sentinel entry placed first in the category list. Fill treats it as "no category filter".
    /// </summary>
    private const string All = "All icons";

    /// <param name="current">Key of the icon at the cell, highlighted on open.</param>
    private IconPickerWindow(Window? owner, string? current)
    {
        Owner = owner;
        Title = "Choose an icon";
        Style = St("AppWindow");
        Width = 900;
        Height = 640;
        MinWidth = 600;
        MinHeight = 420;
        ShowInTaskbar = false;
        WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
        ScreenFit.Fit(this, 0.95);

        var root = new DockPanel { Margin = new Thickness(18) };
        var header = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
        var searchWrap = new Grid();
        searchWrap.Children.Add(_search);
        searchWrap.Children.Add(_hint);
        _hint.Style = St("Hint");
        // In a DockPanel the last child fills the leftover space. So the search box docks right
        // and the title, added after it, takes the rest. The button row and note, and later the
        // grid in root, follow the same pattern.
        DockPanel.SetDock(searchWrap, Dock.Right);
        header.Children.Add(searchWrap);
        header.Children.Add(new TextBlock { Text = "Choose an icon", Style = St("H1"), VerticalAlignment = VerticalAlignment.Center });
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);

        var note = new TextBlock
        {
            Style = St("Hint"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0),
            Text = "Icons print as sharp lines at any size, in black on thermal printers. Use them as a guide for "
                 + "customers; the words on the label (allergens in bold, storage, warnings) are still what the law "
                 + "needs. Certification and scheme logos are not included: import them as an image only if you are "
                 + "allowed to use them."
        };
        var ok = new Button { Content = "Use this icon", Style = St("Primary"), IsDefault = true, MinWidth = 120, Margin = new Thickness(8, 0, 0, 0) };
        ok.Click += (_, _) => Pick();
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 90 };
        var buttons = new DockPanel { Margin = new Thickness(0, 10, 0, 0) };
        var row = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
        row.Children.Add(cancel);
        row.Children.Add(ok);
        DockPanel.SetDock(row, Dock.Right);
        buttons.Children.Add(row);
        buttons.Children.Add(note);
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(buttons);

        _cats.ItemsSource = new[] { All }.Concat(IconLibrary.Categories).ToList();
        DockPanel.SetDock(_cats, Dock.Left);
        root.Children.Add(_cats);

        // With horizontal scrolling disabled, the WrapPanel gets a finite width, so the tiles wrap
        // into rows instead of forming one endless line.
        _grid.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
        _grid.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        var item = new FrameworkElementFactory(typeof(StackPanel));
        item.SetValue(FrameworkElement.WidthProperty, 104.0);
        item.SetValue(FrameworkElement.MarginProperty, new Thickness(4));
        var box = new FrameworkElementFactory(typeof(Border));
        box.SetValue(Border.BackgroundProperty, Brushes.White);
        box.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
        box.SetValue(Border.PaddingProperty, new Thickness(12));
        box.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(0xDD, 0xE1, 0xE6)));
        box.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        var img = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
        img.SetBinding(System.Windows.Controls.Image.SourceProperty, new System.Windows.Data.Binding(nameof(Tile.Image)));
        img.SetValue(FrameworkElement.HeightProperty, 56.0);
        img.SetValue(FrameworkElement.WidthProperty, 56.0);
        box.AppendChild(img);
        item.AppendChild(box);
        var label = new FrameworkElementFactory(typeof(TextBlock));
        label.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Tile.Name)));
        label.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
        label.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
        label.SetValue(TextBlock.FontSizeProperty, 11.0);
        label.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 4, 0, 0));
        item.AppendChild(label);
        _grid.ItemTemplate = new DataTemplate { VisualTree = item };
        _grid.MouseDoubleClick += (_, e) =>
        {
            // Double-clicks on the scrollbar or empty space carry no Tile data context, so only a
            // click on a tile's own elements picks.
            if (e.OriginalSource is FrameworkElement { DataContext: Tile }) Pick();
        };
        root.Children.Add(_grid);

        Content = root;
        _cats.SelectionChanged += (_, _) => Fill();
        _search.TextChanged += (_, _) =>
        {
            // The hint shows only while the box is empty.
            _hint.Visibility = _search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            Fill();
        };

        // select the icon already on the cell, so reopening shows where it is
        var def = IconLibrary.All.FirstOrDefault(i => i.Key == current);
        // An unknown or null current key leaves def null, so the list falls back to "All icons".
        _cats.SelectedItem = def?.Category ?? All;
        Fill();
        // If the current icon is not among the listed tiles, the first tile is selected instead.
        _grid.SelectedItem = _grid.Items.Cast<Tile>().FirstOrDefault(t => t.Def.Key == current)
            ?? _grid.Items.Cast<Tile>().FirstOrDefault();

        // ScrollIntoView waits for Loaded because no layout exists yet while the constructor runs.
        Loaded += (_, _) => { _search.Focus(); _grid.ScrollIntoView(_grid.SelectedItem); };
        // Preview events tunnel from the window first, so Enter picks even while focus is in the
        // search box. Marking the event handled stops the default button from acting on the same
        // key press.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Enter && _grid.SelectedItem is not null)
            {
                Pick();
                e.Handled = true;
            }
        };
    }

    /// <summary>Pick an icon. Returns the chosen icon's key, or null when cancelled.</summary>
    public static string? Choose(Window? owner, string? current = null)
    {
        var dialog = new IconPickerWindow(owner, current);
        // ShowDialog returns a nullable bool. Cancel, closing the window, or false all yield null
        // here.
        return dialog.ShowDialog() == true ? dialog.PickedKey : null;
    }

    /// <summary>
    /// FindResource throws when the key is not found in the resources it searches, so every style
    /// name used must be defined there.
    /// </summary>
    private static Style? St(string key) => (Style?)System.Windows.Application.Current.FindResource(key);

    private void Fill()
    {
        var category = _cats.SelectedItem as string;
        // The key is read before ItemsSource is replaced, because swapping the source drops the
        // current selection.
        string? keep = (_grid.SelectedItem as Tile)?.Def.Key;
        // Any search text searches every category. The category filter applies only when the text
        // is empty and a real category is chosen: "vegan" under Storage calls Search("vegan",
        // null), while an empty box under Storage calls Search("", "Storage"). Every tile's
        // preview is rendered again on each call.
        var tiles = IconLibrary.Search(_search.Text, _search.Text.Length > 0 || category == All ? null : category)
            .Select(d => new Tile(d, IconDrawing.Preview(d)))
            .ToList();
        _grid.ItemsSource = tiles;
        // Selects the same icon if it is still in the results, otherwise the first tile, or
        // nothing when the results are empty.
        _grid.SelectedItem = tiles.FirstOrDefault(t => t.Def.Key == keep) ?? tiles.FirstOrDefault();
    }

    private void Pick()
    {
        // Without a selected tile the dialog stays open.
        if (_grid.SelectedItem is not Tile tile) return;
        PickedKey = tile.Def.Key;
        // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
        DialogResult = true;
    }
}
