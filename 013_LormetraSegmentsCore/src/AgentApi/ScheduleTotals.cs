/*
 * Turns included catalog sections and excluded-type entries into one totals summary. For each
 * entry, an entry-level length, RAL code or color is used when set; otherwise the definition's own
 * value is. A row's total length is that length times its instance count. Included rows roll up
 * into per-group totals, and those roll up into the summary totals. Excluded rows form a separate
 * footer with their own sums, so they never add to the included totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// Aggregate computed by <see cref="ScheduleTotals.Compute"/>: per-schedule-group rollups
/// of included instances plus an excluded-types footer carrying the count and length
/// of excluded instances.
/// </summary>
public sealed record ScheduleTotalsSummary(
    IReadOnlyList<ScheduleTotalsGroup> Groups,
    IReadOnlyList<ScheduleTotalsExcludedRow> ExcludedRows,
    int TotalIncludedInstances,
    double TotalIncludedLengthFeet,
    int TotalExcludedInstances,
    double TotalExcludedLengthFeet);

/// <summary>One excluded type's footer row, including its mark.</summary>
public sealed record ScheduleTotalsExcludedRow(
    Guid TypeId,
    string Mark,
    string ScheduleGroup,
    double LengthFeet,
    string RalCode,
    Domain.ValueObjects.SegmentColor Color,
    int ExcludedInstanceCount,
    double TotalLengthFeet);

/// <summary>
/// PURE schedule-totals aggregation helper (no transaction, no clock). Rolls up
/// instance counts / ADDITIVE length per schedule group for the included sections and
/// builds the excluded-types footer rows, both in a stable presentation order.
/// </summary>
public static class ScheduleTotals {
    public static ScheduleTotalsSummary Compute(
        IReadOnlyList<ScheduleGroupCatalogSection> sections,
        IReadOnlyList<ExcludedTypeCatalogEntry> excludedEntries) {
        // Null lists throw here, but empty lists are accepted and yield zero groups, zero footer
        // rows and zero totals.
        if (sections is null) throw new ArgumentNullException(nameof(sections));
        if (excludedEntries is null) throw new ArgumentNullException(nameof(excludedEntries));

        // Groups are ordered by name ignoring case; within a group, rows order by mark, then
        // length, then RAL code, so output order does not depend on input order.
        var groups = sections
            .OrderBy(s => s.GroupName, StringComparer.OrdinalIgnoreCase)
            .Select(s => {
                var rows = s.Entries
                    .Select(e => {
                        // For example, with no entry length, a definition length of 12.5 and 4
                        // included instances, the row total is 12.5 × 4 = 50.
                        var length = e.LengthFeet ?? e.Definition.Dimensions.Length;
                        return new ScheduleTotalsRow(
                            e.Definition.Id,
                            e.Definition.Mark,
                            length,
                            e.RalCode ?? e.Definition.RalCode,
                            e.ConstructionColor ?? e.Definition.ConstructionColor,
                            e.IncludedInstanceCount,
                            length * e.IncludedInstanceCount);
                    })
                    .OrderBy(r => r.Mark, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(r => r.LengthFeet)
                    .ThenBy(r => r.RalCode, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                // Group totals are summed from the rows just built, so they match the rows'
                // lengths after fallback.
                return new ScheduleTotalsGroup(
                    s.GroupName,
                    rows.Sum(r => r.InstanceCount),
                    rows.Sum(r => r.TotalLengthFeet),
                    rows);
            })
            .ToList();

        // Footer rows sort by schedule group first, taken from the definition, then by the same
        // keys used for included rows.
        var excluded = excludedEntries
            .Select(e => {
                var length = e.LengthFeet ?? e.Definition.Dimensions.Length;
                return new ScheduleTotalsExcludedRow(
                    e.Definition.Id,
                    e.Definition.Mark,
                    e.Definition.ScheduleGroup,
                    length,
                    e.RalCode ?? e.Definition.RalCode,
                    e.ConstructionColor ?? e.Definition.ConstructionColor,
                    e.ExcludedInstanceCount,
                    length * e.ExcludedInstanceCount);
            })
            .OrderBy(r => r.ScheduleGroup, StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.Mark, StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.LengthFeet)
            .ThenBy(r => r.RalCode, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Summary totals reuse the group sums and footer-row sums rather than recomputing from the
        // raw entries.
        return new ScheduleTotalsSummary(
            groups,
            excluded,
            groups.Sum(g => g.IncludedInstanceCount),
            groups.Sum(g => g.TotalLengthFeet),
            excluded.Sum(r => r.ExcludedInstanceCount),
            excluded.Sum(r => r.TotalLengthFeet));
    }
}
