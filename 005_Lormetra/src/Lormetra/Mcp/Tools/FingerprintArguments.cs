using System;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Server;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Arguments of a fingerprint request. All of them are optional.
    /// </summary>
    internal sealed class FingerprintArguments : McpDocumentArguments
    {
        /// <summary>How long the counting part may run when the caller says nothing.</summary>
        public const int DefaultTimeoutSeconds = 10;

        /// <summary>
        /// The most the caller may ask for.
        /// </summary>
        public const int MaxTimeoutSeconds = 60;

        public const int MaxLabelLength = 40;

        [JsonPropertyName("level")]
        public string Level { get; set; }

        [JsonPropertyName("timeoutSeconds")]
        public int? TimeoutSeconds { get; set; }

        /// <summary>A name this fingerprint is saved under, for a later one to be compared against.</summary>
        [JsonPropertyName("save")]
        public string Save { get; set; }

        /// <summary>The name of a saved fingerprint to compare this one against.</summary>
        [JsonPropertyName("compareTo")]
        public string CompareTo { get; set; }

        [JsonPropertyName("forget")]
        public bool? Forget { get; set; }

        public FingerprintPlan Parse()
        {
            FingerprintLevel level = FingerprintLevel.Quick;
            if (Level != null)
            {
                // Surrounding spaces and case are ignored, so " Full " is accepted; an empty or
                // blank string is rejected.
                string requested = Level.Trim();
                if (string.Equals(requested, "quick", StringComparison.OrdinalIgnoreCase))
                {
                    level = FingerprintLevel.Quick;
                }
                else if (string.Equals(requested, "full", StringComparison.OrdinalIgnoreCase))
                {
                    level = FingerprintLevel.Full;
                }
                else
                {
                    throw new McpInvalidParamsException("Argument 'level' must be 'quick' or 'full'.");
                }
            }

            // Zero and negatives are rejected as well as values above MaxTimeoutSeconds; null
            // falls back to the default.
            if (TimeoutSeconds.HasValue &&
                (TimeoutSeconds.Value < 1 || TimeoutSeconds.Value > MaxTimeoutSeconds))
            {
                throw new McpInvalidParamsException(string.Format(
                    "Argument 'timeoutSeconds' must be a whole number from 1 to {0}.", MaxTimeoutSeconds));
            }

            // Labels are trimmed before the length check, so "  a  " is stored as "a" and a blank
            // label is an error.
            string save = Label(Save, "save");
            string compareTo = Label(CompareTo, "compareTo");

            // Keeping a baseline (forget = false) only means something together with compareTo.
            if (Forget == false && compareTo == null)
            {
                throw new McpInvalidParamsException("Argument 'forget' only makes sense together with 'compareTo'.");
            }

            return new FingerprintPlan(
                level,
                TimeSpan.FromSeconds(TimeoutSeconds ?? DefaultTimeoutSeconds),
                save,
                compareTo,
                Forget ?? true);
        }

        private static string Label(string value, string argument)
        {
            if (value == null)
            {
                return null;
            }

            string trimmed = value.Trim();
            if (trimmed.Length == 0 || trimmed.Length > MaxLabelLength)
            {
                throw new McpInvalidParamsException(string.Format(
                    "Argument '{0}' must be a label of 1 to {1} characters.", argument, MaxLabelLength));
            }

            return trimmed;
        }
    }
}
