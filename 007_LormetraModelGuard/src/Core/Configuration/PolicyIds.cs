/*
 * Defines the string ids of the eight policies, and All, the list DefaultConfigurationFactory uses
 * as the set of known ids when filtering presets.
 */
namespace Lormetra.ModelGuard.Core.Configuration;

public static class PolicyIds
{
    public const string ExplodeCad = "explode-cad";
    public const string DeleteSharedParameter = "delete-shared-parameter";
    public const string InPlaceFamilyCreation = "inplace-family-creation";
    public const string DimensionTextOverride = "dimension-text-override";
    public const string DeleteLevelsGrids = "delete-levels-grids";
    public const string DeleteRvtCadLinks = "delete-rvt-cad-links";
    public const string ImportCad = "import-cad";
    public const string LoadFamilyApprovedPaths = "load-family-approved-paths";

    /// <summary>
    /// BuildPoliciesFromPreset drops preset entries whose id is missing from this list, even if a
    /// default exists for that id.
    /// </summary>
    public static IReadOnlyList<string> All { get; } =
    [
        ExplodeCad,
        DeleteSharedParameter,
        InPlaceFamilyCreation,
        DimensionTextOverride,
        DeleteLevelsGrids,
        DeleteRvtCadLinks,
        ImportCad,
        LoadFamilyApprovedPaths
    ];
}
