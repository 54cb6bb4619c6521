using System.Text.Json.Serialization;
using SelnoVex.Core.Printing;

namespace SelnoVex.Core.Model;

// The stock the printer is loaded with, in mm: label cells are WidthMm wide and HeightMm tall,
// spaced GapMm apart along the feed, laid out in Columns across the sheet.
public class LabelStock
{
    public double WidthMm { get; set; } = 50;            // label cell width
    public double LeftMarginMm { get; set; } = 0;        // unused physical band on the left of the sheet
    public double HeightMm { get; set; } = 30;           // label cell height
    public double GapMm { get; set; } = 2;               // gap between consecutive cells along the feed
    public int Columns { get; set; } = 1;                // cells across the sheet width
    public double ColumnGapMm { get; set; } = 2;         // horizontal gutter between columns
    public double CornerRadiusMm { get; set; } = 2;      // cosmetic only — rounded die-cut look
    // How the media is sensed for this stock; null when not set.
    public MediaSensing? Media { get; set; }

    [JsonIgnore] // derived from the layout above — don't persist it
    public double MediaWidthMm => LeftMarginMm + Columns * WidthMm + (Columns - 1) * ColumnGapMm;
}

public class LabelMargins
{
    public double LeftMm { get; set; }
    public double TopMm { get; set; }
    public double RightMm { get; set; }
    public double BottomMm { get; set; }
    [JsonIgnore] // derived — any non-zero inset
    public bool Any => LeftMm > 0 || TopMm > 0 || RightMm > 0 || BottomMm > 0;
}
