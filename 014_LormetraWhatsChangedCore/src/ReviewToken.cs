using Lormetra.WhatsChanged.Core.Models;
using System.Globalization;

namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Deterministic identity of a PendingDiff's review-relevant content: a short SHA-256 hex
/// digest of the diff's creation time, partial-scan flag and change records.
/// </summary>
public static class ReviewToken
{
    /// <summary>The token of a diff - null when there is none.</summary>
    public static string? For(PendingDiff? diff)
    {
        if (diff is null)
        {
            return null;
        }

        // Field order and separators form part of the token; reordering or adding fields changes
        // every token. A field containing ':' or ';' can make two different change sets join to
        // the same text.
        string canonical = string.Join(";", diff.Changes.Select(c =>
            string.Join(":", new[]
            {
                c.DocumentKey,
                c.UniqueId,
                c.ElementId.ToString(CultureInfo.InvariantCulture),
                c.PrimaryType?.ToString() ?? string.Empty,
                c.AggregatedType?.ToString() ?? string.Empty,
                string.Join(",", c.Tags),
                c.Description,
                c.ChangeDetails ?? string.Empty,
                c.OldValue ?? string.Empty,
                c.NewValue ?? string.Empty,
                c.MovementDeltaMm?.ToString("R", CultureInfo.InvariantCulture) ?? string.Empty,
            })));

        // Converted to UTC ticks so that the same moment held in local or UTC kind hashes the same
        // way.
        string seed = diff.CreatedAt.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture)
                      + "|" + diff.IsPartialScan
                      + "|" + canonical;
        // Keeps only the first 16 hex characters (64 bits) of the digest, so the token is short
        // but not guaranteed unique.
        return HashHelper.Sha256Hex(seed)[..16];
    }
}
