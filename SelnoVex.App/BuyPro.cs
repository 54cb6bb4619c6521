/*
 * Opening the shop records a pending-purchase time and starts a background poll that asks the key
 * endpoint about this machine code. At start-up, CheckAtStart resumes a shorter poll when the
 * licence is not valid and that record is under 30 days old. When a poll gets a key that verifies
 * against this machine code, it saves the key on the UI thread, clears the pending record,
 * refreshes the licence and stops. Only one poll runs at a time, because starting a new one
 * cancels the last.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using SelnoVex.Core.Licensing;

namespace SelnoVex.App;

/// <summary>
/// Paying for Pro from inside the app.
/// Buying straight from the program opens the shop in the browser and remembers
/// that this happened; the app then asks the shop each time it starts, or keeps
/// asking while it is open, until the shop has the order and hands the key over.
/// The key is built on the shop's own server, so nothing secret travels in the program.
/// </summary>
public static class BuyPro
{
    public const string ShopUrl = "https://labelshop.example/?buy-pro=1&pc=";
    public static readonly string KeyUrl = ServiceSettings.At("https://labelshop.example/wp-json/selnovex/v1/pro-key?pc=");
    const string PendingSetting = "buy_pro_started";
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    static System.Threading.CancellationTokenSource? _watch;

    public static void Open()
    {
        // The machine code is escaped because it goes into a query string.
        var url = ShopUrl + Uri.EscapeDataString(AppServices.MachineCode);
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex)
        {
            App.Log("Buy Pro: " + ex.Message);
            MessageBox.Show("Open this address in your browser:\n" + url, Edition.ProductName);
        }
        // Recorded even when the browser failed to open, so a restart still resumes polling. It is
        // stored as UTC round-trip text, which matches the UtcNow comparison in CheckAtStart.
        AppServices.Db.SetSetting(PendingSetting, DateTime.UtcNow.ToString("o"));
        Watch(TimeSpan.FromMinutes(45));
        MainWindow.Toast("Pay in the browser: Pro unlocks here by itself when the order is paid");
    }

    /// <summary>Called when the app starts: if a purchase was left unfinished, ask once more for ten minutes.</summary>
    public static void CheckAtStart()
    {
        // Only chase a key where the app is still missing this PC's own key.
        if (AppServices.License?.State == LicenseState.Licensed) return;
        var pending = AppServices.Db.GetSetting(PendingSetting, "");
        // An empty or unreadable setting, which is what Apply leaves after success, means no
        // purchase is pending.
        if (!DateTime.TryParse(pending, null, System.Globalization.DateTimeStyles.RoundtripKind, out var t)) return;
        if (DateTime.UtcNow - t > TimeSpan.FromDays(30)) return;   // do not keep asking for ever
        Watch(TimeSpan.FromMinutes(10));
    }

    static void Watch(TimeSpan forHowLong)
    {
        // Cancels the earlier poll, which exits at its next loop check or delay. A fetch that is
        // already running still finishes.
        _watch?.Cancel();
        // The token source cancels itself after forHowLong. A 45-minute watch polling every 30
        // seconds therefore makes roughly 90 requests at most.
        var cts = _watch = new System.Threading.CancellationTokenSource(forHowLong);
        _ = Task.Run(async () =>
        {
            while (!cts.IsCancellationRequested)
            {
                var key = await FetchKeyAsync();
                if (key != null)
                {
                    // Apply changes settings and windows, so it is marshalled to the UI thread.
                    Application.Current?.Dispatcher.Invoke(() => Apply(key));
                    return;
                }
                // The delay observes the token, so the time limit or a cancel ends the loop
                // without waiting out the 30 seconds.
                try { await Task.Delay(TimeSpan.FromSeconds(30), cts.Token); }
                catch (TaskCanceledException) { return; }
            }
        });
    }

    /// <summary>The order's key for this PC, or null if the order has not been paid yet.</summary>
    public static async Task<string?> FetchKeyAsync()
    {
        try
        {
            // Network, HTTP-status and JSON errors are all logged and turned into null, so the
            // poll simply tries again.
            var body = await Http.GetStringAsync(KeyUrl + Uri.EscapeDataString(AppServices.MachineCode));
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.TryGetProperty("ok", out var ok) && ok.GetBoolean()
                && doc.RootElement.TryGetProperty("key", out var k))
            {
                var key = k.GetString();
                // A key is accepted only if it verifies against this machine code, and it is
                // returned in normalised form.
                if (ShortKey.Verify(key, AppServices.MachineCode).Ok)
                    return ShortKey.Normalise(key!);
            }
        }
        catch (Exception ex) { App.Log("Pro key check: " + ex.Message); }
        return null;
    }

    static void Apply(string key)
    {
        AppServices.Db.SetSetting("license_key", key);
        AppServices.Db.SetSetting(PendingSetting, "");
        AppServices.RefreshLicense();
        // Refreshes the main window's licence display as well as the stored licence.
        if (Application.Current.MainWindow is MainWindow mw) mw.RefreshLicense();
        MainWindow.Toast("Pro unlocked. Thank you!");
        App.Log("Pro key received from the shop and saved.");
    }
}
