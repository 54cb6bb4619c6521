/*
 * IconDef groups a pictogram's key, name, category, keywords and flags with the IconPart drawing
 * parts that render it.
 */
namespace SelnoVex.Core.Model;

/// <summary>Drawing part of a built-in pictogram.</summary>
public sealed record IconPart(IconPartKind Kind, string Data, double Width = 0, double Size = 0,
    bool Bold = true, double X = 12, double Y = 12, string Font = "Arial");

public sealed record IconDef(string Key, string Name, string Category, IconPart[] Parts,
    bool Ring = false, string Keywords = "", bool Slashed = false);
