/*
 * A barcode whose data may hold fields, drawn in one of the supported symbologies.
 */
namespace SelnoVex.Core.Model;

public class BarcodeElement : LabelElement
{
    public override string Kind => "Barcode";

    public string Data { get; set; } = "";
    public Symbology Symbology { get; set; } = Symbology.Code128;
    public int ModuleDots { get; set; } = 2;
    public bool ShowText { get; set; } = true;
    public double TextSizePt { get; set; } = 8;
    public bool FitWidth { get; set; }
}
