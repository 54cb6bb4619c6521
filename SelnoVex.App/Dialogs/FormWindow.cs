/*
 * Builds and runs a modal property form: the caller's fields go into a scrolling panel, while a
 * fixed footer holds an error line and the buttons in the order extra actions, Cancel, Save. Save
 * runs the validator and closes with true only when it returns null or an empty string. Cancel or
 * closing the window gives false.
 */
using SelnoVex.App.Designer;
using SelnoVex.Core;
// using SelnoVex.Core.Documents;  (no such namespace; nothing in this file needs it)
// using SelnoVex.Core.Geometry;  (no such namespace; nothing in this file needs it)

namespace SelnoVex.App.Dialogs;

public static class FormWindow
{
    /// <summary>Modal property form; <paramref name="validate"/> returns an error message or null.
    /// Optional extra buttons (first) invoke an action; an exception they throw is shown as the error.
    /// Opens at a fixed height bounded to the screen, and the fields scroll.</summary>
    public static bool Show(Window owner, string title, IEnumerable<FieldDesc> fields,
        Func<string?>? validate = null, IEnumerable<(string Label, Action Click)>? extraButtons = null, double width = 460)
    {
        var w = DialogBase.Make(owner, title, width);
        w.SizeToContent = SizeToContent.Manual;
        // Caps the height at 720 or the work area less 60, whichever is smaller: a 1040-high work
        // area gives 720, and a 700-high one gives 640.
        w.Height = Math.Min(SystemParameters.WorkArea.Height - 60, 720);
        ScreenFit.Fit(w, 0.95); // never open beyond the work area; content scrolls
        w.ResizeMode = ResizeMode.CanResize;

        var root = new DockPanel { Margin = new Thickness(18) };
        var error = new TextBlock { Foreground = (Brush)Application.Current.FindResource("Danger"), TextWrapping = TextWrapping.Wrap };

        var save = new Button { Content = "Save", IsDefault = true, Style = (Style)Application.Current.FindResource("Primary") };
        var cancel = new Button { Content = "Cancel", IsCancel = true };
        var buttons = new List<Button>();
        foreach (var (label, click) in extraButtons ?? [])
        {
            var b = new Button { Content = label };
            // Clears the previous error before the action runs; if the action throws, its message
            // is shown and the dialog stays open.
            b.Click += (_, _) => { try { error.Text = ""; click(); } catch (Exception ex) { error.Text = ex.Message; } };
            buttons.Add(b);
        }
        buttons.Add(cancel);
        buttons.Add(save);

        // footer (not a scrolling dock): error + right-aligned buttons, never cut off
        var footer = new StackPanel();
        footer.Children.Add(error);
        var buttonRow = DialogBase.Buttons([.. buttons]);
        buttonRow.HorizontalAlignment = HorizontalAlignment.Stretch;
        footer.Children.Add(new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, Children = { buttonRow } });
        // The footer must be added before the scroll viewer, because the dock panel's last child
        // fills the remaining space.
        DockPanel.SetDock(footer, Dock.Bottom);
        root.Children.Add(footer);

        var panel = new PropertyPanel();
        panel.Show(fields);
        root.Children.Add(new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(0, 0, 8, 0) });

        save.Click += (_, _) =>
        {
            var msg = validate?.Invoke();
            if (!string.IsNullOrEmpty(msg)) { error.Text = msg; return; }
            w.DialogResult = true;
        };
        w.Content = root;
        // Puts keyboard focus on the first focusable element once the window has loaded.
        w.Loaded += (_, _) => w.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        return w.ShowDialog() == true;
    }
}
