using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AccessPolicy;

/// <summary>
/// Represents a named policy preset (reusable policy bundle). Contains a name and a collection of policies.
/// </summary>
public sealed class PolicyPreset
{
    /// <summary>
    /// Unique name for the preset.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Collection of policies included in the preset.
    /// </summary>
    [JsonPropertyName("policies")]
    public List<PolicyRule> Policies { get; set; } = new();
}
