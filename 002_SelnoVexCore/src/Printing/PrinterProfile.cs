/*
 * A saved printer: how it is reached, the language it speaks and its media settings. Stored as
 * JSON in the printers table.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Printing;

public sealed class PrinterProfile
{
    public long Id { get; set; }
    public string Name { get; set; } = "Label printer";
    public bool IsDefault { get; set; }
    public PrinterConnection Connection { get; set; }
    public PrinterLanguage Language { get; set; }
    public string Host { get; set; } = "";
    public int Port { get; set; } = 9100;
    public string WindowsPrinterName { get; set; } = "";
    public string FilePath { get; set; } = "";
    public int Dpi { get; set; } = 203;
}
