/*
 * What a printer said about itself: its overall state, every problem it reported and the raw
 * detail for the log.
 */
namespace SelnoVex.Core.Printing;

public enum PrinterState
{
    Ready = 0,
    Unknown = 1,
    Offline = 2,
    OutOfPaper = 3,
    RibbonOut = 4,
    HeadOpen = 5,
    PaperJam = 6,
    Paused = 7,
    Error = 8,
}

public sealed class PrinterStatusInfo
{
    public PrinterState State { get; init; } = PrinterState.Unknown;
    public IReadOnlyList<PrinterState> Problems { get; init; } = [];
    public string Detail { get; init; } = "";
}
