/*
 * Drops captures whose document key repeats, keeping the first one and the original order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

public static class DocumentCaptureSet
{
    /// <summary>First capture wins when the same documentKey repeats (stable order).</summary>
    public static IReadOnlyList<DocumentCapture> DistinctByDocumentKey(IReadOnlyList<DocumentCapture> captures)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // The copy stays null until the first duplicate, and is then seeded with the items before
        // it, so a list without duplicates is returned as is, with no new list.
        List<DocumentCapture>? dedup = null;
        for (var i = 0; i < captures.Count; i++)
        {
            if (seen.Add(captures[i].DocumentKey))
                dedup?.Add(captures[i]);
            else
                dedup ??= captures.Take(i).ToList();
        }

        return dedup ?? captures;
    }
}
