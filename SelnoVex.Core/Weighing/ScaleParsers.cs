/*
 * The parsers a serial scale speaks through, one per protocol, plus the decoding of the vendor
 * DLL's reading buffer and the escaped view of raw bytes for the scale log. Text protocols are
 * read line by line (CR, LF or ETX ends a line); Dialog 06 is read record by record between STX
 * and ETX, with ACK and NAK answering a unit price.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SelnoVex.Core.Weighing;

public static class ScaleParsers
{
    private static byte[]? Bytes(string text) =>
        string.IsNullOrEmpty(text) ? null : Encoding.Latin1.GetBytes(Regex.Unescape(text));

    public static IScaleParser Create(ScaleSettings s) => s.Protocol switch
    {
        ScaleProtocol.Dialog06 => new Dialog06Parser(s),
        ScaleProtocol.EcrWeightRequest => new TextScaleParser(s, TextScaleParser.DefaultPattern, "", "?")
            { Request = "W\r"u8.ToArray(), ZeroCommand = "Z\r"u8.ToArray(), TareCommand = "T\r"u8.ToArray() },
        ScaleProtocol.LongflySerial => new TextScaleParser(s, TextScaleParser.DefaultPattern, "", "", startByte: 0xAA),
        ScaleProtocol.Custom => new TextScaleParser(s, s.CustomPattern, s.CustomStableText, s.CustomMotionText)
            { Request = Bytes(s.CustomRequest), ZeroCommand = Bytes(s.CustomZeroCommand), TareCommand = Bytes(s.CustomTareCommand) },
        _ => new TextScaleParser(s, TextScaleParser.DefaultPattern, "ST", "US"),
    };

    /// <summary>Weight text in the scale's unit, turned into grams. A number with no unit and no
    /// decimal point counts in steps of the scale's Decimals.</summary>
    internal static decimal Grams(string number, string unit, ScaleSettings s)
    {
        var text = number.Replace(" ", "").Replace(',', '.');
        var w = decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        if (unit == "") unit = text.Contains('.') ? s.DefaultUnit : "";
        return unit switch
        {
            "g" => w,
            "lb" => Math.Round(w * 453.59237m, 1),
            "kg" => w * 1000m,
            _ => w * 1000m / (decimal)Math.Pow(10, s.Decimals),
        };
    }
}

/// <summary>A scale that sends its weight as a line of text.</summary>
public sealed class TextScaleParser : IScaleParser
{
    public const string DefaultPattern = @"(?<w>[-+]?\s*\d+(?:[.,]\d+)?)\s*(?<u>kg|g|lb)?";
    private readonly ScaleSettings _s;
    private readonly Regex _pattern;
    private readonly string _stable, _motion;
    private readonly int _startByte;
    private readonly StringBuilder _line = new();
    private bool _inFrame;

    public TextScaleParser(ScaleSettings s, string pattern, string stableText, string motionText, int startByte = -1)
    {
        _s = s; _pattern = new Regex(pattern, RegexOptions.IgnoreCase);
        _stable = stableText; _motion = motionText; _startByte = startByte;
        _inFrame = startByte < 0;
    }

    public byte[]? Request { get; init; }
    public byte[]? ZeroCommand { get; init; }
    public byte[]? TareCommand { get; init; }
    public byte[]? ClearTareCommand { get; init; }

    public IEnumerable<ScaleReading> Feed(ReadOnlySpan<byte> data)
    {
        var found = new List<ScaleReading>();
        foreach (var raw in data)
        {
            // A frame protocol starts each reading on its start byte and ignores what comes before.
            if (_startByte >= 0 && raw == _startByte) { _line.Clear(); _inFrame = true; continue; }
            int b = _s.Mask7Bit ? raw & 0x7F : raw;
            if (b is '\r' or '\n' or 0x03)
            {
                if (_inFrame && _line.Length > 0 && Parse(_line.ToString()) is { } r) found.Add(r);
                _line.Clear();
                _inFrame = _startByte < 0;
            }
            else if (_inFrame && b >= 0x20 && _line.Length < 256) _line.Append((char)b);
        }
        return found;
    }

    private ScaleReading? Parse(string line)
    {
        bool overload = line.Contains("OL", StringComparison.Ordinal) || line.Contains("overload", StringComparison.OrdinalIgnoreCase);
        var m = _pattern.Match(line);
        if (!m.Success)
            return overload ? new ScaleReading { Overload = true, Raw = line } : null;
        decimal g = ScaleParsers.Grams(m.Groups["w"].Value, m.Groups["u"].Value.ToLowerInvariant(), _s);
        bool stable = _stable != "" ? line.Contains(_stable, StringComparison.Ordinal)
                    : _motion == "" || !line.Contains(_motion, StringComparison.Ordinal);
        return new ScaleReading
        {
            NetG = g, Stable = stable, AtZero = g == 0, Overload = overload, Underload = g < 0,
            HasStableFlag = _stable != "" || _motion != "", Raw = line,
        };
    }
}

/// <summary>
/// Dialog 06: EOT ENQ asks for record 02 (status, weight, unit price, total); record 01 sends the
/// unit price, which the scale answers with ACK or NAK.
/// </summary>
public sealed class Dialog06Parser(ScaleSettings s) : IScaleParser
{
    private const byte Eot = 0x04, Stx = 0x02, Etx = 0x03, Esc = 0x1B, Ack = 0x06, Nak = 0x15;
    private readonly StringBuilder _record = new();
    private bool _inRecord;

    public byte[]? Request => [Eot, 0x05];
    public byte[]? ZeroCommand => null;
    public byte[]? TareCommand => null;
    public byte[]? ClearTareCommand => null;

    /// <summary>The scale's answer to the last unit price seen in a Feed: true ACK, false NAK.</summary>
    public bool? LastAck { get; internal set; }

    /// <summary>Record 01 with the price per kilogram in pence, six digits.</summary>
    public static byte[] UnitPriceRecord(decimal pricePerKg)
    {
        var pence = (long)Math.Round(Math.Clamp(pricePerKg, 0, 9999.99m) * 100m);
        return [Eot, Stx, (byte)'0', (byte)'1', Esc, .. Encoding.ASCII.GetBytes(pence.ToString("000000", CultureInfo.InvariantCulture)), Esc, Etx];
    }

    public IEnumerable<ScaleReading> Feed(ReadOnlySpan<byte> data)
    {
        var found = new List<ScaleReading>();
        LastAck = null;
        foreach (var raw in data)
        {
            int b = s.Mask7Bit ? raw & 0x7F : raw;
            if (b == Ack) LastAck = true;
            else if (b == Nak) LastAck = false;
            else if (b == Stx) { _record.Clear(); _inRecord = true; }
            else if (b == Etx && _inRecord) { _inRecord = false; if (Parse(_record.ToString()) is { } r) found.Add(r); }
            else if (_inRecord && _record.Length < 64) _record.Append((char)b);
        }
        return found;
    }

    private ScaleReading? Parse(string record)
    {
        var f = record.Split((char)Esc);
        if (f.Length < 3 || f[0] != "02") return null;
        string status = f[1].Trim();
        if (!decimal.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var w)) return null;
        decimal g = ScaleParsers.Grams(f[2], "", s);
        decimal? Pence(int i) => f.Length > i && long.TryParse(f[i], out var p) ? p / 100m : null;
        return new ScaleReading
        {
            NetG = g, Stable = status == "0", AtZero = g == 0,
            Underload = status == "2", Overload = status == "3",
            Message = status is "0" or "1" or "2" or "3" ? null : "Scale status " + status,
            ScaleUnitPrice = Pence(3), ScaleTotalPrice = Pence(4),
            Raw = EscapeText.Show(Encoding.ASCII.GetBytes(record)),
        };
    }
}

/// <summary>The vendor DLL's answer: 0xF0 a stable reading, -1 a moving one, -2 out of range.</summary>
public static class LongflyDllReading
{
    public static ScaleReading Decode(int rc, byte[] buf)
    {
        int end = Array.IndexOf(buf, (byte)0);
        string text = Encoding.ASCII.GetString(buf, 0, end < 0 ? buf.Length : end).Trim();
        string raw = $"read_standard = 0x{rc:X2} \"{EscapeText.Show(Encoding.ASCII.GetBytes(text))}\"";
        var m = Regex.Match(text, @"[-+]?\s*\d+(?:\.\d+)?");
        if (rc == -2) return new ScaleReading { Overload = true, Raw = raw };
        if ((rc != 0xF0 && rc != -1) || !m.Success)
            return new ScaleReading { Message = "No reading from the scale (0x" + rc.ToString("X2") + ").", Raw = raw };
        decimal g = decimal.Parse(m.Value.Replace(" ", ""), NumberStyles.Float, CultureInfo.InvariantCulture) * 1000m;
        return new ScaleReading { NetG = g, Stable = rc == 0xF0, AtZero = g == 0, Underload = g < 0, Raw = raw };
    }
}

/// <summary>Raw bytes as a readable line: printable ASCII as it is, control bytes by name.</summary>
public static class EscapeText
{
    private static readonly string[] Names =
        ["NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
         "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"];

    public static string Show(ReadOnlySpan<byte> data)
    {
        var sb = new StringBuilder();
        foreach (var b in data)
            sb.Append(b < 0x20 ? "<" + Names[b] + ">" : b < 0x7F ? ((char)b).ToString() : $"<{b:X2}>");
        return sb.ToString();
    }
}
