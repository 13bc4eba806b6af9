/*
 * Decides whether a file path lies inside any folder from a list of approved folders. Both sides
 * are trimmed, made absolute with Path.GetFullPath where possible, given native separators and
 * compared ordinally ignoring case. A null or empty list, or a blank file path, never matches.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Lormetra.ModelGuard.Core.Configuration;

public static class ApprovedPathMatcher
{
    public static bool IsUnderApprovedPath(string filePath, IReadOnlyList<string>? approvedPaths)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }
        if (approvedPaths == null || approvedPaths.Count == 0)
        {
            return false;
        }
        string normalizedPath = NormalizePath(filePath);
        if (normalizedPath.Length == 0)
        {
            return false;
        }
        // A file matches when it equals an approved folder or starts with that folder plus a
        // trailing separator. So C:\Models\A.dat matches C:\Models, but C:\ModelsOld\A.dat does
        // not. Blank list entries are skipped.
        foreach (string approvedPath in approvedPaths)
        {
            if (string.IsNullOrWhiteSpace(approvedPath))
            {
                continue;
            }
            string approvedFolder = NormalizeFolder(approvedPath);
            if (approvedFolder.Length != 0)
            {
                if (normalizedPath.Equals(approvedFolder.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (normalizedPath.StartsWith(approvedFolder, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static string NormalizeFolder(string path)
    {
        string text = NormalizePath(path);
        if (text.Length == 0)
        {
            return string.Empty;
        }
        // The added trailing separator stops a prefix match on a sibling folder whose name merely
        // begins the same way.
        return text.EndsWith(Path.DirectorySeparatorChar) ? text : (text + Path.DirectorySeparatorChar);
    }

    private static string NormalizePath(string path)
    {
        string text = path.Trim();
        if (text.Length == 0)
        {
            return string.Empty;
        }
        // If GetFullPath throws, the trimmed text is kept unchanged, so a path it rejects can
        // still be compared as plain text.
        try
        {
            text = Path.GetFullPath(text);
        }
        catch (Exception)
        {
        }
        return text.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
    }
}
