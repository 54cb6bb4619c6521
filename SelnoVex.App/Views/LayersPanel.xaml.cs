/*
 * Wraps one label element and recomputes the row's glyph, caption and status text from the
 * element's current properties on every read.
 */
using System.Windows;
using System.Windows.Controls;
using SelnoVex.Core.Model;

namespace SelnoVex.App.Views;

public sealed class LayerItem
{
    public LabelElement Element { get; init; } = null!;
    /// <summary>
    /// Two-dimensional symbologies share one glyph and other barcodes another; unmatched element
    /// kinds reuse the generic shape glyph.
    /// </summary>
    public string Icon => Element switch { TextElement => "\xE8D2", BarcodeElement b => b.Symbology is Symbology.QRCode or Symbology.DataMatrix or Symbology.PDF417 ? "\xED14" : "\xEC5F", ImageElement => "\xEB9F", ShapeElement s => s.Shape == ShapeKind.Line ? "\xEA3A" : s.Shape == ShapeKind.Ellipse ? "\xE738" : "\xE739", _ => "\xE739" };
    /// <summary>
    /// A blank name falls back to content, with newlines flattened so multi-line text stays one
    /// row.
    /// </summary>
    public string Title => !string.IsNullOrWhiteSpace(Element.Name) ? Element.Name : Element switch { TextElement t => (t.Text ?? "").Replace("\n", " "), BarcodeElement b => $"{b.Symbology} {b.Data}", _ => Element.Kind };
    /// <summary>
    /// Empty when unlocked, visible and ungrouped.
    /// </summary>
    public string State => (Element.Locked ? "\xE72E " : "") + (Element.Visible ? "" : "\xED1A") + (string.IsNullOrEmpty(Element.GroupId) ? "" : " \xE71D");
}
