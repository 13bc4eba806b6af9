/*
 * Supports editing a segment type: finding the type behind the single selected segment, setting up
 * mark validation, building an edit request from the dialog, and applying it to the document.
 * UpdateTypeCore writes inside a model transaction scope and one Revit transaction. It realigns
 * the type's elements before the edit service updates the type. It returns the count the service
 * reports.
 */
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Storage;
using System;
using System.Collections.Generic;
using App.FaceCorners;
using App.Updates;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.ViewModels;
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
    /// Succeeds only when exactly one segment is selected and both that segment and its type are
    /// found; otherwise definition is null and it returns false. The two length outputs stay null
    /// unless the type uses Unique length mode. In that mode they hold this segment's effective
    /// length and a list with its id alone.
    /// </summary>
    public static bool TryResolveTypeFromSelection(
        UIDocument uiDocument,
        out SegmentDefinition definition,
        out double? uniqueLengthContextFeet,
        out IReadOnlyList<Guid> targetSegmentIdsForLengthEdit)
    {
        uniqueLengthContextFeet = null;
        targetSegmentIdsForLengthEdit = null;

        var segmentIds = RevitSelection.GetSelectedSegmentIds(uiDocument, Host.GetService<ElementLinker>());
        if (segmentIds.Count != 1)
        {
            definition = null;
            return false;
        }

        var document = uiDocument.Document;
        var segment = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document).FindById(
            segmentIds[0]);
        if (segment is null)
        {
            definition = null;
            return false;
        }

        var definitionRepository = Host.GetService<Func<Document, ISegmentDefinitionRepository>>().Invoke(document);
        definition = definitionRepository.FindById(segment.DefinitionId);
        if (definition is null)
        {
            definition = null;
            return false;
        }

        if (definition.LengthInheritanceMode == LengthInheritanceMode.Unique)
        {
            uniqueLengthContextFeet = SegmentEffectiveLength.Resolve(segment, definition);
            targetSegmentIdsForLengthEdit = [segment.Id];
        }

        return true;
    }

    public static void ConfigureMarkValidation(
        Document document,
        SegmentDefinition definition,
        SegmentTypeEditViewModel viewModel)
    {
        var unitService = Host.GetService<IUnitService>();
        UnitSystemDetector.ApplyUnitSystem(document, unitService);

        var localization = Host.GetService<ILocalizationService>();
        var catalogService = Host.GetService<Func<Document, ISegmentDefinitionCatalogService>>().Invoke(document);
        // The type's own id is excluded, so keeping the current mark is not reported as a clash.
        viewModel.ValidateMark = mark => catalogService.IsMarkUnique(mark, definition.Id)
            ? null
            : localization.Current.MarkAlreadyUsed(mark);
    }

    /// <summary>
    /// Text is trimmed, blank text becomes null, and sizes are converted from display units to
    /// feet. The literals 0 and true are passed by position, so their meaning follows the parameter
    /// order of SegmentDefinitionEditRequest.
    /// </summary>
    public static SegmentDefinitionEditRequest BuildEditRequest(
        SegmentTypeEditViewModel viewModel,
        bool uniqueToSharedConfirmed = false)
    {
        var unitService = Host.GetService<IUnitService>();
        return new SegmentDefinitionEditRequest(
            viewModel.DefinitionId,
            viewModel.Mark.Trim(),
            string.IsNullOrWhiteSpace(viewModel.Description) ? null : viewModel.Description.Trim(),
            new Dimensions(
                unitService.DisplayToFeet(viewModel.LengthMillimeters),
                unitService.DisplayToFeet(viewModel.WidthMillimeters),
                unitService.DisplayToFeet(viewModel.ThicknessMillimeters)),
            0,
            SegmentImagePath.Normalize(viewModel.ImagePath),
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
    /// Same as UpdateTypeCore with its defaults, dropping the returned count.
    /// </summary>
    public static void UpdateType(
        Document document,
        SegmentDefinitionEditRequest request,
        string previousMark,
        ILogger logger) =>
        UpdateTypeCore(document, request, previousMark, logger);

    /// <summary>
    /// Realignment and the update share one transaction, so they are committed or rolled back
    /// together. The transaction name is what Revit shows in its undo list. throwIfNotCommitted is
    /// passed to TransactionCommitter along with the transaction.
    /// </summary>
    public static int UpdateTypeCore(
        Document document,
        SegmentDefinitionEditRequest request,
        string previousMark,
        ILogger logger,
        string transactionName = "Edit Segment Type",
        bool throwIfNotCommitted = false)
    {
        var resolverFactory = Host.GetService<Func<Document, ISegmentDefinitionEditService>>();
        var imageStoreFactory = Host.GetService<Func<Document, ISegmentDefinitionImageService>>();
        var instanceRepositoryFactory = Host.GetService<Func<Document, ISegmentRepository>>();
        var definitionRepositoryFactory = Host.GetService<Func<Document, ISegmentDefinitionRepository>>();
        var plateIndexFactory = Host.GetService<Func<Document, PlateIndex>>();
        // The model scope wraps the whole transaction and is disposed after it, also when the
        // transaction throws.
        using (ModelTransactionScope.Begin())
        {
            using var transaction = new Transaction(document, transactionName);
            transaction.Start();
            ElementRealigner.RealignDefinition(
                document,
                request.DefinitionId,
                instanceRepositoryFactory.Invoke(document),
                definitionRepositoryFactory.Invoke(document),
                plateIndexFactory.Invoke(document));
            // The number the edit service returns is logged as re-rendered instances and is the
            // method's result.
            var updated = resolverFactory.Invoke(document).Update(request);
            // The image is saved only for a request that sets it and applies to all instances.
            if (request.ImagePathSpecified && request.LengthEditScope == LengthEditScope.AllInstances)
            {
                imageStoreFactory.Invoke(document).UpdateImage(request.DefinitionId, request.ImagePath);
            }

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
