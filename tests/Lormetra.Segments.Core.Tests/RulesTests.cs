/*
 * Exercises the core's pure rules with in-memory fixtures from Catalog, with no model or host
 * involved. The rules covered are snapping to end, side and host-corner anchors, rebuilding lost
 * types and switching between shared and unique modes. The tests also cover length parsing, RAL
 * lookup, settings migration and the decision taken when a user edits segment parameters.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.Export;
using Lormetra.Segments.Core.Models;
using Lormetra.Segments.Core.Storage;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using static Lormetra.Segments.Core.Tests.Catalog;

namespace Lormetra.Segments.Core.Tests;

public class RulesTests
{
    /// <summary>
    /// Cursor request for a type at (x, y), heading along direction with z up; the snapper may
    /// replace both the point and the direction.
    /// </summary>
    private static SegmentCreationRequest Cursor(SegmentDefinition type, double x, double y, Vector3D direction) =>
        new(type.Id, new Point3D(x, y, 0), direction, new Vector3D(0, 0, 1));

    [Fact]
    public void Snapping_NewSegmentJoinsTheEndOrTeesOntoTheSideOfAnExistingOne()
    {
        var type = Type("A1", length: 4);
        var existing = Piece(type);
        var anchors = SegmentAnchorCollector.Collect(new[] { existing }, id => id == type.Id ? type : null);
        var snapper = new SegmentSnapper();

        // A cursor 0.05 ft past the end at x = 4 snaps onto that end. The start becomes (4,0,0),
        // and the cursor's direction is replaced by the piece's own (1,0,0), so the new piece
        // continues it.
        var end = snapper.SnapPlacement(Cursor(type, 4.05, 0.02, new Vector3D(0, 1, 0)), type.Dimensions, anchors);
        // A cursor 0.05 ft below the middle of the long side tees on at (2.5,0,0) and keeps its
        // own downward direction.
        var tee = snapper.SnapPlacement(Cursor(type, 2.5, -0.05, new Vector3D(0, -1, 0)), type.Dimensions, anchors);
        // At two feet away no anchor is near enough, so the request stays unsnapped.
        var free = snapper.SnapPlacement(Cursor(type, 2.5, -2, new Vector3D(0, -1, 0)), type.Dimensions, anchors);

        Assert.True(end.DidSnap);
        Assert.Equal(SnapAnchorKind.End, end.MatchedKind);
        Assert.Equal(new Point3D(4, 0, 0), end.Request.StartPoint);
        Assert.Equal(new Vector3D(1, 0, 0), end.Request.Direction);
        Assert.Equal(SnapAnchorKind.SideLengthStart, tee.MatchedKind);
        Assert.Equal(new Point3D(2.5, 0, 0), tee.Request.StartPoint);
        Assert.Equal(new Vector3D(0, -1, 0), tee.Request.Direction);
        Assert.False(free.DidSnap);
    }

    [Fact]
    public void Snapping_NearAHostFaceCornerEntersTheFaceAlongTheCursorsSector()
    {
        var type = Type("A1", length: 4);
        // A 2 ft square loop on the z = 0 plane, with an upward normal, supplies the corner
        // anchors.
        var face = HostCornerAnchorBuilder.BuildFromLoop(
            new[] { new Point3D(0, 0, 0), new Point3D(2, 0, 0), new Point3D(2, 2, 0), new Point3D(0, 2, 0) },
            new Vector3D(0, 0, 1), 1e-6);

        // A cursor 0.03 ft from the (0,0) corner, heading along +x, snaps to the corner itself and
        // enters the face along the edge in the cursor's sector.
        var corner = new SegmentSnapper().SnapPlacement(Cursor(type, 0.03, 0.001, new Vector3D(1, 0, 0)), type.Dimensions, face);

        Assert.Equal(SnapAnchorKind.HostFaceCorner, corner.MatchedKind);
        Assert.Equal(new Point3D(0, 0, 0), corner.Request.StartPoint);
        Assert.Equal(new Vector3D(1, 0, 0), corner.Request.Direction);
    }

    [Fact]
    public void CatalogHeal_OrphanPlatesSharingAPaddedMarkGetOneRebuiltType()
    {
        // Both plates carry the same padded mark " A1 " and have no stored type. The plan rebuilds
        // a single type with the trimmed mark and points every plate's segment at it.
        var mark = new CatalogIntegrityPlateParams(" A1 ", null, 4, 0.5, 0.03, null, "G1", "7024");
        var plates = new[] { new CatalogIntegrityPlateInfo(Guid.NewGuid(), mark, null), new CatalogIntegrityPlateInfo(Guid.NewGuid(), mark, null) };

        var plan = CatalogIntegrityHealLogic.Plan(Array.Empty<Segment>(), Array.Empty<SegmentDefinition>(), plates);

        var rebuilt = Assert.Single(plan.DefinitionsToSave);
        Assert.Equal("A1", rebuilt.Mark);
        Assert.All(plan.SegmentsToSave, s => Assert.Equal(rebuilt.Id, s.DefinitionId));
    }

    [Fact]
    public void ScheduleExcelFormat_KeepsTheDecimalPlaces()
    {
        // Two decimal places map to the number format 0.00.
        Assert.Equal("0.00", ScheduleExcelNumericValue.FormatFromDecimalPlaces(2));
        Assert.Equal("", ScheduleExcelNumericValue.FormatFromDecimalPlaces(0));
    }

    [Fact]
    public void SharedUniqueTransitions_SnapshotThenConsolidateFromFirstCreated()
    {
        var shared = Type("A1", length: 4, ral: "9010");
        // The first piece carries its own length 1 and RAL 3000, which Shared mode ignores.
        var pieces = new[] { Piece(shared, length: 1, ral: "3000"), Piece(shared, length: 2) };

        // Switching to Unique snapshots the type's values into each piece: both pieces end with
        // length 4 and RAL 9010, overwriting the first piece's 1 and 3000.
        var unique = SegmentInstanceModeTransition.ApplySharedToUnique(pieces, shared);
        var uniqueType = shared.With(lengthInheritanceMode: LengthInheritanceMode.Unique);
        var older = Piece(uniqueType, length: 7, created: new DateTime(2020, 1, 1), ral: "5015");
        var newer = Piece(uniqueType, length: 3, created: new DateTime(2021, 1, 1));
        // Switching back to Shared, the type takes the earliest-created piece's values (7 and
        // 5015) even though the newer piece is listed first. Every returned piece is set to length
        // 7.
        var back = SegmentInstanceModeTransition.ApplyUniqueToShared(uniqueType, new[] { newer, older }, out var consolidated);

        Assert.All(unique, s => Assert.Equal((4.0, "9010"), (s.Length, s.RalCode)));
        Assert.True(SegmentInstanceModeTransition.HasDistinctInstanceValues(new[] { newer, older }, uniqueType));
        Assert.Equal(LengthInheritanceMode.Shared, back.LengthInheritanceMode);
        Assert.Equal((7.0, "5015"), (back.Dimensions.Length, back.RalCode));
        Assert.All(consolidated, s => Assert.Equal(7.0, s.Length));
        // Per-instance values count only in Unique mode.
        Assert.Equal(4.0, SegmentEffectiveLength.Resolve(pieces[0], shared));
        // Under the Unique type, the same piece resolves to its own length 1 instead of the type's
        // 4.
        Assert.Equal(1.0, SegmentEffectiveLength.Resolve(pieces[0], uniqueType));
        // With no pieces there is no first-created instance, so the selection throws.
        Assert.Throws<InvalidOperationException>(() => SegmentInstanceModeTransition.SelectFirstCreatedInstance(Array.Empty<Segment>(), uniqueType));
    }

    /// <summary>
    /// Display values are in the system's unit: inches for imperial and millimetres for metric.
    /// Feet are derived from them, e.g. 5'6 1/2" is 66.5 in, and 66.5 / 12 = 5.5417 ft. "1,5 m"
    /// takes the comma as a decimal point, and a bare 1200 is read as millimetres. An explicit inch
    /// mark overrides the metric system, giving -76.2 mm.
    /// </summary>
    [Theory]
    [InlineData("5'6 1/2\"", LengthUnitSystem.Imperial, 66.5, 5.5416666667)]
    [InlineData("2.5cm", LengthUnitSystem.Metric, 25, 0.0820209974)]
    [InlineData("1,5 m", LengthUnitSystem.Metric, 1500, 4.9212598425)]
    [InlineData("1200", LengthUnitSystem.Metric, 1200, 3.9370078740)]
    [InlineData("-3\"", LengthUnitSystem.Metric, -76.2, -0.25)]
    public void LengthInput_ParsesUnitsAndFractions(string input, LengthUnitSystem system, double display, double feet)
    {
        Assert.True(LengthInputParser.TryParse(input, system, out var shown, out var inFeet));
        Assert.Equal(display, shown, 6);
        Assert.Equal(feet, inFeet, 6);
    }

    [Fact]
    public void LengthInput_RejectsBlankAndGarbage()
    {
        // Whitespace alone and an unparsable number with a valid unit are both rejected.
        Assert.False(LengthInputParser.TryParse("  ", LengthUnitSystem.Metric, out _, out _));
        Assert.False(LengthInputParser.TryParse("abc mm", LengthUnitSystem.Metric, out _, out _));
    }

    [Fact]
    public void RalLookup_ReadsTheEmbeddedClassicCatalog()
    {
        // The code is found despite the surrounding spaces and the lower-case "ral" prefix.
        Assert.True(RalColorLookup.TryGetRgb(" ral 7024 ", out var graphite));
        Assert.Equal(new SegmentColor(69, 73, 78), graphite);
        Assert.True(RalColorLookup.TryGetCatalogItem("9010", out var white));
        Assert.Equal("Pure white", white!.NameEn);
        // A four-digit code that is not in the catalog is not found.
        Assert.False(RalColorLookup.TryGetRgb("1234", out _));
        Assert.False(RalColorLookup.TryGetRgb("", out _));
        var all = RalColorLookup.GetAll();
        Assert.True(all.Count > 200);
        Assert.Equal("1000", all[0].Code);
    }

    [Fact]
    public void UserSettingsJson_MigratesLegacyNumericLanguage()
    {
        // The legacy integer 1 becomes "Russian", while other properties such as hubLeft pass
        // through unchanged.
        var migrated = UserSettingsJson.MigrateLegacyLanguage("{\"language\":1,\"hubLeft\":10}");
        var english = UserSettingsJson.MigrateLegacyLanguage("{\"language\":0}");
        const string current = "{\"language\":\"English\"}";

        var settings = System.Text.Json.JsonSerializer.Deserialize<UserSettings>(migrated,
            new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web))!;
        Assert.Equal("Russian", settings.Language);
        Assert.Equal(10, settings.HubLeft);
        // A property absent from the JSON keeps its default, here true.
        Assert.True(settings.UpdateChecksEnabled);
        Assert.Contains("\"English\"", english);
        // Text that already holds a language name is returned as the same string instance, not
        // rewritten.
        Assert.Same(current, UserSettingsJson.MigrateLegacyLanguage(current));
        var key = SharedLengthEditSuppressionKey.Format("doc", Guid.Empty);
        Assert.True(SharedLengthEditSuppressionKey.TryParse(key, out var doc, out _));
        Assert.Equal("doc", doc);
    }

    /// <summary>
    /// Builds the values an edit would submit, defaulting each field to what the segment and its
    /// type currently resolve to, so each call changes only the named fields.
    /// </summary>
    private static SegmentParameterValues Values(SegmentDefinition d, Segment s, string? mark = null, double? length = null, string? ral = null) =>
        new(mark ?? d.Mark, d.Description, length ?? SegmentEffectiveLength.Resolve(s, d), d.Dimensions.Width, d.Dimensions.Thickness,
            d.UnfoldedWidth, d.ScheduleGroup, ral ?? s.RalCode);

    [Fact]
    public void ParameterSync_DecidesFromTheEditedValues()
    {
        var shared = Type("A1");
        var other = Type("B1");
        var unique = Type("U1", mode: LengthInheritanceMode.Unique);
        var s = Piece(shared);
        var u = Piece(unique, length: 2);
        var catalog = new[] { shared, other, unique };

        Assert.IsType<SegmentParameterSyncAction.NoOpAction>(SegmentParameterSyncDecision.Decide(Values(shared, s), s, shared, catalog));
        // A blank mark is reverted, and so is a zero length.
        Assert.Equal(SegmentParameterSyncRevertReason.EmptyMark,
            Assert.IsType<SegmentParameterSyncAction.RevertAction>(SegmentParameterSyncDecision.Decide(Values(shared, s, mark: " "), s, shared, catalog)).Reason);
        Assert.Equal(SegmentParameterSyncRevertReason.InvalidDimensions,
            Assert.IsType<SegmentParameterSyncAction.RevertAction>(SegmentParameterSyncDecision.Decide(Values(shared, s, length: 0), s, shared, catalog)).Reason);
        // Mark "b1" matches type B1 regardless of case, so the decision moves the piece to that
        // type.
        Assert.Equal(other.Id,
            Assert.IsType<SegmentParameterSyncAction.ChangeInstanceTypeAction>(SegmentParameterSyncDecision.Decide(Values(shared, s, mark: "b1"), s, shared, catalog)).TargetDefinitionId);
        // On a Unique type a length-only edit stays on the piece: the new length is 3, and the
        // piece's former 2 is the group source.
        var lengthOnly = Assert.IsType<SegmentParameterSyncAction.EditInstanceLengthAction>(SegmentParameterSyncDecision.Decide(Values(unique, u, length: 3), u, unique, catalog));
        Assert.Equal((3.0, 2.0), (lengthOnly.NewLengthFeet, lengthOnly.GroupSourceLengthFeet));
        // Changing a Shared type's length when it has two instances asks for confirmation, and the
        // request it would run covers all instances.
        var confirm = Assert.IsType<SegmentParameterSyncAction.ConfirmSharedLengthOrColorEditAction>(
            SegmentParameterSyncDecision.Decide(Values(shared, s, length: 5), s, shared, catalog, instanceCount: 2));
        Assert.True(confirm.LengthChanged);
        Assert.Equal(LengthEditScope.AllInstances, confirm.EntireTypeRequest.LengthEditScope);
        // Changing mark and length together on a Unique piece edits the type, but the length part
        // targets only this piece.
        var single = Assert.IsType<SegmentParameterSyncAction.EditTypeAction>(
            SegmentParameterSyncDecision.Decide(Values(unique, u, mark: "U2", length: 3), u, unique, catalog));
        Assert.Equal(LengthEditScope.SingleInstance, single.Request.LengthEditScope);
        Assert.Equal(u.Id, Assert.Single(single.Request.TargetSegmentIdsForLengthEdit!));
    }
}
