/*
 * How a label's counter runs: its first number, step, repeat and limit, and whether it is asked
 * for at print time.
 */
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
}
