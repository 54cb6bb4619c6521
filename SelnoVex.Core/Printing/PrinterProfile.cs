/*
 * A saved printer: how it is reached, the language it speaks and its media settings. Stored as
 * JSON in the printers table.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Printing;

public sealed class PrinterProfile
{
    public long Id { get; set; }
    public string Name { get; set; } = "Label printer";
    public bool IsDefault { get; set; }
    public PrinterConnection Connection { get; set; }
    public PrinterLanguage Language { get; set; }
    public string Host { get; set; } = "";
    public int Port { get; set; } = 9100;
    public string WindowsPrinterName { get; set; } = "";
    public string FilePath { get; set; } = "";
    public int Dpi { get; set; } = 203;
    public MediaSensing Media { get; set; } = MediaSensing.Gap;
    public int Darkness { get; set; } = 8;
    public int SpeedIps { get; set; } = 4;
    public double OffsetXmm { get; set; }
    public double OffsetYmm { get; set; }
    public bool Rotate180 { get; set; }
    public bool InvertBitmap { get; set; }
    public bool CheckStatus { get; set; } = true;
    public List<RollPreset>? Rolls { get; set; }
    public string? CurrentRollName { get; set; }

    /// <summary>The saved roll that is loaded now, found by its name.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public RollPreset? CurrentRoll => Rolls?.FirstOrDefault(r => r.Name == CurrentRollName);

    /// <summary>Loads a roll: the printer takes on the roll's media, darkness, speed and offsets.</summary>
    public void LoadRoll(RollPreset r)
    {
        CurrentRollName = r.Name;
        Media = r.Media; Darkness = r.Darkness; SpeedIps = r.SpeedIps;
        OffsetXmm = r.OffsetXmm; OffsetYmm = r.OffsetYmm;
    }

    /// <summary>Keeps the printer's tuning on the loaded roll, so the next load brings it back.</summary>
    public void RememberOnRoll()
    {
        if (CurrentRoll is not { } r) return;
        r.Media = Media; r.Darkness = Darkness; r.SpeedIps = SpeedIps;
        r.OffsetXmm = OffsetXmm; r.OffsetYmm = OffsetYmm;
    }

    /// <summary>The label's stock as this printer feeds it: a label with no media of its own takes the printer's.</summary>
    public LabelStock StockFor(LabelStock s) => new()
    {
        WidthMm = s.WidthMm, LeftMarginMm = s.LeftMarginMm, HeightMm = s.HeightMm, GapMm = s.GapMm,
        Columns = s.Columns, ColumnGapMm = s.ColumnGapMm, CornerRadiusMm = s.CornerRadiusMm,
        Media = s.Media ?? Media,
    };

    public string Describe() => Connection switch
    {
        PrinterConnection.Network => $"{Language} · {Host}:{Port} · {Dpi} dpi",
        PrinterConnection.File => $"{Language} · file {FilePath} · {Dpi} dpi",
        _ => $"{Language} · {WindowsPrinterName} · {Dpi} dpi",
    };
}
