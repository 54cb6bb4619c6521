/*
 * Holds one scale setup and stores it as JSON, with a built-in preset for each known make. Drivers
 * read these values directly: Protocol picks the driver and parser, the serial fields open the
 * port, and PollMs, DivisionG and the weight limits shape reading and simulation. Presets start
 * from the property defaults and override only what differs. Any value not named in a preset, such
 * as Port or Decimals in most of them, keeps its default. The name methods map enums to display
 * text for settings screens.
 */
using System.IO.Ports;

namespace SelnoVex.Core.Weighing;

/// <summary>Scale settings as they are saved (JSON).</summary>
public sealed class ScaleSettings
{
    public ScaleBrand Brand { get; set; } = ScaleBrand.CasPdn;
    /// <summary>
    /// Protocol has no initializer here, so a bare new ScaleSettings() keeps the enum's default
    /// value. Preset sets it explicitly for every brand.
    /// </summary>
    public ScaleProtocol Protocol { get; set; }

    public string Port { get; set; } = "COM3";
    public int Baud { get; set; } = 9600;
    public int DataBits { get; set; } = 8;
    public SerialParity Parity { get; set; } = SerialParity.None;
    public int StopBits { get; set; } = 1;
    /// <summary>
    /// PollMs is a floor as well as a pace. The serial driver waits at least 120 ms after a
    /// request, or 60 ms when streaming. The pretend scale sleeps at least 80 ms per read.
    /// </summary>
    public int PollMs { get; set; } = 150;

    public int Decimals { get; set; } = 3;
    public string DefaultUnit { get; set; } = "kg";
    /// <summary>
    /// The pretend scale rounds every reading to a multiple of DivisionG. It also uses DivisionG to
    /// set its overload margin (9 divisions) and underload margin (20 divisions).
    /// </summary>
    public decimal DivisionG { get; set; } = 2;
    public decimal MinWeightG { get; set; } = 40;
    public decimal MaxWeightG { get; set; } = 15000;
    public int StableMs { get; set; } = 600;

    /// <summary>Whether the scale protocol itself computes the price (Dialog 06).</summary>
    public bool ScaleComputesPrice => Protocol == ScaleProtocol.Dialog06;

    public bool Mask7Bit { get; set; } = true;
    /// <summary>
    /// A value of -1 means "not set". The vendor driver applies the shake grade only when it is
    /// between 0 and 7. It tries port offsets 0 then 1 when no offset of 0 or more is given.
    /// </summary>
    public int LongflyShakeGrade { get; set; } = -1;
    public int LongflyPortOffset { get; set; } = -1;

    public string CustomRequest { get; set; } = "";
    /// <summary>
    /// The named groups are "w" and "u". The weight can have a sign, spaces and a dot or comma
    /// decimal, as in "- 1,250 kg". The unit group may be absent.
    /// </summary>
    public string CustomPattern { get; set; } = @"(?<w>[-+]?\s*\d+(?:[.,]\d+)?)\s*(?<u>kg|g|lb)?";
    public string CustomStableText { get; set; } = "";
    public string CustomMotionText { get; set; } = "";
    public string CustomZeroCommand { get; set; } = "";
    public string CustomTareCommand { get; set; } = "";

    public decimal SimulatorNoiseG { get; set; } = 6;

    public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, J);

    /// <summary>
    /// A null, blank or unparseable string falls back to a fresh default instance, so loading never
    /// throws. Properties missing from the JSON keep their initializer values.
    /// </summary>
    public static ScaleSettings FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new ScaleSettings();
        try { return System.Text.Json.JsonSerializer.Deserialize<ScaleSettings>(json, J) ?? new ScaleSettings(); }
        catch { return new ScaleSettings(); }
    }

    /// <summary>
    /// The round trip through JSON gives a fully separate copy. The computed ScaleComputesPrice is
    /// written out but ignored when read back.
    /// </summary>
    public ScaleSettings Clone() => FromJson(ToJson());

    // ---- presets --------------------------------------------------------------
    public static ScaleSettings Preset(ScaleBrand brand) => brand switch
    {
        ScaleBrand.CasPdn => new ScaleSettings
        {
            Brand = brand, Protocol = ScaleProtocol.EcrWeightRequest,
            Baud = 9600, DataBits = 8, Parity = SerialParity.None, StopBits = 1,
            Decimals = 3, DivisionG = 5, MinWeightG = 100, MaxWeightG = 30000,
            PollMs = 200,
        },
        ScaleBrand.AveryBerkel => new ScaleSettings
        {
            Brand = brand, Protocol = ScaleProtocol.EcrWeightRequest,
            Baud = 9600, DataBits = 7, Parity = SerialParity.Even, StopBits = 1,
            Decimals = 3, DivisionG = 5, MinWeightG = 100, MaxWeightG = 15000,
        },
        ScaleBrand.Dibal => new ScaleSettings
        {
            Brand = brand, Protocol = ScaleProtocol.Dialog06,
            Baud = 9600, DataBits = 7, Parity = SerialParity.Odd, StopBits = 1,
            DivisionG = 5, MinWeightG = 100, MaxWeightG = 15000,
            PollMs = 250,
        },
        ScaleBrand.Longfly => new ScaleSettings
        {
            Brand = brand, Protocol = ScaleProtocol.LongflyDll,
            Port = "COM3", Baud = 115200, DataBits = 8, Parity = SerialParity.None, StopBits = 1,
            DivisionG = 2, MinWeightG = 40, MaxWeightG = 30000, PollMs = 150,
            Mask7Bit = false,
        },
        ScaleBrand.Simulator => new ScaleSettings
        {
            Brand = brand, Protocol = ScaleProtocol.Simulator,
            DivisionG = 2, MinWeightG = 40,
        },
        _ => new ScaleSettings { Brand = brand, Protocol = ScaleProtocol.ContinuousText },
    };

    public static string BrandName(ScaleBrand b) => b switch
    {
        ScaleBrand.Simulator   => "Built-in pretend scale (no hardware)",
        ScaleBrand.CasPdn      => "CAS PDN / PD-II",
        ScaleBrand.AveryBerkel => "Avery Berkel",
        ScaleBrand.Dibal       => "Dibal",
        ScaleBrand.Longfly     => "Longfly POS scale",
        _                      => "Other make",
    };

    public static string ProtocolName(ScaleProtocol p) => p switch
    {
        ScaleProtocol.Simulator        => "Pretend scale",
        ScaleProtocol.LongflyDll       => "Longfly — vendor driver (lf_pos_dll.dll)",
        ScaleProtocol.LongflySerial    => "Longfly — direct serial (0xAA frames)",
        ScaleProtocol.EcrWeightRequest => "ECR \"W\" request (CAS type 2/3, Toledo style)",
        ScaleProtocol.ContinuousText   => "Continuous text (CAS 22-byte, stream output)",
        ScaleProtocol.Dialog06         => "Dialog 06 (price-computing scale)",
        ScaleProtocol.Custom           => "Custom",
        _                              => p.ToString(),
    };

    /// <summary>
    /// The string-enum converter stores Brand, Protocol and Parity by name instead of by number.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions J = new()
    {
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
        WriteIndented = false,
    };
}
