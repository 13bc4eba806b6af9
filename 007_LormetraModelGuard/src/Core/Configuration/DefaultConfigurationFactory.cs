/*
 * Builds configuration documents and policy lists filled with defaults. CreateNew stamps a fresh
 * document with schema 2, version 1, a new GUID id, and the given user as author and sole
 * administrator. CreateDefaultPolicies yields one Disabled entry for each id in PolicyIds.All.
 * EnsureAllPolicies and BuildPoliciesFromPreset both use it to fill gaps, appending a default for
 * each id that GetPolicy does not find. GetCurrentUserName supplies the administrator name that
 * the setup window passes to CreateNew.
 */
using System.Security.Principal;

namespace Lormetra.ModelGuard.Core.Configuration;

public static class DefaultConfigurationFactory
{
    public static ConfigurationDocument CreateNew(string administratorUserName)
    {
        return new ConfigurationDocument
        {
            SchemaVersion = 2,
            ConfigurationId = Guid.NewGuid().ToString(),
            Version = 1,
            UpdatedAtUtc = DateTime.UtcNow,
            UpdatedBy = administratorUserName,
            Administrators = [administratorUserName],
            Policies = CreateDefaultPolicies(),
            PolicyPresets = []
        };
    }

    /// <summary>
    /// Each call builds new lists and dictionaries, so returned entries can be changed or added to
    /// a document without sharing state with another caller. Minimum lengths differ per policy:
    /// explode-cad asks for 20, shared-parameter deletion and in-place families for 10, and the
    /// rest for 15.
    /// </summary>
    public static List<PolicySettings> CreateDefaultPolicies()
    {
        return
        [
            new PolicySettings
            {
                // Every default starts Disabled, so a new or topped-up document enforces nothing
                // until a mode is changed.
                Id = PolicyIds.ExplodeCad,
                Mode = PolicyMode.Disabled,
                Parameters = CreateDefaultParameters(minJustificationLength: 20)
            },
            new PolicySettings
            {
                Id = PolicyIds.DeleteSharedParameter,
                Mode = PolicyMode.Disabled,
                Parameters = CreateDefaultParameters(minJustificationLength: 10)
            },
            new PolicySettings
            {
                Id = PolicyIds.InPlaceFamilyCreation,
                Mode = PolicyMode.Disabled,
                Parameters = CreateDefaultParameters(minJustificationLength: 10)
            },
            new PolicySettings
            {
                Id = PolicyIds.DimensionTextOverride,
                Mode = PolicyMode.Disabled,
                Parameters = CreateDefaultParameters(minJustificationLength: 15)
            },
            new PolicySettings
            {
                Id = PolicyIds.DeleteLevelsGrids,
                Mode = PolicyMode.Disabled,
                Parameters = CreateDefaultParameters(minJustificationLength: 15)
            },
            new PolicySettings
            {
                Id = PolicyIds.DeleteRvtCadLinks,
                Mode = PolicyMode.Disabled,
                Parameters = CreateDefaultParameters(minJustificationLength: 15)
            },
            new PolicySettings
            {
                Id = PolicyIds.ImportCad,
                Mode = PolicyMode.Disabled,
                Parameters = CreateDefaultParameters(minJustificationLength: 15)
            },
            new PolicySettings
            {
                Id = PolicyIds.LoadFamilyApprovedPaths,
                Mode = PolicyMode.Disabled,
                Parameters = CreateLoadFamilyApprovedPathsParameters()
            }
        ];
    }

    /// <summary>
    /// Adds any known policy missing from an existing document (e.g. after new rules are introduced).
    /// </summary>
    public static void EnsureAllPolicies(ConfigurationDocument document)
    {
        // Entries that are already present keep their modes and parameters. Defaults for missing
        // ids are appended after them, in default order.
        foreach (PolicySettings policy in CreateDefaultPolicies())
        {
            if (document.GetPolicy(policy.Id) != null)
            {
                continue;
            }

            document.Policies.Add(policy);
        }
    }

    public static List<PolicySettings> BuildPoliciesFromPreset(IEnumerable<PolicySettings> presetPolicies)
    {
        // The comparison ignores case, so a preset id EXPLODE-CAD still counts as known. Blank ids
        // and ids not in PolicyIds.All are dropped.
        HashSet<string> known = new(PolicyIds.All, StringComparer.OrdinalIgnoreCase);
        // Known entries are cloned so that edits to the result leave the preset unchanged. A
        // throwaway document lets EnsureAllPolicies add defaults for ids the preset lacks. If a
        // preset repeats an id, both copies are kept.
        ConfigurationDocument document = new()
        {
            Policies = presetPolicies
                .Where(p => !string.IsNullOrWhiteSpace(p.Id) && known.Contains(p.Id))
                .Select(ClonePolicy)
                .ToList()
        };
        EnsureAllPolicies(document);
        return document.Policies;
    }

    /// <summary>
    /// The dictionary copy is shallow, so reference values such as the approvedPaths list stay
    /// shared with the source.
    /// </summary>
    public static PolicySettings ClonePolicy(PolicySettings source)
    {
        return new PolicySettings
        {
            Id = source.Id,
            Mode = source.Mode,
            Parameters = new Dictionary<string, object?>(source.Parameters)
        };
    }

    /// <summary>
    /// PolicySettings reads these three keys back through GetMinJustificationLength,
    /// GetNotificationMessage and RequiresJustification.
    /// </summary>
    private static Dictionary<string, object?> CreateDefaultParameters(int minJustificationLength)
    {
        return new Dictionary<string, object?>
        {
            ["minJustificationLength"] = minJustificationLength,
            ["notificationMessage"] = string.Empty,
            ["requireJustification"] = true
        };
    }

    /// <summary>
    /// Uses the same base parameters with a length of 15, plus an empty approvedPaths list, a shape
    /// that GetStringList accepts.
    /// </summary>
    private static Dictionary<string, object?> CreateLoadFamilyApprovedPathsParameters()
    {
        Dictionary<string, object?> parameters = CreateDefaultParameters(minJustificationLength: 15);
        parameters["approvedPaths"] = new List<string>();
        return parameters;
    }

    public static string GetCurrentUserName()
    {
        return WindowsIdentity.GetCurrent()?.Name ?? Environment.UserName;
    }
}
