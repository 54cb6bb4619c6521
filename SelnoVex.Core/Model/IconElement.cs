/*
 * Places a library pictogram by key, with proportion locking and two colours exposed to the editor
 * through Prop attributes. The IconPicker flag marks the key for a picker rather than free text.
 */
using System.Linq;

namespace SelnoVex.Core.Model;

/// <summary>
/// A vector pictogram from the built-in <see cref="IconLibrary"/>, placed like any other
/// element. Colour is user-pickable but defaults to black — thermal printers print it
/// black; hazard pictograms use a red second colour.
/// </summary>
public class IconElement : LabelElement
{
    public override string Kind => "Icon";

    /// <summary>Key into <see cref="IconLibrary"/>.</summary>
    [Prop("Icon", "Icon", Order = 20, IconPicker = true)]
    public string IconKey { get; set; } = "vegan";
    [Prop("Icon", "Keep proportions", Order = 21)]
    public bool KeepAspect { get; set; } = true;
    [Prop("Colour", "Colour", Order = 30, ColorPicker = true)]
    public string Color { get; set; } = "#000000";
    /// <summary>
    /// Defaults to a red, unlike the black main colour.
    /// </summary>
    [Prop("Colour", "Second colour", Order = 31, ColorPicker = true,
        Help = "Used by hazard pictograms for the red border. Thermal printers print it black.")]
    public string AccentColor { get; set; } = "#D32F2F";
}
