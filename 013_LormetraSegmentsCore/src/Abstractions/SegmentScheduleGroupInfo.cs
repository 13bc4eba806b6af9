using System;

namespace Lormetra.Segments.Core.Abstractions;

/// <summary>
/// Summary information for a schedule group: how many type marks derive the group, how many plates are included, and whether a schedule view exists.
/// </summary>
public sealed class SegmentScheduleGroupInfo
{
    public SegmentScheduleGroupInfo(
        string groupName,
        int typeCount,
        int includedPlateCount,
        bool viewExists,
        string viewScheduleName)
    {
        // The group name must be non-blank but is stored untrimmed, unlike
        // ScheduleGroupCatalogSection, which trims. TypeCount and IncludedPlateCount are not
        // checked for negatives.
        if (string.IsNullOrWhiteSpace(groupName)) throw new ArgumentException(Metadata.Norwegian.GroupNameCannotBeNullOrWhitespace, nameof(groupName));
        GroupName = groupName;
        TypeCount = typeCount;
        IncludedPlateCount = includedPlateCount;
        ViewExists = viewExists;
        // The schedule name may be empty but not null. Nothing here ties an empty name to
        // ViewExists being false.
        ViewScheduleName = viewScheduleName ?? throw new ArgumentNullException(nameof(viewScheduleName));
    }

    public string GroupName { get; }

    public int TypeCount { get; }

    public int IncludedPlateCount { get; }

    public bool ViewExists { get; }

    /// <summary>
    /// Exact Revit view-family <c>ViewSchedule</c> name. Empty string when no view exists.
    /// </summary>
    public string ViewScheduleName { get; }
}
