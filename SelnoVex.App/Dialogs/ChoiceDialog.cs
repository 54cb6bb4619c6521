/*
 * Shows a message with a row of buttons and reports which one was pressed by its index. The first
 * button is the default, and when there are two or more buttons the last is also the cancel
 * button, so Escape returns its index instead of -1.
 */
namespace SelnoVex.App.Dialogs;

public static class ChoiceDialog
{
    /// <summary>Shows a message with the given buttons; returns them in first-to-last order as a
    /// single int (0 = first button, 1 = second, …), or -1 if closed without choosing.</summary>
    public static int Show(Window owner, string title, string message, params string[] buttons)
    {
        var w = DialogBase.Make(owner, title, 480);
        var result = -1;

        var panel = new StackPanel { Margin = new Thickness(20) };
        panel.Children.Add(new TextBlock { Text = title, Style = (Style)Application.Current.FindResource("H1") });
        panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0), FontSize = 14 });

        var btns = new List<Button>();
        for (var i = 0; i < buttons.Length; i++)
        {
            var idx = i;
            var b = new Button { Content = buttons[i], Padding = new Thickness(12, 6, 12, 6) };
            if (i == 0) { b.IsDefault = true; b.Style = (Style)Application.Current.FindResource("Primary"); }
            // With buttons Yes, No and Cancel, Enter gives 0, Escape gives 2, and only closing the
            // window gives -1.
            if (i == buttons.Length - 1 && buttons.Length > 1) b.IsCancel = true;
            b.Click += (_, _) => { result = idx; w.DialogResult = true; };
            btns.Add(b);
        }
        panel.Children.Add(DialogBase.Buttons([.. btns]));
        w.Content = panel;
        w.ShowDialog();
        return result;
    }
}
