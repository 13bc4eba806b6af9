namespace Lormetra.ModelGuard.Core.AgentRead;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// Result of <c>modelguard_get_action_outcome</c>: given an AgentMode request, what <i>would</i> happen
/// (no mutation). Predictive only when assurance is Grounded and enforcement is Active.
/// </summary>
public sealed class ActionOutcomeResult
{
    /// <summary>Normalised action name.</summary>
    [JsonPropertyName("action")]
    public string Action { get; set; } = string.Empty;

    /// <summary>Matched policy id, or empty when no AgentMode policy governs the action.</summary>
    [JsonPropertyName("policyId")]
    public string PolicyId { get; set; } = string.Empty;

    /// <summary>Matched policy name, or empty when none.</summary>
    [JsonPropertyName("policyName")]
    public string PolicyName { get; set; } = string.Empty;

    /// <summary>Configured mode of the matched policy (<c>allowlist</c>/<c>blocklist</c>); null + Unknown otherwise.</summary>
    [JsonPropertyName("mode")]
    public string? Mode { get; set; }

    /// <summary>One of <c>WouldLikelyRun</c>, <c>WouldLikelyNeedJustification</c>, <c>WouldLikelyBeReverted</c>,
    /// <c>Unknown</c>. Unknown unless the verdict is predictable (Grounded + Active).</summary>
    [JsonPropertyName("outcome")]
    public string Outcome { get; set; } = string.Empty;

    /// <summary>Short reason: predicted outcome, or, when Unknown, why prediction is unavailable.</summary>
    [JsonPropertyName("reason")]
    public string? Reason { get; set; }

    /// <summary>What the user would likely see (no-story line) — the Detect &amp; Explain story.</summary>
    [JsonPropertyName("whatTheUserSees")]
    public string WhatTheUserSees { get; set; } = string.Empty;

    /// <summary>Honest limits (assurance/enforcement), e.g. "Revit does not expose the pre-action command
    /// snapshot; predictions assume a typical command snapshot."</summary>
    [JsonPropertyName("notes")]
    public IReadOnlyList<string> Notes { get; set; } = System.Array.Empty<string>();
}
