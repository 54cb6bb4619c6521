/*
 * The base of every element placed on a label: its id, name, box in millimetres and the optional
 * print-if field. Elements are stored polymorphically in the label JSON under a "type" name.
 * PropAttribute tags the members the designer's property panel edits.
 */
using System.Text.Json.Serialization;

namespace SelnoVex.Core.Model;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]
[JsonDerivedType(typeof(TextElement), "Text")]
[JsonDerivedType(typeof(BarcodeElement), "Barcode")]
[JsonDerivedType(typeof(ShapeElement), "Shape")]
[JsonDerivedType(typeof(ImageElement), "Image")]
[JsonDerivedType(typeof(IconElement), "Icon")]
public abstract class LabelElement
{
    /// <summary>A new short unique id.</summary>
    public static string NewId() => Guid.NewGuid().ToString("N")[..12];

    public string Id { get; set; } = NewId();

    /// <summary>What the element is, for the layers list.</summary>
    [JsonIgnore]
    public abstract string Kind { get; }

    [Prop("Behaviour", "Name", Order = 90)]
    public string Name { get; set; } = "";

    [Prop("Position", "Left (mm)", Order = 50, Step = 0.5, Half = true)]
    public double X { get; set; }
    [Prop("Position", "Top (mm)", Order = 51, Step = 0.5, Half = true)]
    public double Y { get; set; }
    [Prop("Position", "Width (mm)", Order = 52, Min = 0.5, Step = 0.5, Half = true)]
    public double W { get; set; } = 30;
    [Prop("Position", "Height (mm)", Order = 53, Min = 0.5, Step = 0.5, Half = true)]
    public double H { get; set; } = 10;

    /// <summary>When set, the element prints only if this field has a value.</summary>
    [Prop("Behaviour", "Print only when this field has a value", Order = 91, FieldPicker = true)]
    public string PrintIfField { get; set; } = "";

    [Prop("Position", "Rotation", Order = 54)]
    public Rotation Rotation { get; set; }
    /// <summary>Elements sharing a group id move and select together.</summary>
    public string? GroupId { get; set; }
    [Prop("Behaviour", "Locked", Order = 92)]
    public bool Locked { get; set; }
    [Prop("Behaviour", "Visible", Order = 93)]
    public bool Visible { get; set; } = true;
}

/// <summary>Marks a property the designer's property panel shows, with its group and caption.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class PropAttribute(string group, string label) : Attribute
{
    public string Group { get; } = group;
    public string Label { get; } = label;
    public int Order { get; set; }
    public string? Help { get; set; }
    public double Min { get; set; } = double.NaN;
    public double Max { get; set; } = double.NaN;
    public double Step { get; set; } = 1;
    public bool Multiline { get; set; }
    public bool FontPicker { get; set; }
    public bool FieldText { get; set; }
    public string? Icon { get; set; }
    public bool Half { get; set; }
    public bool ColorPicker { get; set; }
    public bool AllowNone { get; set; }
    public bool IconPicker { get; set; }
    public bool FieldPicker { get; set; }
}
