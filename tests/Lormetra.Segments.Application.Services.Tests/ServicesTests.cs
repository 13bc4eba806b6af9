/*
 * Runs each application service over one in-memory Model used as every port, checking what it
 * saves, what it redraws and which requests it refuses. xUnit builds a new class instance for each
 * test, so each test starts with an empty model. The helpers build a fresh service on each call,
 * all over that same model. Request copies a definition's current fields and overrides only those
 * given, so after an edit tests must pass the latest stored definition.
 */
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Application.Services.Tests;

public class ServicesTests
{
    private readonly Model _m = new();

    private SegmentCreationService Creation() => new(new SegmentFactory(), new SegmentSnapper(), _m, _m, _m, Model.Log);

    private SegmentDefinitionEditService Editor() => new(_m, _m, _m, Model.Log);

    /// <summary>
    /// A mark or length left unspecified keeps the definition's value. Width, thickness,
    /// description and transparency are always copied from it.
    /// </summary>
    private static SegmentDefinitionEditRequest Request(SegmentDefinition d, string? mark = null, double? length = null,
        LengthInheritanceMode? mode = null, LengthEditScope scope = LengthEditScope.AllInstances, IReadOnlyList<Guid>? targets = null,
        bool confirmed = false) =>
        new(d.Id, mark ?? d.Mark, d.Description, new Dimensions(length ?? d.Dimensions.Length, d.Dimensions.Width, d.Dimensions.Thickness),
            d.Transparency, lengthInheritanceMode: mode, lengthEditScope: scope, targetSegmentIdsForLengthEdit: targets,
            uniqueToSharedConfirmed: confirmed);

    [Fact]
    public void Create_SnapsToAnExistingSegmentEndThenRendersAndSaves()
    {
        var type = _m.AddType("A1", length: 4);
        _m.AddPiece(type);
        // The existing piece runs from (0,0,0) to (4,0,0), and the requested start (4.05, 0.02, 0)
        // lies near that end.
        var request = new SegmentCreationRequest(type.Id, new Point3D(4.05, 0.02, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1));

        // Snapping moves the start onto (4,0,0) and takes the existing piece's +X direction in
        // place of the requested +Y.
        var created = Creation().Create(request);
        // With placementAlreadySnapped set, the requested point is kept exactly as given.
        var unsnapped = Creation().Create(request, placementAlreadySnapped: true);

        Assert.Equal(new Point3D(4, 0, 0), created.StartPoint);
        Assert.Equal(new Vector3D(1, 0, 0), created.Direction);
        Assert.Equal(4, created.Length);
        Assert.Same(created, _m.Segments[created.Id]);
        Assert.Contains("render " + created.Id, _m.Drawn);
        Assert.Equal(request.StartPoint, unsnapped.StartPoint);
        // A request naming no stored type throws InvalidOperationException.
        var unknown = new SegmentCreationRequest(Guid.NewGuid(), default, new Vector3D(1, 0, 0), new Vector3D(0, 0, 1));
        Assert.Throws<InvalidOperationException>(() => Creation().Create(unknown));
    }

    [Fact]
    public void Create_StepsAlongTheReferenceEdgeWhenNothingSnaps()
    {
        var type = _m.AddType("A1");
        // The reference edge runs 10 along X. The model holds no pieces, so only the edge can
        // guide the placement.
        var context = new SnapPlacementContext(new Point3D(0, 0, 0), new Point3D(10, 0, 0));
        var request = new SegmentCreationRequest(type.Id, new Point3D(2.0071, 1, 0), new Vector3D(1, 0, 0), new Vector3D(0, 0, 1));

        // The start (2.0071, 1, 0) is pulled onto the edge at Y = 0, and X is rounded to a whole
        // number of SnapOptions.Default.EdgeStepFeet.
        var created = Creation().Create(request, snapContext: context);

        Assert.Equal(0, created.StartPoint.Y, 9);
        Assert.Equal(0, Math.IEEERemainder(created.StartPoint.X, SnapOptions.Default.EdgeStepFeet), 9);
    }

    [Fact]
    public void EditType_SharedLengthReachesEveryPieceAndMarksStayUnique()
    {
        var a = _m.AddType("A1");
        _m.AddType("B1");
        var p1 = _m.AddPiece(a);
        var p2 = _m.AddPiece(a);

        // For a Shared type, renaming to A2 with length 6 updates the type and both pieces. The
        // result is the number of pieces refreshed, here 2.
        var refreshed = Editor().Update(Request(a, mark: "A2", length: 6));

        Assert.Equal(2, refreshed);
        Assert.Equal("A2", _m.Types[a.Id].Mark);
        Assert.All(new[] { p1.Id, p2.Id }, id => Assert.Equal(6, _m.Segments[id].Length));
        // " b1 " is trimmed and matched against B1 ignoring case, so the rename is refused and the
        // message quotes the trimmed mark.
        var taken = Assert.Throws<InvalidOperationException>(() => Editor().Update(Request(_m.Types[a.Id], mark: " b1 ")));
        Assert.Contains("'b1'", taken.Message);
    }

