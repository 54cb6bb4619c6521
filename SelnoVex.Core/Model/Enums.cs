/*
 * Enumerations for label layout, text fitting, images, units, counters and barcode types. Each has
 * explicit integer values, so a stored number keeps naming the same member.
 */
namespace SelnoVex.Core.Model;

public enum CounterDirection
{
    Incremental = 0,
    Decremental = 1,
}

public enum IconPartKind
{
    Fill = 0,
    Stroke = 1,
    Knockout = 2,
    KnockoutStroke = 3,
    Accent = 4,
    Text = 5,
    KnockoutText = 6,
}

public enum ImageMode
{
    Threshold = 0,
    Dither = 1,
}

public enum LengthUnit
{
    Millimetre = 0,
    Centimetre = 1,
    Inch = 2,
}

public enum PrintTarget
{
    ThermalRoll = 0,
    A4Sheet = 1,
}

public enum PrinterLanguage
{
    TSPL = 0,
    ZPL = 1,
    CPCL = 2,
}

/// <summary>
/// Values are the angle in degrees, so a cast gives 0, 90, 180 or 270.
/// </summary>
public enum Rotation
{
    R0 = 0,
    R90 = 90,
    R180 = 180,
    R270 = 270,
}

public enum ShapeKind
{
    Rectangle = 0,
    Ellipse = 1,
    Line = 2,
}

/// <summary>
/// BarcodeService maps every member except EAN13_AddOn5 to a ZXing format and builds that one
/// itself.
/// </summary>
public enum Symbology
{
    Code128 = 0,
    EAN13 = 1,
    EAN8 = 2,
    UPCA = 3,
    Code39 = 4,
    ITF14 = 5,
    GS1_128 = 6,
    QRCode = 7,
    DataMatrix = 8,
    PDF417 = 9,
    EAN13_AddOn5 = 10,
}

public enum TextAlign
{
    Left = 0,
    Center = 1,
    Right = 2,
}

public enum TextFit
{
    None = 0,
    Wrap = 1,
    ShrinkToFit = 2,
    WrapAndShrink = 3,
}

public enum VerticalAlign
{
    Top = 0,
    Middle = 1,
    Bottom = 2,
}
