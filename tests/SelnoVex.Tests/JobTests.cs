// One test per job, through the Core classes as the program joins them.
using System.Net;
using System.Net.Sockets;
using System.Text;
using SelnoVex.Core.Barcodes;
using SelnoVex.Core.Data;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Licensing;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;
using SelnoVex.Core.Templates;
using SelnoVex.Core.Weighing;

namespace SelnoVex.Tests;

public class JobTests
{
    /// <summary>
    /// Each call names a new file in the temp folder from a fresh GUID, so no two tests open the
    /// same database.
    /// </summary>
    private static string TempFile(string ext) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);

    [Fact]
    public void Gallery_templates_all_build_and_survive_a_database_round_trip()
    {
        var db = new Database(TempFile(".db"));
        Assert.NotEmpty(BuiltInTemplates.All);
        // Every gallery entry must build a design whose stock has a positive width; the entry's
        // name is the failure message.
        foreach (var g in BuiltInTemplates.All)
            Assert.True(g.Create().Stock.WidthMm > 0, g.Name);
        // Only templates outside the "Blank" category must carry elements, so a blank one may
        // build with none.
        Assert.All(BuiltInTemplates.All.Where(g => g.Category != "Blank"), g => Assert.NotEmpty(g.Create().Elements));
        // Index 1 needs at least two gallery entries; NotEmpty above proves only one.
        var first = BuiltInTemplates.All[1].Create();
        var id = db.SaveTemplate(null, first);
        var back = db.LoadTemplate(id)!;
        // Comparing the JSON of both designs checks every serialised property, not object
        // identity.
        Assert.Equal(first.ToJson(), back.ToJson());
    }

    [Fact]
    public void Every_icon_is_found_by_its_own_key()
    {
        // The count floor catches a library that loads only a few icons.
        Assert.True(IconLibrary.All.Count > 50);
        // Looking up the upper-cased key must return the very same object, so Find has to match
        // keys without regard to case.
        Assert.All(IconLibrary.All, i => Assert.Same(i, IconLibrary.Find(i.Key.ToUpperInvariant())));
    }

    [Fact]
    public void Shared_folder_sync_settles_and_keeps_an_edit_from_either_side()
    {
        // Both databases share this one folder, which stands for a shared network folder between
        // two shops.
        var folder = Directory.CreateTempSubdirectory().FullName;
        Database a = new(TempFile(".db")), b = new(TempFile(".db"));
        var doc = BuiltInTemplates.All[1].Create();
        // The first save is passed a time ten minutes before now; the later save of the edit
        // passes none.
        var id = a.SaveTemplate(null, doc, null, DateTime.Now.AddMinutes(-10));
        (int, int) Sync(Database db) { var r = TemplateSync.Sync(db, folder, null); Assert.Empty(r.Errors); return (r.Sent, r.Received); }

        // A has one template and B none: A sends one, then B receives it.
        Assert.Equal((1, 0), Sync(a));
        Assert.Equal((0, 1), Sync(b));
        // Once both sides hold the same template, a second round moves nothing either way.
        Assert.Equal((0, 0), Sync(a));
        Assert.Equal((0, 0), Sync(b));

        doc.Category = "Edited in shop A";
        a.SaveTemplate(id, doc);
        // B syncs before A has sent the edit, so the edit reaches nobody until A syncs.
        Assert.Equal((0, 0), Sync(b));
        Assert.Equal((1, 0), Sync(a));
        Assert.Equal((0, 1), Sync(b));
        // B's copy is found by name rather than by A's id, and must carry A's edited category.
        Assert.Equal("Edited in shop A", b.LoadTemplate(b.FindTemplateByName(doc.Name)!.Value)!.Category);
        // After the edit has crossed, both sides settle again with nothing to send or receive.
        Assert.Equal((0, 0), Sync(a));
        Assert.Equal((0, 0), Sync(b));
    }

    [Fact]
    public void Products_and_printers_are_stored_and_read_back()
    {
        var db = new Database(TempFile(".db"));
        var p = new Product { Name = "Apple", Barcode = "5012345678900", Price = "0.50" };
        // "origin" is not one of the named properties set above, yet must come back through ToRow.
        p.SetField("origin", "Kent");
        db.UpsertProducts([p]);
        var got = Assert.Single(db.ListProducts("Apple"));
        Assert.Equal("Kent", got.ToRow()["origin"]);

        var printer = new PrinterProfile { Name = "Floor", Connection = PrinterConnection.Network, Host = "localhost", Darkness = 11 };
        // The roll is built from a 58 × 40 mm stock and named "Deli", then loaded so it becomes
        // the current roll.
        printer.Rolls = [RollPreset.FromStock(new LabelStock { WidthMm = 58, HeightMm = 40 }, printer, "Deli")];
        printer.LoadRoll(printer.Rolls[0]);
        db.SavePrinter(printer);
        var saved = Assert.Single(db.ListPrinters());
        Assert.Equal(11, saved.Darkness);
        // The current roll has to survive the save and the read back, not only the roll list.
        Assert.Equal("Deli", saved.CurrentRoll!.Name);
    }

    [Fact]
    public void A_csv_row_fills_the_label_fields()
    {
        // The first CSV line gives the column names that become the row's keys.
        var table = TableReader.ParseCsv("name,price\nPear,1.20\n");
        var row = table.Rows[0];
        Assert.Equal("Pear costs 1.20", FieldEngine.Fill("{name} costs {price}", FieldContext.For(row)));
        // The row has no was_price column, so the default filter's "-" is printed.
        Assert.Equal("-", FieldEngine.Fill("{was_price|default:-}", FieldContext.For(row)));
    }

    [Fact]
    public void An_xlsx_table_is_read()
    {
        var path = TempFile(".xlsx");
        // The workbook is written here with ClosedXML; the using block closes it before
        // TableReader opens the file.
        using (var wb = new ClosedXML.Excel.XLWorkbook())
        {
            var ws = wb.AddWorksheet("Products");
            ws.Cell(1, 1).Value = "name"; ws.Cell(1, 2).Value = "price";
            ws.Cell(2, 1).Value = "Plum"; ws.Cell(2, 2).Value = "2.10";
            wb.SaveAs(path);
        }
        var t = TableReader.Read(path);
        Assert.Equal("Plum", t.Rows[0]["name"]);
    }

    [Fact]
    public void Barcodes_and_scale_barcodes_are_made()
    {
        var ean = BarcodeService.Encode(Symbology.EAN13, "501234567890");
        Assert.Null(ean.Error);
        // An add-on written in full-width digits must be refused with an error.
        Assert.NotNull(BarcodeService.Encode(Symbology.EAN13_AddOn5, "501234567890 １２３４５").Error);
        // The pattern has 2 + 4 + 1 + 5 + 1 = 13 places, so the built code must be 13 characters
        // long.
        var code = ScaleBarcode.Build("02IIIIVPPPPPC", "1234", 4.56m, 380);
        Assert.Equal(13, code.Length);
        // Decode has to give back the item and total that Build was given, and report the price
        // check as passed.
        var (item, total, _, priceOk, _) = ScaleBarcode.Decode("02IIIIVPPPPPC", code);
        Assert.Equal("1234", item);
        Assert.Equal(4.56m, total);
        Assert.True(priceOk);
    }

    [Fact]
    public void A_zpl_label_is_imported_as_a_design()
    {
        // A ZPL label with one text field and one Code 128 field must turn into a design holding
        // both.
        var r = ZplImport.Convert("^XA^PW406^LL240^FO20,20^A0N,30,30^FDHello^FS^FO20,80^BCN,60^FD12345^FS^XZ", 203);
        var doc = Assert.Single(r.Labels);
        Assert.Contains(doc.Elements, e => e is TextElement t && t.Text == "Hello");
        Assert.Contains(doc.Elements, e => e is BarcodeElement b && b.Data == "12345");
    }

    [Fact]
    public void An_epos_export_updates_the_products()
    {
        var db = new Database(TempFile(".db"));
        var csv = TempFile(".csv");
        File.WriteAllText(csv, "Description,Barcode,Price\nBread,5000000000017,1.10\n");
        var r = EposImport.ImportFile(db, csv, "test");
        Assert.Equal(1, r.Added);
        // The price is kept as the text "1.10", not as a number.
        Assert.Equal("1.10", db.ListProducts("Bread")[0].Price);
    }

    [Fact]
    public void A_pdf_page_is_cut_into_a_label_bitmap()
    {
        var pdf = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "label.pdf"));
        var regions = PdfLabels.FindLabels(pdf, PdfCropMode.Auto);
        var region = Assert.Single(regions);
        Assert.True(region.W < 300);   // the printed box, not the whole A4 page
        var bmp = PdfLabels.MakeLabel(pdf, region, new LabelStock { WidthMm = 100, HeightMm = 150 }, 203, PdfRotate.Auto, 160, 1.5);
        // The bitmap's width must equal the label's 100 mm in dots at 203 dpi.
        Assert.Equal(PrinterEncoders.MmToDots(100, 203), bmp.Width);
        Assert.True(bmp.CountBlack() > 100);
    }

    [Fact]
    public void A_pack_is_weighed_priced_and_reported()
    {
        // Load is static and sets the weight the simulator reports.
        SimulatorScale.Load = 500;
        using var scale = ScaleDrivers.Create(ScaleSettings.Preset(ScaleBrand.Simulator));
        scale.Open();
        ScaleReading? r = null;
        // Up to 40 reads give the simulated weight time to settle; the loop stops at the first
        // stable reading.
        for (int i = 0; i < 40 && r is not { Stable: true }; i++) r = scale.Read();
        Assert.True(r!.Stable);
        var product = new Product { Name = "Beef" };
        product.SetField("price_per_kg", "10.00");
        var wp = new WeighProduct(product);
        var pack = PackCalculator.Calculate(wp, r.NetG, 0, new StationSettings(), DateTime.Now);
        // The total is the weight in kilograms times £10, rounded to pence.
        Assert.Equal(Math.Round(r.NetG / 1000m * 10m, 2), pack.Total);
        product.SetField("price_per_kg", "12.25");
        // With £12.25/kg, 100 g costs 1.225, which must show as £1.23, so the half penny rounds
        // up.
        var row = PackCalculator.LabelRow(product, PackCalculator.Calculate(wp, r.NetG, 0, new StationSettings(), DateTime.Now), 1, "", "£", "");
        Assert.Equal("£1.23/100g", row["price_per_100g"]);

        var db = new Database(TempFile(".db"));
        db.AddPack(new PackRecord { ProductName = "Beef", NetG = pack.NetG, Total = pack.Total, Time = DateTime.Now });
        var report = PackReports.PackLog(db.ListPacks(DateTime.Today, DateTime.Today.AddDays(1)));
        Assert.Single(report.Rows);
    }

    [Fact]
    public async Task A_page_is_encoded_and_sent_to_a_network_printer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The listener task reads until the sender closes, so awaiting it needs SendAsync to end
        // the connection.
        var received = Task.Run(async () =>
        {
            using var c = await listener.AcceptTcpClientAsync();
            var ms = new MemoryStream();
            await c.GetStream().CopyToAsync(ms);
            return ms.ToArray();
        });
        var p = new PrinterProfile { Connection = PrinterConnection.Network, Host = "127.0.0.1", Port = port, Language = PrinterLanguage.ZPL };
        var bytes = PrinterEncoders.AlignmentJob(p, new LabelStock { WidthMm = 50, HeightMm = 30 });
        await PrinterTransport.SendAsync(p, bytes);
        var got = Encoding.ASCII.GetString(await received);
        listener.Stop();
        // A ZPL alignment job must open with ^XA, carry a graphic field and end with one copy and
        // ^XZ.
        Assert.StartsWith("^XA", got);
        Assert.Contains("^GFA,", got);
        Assert.Contains("^PQ1^XZ", got);
    }

    [Fact]
    public void A_new_machine_is_unregistered_and_cannot_use_pro()
    {
        // A machine with no key and no trial must be unregistered and cannot use Pro.
        var lic = LicenseService.Evaluate(null, null, "MACHINE-1", null, DateTime.Now);
        Assert.Equal(LicenseState.Unregistered, lic.State);
        Assert.False(lic.IsPro);
        // A made-up key in the right shape must still be judged invalid.
        Assert.Equal(LicenseState.Invalid, LicenseService.Check("AAAAA-BBBBB-CCCCC-DDDDD", DateTime.Now, DateTime.Now, "MACHINE-1").State);
    }
}
