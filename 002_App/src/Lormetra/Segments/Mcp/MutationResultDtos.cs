using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Segments.Mcp;

// Result DTOs for the segments mutation and schedule tools
// (change type, edit type, edit instances, create schedules, export schedules).

/// <summary>
/// Result of <c>segments_change_type</c>: the target type, the changed count, the length-mismatch
/// confirmation list, the skipped and missing handles, and the outcome.
/// </summary>
internal sealed class ChangeTypeResultDto
{
    /// <summary>
    /// When DryRun is true the lists and counts describe what would change, and nothing has been
    /// written.
    /// </summary>
    [JsonPropertyName("dryRun")] public bool DryRun { get; set; }
    [JsonPropertyName("outcome")] public string Outcome { get; set; } = string.Empty;
    /// <summary>
    /// Target id and mark are nullable so an outcome without a resolved target can still be
    /// reported.
    /// </summary>
    [JsonPropertyName("targetTypeId")] public Guid? TargetTypeId { get; set; }
    [JsonPropertyName("targetMark")] public string? TargetMark { get; set; }
    [JsonPropertyName("changedCount")] public int ChangedCount { get; set; }
    /// <summary>
    /// Requested handles fall into separate buckets: changed, already on the target type, missing,
    /// or needing length confirmation.
    /// </summary>
    [JsonPropertyName("skippedAlreadyTarget")] public List<Guid> SkippedAlreadyTarget { get; set; } = new();
    [JsonPropertyName("missingSegmentIds")] public List<Guid> MissingSegmentIds { get; set; } = new();
    /// <summary>
    /// Instances whose length differs from the target type's catalog length are listed here for
    /// confirmation instead of being changed silently.
    /// </summary>
    [JsonPropertyName("requiresLengthConfirmation")] public List<LengthConfirmationDto> RequiresLengthConfirmation { get; set; } = new();
    [JsonPropertyName("warnings")] public List<string> Warnings { get; set; } = new();
    /// <summary>
    /// Units defaults to "mm" when the tool does not set it, and all lengths in this result are
    /// read in that unit.
    /// </summary>
    [JsonPropertyName("units")] public string Units { get; set; } = "mm";
}

/// <summary>One instance whose length differs from the target type's catalog Length on a type switch.</summary>
internal sealed class LengthConfirmationDto
{
    [JsonPropertyName("segmentId")] public Guid SegmentId { get; set; }
    /// <summary>
    /// Old and new lengths use the units reported on the enclosing result.
    /// </summary>
    [JsonPropertyName("oldLength")] public double OldLength { get; set; }
    [JsonPropertyName("newLength")] public double NewLength { get; set; }
    [JsonPropertyName("currentMark")] public string CurrentMark { get; set; } = string.Empty;
    [JsonPropertyName("targetMark")] public string TargetMark { get; set; } = string.Empty;
}

/// <summary>Result of <c>segments_edit_type</c>: the catalog diff, the affected-instance count, and the outcome.</summary>
internal sealed class EditTypeResultDto
{
    [JsonPropertyName("dryRun")] public bool DryRun { get; set; }
    [JsonPropertyName("outcome")] public string Outcome { get; set; } = string.Empty;
    [JsonPropertyName("typeId")] public Guid? TypeId { get; set; }
    [JsonPropertyName("mark")] public string? Mark { get; set; }
    [JsonPropertyName("changes")] public List<FieldDeltaDto> Changes { get; set; } = new();
    [JsonPropertyName("affectedInstances")] public int AffectedInstances { get; set; }
    /// <summary>
    /// Counts instance-level values that the type edit replaces, separate from the number of
    /// instances that use the type.
    /// </summary>
    [JsonPropertyName("overwrittenInstanceValues")] public int OverwrittenInstanceValues { get; set; }
    [JsonPropertyName("warnings")] public List<string> Warnings { get; set; } = new();
    [JsonPropertyName("units")] public string Units { get; set; } = "mm";
}

