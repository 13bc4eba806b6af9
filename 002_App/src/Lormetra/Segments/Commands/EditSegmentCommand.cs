using System;
using System.Collections.Generic;
using App.FaceCorners;
using App.Segments;
using App.Updates;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Contracts;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.ViewModels;
using Model;
using Nice3point.Revit.Toolkit.External;
using Serilog;

namespace Lormetra.Segments.Commands;

[Transaction(TransactionMode.Manual)]
public class EditSegmentCommand : ExternalCommand
{
    public override void Execute()
    {
        var logger = Host.GetService<ILogger>();
        logger.Information("Edit Segment: use the Lormetra.Segments hub.");
    }

    /// <summary>
    /// Returns false unless exactly one segment is selected and both its instance and its type
    /// resolve. For unique-mode types it also returns the instance's resolved length and that
    /// instance as the only length-edit target. For shared-mode types both stay null.
    /// </summary>
    public static bool TryResolveTypeFromSelection(
        UIDocument uiDocument,
        out SegmentProfile definition,
        out double? uniqueLengthContextFeet,
        out IReadOnlyList<Guid> targetSegmentIdsForLengthEdit)
    {
        uniqueLengthContextFeet = null;
        targetSegmentIdsForLengthEdit = null;

        var segmentIds = RevitSelection.ResolveSelectedSegmentIds(uiDocument, Host.GetService<ElementLinker>());
        if (segmentIds.Count != 1)
        {
            definition = null;
            return false;
        }

        var document = uiDocument.Document;
        var segment = Host.GetService<Func<Document, IItemRepository>>().Invoke(document).GetById(
            segmentIds[0]);
        if (segment is null)
        {
            definition = null;
            return false;
        }

        var definitionRepository = Host.GetService<Func<Document, IMarkerRepository>>().Invoke(document);
        definition = definitionRepository.Get(segment.OwnerId());
        if (definition is null)
        {
            definition = null;
            return false;
        }

        if (definition.Sharing() == InstanceMode.Unique)
        {
            uniqueLengthContextFeet = LengthResolver.ResolveLength(segment, definition);
            targetSegmentIdsForLengthEdit = [segment.Id()];
        }

        return true;
    }

    public static void ConfigureMarkValidation(
        Document document,
        SegmentProfile definition,
        SegmentTypeEditViewModel viewModel)
    {
        var unitService = Host.GetService<IUnitSystemApplier>();
        UnitSystemDetector.ApplyUnitSystem(document, unitService);

        var localization = Host.GetService<ILocalizationService>();
        var catalogService = Host.GetService<Func<Document, CatalogService>>().Invoke(document);
        // The edited type's own id is excluded, so keeping its current mark passes.
        viewModel.ValidateMark = mark => catalogService.IsMarkAvailable(mark, definition.Id())
            ? null
            : localization.Current.MarkAlreadyUsed(mark);
    }

    /// <summary>
    /// Mark must be non-null because it is trimmed. Blank description and unfolded width become
    /// null.
    /// </summary>
    public static PlacementCommand BuildEditRequest(
        SegmentTypeEditViewModel viewModel,
        bool uniqueToSharedConfirmed = false)
    {
        var unitService = Host.GetService<IUnitSystemApplier>();
        return new PlacementCommand(
            viewModel.DefinitionId,
            viewModel.Mark.Trim(),
            string.IsNullOrWhiteSpace(viewModel.Description) ? null : viewModel.Description.Trim(),
            new Dimensions(
                unitService.MillimetersToFeet(viewModel.LengthMillimeters),
                unitService.MillimetersToFeet(viewModel.WidthMillimeters),
                unitService.MillimetersToFeet(viewModel.ThicknessMillimeters)),
            0,
            FilePathValidator.NormalizePath(viewModel.ImagePath),
            true,
            string.IsNullOrWhiteSpace(viewModel.UnfoldedWidth) ? null : viewModel.UnfoldedWidth.Trim(),
            viewModel.ScheduleGroup,
            viewModel.Ral.RalCode,
            viewModel.GetConstructionColor(),
            viewModel.GetTargetLengthInheritanceMode(),
            viewModel.GetLengthEditScope(),
            viewModel.GetPreviousLengthForGroupEdit(),
            viewModel.GetPreviousRalForGroupEdit(),
            viewModel.GetPreviousConstructionColorForGroupEdit(),
            viewModel.GetTargetSegmentIdsForLengthEdit(),
            uniqueToSharedConfirmed);
    }

    /// <summary>
    /// The count of re-rendered instances is discarded.
    /// </summary>
    public static void UpdateType(
        Document document,
        PlacementCommand request,
        string previousMark,
        ILogger logger) =>
        UpdateTypeCore(document, request, previousMark, logger);

    /// <summary>
    /// Returns the number of instances re-rendered.
    /// </summary>
    public static int UpdateTypeCore(
        Document document,
        PlacementCommand request,
        string previousMark,
        ILogger logger,
        string transactionName = "Edit Segment Type",
        bool throwIfNotCommitted = false)
    {
        var resolverFactory = Host.GetService<Func<Document, IElementResolver>>();
        var imageStoreFactory = Host.GetService<Func<Document, ISegmentImageStore>>();
        var instanceRepositoryFactory = Host.GetService<Func<Document, IItemRepository>>();
        var definitionRepositoryFactory = Host.GetService<Func<Document, IMarkerRepository>>();
        var plateIndexFactory = Host.GetService<Func<Document, PlateIndex>>();
        // The model transaction scope is held for the whole transaction, including the commit.
        using (ModelTransactionScope.Acquire())
        {
            using var transaction = new Transaction(document, transactionName);
            transaction.Start();
            // Realignment runs before the request is resolved, so the resolver sees the realigned
            // instances.
            ElementRealigner.RealignDefinition(
                document,
                request.GetId(),
                instanceRepositoryFactory.Invoke(document),
                definitionRepositoryFactory.Invoke(document),
                plateIndexFactory.Invoke(document));
            var updated = resolverFactory.Invoke(document).Resolve(request);
            // The image is saved only for a locked request that applies to all instances.
            if (request.IsLocked() && request.GetScope() == SegmentScope.AllInstances)
            {
                imageStoreFactory.Invoke(document).SaveImage(request.GetId(), request.GetCaption());
            }

            // throwIfNotCommitted decides whether a failed commit throws or passes silently.
            TransactionCommitter.CommitTransaction(transaction, throwIfNotCommitted);
            logger.Information(
                "Edit Segment: type '{PreviousMark}' updated to '{Mark}'; {Count} instance(s) re-rendered.",
                previousMark,
                request.Mark,
                updated);
            return updated;
        }
    }
}
