using System;
using System.Collections.Generic;
using System.IO;

namespace Lormetra.Segments.Core;

/// <summary>
/// Normalizes and validates optional catalog image paths stored on <see cref="Domain.SegmentDefinition"/>.
/// </summary>
public static class SegmentImagePath
{
    /// <summary>
    /// Supported raster file extensions (case-insensitive).
    /// </summary>
    public static IReadOnlyCollection<string> AllowedExtensions => AllowedExtensionSet;

    /// <summary>
    /// Normalizes a path; empty or whitespace becomes <see langword="null"/>.
    /// </summary>
    public static string? Normalize(string? path)
    {
        if (path is null || string.IsNullOrWhiteSpace(path))
            return null;

        // GetFullPath resolves relative paths against the current working directory, so the same
        // relative input can normalize differently per process.
        return Path.GetFullPath(path.Trim());
    }

    /// <summary>
    /// Compares two image paths after normalization, ignoring case.
    /// </summary>
    public static bool AreEqual(string? left, string? right)
    {
        var normalizedLeft = Normalize(left);
        var normalizedRight = Normalize(right);

        if (normalizedLeft is null && normalizedRight is null)
            return true;
        if (normalizedLeft is null || normalizedRight is null)
            return false;

        // Case-insensitive comparison; two nulls or blanks count as equal, one blank against one
        // path does not.
        return string.Equals(normalizedLeft, normalizedRight, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Validates extension and file existence without loading the image.
    /// </summary>
    public static ImagePathValidationResult ValidateFile(string? path)
    {
        // No image is a valid state, so null or whitespace passes validation.
        if (string.IsNullOrWhiteSpace(path))
            return ImagePathValidationResult.Valid;

        var extension = Path.GetExtension(path);
        // Extension is checked before existence, so a missing file with a wrong extension reports
        // InvalidFormat.
        if (!AllowedExtensionSet.Contains(extension))
            return ImagePathValidationResult.InvalidFormat;

        if (!File.Exists(path))
            return ImagePathValidationResult.FileNotFound;

        return ImagePathValidationResult.Valid;
    }

    private static readonly HashSet<string> AllowedExtensionSet = new(StringComparer.OrdinalIgnoreCase)
    {
        ".png",
        ".jpg",
        ".jpeg",
        ".bmp",
        ".gif"
    };
}
