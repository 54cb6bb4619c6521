/*
 * How a label's counter runs: its first number, step, repeat and limit, and whether it is asked
 * for at print time.
 */
using System.Globalization;

namespace SelnoVex.Core.Model;

public class CounterSettings
{
    public CounterDirection Direction { get; set; }
    public long Initial { get; set; } = 1;
    public long Step { get; set; } = 1;
    public int Repeat { get; set; } = 1;
    public long? Limit { get; set; }
    public bool PromptAtPrint { get; set; }
    public string PromptText { get; set; } = "First number";
    public bool ValueRequired { get; set; }
    public bool Remember { get; set; } = true;

    /// <summary>Counts up by one, a number per label, with no limit.</summary>
    public static CounterSettings Simple => new() { Remember = false };

    public CounterSettings Clone() => (CounterSettings)MemberwiseClone();

    /// <summary>
    /// The number on label <paramref name="index"/> (from 0) of a run that starts at
    /// <paramref name="start"/>: each number covers Repeat labels, moves by Step, and after Limit
    /// starts again at Initial.
    /// </summary>
    public long ValueAt(long start, long index)
    {
        long sign = Direction == CounterDirection.Decremental ? -1 : 1, step = Math.Max(1, Step);
        long moved = (start - Initial) * sign + step * (index / Math.Max(1, Repeat));
        if (Limit is long limit)
        {
            long span = ((limit - Initial) * sign / step + 1) * step;
            if (span > 0) moved = (moved % span + span) % span;
        }
        return Initial + sign * moved;
    }

    /// <summary>Where the next run starts after <paramref name="labels"/> labels, a fresh number.</summary>
    public long NextAfter(long start, long labels)
    {
        int repeat = Math.Max(1, Repeat);
        return ValueAt(start, (labels + repeat - 1) / repeat * repeat);
    }

    private static string Show(long v, string format) =>
        format.Length == 0 ? v.ToString(CultureInfo.InvariantCulture) : v.ToString(format, CultureInfo.InvariantCulture);

    public string Describe(long next, string format = "")
    {
        var d = $"Counts {(Direction == CounterDirection.Decremental ? "down" : "up")} by {Step} from {Show(next, format)}";
        if (Repeat > 1) d += $", each number on {Repeat} labels";
        if (Limit is long l) d += $", starting again at {Show(Initial, format)} after {Show(l, format)}";
        return d + ".";
    }

    /// <summary>The first <paramref name="labels"/> labels as numbers with how many labels in a row carry each.</summary>
    public IEnumerable<(string Text, int Times)> PreviewGroups(long next, int labels, string format = "")
    {
        var groups = new List<(string Text, int Times)>();
        for (int i = 0; i < labels; i++)
        {
            var t = Show(ValueAt(next, i), format);
            if (groups.Count > 0 && groups[^1].Text == t) groups[^1] = (t, groups[^1].Times + 1);
            else groups.Add((t, 1));
        }
        return groups;
    }
}
