/*
 * Holds the wire names of the segments tools and sorts them into fixed read-only, selection,
 * change and export categories, exposed as read-only collections. IsKnown accepts a name found in
 * any category, plus the dev test tool. A new tool name must be added both as a constant and to a
 * category, or IsKnown rejects it.
 */
using App.Updates;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// Tool-name constants and category membership used by the change-tool guard.
/// </summary>
internal static class SegmentsToolNames
{
    public const string GetStatus = "segments_get_status";
    public const string ListTypes = "segments_list_types";
    public const string ListSegments = "segments_list_segments";
    public const string GetTotals = "segments_get_totals";
    public const string Select = "segments_select";
    public const string EditType = "segments_edit_type";
    public const string EditInstances = "segments_edit_instances";
    public const string ChangeType = "segments_change_type";
    public const string CreateSchedules = "segments_create_schedules";
    public const string ExportSchedule = "segments_export_schedule";
    /// <summary>
    /// Belongs to no category, so IsKnown checks it on its own.
    /// </summary>
    public const string DevRunTests = "segments_dev_run_tests";

    public static IReadOnlyCollection<string> ReadOnlyTools { get; } = new[]
    {
        GetStatus,
        ListTypes,
        ListSegments,
        GetTotals
    };

    public static IReadOnlyCollection<string> SelectionTools { get; } = new[] { Select };

    public static IReadOnlyCollection<string> ChangeTools { get; } = new[]
    {
        EditType,
        EditInstances,
        ChangeType,
        CreateSchedules
    };

    public static IReadOnlyCollection<string> ExportTools { get; } = new[] { ExportSchedule };

    public static bool IsKnown(string name)
    {
        // Matching is ordinal and case-sensitive, so "Segments_Select" is not known; a null name
        // matches nothing and gives false.
        return ReadOnlyTools.Contains(name, System.StringComparer.Ordinal)
            || SelectionTools.Contains(name, System.StringComparer.Ordinal)
            || ChangeTools.Contains(name, System.StringComparer.Ordinal)
            || ExportTools.Contains(name, System.StringComparer.Ordinal)
            || string.Equals(name, DevRunTests, System.StringComparison.Ordinal);
    }
}
