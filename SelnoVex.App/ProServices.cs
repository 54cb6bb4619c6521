/*
 * Gathers app-wide weighing and till state. Scale and station settings are stored as JSON setting
 * rows and read afresh on every get, and the scale and EPOS watcher are started from them. A
 * cached checksum of two app assemblies and a manager-PIN check for restricted actions complete
 * it.
 */
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using SelnoVex.App.Dialogs;
using SelnoVex.Core.Weighing;
using Velopack;

namespace SelnoVex.App;

/// <summary>The Pro edition around the shared engine: the weighing room, the
/// till, managers, stock, variable data, hot folders and self-update.</summary>
public static class ProServices
{
    public static ScaleService Scale { get; } = new();
    public static EposWatcher? Epos { get; private set; }

    // station / scale settings, kept as stored rows
    public static ScaleSettings ScaleSettings
    {
        // Each get parses a new object from the stored row, so an edit to it lasts only if the
        // object is assigned back through the setter.
        get => ScaleSettings.FromJson(AppServices.Db.GetSetting("scale_settings", ""));
        set => AppServices.Db.SetSetting("scale_settings", value.ToJson());
    }

    public static StationSettings Station
    {
        get
        {
            // Unreadable JSON, or a null result, gives default StationSettings.
            try { return JsonSerializer.Deserialize<StationSettings>(AppServices.Db.GetSetting("station_settings", "{}")) ?? new StationSettings(); }
            catch { return new StationSettings(); }
        }
        set => AppServices.Db.SetSetting("station_settings", JsonSerializer.Serialize(value));
    }

    public static bool ScaleStarted { get; private set; }

    public static void StartScale()
    {
        Scale.Start(ScaleSettings);
        ScaleStarted = true;
    }

    public static void StopScale()
    {
        Scale.Stop();
        ScaleStarted = false;
    }

    public static void StartEpos(Action<string> log)
    {
        // Any previous watcher is disposed first; when watching is off or no folder is set, Epos
        // stays null.
        Epos?.Dispose();
        Epos = null;
        var s = Station;
        if (!s.EposWatch || string.IsNullOrWhiteSpace(s.EposFolder)) return;
        Epos = new EposWatcher(AppServices.Db);
        Epos.Log += log;
        // New prices reach the page that is open now; the others reload when they are next shown.
        Epos.Imported += _ => Application.Current?.Dispatcher.BeginInvoke(MainWindow.RefreshProductPages);
        Epos.Start(s.EposFolder);
    }

    /// <summary>
    /// ToString(3) gives major.minor.build; the literal is returned when the assembly has no
    /// version.
    /// </summary>
    public static string Version => Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "2.0.0";

    // A checksum of the application's own files. Single-file builds have no
    // separate files to read.
    private static string? _checksum;
    public static string Checksum
    {
        get
        {
            // The first result is kept for the life of the process, including the single-file and
            // unavailable texts.
            if (_checksum != null) return _checksum;
            try
            {
                using var sha = SHA256.Create();
                var dir = AppContext.BaseDirectory;
                var files = new[] { "SelnoVexPro.dll", "SelnoVex.Core.dll" }
                    .Select(f => Path.Combine(dir, f)).Where(File.Exists).ToList();
                if (files.Count == 0) return _checksum = "(single-file build)";
                foreach (var f in files)
                {
                    var bytes = File.ReadAllBytes(f);
                    // The files that exist are hashed as one stream in the listed order, and the
                    // digest's hex is cut to its first 16 characters, 8 bytes.
                    sha.TransformBlock(bytes, 0, bytes.Length, null, 0);
                }
                sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                _checksum = Convert.ToHexString(sha.Hash!)[..16];
            }
            catch { _checksum = "unavailable"; }
            return _checksum;
        }
    }

    /// <summary>Who is taking an action that only a manager may take — the
    /// signed-in manager is taken at their word, anyone else shows their PIN.
    /// Null if nobody with that power could be confirmed.</summary>
    public static string? ConfirmAdmin(Window owner, string? why)
    {
        var admins = AppServices.Db.ListUsers().Where(u => u.Active && u.IsAdmin).ToList();
        // With no active manager, the action goes ahead under the current user name without a PIN.
        if (admins.Count == 0) return AppServices.UserName;   // nobody to demand one of
        // A signed-in manager skips the PIN only when no reason is given; passing why brings up
        // the dialog even for them.
        if (AppServices.CurrentUser?.IsAdmin == true && why == null)
            return AppServices.CurrentUser.Name;
        var pin = PinDialog.Ask(owner, "Manager PIN", why ?? "A manager's PIN is needed.");
        if (pin == null) return null;
        // The PIN is checked against each active manager's stored hash, and the first match names
        // who confirmed it.
        var admin = admins.FirstOrDefault(a => SelnoVex.Core.Data.Database.VerifyPin(pin, a.PinHash));
        if (admin == null) { MessageBox.Show(owner, "That PIN is not a manager's PIN.", "Manager PIN"); return null; }
        return admin.Name;
    }
}
