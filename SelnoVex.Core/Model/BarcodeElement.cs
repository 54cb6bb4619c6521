/*
 * A barcode whose data may hold fields, drawn in one of the supported symbologies.
 */
namespace SelnoVex.Core.Model;

public class BarcodeElement : LabelElement
{
    public override string Kind => "Barcode";

    [Prop("Content", "Data", Order = 1, FieldText = true)]
    public string Data { get; set; } = "";
    [Prop("Barcode", "Type", Order = 20)]
    public Symbology Symbology { get; set; } = Symbology.Code128;
    [Prop("Barcode", "Bar width (dots)", Order = 21, Min = 1, Max = 10)]
    public int ModuleDots { get; set; } = 2;
    [Prop("Barcode", "Show the digits", Order = 23)]
    public bool ShowText { get; set; } = true;
    [Prop("Barcode", "Digits size (pt)", Order = 24, Min = 4, Max = 40, Step = 0.5)]
    public double TextSizePt { get; set; } = 8;
    [Prop("Barcode", "Stretch to the box width", Order = 22)]
    public bool FitWidth { get; set; }
}
