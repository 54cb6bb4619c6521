/*
 * Runs the application's startup: it sets the UI culture, opens the database through AppServices,
 * applies saved settings and theme, and seeds example designs and products. A "--print" argument
 * switches to a headless path that prints once and exits with a numeric code, skipping sign-in and
 * the main window. Otherwise it signs staff in if required, offers the version 1 import, starts
 * the Pro EPOS folder, sync and hot folder, and shows the main window, with a registration prompt
 * and update check after it. Settings keys in the database act as once-only flags for the seeding
 * and the import offer, and Log writes beside the database file.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using SelnoVex.App.Dialogs;
using SelnoVex.App.Printing;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Data;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;
using SelnoVex.Core.Templates;

namespace SelnoVex.App;

public partial class App : Application
{
    /// <summary>
    /// Order matters here: AppServices.Init must succeed before any setting, seeding or Pro check
    /// runs, because each of them reads AppServices.Db.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Overriding the default Language for every FrameworkElement makes WPF bindings format
        // numbers and dates with en-GB conventions rather than the default culture.
        FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.GetCultureInfo("en-GB").IetfLanguageTag)));

        // Marking the exception handled keeps the application running after the warning box
        // instead of letting the dispatcher end the process.
        DispatcherUnhandledException += (_, ex) =>
        {
            Log("Unhandled: " + ex.Exception?.ToString());
            MessageBox.Show("Something went wrong: " + ex.Exception.Message +
                "\n\nDetails were saved to the log in the data folder.",
                "SelnoVex Designer Pro", MessageBoxButton.OK, MessageBoxImage.Warning);
            ex.Handled = true;
        };

        var commandLine = e.Args.Any(a => a.Equals("--print", StringComparison.OrdinalIgnoreCase));
        // Printing from the command line should be silent.
        if (!commandLine) SplashWindow.Open();
        SplashWindow.Status("Opening your labels and products…");
        // A database that cannot be opened is fatal, and the process exits with code 2.
        try { AppServices.Init(); }
        catch (Exception ex)
        {
            await SplashWindow.CloseAsync(0);
            MessageBox.Show("SelnoVex Designer Pro could not open its database: " + ex.Message,
                "SelnoVex Designer Pro", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(2); return;
        }

        // These reads need the database, so they come after Init; "£" and "mm" are used when the
        // settings have never been saved.
        FieldContext.DefaultCurrency = AppServices.Db.GetSetting("currency", "£");
        AppServices.RefreshBusinessFields();
        Units.Current = Units.Parse(AppServices.Db.GetSetting("units", "mm"));
        // A theme that fails to load or apply is only logged, so startup goes on with the default
        // look.
        try { ThemeService.Apply(ThemeService.Load()); } catch (Exception ex) { Log("Theme: " + ex.Message); }
        SplashWindow.Status("Getting labels ready…");
        // SeedFirstRun and SeedWeighing each check their own settings flag, so on later starts
        // they return without touching data.
        SeedFirstRun();
        SeedWeighing();

        // A saved design double-clicked in Explorer opens straight into the designer.
        string? openFile = e.Args.FirstOrDefault(a => a.EndsWith(".plabel",
            StringComparison.OrdinalIgnoreCase) && File.Exists(a));
        int printIndex = Array.FindIndex(e.Args, a => a.Equals("--print", StringComparison.OrdinalIgnoreCase));
        // Command-line printing returns before sign-in, the import offer and the main window; the
        // exit code is 3 on the Lite edition, otherwise 0 or 1 from RunCommandLinePrint.
        if (printIndex >= 0)
        {
            if (!AppServices.IsPro)
            {
                Log("--print needs SelnoVex Designer Pro (this PC runs the Lite edition).");
                Shutdown(3); return;
            }
            var printExit = await RunCommandLinePrint(e.Args, printIndex);
            Shutdown(printExit); return;
        }

        if (AppServices.RequireLogin)
        {
            await SplashWindow.CloseAsync(1200);
            var user = LoginWindow.SignIn();
            // Cancelling sign-in ends the application; a signed-in name is also handed to the
            // database as the audit user.
            if (user is null) { Shutdown(); return; }
            AppServices.CurrentUser = user;
            AppServices.Db.AuditUser = user.Name;
        }
        // If an upgrade ran first, the version 1 designs are waiting to be noticed.
        if (AppServices.Db.GetSetting("v1_import_offered") is null &&
            File.Exists(Database.Version1DatabasePath))
        {
            // The splash is closed before the import question so the message box is not shown over
            // it.
            await SplashWindow.CloseAsync(1200);
        }
        // OfferVersion1Import checks its own flag and the version 1 file, so calling it on every
        // start is harmless.
        OfferVersion1Import();

        SplashWindow.Status("Connecting the EPOS folder…");
        // Pro extras.
        try
        {
            // BeginInvoke queues each EPOS message onto the UI dispatcher, so the callback may be
            // raised from any thread without touching the window directly.
            if (AppServices.IsPro)
                ProServices.StartEpos(msg => Current.Dispatcher.BeginInvoke(
                    new Action(() => SelnoVex.App.MainWindow.Toast(msg))));
        }
        catch (Exception ex) { Log("EPOS folder: " + ex.Message); }

        // Sync only runs when the setting is exactly "1"; a missing setting reads as "0".
        if (AppServices.IsPro && AppServices.Db.GetSetting("sync_on_start", "0") == "1")
            try { TemplateSync.Sync(AppServices.Db, AppServices.Db.GetSetting("sync_folder", ""),
                d => Rendering.Rasterizer.Thumbnail(d, 260)); } catch (Exception ex) { Log("Sync on start: " + ex.Message); }
        if (AppServices.IsPro && AppServices.Db.GetSetting("hot_folder_on", "0") == "1")
            try { AppServices.HotFolder.Start(AppServices.Db.GetSetting("hot_folder", "")); }
            catch (Exception ex) { Log("Automatic printing: " + ex.Message); }

        SplashWindow.Status(AppServices.IsPro
            ? "Starting the packing screen…" : "Opening the designer…");
        // The window is created with the double-clicked .plabel path, or null when none was given.
        var window = new MainWindow(openFile);
        MainWindow = window;
        // From here on, closing the main window ends the application.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        window.Show();
        // The splash closes after the main window is visible, and Activate then brings the window
        // to the front.
        await SplashWindow.CloseAsync(1200);
        window.Activate();

        if (!AppServices.License.IsRegistered) RegisterWindow.ShowFor(window);
        UpdateService.StartBackgroundCheck();

        BuyPro.CheckAtStart();
    }

    /// <summary>
    /// Logging is best effort: any exception while building the path or writing is swallowed, so
    /// Log never throws.
    /// </summary>
    public static void Log(string message)
    {
        try
        {
            // When Init failed and Db is null, "\\x" is appended so that GetDirectoryName returns
            // the default folder itself, e.g. DefaultFolder "C:\Data" gives "C:\Data\x", then
            // "C:\Data", then "C:\Data\selnovexpro.log".
            var log = Path.Combine(Path.GetDirectoryName(AppServices.Db?.FilePath ?? Database.DefaultFolder + "\\x")!,
                "selnovexpro.log");
            File.AppendAllText(log, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}  {message}{Environment.NewLine}");
        }
        catch { }
    }

    /// <summary>One-off copy of version 1's designs, offered once.</summary>
    private static void OfferVersion1Import()
    {
        var db = AppServices.Db;
        if (db.GetSetting("v1_import_offered") is not null) return;
        db.SetSetting("v1_import_offered", "1");                       // ask once, whatever the answer
        // Because the flag is already stored, a version 1 database that turns up on a later start
        // is never offered.
        if (!File.Exists(Database.Version1DatabasePath)) return;

        var go = MessageBox.Show(
            "SelnoVex (version 1) is on this PC. Copy its labels, products and printers into SelnoVex Designer Pro?\n\nVersion 1 is not changed and keeps working.",
            "SelnoVex Designer Pro", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (go != MessageBoxResult.Yes) return;
        try
        {
            // ImportFromVersion1 returns the counts that were copied, which are reported back to
            // the user.
            var (labels, products, printers) = db.ImportFromVersion1();
            MessageBox.Show($"Copied {labels} labels, {products} products and {printers} printers from version 1.",
                "SelnoVex Designer Pro");
        }
        catch (Exception ex)
        {
            // A failed import is only shown to the user, and with the flag already set it is not
            // offered again.
            MessageBox.Show("Could not copy from version 1: " + ex.Message, "SelnoVex Designer Pro");
        }
    }

    /// <summary>
    /// Weighing / counting templates, sample labels, and a small example product
    /// list — added ONCE, so it works on existing installs without wiping data.
    /// </summary>
    private static void SeedWeighing()
    {
        var db = AppServices.Db;

        // New designs, once (so this works on existing installs).
        if (db.GetSetting("seeded_210") is null)
        {
            try
            {
                foreach (var d in new[] { BuiltInTemplates.ReducedToClear(),
                                          BuiltInTemplates.AddUpTotalLabel(),
                                          BuiltInTemplates.BeefTraceability() })
                {
                    // Matching by name leaves any design the shop already has, or has edited,
                    // untouched.
                    if (db.FindTemplateByName(d.Name) is null)
                        db.SaveTemplate(null, d, Rasterizer.Thumbnail(d, 260));
                }
            }
            catch (Exception ex) { Log("Seed 2.1: " + ex.Message); }
            // The flag is set even when seeding threw, so a failed seed is logged once and not
            // retried.
            db.SetSetting("seeded_210", "1");
        }

        if (db.GetSetting("seeded_weigh") is not null) return;
        try
        {
            // Gallery designs the shop can fill in rather than build from nothing.
            foreach (var g in BuiltInTemplates.All.Where(g => g.Category == "Weighed packs"))
            {
                // Only gallery entries in the "Weighed packs" category are created here.
                var d = g.Create();
                if (db.FindTemplateByName(d.Name) is null)
                    db.SaveTemplate(null, d, Rasterizer.Thumbnail(d, 260));
            }

            // Example products for the weighed, fixed-weight and counted designs.
            var samples = new List<Product>();
            // Each tuple gives the sale type with its own price fields: "weighed" fills
            // price_per_kg, "fixed" fills Price and target_g, and "count" fills Price and piece_g;
            // e.g. the samosas are count, 0.40 each and 51 g per piece.
            foreach (var (name, cat, plu, saleType, ppkg, price, target,
                          (piece, days, dateType, template, ingredients)) in new[]
            {
                ("Lamb Leg Steaks (example)", "Butcher", "1204", "weighed", "14.99", "", "",
                    ("", "4", "use by", "Butcher — weighed pack 58×60", "")),
                ("Chicken Breast Fillets (example)", "Butcher", "1210", "weighed", "8.49", "", "",
                    ("", "3", "use by", "Butcher — weighed pack 58×60", "")),
                ("Cola Bottles (example)", "Sweets", "3001", "weighed", "9.90", "", "",
                    ("", "180", "best before", "Pick and mix 50×40", "Glucose syrup, sugar, **gelatine**, citric acid, flavouring")),
                ("Salted Cashews 250 g (example)", "Nuts", "3101", "fixed", "", "3.50", "250",
                    ("", "120", "best before", "Nuts fixed-weight bag 58×40", "**Cashew nuts** (97%), sunflower oil, salt")),
                ("Mature Cheddar (example)", "Deli", "2201", "weighed", "11.50", "", "",
                    ("", "10", "use by", "Cheese / deli counter 60×40", "Pasteurised cows' **milk**, salt, starter culture, vegetarian rennet")),
                ("Vegetable Samosas (example)", "Deli", "4410", "count", "", "0.40", "",
                    ("51", "3", "use by", "Counted pack 50×30", "")),
            })
            {
                var p = new Product
                {
                    Name = name,
                    Category = cat,
                    Price = price,
                    Ingredients = ingredients
                };
                // Every extra key is written for every product, with unused ones left as empty
                // strings, and "template" names the design the product prints with.
                p.Extra["plu"] = plu;
                p.Extra["sale_type"] = saleType;
                p.Extra["price_per_kg"] = ppkg;
                p.Extra["target_g"] = target;
                p.Extra["piece_g"] = piece;
                p.Extra["shelf_life_days"] = days;
                p.Extra["date_type"] = dateType;
                p.Extra["template"] = template;
                // Only Butcher products get storage and origin lines.
                if (cat == "Butcher")
                {
                    p.Extra["storage"] = "Keep refrigerated below 5°C";
                    p.Extra["origin"] = "Origin: UK";
                }
                samples.Add(p);
            }
            db.UpsertProducts(samples);
        }
        catch (Exception ex) { Log("Seed weighing: " + ex.Message); }
        db.SetSetting("seeded_weigh", "1");
    }

    private static void SeedFirstRun()
    {
        var db = AppServices.Db;
        if (db.GetSetting("seeded") is not null) return;
        try
        {
            var samples = new[] { BuiltInTemplates.ShelfEdge(), BuiltInTemplates.WasNow(),
                                  BuiltInTemplates.ProductBarcode(), BuiltInTemplates.DeliPrep(),
                                  BuiltInTemplates.Ppds() };
            // Unlike SeedWeighing, these five designs are saved without a name check, so only the
            // "seeded" flag keeps them from being added twice.
            foreach (var d in samples)
                db.SaveTemplate(null, d, Rasterizer.Thumbnail(d, 260));

            // A few sample products so the filter/Use-Example all work straight away.
            var rows = TableReader.ParseCsv(BuiltInTemplates.ShelfEdge().SampleData).Rows;
            db.UpsertProducts(rows.Select(r =>
            {
                var p = new Product { Category = "Grocery (example)" };
                // Each CSV column is copied into the product through SetField, under the fixed
                // example category.
                foreach (var kv in r) p.SetField(kv.Key, kv.Value);
                return p;
            }));
        }
        catch (Exception ex) { Log("Seed: " + ex.Message); }
        db.SetSetting("seeded", "1");
    }

    /// <summary>
    /// Returns 0 after printing and 1 for any failure, which is logged rather than shown.
    /// </summary>
    private static async System.Threading.Tasks.Task<int> RunCommandLinePrint(string[] args, int at)
    {
        // Same effect as pressing Print, without the screen — for shortcuts,
        // Task Scheduler and staff who just press one button.
        try
        {
            if (at + 1 >= args.Length) throw new ArgumentException("Give a template name or .plabel file after --print.");
            var what = args[at + 1];
            long? templateId = null;
            // A path → read it; otherwise a saved template's name.
            LabelDocument design;
            // A file path is tried first, so a file wins over a saved template with the same text,
            // and templateId stays null for designs read from a file.
            if (File.Exists(what)) design = TemplateSync.ReadFile(what);
            else
            {
                var id = AppServices.Db.FindTemplateByName(what)
                         ?? throw new ArgumentException("No saved template called \"" + what + "\".");
                templateId = id;
                design = AppServices.Db.LoadTemplate(id);
            }

            // A --qty that is missing or not a number gives 1, and values below 1 are raised to 1,
            // e.g. "--qty 0" prints one label.
            var qty = int.TryParse(ValueOf("--qty", ref args), out var q) ? Math.Max(1, q) : 1;
            var rows = new List<IReadOnlyDictionary<string, string>>();
            var quantities = new List<int>();
            // An optional CSV gives one row per label, and may carry its own qty column.
            var data = ValueOf("--data", ref args);
            if (!string.IsNullOrEmpty(data))
            {
                var table = TableReader.Read(data);
                // The first column named qty or quantity, in any case, gives each row its own
                // count.
                var qtyCol = table.Columns.FirstOrDefault(c =>
                    c.Equals("qty", StringComparison.OrdinalIgnoreCase) ||
                    c.Equals("quantity", StringComparison.OrdinalIgnoreCase));
                foreach (var row in table.Rows)
                {
                    rows.Add(row);
                    // A row whose qty cell does not parse falls back to --qty, e.g. with "--qty 2"
                    // a cell "5" gives 5 and an empty cell gives 2.
                    quantities.Add(qtyCol is not null && int.TryParse(row[qtyCol], out var qr) ? qr : qty);
                }
            }
            else { quantities.Add(qty); }

            var printerName = ValueOf("--printer", ref args);
            // Without --printer the default printer is used; a given name is matched
            // case-insensitively against the saved printers.
            var printer = printerName is null
                ? AppServices.DefaultPrinter()
                : AppServices.Db.ListPrinters().FirstOrDefault(p => p.Name.Equals(printerName, StringComparison.OrdinalIgnoreCase));
            if (printer is null)
                throw new ArgumentException(printerName is null
                    ? "No printer is set up." : "No printer called \"" + printerName + "\".");

            // CounterStart is taken before printing, and AfterPrint then gets the number actually
            // printed so the counter moves on by that many.
            var job = new PrintJob { Design = design, TemplateId = templateId, Rows = rows,
                Quantities = quantities, CounterStart = CounterService.Next(templateId, design) };
            var printed = await PrintService.PrintAsync(job, printer, new List<string>(), null, default, true);
            CounterService.AfterPrint(templateId, design, job.CounterStart, printed);
            Log($"Command line: printed {printed} label(s) of \"{design.Name}\" on {printer.Name}");
            return 0;
        }
        catch (Exception ex)
        {
            Log("Command line print failed: " + ex.Message);
            return 1;
        }
    }

    /// <summary>
    /// Returns the argument after the first match of name, or null when the flag is absent or is
    /// the last argument.
    /// </summary>
    private static string? ValueOf(string name, ref string[] args)
    {
        // The value after --name, for taking a command line apart.
        var i = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }
}
