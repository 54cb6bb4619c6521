/*
 * Printer and job settings: what follows a print, media sensing, PDF page cropping and rotation,
 * thermal print method, and connection type. Every member has an explicit integer value.
 */
namespace SelnoVex.Core.Printing;

public enum AfterPrint
{
    Tear = 0,
    Peel = 1,
    Cut = 2,
    None = 3,
}

public enum MediaSensing
{
    Gap = 0,
    BlackMark = 1,
    Continuous = 2,
}

public enum PdfCropMode
{
    Auto = 0,
    WholePage = 1,
    TopHalf = 2,
    BottomHalf = 3,
    LeftHalf = 4,
    RightHalf = 5,
    Quarters = 6,
}

public enum PdfRotate
{
    Auto = 0,
    None = 1,
    Right90 = 2,
    UpsideDown = 3,
    Left90 = 4,
}

public enum PrintMethod
{
    PrinterDefault = 0,
    DirectThermal = 1,
    ThermalTransfer = 2,
}

public enum PrinterConnection
{
    UsbRaw = 0,
    Network = 1,
    File = 2,
    WindowsDriver = 3,
}
