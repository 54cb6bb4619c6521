#nullable enable
namespace SelnoVex.Core.Printing.Drivers;

/// <summary>Per-print wire-protocol knobs the UI lets the user override.</summary>
/// <param name="Cut">Send the cutter command after the job (<c>GS V 1</c>).</param>
/// <param name="FeedLines">
/// Blank-line feed appended after the image (ESC/POS <c>ESC d n</c>). Pulls the label
/// past the tear bar instead of leaving it hanging out of the printer.
/// </param>
/// <param name="Speed">
/// Print-speed level. Only meaningful for models that expose it.
/// </param>
public sealed record DriverOptions(bool Cut = false, int FeedLines = 3, int Speed = 5);
