/*
 * Lists the built-in sticker designs and serves each design's artwork as base64 text, read from a
 * resource embedded in the assembly. Base64 finds the design by key, returns the cached text when
 * there is some, and otherwise reads the whole resource stream into memory, encodes it and caches
 * the result. KeyOf works the other way: it compares a document's artwork text with each design's
 * encoded artwork to recover the design key. The cache is shared static state, and every access to
 * it happens under a lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelnoVex.Core.Templates;

/// <summary>
/// The artwork behind the designed-sticker templates.
///
/// Each picture is stored once, inside the application, and handed out as
/// the text of its base64 form. A picture stored that way cannot be mislaid.
/// </summary>
public static class PreprintedArt
{
    /// <summary>
    /// A sticker, the measurement of its printed artwork in millimetres, and
    /// the name of the embedded file that holds the artwork.
    /// </summary>
    /// <param name="Key">The picture's own name.</param>
    /// <param name="Name">The name the person reads in the design window.</param>
    /// <param name="WidthMm">Width of the sticker, in millimetres.</param>
    /// <param name="HeightMm">Height of the sticker, in millimetres.</param>
    /// <param name="Resource">The embedded file that holds the artwork.</param>
    public sealed record Art(
        string Key,
        string Name,
        double WidthMm,
        double HeightMm,
        string Resource);

    /// <summary>
    /// Every design the application can load.
    /// </summary>
    public static readonly IReadOnlyList<Art> All = new[]
    {
        new Art("shelf-80x38-blue",   "Shelf label 80 × 38 – blue and yellow",    80.0, 38.1, "Art.shelf-80x38-blue.jpg"),
        new Art("shelf-80x38-purple", "Shelf label 80 × 38 – purple and yellow",  80.0, 38.1, "Art.shelf-80x38-purple.jpg"),
    };

    /// <summary>
    /// Every picture, already turned into base64 text, kept once each, so
    /// that loading a template never turns the same picture into text again.
    /// </summary>
    private static readonly Dictionary<string, string> Cache = new();

    /// <summary>
    /// The base64 text of a design's artwork, or an empty string.
    /// </summary>
    /// <param name="key">
    /// The picture's own name, or something that is not one, in which case
    /// the result is empty.
    /// </param>
    public static string Base64(string key)
    {
        // This is a linear, case-sensitive search of All. An unknown key returns an empty string
        // without touching the cache.
        var art = All.FirstOrDefault(a => a.Key == key);
        if (art == null)
        {
            return "";
        }

        // The lock covers both the lookup and the resource read, so two callers asking for the
        // same key at once still read and encode the resource only once.
        lock (Cache)
        {
            if (Cache.TryGetValue(key, out var text))
            {
                return text;
            }

            using var stream = typeof(PreprintedArt).Assembly.GetManifestResourceStream(art.Resource);
            // A missing resource gives an empty string and is not cached, so the next call tries
            // the resource again.
            if (stream == null)
            {
                return "";
            }
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return Cache[key] = Convert.ToBase64String(copy.ToArray());
        }
    }

    /// <summary>
    /// The design a document says it uses, by the characters of its
    /// artwork, or none at all.
    /// </summary>
    /// <param name="base64">The artwork's characters.</param>
    public static string? KeyOf(string? base64)
    {
        // Empty input is turned away here because a design whose resource is missing encodes to an
        // empty string and would otherwise match it.
        if (string.IsNullOrEmpty(base64))
        {
            return null;
        }
        // This calls Base64 for each design in list order, so the first lookup encodes and caches
        // every design up to the one that matches, or all of them when none does.
        return All.FirstOrDefault(a => Base64(a.Key) == base64)?.Key;
    }
}
