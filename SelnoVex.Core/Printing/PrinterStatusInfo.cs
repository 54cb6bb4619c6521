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

    /// <summary>Ready prints, and so does a printer that would not say (Unknown); every reported problem stops the job.</summary>
    public bool CanPrint => State is PrinterState.Ready or PrinterState.Unknown;

    /// <summary>What the operator must fix, one sentence per problem.</summary>
    public string Message => State switch
    {
        PrinterState.Ready => "Ready.",
        PrinterState.Unknown => "Status unknown (" + Detail + ").",
        _ => string.Join(" ", (Problems.Count > 0 ? Problems : [State]).Select(p => p switch
        {
            PrinterState.Offline => "The printer is not answering: check it is on and connected.",
            PrinterState.OutOfPaper => "Out of labels: load a new roll.",
            PrinterState.RibbonOut => "The ribbon has run out: fit a new ribbon.",
            PrinterState.HeadOpen => "The print head is open: close the lid.",
            PrinterState.PaperJam => "Labels are jammed: clear the label path.",
            PrinterState.Paused => "The printer is paused: press its pause or feed button.",
            _ => "The printer reports an error: check its light or display.",
        })),
    };

    /// <summary>No problems means Ready; otherwise the first problem reported is the state shown.</summary>
    public static PrinterStatusInfo From(IReadOnlyList<PrinterState> problems, string detail) =>
        new() { State = problems.Count == 0 ? PrinterState.Ready : problems[0], Problems = problems, Detail = detail };

    public static PrinterStatusInfo Unknown(string detail) => new() { State = PrinterState.Unknown, Detail = detail };
}
