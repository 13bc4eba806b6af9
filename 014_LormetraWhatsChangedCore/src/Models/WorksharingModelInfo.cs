namespace Lormetra.WhatsChanged.Core.Models;

/// <summary>
/// API‑free classification of a document's worksharing environment. For workshared
/// models the central path and project GUID are exposed.
/// </summary>
public sealed class WorksharingModelInfo
{
    public WorksharingModelKind Kind { get; init; }
    /// <summary>
    /// Only local workshared and cloud models count as workshared; Standalone and any other kind do
    /// not.
    /// </summary>
    public bool IsWorkshared => Kind is WorksharingModelKind.WorksharedLocal
        or WorksharingModelKind.Cloud;
    public bool IsCloud => Kind == WorksharingModelKind.Cloud;
    public string? CentralOrCloudPath { get; init; }
    public Guid? ProjectGuid { get; init; }
    /// <summary>
    /// Builds a non-workshared info with no central or cloud path.
    /// </summary>
    public static WorksharingModelInfo Standalone(Guid? projectGuid = null) =>
        new()
        {
            Kind = WorksharingModelKind.Standalone,
            ProjectGuid = projectGuid
        };
}