/// <summary>One per-instance length and RAL code change.</summary>
internal sealed class InstanceEditDeltaDto
{
    [JsonPropertyName("segmentId")] public Guid SegmentId { get; set; }
    [JsonPropertyName("mark")] public string Mark { get; set; } = string.Empty;
    [JsonPropertyName("oldLength")] public double OldLength { get; set; }
    [JsonPropertyName("newLength")] public double NewLength { get; set; }
    [JsonPropertyName("oldRalCode")] public string OldRalCode { get; set; } = string.Empty;
    [JsonPropertyName("newRalCode")] public string NewRalCode { get; set; } = string.Empty;
}

/// <summary>
/// Result of <c>segments_edit_instances</c>: the per-instance deltas, the marks switched to unique types,
/// the marks that require unique types, the skipped and missing handles, and the outcome.
/// </summary>
internal sealed class EditInstancesResultDto
{
    [JsonPropertyName("dryRun")] public bool DryRun { get; set; }
    [JsonPropertyName("outcome")] public string Outcome { get; set; } = string.Empty;
    [JsonPropertyName("updatedCount")] public int UpdatedCount { get; set; }
    [JsonPropertyName("skippedCount")] public int SkippedCount { get; set; }
    /// <summary>
    /// Marks moved to unique types are kept apart from marks that would need unique types but were
    /// not switched.
    /// </summary>
    [JsonPropertyName("switchedToUniqueMarks")] public List<string> SwitchedToUniqueMarks { get; set; } = new();
    [JsonPropertyName("requiresUniqueMarks")] public List<string> RequiresUniqueMarks { get; set; } = new();
    [JsonPropertyName("missingSegmentIds")] public List<Guid> MissingSegmentIds { get; set; } = new();
    [JsonPropertyName("changes")] public List<InstanceEditDeltaDto> Changes { get; set; } = new();
    [JsonPropertyName("warnings")] public List<string> Warnings { get; set; } = new();
    [JsonPropertyName("units")] public string Units { get; set; } = "mm";
}

/// <summary>One schedule created, or to be created in a dry run.</summary>
internal sealed class ScheduleCreatedItemDto
{
    [JsonPropertyName("scheduleName")] public string ScheduleName { get; set; } = string.Empty;
    [JsonPropertyName("groupName")] public string GroupName { get; set; } = string.Empty;
    /// <summary>
    /// For a dry run this count is what the schedule would include once created.
    /// </summary>
    [JsonPropertyName("includedPlateCount")] public int IncludedPlateCount { get; set; }
}

/// <summary>Result of <c>segments_create_schedules</c>: created and skipped schedules, and the backfill and rename counters.</summary>
internal sealed class CreateSchedulesResultDto
{
    [JsonPropertyName("dryRun")] public bool DryRun { get; set; }
    [JsonPropertyName("outcome")] public string Outcome { get; set; } = string.Empty;
    [JsonPropertyName("created")] public List<ScheduleCreatedItemDto> Created { get; set; } = new();
    [JsonPropertyName("skipped")] public List<ScheduleSkippedItemDto> Skipped { get; set; } = new();
    /// <summary>
    /// Backfilled plates and renamed schedules are reported as counts only, with no per-item
    /// detail.
    /// </summary>
    [JsonPropertyName("backfilledPlateCount")] public int BackfilledPlateCount { get; set; }
    [JsonPropertyName("renamedScheduleCount")] public int RenamedScheduleCount { get; set; }
    [JsonPropertyName("warnings")] public List<string> Warnings { get; set; } = new();
}

/// <summary>Result of <c>segments_export_schedules</c>: the written workbook path and the exported and missing groups.</summary>
internal sealed class ExportScheduleResultDto
{
    [JsonPropertyName("filePath")] public string FilePath { get; set; } = string.Empty;
    /// <summary>
    /// Requested groups that could not be exported are listed in MissingGroups and not written to
    /// the workbook.
    /// </summary>
    [JsonPropertyName("exportedGroups")] public List<string> ExportedGroups { get; set; } = new();
    [JsonPropertyName("missingGroups")] public List<string> MissingGroups { get; set; } = new();
}
