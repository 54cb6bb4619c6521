/*
 * Describes where meat came from, a slaughterhouse and a cutting plant with a batch reference and
 * countries of birth and rearing. Fields turns a record plus its two sites into label placeholder
 * values and a multi-line trace statement. A record round-trips through JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelnoVex.Core.Weighing
{
    /// <summary>A plant where the meat was <i>slaughtered</i> or <i>cut up</i>.</summary>
    public sealed class TraceSite
    {
        public long Id { get; set; }
        public TraceSiteKind Kind { get; set; }
        public string Name { get; set; } = "";
        public string Approval { get; set; } = "";    // EC approval number, e.g. UK1234
        public string Country { get; set; } = "UK";   // where it was slaughtered / where it was cut

        public override string ToString() =>
            string.IsNullOrWhiteSpace(Approval) ? Name : $"{Name} ({Approval})";
    }

    /// <summary>
    /// Where a side of meat came from — the batch it was cut on, with its slaughterhouse and
    /// cutting plant, printed on the pack as a trace statement.
    /// </summary>
    public sealed class TraceRecord
    {
        public long Id { get; set; }
        public long? SlaughterhouseId { get; set; }
        public long? CuttingPlantId { get; set; }
        public string Name { get; set; } = "";
        public string Reference { get; set; } = "";   // batch / lot number
        public string BornIn { get; set; } = "UK";
        public string RearedIn { get; set; } = "UK";
        public string Notes { get; set; } = "";
        public bool Active { get; set; } = true;

        public override string ToString() =>
            string.IsNullOrWhiteSpace(Reference) ? Name : $"{Name} · {Reference}";

        /// <summary>
        /// Field values ready to drop into the trace layer's text box: the individual fields, plus
        /// the one-line statement as {trace_text}.
        /// </summary>
        public Dictionary<string, string> Fields(TraceSite slaughter, TraceSite cutting)
        {
            // Keys are case-insensitive, and null fields or missing sites become empty strings.
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["trace_ref"] = Reference ?? "",
                ["born_in"] = BornIn ?? "",
                ["reared_in"] = RearedIn ?? "",
                ["slaughtered_in"] = slaughter?.Country ?? "",
                ["slaughter_approval"] = slaughter?.Approval ?? "",
                ["cut_in"] = cutting?.Country ?? "",
                ["cutting_approval"] = cutting?.Approval ?? "",
            };
            var sb = new System.Text.StringBuilder();
            void Line(string label, string value)
            {
                // Blank values are skipped, so a missing field leaves no empty label line; lines
                // are separated by newlines.
                if (string.IsNullOrWhiteSpace(value)) return;
                sb.Append(sb.Length > 0 ? "\n" : "").Append(label).Append(": ").Append(value);
            }
            Line("Ref", Reference);
            // Collapses to one Origin line when birth, rearing and slaughter country match,
            // ignoring case. For BornIn UK, RearedIn uk and slaughter country UK, this gives
            // "Origin: UK". The cutting country plays no part.
            if (!string.IsNullOrWhiteSpace(BornIn) && string.Equals(BornIn, RearedIn, StringComparison.OrdinalIgnoreCase)
                && slaughter != null && string.Equals(slaughter.Country, BornIn, StringComparison.OrdinalIgnoreCase))
                Line("Origin", BornIn);
            else { Line("Born in", BornIn); Line("Reared in", RearedIn); }
            // Country followed by the approval number if one is set, giving for example
            // "Slaughtered in: UK UK1234".
            Line("Slaughtered in", slaughter == null ? "" : slaughter.Country +
                (string.IsNullOrWhiteSpace(slaughter.Approval) ? "" : " " + slaughter.Approval));
            Line("Cut in", cutting == null ? "" : cutting.Country +
                (string.IsNullOrWhiteSpace(cutting.Approval) ? "" : " " + cutting.Approval));
            d["trace_text"] = sb.ToString();
            return d;
        }

        /// <summary>Serialise to a JSON string.</summary>
        public string ToJson() => JsonSerializer.Serialize(this, _jsonOptions);

        /// <summary>Inverse of <see cref="ToJson"/>. Returns a default record if the JSON is the literal null.</summary>
        public static TraceRecord FromJson(string json) =>
            JsonSerializer.Deserialize<TraceRecord>(json, _jsonOptions) ?? new TraceRecord();

        // Enums are written by name, not number, so the JSON stays hand-editable.
        private static readonly JsonSerializerOptions _jsonOptions = new() { Converters = { new JsonStringEnumConverter() } };
    }
}
