/*
 * Carries the printer profile and status behind a not-ready print, with a message that joins the
 * printer name and status text.
 */
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Printing;

public sealed class PrinterNotReadyException : Exception
{
    public PrinterProfile Printer { get; }
    public PrinterStatusInfo Status { get; }
    public PrinterNotReadyException(PrinterProfile printer, PrinterStatusInfo status)
        : base($"{printer.Name}: {status.Message}") { Printer = printer; Status = status; }
}
