using System;
using System.Text.Json.Serialization;

namespace Lormetra.Updater
{
    /// <summary>
    /// Persisted schedule/skip state for one plugin's update checks, stored
    /// per-plugin so plugins share nothing.
    /// </summary>
    public sealed class UpdateState
    {
        /// <summary>UTC time of the last <em>successful</em> check, used by the
        /// schedule's normal check interval.</summary>
        [JsonPropertyName("lastCheckUtc")]
        public DateTime? LastCheckUtc { get; set; }

        /// <summary>UTC time of the last <em>attempt</em> (success or failure),
        /// used by the schedule's retry interval.</summary>
        [JsonPropertyName("lastAttemptUtc")]
        public DateTime? LastAttemptUtc { get; set; }

        /// <summary>Release version the user chose to skip, or <c>null</c>.</summary>
        [JsonPropertyName("skippedVersion")]
        public string? SkippedVersion { get; set; }

        /// <summary>Version last offered, or <c>null</c>.</summary>
        [JsonPropertyName("lastNotifiedVersion")]
        public string? LastNotifiedVersion { get; set; }

        /// <summary>The manifest's top-level <c>latest.version</c> from the most
        /// recent successful fetch, or <c>null</c> before the first one. Stored
        /// only; no decision reads it.</summary>
        [JsonPropertyName("lastSeenLatest")]
        public string? LastSeenLatest { get; set; }
    }
}
