/*
 * A block of text with fields in braces, its font, alignment and fitting.
 */
namespace SelnoVex.Core.Model;

public class TextElement : LabelElement
{
    public override string Kind => "Text";

    [Prop("Content", "Text", Order = 1, Multiline = true, FieldText = true)]
    public string Text { get; set; } = "";
    [Prop("Font", "Font", Order = 10, FontPicker = true)]
    public string FontFamily { get; set; } = "Arial";
    [Prop("Font", "Size (pt)", Order = 11, Min = 2, Max = 400, Step = 0.5)]
    public double FontSizePt { get; set; } = 10;
    [Prop("Font", "Bold", Order = 12, Icon = "\uE8DD", Half = true)]
    public bool Bold { get; set; }
    [Prop("Font", "Italic", Order = 13, Icon = "\uE8DB", Half = true)]
    public bool Italic { get; set; }
    [Prop("Font", "Strikethrough", Order = 15, Icon = "\uEDE0", Half = true)]
    public bool Strikethrough { get; set; }
    [Prop("Font", "Underline", Order = 14, Icon = "\uE8DC", Half = true)]
    public bool Underline { get; set; }
    /// <summary>Characters stacked one under another.</summary>
    [Prop("Layout", "Stack letters vertically", Order = 24)]
    public bool Vertical { get; set; }
    /// <summary>Line height as a multiple of the normal one.</summary>
    [Prop("Layout", "Line spacing", Order = 23, Min = 0.5, Max = 3, Step = 0.1)]
    public double LineSpacing { get; set; } = 1.0;
    /// <summary>White text on a black box.</summary>
    [Prop("Colour", "White on black", Order = 30)]
    public bool Inverse { get; set; }
    [Prop("Layout", "Align", Order = 20)]
    public TextAlign Align { get; set; }
    [Prop("Layout", "Vertical align", Order = 21)]
    public VerticalAlign VAlign { get; set; }
    [Prop("Layout", "Fit to box", Order = 22)]
    public TextFit Fit { get; set; }
    [Prop("Colour", "Text colour", Order = 31, ColorPicker = true)]
    public string TextColor { get; set; } = "#000000";
    [Prop("Colour", "Background", Order = 32, ColorPicker = true, AllowNone = true)]
    public string BackgroundColor { get; set; } = "";
    [Prop("Colour", "Background corner radius (mm)", Order = 33, Min = 0, Max = 20, Step = 0.5)]
    public double BackgroundRadiusMm { get; set; }
}
