using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// One field of the fingerprint, before and after. Both sides always - a field that is
    /// there in one and not in the other is the interesting case, not a missing line.
    /// </summary>
    internal sealed class FingerprintFieldChange
    {
        public FingerprintFieldChange(string field, string before, string after)
        {
            Field = field;
            Before = before;
            After = after;
        }

        [System.Text.Json.Serialization.JsonPropertyName("field")]
        public string Field { get; }

        /// <summary>The value in the earlier fingerprint.</summary>
        [System.Text.Json.Serialization.JsonPropertyName("before")]
        public string Before { get; }

        [System.Text.Json.Serialization.JsonPropertyName("after")]
        public string After { get; }
    }

    /// <summary>
    /// What two fingerprints disagree about.
    /// </summary>
    internal sealed class FingerprintDifference
    {
        public FingerprintDifference(
            IReadOnlyList<FingerprintFieldChange> differences,
            IReadOnlyList<string> notCompared,
            ModelWatchResult observed)
        {
            Differences = differences;
            NotCompared = notCompared;
            Observed = observed;
        }

        [System.Text.Json.Serialization.JsonPropertyName("identical")]
        public bool Identical => Differences.Count == 0;

        [System.Text.Json.Serialization.JsonPropertyName("differences")]
        public IReadOnlyList<FingerprintFieldChange> Differences { get; }

        /// <summary>Serialized only when not empty, through <see cref="NotComparedForJson"/>.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public IReadOnlyList<string> NotCompared { get; }

        /// <summary>
        /// Null - and so omitted - when every part was compared.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("notCompared")]
        public IReadOnlyList<string> NotComparedForJson => NotCompared.Count > 0 ? NotCompared : null;

        /// <summary>
        /// The model watch that goes with the comparison - see ModelWatchResult.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("observed")]
        public ModelWatchResult Observed { get; }
    }

    /// <summary>
    /// Compares two fingerprints field by field as <see cref="Fingerprint.Flatten"/> lays them
    /// out. A field that only one side has reads as <see cref="Fingerprint.None"/> on the other.
    /// The counted fields are skipped when either side has no counts.
    /// </summary>
    internal static class FingerprintDiff
    {
        /// <summary>Every key under it is the counted layer.</summary>
        private const string FullPrefix = "full.";

        /// <summary>
        /// Compared name by name, not position by position: first the keys of the earlier
        /// fingerprint, then those only the later one has.
        /// </summary>
        public static FingerprintDifference Compare(Fingerprint before, Fingerprint after, ModelWatchResult observed)
        {
            List<string> notCompared = new List<string>();

            // When a side has no counts, the counted group is skipped; if a full fingerprint
            // was asked for on either side, the reason is named.
            bool onlyOneCounted = before.Full == null || after.Full == null;
            // Two quick fingerprints both lack counts by design, so no reason is added for them.
            if (onlyOneCounted && (before.Level == FingerprintLevel.Full || after.Level == FingerprintLevel.Full))
            {
                notCompared.Add(before.Partial || after.Partial
                    ? "full: not compared, one fingerprint is partial (the deadline ran out before the counts were done)"
                    : "full: not compared, one fingerprint has no counts (it is quick)");
            }

            IReadOnlyDictionary<string, string> left = before.Flatten();
            IReadOnlyDictionary<string, string> right = after.Flatten();
            List<FingerprintFieldChange> changes = new List<FingerprintFieldChange>();
            // The earlier side's keys come first in its own order, then keys only the later side
            // has, so each key is visited once.
            foreach (string key in left.Keys.Concat(right.Keys.Where(k => !left.ContainsKey(k))))
            {
                if (onlyOneCounted && key.StartsWith(FullPrefix, StringComparison.Ordinal))
                {
                    continue;
                }

                // A key missing on one side reads as None, so, for instance, a new link shows as
                // "(none) -> loaded status" rather than being dropped.
                string valueLeft = left.TryGetValue(key, out string l) ? l : Fingerprint.None;
                string valueRight = right.TryGetValue(key, out string r) ? r : Fingerprint.None;
                // Ordinal comparison: values are already culture-invariant text, so any byte
                // difference counts as a change.
                if (!string.Equals(valueLeft, valueRight, StringComparison.Ordinal))
                {
                    changes.Add(new FingerprintFieldChange(key, valueLeft, valueRight));
                }
            }

            return new FingerprintDifference(changes, notCompared, observed);
        }
    }
}
