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

    /// <summary>No problems means Ready; otherwise the first problem reported is the state shown.</summary>
    public static PrinterStatusInfo From(IReadOnlyList<PrinterState> problems, string detail) =>
        new() { State = problems.Count == 0 ? PrinterState.Ready : problems[0], Problems = problems, Detail = detail };

    public static PrinterStatusInfo Unknown(string detail) => new() { State = PrinterState.Unknown, Detail = detail };
}
