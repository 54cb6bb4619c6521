/*
 * Describes one picker filter tile; ToString returns the label, so controls that show the record
 * without a template display it.
 */
namespace SelnoVex.App.Dialogs;

/// <summary>Filter tile for a picker: <see cref="Key"/> is a group value, <see cref="Label"/> its
/// display text and <see cref="Count"/> the number of items in it.</summary>
public sealed record PickGroup(string Key, string Label, int Count)
{
    public override string ToString() => Label;
}
