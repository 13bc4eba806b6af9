using System;
using System.IO;

namespace Lormetra.Segments.Core;

/// <summary>Stable per-document key for catalog overlays (saved path, unsaved title, or session fallback).</summary>
public static class DocumentKey
{
    /// <param name="pathName">Revit <c>Document.PathName</c> when saved; empty for unsaved.</param>
    /// <param name="title">Document title when unsaved.</param>
    /// <param name="sessionHash">Per-session fallback (<c>Document.GetHashCode()</c>) for edge cases.</param>
    public static string Build(string? pathName, string? title, int sessionHash)
    {
        // A null, empty or whitespace-only path counts as unsaved.
        if (!string.IsNullOrWhiteSpace(pathName))
            return PathKeyPart(pathName!);

        return $"\u0001unsaved:{sessionHash}:{title ?? string.Empty}";
    }

    private static string PathKeyPart(string pathName)
    {
        try
        {
            // Normalizes equivalent spellings of one path to a single key.
            return Path.GetFullPath(pathName);
        }
        catch
        {
            // If the path cannot be normalized, the trimmed raw path is used instead.
            return pathName.Trim();
        }
    }
}
