/*
 * Holds a bitmap element's base64 image data and the options, each tagged with a Prop group,
 * caption and order for the editor, that govern aspect, conversion mode, threshold level and
 * inversion.
 */
using System;

namespace SelnoVex.Core.Model;

/// <summary>
/// A bitmap dropped onto the label. A picture has no vector source, so it is
/// thresholded or dithered down to the printer's two colours.
/// </summary>
public class ImageElement : LabelElement
{
    /// <summary>
    /// Every image element reports the fixed kind "Image", whatever its settings.
    /// </summary>
    public override string Kind => "Image";

    /// <summary>Image data, base64. Empty until a file is dropped in.</summary>
    public string ImageBase64 { get; set; } = "";
    [Prop("Image", "Keep proportions", Order = 20)]
    public bool KeepAspect { get; set; } = true;
    [Prop("Image", "Convert with", Order = 21,
        Help = "Threshold suits logos and icons. Dither suits photos.")]
    public ImageMode Mode { get; set; }
    /// <summary>
    /// Editor limits keep the cut-off between 1 and 254 in steps of 5; the default 128 sits
    /// mid-range.
    /// </summary>
    [Prop("Image", "Threshold (0-255)", Order = 22, Min = 1, Max = 254, Step = 5)]
    public int Threshold { get; set; } = 128;
    [Prop("Image", "Invert", Order = 23)]
    public bool Invert { get; set; }
}
