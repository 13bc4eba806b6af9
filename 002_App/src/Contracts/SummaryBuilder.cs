/*
 * Turns segment groups and plate segments into a sorted catalog with counts and length totals.
 * Each group's segment definitions become rows, and each plate segment becomes a record. In both
 * cases a value set on the segment overrides the one from its origin. Group totals are summed from
 * their rows, and catalog totals are summed from the groups and records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace Contracts;

public static class SummaryBuilder
{
	public static TypeCatalog BuildSummary(IReadOnlyList<SegmentGroup> doors, IReadOnlyList<PlateSegment> segments)
	{
		// Both inputs are checked before any enumeration starts. Empty lists are allowed and give
		// a catalog whose totals are all zero.
		if (doors == null)
		{
			throw new ArgumentNullException("doors");
		}
		if (segments == null)
		{
			throw new ArgumentNullException("segments");
		}
		// Groups are sorted by name using ordinal comparison that ignores case.
		List<ScheduleGroupTotals> groupTotals = doors.OrderBy((SegmentGroup group) => group.Name, StringComparer.OrdinalIgnoreCase).Select(BuildGroupTotals).ToList();
		List<PlateRecord> plateRecords = segments.Select(BuildPlateRecord).OrderBy((PlateRecord segment) => segment.Name, StringComparer.OrdinalIgnoreCase).ThenBy((PlateRecord segment) => segment.Label, StringComparer.OrdinalIgnoreCase).ThenBy((PlateRecord segment) => segment.Length).ThenBy((PlateRecord segment) => segment.ColorCode, StringComparer.OrdinalIgnoreCase).ToList();
		// Grand totals reuse the group and record figures already computed, so they match the
		// parts they summarize.
		return new TypeCatalog(groupTotals, plateRecords, groupTotals.Sum((ScheduleGroupTotals group) => group.SegmentCount), groupTotals.Sum((ScheduleGroupTotals group) => group.TotalLength), plateRecords.Sum((PlateRecord segment) => segment.Count), plateRecords.Sum((PlateRecord segment) => segment.TotalLength));
	}

	private static ScheduleGroupTotals BuildGroupTotals(SegmentGroup group)
	{
		// Rows sort by name, then length, then label, which differs from the plate record order.
		List<TypeRowTotals> rows = group.Segments.Select(BuildTypeRow).OrderBy((TypeRowTotals row) => row.Name, StringComparer.OrdinalIgnoreCase).ThenBy((TypeRowTotals row) => row.Length).ThenBy((TypeRowTotals row) => row.Label, StringComparer.OrdinalIgnoreCase).ToList();
		return new ScheduleGroupTotals(group.Name, rows.Sum((TypeRowTotals row) => row.Count), rows.Sum((TypeRowTotals row) => row.TotalLength), rows);
	}

	private static PlateRecord BuildPlateRecord(PlateSegment segment)
	{
		// A set Weight overrides the origin length. With Weight 2.5 and SegmentCount 4,
		// TotalLength is 10.
		double length = segment.Weight ?? segment.Origin.Dimensions.Length;
		string ralCode = segment.RalCode ?? segment.Origin.RalCode;
		SegmentColor color = segment.Color ?? segment.Origin.Color;
		return new PlateRecord(segment.Origin.Id, segment.Origin.Name, segment.Origin.Label, length, ralCode, color, segment.SegmentCount, length * segment.SegmentCount);
	}

	private static TypeRowTotals BuildTypeRow(SegmentDefinition segment)
	{
		// Uses the same override rule as plate records: each null field falls back to the origin's
		// value.
		double length = segment.Weight ?? segment.Origin.Dimensions.Length;
		string ralCode = segment.RalCode ?? segment.Origin.RalCode;
		SegmentColor color = segment.Color ?? segment.Origin.Color;
		return new TypeRowTotals(segment.Origin.Id, segment.Origin.Name, length, ralCode, color, segment.SegmentCount, length * segment.SegmentCount);
	}
}
