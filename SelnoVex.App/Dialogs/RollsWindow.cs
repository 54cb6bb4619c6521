/*
 * The label rolls saved on a printer, and the fields picker. RollsWindow lists a printer's rolls:
 * load one (the printer takes its media, darkness, speed and offsets), add one from the label's
 * size, or remove one. FieldPickerWindow searches every field the catalogue and the data offer
 * and returns the chosen key.
 */
using SelnoVex.Core.Fields;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Dialogs;

public static class RollsWindow
{
    /// <summary>True when the rolls or the loaded roll changed; with <paramref name="save"/> the
    /// printer is saved too.</summary>
    public static bool Manage(Window owner, PrinterProfile p, LabelStock? stock, bool save)
    {
        p.Rolls ??= [];
        var w = DialogBase.Make(owner, "Label rolls — " + p.Name, 480);
        var panel = new StackPanel { Margin = new Thickness(20) };
        var list = new ListBox { Height = 220 };
        void Fill()
        {
            list.ItemsSource = null;
            list.ItemsSource = p.Rolls.Select(r => (r == p.CurrentRoll ? "● " : "   ") + r + " — " + r.Describe()).ToList();
        }
        Fill();
        panel.Children.Add(new TextBlock { Text = "The loaded roll is marked ●.", Margin = new Thickness(0, 0, 0, 6) });
        panel.Children.Add(list);
        var name = new TextBox { Margin = new Thickness(0, 12, 0, 0) };
        var basis = stock ?? (p.CurrentRoll is { } cur ? new LabelStock { WidthMm = cur.WidthMm, HeightMm = cur.HeightMm, GapMm = cur.GapMm, Columns = cur.Columns } : new LabelStock());
        panel.Children.Add(new TextBlock { Text = $"New roll from {basis.WidthMm:0.#} × {basis.HeightMm:0.#} mm — name:", Margin = new Thickness(0, 12, 0, 0) });
        panel.Children.Add(name);
        bool changed = false;
        var add = new Button { Content = "Add" };
        add.Click += (_, _) => { p.Rolls.Add(RollPreset.FromStock(basis, p, name.Text.Trim())); changed = true; Fill(); };
        var load = new Button { Content = "Load" };
        load.Click += (_, _) => { if (list.SelectedIndex >= 0) { p.LoadRoll(p.Rolls[list.SelectedIndex]); changed = true; Fill(); } };
        var remove = new Button { Content = "Remove" };
        remove.Click += (_, _) => { if (list.SelectedIndex >= 0) { p.Rolls.RemoveAt(list.SelectedIndex); changed = true; Fill(); } };
        var close = new Button { Content = "Close", IsCancel = true, IsDefault = true };
        panel.Children.Add(DialogBase.Buttons(add, load, remove, close));
        w.Content = panel;
        w.ShowDialog();
        if (changed && save) AppServices.Db.SavePrinter(p);
        return changed;
    }
}

public static class FieldPickerWindow
{
    public static string? Choose(Window? owner, IEnumerable<string> dataColumns)
    {
        var all = FieldCatalog.With(dataColumns);
        var w = DialogBase.Make(owner, "Find a field", 460);
        var panel = new StackPanel { Margin = new Thickness(20) };
        var search = new TextBox { FontSize = 14 };
        var list = new ListBox { Height = 300, Margin = new Thickness(0, 8, 0, 0), DisplayMemberPath = nameof(FieldInfo.Name) };
        void Fill() => list.ItemsSource = FieldCatalog.Search(all, search.Text).Select(x => x.Field).ToList();
        search.TextChanged += (_, _) => Fill();
        Fill();
        panel.Children.Add(search);
        panel.Children.Add(list);
        string? result = null;
        var ok = new Button { Content = "Insert", IsDefault = true, Style = (Style)Application.Current.FindResource("Primary") };
        ok.Click += (_, _) => { if (list.SelectedItem is FieldInfo f) { result = f.Key; w.DialogResult = true; } };
        list.MouseDoubleClick += (_, _) => { if (list.SelectedItem is FieldInfo f) { result = f.Key; w.DialogResult = true; } };
        panel.Children.Add(DialogBase.Buttons(new Button { Content = "Cancel", IsCancel = true }, ok));
        w.Content = panel;
        w.Loaded += (_, _) => search.Focus();
        w.ShowDialog();
        return result;
    }
}
