namespace SelnoVex.Core.Weighing;

/// <summary>A reusable table report — a title, named columns, rows and a footer.</summary>
public sealed class ReportTable
{
    /// <summary>The report's heading.</summary>
    public string Title { get; init; } = "";

    /// <summary>The column headings, left to right.</summary>
    public List<string> Columns { get; init; } = new();

    /// <summary>The rows, each column → value.</summary>
    public List<Dictionary<string, string>> Rows { get; init; } = new();

    /// <summary>A line underneath — the totals, or a note.</summary>
    public string Footer { get; init; } = "";
}
