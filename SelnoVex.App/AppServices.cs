/*
 * Holds the app-wide services and settings. Init opens the database, records the first-run time if
 * none is stored, and evaluates the licence, so Init must run before anything reads Db or License.
 * The licence is built from the stored keys, the machine code and the earliest recorded trial
 * start, and RefreshLicense rebuilds it after any of these changes, as StartProTrial does. The
 * remaining properties read or write named database settings on every access, with nothing cached
 * except the machine code.
 */
using System.Globalization;
using System.Windows;
using SelnoVex.Core.Data;
using SelnoVex.Core.Model;
using SelnoVex.Core.Licensing;
using SelnoVex.Core.Printing;

namespace SelnoVex.App;

public static class AppServices
{
    public static Database Db { get; private set; } = null!;
    public static AppUser? CurrentUser { get; set; }
    public static LicenseInfo License { get; private set; } = null!;
    /// <summary>
    /// With no signed-in user everyone counts as admin, so a setup without accounts keeps admin
    /// features.
    /// </summary>
    public static bool IsAdmin => CurrentUser == null || CurrentUser.IsAdmin;
    public static string UserName => CurrentUser?.Name ?? Environment.UserName;

    public static void Init(string? dbPath = null)
    {
        Db = new Database(dbPath);
        // Written only when missing, so a later Init keeps the first value. The round-trip "o"
        // format with invariant culture keeps it parseable on any locale.
        if (Db.GetSetting("first_run", null) == null)
            Db.SetSetting("first_run", DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
        RefreshLicense();
    }

    /// <summary>
    /// Whether the starting sign-in window must be shown before the main window
    /// opens. Only ever true on Pro with at least one active account.
    /// </summary>
    public static bool RequireLogin
    {
        // The setting alone is not enough. On Lite, or when every account is inactive, the sign-in
        // window is skipped, so turning it on with no active user cannot shut everyone out.
        get => IsPro && Db.GetSetting("require_login", "0") == "1"
               && Db.ListUsers().Any(u => u.Active);
        set => Db.SetSetting("require_login", value ? "1" : "0");
    }

    /// <summary>Short, stable machine code the customer gives to support for a licence.</summary>
    public static string MachineCode => _machine ??= Core.Licensing.MachineCode.From(ReadMachineId());
    private static string? _machine;

    /// <summary>
    /// Windows MachineGuid: a fixed code that does not move when the computer is
    /// renamed or another Windows account signs in, so a licence keeps working.
    /// The computer name is only a fallback.
    /// </summary>
    private static string ReadMachineId()
    {
        try
        {
            // The 64-bit view reads the same key whether the process runs as 32-bit or 64-bit.
            using var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            using var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // A value of eight characters or fewer falls through to the computer name, as does any
            // registry error.
            if (key?.GetValue("MachineGuid") is string g && g.Length > 8) return g;
        }
        catch { /* fall back to the computer name */ }
        return Environment.MachineName;
    }

    /// <summary>
    /// When the Pro trial began, or null if the user has never started it.
    /// The earliest record wins: the one in the database and the one in the
    /// registry, so reinstalling the app, editing the database or deleting one of
    /// the two stores does not hand the trial back, though signing in under another
    /// Windows account on the same computer will.
    /// </summary>
    const string TrialRegistryPath = @"Software\GarsaVik\LabelDesigner";
    public static DateTime? ProTrialStart
    {
        get
        {
            DateTime? best = null;
            // Keeps the earliest date that parses and ignores empty or unreadable text. If the
            // database holds the tenth of a month and the registry holds the first, the first
            // wins.
            void Take(string? text)
            {
                if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d)
                    && (best == null || d < best)) best = d;
            }
            Take(Db.GetSetting("pro_trial_start", ""));
            // A registry error is swallowed, which leaves the database value as the answer.
            try
            {
                using var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(TrialRegistryPath);
                Take(k?.GetValue("t") as string);
            }
            catch { }
            return best;
        }
    }

    /// <summary>Starts the trial if it has not been started before. Returns true when it started.</summary>
    public static bool StartProTrial()
    {
        // A start recorded in either store blocks a restart, so this keeps returning false after
        // the trial has run out.
        if (ProTrialStart != null) return false;
        var now = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
        // Both stores get the same timestamp. The database is written first, so a registry failure
        // still leaves a record.
        Db.SetSetting("pro_trial_start", now);
        try
        {
            using var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(TrialRegistryPath);
            k?.SetValue("t", now);
        }
        catch { /* the database copy is enough on its own */ }
        // Recomputed at once, so License, IsPro and the Edition gates see the trial without a
        // restart.
        RefreshLicense();
        return true;
    }

    public static void RefreshLicense()
    {
        License = LicenseService.Evaluate(
            Db.GetSetting("license_key", ""),
            Db.GetSetting("lite_key", ""),
            MachineCode,
            ProTrialStart,
            DateTime.Now);
    }

    /// <summary>
    /// Uses the null-conditional operator, so a read before Init reports Lite instead of throwing.
    /// </summary>
    public static bool IsPro => License?.IsPro == true;

    /// <summary>The business name, used by the {business_name} field.</summary>
    public static string CompanyName
    {
        get => Db.GetSetting("company_name", "");
        set => Db.SetSetting("company_name", value ?? "");
    }

    /// <summary>The business telephone number, used by the {business_phone} field.</summary>
    public static string CompanyPhone
    {
        get => Db.GetSetting("company_phone", "");
        set => Db.SetSetting("company_phone", value ?? "");
    }

    public static void RefreshBusinessFields()
    {
        // Replaces the whole dictionary, so a changed company name or phone reaches the fields
        // only once this runs. Keys match without regard to case.
        SelnoVex.Core.Fields.FieldContext.GlobalFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["business_name"] = CompanyName,
            ["business_phone"] = CompanyPhone,
        };
    }

    public static void SetUnits(LengthUnit u)
    {
        Units.Current = u;
        // Sets the unit in use now and also saves its key, so the choice survives a restart.
        Db.SetSetting("units", Units.Key(u));
    }

    public static PrinterProfile? DefaultPrinter()
    {
        var printers = Db.ListPrinters();
        // Falls back to the first listed printer when none is marked default, and returns null
        // when there are no printers.
        return printers.FirstOrDefault(p => p.IsDefault) ?? printers.FirstOrDefault();
    }

    public static HotFolderService HotFolder { get; } = new();
}
