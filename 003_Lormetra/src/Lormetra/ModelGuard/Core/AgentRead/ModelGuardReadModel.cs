/*
 * Answers the agent read questions from an IModelGuardReadSource, reading its connection state,
 * configuration and licence on each call instead of storing them. Policy and action lookups first
 * resolve the caller's text against the fixed catalogues in AgentActions, so unknown ids or keys
 * return null before any state is read. GetRules and GetPolicy gate on RulesAccess, while
 * ExplainAction gates on PolicyEnforcement and then maps the policy mode to one of the four
 * outcome strings. Shared private helpers build RuleItem and the user-facing text, so GetPolicy
 * and ExplainAction describe a mode with the same wording.
 */
using System.Globalization;
using AccessPolicy;
using Lormetra.ModelGuard.Core.Configuration;


namespace Lormetra.ModelGuard.Core.AgentRead;

/// <summary>
/// The read model over the plugin's already-loaded state, plus the administrator's explanation text
/// for the few policies whose result depends on configuration the agent surface never shows.
/// </summary>
public sealed class ModelGuardReadModel : IModelGuardReadModel
{
    /// <summary>No active policy restricts the action.</summary>
    public const string Allowed = "Allowed";

    /// <summary>Justification policy is Active: confirmation, then allowed with a reason.</summary>
    public const string AllowedWithConfirmation = "AllowedWithConfirmation";

    /// <summary>Strict policy is Active: the action is refused.</summary>
    public const string Blocked = "Blocked";

    /// <summary>Policies are not enforced right now.</summary>
    public const string NotEnforced = "NotEnforced";

    /// <summary>
    /// Used by GetPolicy and ExplainAction when a catalogued policy id has no entry in the loaded
    /// configuration; the action is then treated as unrestricted.
    /// </summary>
    private const string NotPresentReason =
        "This policy is not present in the current configuration, so the action is not restricted.";

    /// <summary>
    /// The only state the model holds; each question reads the source's properties at call time.
    /// </summary>
    private readonly IModelGuardReadSource source;

    public ModelGuardReadModel(IModelGuardReadSource source)
    {
        this.source = source;
    }

    public LicenseInfo GetLicense()
    {
        return source.License;
    }

