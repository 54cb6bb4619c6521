/*
 * Builds and shows a modal licence dialog over the given owner: a status line, this PC's code with
 * a copy button, a key box with the on-screen keypad underneath, and buttons to buy, fetch,
 * register, trial or save a key. The handlers that change the licence write through AppServices
 * and then call the local Refresh, which rereads AppServices.License to set the status text and
 * colour and to show or hide the register, trial, buy and fetch buttons. Refresh runs once before
 * ShowDialog so the dialog opens in step with the current state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SelnoVex.Core.Licensing;

namespace SelnoVex.App.Dialogs;

/// <summary>
/// Enter, view, or remove the Pro licence key.
/// </summary>
public static class LicenseWindow
{
    public static void ShowFor(Window owner)
    {
        var w = DialogBase.Make(owner, "Licence — SelnoVex Designer", 540);

        var panel = new StackPanel { Margin = new Thickness(22) };
        panel.Children.Add(new TextBlock { Text = "Licence", Style = (Style)Application.Current.FindResource("H1") });

        var status = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 14,
            Margin = new Thickness(0, 4, 0, 12)
        };
        panel.Children.Add(status);

        // This PC's code: the licence is tied to it, which means the user has to be
        // able to read it out.
        var codeRow = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        var copy = new Button { Content = "Copy", Padding = new Thickness(10, 2, 10, 2) };
        copy.Click += (_, _) =>
        {
            // Any exception from copying is swallowed, so the toast appears only when SetText
            // returned normally.
            try { Clipboard.SetText(AppServices.MachineCode); MainWindow.Toast("PC code copied"); }
            catch { }
        };
        DockPanel.SetDock(copy, Dock.Right);
        codeRow.Children.Add(copy);
        var codeText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        codeText.Inlines.Add(new Run("This PC's code:  "));
        codeText.Inlines.Add(new Run(AppServices.MachineCode) { FontWeight = FontWeights.Bold, FontFamily = new System.Windows.Media.FontFamily("Consolas"), FontSize = 16 });
        codeRow.Children.Add(codeText);
        panel.Children.Add(codeRow);

        panel.Children.Add(new TextBlock { Text = "Pro key from Harbourline Software", Margin = new Thickness(0, 0, 0, 4) });
        // The box starts with whatever is stored under "license_key", or empty when nothing is
        // stored, so saving unchanged text keeps the current key.
        var key = new TextBox
        {
            Text = AppServices.Db.GetSetting("license_key", ""),
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 44,
            FontSize = 18,
            FontFamily = new System.Windows.Media.FontFamily("Consolas"),
            AcceptsReturn = false,
            VerticalContentAlignment = VerticalAlignment.Top
        };
        panel.Children.Add(key);
        panel.Children.Add(new TextBlock
        {
            Text = "Type the 20 letters and numbers of your key (the dashes are optional), or paste " +
                   "the key from the email.",
            Style = (Style)Application.Current.FindResource("Hint"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 4, 0, 0)
        });

        // The keypad writes straight into this box at its cursor, so typed and tapped characters
        // go through the same save path.
        panel.Children.Add(KeyPad.For(key));

        panel.Children.Add(new TextBlock
        {
            Text = "Pro is £599 one-off for one PC. Click Buy Pro online: this PC's code " +
                   "is filled in for you, and Pro unlocks here by itself once the order is paid. " +
                   "Questions: support@harbourline.example",
            Style = (Style)Application.Current.FindResource("Hint"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 8, 0, 0)
        });

        var register = new Button { Content = "Register free (Lite)…" };
        var trial = new Button { Content = "Try Pro free for 30 days" };
        var buy = new Button { Content = "Buy Pro online" };
        buy.Click += (_, _) => BuyPro.Open();
        var fetch = new Button { Content = "Get my key" };
        fetch.Click += async (_, _) =>
        {
            // Disabled while the request is awaited so repeated clicks cannot start overlapping
            // fetches; it is turned back on whether or not a key came back.
            fetch.IsEnabled = false;
            var found = await BuyPro.FetchKeyAsync();
            fetch.IsEnabled = true;
            // A null result means no key was returned, and nothing is stored or refreshed.
            if (found is null)
            {
                status.Text =
                    "No paid Pro order for this PC's code yet. If you have just paid, wait a " +
                    "minute and try again.";
                status.Foreground = (Brush)Application.Current.FindResource("Danger");
                return;
            }
            // Fill the box and save, so the user can see what arrived and is unlocked.
            key.Text = found;
            // The key is stored before RefreshLicense and Refresh run, so the status shown
            // afterwards reflects the newly saved key.
            AppServices.Db.SetSetting("license_key", found);
            AppServices.RefreshLicense();
            Refresh();
            MainWindow.Toast("Pro unlocked. Thank you!");
        };
        register.Click += (_, _) =>
        {
            // Refresh runs after the registration window returns, so a completed registration
            // hides the register button and can reveal the trial button.
            RegisterWindow.ShowFor(w);
            Refresh();
        };
        trial.Click += (_, _) =>
        {
            AppServices.StartProTrial();
            Refresh();
            MainWindow.Toast("Pro trial started");
        };
        var save = new Button { Content = "Save key", IsDefault = true, Style = (Style)Application.Current.FindResource("Primary") };
        var closeBtn = new Button { Content = "Close", IsCancel = true };
        save.Click += (_, _) =>
        {
            // Trimmed so spaces around a pasted key are ignored; an empty result means the user
            // wants the key removed.
            var entered = key.Text.Trim();
            // Both time arguments are the current local time, checked against this PC's code.
            var check = LicenseService.Check(entered, DateTime.Now, DateTime.Now, AppServices.MachineCode);
            // Only a non-empty entry that checks as Invalid or LicenseExpired is rejected; an
            // empty entry falls through and clears the stored key, and every other state is saved.
            bool badKey = entered.Length > 0 && check.State is LicenseState.Invalid or LicenseState.LicenseExpired;
            // The checker's own message is shown when the licence expired, when the check reports
            // a machine, or when the text is key-shaped; only text that is none of these gets the
            // generic twenty-character hint.
            if (badKey)
            {
                // The message pinpoints the problem: a wrongly typed character, the wrong
                // PC, or an expired licence, rather than a bare "invalid".
                status.Text = check.State == LicenseState.LicenseExpired || check.Machine.Length > 0
                    ? check.Message
                    : ShortKey.LooksLike(entered)
                        ? check.Message
                        : "This Pro key is not valid. A key has 20 letters and numbers: check each one.";
                status.Foreground = (Brush)Application.Current.FindResource("Danger");
            }
            else
            {
                // What is kept is the normalised key, so it does not matter whether it was
                // typed here or pasted with dashes in.
                if (ShortKey.LooksLike(entered))
                {
                    // Normalising happens only for key-shaped text; anything else is stored as
                    // typed after trimming, and the box is updated to show exactly what was kept.
                    entered = ShortKey.Normalise(entered);
                    key.Text = entered;
                }
                AppServices.Db.SetSetting("license_key", entered);
                AppServices.RefreshLicense();
                Refresh();
                // The toast wording depends only on whether the stored text is empty, not on the
                // resulting licence state.
                MainWindow.Toast(entered.Length > 0 ? "Pro unlocked. Thank you!" : "Pro key removed");
            }
        };
        panel.Children.Add(DialogBase.Buttons(buy, fetch));
        panel.Children.Add(DialogBase.Buttons(register, trial, closeBtn, save));
        w.Content = panel;

        void Refresh()
        {
            // AppServices.License is read once per call, after any RefreshLicense by the caller,
            // so all controls below reflect one snapshot.
            var lic = AppServices.License;
            status.Text = lic.Message;
            status.Foreground = (Brush)Application.Current.FindResource(lic.CanPrint ? "Fg" : "Danger");

            // State-aware actions: offer registering, trialling and buying only when
            // they still make sense.
            register.Visibility = lic.IsRegistered ? Visibility.Collapsed : Visibility.Visible;
            // Trial is offered only to a registered, non-Pro user who has not used a trial yet.
            trial.Visibility = lic.IsRegistered && !lic.IsPro && !lic.TrialUsed
                ? Visibility.Visible : Visibility.Collapsed;
            // The chained assignment gives buy and fetch the same visibility: both are hidden only
            // while the state is Unregistered.
            buy.Visibility = fetch.Visibility = lic.State == LicenseState.Unregistered
                ? Visibility.Collapsed : Visibility.Visible;
            // Keep the trial banner in step.
            if (Application.Current.MainWindow is MainWindow mw) mw.RefreshLicense();
        }
        // The first Refresh must run before ShowDialog, which blocks until the window is closed.
        Refresh();
        w.ShowDialog();
    }
}
