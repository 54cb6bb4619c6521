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

    public string Name { get; set; } = "";

    public double X { get; set; }
    public double Y { get; set; }
    public double W { get; set; } = 30;
    public double H { get; set; } = 10;

    /// <summary>When set, the element prints only if this field has a value.</summary>
    public string PrintIfField { get; set; } = "";

    public Rotation Rotation { get; set; }
    /// <summary>Elements sharing a group id move and select together.</summary>
    public string? GroupId { get; set; }
    public bool Locked { get; set; }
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
