/*
 * Both lists are get-only but mutable, so an importer fills them as it reads.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Printing;

/// <summary>Labels found in a ZPL file, with what could not be carried over.</summary>
public sealed class ZplImportResult
{
    public List<LabelDocument> Labels { get; } = new();
    public List<string> Warnings { get; } = new();
}
