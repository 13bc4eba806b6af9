namespace Lormetra.ModelGuard.Core.AgentRead;

using System;
using System.Collections.Generic;
using System.Text.Json;
using AccessPolicy;

/// <summary>
/// The active configuration the agent read surface uses. Published by the controller on every
/// configuration reload. When unavailable, the agent tools fail closed (no snapshot leak).
/// </summary>
public sealed class ConfigurationSnapshot
{
    /// <summary>Logical configuration identifier.</summary>
    public string ConfigurationId { get; set; } = string.Empty;

    /// <summary>The active configuration version.</summary>
    public int Version { get; set; }

    /// <summary>When <see cref="Version"/> of <see cref="ConfigurationId"/> was recorded (UTC).</summary>
    public DateTime UpdatedAtUtc { get; set; }

    /// <summary>All policies in the active configuration.</summary>
    public IReadOnlyList<PolicySnapshot> Policies { get; set; } = Array.Empty<PolicySnapshot>();
}

/// <summary>
/// One policy entry. Carries enrichment fields (Mode, RequireJustification, MinJustificationLength) so the
/// agent tools can derive additional reads without a config round-trip.
/// </summary>
public sealed class PolicySnapshot
{
    /// <summary>Stable policy id (e.g. omc.baseline.macro.signed).</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>Allowlist or blocklist semantics.</summary>
    public PolicyMode Mode { get; set; }

    /// <summary>Whether a justification is required for the governed action.</summary>
    public bool RequireJustification { get; set; } = true;

    /// <summary>Minimum justification length when required (0 = no minimum).</summary>
    public int MinJustificationLength { get; set; }
}

/// <summary>
/// Policy-enforcement gate: predictions/evidence may only claim enforcement/justification posture
/// when the extension is licensed AND the active configuration is loaded (safe mode has no configuration, so it
/// can never produce a likely-allowed prediction).
/// </summary>
public static class PolicyEnforcement
{
    /// <summary>Returns true when predictions may claim enforcement posture.</summary>
    public static bool IsActive(bool licensed, ConnectionState state)
        => licensed && state != ConnectionState.NotConfigured && state != ConnectionState.SafeMode;

    /// <summary>
    /// A user-facing sentence explaining why policies are not enforced, or null when enforcement is active.
    /// Distinguishes the causes the license page can show: unlicensed, not connected (no configuration yet —
    /// usually before the first refresh), and safe mode (configuration cache missing).
    /// </summary>
    public static string? InactiveReason(bool licensed, ConnectionState state)
    {
        // Returns null when enforced, so callers can use a non-null result as the signal to show a
        // reason.
        if (IsActive(licensed, state))
            return null;

        // The license is checked first, so an unlicensed install reports the license even while in
        // safe mode or not connected.
        if (!licensed)
            return "The ModelGuard license is not active, so policies are not enforced.";

        // Here the license is active and IsActive was false, so the state is NotConnected or
        // SafeMode; anything but SafeMode is therefore NotConnected.
        if (state != ConnectionState.SafeMode)
            return "This computer is not connected to a ModelGuard configuration yet, so policies are not enforced.";

        // Only SafeMode with an active license reaches this message.
        return "ModelGuard is in safe mode: the configuration cannot be loaded and there is no local copy, "
            + "so policies are not enforced.";
    }
}

/// <summary>Visibility gate for the Rules API tool: hidden when there is no active policy posture.</summary>
public static class RulesAccess
{
    /// <summary>True when the rules tool may be offered: a configuration is loaded and not safe mode.</summary>
    public static bool IsAvailable(ConnectionState state, bool hasConfiguration)
        => hasConfiguration && state != ConnectionState.SafeMode;

    /// <summary>A user-facing reason when rules are unavailable (no configuration, or safe mode).</summary>
    public static string UnavailableReason(ConnectionState state)
        => state == ConnectionState.SafeMode
            ? "Rules are hidden in safe mode: the configuration cannot be loaded."
            : "No configuration is loaded: this computer is not connected to a ModelGuard configuration yet.";
}
