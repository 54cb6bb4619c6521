/*
 * Builds and shows a modal upsell dialog. It contains an optional line naming the blocked feature,
 * a ticked list of what Pro adds, the price and this PC's machine code for buying. The buttons
 * open key entry, open the purchase page or start a trial. The trial is offered only while the
 * license records no trial used; otherwise the buy button becomes the default.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SelnoVex.App.Dialogs;

namespace SelnoVex.App;

/// <summary>
/// Shown when Lite is asked to do something only Pro can do. Unlocks Pro with
/// a key, sends the user to buy it online, or offers the trial.
/// </summary>
public static class UpgradeWindow
{
    /// <summary>What a Pro key unlocks, in plain words.</summary>
    private static readonly string[] ProPoints =
    {
        "All 173 ready-made labels, with offers and pre-printed packs",
        "Products: price lists, categories, offers, reduce to clear",
        "Scales: Weigh & Pack, pack records and traceability",
        "Print from Excel or CSV, use-by and best-before dates worked out for you",
        "GS1-128, DataMatrix, PDF417, ITF-14 and till price barcodes",
        "Courier labels from PDF, ZPL files, automatic printing and EPOS link",
        "As many printers and saved labels as you like, staff sign-in and history"
    };

    public static void ShowFor(Window owner, string feature = "")
    {
        var w = DialogBase.Make(owner, $"SelnoVex Designer Pro", 560);
        var card = new StackPanel { Margin = new Thickness(24) };

        var title = new StackPanel { Orientation = Orientation.Horizontal };
        title.Children.Add(new TextBlock { Text = "This needs Pro", Style = Edition.StyleOf("H1") });
        title.Children.Add(Edition.Badge());
        card.Children.Add(title);

        // The feature line appears only when text is given. Trailing dots are cut and one is added
        // back, so "Print labels..." and "Print labels" both end in a single dot.
        if (!string.IsNullOrWhiteSpace(feature))
            card.Children.Add(new TextBlock
            {
                Text = feature.TrimEnd('.') + ".", TextWrapping = TextWrapping.Wrap,
                FontSize = 15, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 0)
            });

        card.Children.Add(new TextBlock
        {
            Text = "You are using the free Lite edition. Pro adds:",
            TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 6)
        });
        // In each row the tick is docked left at a fixed width and the text fills the rest, so
        // wrapped lines stay aligned beside the tick.
        foreach (string point in ProPoints)
        {
            var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            var tick = new TextBlock { Text = "✓", Foreground = Edition.Res("Accent"), FontWeight = FontWeights.Bold, Width = 20 };
            DockPanel.SetDock(tick, Dock.Left);
            row.Children.Add(tick);
            row.Children.Add(new TextBlock { Text = point, TextWrapping = TextWrapping.Wrap });
            card.Children.Add(row);
        }

        var prices = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 14, 0, 0), FontSize = 14 };
        prices.Inlines.Add(new Run("£599") { FontWeight = FontWeights.Bold, FontSize = 20 });
        prices.Inlines.Add(new Run("  one-off, for one PC. No subscription."));
        card.Children.Add(prices);

        // Buying: a Pro key is tied to one PC by its code, so both the buy
        // link and the manual "enter a key" path need that code in view.
        var buy = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0), Style = Edition.StyleOf("Hint") };
        buy.Inlines.Add(new Run("Buy online: this PC's code ("));
        buy.Inlines.Add(new Run(AppServices.MachineCode) { FontWeight = FontWeights.Bold, FontFamily = new System.Windows.Media.FontFamily("Consolas") });
        buy.Inlines.Add(new Run(") is filled in for you, and Pro unlocks here by itself once the order is paid."));
        card.Children.Add(buy);

        var later = new Button { Content = "Not now", IsCancel = true };
        var key = new Button { Content = "Enter a Pro key…" };
        key.Click += (_, _) =>
        {
            // Once the call returns, the edition is checked again. The dialog closes with true
            // only if Pro is now active; otherwise it stays open.
            LicenseWindow.ShowFor(w);
            if (Edition.IsPro) w.DialogResult = true;
        };
        var buyButton = new Button { Content = "Buy Pro online" };
        buyButton.Click += (_, _) =>
        {
            BuyPro.Open();
            // Closes with false after the purchase page is opened, because Pro is not active yet.
            w.DialogResult = false;
        };
        var buttons = new List<Button> { later, key, buyButton };
        if (!AppServices.License.TrialUsed)
        {
            var trial = new Button { Content = "Try Pro free for 30 days", IsDefault = true, Style = Edition.StyleOf("Primary") };
            trial.Click += (_, _) =>
            {
                // If RequireRegistered returns false, the trial is not started and the dialog
                // stays open.
                if (!Edition.RequireRegistered(w)) return;
                AppServices.StartProTrial();
                if (Application.Current.MainWindow is MainWindow mw) mw.RefreshLicense();
                MainWindow.Toast("Pro trial started: 30 days");
                w.DialogResult = true;
            };
            buttons.Add(trial);
        }

        // When the trial button is absent, Buy becomes the default and primary button, so there is
        // one default button in either case.
        if (AppServices.License.TrialUsed)
        {
            buyButton.IsDefault = true;
            buyButton.Style = Edition.StyleOf("Primary");
        }
        card.Children.Add(DialogBase.Buttons(buttons.ToArray()));

        w.Content = card;
        w.ShowDialog();
    }
}