    [Fact]
    public void EditType_ModeTransitionsSnapshotAndNeedConfirmationToConsolidate()
    {
        var a = _m.AddType("A1", length: 4);
        var p1 = _m.AddPiece(a, created: new DateTime(2020, 1, 1));
        var p2 = _m.AddPiece(a, created: new DateTime(2021, 1, 1));

        // Switching to Unique keeps each piece's length. The single-instance edit then sets only
        // p2 to 2, while p1 stays at 4.
        Editor().Update(Request(a, mode: LengthInheritanceMode.Unique));
        var unique = _m.Types[a.Id];
        Editor().Update(Request(unique, length: 2, scope: LengthEditScope.SingleInstance, targets: new[] { p2.Id }));
        unique = _m.Types[a.Id];

        Assert.Equal(LengthInheritanceMode.Unique, unique.LengthInheritanceMode);
        Assert.Equal((4.0, 2.0), (_m.Segments[p1.Id].Length, _m.Segments[p2.Id].Length));
        // Going back to Shared without confirmation throws and leaves the mode Unique.
        Assert.Throws<InvalidOperationException>(() => Editor().Update(Request(unique, mode: LengthInheritanceMode.Shared)));
        Assert.Equal(LengthInheritanceMode.Unique, _m.Types[a.Id].LengthInheritanceMode);

        // With confirmation, every piece of the type takes the shared length 4 again.
        Editor().Update(Request(unique, mode: LengthInheritanceMode.Shared, confirmed: true));

        Assert.Equal(LengthInheritanceMode.Shared, _m.Types[a.Id].LengthInheritanceMode);
        Assert.All(_m.Segments.Values, s => Assert.Equal(4.0, s.Length));

        // Going unique with a new length for one segment leaves its siblings at the shared length.
        var b = _m.AddType("B1", length: 4);
        var q1 = _m.AddPiece(b);
        var q2 = _m.AddPiece(b);
        // One request both switches to Unique and sets length 6 for q2 only, so q1 keeps the old
        // length 4.
        Editor().Update(Request(b, length: 6, mode: LengthInheritanceMode.Unique, scope: LengthEditScope.SingleInstance, targets: new[] { q2.Id }));
        Assert.Equal((4.0, 6.0), (_m.Segments[q1.Id].Length, _m.Segments[q2.Id].Length));
    }

    [Fact]
    public void InstanceEdits_ChangeTheMatchingGroupOfUniqueTypesOnly()
    {
        var u = _m.AddType("U1", mode: LengthInheritanceMode.Unique);
        var s = _m.AddType("S1");
        var p1 = _m.AddPiece(u, length: 3);
        var p2 = _m.AddPiece(u, length: 3);
        var p3 = _m.AddPiece(u, length: 5);
        var shared = _m.AddPiece(s);
        var lengths = new SegmentInstanceLengthEditService(_m, _m, _m, Model.Log);
        var paints = new SegmentInstanceColorEditService(_m, _m, _m, Model.Log);
        var red = new SegmentColor(200, 0, 0);

        // For the Unique type, the edit reaches pieces whose length equals the given old value 3.
        // p1 and p2 change to 4, p3 at 5 does not, and 2 is returned.
        Assert.Equal(2, lengths.UpdateLength(p1.Id, 4, 3));
        Assert.Equal(new[] { 4.0, 4.0, 5.0 }, new[] { p1, p2, p3 }.Select(p => _m.Segments[p.Id].Length));
        // With applyToMatchingGroup false, only p3 is repainted, so 1 is returned.
        Assert.Equal(1, paints.UpdatePaint(p3.Id, "3000", red, "7024", SegmentDefinition.DefaultConstructionColor, applyToMatchingGroup: false));
        Assert.Equal(("3000", red), (_m.Segments[p3.Id].RalCode, _m.Segments[p3.Id].ConstructionColor));
        // Instance edits on a piece of a Shared type are refused.
        Assert.Throws<InvalidOperationException>(() => lengths.UpdateLength(shared.Id, 4, 4));
        Assert.Throws<InvalidOperationException>(() => paints.UpdatePaint(shared.Id, "3000", red, "7024", red));
    }

