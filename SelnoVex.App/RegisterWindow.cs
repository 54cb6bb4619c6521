/*
 * Shows a modal registration dialog whose body swaps between three panels: details, emailed code
 * and manual key. ShowFor builds a fixed header, an error line and a content holder. Nested local
 * functions then rebuild the holder's content, sharing the captured detail values and the
 * ShowError helper. Details are posted with action "start". On success the code panel posts action
 * "confirm" and passes the returned key to SaveKey, the same check-and-store path the manual panel
 * uses. SaveKey stores a key only when it validates against this PC's machine code, then refreshes
 * the app's license state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SelnoVex.App.Dialogs;
using SelnoVex.Core.Licensing;

namespace SelnoVex.App;

/// <summary>Free registration: the details are sent and confirmed with a code
/// emailed to the user, or a key is typed in or opened from a file.</summary>
public static class RegisterWindow
{
    /// <summary>
    /// Choices for the business-type list. The first entry is the preselected default, and the
    /// selected text is posted as shop_type.
    /// </summary>
    private static readonly string[] Shops = { "Grocery or convenience", "Butcher, deli or bakery", "Café, restaurant or takeaway",
        "Clothing or gifts", "Health or beauty", "Phone or repair shop", "Warehouse or online seller", "Office", "Other" };

    /// <summary>Check a registration key and keep it. Returns "" on success,
    /// else the reason.</summary>
    public static string SaveKey(string key)
    {
        // Null becomes empty, and whitespace around a pasted or file-loaded key is removed, so the
        // same string is both checked and stored.
        key = (key ?? "").Trim();
        var result = LicenseService.CheckLite(key, AppServices.MachineCode);
        // An invalid key is not stored, so any key already saved stays in place. The check's
        // message goes back to the caller to display.
        if (result.State != LicenseState.Lite) return result.Message;
        // Reached only for a valid key. Callers treat the empty string returned at the end as
        // success.
        AppServices.Db.SetSetting("lite_key", key);
        // The key carries the customer name, which fills in the company name
        // if none was set.
        if (string.IsNullOrWhiteSpace(AppServices.CompanyName) && result.Customer.Length > 0)
            AppServices.CompanyName = result.Customer;
        // Refreshes the shared license state first, then the main window's view of it.
        AppServices.RefreshLicense();
        // The second refresh is skipped if the main window is not a MainWindow.
        if (Application.Current.MainWindow is MainWindow mw) mw.RefreshLicense();
        return "";
    }

    /// <summary>
    /// Builds the dialog, shows the details step and blocks until the window closes, by Later, the
    /// cancel key or Done.
    /// </summary>
    public static void ShowFor(Window owner)
    {
        var w = DialogBase.Make(owner, "Register — SelnoVex Designer Lite", 560);
        var card = new StackPanel { Margin = new Thickness(24) };
        w.Content = card;

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        titleRow.Children.Add(new Image
        {
            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/logo.png", UriKind.Absolute)),
            Width = 40, Height = 40
        });
        titleRow.Children.Add(new TextBlock
        {
            Text = "  Register for free", FontSize = 22, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center
        });
        card.Children.Add(titleRow);
        card.Children.Add(new TextBlock
        {
            Text = "SelnoVex Designer Lite is free. Register once on this PC to save and print labels.",
            TextWrapping = TextWrapping.Wrap, FontSize = 14, Margin = new Thickness(0, 0, 0, 12)
        });
        // The Windows on-screen keyboard, for touch screens with no keyboard.
        var openKeyboard = new Button
        {
            Content = "⌨  On-screen keyboard",
            Padding = new Thickness(12, 5, 12, 5),
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 0, 0, 10),
            Focusable = false,
            ToolTip = "For a touch screen with no keyboard"
        };
        openKeyboard.Click += (_, _) => KeyPad.OpenWindowsKeyboard();
        card.Children.Add(openKeyboard);

        // One error line is shared by all steps. It stays collapsed until ShowError gets non-empty
        // text, and each step clears it on entry.
        var error = new TextBlock
        {
            Foreground = Edition.Res("Danger"), TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 8), Visibility = Visibility.Collapsed
        };
        card.Children.Add(error);
        void ShowError(string text)
        {
            error.Text = text;
            error.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        // Each step replaces this holder's content, so only one step's panel exists at a time
        // while the header and error line stay.
        var body = new ContentControl { Focusable = false };
        card.Children.Add(body);

        // Carried between the steps, so going Back does not lose what was typed.
        string email = "", name = "", business = AppServices.CompanyName, phone = AppServices.CompanyPhone,
            shop = Shops[0];
        // These values are overwritten from the boxes only when "Email me a code" is pressed, even
        // if validation then fails. A rebuilt details step therefore shows what was last
        // submitted.
        bool marketing = false;

        // Adds a bold label and a text box to the panel and returns the box. The max argument
        // becomes the box's MaxLength, 160 unless given.
        TextBox Field(Panel p, string label, string value = "", int max = 160)
        {
            p.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 8, 0, 3), FontWeight = FontWeights.SemiBold });
            var t = new TextBox { Text = value, MaxLength = max, FontSize = 14, Padding = new Thickness(6, 5, 6, 5) };
            p.Children.Add(t);
            return t;
        }

        // ---- step 1: details ------------------------------------------
        void ShowDetails()
        {
            // Clears any error left by another step before the panel is rebuilt from the captured
            // values.
            ShowError("");
            var p = new StackPanel();
            TextBox nameBox = Field(p, "Your name", name, 120);
            TextBox businessBox = Field(p, "Business name", business);
            TextBox emailBox = Field(p, "Email (a code is sent to it)", email, 190);
            TextBox phoneBox = Field(p, "Phone (optional)", phone, 40);
            p.Children.Add(new TextBlock { Text = "Type of business", Margin = new Thickness(0, 8, 0, 3), FontWeight = FontWeights.SemiBold });
            ComboBox shopBox = new() { ItemsSource = Shops, SelectedItem = shop, FontSize = 14 };
            p.Children.Add(shopBox);
            CheckBox news = new() { IsChecked = marketing, Margin = new Thickness(0, 12, 0, 0) };
            news.Content = new TextBlock { Text = "Send me news and offers from GarsaVik by email. You can stop these at any time.", TextWrapping = TextWrapping.Wrap };
            p.Children.Add(news);
            p.Children.Add(new TextBlock
            {
                Style = Edition.StyleOf("Hint"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0),
                Text = "Your details go to GarsaVik Ltd to register the software and, only if you tick the box, to send news and offers."
            });

            var manual = new Button { Content = "I already have a key / no internet" };
            manual.Click += (_, _) => ShowManual();
            var ok = new Button { Content = "Email me a code", IsDefault = true, Style = Edition.StyleOf("Primary") };
            ok.Click += async (_, _) =>
            {
                name = nameBox.Text.Trim();
                business = businessBox.Text.Trim();
                email = emailBox.Text.Trim();
                phone = phoneBox.Text.Trim();
                shop = shopBox.SelectedItem as string ?? "";
                marketing = news.IsChecked == true;
                // Name and business are required after trimming. Phone may be empty.
                if (name.Length == 0 || business.Length == 0)
                {
                    ShowError("Enter your name and your business name.");
                    return;
                }
                if (!email.Contains('@') || !email.Contains('.'))
                {
                    ShowError("Enter a real email address. The code is sent to it.");
                    return;
                }
                // The button is disabled while the request is awaited, so a second click cannot
                // send a second start request. It is restored whatever the outcome.
                ok.IsEnabled = false;
                ok.Content = "Sending…";
                // The key part of the result is discarded at this step. Only the success flag and
                // the message are used.
                var (good, _, msg) = await RegistrationClient.PostAsync(new Dictionary<string, string>
                {
                    ["action"] = "start", ["name"] = name, ["business"] = business, ["email"] = email,
                    ["phone"] = phone, ["shop_type"] = shop, ["marketing"] = marketing ? "1" : "0"
                });
                ok.IsEnabled = true;
                ok.Content = "Email me a code";
                // Success moves to the code step, which reads the captured email. Failure stays
                // here and shows the returned message.
                if (good) ShowConfirm();
                else ShowError(msg);
            };

            // Later is the cancel button, so it closes the dialog without registering.
            p.Children.Add(DialogBase.Buttons(new Button { Content = "Later", IsCancel = true }, manual, ok));
            body.Content = p;
            nameBox.Focus();
        }

        // ---- step 2: the code from the email --------------------------
        void ShowConfirm()
        {
            ShowError("");
            var p = new StackPanel();
            p.Children.Add(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap, FontSize = 14,
                Text = "We sent a 6-digit code to " + email + ". It can take a minute; check the junk folder too."
            });
            // Limited to six characters to match the six-digit code. The text is trimmed but not
            // otherwise checked before it is sent.
            TextBox code = Field(p, "Code from the email", "", 6);
            code.FontSize = 22;
            code.Width = 150;
            code.HorizontalAlignment = HorizontalAlignment.Left;
            code.FontFamily = new System.Windows.Media.FontFamily("Consolas");
            var back = new Button { Content = "Back" };
            // Back rebuilds the details step from the captured values, so the details can be
            // changed and a new code requested.
            back.Click += (_, _) => ShowDetails();
            var ok = new Button { Content = "Finish", IsDefault = true, Style = Edition.StyleOf("Primary") };
            ok.Click += async (_, _) =>
            {
                ok.IsEnabled = false;
                // Sends the email captured at the details step together with the typed code. On
                // success the key comes back in the result.
                var (good, key, msg) = await RegistrationClient.PostAsync(new Dictionary<string, string>
                {
                    ["action"] = "confirm", ["email"] = email, ["code"] = code.Text.Trim()
                });
                ok.IsEnabled = true;
                if (!good)
                {
                    ShowError(msg);
                    return;
                }
                // The returned key still goes through SaveKey, so a key that fails the local check
                // is shown as an error and not stored.
                string saved = SaveKey(key);
                if (saved.Length > 0) ShowError(saved);
                else Done();
            };
            p.Children.Add(DialogBase.Buttons(back, ok));
            body.Content = p;
            code.Focus();
        }

        // ---- step 3: key typed in, or brought back by USB -------------
        void ShowManual()
        {
            ShowError("");
            var p = new StackPanel();
            p.Children.Add(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = "No internet on this PC? Register on a phone or another PC, then bring the key here."
            });
            // The steps show the same machine code that SaveKey passes to the key check.
            var steps = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
            steps.Inlines.Add(new Run("1. Open  "));
            steps.Inlines.Add(new Run(RegistrationClient.WebPage) { FontWeight = FontWeights.SemiBold });
            steps.Inlines.Add(new Run("\n2. Enter this PC's code:  "));
            steps.Inlines.Add(new Run(AppServices.MachineCode) { FontWeight = FontWeights.Bold, FontFamily = new System.Windows.Media.FontFamily("Consolas"), FontSize = 16 });
            steps.Inlines.Add(new Run("\n3. Paste the key below, or open the key file from a USB stick."));
            p.Children.Add(steps);

            // Allows up to 2000 characters, wrapped over several lines, so a long pasted key fits.
            TextBox key = Field(p, "Registration key", "", 2000);
            key.TextWrapping = TextWrapping.Wrap;
            key.MinHeight = 64;
            key.FontFamily = new System.Windows.Media.FontFamily("Consolas");
            key.VerticalContentAlignment = VerticalAlignment.Top;

            var open = new Button { Content = "Open key file…" };
            open.Click += (_, _) =>
            {
                var dlg = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "SelnoVex key (*.plkey;*.txt)|*.plkey;*.txt|All files|*.*"
                };
                if (dlg.ShowDialog(w) != true) return;
                try
                {
                    // Loading a file only fills the box; the key is checked and stored when
                    // Register is pressed. Trimming drops any trailing newline in the file.
                    key.Text = System.IO.File.ReadAllText(dlg.FileName).Trim();
                }
                catch (Exception ex)
                {
                    // A failed read shows the exception's message and leaves the box as it was.
                    ShowError("This file cannot be read: " + ex.Message);
                }
            };
            var back = new Button { Content = "Back" };
            back.Click += (_, _) => ShowDetails();
            var ok = new Button { Content = "Register", IsDefault = true, Style = Edition.StyleOf("Primary") };
            ok.Click += (_, _) =>
            {
                // Uses the same check-and-store path as the emailed route, with no network call.
                string saved = SaveKey(key.Text);
                if (saved.Length > 0) ShowError(saved);
                else Done();
            };
            p.Children.Add(DialogBase.Buttons(open, back, ok));
            body.Content = p;
            key.Focus();
        }

        // Both routes finish here. Setting DialogResult on a window shown with ShowDialog closes
        // it and makes ShowDialog return true.
        void Done()
        {
            MainWindow.Toast("Registered. Thank you!");
            w.DialogResult = true;
        }

        // The first step must fill the body before ShowDialog, which does not return until the
        // window closes.
        ShowDetails();
        w.ShowDialog();
    }
}
