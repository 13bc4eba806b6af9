/*
 * JSON shape of the shared configuration file: schema and document versions, the last change and
 * who made it, the administrator list, per-policy settings and presets. The JSON names are fixed
 * by attributes.
 */
using System.Linq;
using System.Text.Json.Serialization;

namespace Lormetra.ModelGuard.Core.Configuration;

public sealed class ConfigurationDocument
{
    [JsonPropertyName("schemaVersion")]
    public int SchemaVersion { get; set; } = 2;

    [JsonPropertyName("configurationId")]
    public string ConfigurationId { get; set; } = string.Empty;

    /// <summary>
    /// Used as the concurrency counter: a save writes the file's current value plus one.
    /// </summary>
    [JsonPropertyName("version")]
    public int Version { get; set; } = 1;

    [JsonPropertyName("updatedAtUtc")]
    public System.DateTime UpdatedAtUtc { get; set; } = System.DateTime.UtcNow;

    [JsonPropertyName("updatedBy")]
    public string UpdatedBy { get; set; } = string.Empty;

    [JsonPropertyName("administrators")]
    public System.Collections.Generic.List<string> Administrators { get; set; } = new();

    [JsonPropertyName("policies")]
    public System.Collections.Generic.List<PolicySettings> Policies { get; set; } = new();

    [JsonPropertyName("policyPresets")]
    public System.Collections.Generic.List<PolicyPreset> PolicyPresets { get; set; } = new();

    /// <summary>
    /// Matches Id ignoring case and returns the first match when ids repeat, or null when none
    /// matches.
    /// </summary>
    public PolicySettings? GetPolicy(string policyId)
    {
        return Policies.FirstOrDefault((PolicySettings p) =>
            string.Equals(p.Id, policyId, System.StringComparison.OrdinalIgnoreCase));
    }
}
