/*
 * Decides whether a path lies at or under any entry of an approved-paths list. Both sides are
 * trimmed, made absolute with Path.GetFullPath where possible, switched to the platform separator
 * and stripped of trailing separators. Approved entries then get exactly one trailing separator,
 * so prefix matching respects directory boundaries. Null, blank or empty inputs and lists all
 * yield false.
 */
using System;
using System.Collections.Generic;

namespace AccessPolicy;

public static class PathPolicy
{
    public static bool IsPathApproved(string? testPath, IReadOnlyList<string>? approvedPaths)
    {
        if (string.IsNullOrWhiteSpace(testPath))
        {
            return false;
        }

        if (approvedPaths == null || approvedPaths.Count == 0)
        {
            return false;
        }

        var normalizedTestPath = NormalizePath(testPath!);
        if (normalizedTestPath.Length == 0)
        {
            return false;
        }

        foreach (var approvedPath in approvedPaths)
        {
            if (string.IsNullOrWhiteSpace(approvedPath))
            {
                continue;
            }

            var normalizedApprovedPath = NormalizeDirectory(approvedPath);
            if (normalizedApprovedPath.Length == 0)
            {
                continue;
            }

            // Matches the approved directory itself, e.g. C:\Data against an approved C:\Data\.
            if (normalizedTestPath.Equals(normalizedApprovedPath.TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // The case-insensitive prefix includes the trailing separator, so C:\Database does not
            // match an approved C:\Data\.
            if (normalizedTestPath.StartsWith(normalizedApprovedPath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static string NormalizeDirectory(string path)
    {
        var normalized = NormalizePath(path);
        if (normalized.Length == 0)
        {
            return string.Empty;
        }

        return normalized[normalized.Length - 1] == System.IO.Path.DirectorySeparatorChar
            ? normalized
            : normalized + System.IO.Path.DirectorySeparatorChar;
    }

    private static string NormalizePath(string path)
    {
        var normalized = path.Trim();
        if (normalized.Length == 0)
        {
            return string.Empty;
        }

        // If GetFullPath throws, the trimmed text is used as given.
        try
        {
            normalized = System.IO.Path.GetFullPath(normalized);
        }
        catch
        {
        }

        return normalized.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar)
            .TrimEnd(System.IO.Path.DirectorySeparatorChar);
    }
}
