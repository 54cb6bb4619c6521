/*
 * One print: the design, the data rows with a quantity each, the counter's first number and the
 * sheet positions to skip. Expand lists every physical label in order with its row and counter
 * value; the record JSON keeps all of it, design included, so a print can be repeated exactly.
 */
using System.Text.Json;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Printing;

public sealed class PrintJob
{
    public LabelDocument Design { get; set; } = new();
    public long? TemplateId { get; set; }
    public IReadOnlyList<IReadOnlyDictionary<string, string>> Rows { get; set; } = [];
    public List<int> Quantities { get; set; } = [];
    public long CounterStart { get; set; } = 1;
    /// <summary>The counter's rules for this job; null uses the design's own.</summary>
    public CounterSettings? Counter { get; set; }
    public int SkipPositions { get; set; }

    public bool UsesCounter => CounterService.Uses(Design);

    /// <summary>With no rows, one fixed label printed the first quantity's times; otherwise each
    /// row its own quantity (1 when the list is short). Negative quantities count as none.</summary>
    public int TotalLabels => Rows.Count == 0
        ? Math.Max(0, Quantities.FirstOrDefault())
        : Rows.Select((_, i) => i < Quantities.Count ? Math.Max(0, Quantities[i]) : 1).Sum();

    public IEnumerable<(IReadOnlyDictionary<string, string>? Data, long Counter, int RowIndex)> Expand()
    {
        var c = Counter ?? Design.Counter;
        int k = 0;
        for (int r = 0; r < Math.Max(1, Rows.Count); r++)
        {
            int copies = Rows.Count == 0 ? Quantities.FirstOrDefault() : r < Quantities.Count ? Quantities[r] : 1;
            for (int i = 0; i < copies; i++)
                yield return (Rows.Count == 0 ? null : Rows[r], c.ValueAt(CounterStart, k++), r);
        }
    }

    private sealed record Stored(LabelDocument Design, List<Dictionary<string, string>> Rows, List<int> Quantities,
                                 long CounterStart, CounterSettings? Counter, int SkipPositions);

    public string ToRecordJson() => JsonSerializer.Serialize(
        new Stored(Design, Rows.Select(r => r.ToDictionary()).ToList(), Quantities, CounterStart, Counter, SkipPositions),
        LabelDocument.JsonOptions);

    public static PrintJob FromRecordJson(string json, long? templateId)
    {
        var s = JsonSerializer.Deserialize<Stored>(json, LabelDocument.JsonOptions)
                ?? throw new System.IO.InvalidDataException("The stored job is empty.");
        return new PrintJob
        {
            Design = s.Design, TemplateId = templateId, Rows = [.. s.Rows], Quantities = s.Quantities,
            CounterStart = s.CounterStart, Counter = s.Counter, SkipPositions = s.SkipPositions,
        };
    }
}
