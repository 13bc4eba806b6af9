using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace AccessPolicy;

/// <summary>
/// Represents the configuration for ModelGuard, including policies, administrators, and metadata.
/// </summary>
public sealed class AccessConfiguration
{
    /// <summary>
    /// Schema version for this configuration format.
    /// </summary>
    [JsonPropertyName("schemaVersion")]
    public int SchemaVersion { get; set; } = 2;

    /// <summary>
    /// Unique identifier for this configuration.
    /// </summary>
    [JsonPropertyName("configurationId")]
    public string ConfigurationId { get; set; } = string.Empty;

    /// <summary>
    /// Configuration version number.
    /// </summary>
    [JsonPropertyName("version")]
    public int Version { get; set; } = 1;

    /// <summary>
    /// UTC timestamp when configuration was last updated.
    /// </summary>
    [JsonPropertyName("updatedAtUtc")]
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// User who last updated the configuration.
    /// </summary>
    [JsonPropertyName("updatedBy")]
    public string UpdatedBy { get; set; } = string.Empty;

    /// <summary>
    /// List of administrator usernames.
    /// </summary>
    [JsonPropertyName("administrators")]
    public List<string> Administrators { get; set; } = new();

    /// <summary>
    /// Collection of policy definitions.
    /// </summary>
    [JsonPropertyName("policies")]
    public List<PolicyRule> Policies { get; set; } = new();

    /// <summary>
    /// Collection of reusable policy presets.
    /// </summary>
    [JsonPropertyName("policyPresets")]
    public List<PolicyPreset> PolicyPresets { get; set; } = new();

    /// <summary>
    /// Gets a policy by its unique identifier.
    /// </summary>
    /// <param name="policyId">The policy identifier to search for.</param>
    /// <returns>The matching policy, or null if not found.</returns>
    public PolicyRule? FindPolicy(string policyId) => Policies.FirstOrDefault(policy => string.Equals(policy.Id, policyId, StringComparison.OrdinalIgnoreCase));
}
