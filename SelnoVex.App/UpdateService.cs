/*
 * Wraps Velopack's UpdateManager for three uses: status properties, a check-and-download that
 * returns a user-facing message or null, and a restart that applies a downloaded update. Each call
 * builds a fresh manager for the same feed. The only shared state is a busy flag that stops
 * overlapping checks. The background check waits, runs quietly, and shows a toast only when an
 * update was downloaded.
 */
using System.Windows.Threading;
using Velopack;
using Velopack.Sources;

namespace SelnoVex.App;

// Keeps the installed app up to date through Velopack: checks the download folder for newer
// versions, downloads them and applies them on restart.
public static class UpdateService
{
    public static readonly string FeedUrl = Environment.GetEnvironmentVariable("SELNOVEX_UPDATE_FEED") is { Length: > 0 } feed
        ? feed : "https://garsavik.co.uk/downloads/selnovex-designer/";
    /// <summary>
    /// Set for the whole check and cleared in finally, including when the check throws.
    /// </summary>
    private static bool _busy;
    private static readonly object _busyLock = new();

    /// <summary>
    /// Any failure creating the manager or reading its state reports false (or a null version)
    /// instead of throwing.
    /// </summary>
    public static bool IsInstalled { get { try { return new UpdateManager(FeedUrl).IsInstalled; } catch { return false; } } }
    public static string? InstalledVersion { get { try { var mgr = new UpdateManager(FeedUrl); return mgr.IsInstalled ? mgr.CurrentVersion?.ToString() : null; } catch { return null; } } }

    public static async Task<string?> CheckAndDownloadAsync(bool quiet = false)
    {
        // In quiet mode every outcome except a finished download returns null, so callers can show
        // whatever comes back.
        lock (_busyLock)
        {
            if (_busy) return quiet ? null : "Already checking for updates…";
            _busy = true;
        }
        try
        {
            var mgr = new UpdateManager(FeedUrl);
            if (!mgr.IsInstalled)
                return quiet ? null : "This copy was not installed with Setup, so it cannot update itself. Download the latest version from garsavik.co.uk.";
            var info = await mgr.CheckForUpdatesAsync();
            if (info is null)
            {
                // Nothing to install; say which version this is.
                return quiet ? null : $"You have the latest version ({mgr.CurrentVersion}).";
            }
            await mgr.DownloadUpdatesAsync(info);
            App.Log($"Update {info.TargetFullRelease.Version} downloaded; it installs at the next start.");
            return $"Version {info.TargetFullRelease.Version} is ready. It installs the next time you start SelnoVex Designer.";
        }
        catch (Exception ex) { App.Log("Update check: " + ex.Message); return quiet ? null : "Could not check for updates: " + ex.Message; }
        finally { lock (_busyLock) _busy = false; }
    }

    public static void StartBackgroundCheck()
    {
        if (!IsInstalled) return;
        _ = Task.Run(async () =>
        {
            await Task.Delay(TimeSpan.FromSeconds(60));
            var msg = await CheckAndDownloadAsync(quiet: true);
            // This runs on a thread-pool thread, so the toast is marshalled to the UI thread;
            // Current may be null once the application has closed.
            if (msg is not null)
                System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() => MainWindow.Toast(msg)));
        });
    }

    public static bool RestartToUpdate()
    {
        try
        {
            var mgr = new UpdateManager(FeedUrl);
            var asset = mgr.UpdatePendingRestart;
            // Null when no downloaded update is waiting, so there is nothing to apply.
            if (asset is null) return false;
            mgr.ApplyUpdatesAndRestart(asset);
            return true;
        }
        catch (Exception ex) { App.Log("Restart to update: " + ex.Message); return false; }
    }
}
