/*
 * One field of a property form: what it is called, where it sits, how it reads and writes its
 * value and which editor shows it. PropertyPanel builds these from [Prop] attributes and the
 * dialogs build them by hand; PropertyPanel and FormWindow turn them into editors.
 */
namespace SelnoVex.App.Designer;

public sealed class FieldDesc
{
    public string Key { get; set; } = "";
    public string Group { get; set; } = "";
    public string Label { get; set; } = "";
    public string? Help { get; set; }
    /// <summary>The value's type; a field that leaves it unset is edited as text.</summary>
    public Type Type { get; set; } = typeof(string);
    public Func<object?> Get { get; set; } = () => null;
    public Action<object?> Set { get; set; } = _ => { };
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
    public bool Password { get; set; }
    /// <summary>Offered values for a text field, asked for when the editor is built.</summary>
    public Func<IEnumerable<string>>? Choices { get; set; }
    /// <summary>Turns the field into a button that runs this.</summary>
    public Action? Click { get; set; }
    public ImageSource? ButtonImage { get; set; }
    public bool HelpBelow { get; set; }
    /// <summary>Label and value pairs offered as one-click entries under a text box.</summary>
    public IReadOnlyList<(string Label, string Value)>? Quick { get; set; }
    /// <summary>Checks the typed text: ok, and the message shown under the box.</summary>
    public Func<string, (bool ok, string message)>? Check { get; set; }
}