    public StatusResult GetStatus()
    {
        // Read once into locals so every field of the result is built from the same three values.
        ConnectionState state = source.State;
        ConfigurationSnapshot? configuration = source.Configuration;
        LicenseInfo license = source.License;

        // Configuration fields are null when no configuration is loaded, and IsAdministrator is
        // then false whatever the source reports; the update time uses the invariant culture and a
        // yyyy-MM-ddTHH:mm:ss pattern with a literal Z suffix.
        return new StatusResult
        {
            ConnectionState = state.ToString(),
            ConnectionMeaning = Meaning(state),
            PoliciesActive = PolicyEnforcement.IsActive(license.Licensed, state),
            PoliciesInactiveReason = PolicyEnforcement.InactiveReason(license.Licensed, state),
            ConfigurationId = configuration?.ConfigurationId,
            ConfigurationVersion = configuration?.Version,
            ConfigurationUpdatedAtUtc = configuration?.UpdatedAtUtc.ToString(
                "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
            IsAdministrator = configuration is not null && source.IsAdministrator,
            PluginVersion = source.PluginVersion,
            RevitVersion = source.RevitVersion,
            License = license,
        };
    }

    public RulesResult GetRules()
    {
        ConnectionState state = source.State;
        ConfigurationSnapshot? configuration = source.Configuration;

        // When rules are unavailable the result carries only the reason and an empty policy list;
        // the configuration! dereference below assumes this check has already turned away a null
        // configuration.
        if (!RulesAccess.IsAvailable(state, configuration is not null))
        {
            return new RulesResult { Available = false, Reason = RulesAccess.UnavailableReason(state) };
        }

        // Sorting by id gives the same order for the same set of policies whatever order the
        // configuration lists them in.
        IEnumerable<RuleItem> policies = configuration!.Policies
            .OrderBy(p => p.Id)
            .Select(ToItem);
        return new RulesResult { Available = true, Policies = policies.ToList() };
    }

    public PolicyDetail? GetPolicy(string policyId)
    {
        // The catalogue match trims and ignores case, then yields the catalogue's own spelling; an
        // id outside the catalogue returns null even if the configuration contains it.
        string? canonicalId = AgentActions.FindPolicyId(policyId);
        if (canonicalId is null)
        {
            return null;
        }

        ConnectionState state = source.State;
        ConfigurationSnapshot? configuration = source.Configuration;
        if (!RulesAccess.IsAvailable(state, configuration is not null))
        {
            return new PolicyDetail { Available = false, Reason = RulesAccess.UnavailableReason(state) };
        }

        var licensed = source.License.Licensed;
        PolicySnapshot? snapshot = Find(configuration!, canonicalId);
        // A catalogued policy absent from the configuration is still reported as available, with
        // no Policy item.
        if (snapshot is null)
        {
            return new PolicyDetail
            {
                Available = true,
                Reason = NotPresentReason,
                ActiveNow = PolicyEnforcement.IsActive(licensed, state),
            };
        }

        // WhatHappens describes the mode only while enforcement is active; otherwise it prefixes
        // the inactive reason with "Nothing right now: ".
        var active = PolicyEnforcement.IsActive(licensed, state);
        return new PolicyDetail
        {
            Available = true,
            Policy = ToItem(snapshot),
            ActiveNow = active,
            WhatHappens = active
                ? WhatTheUserSees(snapshot)
                : "Nothing right now: " + PolicyEnforcement.InactiveReason(licensed, state),
        };
    }

    public ActionOutcomeResult? ExplainAction(string action)
    {
        AgentAction? mapped = AgentActions.Find(action);
        if (mapped is null)
        {
            return null;
        }

        ConnectionState state = source.State;
        ConfigurationSnapshot? configuration = source.Configuration;
        var licensed = source.License.Licensed;

        // With no configuration there is no snapshot, so the action can only reach the
        // not-enforced or not-present branch below.
        PolicySnapshot? snapshot = configuration is null ? null : Find(configuration, mapped.PolicyId);
        IReadOnlyList<string> notes = Notes(mapped.PolicyId);
        var policyName = Localizer.TranslatePolicyName(mapped.PolicyId, Localizer.Translate);

        // Enforcement is checked before the snapshot, so an inactive state reports NotEnforced
        // even for a configured policy, with Mode still showing the configured mode or null.
        if (!PolicyEnforcement.IsActive(licensed, state))
        {
            return new ActionOutcomeResult
            {
                Action = mapped.Key,
                PolicyId = mapped.PolicyId,
                PolicyName = policyName,
                Mode = snapshot?.Mode.ToString(),
                Outcome = NotEnforced,
                Reason = PolicyEnforcement.InactiveReason(licensed, state),
                WhatTheUserSees = "Nothing: ModelGuard is not enforcing policies right now.",
                Notes = notes,
            };
        }

        // A missing policy is described as Disabled, which gives the "does not interfere" text;
        // the true and 0 arguments have no effect on that branch.
        if (snapshot is null)
        {
            return new ActionOutcomeResult
            {
                Action = mapped.Key,
                PolicyId = mapped.PolicyId,
                PolicyName = policyName,
                Outcome = Allowed,
                Reason = NotPresentReason,
                WhatTheUserSees = WhatTheUserSees(PolicyMode.Disabled, true, 0),
                Notes = notes,
            };
        }

        // Only Justify and StrictBlock restrict; every other mode, Disabled included, maps to
        // Allowed, and Reason stays null here.
        var outcome = snapshot.Mode switch
        {
            PolicyMode.Justify => AllowedWithConfirmation,
            PolicyMode.StrictBlock => Blocked,
            _ => Allowed,
        };

        return new ActionOutcomeResult
        {
            Action = mapped.Key,
            PolicyId = mapped.PolicyId,
            PolicyName = policyName,
            Mode = snapshot.Mode.ToString(),
            Outcome = outcome,
            WhatTheUserSees = WhatTheUserSees(snapshot),
            Notes = notes,
        };
    }

    private static PolicySnapshot? Find(ConfigurationSnapshot configuration, string id)
    {
        // Case-insensitive match against the configuration's ids; if several match, the first in
        // list order wins.
        return configuration.Policies.FirstOrDefault(
            p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
    }

    private static RuleItem ToItem(PolicySnapshot policy)
    {
        // Justification is built only for Justify mode, and MinLength only when a reason is
        // required, so a Justify policy without a required reason reports Required false and
        // MinLength null.
        return new RuleItem
        {
            Id = policy.Id,
            Name = Localizer.TranslatePolicyName(policy.Id, Localizer.Translate),
            Description = Localizer.TranslatePolicyNameOrEmpty(policy.Id, Localizer.Translate),
            Mode = policy.Mode.ToString(),
            Effect = Localizer.GetModeLabel(policy.Mode, policy.RequireJustification, Localizer.Translate),
            Justification = policy.Mode == PolicyMode.Justify
                ? new JustificationInfo
                {
                    Required = policy.RequireJustification,
                    MinLength = policy.RequireJustification ? policy.MinJustificationLength : null,
                }
                : null,
        };
    }

    private static string WhatTheUserSees(PolicySnapshot policy)
    {
        return WhatTheUserSees(policy.Mode, policy.RequireJustification, policy.MinJustificationLength);
    }

    private static string WhatTheUserSees(PolicyMode mode, bool requireJustification, int minLength)
    {
        // Example: Justify, reason required, minLength 10 gives "...must enter a reason of at
        // least 10 characters. The action counts..."; a minLength of 0 or less drops the length
        // clause, and no required reason gives the acknowledgement text.
        return mode switch
        {
            PolicyMode.Justify => requireJustification
                ? "A confirmation dialog appears and the user must enter a reason" +
                  (minLength > 0
                      ? " of at least " + minLength.ToString(CultureInfo.InvariantCulture) + " characters"
                      : string.Empty) +
                  ". The action counts as done only after the reason is confirmed; the event is written to the shared log."
                : "A dialog with the administrator's message appears and the user must acknowledge it; no reason is required. The event is written to the shared log.",
            PolicyMode.StrictBlock =>
                "The action is cancelled and a message with the reason is shown to the user; the event is written to the shared log.",
            _ => "Nothing: ModelGuard does not interfere with this action.",
        };
    }

    private static IReadOnlyList<string> Notes(string policyId)
    {
        // Only the approved-paths family policy gets a note, since its outcome depends on a folder
        // list not exposed here; every other policy gets an empty array, never null.
        return policyId == PolicyIds.LoadFamilyApprovedPaths
            ? new[]
            {
                "The result depends on the folder the family file is loaded from: only files under the folders approved by the administrator are allowed, and an empty list blocks all loads from file. The list of folders is not shown to AI agents.",
            }
            : Array.Empty<string>();
    }

    private static string Meaning(ConnectionState state)
    {
        // Any other state value falls to the default not-connected text.
        return state switch
        {
            ConnectionState.Connected =>
                "Connected to the shared configuration; policies come from the network copy.",
            ConnectionState.CachedConfiguration =>
                "The shared configuration is unavailable; ModelGuard uses the last successfully loaded local copy. Policies are still enforced.",
            ConnectionState.SafeMode =>
                "Safe mode: the configuration cannot be loaded and there is no local copy. Policies are not enforced.",
            _ =>
                "This computer is not connected to a configuration yet. Policies are not enforced.",
        };
    }
}
