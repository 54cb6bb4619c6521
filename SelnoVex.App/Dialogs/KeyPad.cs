using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;

namespace SelnoVex.App.Dialogs;

/// <summary>
/// Typing licence keys on a touch display is the hard part of the buying flow, so the
/// box gets an on-screen keypad. It writes into the box itself (at the cursor, or over
/// a selection).
/// </summary>
internal static class KeyPad
{
    private static readonly char[][] Rows =
    [
        "1234567890".ToCharArray(),
        "QWERTYUIOP".ToCharArray(),
        "ASDFGHJKL".ToCharArray(),
    ];

    public static FrameworkElement For(TextBox target)
    {
        var panel = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };

        var bar = new StackPanel { Orientation = Orientation.Horizontal };

        // In-app keyboard: written straight into the box below, nothing to find or
        // switch to, and it only shows while this dialog is open.
        var toggle = new System.Windows.Controls.Primitives.ToggleButton
        {
            Content = "⌨  Keyboard", Padding = new Thickness(12, 6, 12, 6), Focusable = false
        };
        // The Windows keyboard is the fallback for users on whatever keyboard they have.
        var windows = new Button
        {
            Content = "Windows keyboard", Padding = new Thickness(12, 6, 12, 6),
            Margin = new Thickness(8, 0, 0, 0), Focusable = false,
            ToolTip = "Opens the Windows on-screen keyboard"
        };
        windows.Click += (_, _) => { OpenWindowsKeyboard(); target.Focus(); };
        bar.Children.Add(toggle);
        bar.Children.Add(windows);
        panel.Children.Add(bar);

        var pad = new StackPanel { Margin = new Thickness(0, 8, 0, 0), Visibility = Visibility.Collapsed };

        void Insert(string text)
        {
            target.Focus();
            int at = target.SelectionStart;
            target.SelectedText = text;           // replaces any selection
            target.SelectionLength = 0;
            target.SelectionStart = at + text.Length;
        }

        foreach (var row in Rows)
        {
            var line = new UniformGrid { Rows = 1, Margin = new Thickness(0, 0, 0, 4) };
            foreach (var c in row)
            {
                var key = new Button
                {
                    Content = c.ToString(),
                    MinHeight = 44, FontSize = 18, FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(2), Focusable = false, Padding = new Thickness(0)
                };
                key.Click += (_, _) => Insert(c.ToString());
                line.Children.Add(key);
            }
            pad.Children.Add(line);
        }

        var main = new Grid { Margin = new Thickness(0, 0, 0, 2) };
        main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
        main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

        var letters = new UniformGrid { Rows = 1 };
        const string seventh = "ZXCVBNM";
        for (int i = 0; i < seventh.Length; i++)
        {
            char c = seventh[i];
            // In its own local (the compiler otherwise shares one capture between lambdas).
            var key = new Button
            {
                Content = c.ToString(),
                MinHeight = 44, FontSize = 18, FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(2), Focusable = false, Padding = new Thickness(0)
            };
            key.Click += (_, _) => Insert(c.ToString());
            letters.Children.Add(key);
        }
        main.Children.Add(letters);

        var edits = new UniformGrid { Rows = 1 };
        var back = new Button
        {
            Content = "⌫", MinHeight = 44, FontSize = 18, Margin = new Thickness(2),
            Focusable = false, ToolTip = "Delete the last character"
        };
        back.Click += (_, _) =>
        {
            target.Focus();
            if (target.SelectionLength > 0) { target.SelectedText = ""; return; }
            int at = target.SelectionStart;
            if (at == 0) return;
            target.Text = target.Text.Remove(at - 1, 1);
            target.SelectionStart = at - 1;
        };
        var clear = new Button
        {
            Content = "Clear", MinHeight = 44, FontSize = 14, Margin = new Thickness(2),
            Focusable = false
        };
        clear.Click += (_, _) => { target.Clear(); target.Focus(); };
        edits.Children.Add(back);
        edits.Children.Add(clear);
        Grid.SetColumn(edits, 1);
        main.Children.Add(edits);
        pad.Children.Add(main);

        panel.Children.Add(pad);

        toggle.Checked += (_, _) =>
        {
            pad.Visibility = Visibility.Visible;
            target.Focus();
            target.SelectionStart = target.Text.Length;
        };
        toggle.Unchecked += (_, _) => pad.Visibility = Visibility.Collapsed;

        return panel;
    }

    /// <summary>
    /// Opens the Windows on-screen keyboard. It is the system's own; we only start the
    /// process.
    /// </summary>
    public static void OpenWindowsKeyboard()
    {
        string windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        // Prefer the native path so a 32-bit shell on a 64-bit PC still finds it, then
        // fall back to plain PATH lookup.
        foreach (var candidate in new[]
                 {
                     Path.Combine(windir, "Sysnative", "osk.exe"),
                     Path.Combine(windir, "System32", "osk.exe"),
                     "osk.exe"
                 })
        {
            try
            {
                if (candidate.Contains('\\') && !File.Exists(candidate)) continue;
                var psi = new System.Diagnostics.ProcessStartInfo(candidate) { UseShellExecute = true };
                System.Diagnostics.Process.Start(psi);
                return;
            }
            catch { }   // try the next candidate
        }
        MainWindow.Toast("The Windows on-screen keyboard could not be opened");
    }
}
