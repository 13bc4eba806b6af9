/*
 * Carries out the Type Catalog actions of the Segments Hub. HubCatalogActions is the entry point
 * and forwards placement, plate edits and type edits to their helper classes, while type deletion
 * is handled in this file. Both delete and placement end by reloading the placement options,
 * refreshing the catalog, then refreshing the schedule groups from the refresh snapshot. Placement
 * hides the hub window while the user picks in Revit and restores the window and the view in a
 * finally block.
 */
using System;
using System.Windows;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using Lormetra.Segments.UI.Dialogs;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Localization;

using Lormetra.Segments.UI.ViewModels;
using Lormetra.Segments.UI.ViewModels.Hub;
using Serilog;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>Type Catalog actions for the Segments Hub.</summary>
internal static class HubCatalogActions
{
    /// <summary>
    /// Pure forwarding; the other pass-through methods below follow the same pattern.
    /// </summary>
    public static void PlaceSegment(
        UIDocument uiDocument,
        Document document,
        Window hubWindow,
        SegmentsHubViewModel hub,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        HubCatalogPlaceActions.PlaceSegment(
            uiDocument, document, hubWindow, hub, logger, localization, hubServices);
    }
    public static void SavePlateEdit(
        Document document,
        UIDocument uiDocument,
        Window hubWindow,
        SegmentsHubViewModel hub,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        HubCatalogPlateEditActions.SavePlateEdit(
            document, uiDocument, hubWindow, hub, logger, localization, hubServices);
    }

    public static void SaveTypeEdit(
        Document document,
        UIDocument uiDocument,
        SegmentsHubViewModel hub,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        HubCatalogTypeEditActions.SaveTypeEdit(
            document, uiDocument, hub, logger, localization, hubServices);
    }

    public static void ApplyLengthModeInEdit(
        Document document,
        UIDocument uiDocument,
        SegmentsHubViewModel hub,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        HubCatalogTypeEditActions.ApplyLengthModeInEdit(
            document, uiDocument, hub, logger, localization, hubServices);
    }

    public static void DeleteType(
        Document document,
        UIDocument uiDocument,
        SegmentsHubViewModel hub,
        Guid definitionId,
        string mark,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        // Deletion happens first, and the UI refresh runs only after it succeeds.
        var strings = localization.Current;

        var error = HubCatalogDeleteActions.TryDeleteType(
            document, definitionId, logger, hubServices);

        // A rejected delete shows the message and leaves the catalog and status untouched.
        if (error is not null)
        {
            PluginMessageBox.Show(
                hub.OwnerWindow, error, strings.DialogCatalog, MessageBoxButton.OK, MessageBoxImage.Exclamation, strings);
            return;
        }

        // Placement options are reloaded with preserveSelection false, which drops the previous
        // selection.
        CreateSegmentCommand.LoadPlacementOptions(
            document, hub.CatalogSection.Placement, preserveSelection: false);
        // The catalog refresh must run before the schedule groups, which reuse its snapshot's
        // ScheduleGroups instead of reading them again.
        var snapshot = HubDocumentSync.RefreshCatalog(
            document, hub, uiDocument, localization, hubServices, false, null, null, null, hub.OwnerWindow);
        HubDocumentSync.RefreshScheduleGroups(
            document, hub, localization, hub.OwnerWindow, hubServices, snapshot.ScheduleGroups);
        hub.SetStatus(strings.StatusTypeDeleted(mark));
    }
}

/// <summary>Delete implementation for <see cref="HubCatalogActions.DeleteType"/>.</summary>
internal static class HubCatalogDeleteActions
{
    /// <returns>Warning message, or <see langword="null"/> when deletion succeeded.</returns>
    public static string? TryDeleteType(
        Document document,
        Guid definitionId,
        ILogger logger,
        HubRevitServices hubServices)
    {
        // The catalog service is created for this document before the transaction starts.
        var catalogService = hubServices.CatalogServiceFactory(document);

        // The toast suppression scope wraps the whole transaction; because the using statements
        // nest, it is disposed after the transaction.
        using (hubServices.PlateDeleteToastSuppression.BeginScope())
        using (var transaction = new Transaction(document, "Delete Segment Type"))
        {
            transaction.Start();
            // Only InvalidOperationException is treated as a rejection: the transaction is rolled
            // back and the exception message is returned. Any other exception propagates out of
            // the using blocks.
            try
            {
                catalogService.Delete(definitionId);
                transaction.Commit();
                return null;
            }
            catch (InvalidOperationException ex)
            {
                transaction.RollBack();
                logger.Warning(ex, "Type Catalog: delete rejected for {DefinitionId}.", definitionId);
                return ex.Message;
            }
        }
    }
}

