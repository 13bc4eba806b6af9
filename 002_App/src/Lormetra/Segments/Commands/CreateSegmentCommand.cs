/*
 * Supports creating segments: it fills the Create dialog's placement options and turns the
 * dialog's values into a segment type. It also asks the user to pick a face and edge, and writes
 * the new segment to the document. CreateSegment needs the definition and new-type flag from
 * TryBuildDefinition. It also needs the request, anchors and snap flag that CollectPlacement
 * returns in a PlacementCollection. CreateSegment saves a new type, if any, and creates the
 * segment in one Revit transaction. Dialog sizes are in display units and are converted to and
 * from feet through IUnitService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.FaceCorners;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using Lormetra.Segments.UI.Dialogs;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.Flows;
using Lormetra.Segments.UI.ViewModels;
using Nice3point.Revit.Toolkit.External;
using Serilog;
using Lormetra.Segments.Core.Storage;

namespace Lormetra.Segments.Commands;

[Transaction(TransactionMode.Manual)]
public class CreateSegmentCommand : ExternalCommand
{
    public override void Execute()
    {
        var logger = Host.GetService<ILogger>();
        logger.Information("Create Segment: use the Lormetra.Segments hub.");
    }

    /// <summary>Populates the Create dialog placement options from the document catalog.</summary>
    public static void LoadPlacementOptions(
        Document document,
        SegmentPropertiesViewModel viewModel,
        bool preserveSelection = false)
    {
        // Applied first so the FeetToDisplay calls in the reset callback below use the document's
        // unit settings.
        var unitService = Host.GetService<IUnitService>();
        UnitSystemDetector.ApplyUnitSystem(document, unitService);

        var definitionRepository = Host.GetService<Func<Document, ISegmentDefinitionRepository>>().Invoke(document);
        var instanceRepository = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document);
        var catalogService = Host.GetService<Func<Document, ISegmentDefinitionCatalogService>>().Invoke(document);
        var types = definitionRepository.GetAll();
        // The list from PlacementTypeList feeds the new-type color, the dialog options and the
        // suggested mark.
        var withInstances = PlacementTypeList.DefinitionsWithInstances(types, instanceRepository.GetAll());
        var localization = Host.GetService<ILocalizationService>();

        viewModel.NewTypeColor = SegmentColorPalette.ForNewType(
            withInstances.Select(type => type.Color));
        // The check returns null when the mark is free and a localized message otherwise. Null is
        // passed as the excluded id here, where the edit dialog passes the type's own id.
        viewModel.ValidateMark = mark => catalogService.IsMarkUnique(mark, null)
            ? null
            : localization.Current.MarkAlreadyUsed(mark);

        SegmentPlacementOptionsSync.Apply(
            viewModel,
            withInstances,
            () => localization.Current.NewTypePlaceholder,
            preserveSelection,
            () =>
            {
                // Example: with three types in the list, the suggested mark is "P4". Sizes come
                // from the unit service defaults in feet, converted to display units, and the
                // schedule group resets to the default group.
                viewModel.Mark = $"P{withInstances.Count + 1}";
                viewModel.Description = null;
                viewModel.UnfoldedWidth = null;
                viewModel.LengthMillimeters = unitService.FeetToDisplay(unitService.DefaultLengthFeet);
                viewModel.WidthMillimeters = unitService.FeetToDisplay(unitService.DefaultWidthFeet);
                viewModel.ThicknessMillimeters = unitService.FeetToDisplay(unitService.DefaultThicknessFeet);
                viewModel.ImagePath = null;
                viewModel.ScheduleGroup = CreateScheduleCommand.DefaultScheduleGroup;
                viewModel.ResetConstructionDefaults();
            });
    }

    /// <summary>
    /// Always returns true; the result is in the out values. For an existing option, the selected
    /// definition is used as is and isNewType is false. A new type takes the dialog's trimmed text
    /// and its sizes converted from display units to feet.
    /// </summary>
    public static bool TryBuildDefinition(
        SegmentPropertiesViewModel viewModel,
        out SegmentDefinition definition,
        out bool isNewType)
    {
        if (viewModel.IsNewType)
        {
            var unitService = Host.GetService<IUnitService>();
            // New types get a fresh id, the Generic kind, ear shape 0 and shared instance mode.
            // Blank text fields are stored as null.
            var definitionId = Guid.NewGuid();
            var mark = viewModel.Mark.Trim();
            var description = string.IsNullOrWhiteSpace(viewModel.Description) ? null : viewModel.Description.Trim();
            const SegmentType createFormType = SegmentType.Generic;
            var dimensions = new Dimensions(
                unitService.DisplayToFeet(viewModel.LengthMillimeters),
                unitService.DisplayToFeet(viewModel.WidthMillimeters),
                unitService.DisplayToFeet(viewModel.ThicknessMillimeters));
            const int earShape = 0;
            var colorValue = viewModel.NewTypeColor;
            var imagePath = SegmentImagePath.Normalize(viewModel.ImagePath);
            var unfoldedWidth = string.IsNullOrWhiteSpace(viewModel.UnfoldedWidth)
                ? null
                : viewModel.UnfoldedWidth.Trim();
            var scheduleGroup = viewModel.ScheduleGroup;
            var ralCode = viewModel.Ral.RalCode;
            var constructionColor = (SegmentColor?)viewModel.GetConstructionColor();

            definition = new SegmentDefinition(
                definitionId,
                mark,
                description,
                createFormType,
                dimensions,
                colorValue,
                earShape,
                imagePath,
                unfoldedWidth,
                scheduleGroup,
                ralCode,
                constructionColor,
                LengthInheritanceMode.Shared);

            isNewType = true;
        }
        else
        {
            definition = viewModel.SelectedOption.Definition;
            isNewType = false;
        }

        return true;
    }

    /// <summary>
    /// Carries what CreateSegment needs besides the type. CollectPlacement fills it with an empty
    /// anchor list, no pre-snap and no snap data.
    /// </summary>
    public sealed record PlacementCollection(
        SegmentCreationRequest Request,
        IReadOnlyList<SegmentSnapAnchor> HostAnchors,
        bool PlacementAlreadySnapped,
        SnapPlacementContext? SnapContext = null,
        SnapAnchorKind? MatchedKind = null)
    {
    }

    /// <summary>
    /// Asks the user for the placement through the host's selection: first the host face the
    /// plate lies on, then the edge of that face it runs along. The plate starts at the edge end
    /// nearer the picked point and runs to the other end; its normal is the face's. The placement
    /// overlap and side offset are applied. A cancelled pick throws the host's
    /// OperationCanceledException, which the caller reports as a cancelled placement.
    /// </summary>
    public static PlacementCollection CollectPlacement(
        UIDocument uiDocument,
        SegmentDefinition definition,
        double overlapFeet,
        double sideOffsetFeet,
        ILogger logger)
    {
        var document = uiDocument.Document;
        var faceReference = uiDocument.Selection.PickObject(ObjectType.Face, "Pick the face to place the segment on");
        // A null element from GetElement becomes the same "not flat" error as a curved face,
        // through the null-conditional.
        if (document.GetElement(faceReference.ElementId)?.GetGeometryObjectFromReference(faceReference) is not PlanarFace face)
            throw new InvalidOperationException("The picked face is not flat.");

        var edgeReference = uiDocument.Selection.PickObject(ObjectType.Edge, "Pick the edge the segment runs along");
        if (document.GetElement(edgeReference.ElementId)?.GetGeometryObjectFromReference(edgeReference) is not Edge edge)
            throw new InvalidOperationException("The picked edge could not be read.");

        var curve = edge.AsCurve();
        XYZ start = curve.GetEndPoint(0);
        XYZ end = curve.GetEndPoint(1);
        // When GlobalPoint is null, the curve's own direction is kept. Example: picking nearer end
        // point 1 swaps the ends, so the plate starts there.
        if (edgeReference.GlobalPoint is { } picked && picked.DistanceTo(end) < picked.DistanceTo(start))
            (start, end) = (end, start);

        var direction = (end - start).Normalize();
        // A dot product above 1e-6 in size means the edge direction leaves the face plane.
        // Example: an edge along the normal gives 1 and is rejected.
        if (Math.Abs(direction.DotProduct(face.FaceNormal)) > 1e-6)
            throw new InvalidOperationException("The picked edge does not lie in the picked face.");

        var request = new SegmentCreationRequest(
            definition.Id, start.ToPoint3D(), direction.ToVector3D(), face.FaceNormal.ToVector3D());
        request = EnsurePlacementOffsetsApplied(request, overlapFeet, sideOffsetFeet);
        logger.Information(
            "Create Segment: placement on element {HostId} from {Start} along {Direction}.",
            faceReference.ElementId.Value, start, direction);
        return new PlacementCollection(request, Array.Empty<SegmentSnapAnchor>(), false);
    }

    /// <summary>
    /// Each offset is applied only when it differs from the request's current value by at least
    /// 1e-9 feet. Overlap is applied first, then side offset on the result of that.
    /// </summary>
    private static SegmentCreationRequest EnsurePlacementOffsetsApplied(
        SegmentCreationRequest request,
        double overlapFeet,
        double sideOffsetFeet)
    {
        var updated = request;
        if (Math.Abs(updated.Overlap - overlapFeet) >= 1e-9)
        {
            updated = SegmentPlacementOverlap.Apply(updated, overlapFeet);
        }

        if (Math.Abs(updated.SideOffset - sideOffsetFeet) >= 1e-9)
        {
            updated = SegmentPlacementSideOffset.Apply(updated, sideOffsetFeet);
        }

        return updated;
    }

    /// <summary>
    /// All writes share one transaction: orphan type cleanup, the mark check, saving a new type,
    /// then creating the segment. If anything throws before Commit, the using disposes the started
    /// transaction and Revit rolls it back, so a rejected mark leaves neither a saved type nor the
    /// cleanup behind.
    /// </summary>
    public static Segment CreateSegment(
        Document document,
        SegmentDefinition definition,
        bool isNewType,
        SegmentCreationRequest request,
        IReadOnlyList<SegmentSnapAnchor> hostAnchors,
        bool placementAlreadySnapped,
        ILogger logger,
        SnapPlacementContext? snapContext = null)
    {
        var definitionRepositoryFactory = Host.GetService<Func<Document, ISegmentDefinitionRepository>>();
        var repositoryFactory = Host.GetService<Func<Document, ISegmentCreationService>>();
        var catalogService = Host.GetService<Func<Document, ISegmentDefinitionCatalogService>>().Invoke(document);

        using var transaction = new Transaction(document, "Create Segment");
        transaction.Start();

        Segment segment;
        if (isNewType)
        {
            var definitionRepository = definitionRepositoryFactory.Invoke(document);
            var instanceRepository = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document);
            // Cleanup runs before the mark check, so a mark held by a type that the cleanup
            // removes no longer counts as taken.
            SegmentOrphanCleanupLogic.DeleteOrphanDefinitions(definitionRepository, instanceRepository);
            if (!catalogService.IsMarkUnique(definition.Mark, null))
            {
                throw new InvalidOperationException($"Mark '{definition.Mark}' is already used by another segment type.");
            }

            definitionRepository.Save(definition);
        }

        // For an existing type, only the segment is created; its definition is not saved again.
        var repository = repositoryFactory.Invoke(document);
        segment = repository.Create(request, hostAnchors, placementAlreadySnapped, snapContext);

        transaction.Commit();
        logger.Information(
            "Create Segment: segment {Id} of type '{Mark}' created and saved.",
            segment.Id,
            definition.Mark);
        return segment;
    }
}