    [Fact]
    public void PlacementEdits_SaveAndRedrawAndSkipUnknownIds()
    {
        var a = _m.AddType("A1");
        var p = _m.AddPiece(a);
        var placement = new SegmentInstancePlacementEditService(_m, _m, _m, Model.Log);

        // The random id matches no piece and is skipped without an exception.
        placement.MirrorWidth(new[] { p.Id, Guid.NewGuid() });
        placement.SetOverlap(new[] { p.Id }, 0.1);

        Assert.True(_m.Segments[p.Id].IsWidthMirrored);
        Assert.Equal(0.1, _m.Segments[p.Id].Overlap);
        // There is one redraw for each edit of the known piece and none for the unknown id.
        Assert.Equal(2, _m.Drawn.Count);
    }

    [Fact]
    public void ChangeType_AsksBeforeChangingTheLengthThenApplies()
    {
        var u = _m.AddType("U1", length: 4, mode: LengthInheritanceMode.Unique);
        var b = _m.AddType("B1", length: 6);
        var p = _m.AddPiece(u, length: 3);
        var service = new SegmentInstanceTypeChangeService(_m, _m, _m, Model.Log);
        var request = new SegmentInstanceTypeChangeRequest(p.Id, b.Id);

        // p keeps length 3 while B1 is Shared at 6, so the first call only asks. It reports the
        // length it would preserve and leaves the piece on U1.
        var ask = service.TryChangeType(request);

        Assert.True(ask.RequiresConfirmation);
        Assert.Equal(3, ask.Confirmation!.PreservedLengthFeet);
        Assert.Equal(u.Id, _m.Segments[p.Id].DefinitionId);
        // ChangeType throws without confirmation rather than asking.
        Assert.Throws<InvalidOperationException>(() => service.ChangeType(request));
        Assert.False(service.TryChangeType(request.WithConfirmation()).RequiresConfirmation);
        Assert.Equal(b.Id, _m.Segments[p.Id].DefinitionId);
        // A request with an empty segment id is rejected when it is constructed.
        Assert.Throws<ArgumentException>(() => new SegmentInstanceTypeChangeRequest(Guid.Empty, b.Id));
    }

    [Fact]
    public void Catalog_ListsCountsAndDeletesATypeWithItsSegments()
    {
        var b = _m.AddType("b1");
        var a = _m.AddType("A1");
        _m.AddPiece(a);
        _m.AddPiece(a);
        _m.AddPiece(b);
        var catalog = new SegmentDefinitionCatalogService(_m, _m, _m, Model.Log);

        // Entries are sorted by mark ignoring case, so A1 comes before b1, and each entry carries
        // its piece count.
        Assert.Equal(new[] { ("A1", 2), ("b1", 1) }, catalog.GetEntries().Select(e => (e.Definition.Mark, e.InstanceCount)));
        // Marks are trimmed and compared ignoring case. Passing a type's own id excludes that type
        // from the check.
        Assert.False(catalog.IsMarkUnique(" B1 "));
        Assert.True(catalog.IsMarkUnique("b1", b.Id));

        // Deleting a type removes it and its two pieces, erasing each piece once; b's piece stays.
        catalog.Delete(a.Id);

        Assert.False(_m.Types.ContainsKey(a.Id));
        Assert.Single(_m.Segments);
        Assert.Equal(2, _m.Drawn.Count(d => d.StartsWith("erase")));
        // A second delete finds no type and throws.
        Assert.Throws<InvalidOperationException>(() => catalog.Delete(a.Id));
    }

    [Fact]
    public void Images_GoToTheWholeTypeForSharedAndToTheGroupForUnique()
    {
        var s = _m.AddType("S1");
        var u = _m.AddType("U1", mode: LengthInheritanceMode.Unique);
        var sp = _m.AddPiece(s);
        var u1 = _m.AddPiece(u, length: 3);
        var u2 = _m.AddPiece(u, length: 3);
        _m.AddPiece(u, length: 5);
        var images = new SegmentDefinitionImageService(_m, _m, _m, Model.Log);

        // For a Shared type, the trimmed path is stored on the type and pushed to every piece with
        // its mark. The count comes from Propagate, which is 1 here.
        Assert.Equal(1, images.UpdateImageFromPlateEdit(sp.Id, " /img/a.png "));
        Assert.Equal("/img/a.png", _m.Types[s.Id].ImagePath);
        Assert.Contains("image S1 /img/a.png", _m.Drawn);
        // For a Unique type, only the pieces in u1's group (same length 3) get the image. So 2 is
        // returned, and the piece at 5 is left out.
        Assert.Equal(2, images.UpdateImageFromPlateEdit(u1.Id, "/img/b.png"));
        Assert.Equal("/img/b.png", _m.Segments[u2.Id].ImagePath);
        // A blank mark is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => images.UpdateImageForMark(" ", "c.png"));
    }
}