/// <summary>Place segment branch for <see cref="HubCatalogActions.PlaceSegment"/>.</summary>
internal static class HubCatalogPlaceActions
{
    public static void PlaceSegment(
        UIDocument uiDocument,
        Document document,
        Window hubWindow,
        SegmentsHubViewModel hub,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        var strings = localization.Current;
        var placement = hub.CatalogSection.Placement;

        // If no definition can be built, the method returns before the window is hidden, so
        // nothing needs restoring.
        if (!CreateSegmentCommand.TryBuildDefinition(
                placement,
                out var definition,
                out bool isNew))
        {
            return;
        }

        // The hub is hidden while the user picks in the model, and the finally block shows it
        // again after success, cancellation or error.
        HubWindowHelper.Hide(hubWindow);
        ActiveViewNavigationState? navigationState = null;
        Segment? createdSegment = null;
        try
        {
            var unitService = Host.GetService<IUnitService>();
            // Overlap and side offset from the placement panel are converted to feet, the unit
            // that the placement and segment creation calls receive.
            double overlapFeet = unitService.DisplayToFeet(
                placement.OverlapMillimeters);
            double sideOffsetFeet = unitService.DisplayToFeet(
                placement.SideOffsetMillimeters);

            var collection = CreateSegmentCommand.CollectPlacement(
                uiDocument,
                definition,
                overlapFeet,
                sideOffsetFeet,
                logger);

            // View navigation is captured after the picks and before creation, so the view can be
            // put back once the segment exists.
            navigationState = ActiveViewNavigationState.Capture(uiDocument);

            createdSegment = CreateSegmentCommand.CreateSegment(
                document,
                definition,
                isNew,
                collection.Request,
                collection.HostAnchors,
                placementAlreadySnapped: collection.PlacementAlreadySnapped,
                logger,
                snapContext: collection.SnapContext);

            // When placement matched a snap kind, the status names it; otherwise a plain created
            // message is shown.
            if (collection.MatchedKind is { } appliedKind)
            {
                hub.SetStatus(
                    strings.StatusSegmentCreatedWithSnap(
                        definition.Mark,
                        strings.GetSnapKindLabel(appliedKind)));
            }
            else
            {
                hub.SetStatus(strings.StatusSegmentCreated(definition.Mark));
            }
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            logger.Information("Create Segment: cancelled by user.");
            hub.SetStatus(strings.StatusPlacementCancelled);
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Create Segment: failed.");
            PluginMessageBox.Show(
                hub.OwnerWindow,
                strings.FailedCreateSegment(ex.Message),
                "Lormetra.Segments",
                MessageBoxButton.OK,
                MessageBoxImage.None,
                strings);
            hub.SetStatus(strings.StatusPlacementError);
        }
        finally
        {
            // If an exception occurred before the capture, navigation is captured here so Restore
            // still has a state.
            navigationState ??= ActiveViewNavigationState.Capture(uiDocument);
            HubWindowHelper.Show(hubWindow, true);
            navigationState?.Restore(uiDocument);
            CreateSegmentCommand.LoadPlacementOptions(
                document, placement, preserveSelection: false);

            CatalogSelectionTarget? selectionTarget = null;
            // Only a created segment yields a selection target, so the refreshed catalog can
            // select the new definition and its plate.
            if (createdSegment is not null)
            {
                var plateId = HubDocumentSync.FindPlateElementId(
                    document,
                    createdSegment.Id,
                    hubServices.PlateIndexFactory(document));
                selectionTarget = new CatalogSelectionTarget(definition.Id, plateId);
            }

            // The refresh runs in every outcome, and its snapshot feeds the schedule group refresh
            // that follows.
            var refreshSnapshot = HubDocumentSync.RefreshCatalog(
                document,
                hub,
                uiDocument,
                localization,
                hubServices,
                false,
                selectionTarget,
                null,
                null,
                hubWindow);
            HubDocumentSync.RefreshScheduleGroups(
                document, hub, localization, hubWindow, hubServices,
                refreshSnapshot.ScheduleGroups);
        }
    }
}
