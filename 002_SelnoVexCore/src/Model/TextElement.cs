/*
 * A block of text with fields in braces, its font, alignment and fitting.
 */
namespace SelnoVex.Core.Model;

public class TextElement : LabelElement
{
    public override string Kind => "Text";

    public string Text { get; set; } = "";
    public string FontFamily { get; set; } = "Arial";
    public double FontSizePt { get; set; } = 10;
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public bool Strikethrough { get; set; }
    public bool Underline { get; set; }
    /// <summary>Characters stacked one under another.</summary>
    public bool Vertical { get; set; }
    /// <summary>Line height as a multiple of the normal one.</summary>
    public double LineSpacing { get; set; } = 1.0;
    /// <summary>White text on a black box.</summary>
    public bool Inverse { get; set; }
    public TextAlign Align { get; set; }
    public VerticalAlign VAlign { get; set; }
    public TextFit Fit { get; set; }
    public string TextColor { get; set; } = "#000000";
    public string BackgroundColor { get; set; } = "";
    public double BackgroundRadiusMm { get; set; }
}
