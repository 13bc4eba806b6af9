using System;
using System.Collections.Generic;
using System.Linq;
using App.FaceCorners;
using App.Segments;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Contracts;
using Core;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.Flows;
using Lormetra.Segments.UI.ViewModels;
using Model;
using Nice3point.Revit.Toolkit.External;
using Serilog;

namespace Lormetra.Segments.Commands;

[Transaction(TransactionMode.Manual)]
public class CreateSegmentCommand : ExternalCommand
{
    /// <summary>
    /// Does nothing but log. The work runs through the static methods below, which the hub calls.
    /// </summary>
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
        // Unit conversions below depend on the document's unit system, so it is applied first.
        var unitService = Host.GetService<IUnitSystemApplier>();
        UnitSystemDetector.ApplyUnitSystem(document, unitService);

        var definitionRepository = Host.GetService<Func<Document, IMarkerRepository>>().Invoke(document);
        var instanceRepository = Host.GetService<Func<Document, IItemRepository>>().Invoke(document);
        var catalogService = Host.GetService<Func<Document, CatalogService>>().Invoke(document);
        var types = definitionRepository.GetAll();
        // Only types that already have instances are offered or counted.
        var withInstances = InstanceMatcher.OnlyUsedTypes(types, instanceRepository.GetAll());
        var localization = Host.GetService<ILocalizationService>();

        viewModel.NewTypeColor = PaletteAssigner.AssignColors(
            withInstances.Select(type => type.Color()));
        // A null result means the mark is valid. With no excluded id, a mark used by any existing
        // type is rejected.
        viewModel.ValidateMark = mark => catalogService.IsMarkAvailable(mark, null)
            ? null
            : localization.Current.MarkAlreadyUsed(mark);

        SegmentPlacementOptionsSync.Apply(
            viewModel,
            withInstances,
            () => localization.Current.NewTypePlaceholder,
            preserveSelection,
            () =>
            {
                // With three used types this proposes "P4". An unused type may already hold that
                // mark, and the mark validator catches it.
                viewModel.Mark = $"P{withInstances.Count + 1}";
                viewModel.Description = null;
                viewModel.UnfoldedWidth = null;
                viewModel.LengthMillimeters = unitService.FeetToMillimeters(unitService.DefaultLengthFeet());
                viewModel.WidthMillimeters = unitService.FeetToMillimeters(unitService.DefaultWidthFeet());
                viewModel.ThicknessMillimeters = unitService.FeetToMillimeters(unitService.DefaultThicknessFeet());
                viewModel.ImagePath = null;
                viewModel.ScheduleGroup = CreateScheduleCommand.DefaultScheduleGroup;
                viewModel.ResetConstructionDefaults();
            });
    }

    /// <summary>
    /// Always returns true. For an existing type, SelectedOption must be set. For a new type, Mark
    /// must be non-null because it is trimmed.
    /// </summary>
    public static bool TryBuildDefinition(
        SegmentPropertiesViewModel viewModel,
        out SegmentProfile definition,
        out bool isNewType)
    {
        if (viewModel.IsNewType)
        {
            var unitService = Host.GetService<IUnitSystemApplier>();
            // New types get a fresh id, the Plate kind, ear shape 0 and shared instance mode.
            // Blank text fields are stored as null.
            var definitionId = Guid.NewGuid();
            var mark = viewModel.Mark.Trim();
            var description = string.IsNullOrWhiteSpace(viewModel.Description) ? null : viewModel.Description.Trim();
            const SegmentKind createFormType = SegmentKind.Plate;
            var dimensions = new Dimensions(
                unitService.MillimetersToFeet(viewModel.LengthMillimeters),
                unitService.MillimetersToFeet(viewModel.WidthMillimeters),
                unitService.MillimetersToFeet(viewModel.ThicknessMillimeters));
            const int earShape = 0;
            var colorValue = viewModel.NewTypeColor;
            var imagePath = FilePathValidator.NormalizePath(viewModel.ImagePath);
            var unfoldedWidth = string.IsNullOrWhiteSpace(viewModel.UnfoldedWidth)
                ? null
                : viewModel.UnfoldedWidth.Trim();
            var scheduleGroup = viewModel.ScheduleGroup;
            var ralCode = viewModel.Ral.RalCode;
            var constructionColor = (SegmentColor?)viewModel.GetConstructionColor();

            definition = new SegmentProfile(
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
                InstanceMode.Shared);

            isNewType = true;
        }
        else
        {
            definition = viewModel.SelectedOption.Definition;
            isNewType = false;
        }

        return true;
    }

    public sealed record PlacementCollection(
        ChangedSegment Request,
        IReadOnlyList<Anchor> HostAnchors,
        bool PlacementAlreadySnapped,
        Segment? SnapContext = null,
        CornerKind? MatchedKind = null)
    {
    }

    /// <summary>
    /// Each offset is reapplied only when it differs by at least 1e-9 ft. The side offset is
    /// applied to the result of the lengthwise step.
    /// </summary>
    private static ChangedSegment EnsurePlacementOffsetsApplied(
        ChangedSegment request,
        double overlapFeet,
        double sideOffsetFeet)
    {
        var updated = request;
        if (Math.Abs(updated.LengthwiseOffsetFeet() - overlapFeet) >= 1e-9)
        {
            updated = GeometryHelper.OffsetShape(updated, overlapFeet);
        }

        if (Math.Abs(updated.SideOffsetFeet() - sideOffsetFeet) >= 1e-9)
        {
            updated = ShapeOffsetHelper.OffsetShape(updated, sideOffsetFeet);
        }

        return updated;
    }

    public static Segment2 CreateSegment(
        Document document,
        SegmentProfile definition,
        bool isNewType,
        ChangedSegment request,
        IReadOnlyList<Anchor> hostAnchors,
        bool placementAlreadySnapped,
        ILogger logger,
        Segment? snapContext = null)
    {
        var definitionRepositoryFactory = Host.GetService<Func<Document, IMarkerRepository>>();
        var repositoryFactory = Host.GetService<Func<Document, PlacementService>>();
        var catalogService = Host.GetService<Func<Document, CatalogService>>().Invoke(document);

        // Adding the type and placing the segment share one transaction. An exception before
        // Commit leaves it uncommitted, and Revit rolls it back on dispose.
        using var transaction = new Transaction(document, "Create Segment");
        transaction.Start();

        Segment2 segment;
        if (isNewType)
        {
            var definitionRepository = definitionRepositoryFactory.Invoke(document);
            var instanceRepository = Host.GetService<Func<Document, IItemRepository>>().Invoke(document);
            // Stale definitions are pruned first, so marks of removed types don't block the new
            // mark.
            SegmentPruner.RemoveMissingIds(definitionRepository, instanceRepository);
            // The mark is checked again here because the catalog may have changed since the dialog
            // validated it.
            if (!catalogService.IsMarkAvailable(definition.Mark(), null))
            {
                throw new InvalidOperationException($"Mark '{definition.Mark()}' is already used by another segment type.");
            }

            definitionRepository.Add(definition);
        }

        var repository = repositoryFactory.Invoke(document);
        segment = repository.Place(request, hostAnchors, placementAlreadySnapped, snapContext);

        transaction.Commit();
        // Logged only after a successful commit.
        logger.Information(
            "Create Segment: segment {Id} of type '{Mark}' created and saved.",
            segment.Id(),
            definition.Mark());
        return segment;
    }
}
