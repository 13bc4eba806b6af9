/*
 * Tests the pure planners and queries behind the agent API: list filtering and paging, schedule
 * totals, plans for type, instance and type-change edits, schedule creation planning and export
 * file naming. Each planner receives catalog and segment arrays built by Row, Item or the Catalog
 * helpers. It returns an outcome plus the details of what would change, without touching a model.
 * Lengths go in as feet and are displayed in millimetres through the metric AgentUnits.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using static Lormetra.Segments.Core.Tests.Catalog;

namespace Lormetra.Segments.Core.Tests;

public class AgentApiTests
{
    /// <summary>
    /// Metric units: a length of 3 feet is displayed as 3 × 304.8 = 914.4.
    /// </summary>
    private static readonly AgentUnits Mm = new(LengthUnitSystem.Metric);

    /// <summary>
    /// Builds a catalog row in which only the mark and the schedule group vary.
    /// </summary>
    private static SegmentTypeCatalogItem Row(string mark, string group) =>
        new(Guid.NewGuid(), mark, null, LengthInheritanceMode.Shared, 1, 1, 1, null, group, "7024", default, false, 0);

    /// <summary>
    /// Builds a query item with a mark, a plate id and a schedule inclusion flag; every item is in
    /// group G1.
    /// </summary>
    private static SegmentInstanceQueryItem Item(string mark, long plate, bool included) =>
        new(Guid.NewGuid(), plate, Guid.NewGuid(), mark, null, 1, "7024", default, false, 0, 0, included, "G1", default);

    [Fact]
    public void ListTypes_FiltersByGroupSortsByMarkAndPages()
    {
        var rows = new[] { Row("b2", "G1"), Row("A1", "G1"), Row("C3", "G2"), Row("a0", "G1") };

        // "g1" matches G1 ignoring case, leaving b2, A1 and a0 (total 3). These sort by mark
        // ignoring case as a0, A1, b2. Offset 1 with limit 1 returns A1, and Truncated is set
        // because b2 is left out.
        var page = SegmentListQuery.FilterTypes(rows, scheduleGroup: "g1", offset: 1, limit: 1);

        Assert.Equal(3, page.TotalCount);
        Assert.True(page.Truncated);
        Assert.Equal("A1", Assert.Single(page.Items).Mark);
    }

    [Fact]
    public void ListSegments_FiltersByMarkAndScheduleInclusion()
    {
        var items = new[] { Item("A1", 2, true), Item("A1", 1, false), Item("B1", 3, true) };

        // The mark "a1" matches both A1 items ignoring case. The inclusion filter then drops plate
        // 1, leaving plate 2.
        var page = SegmentListQuery.FilterSegments(items, marks: new[] { "a1" }, includedInSchedule: true);

        Assert.Equal(2, Assert.Single(page.Items).PlateElementId);
    }

    [Fact]
    public void Totals_RollUpGroupsWithEntryOverridesAndExcludedFooter()
    {
        var a = Type("A1", length: 2, group: "G1");
        var b = Type("B1", length: 3, group: "G2");
        // The section name " G1 " is trimmed. The first entry has 3 pieces of A1 at the type
        // length 2. The second has 1 piece with its own length 5 and RAL 9010, which becomes a
        // separate row.
        var sections = new[]
        {
            new ScheduleGroupCatalogSection(" G1 ", new[]
            {
                new ScheduleGroupCatalogEntry(a, 3, new[] { new PlateId(1), new PlateId(2), new PlateId(3) }, new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() }),
                new ScheduleGroupCatalogEntry(a, 1, new[] { new PlateId(4) }, new[] { Guid.NewGuid() }, lengthFeet: 5, ralCode: "9010"),
            }),
        };
        var excluded = new[] { new ExcludedTypeCatalogEntry(b, 2, new[] { new PlateId(5), new PlateId(6) }, new[] { Guid.NewGuid(), Guid.NewGuid() }) };

        // Included length is 3 × 2 + 1 × 5 = 11 over 4 pieces. The excluded B1 entry gives 2 × 3 =
        // 6.
        var totals = ScheduleTotals.Compute(sections, excluded);

        var group = Assert.Single(totals.Groups);
        Assert.Equal("G1", group.GroupName);
        Assert.Equal(new[] { 2.0, 5.0 }, group.Rows.Select(r => r.LengthFeet));
        Assert.Equal(4, totals.TotalIncludedInstances);
        Assert.Equal(11, totals.TotalIncludedLengthFeet, 9);
        Assert.Equal(6, totals.TotalExcludedLengthFeet, 9);
        // A blank group name is replaced by a fixed default name.
        Assert.Equal("SP-29", new ScheduleGroupCatalogSection(" ", Array.Empty<ScheduleGroupCatalogEntry>()).GroupName);
    }

    /// <summary>
    /// Builds an edit input by mark, with an optional new mark, a length, and whether to apply the
    /// length to all instances; the other positional fields stay empty.
    /// </summary>
    private static TypeEditInput Edit(string mark, string? newMark = null, double? length = null, bool all = false) =>
        new(null, mark, newMark, null, false, length, null, null, null, false, null, null, all);

    [Fact]
    public void EditType_PlansRequestAndRefusesUnknownOrTakenMarks()
    {
        var a = Type("A1");
        var b = Type("B1");
        var catalog = new[] { a, b };
        var segments = new[] { Piece(a), Piece(a) };

        // The mark "a1" finds A1 ignoring case. Because A1 is Shared, the new length 5 applies to
        // all instances, here 2.
        var plan = TypeEditPlanner.Plan(catalog, segments, Edit("a1", length: 5), Mm);

        Assert.Equal(TypeEditOutcome.Ready, plan.Outcome);
        Assert.Equal(5, plan.Request!.Dimensions.Length);
        Assert.Equal(LengthEditScope.AllInstances, plan.Request.LengthEditScope);
        Assert.True(plan.AffectsAllInstances);
        Assert.Equal(2, plan.TotalInstanceCount);
        Assert.Equal(TypeEditOutcome.TypeNotFound, TypeEditPlanner.Plan(catalog, segments, Edit("Z9"), Mm).Outcome);
        // Renaming to "b1" collides with B1 ignoring case.
        Assert.Equal(TypeEditOutcome.MarkAlreadyUsed, TypeEditPlanner.Plan(catalog, segments, Edit("A1", newMark: "b1"), Mm).Outcome);
        Assert.Equal(TypeEditOutcome.NotApplicable, TypeEditPlanner.Plan(catalog, segments, Edit("A1", length: 4), Mm).Outcome);
    }

    [Fact]
    public void EditType_UniqueTypeWithoutApplyToAll_EditsTheDefaultOnly()
    {
        var u = Type("U1", mode: LengthInheritanceMode.Unique);
        var segments = new[] { Piece(u, length: 3) };

        // For a Unique type without apply-to-all, only the default length changes and no instance
        // value is overwritten. With apply-to-all, the one piece's value is overwritten.
        var plan = TypeEditPlanner.Plan(new[] { u }, segments, Edit("U1", length: 5), Mm);
        var all = TypeEditPlanner.Plan(new[] { u }, segments, Edit("U1", length: 5, all: true), Mm);

        Assert.Equal(LengthEditScope.DefaultOnly, plan.Request!.LengthEditScope);
        Assert.Equal(0, plan.OverwrittenInstanceValueCount);
        Assert.Equal(LengthEditScope.AllInstances, all.Request!.LengthEditScope);
        Assert.Equal(1, all.OverwrittenInstanceValueCount);
    }

    [Fact]
    public void EditInstances_SharedTypeNeedsSwitchToUnique()
    {
        var a = Type("A1");
        var s = Piece(a);

        // The last bool allows switching to Unique. Without it, a Shared type refuses per-instance
        // edits and is reported back.
        var refused = InstanceEditPlanner.Plan(new[] { s.Id }, new[] { a }, new[] { s }, 6, null, false, Mm);
        // The id is given twice yet yields one change. The type is switched to Unique, and the
        // piece gets length 6.
        var plan = InstanceEditPlanner.Plan(new[] { s.Id, s.Id }, new[] { a }, new[] { s }, 6, null, true, Mm);
        // An id that matches no segment gives SegmentNotFound.
        var missing = InstanceEditPlanner.Plan(new[] { Guid.NewGuid() }, new[] { a }, new[] { s }, 6, null, true, Mm);

        Assert.Equal(InstanceEditOutcome.RequiresUnique, refused.Outcome);
        Assert.Same(a, Assert.Single(refused.TypesRequiringUnique));
        Assert.Equal(InstanceEditOutcome.Ready, plan.Outcome);
        Assert.Equal(LengthInheritanceMode.Unique, Assert.Single(plan.TypesToSwitchToUnique).LengthInheritanceMode);
        var change = Assert.Single(plan.SegmentChanges);
        Assert.True(change.LengthChanged);
        Assert.Equal(6, change.NewLengthFeet);
        Assert.Equal(InstanceEditOutcome.SegmentNotFound, missing.Outcome);
    }

    [Fact]
    public void ChangeType_AsksForLengthConfirmationThenPlansTransitions()
    {
        var a = Type("A1", mode: LengthInheritanceMode.Unique);
        var b = Type("B1", length: 6);
        var s = Piece(a, length: 3);
        var already = Piece(b);

        // The target is named by mark " b1 ", trimmed and matched ignoring case. s at length 3
        // differs from B1's 6, so without confirmation the plan holds one confirmation and no
        // transitions. already is on B1 and needs none.
        var ask = ChangeTypePlanner.Plan(new[] { s.Id, already.Id }, null, " b1 ", false, new[] { a, b }, new[] { s, already }, Mm);
        // Naming the target by id, with confirmation, gives one transition carrying the
        // confirmation; the piece already on B1 is skipped.
        var go = ChangeTypePlanner.Plan(new[] { s.Id, already.Id }, b.Id, null, true, new[] { a, b }, new[] { s, already }, Mm);

        Assert.Equal(ChangeTypeOutcome.RequiresLengthConfirmation, ask.Outcome);
        Assert.Empty(ask.Transitions);
        var item = Assert.Single(ask.LengthConfirmations);
        Assert.Equal(3 * 304.8, item.OldLengthDisplay, 6);
        Assert.Equal(ChangeTypeOutcome.Ready, go.Outcome);
        Assert.True(Assert.Single(go.Transitions).Request.ConfirmLengthAdjustment);
        Assert.Equal(already.Id, Assert.Single(go.SkippedAlreadyTarget));
        Assert.Equal(ChangeTypeOutcome.TypeNotFound,
            ChangeTypePlanner.Plan(new[] { s.Id }, null, "nope", true, new[] { a, b }, new[] { s }, Mm).Outcome);
    }

    [Fact]
    public void CreateSchedules_PlansNewViewsAndReportsSkips()
    {
        // The third value is the number of included plates and the fourth marks an existing
        // schedule, as the targets and skips below show.
        var groups = new[]
        {
            new SegmentScheduleGroupInfo("G1", 2, 5, false, "Segments G1"),
            new SegmentScheduleGroupInfo("G2", 1, 3, true, "Segments G2"),
            new SegmentScheduleGroupInfo("G3", 1, 0, false, "Segments G3"),
        };

        // With no names given, every group is considered. G1 is planned with its view name and 5
        // plates, G2 is skipped as existing, and G3 is skipped for having no included plates.
        var all = ScheduleCreatePlanner.ResolveGroups(groups, null);
        // Repeated names are reported once. With G2 existing and X unknown, nothing is left to
        // create, giving NothingToCreate.
        var some = ScheduleCreatePlanner.ResolveGroups(groups, new[] { "G2", "X", "G2" });

        Assert.Equal(SchedulePlanOutcome.Ready, all.Outcome);
        Assert.Equal(new ScheduleCreateTarget("G1", "Segments G1", 5), Assert.Single(all.Groups));
        Assert.Equal(new[] { ScheduleSkipReason.AlreadyExists, ScheduleSkipReason.NoIncludedPlates }, all.Skipped.Select(s => s.Reason));
        Assert.Equal(SchedulePlanOutcome.NothingToCreate, some.Outcome);
        Assert.Equal(new[] { ("G2", ScheduleSkipReason.AlreadyExists), ("X", ScheduleSkipReason.UnknownGroup) },
            some.Skipped.Select(s => (s.GroupName, s.Reason)));
    }

    [Fact]
    public void ExportFileName_BuildsNumberedNameInAllowedFolderOnly()
    {
        var taken = new HashSet<string>();
        var now = new DateTime(2024, 3, 5, 14, 7, 9);

        // The built name drops the source's extension and gets an "untitled_" prefix, the time as
        // yyyyMMdd_HHmmss and a .json extension.
        var first = ExportFileName.BuildPath(@"C:\out", "Plan A.dyn", now, taken.Contains);
        taken.Add(first);
        // When that path already exists, as the callback reports, the next name ends in _2.
        var second = ExportFileName.BuildPath(@"C:\out", "Plan A.dyn", now, taken.Contains);

        Assert.EndsWith("untitled_Plan A_20240305_140709.json", first);
        Assert.EndsWith("untitled_Plan A_20240305_140709_2.json", second);
        // UNC paths and relative paths are not allowed folders.
        Assert.False(ExportFileName.IsAllowedFolder(@"\\server\share"));
        Assert.False(ExportFileName.IsAllowedFolder("relative/dir"));
        Assert.Throws<ArgumentException>(() => ExportFileName.BuildPath("/tmp", null, now, _ => false));
    }
}
