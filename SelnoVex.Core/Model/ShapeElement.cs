/*
 * Describes a shape element whose reported kind follows its chosen shape. Its Prop-tagged settings
 * for stroke, fill, corner radius and colours are grouped under "Shape" and "Colour" for the
 * editor.
 */
namespace SelnoVex.Core.Model;

/// <summary>
/// A rectangle, circle or line defined by its placement and size.
/// </summary>
public class ShapeElement : LabelElement
{
    /// <summary>
    /// Kind is the name of the chosen ShapeKind member, so changing Shape changes the reported
    /// kind.
    /// </summary>
    public override string Kind => Shape.ToString();

    [Prop("Shape", "Shape", Order = 20)]
    public ShapeKind Shape { get; set; }
    /// <summary>
    /// Editor limits are 0.1 to 20 mm in 0.1 mm steps.
    /// </summary>
    [Prop("Shape", "Line thickness (mm)", Order = 21, Min = 0.1, Max = 20, Step = 0.1)]
    public double StrokeMm { get; set; } = 0.3;
    [Prop("Shape", "Filled black", Order = 22)]
    public bool Filled { get; set; }
    [Prop("Shape", "Corner radius (mm)", Order = 23, Min = 0, Max = 50, Step = 0.5)]
    public double CornerRadiusMm { get; set; }
    [Prop("Colour", "Line colour", Order = 30, ColorPicker = true)]
    public string LineColor { get; set; } = "#000000";
    /// <summary>
    /// Starts empty; AllowNone lets the editor leave it that way.
    /// </summary>
    [Prop("Colour", "Fill colour", Order = 31, ColorPicker = true, AllowNone = true,
        Help = "Used when 'Filled black' is off. Thermal printers print dark fills as black.")]
    public string FillColor { get; set; } = "";
}
