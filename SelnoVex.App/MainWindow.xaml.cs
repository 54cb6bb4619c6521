/*
 * Runs the main window: a side column of navigation radio buttons whose Checked handler swaps page
 * views into the Host content area, with pages limited by admin role and by Pro edition. Page
 * views are created on first visit, kept in fields, and set back to null when the Pro state
 * changes or a different user signs in, so they are rebuilt on the next visit. In the constructor,
 * ApplyUser picks the start page before RefreshLicense first records the Pro state. The static
 * Toast finds this window and shows a message for 2.6 seconds. The width of the navigation column
 * follows the window width until the user presses the collapse toggle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SelnoVex.App.Dialogs;
using SelnoVex.App.Views;
using SelnoVex.Core.Data;
using SelnoVex.Core.Model;
// using SelnoVex.Core.Rendering;  (no such namespace; nothing in this file needs it)

namespace SelnoVex.App;

/// <summary>Shell: left navigation + content area + toast. Designer for template editing, Station and Products for staff.</summary>
public partial class MainWindow : Window
{
    // Pages that need Pro, with the feature name shown when asking to upgrade.
    private static readonly Dictionary<string, string> ProPages = new() {
        ["weigh"] = "Weigh & Pack with a scale",
        ["packs"] = "Pack records",
        ["station"] = "The staff print station",
        ["products"] = "Products",
        ["history"] = "Print history",
    };

    /// <summary>
    /// Page caches filled by Nav_Checked; null means the page is built again on its next visit.
    /// </summary>
    private DesignerView? _designer;
    private PrintStationView? _station;
    private ProductsView? _products;
    private HistoryView? _history;
    private SettingsView? _settings;
    private WeighPackView? _weigh;
    private PackRecordsView? _packs;

    /// <summary>
    /// Null means the width comes from the window (wide from 1250 px up); once the toggle is
    /// pressed, resizing no longer changes it.
    /// </summary>
    private bool? _userNavWide;     // explicit choice from the collapse toggle
    /// <summary>
    /// Null until the first RefreshLicense, so that first call never counts as a change in Pro
    /// state.
    /// </summary>
    private bool? _wasPro;           // to refresh pro-only pages when the license changes

    public MainWindow(string? openFile = null)
    {
        InitializeComponent();
        FitToScreen();
        SizeChanged += (_, _) => ApplyNavLayout();
        _toastTimer.Tick += (_, _) => { ToastBox.Visibility = Visibility.Collapsed; _toastTimer.Stop(); };
        // Checking a nav button here raises Nav_Checked, which puts a page in Host; the named
        // controls must already exist from InitializeComponent.
        ApplyUser();
        RefreshLicense();
        // If Designer was already checked as the free-edition start page, it is not raised again,
        // but _designer already exists either way.
        if (!string.IsNullOrEmpty(openFile) && AppServices.IsAdmin)
        {
            NavDesigner.IsChecked = true;
            _designer!.OpenFile(openFile);
        }
        // Closing is cancelled when the designer holds changes the user chooses not to discard.
        Closing += (_, e) => { if (_designer is not null && !_designer.ConfirmDiscard()) e.Cancel = true; };
        // Queued onto this window's dispatcher so Toast sets controls on the UI thread.
        AppServices.HotFolder.Log += msg => Dispatcher.BeginInvoke(() => Toast(msg));
        Closed += (_, _) => { ProServices.StopScale(); ProServices.Epos?.Dispose(); };
    }

    // Size the window to the user's screen — modest laptops get a maximised window so every
    // page fits; big screens get ~92 %. The layout has no hard minimum, so it never overflows.
    private void FitToScreen()
    {
        var area = SystemParameters.WorkArea;
        // Example: a 1366×728 work area gives a maximised 1366×728 window; 1920×1040 keeps the
        // XAML 1440×900, as 92% would be 1766×957.
        if (area.Width < 1400 || area.Height < 860)
        {
            Width = Math.Min(Width, area.Width);
            Height = Math.Min(Height, area.Height);
            WindowState = WindowState.Maximized;
        }
        else
        {
            Width = Math.Min(Width, area.Width * 0.92);
            Height = Math.Min(Height, area.Height * 0.92);
        }
    }

    private void ApplyNavLayout()
    {
        // Example: with no toggle choice, a window 1200 px wide gets the 60 px icon-only column.
        bool wide = _userNavWide ?? ActualWidth >= 1250;
        NavCol.Width = new GridLength(wide ? 200 : 60);
        NavLogo.Visibility = BrandText.Visibility = NavFooter.Visibility =
            wide ? Visibility.Visible : Visibility.Collapsed;
        foreach (var rb in NavItems.Children.OfType<RadioButton>())
        {
            // Only buttons holding an icon and a text label are changed; the Border children are
            // the Pro badges that RefreshLicense adds.
            if (rb.Content is not StackPanel sp || sp.Children.Count <= 1 || sp.Children[1] is not TextBlock label) continue;
            label.Visibility = wide ? Visibility.Visible : Visibility.Collapsed;
            foreach (var b in sp.Children.OfType<Border>()) b.Visibility = wide ? Visibility.Visible : Visibility.Collapsed;
            rb.ToolTip = wide ? null : label.Text;   // tooltips when collapsed
        }
    }

    /// <summary>
    /// Flips the current state: a column under 100 px (the 60 px narrow one) becomes wide, and a
    /// 200 px column becomes narrow.
    /// </summary>
    private void NavToggle_Click(object s, RoutedEventArgs e) { _userNavWide = NavCol.Width.Value < 100; ApplyNavLayout(); }

    public void OpenInDesigner(LabelDocument doc)
    {
        if (!AppServices.IsAdmin) return;
        NavDesigner.IsChecked = true;
        // If the user keeps unsaved work, the designer is shown but the given document is not
        // loaded.
        if (_designer is not null && _designer.ConfirmDiscard()) _designer.Load(doc, null, false);
    }

    public static void Toast(string message)
    {
        // Does nothing while the application's main window is not a MainWindow.
        if (Application.Current?.MainWindow is not MainWindow m) return;
        m.ToastText.Text = message;
        m.ToastBox.Visibility = Visibility.Visible;
        // Stopping before starting restarts the full 2.6 s countdown for each new message.
        m._toastTimer.Stop(); m._toastTimer.Start();
    }
    private readonly System.Windows.Threading.DispatcherTimer _toastTimer = new() { Interval = TimeSpan.FromSeconds(2.6) };

    /// <summary>Reloads Weigh &amp; Pack, the print station or the products page when it is the one
    /// showing, so an automatic EPOS import's prices are used at once.</summary>
    public static void RefreshProductPages()
    {
        if (Application.Current?.MainWindow is not MainWindow m) return;
        if (m.Host.Content is WeighPackView w) w.Refresh();
        else if (m.Host.Content is PrintStationView s) s.Refresh();
        else if (m.Host.Content is ProductsView p) p.Refresh();
    }

    public void ApplyUser()
    {
        bool admin = AppServices.IsAdmin;
        // Staff lose Products, Settings and Designer from the navigation.
        NavProducts.Visibility = NavSettings.Visibility = admin ? Visibility.Visible : Visibility.Collapsed;
        NavDesigner.Visibility = admin ? Visibility.Visible : Visibility.Collapsed;
        var u = AppServices.CurrentUser;
        UserText.Text = u is null ? "" : $"{u.Name} · {(admin ? "Admin" : "Staff")}";
        SignOutLink.Visibility = u is null ? Visibility.Collapsed : Visibility.Visible;
        var company = AppServices.CompanyName;
        CompanyText.Text = string.IsNullOrWhiteSpace(company) ? "by Brightwave Studio" : company;
        // Open Weigh & Pack by default (the daily screen) — or the template designer if that is the choice.
        bool preferDesigner = Edition.IsPro && AppServices.Db.GetSetting("start_page", "weigh") == "designer" && admin;
        // The free edition always starts on the designer. Pro starts on Weigh & Pack unless an
        // admin has saved start_page as "designer".
        if (!Edition.IsPro || preferDesigner) NavDesigner.IsChecked = true;
        else NavWeigh.IsChecked = true;
    }

    // Switching staff must not change the page being viewed.
    public void ApplyUserKeepPage()
    {
        // Changes only the company text, so the checked nav button and cached pages stay as they
        // are.
        var company = AppServices.CompanyName;
        CompanyText.Text = string.IsNullOrWhiteSpace(company) ? "by Brightwave Studio" : company;
    }

    public void RefreshLicense()
    {
        AppServices.RefreshLicense();
        var lic = AppServices.License;
        LicenseText.Text = lic.IsPro ? lic.Message : lic.Message + (lic.IsRegistered ? "\nClick to see Pro" : "\nClick to register");
        bool pro = Edition.IsPro;
        // Badge pro-only nav pages when not Pro
        foreach (var rb in new[] { NavWeigh, NavStation, NavProducts, NavHistory, NavPacks })
            if (rb.Content is StackPanel sp)
            {
                // Old badges are removed first so repeated calls never add a second one;
                // ApplyNavLayout below then shows or hides them with the labels.
                foreach (var old in sp.Children.OfType<Border>().ToList()) sp.Children.Remove(old);
                if (!pro) sp.Children.Add(Edition.Badge());
            }
        // Pro state changed: drop cached pages so they are rebuilt on the next visit.
        if (_wasPro != null && _wasPro != pro)
        {
            // Pages built under the old Pro state are dropped.
            _settings = null; _station = null; _products = null; _history = null; _weigh = null; _packs = null;
            if (Host.Content is not DesignerView)   // don't blow away in-progress work — refresh on next visit
            {
                // Unchecking first makes the next assignment a real change, so Checked fires and
                // Host moves to the designer.
                NavDesigner.IsChecked = false; NavDesigner.IsChecked = true;
            }
            // EPOS starts only on a change into Pro, not on the first call.
            if (pro) ProServices.StartEpos(msg => Dispatcher.BeginInvoke(() => Toast(msg)));
        }
        _wasPro = pro;
        EditionTag.Text = lic.State == Core.Licensing.LicenseState.Licensed ? "PRO"
                        : lic.State == Core.Licensing.LicenseState.Trial ? "PRO TRIAL" : "LITE · FREE";
        ApplyNavLayout();
        UpdateTitle();
        // Printing not allowed gives a dark red badge instead of the theme's hover brush.
        LicenseBadge.Background = AppServices.License.CanPrint
            ? (Brush)FindResource("NavHover")
            : new SolidColorBrush(Color.FromRgb(0x7A, 0x2A, 0x24));
    }

    private void Nav_Checked(object sender, RoutedEventArgs e)
    {
        var tag = (string)((RadioButton)sender).Tag;
        // In the free edition, a Pro page prompts for an upgrade instead of opening.
        if (!Edition.IsPro && ProPages.TryGetValue(tag, out var pageWhat))
        {
            // Defer so we don't mutate the shell layout while handling the nav click.
            var rb = (RadioButton)sender;
            Dispatcher.BeginInvoke(() =>
            {
                // True means the edition changed. Unchecking and then rechecking fires Nav_Checked
                // again, which now opens the page; otherwise the user falls back to the designer.
                bool changed = Edition.RequirePro(this, pageWhat);
                rb.IsChecked = false;
                if (changed) rb.IsChecked = true;
                else NavDesigner.IsChecked = true;
            });
            return;
        }
        switch (tag)
        {
            // The designer is built once and never refreshed on revisits, so open work stays;
            // TitleChanged keeps the window title current.
            case "designer": if (_designer is null) { _designer = new DesignerView(); _designer.TitleChanged += (_, _) => UpdateTitle(); } Host.Content = _designer; break;
            // Other pages are reused but refreshed on every visit so their data is current.
            case "weigh": Host.Content = _weigh ??= new WeighPackView(); _weigh.Refresh(); break;
            case "packs": Host.Content = _packs ??= new PackRecordsView(); _packs.Refresh(); break;
            case "station": Host.Content = _station ??= new PrintStationView(); _station.Refresh(); break;
            case "products": Host.Content = _products ??= new ProductsView(); _products.Refresh(); break;
            case "history": Host.Content = _history ??= new HistoryView(); _history.Refresh(); break;
            case "settings": Host.Content = _settings ??= new SettingsView(this); _settings.Refresh(); break;
        }
        UpdateTitle();
    }

    /// <summary>
    /// The document title appears only while the designer is the shown page.
    /// </summary>
    private void UpdateTitle() => Title = Host.Content == _designer && _designer is not null
        ? $"{_designer.DocumentTitle} — {Edition.ProductName}" : Edition.ProductName;

    public void EditTemplate(long id)
    {
        if (!AppServices.IsAdmin) return;
        NavDesigner.IsChecked = true;
        // Relies on the Checked handler having created _designer when NavDesigner was checked.
        if (_designer!.ConfirmDiscard()) _designer.OpenTemplate(id);
    }

    private void License_Click(object s, MouseButtonEventArgs e)
    {
        if (!Edition.IsRegistered) RegisterWindow.ShowFor(this);
        else if (!Edition.IsPro) UpgradeWindow.ShowFor(this, "");
        else LicenseWindow.ShowFor(this);
        // Run after the dialog so any change it made to the licence shows at once.
        RefreshLicense();
    }

    /// <summary>Theme changed (in Settings): refresh anything drawn with theme colours.</summary>
    public void OnThemeChanged()
    {
        RefreshLicense();
        foreach (var p in new FrameworkElement?[] { _station, _products, _history, _weigh, _packs }) p?.InvalidateVisual();
        _designer?.RefreshTheme();
    }

    private void SignOut_Click(object s, MouseButtonEventArgs e)
    {
        // Unsaved designer work the user keeps cancels the sign-out.
        if (_designer is not null && !_designer.ConfirmDiscard()) return;
        var user = LoginWindow.SignIn(this);
        // A cancelled sign-in leaves the current user signed in.
        if (user is null) return;
        AppServices.CurrentUser = user;
        AppServices.Db.AuditUser = user.Name;     // label.* audit entries credit the new staff
        // The new user may not see the current page (e.g. staff view).
        _designer = null; _station = null; _products = null; _history = null; _settings = null; _weigh = null; _packs = null;
        // Every page is dropped so the new user's pages are built for their role.
        Host.Content = null;
        // Clearing these makes ApplyUser's IsChecked = true a real change, so Nav_Checked fills
        // Host with a fresh page.
        NavDesigner.IsChecked = false; NavStation.IsChecked = false; NavWeigh.IsChecked = false;
        ApplyUser();
    }
}
