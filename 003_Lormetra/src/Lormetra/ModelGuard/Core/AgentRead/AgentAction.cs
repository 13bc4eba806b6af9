using AccessPolicy;

namespace Lormetra.ModelGuard.Core.AgentRead;

/// <summary>The fixed set of actions the agent catalogue enumerates.</summary>
/// <param name="Key">The action key used in the catalogue and in ExplainAction.</param>
/// <param name="PolicyId">The id of the policy that restricts this action.</param>
public sealed record AgentAction(string Key, string PolicyId);

/// <summary>
/// The fixed catalogue of actions, resolved to policy identifiers.
/// </summary>
public static class AgentActions
{
    /// <summary>
    /// Keys and policy ids are matched case-insensitively after trimming; order here is the order
    /// the catalogue lists.
    /// </summary>
    public static IReadOnlyList<AgentAction> All { get; } =
    [
        new("explode_cad", PolicyIds.ExplodeCad),
        new("delete_shared_parameter", PolicyIds.DeleteSharedParameter),
        new("create_in_place_family", PolicyIds.InPlaceFamilyCreation),
        new("override_dimension_text", PolicyIds.DimensionTextOverride),
        new("delete_levels_or_grids", PolicyIds.DeleteLevelsGrids),
        new("delete_rvt_or_cad_links", PolicyIds.DeleteRvtCadLinks),
        new("import_cad", PolicyIds.ImportCad),
        new("load_family_from_file", PolicyIds.LoadFamilyApprovedPaths),
    ];

    public static AgentAction? Find(string key)
    {
        // A null key trims to null and matches nothing, so Find returns null rather than throwing.
        return All.FirstOrDefault(action => string.Equals(action.Key, key?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public static string? FindPolicyId(string policyId)
    {
        // Returns the id as spelled in KnownPolicies, so callers can compare it exactly
        // afterwards.
        return PolicyIds.All.FirstOrDefault(id =>
            string.Equals(id, policyId?.Trim(), StringComparison.OrdinalIgnoreCase));
    }
}
