/*
 * A named list of policy settings, stored with explicit camelCase JSON names.
 */
using System.Text.Json.Serialization;

namespace Lormetra.ModelGuard.Core.Configuration;

public sealed class PolicyPreset
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("policies")]
    public List<PolicySettings> Policies { get; set; } = [];
}
