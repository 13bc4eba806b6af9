using System.Collections.Generic;
using Localization;

namespace AccessPolicy;

/// <summary>
/// Defines the identifiers of the known policies.
/// </summary>
public static class KnownPolicies
{
    /// <summary>
    /// Policy for exploding CAD imports.
    /// </summary>
    public const string ExplodeCad = "explode-cad";

    /// <summary>
    /// Policy for deleting shared parameters.
    /// </summary>
    public const string DeleteSharedParameter = "delete-shared-parameter";

    /// <summary>
    /// Hook for In-Place Family Creation.
    /// </summary>
    public const string InPlaceFamilyCreation = "inplace-family-creation";

    /// <summary>
    /// Policy for overriding dimension text.
    /// </summary>
    public const string DimensionTextOverride = "dimension-text-override";

    /// <summary>
    /// Policy for deleting levels and grids.
    /// </summary>
    public const string DeleteLevelsGrids = "delete-levels-grids";

    /// <summary>
    /// Policy for deleting RVT and CAD links.
    /// </summary>
    public const string DeleteRvtCadLinks = "delete-rvt-cad-links";

    /// <summary>
    /// Policy for importing CAD files.
    /// </summary>
    public const string ImportCad = "import-cad";

    /// <summary>
    /// Hook for Load Family from an approved path.
    /// </summary>
    public const string LoadFamilyApprovedPaths = "load-family-approved-paths";

    /// <summary>
    /// Gets all registered feature names.
    /// </summary>
    /// <returns>List of strings.</returns>
    public static IReadOnlyList<string> All() => AllIds;

    /// <summary>
    /// The list of all feature names.
    /// </summary>
    private static readonly IReadOnlyList<string> AllIds =
    [
        StringTable.Text103(),
        StringTable.Text104(),
        StringTable.Text105(),
        StringTable.Text106(),
        StringTable.Text107(),
        StringTable.Text108(),
        StringTable.Text109(),
        StringTable.Text110()
    ];
}
