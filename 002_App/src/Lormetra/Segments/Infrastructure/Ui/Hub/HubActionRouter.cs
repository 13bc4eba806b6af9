/*
 * Maps each Segments Hub action item to the static helper that carries it out, passing along the
 * Revit documents, hub window, view model and services each helper needs. The switch has no
 * default, so an unknown kind, or a kind whose guard fails, does nothing.
 */
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Localization;

using Lormetra.Segments.UI.ViewModels;
using Lormetra.Segments.UI.ViewModels.Hub;
using Serilog;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>Dispatches Segments Hub <see cref="SegmentsHubActionItem"/> values to action helpers.</summary>
internal static class HubActionRouter
{
    public static void Execute(
        SegmentsHubActionItem item,
        UIDocument uiDocument,
        Document document,
        Window hubWindow,
        SegmentsHubViewModel hub,
        HubSession session,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        // Dispatch is by Kind alone; the other item fields are read only by the cases that need
        // them.
        switch (item.Kind)
        {
            // Placement, type save, length mode, plate save and delete all go through
            // HubCatalogActions, which forwards most of them to narrower helper classes.
            case SegmentsHubActionKind.Place:
                HubCatalogActions.PlaceSegment(
                    uiDocument, document, hubWindow, hub, logger, localization, hubServices);
                break;
            case SegmentsHubActionKind.SaveType:
                HubCatalogActions.SaveTypeEdit(
                    document, uiDocument, hub, logger, localization, hubServices);
                break;
            case SegmentsHubActionKind.ApplyLengthModeInEdit:
                HubCatalogActions.ApplyLengthModeInEdit(
                    document, uiDocument, hub, logger, localization, hubServices);
                break;
            case SegmentsHubActionKind.SavePlateEdit:
                HubCatalogActions.SavePlateEdit(
                    document, uiDocument, hubWindow, hub, logger, localization, hubServices);
                break;
            // Delete runs only when the item carries a definition id; a missing mark is replaced
            // by an empty string for the status message.
            case SegmentsHubActionKind.DeleteType when item.DeleteDefinitionId is { } definitionId:
                HubCatalogActions.DeleteType(
                    document,
                    uiDocument,
                    hub,
                    definitionId,
                    item.DeleteMark ?? string.Empty,
                    logger,
                    localization,
                    hubServices);
                break;
            case SegmentsHubActionKind.OpenSchedule:
                HubScheduleActions.OpenSchedule(
                    hubWindow, uiDocument, document, hub, session, logger, localization);
                break;
            case SegmentsHubActionKind.CreateSchedule:
                HubScheduleActions.CreateSchedule(
                    hubWindow, uiDocument, document, hub, session, logger, localization);
                break;
            case SegmentsHubActionKind.CreateAllSchedules:
                HubScheduleActions.CreateAllSchedules(
                    hubWindow, uiDocument, document, hub, session, logger, localization);
                break;
            // Both export cases need a file path, and without one the item is ignored.
            case SegmentsHubActionKind.ExportSchedule when item.ExportFilePath is not null:
                HubScheduleExportActions.ExportSelectedSchedule(
                    hubWindow,
                    document,
                    hub,
                    item.ExportFilePath,
                    logger,
                    localization,
                    hubServices);
                break;
            case SegmentsHubActionKind.ExportAllSchedules when item.ExportFilePath is not null:
                HubScheduleExportActions.ExportAllSchedules(
                    hubWindow,
                    document,
                    hub,
                    item.ExportFilePath,
                    logger,
                    localization,
                    hubServices);
                break;
            // Passes null for the schedules. After a catalog refresh, callers instead pass the
            // refresh snapshot's ScheduleGroups.
            case SegmentsHubActionKind.RefreshScheduleGroups:
                HubDocumentSync.RefreshScheduleGroups(
                    document, hub, localization, hubWindow, hubServices, null);
                break;
            case SegmentsHubActionKind.ApplyDisplay:
                HubDisplayActions.ApplyDisplay(document, hub, logger, localization, hubServices);
                break;
            case SegmentsHubActionKind.RefreshDisplayTargets:
                HubDocumentSync.RefreshDisplayTargets(document, hub, localization, hubServices);
                break;
            // This is the only call here that passes true as RefreshCatalog's sixth argument; the
            // selection target and the two arguments after it stay null, and the hub window is
            // passed last.
            case SegmentsHubActionKind.RefreshCatalog:
                HubDocumentSync.RefreshCatalog(
                    document, hub, uiDocument, localization, hubServices, true, null, null, null, hubWindow);
                break;
        }
    }
}
