/*
 * Property bags that ModelGuardReadModel fills and System.Text.Json writes under the camelCase
 * names set by each JsonPropertyName attribute. Non-nullable strings and lists start empty, so an
 * unset field serializes as an empty value instead of null.
 */
using System.Text.Json.Serialization;

namespace Lormetra.ModelGuard.Core.AgentRead;

// Result types for the agent read questions.

/// <summary>Result of GetStatus.</summary>
public sealed class StatusResult
{
    /// <summary>
    /// Holds the enum member name from ConnectionState.ToString, not a number.
    /// </summary>
    [JsonPropertyName("connectionState")]
    public string ConnectionState { get; set; } = string.Empty;

    [JsonPropertyName("connectionMeaning")]
    public string ConnectionMeaning { get; set; } = string.Empty;

    [JsonPropertyName("policiesActive")]
    public bool PoliciesActive { get; set; }

    [JsonPropertyName("policiesInactiveReason")]
    public string? PoliciesInactiveReason { get; set; }

    [JsonPropertyName("configurationId")]
    public string? ConfigurationId { get; set; }

    [JsonPropertyName("configurationVersion")]
    public int? ConfigurationVersion { get; set; }

    /// <summary>
    /// Null when no configuration is loaded; otherwise a UTC timestamp string ending in a literal
    /// Z.
    /// </summary>
    [JsonPropertyName("configurationUpdatedAtUtc")]
    public string? ConfigurationUpdatedAtUtc { get; set; }

    [JsonPropertyName("isAdministrator")]
    public bool IsAdministrator { get; set; }

    [JsonPropertyName("pluginVersion")]
    public string PluginVersion { get; set; } = string.Empty;

    [JsonPropertyName("revitVersion")]
    public string RevitVersion { get; set; } = string.Empty;

    [JsonPropertyName("license")]
    public LicenseInfo License { get; set; } = new();
}

/// <summary>One policy's rule: behaviour, effect and justification metadata.</summary>
public sealed class RuleItem
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("description")]
    public string Description { get; set; } = string.Empty;

    [JsonPropertyName("mode")]
    public string Mode { get; set; } = string.Empty;

    [JsonPropertyName("effect")]
    public string Effect { get; set; } = string.Empty;

    [JsonPropertyName("justification")]
    public JustificationInfo? Justification { get; set; }
}

/// <summary>Justification metadata; null unless the mode is Justify.</summary>
public sealed class JustificationInfo
{
    [JsonPropertyName("required")]
    public bool Required { get; set; }

    /// <summary>
    /// Null when a reason is not required, so a value of zero still means a reason is required.
    /// </summary>
    [JsonPropertyName("minLength")]
    public int? MinLength { get; set; }
}

/// <summary>Result of GetRules.</summary>
public sealed class RulesResult
{
    [JsonPropertyName("available")]
    public bool Available { get; set; }

    [JsonPropertyName("reason")]
    public string? Reason { get; set; }

    /// <summary>
    /// Stays the empty default when Available is false.
    /// </summary>
    [JsonPropertyName("policies")]
    public IReadOnlyList<RuleItem> Policies { get; set; } = [];
}

/// <summary>Result of GetPolicy.</summary>
public sealed class PolicyDetail
{
    [JsonPropertyName("available")]
    public bool Available { get; set; }

    /// <summary>
    /// Set when Available is false, and also when the policy is catalogued but missing from the
    /// configuration.
    /// </summary>
    [JsonPropertyName("reason")]
    public string? Reason { get; set; }

    [JsonPropertyName("policy")]
    public RuleItem? Policy { get; set; }

    [JsonPropertyName("activeNow")]
    public bool ActiveNow { get; set; }

    /// <summary>
    /// Null unless the policy was found in the configuration.
    /// </summary>
    [JsonPropertyName("whatHappens")]
    public string? WhatHappens { get; set; }
}
