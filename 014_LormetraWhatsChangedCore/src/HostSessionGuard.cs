/*
 * Ties session state to the host model. It gives a short folder name from the model's key, tells
 * when a key change needs a session reset, and builds the document scope of a full scan.
 */
using System;
using System.Collections.Generic;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

public static class HostSessionGuard
{
    /// <summary>Имя папки текущей модели.</summary>
    public static string HostKeyFolderName(string hostDocumentKey)
    {
        var hashed = DocumentKey.HashString(hostDocumentKey);
        // Keeps at most the first 16 characters of the hashed key.
        return hashed.Length <= 16 ? hashed : hashed[..16];
    }

    /// <summary>
    /// No reset when there was no previous key; any later change, including to null, resets.
    /// </summary>
    public static bool ShouldResetSession(string? previousHostKey, string? newHostKey)
        => previousHostKey != null && !string.Equals(previousHostKey, newHostKey, StringComparison.Ordinal);

    /// <summary>
    /// Scope полного скана: текущие документы + ранее отслеженные link: документы.
    /// </summary>
    public static HashSet<string> BuildFullScanScope(
        IEnumerable<string> currentDocumentKeys,
        IEnumerable<string> baselineDocumentKeys)
    {
        var scope = new HashSet<string>(currentDocumentKeys, StringComparer.Ordinal);
        foreach (var key in baselineDocumentKeys)
        {
            // Baseline keys are added only when they start with "link:"; other baseline documents
            // that are not current are left out.
            if (key.StartsWith("link:", StringComparison.Ordinal))
                scope.Add(key);
        }
        return scope;
    }
}
