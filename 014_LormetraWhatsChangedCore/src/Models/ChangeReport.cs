/*
 * Flat export model for a change report. A header carries project, timestamps, scan scope and
 * counts, and the rows hold every cell as a ready-formatted string. ExportedCount and TotalCount
 * are set independently of Rows.
 */
namespace Lormetra.WhatsChanged.Core.Models;

public sealed class ChangeReport
{
    public required string ProjectName { get; init; }
    public required DateTime ChangesDetectedAt { get; init; }
    /// <summary>
    /// Unlike the other timestamps, this one is nullable, so a report can be built without any
    /// accepted baseline.
    /// </summary>
    public DateTime? BaselineAcceptedAt { get; init; }
    public required DateTime GeneratedAt { get; init; }
    public required string ScanScope { get; init; }
    public required int ExportedCount { get; init; }
    public required int TotalCount { get; init; }
    public required IReadOnlyList<ChangeReportRow> Rows { get; init; }
}

public sealed class ChangeReportRow
{
    public required string Document { get; init; }
    public required string ChangeType { get; init; }
    public required string Category { get; init; }
    public required string Element { get; init; }
    public required string Description { get; init; }
    public required string Details { get; init; }
}
