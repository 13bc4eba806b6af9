/*
 * Holds one read-only row of per-group data, and derives from it whether the row offers opening an
 * existing view or creating a new one.
 */
namespace Lormetra.Segments.UI.ViewModels;

public sealed class ScheduleGroupRowViewModel
{
    public ScheduleGroupRowViewModel(
        string groupName,
        int typeCount,
        int includedPlateCount,
        bool viewExists,
        string viewScheduleName,
        string statusLabel)
    {
        GroupName = groupName;
        TypeCount = typeCount;
        IncludedPlateCount = includedPlateCount;
        ViewExists = viewExists;
        ViewScheduleName = viewScheduleName;
        StatusLabel = statusLabel;
    }

    public string GroupName { get; }

    public int TypeCount { get; }

    public int IncludedPlateCount { get; }

    public bool ViewExists { get; }

    public string ViewScheduleName { get; }

    public string StatusLabel { get; }

    /// <summary>
    /// Opening needs an existing view and creation needs none, so at most one of these is true, and
    /// both are false when no plates are included.
    /// </summary>
    public bool CanOpen => ViewExists && IncludedPlateCount > 0;

    public bool CanCreate => !ViewExists && IncludedPlateCount > 0;
}
