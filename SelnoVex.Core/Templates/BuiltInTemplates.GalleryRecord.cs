namespace SelnoVex.Core.Templates;

/// <summary>
/// Ready-made templates for the little kiosk stickers every shop needs.
/// Click one, get a label, type your own words.
/// </summary>
public static partial class BuiltInTemplates
{
    // ------------------------------------------------------------------
    // Gallery – every ready-made design in one list, so the picker can be
    // a proper visual window instead of a tiny dropdown. Each entry builds
    // a fresh copy when clicked.
    // ------------------------------------------------------------------

    /// <summary>
    /// One entry in the template gallery.
    /// </summary>
    public sealed partial record Gallery
    {
    }
}
