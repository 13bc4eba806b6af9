/*
 * Wraps a fingerprint with the model watch taken while it was collected and the time collection
 * took, plus save, comparison and warning fields set after construction; Summary turns it into one
 * line of text. Summary dereferences Fingerprint, its Document and Selection, and Collection
 * without null checks, so the constructor must receive them; Difference may be null, which drops
 * the comparison sentence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// A fingerprint together with the watch over its collection and, when asked, its
    /// comparison with a saved one (see ModelWatchResult).
    /// </summary>
    internal sealed class FingerprintResult
    {
        /// <summary>How many differences the summary lists by name.</summary>
        private const int MaxListedInSummary = 10;

        public FingerprintResult(Fingerprint fingerprint, ModelWatchResult collection, long elapsedMilliseconds)
        {
            Fingerprint = fingerprint;
            Collection = collection;
            ElapsedMilliseconds = elapsedMilliseconds;
        }

        [JsonPropertyName("fingerprint")]
        public Fingerprint Fingerprint { get; }

        [JsonPropertyName("collection")]
        public ModelWatchResult Collection { get; }

        [System.Text.Json.Serialization.JsonPropertyName("elapsedMs")]
        public long ElapsedMilliseconds { get; }

        /// <summary>
        /// Settable, unlike the properties above. Summary reads ComparedTo only inside the
        /// comparison sentence, which is built when Difference is not null.
        /// </summary>
        [JsonPropertyName("saved")]
        public string Saved { get; set; }

        [JsonPropertyName("comparedTo")]
        public string ComparedTo { get; set; }

        [JsonPropertyName("difference")]
        public FingerprintDifference Difference { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("warnings")]
        public IReadOnlyList<string> Warnings { get; set; }

        /// <summary>
        /// Builds one sentence for the reading, one for the comparison when there is one, and a
        /// warning when collecting touched the document, then joins them with spaces.
        /// </summary>
        public string Summary()
        {
            Fingerprint reading = Fingerprint;
            List<string> parts = new List<string>
            {
                "Fingerprint (" + reading.LevelName
                    + (reading.Partial ? ", partial: the deadline ran out" : string.Empty)
                    + ") of '" + reading.Document.Title + "': "
                    + (reading.View == null ? "no active view" : "view '" + reading.View.Name + "' (" + reading.View.Type + ")")
                    + $", {reading.Selection.Count} selected, document "
                    + (reading.Document.IsModified ? "modified" : "not modified") + "."
            };

            if (Difference != null)
            {
                if (Difference.Identical)
                {
                    parts.Add("Compared: identical to '" + ComparedTo + "'.");
                }
                else
                {
                    IEnumerable<string> shown = Difference.Differences
                        .Take(MaxListedInSummary)
                        .Select(d => d.Field + ": " + d.Before + " -> " + d.After);
                    // With 13 differences, the first 10 are listed and hidden is 3, so the text
                    // ends "; and 3 more". With 4, hidden is -6 and nothing is added.
                    int hidden = Difference.Differences.Count - MaxListedInSummary;
                    parts.Add(string.Format(
                        "Compared with '{0}': {1} difference(s): {2}",
                        ComparedTo, Difference.Differences.Count, string.Join("; ", shown))
                        + (hidden > 0 ? $"; and {hidden} more" : string.Empty) + ".");
                }
            }

            // Any changed element, committed transaction or modified mark seen during collection
            // means that reading the fingerprint itself altered the document.
            if (Collection.ChangedElements > 0 || Collection.CommittedTransactions > 0 || Collection.MarkedModified)
            {
                parts.Add("Warning: collecting the fingerprint changed the document (see 'collection'); this is a bug of the tool.");
            }

            return string.Join(" ", parts);
        }
    }
}
