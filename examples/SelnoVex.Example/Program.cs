// The README's example: runs the jobs that work without WPF through the real Core classes, on the
// files in data/, and prints each result. Printing goes to the network printer stand-in in stubs/.
using SelnoVex.Core.Barcodes;
using SelnoVex.Core.Data;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Licensing;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;
using SelnoVex.Core.Printing.Drivers;
using SelnoVex.Core.Templates;
using SelnoVex.Core.Weighing;
using SelnoVex.Stubs;

string data = Path.Combine(AppContext.BaseDirectory, "data");
string work = Path.Combine(Path.GetTempPath(), "selnovex-example-" + Environment.ProcessId);
Directory.CreateDirectory(work);
void Show(string job, string result) => Console.WriteLine($"{job,-22} {result}");

// Licence: what this machine is, as the program decides it. Nothing here passes the check.
var machine = MachineCode.From(Environment.MachineName);
var lic = LicenseService.Evaluate(null, null, machine, null, DateTime.Now);
Show("Licence", $"{lic.State} (can print: {lic.CanPrint}, Pro: {lic.IsPro})");

// Database: a template, products and a printer saved and read back.
var db = new Database(Path.Combine(work, "labels.db"));
var gallery = BuiltInTemplates.All.First(g => g.Name == "Shelf-edge price");
long tid = db.SaveTemplate(null, gallery.Create());
var design = db.LoadTemplate(tid)!;
Show("Template", $"\"{design.Name}\" saved as #{tid}, {design.Elements.Count} elements, {design.Stock.WidthMm} × {design.Stock.HeightMm} mm");

var csv = TableReader.Read(Path.Combine(data, "products.csv"));
var (added, _) = db.UpsertProducts(csv.Rows.Select(r => { var p = new Product(); foreach (var (k, v) in r) p.SetField(k, v); return p; }));
Show("CSV products", $"{added} added: {string.Join(", ", db.ListProducts().Select(p => p.Name))}");

var xlsx = TableReader.Read(Path.Combine(data, "products.xlsx"));
var row = xlsx.Rows[0];
Show("xlsx row -> fields", FieldEngine.Fill("{name} · {price} · {barcode}", FieldContext.For(row)));
Show("Bold allergens", string.Join("", FieldEngine.ParseBoldMarkup(row["ingredients"]).Select(t => t.Bold ? t.Text.ToUpperInvariant() : t.Text)));

// Barcodes: a product EAN-13 and a till price barcode.
var ean = BarcodeService.Encode(Symbology.EAN13, "501234567890");
Show("EAN-13", ean.Error ?? $"{ean.HumanText} ({ean.Columns} modules wide)");
string scaleCode = ScaleBarcode.Build("02IIIIVPPPPPC", "1234", 3.45m, 345);
Show("Scale barcode", $"{scaleCode} -> total {ScaleBarcode.Decode("02IIIIVPPPPPC", scaleCode).Total}");

// Imports: a ZPL label and an EPOS export.
var zpl = ZplImport.Convert(File.ReadAllText(Path.Combine(data, "label.zpl")), 203, "Imported apples");
Show("ZPL import", $"{zpl.Labels.Count} label, elements: {string.Join(", ", zpl.Labels[0].Elements.Select(e => e.Kind))}");
var epos = EposImport.ImportFile(db, Path.Combine(data, "epos.csv"), "example");
Show("EPOS import", $"{epos.Rows} rows, {epos.Added} added, {epos.Updated} updated, {epos.PriceChanges} price change(s)");

// PDF: the label drawn on an A4 page is found and cut to a 100 × 150 mm label.
var pdf = File.ReadAllBytes(Path.Combine(data, "label.pdf"));
var regions = PdfLabels.FindLabels(pdf, PdfCropMode.Auto);
var cut = PdfLabels.MakeLabel(pdf, regions[0], new LabelStock { WidthMm = 100, HeightMm = 150 }, 203, PdfRotate.Auto, 160, 1.5);
Show("PDF labels", $"{regions.Count} found at {regions[0].W:0} × {regions[0].H:0} pt, bitmap {cut.Width} × {cut.Height}, {cut.CountBlack()} black dots");

// Weigh and pack: the pretend scale, the pack rules, the pack record and the pack report.
SimulatorScale.Load = 412;
using (var scale = ScaleDrivers.Create(ScaleSettings.Preset(ScaleBrand.Simulator)))
{
    scale.Open();
    ScaleReading? reading = null;
    for (int i = 0; i < 50 && reading is not { Stable: true }; i++) reading = scale.Read();
    var beef = new Product { Name = "Sirloin steak" };
    beef.SetField("price_per_kg", "28.00");
    var pack = PackCalculator.Calculate(new WeighProduct(beef), reading!.NetG, 0, new StationSettings(), DateTime.Now);
    db.AddPack(new PackRecord { Time = DateTime.Now, ProductName = beef.Name, NetG = pack.NetG, Total = pack.Total, PricePerKg = pack.PricePerKg });
    var report = PackReports.PackLog(db.ListPacks(DateTime.Today, DateTime.Today.AddDays(1)));
    var reportFile = Path.Combine(work, "packs.csv");
    File.WriteAllText(reportFile, TableReader.ToCsv(report.Columns, report.Rows));
    Show("Weigh & pack", $"{PackCalculator.FormatWeight(pack.NetG)} at £{pack.PricePerKg}/kg = £{pack.Total} ({pack.Check}); report {reportFile}");
}

// Printing: the alignment label encoded for a ZPL, a TSPL and an ESC/POS printer and sent to the
// network printer stand-in, which saves each job.
using var printer = new NetworkPrinterStandIn(Path.Combine(work, "printed"));
var stock = new LabelStock { WidthMm = 50, HeightMm = 30 };
foreach (var lang in new[] { PrinterLanguage.ZPL, PrinterLanguage.TSPL })
{
    var profile = new PrinterProfile { Name = lang + " stand-in", Connection = PrinterConnection.Network, Host = "localhost", Port = printer.Port, Language = lang };
    db.SavePrinter(profile);
    await PrinterTransport.SendAsync(profile, PrinterEncoders.AlignmentJob(profile, stock));
}
await PrinterTransport.SendNetworkAsync("localhost", printer.Port, EscPosEncoder.Build([new LabelPage(AlignmentLabel.Build(stock, 203), 1)]));
printer.WaitFor(3);
foreach (var f in printer.Saved)
{
    var bytes = File.ReadAllBytes(f);
    Show("Printed", $"{Path.GetFileName(f)}: {bytes.Length} bytes, starts {EscapeText.Show(bytes.AsSpan(0, 14))}");
}
Show("Printers saved", string.Join(", ", db.ListPrinters().Select(p => p.Name)));
