/*
 * Shows a modal sign-in for the active users and returns the chosen user only when the typed PIN
 * verifies against that user's stored hash. It returns null when no user is active or when the
 * dialog is closed or cancelled. The click handler keeps the wrong-try count in a local captured
 * by its closure. A successful sign-in stores the user's name as "last_user", and that value
 * preselects the same person next time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelnoVex.Core.Data;

namespace SelnoVex.App.Dialogs;

/// <summary>Start-up sign-in: pick the person and type their PIN.</summary>
public static class LoginWindow
{
    public static AppUser? SignIn(Window? owner = null)
    {
        var users = AppServices.Db.ListUsers().Where(u => u.Active).ToList();
        // With no active users, the dialog is not shown, and the result is the same null as a
        // cancel.
        if (users.Count == 0) return null;
        var w = DialogBase.Make(owner, "Sign in — SelnoVex Designer Pro", 380);
        w.ShowInTaskbar = true;
        w.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/app.ico"));
        var panel = new StackPanel { Margin = new Thickness(22) };
        var logo = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 16) };
        logo.Children.Add(new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/logo.png")), Width = 36, Height = 36 });
        logo.Children.Add(new TextBlock { Text = "  SelnoVex Designer Pro", FontSize = 20, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center });
        panel.Children.Add(logo);
        panel.Children.Add(new TextBlock { Text = "Who are you?", Margin = new Thickness(0, 0, 0, 4) });
        var who = new ComboBox { ItemsSource = users, FontSize = 15 };
        var last = AppServices.Db.GetSetting("last_user");
        // Matching is by Name. A missing setting or an unknown name falls back to the first active
        // user.
        who.SelectedItem = users.FirstOrDefault(u => u.Name == last) ?? users[0];
        panel.Children.Add(who);
        panel.Children.Add(new TextBlock { Text = "PIN", Margin = new Thickness(0, 12, 0, 4) });
        var pin = new PasswordBox { FontSize = 18, MaxLength = 8 };
        panel.Children.Add(pin);
        var err = new TextBlock { Foreground = (Brush)Application.Current.FindResource("Danger"), Margin = new Thickness(0, 8, 0, 0) };
        panel.Children.Add(err);
        var ok = new Button { Content = "Sign in", IsDefault = true, Style = (Style)Application.Current.FindResource("Primary") };
        var cancel = new Button { Content = owner == null ? "Close" : "Cancel", IsCancel = true };
        // Both locals are captured by the handler and live as long as the dialog does.
        AppUser? result = null;
        int fails = 0;
        ok.Click += async (_, _) =>
        {
            // With nothing selected, the click is ignored and does not count as a failure.
            if (who.SelectedItem is not AppUser u) return;
            if (Database.VerifyPin(pin.Password, u.PinHash))
            {
                result = u;
                AppServices.Db.SetSetting("last_user", u.Name);
                w.DialogResult = true;
            }
            else
            {
                // The first and second wrong PINs only show the message. The third disables Sign
                // in.
                fails++;
                pin.Clear();
                err.Text = "That PIN is not right.";
                if (fails >= 3)      // light brute-force damping
                {
                    ok.IsEnabled = false;
                    err.Text = "Too many tries. Wait 10 seconds.";
                    // Awaiting keeps the UI responsive during the pause. Afterwards the count
                    // restarts at 0, so the next three wrong tries trigger another pause.
                    await Task.Delay(10_000);
                    ok.IsEnabled = true;
                    err.Text = "";
                    fails = 0;
                }
                pin.Focus();
            }
        };
        panel.Children.Add(DialogBase.Buttons(cancel, ok));
        w.Content = panel;
        w.Loaded += (_, _) => pin.Focus();
        // ShowDialog returns true only after the handler has set result, so a non-null user comes
        // back only on a verified PIN.
        return w.ShowDialog() == true ? result : null;
    }
}
