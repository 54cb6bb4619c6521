/*
 * Builds a modal dialog in code that lists product categories with their product counts and lets
 * the user add, rename or delete them through AppServices.Db. After every successful change, Fill
 * rebuilds the list, reselects a chosen name and recounts the products that have no category. Each
 * completed action writes an audit entry and sets Changed, which Manage returns once the dialog
 * closes. Double-clicking the list and the Delete and F2 keys call the same Rename and Delete
 * methods as the side buttons.
 */
using System;
using System.Linq;
using SelnoVex.App.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SelnoVex.App.Dialogs;

/// <summary>
/// Product categories, managed in place. Renaming changes every product in the
/// category; renaming to an existing name joins the two; deleting keeps the
/// products and moves them to "no category" or another one.
/// </summary>
public sealed class CategoriesWindow : Window
{
    private readonly ListBox _list;
    private readonly TextBlock _status;

    /// <summary>
    /// Looks up a style by key in the application resources and casts it to Style.
    /// </summary>
    private static Style St(string key)
        => (Style)Application.Current.FindResource(key);

    /// <summary>
    /// Set to true by every add, rename or delete that reaches the database, and never set back to
    /// false.
    /// </summary>
    public bool Changed { get; private set; }

    private CategoriesWindow(Window owner)
    {
        _list = new ListBox { Height = 340 };
        _status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        Owner = owner;
        Title = "Product categories";
        Style = St("AppWindow");
        Width = 520;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

        var p = new StackPanel { Margin = new Thickness(18) };
        p.Children.Add(new TextBlock { Text = "Product categories", Style = St("H1") });
        p.Children.Add(new TextBlock
        {
            Style = St("Hint"), Margin = new Thickness(0, 2, 0, 10),
            Text = "Categories group your products on the Products page, Weigh & Pack and the Print station. " +
                   "Renaming changes every product in the category; renaming to an existing name joins the two."
        });

        // The list shows each Item's computed Text property instead of the record's ToString.
        _list.DisplayMemberPath = "Text";
        _list.MouseDoubleClick += (_, _) => Rename();
        // Both keys act on the selected item, and Rename and Delete return at once when nothing is
        // selected.
        _list.KeyDown += (_, e) => { if (e.Key == Key.Delete) Delete(); else if (e.Key == Key.F2) Rename(); };

        var body = new DockPanel();
        var side = new StackPanel { Margin = new Thickness(10, 0, 0, 0), Width = 120 };
        // Local helper that makes a full-width button, applies an optional style key, runs the
        // given action on click and appends the button to the side panel.
        Button Btn(string text, Action a, string style = null)
        {
            var b = new Button { Content = text, Margin = new Thickness(0, 0, 0, 6), HorizontalAlignment = HorizontalAlignment.Stretch };
            if (style != null) b.Style = St(style);
            b.Click += (_, _) => a();
            side.Children.Add(b);
            return b;
        }
        Btn("Add…", Add, "Primary");
        Btn("Rename…", Rename);
        Btn("Delete…", Delete, "DangerButton");
        // The side panel is docked right and added before the list, so the list, added last, fills
        // the remaining space as the DockPanel's last child.
        DockPanel.SetDock(side, Dock.Right);
        body.Children.Add(side);
        body.Children.Add(_list);
        p.Children.Add(body);
        _status.Foreground = (Brush)Application.Current.FindResource("Muted");
        p.Children.Add(_status);

        // Because the button is both cancel and default, Esc and Enter both close the window.
        var close = new Button { Content = "Close", IsCancel = true, IsDefault = true, MinWidth = 90,
                                 HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 14, 0, 0) };
        close.Click += (_, _) => Close();
        p.Children.Add(close);
        Content = p;
        Fill();
    }

    /// <summary>Opens the manager; the caller refreshes its category lists when it returns true.</summary>
    public static bool Manage(Window owner)
    {
        var w = new CategoriesWindow(owner);
        w.ShowDialog();
        return w.Changed;
    }

    /// <summary>
    /// When select is null or matches no name, ignoring case, the first item is selected. For
    /// example, 1 category and 3 uncategorised products give "1 category · 3 products without a
    /// category".
    /// </summary>
    private void Fill(string select = null)
    {
        var items = AppServices.Db.ListCategories()
            .Select(c => new Item(c.Name, c.Count)).ToList();
        _list.ItemsSource = items;
        _list.SelectedItem = items.FirstOrDefault(i => string.Equals(i.Name, select, StringComparison.OrdinalIgnoreCase))
                             ?? items.FirstOrDefault();
        // Counts products whose Category is null, empty or whitespace.
        var none = AppServices.Db.ListProducts().Count(p => string.IsNullOrWhiteSpace(p.Category));
        _status.Text = $"{items.Count} categor{(items.Count == 1 ? "y" : "ies")}" +
                       (none == 0 ? "" : $" · {none} product{(none == 1 ? "" : "s")} without a category");
    }

    /// <summary>
    /// Turns null into an empty string, so callers can test Length without a null check.
    /// </summary>
    private static string Clean(string s) => (s ?? "").Trim();

    private void Add()
    {
        var name = Clean(InputDialog.Ask(this, "Add category", "Category name, e.g. Butcher, Sweets, Nuts"));
        if (name.Length == 0) return;
        // A false result is reported to the user as the name already being a category.
        if (!AppServices.Db.AddCategory(name))
        {
            MessageBox.Show(this, $"\"{name}\" is already a category.", "Categories", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        AppServices.Db.AddAudit(AppServices.UserName, "Category added", name);
        Changed = true;
        Fill(name);
    }

    private void Rename()
    {
        if (_list.SelectedItem is not Item it) return;
        var name = Clean(InputDialog.Ask(this, "Rename category", $"New name for \"{it.Name}\"", it.Name));
        // This equality test is case-sensitive, so a change that only alters case goes ahead. The
        // clash search below skips the current name ignoring case, so such a rename is not treated
        // as a join.
        if (name.Length == 0 || name == it.Name) return;
        // For example, renaming "Nuts" to "sweets" while "Sweets" exists gives clash "Sweets", and
        // the products take the existing spelling.
        var clash = AppServices.Db.CategoryNames()
            .FirstOrDefault(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase)
                                 && !string.Equals(c, it.Name, StringComparison.OrdinalIgnoreCase));
        // Declining the join leaves everything unchanged.
        if (clash != null &&
            MessageBox.Show(this, $"\"{clash}\" already exists. Move the {it.Products} product{(it.Products == 1 ? "" : "s")} " +
                                   $"from \"{it.Name}\" into \"{clash}\"?",
                            "Join categories", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        // The returned count n feeds both the audit text and the toast.
        var n = AppServices.Db.RenameCategory(it.Name, clash ?? name);
        AppServices.Db.AddAudit(AppServices.UserName, "Category renamed", $"{it.Name} → {clash ?? name} ({n} products)");
        Changed = true;
        Fill(clash ?? name);
        MainWindow.Toast(n == 0 ? "Category renamed" : $"Renamed — {n} product{(n == 1 ? "" : "s")} updated");
    }

    private void Delete()
    {
        if (_list.SelectedItem is not Item it) return;
        string moveTo = "";
        if (it.Products > 0)
        {
            // The placeholder sits at index 0, followed by every category except the one being
            // deleted.
            var targets = new[] { "(no category)" }
                .Concat(AppServices.Db.CategoryNames().Where(c => !string.Equals(c, it.Name, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            var w = DialogBase.Make(this, "Delete category", 440);
            var p = new StackPanel { Margin = new Thickness(18) };
            p.Children.Add(new TextBlock
            {
                Text = $"Delete \"{it.Name}\"? It has {it.Products} product{(it.Products == 1 ? "" : "s")}. " +
                       "The products are kept; choose where they go:",
                TextWrapping = TextWrapping.Wrap
            });
            var combo = new ComboBox { ItemsSource = targets, SelectedIndex = 0, Margin = new Thickness(0, 10, 0, 0) };
            p.Children.Add(combo);
            var del = new Button { Content = "Delete category", Style = St("DangerButton"), IsDefault = true };
            // Setting DialogResult to true closes the dialog. Cancel, being IsCancel, gives a
            // false result instead.
            del.Click += (_, _) => { w.DialogResult = true; };
            p.Children.Add(DialogBase.Buttons(new Button { Content = "Cancel", IsCancel = true }, del));
            w.Content = p;
            if (w.ShowDialog() != true) return;
            // Index 0, or no selection, maps to the empty string, which means no category.
            moveTo = combo.SelectedIndex <= 0 ? "" : (string)combo.SelectedItem;
        }
        else if (MessageBox.Show(this, $"Delete the category \"{it.Name}\"?", "Delete category",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

        // When the category has no products, moveTo is still the empty string.
        var n = AppServices.Db.DeleteCategory(it.Name, moveTo);
        AppServices.Db.AddAudit(AppServices.UserName, "Category deleted", $"{it.Name}" + (n == 0 ? "" : $" ({n} products moved to {(moveTo.Length == 0 ? "no category" : moveTo)})"));
        Changed = true;
        // Selects the target category. With an empty moveTo nothing matches, so the first item is
        // selected.
        Fill(moveTo);
    }

    /// <summary>
    /// Pairs a category name with its product count from ListCategories.
    /// </summary>
    private sealed record Item(string Name, int Products)
    {
        /// <summary>
        /// For example, ("Nuts", 1) displays as "Nuts   ·  1 product".
        /// </summary>
        public string Text => Products == 0 ? Name + "   (no products yet)" : $"{Name}   ·  {Products} product{(Products == 1 ? "" : "s")}";
    }
}
