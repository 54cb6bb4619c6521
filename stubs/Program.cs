// Runs the stand-ins on this machine for a try of the App:
//   dotnet run --project stubs -- [services port, default 8765] [printer port, default 9100]
// then start the App with SELNOVEX_SERVICES=http://localhost:8765 and add a network printer at
// localhost on the printer port.
using SelnoVex.Stubs;

int servicesPort = args.Length > 0 ? int.Parse(args[0]) : 8765;
int printerPort = args.Length > 1 ? int.Parse(args[1]) : 9100;
using var services = new OnlineServicesStandIn(servicesPort);
using var printer = new NetworkPrinterStandIn(Path.Combine(Path.GetTempPath(), "selnovex-printed"), printerPort);
Console.WriteLine($"Registration and Pro key stand-in: {services.BaseUrl} (refuses, never paid)");
Console.WriteLine($"Network printer stand-in: localhost:{printer.Port}, jobs saved in {Path.Combine(Path.GetTempPath(), "selnovex-printed")}");
Console.WriteLine("Press Enter to stop.");
Console.ReadLine();
