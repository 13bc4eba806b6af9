/*
 * Saves the catalog's plate edit panel into the Revit model. The panel's own validation runs
 * first. Then the millimetre overlap and side offset are converted and checked against the edited
 * segments. Either failure shows a warning, leaves the panel open and writes nothing. The writes
 * run in one Revit transaction that realigns the segment definitions and then sets overlap and
 * side offset on every segment id in the panel. After commit the panel is closed, the catalog and
 * schedule groups are read again with the edited plate reselected, and a status message names the
 * plate mark.
 */
using System;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Domain.ValueObjects;
using Serilog;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.ViewModels;
using Lormetra.Segments.UI.ViewModels.Hub;
using App.FaceCorners;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using Lormetra.Segments.UI.Dialogs;
using App.Updates;

namespace Lormetra.Segments.Infrastructure.Ui.Hub
{
    internal static class HubCatalogPlateEditActions
    {
        public static void SavePlateEdit(
            Document document,
            UIDocument uiDocument,
            Window hubWindow,
            SegmentsHubViewModel hub,
            ILogger logger,
            ILocalizationService localization,
            HubRevitServices hubServices)
        {
            var strings = localization.Current;
            var plateEdit = hub.CatalogSection.PlateEdit;
            try
            {
                // GetSaveError returns a message when the panel cannot be saved and null
                // otherwise; a message is shown as a warning and the save stops before any
                // conversion.
                var validationError = plateEdit.GetSaveError();
                if (validationError is not null)
                {
                    PluginMessageBox.Show(
                        hub.OwnerWindow,
                        validationError,
                        strings.DialogPlateEdit,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        strings);
                    return;
                }

                // After conversion, overlapFeet and sideOffsetFeet hold Revit internal lengths, not
                // millimetres. The boundary check and the writes both use these converted values.
                var unitService = Host.GetService<IUnitService>();
                var overlapFeet = unitService.DisplayToFeet(plateEdit.OverlapMillimeters!.Value);
                var sideOffsetFeet = unitService.DisplayToFeet(plateEdit.SideOffsetMillimeters!.Value);
                // Checked before any transaction starts, so a rejected offset leaves the model
                // untouched; the same converted values are later passed to the two setters.
                var offsetError = EditSegmentPlateCommand.ValidateOffsetsForSegments(
                    document,
                    plateEdit.SegmentIds,
                    overlapFeet,
                    sideOffsetFeet);
                if (offsetError is not null)
                {
                    PluginMessageBox.Show(
                        hub.OwnerWindow,
                        offsetError,
                        strings.DialogPlateEdit,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        strings);
                    return;
                }

                // Both factories are resolved on each call and bound to this document: the
                // placement service is created here, and the segment repository is created inside
                // the transaction.
                var placementEditService = Host.GetService<System.Func<Document, ISegmentInstancePlacementEditService>>().Invoke(document);
                var segmentRepositoryFactory = Host.GetService<System.Func<Document, ISegmentRepository>>();

                // If anything throws before Commit, disposing the uncommitted Transaction rolls
                // back the realignment and both setters together, and the catch below reports the
                // error.
                using (ModelTransactionScope.Begin())
                    using (var tx = new Transaction(document, "Edit Plate Offsets"))
                    {
                        tx.Start();
                        // Definitions are realigned before the new overlap and side offset are
                        // written, all inside the same transaction.
                        ElementRealigner.RealignDefinitions(
                            document,
                            plateEdit.SegmentIds,
                            segmentRepositoryFactory.Invoke(document),
                            hubServices.DefinitionRepositoryFactory.Invoke(document),
                            hubServices.PlateIndexFactory.Invoke(document));
                        placementEditService.SetOverlap(plateEdit.SegmentIds, overlapFeet);
                        placementEditService.SetSideOffset(plateEdit.SegmentIds, sideOffsetFeet);
                        tx.Commit();

                        // Read before EndPlateEdit, and the status message at the end uses it. The
                        // refresh steps from here on run with the transaction already committed,
                        // so an exception in them is reported but the model changes stay.
                        var mark = plateEdit.Mark;
                        hub.EndPlateEdit();

                        PlateId? selectedPlateId = null;
                        // The plate is looked up from the first segment id only; with no segment
                        // ids, selectedPlateId stays null and the selection target carries just
                        // the definition id.
                        if (plateEdit.SegmentIds.Count > 0)
                        {
                            selectedPlateId = HubDocumentSync.FindPlateElementId(
                                document,
                                plateEdit.SegmentIds[0],
                                hubServices.PlateIndexFactory.Invoke(document));
                        }

                        // Expanded groups are not restored after a plate save. The schedule
                        // refresh takes its groups from this result, so it has to run after the
                        // catalog refresh.
                        var refreshed = HubDocumentSync.RefreshCatalog(
                            document,
                            hub,
                            uiDocument,
                            localization,
                            hubServices,
                            restoreExpandedGroups: false,
                            preserveSelection: new CatalogSelectionTarget(plateEdit.DefinitionId, selectedPlateId),
                            null,
                            null,
                            hub.OwnerWindow);
                        HubDocumentSync.RefreshScheduleGroups(
                            document,
                            hub,
                            localization,
                            hub.OwnerWindow,
                            hubServices,
                            refreshed.ScheduleGroups);
                        hub.SetStatus(strings.StatusPlateOverlapSaved(mark));
                    }
            }
            catch (Exception ex)
            {
                // Covers validation, conversion, the transaction and the refresh; the message
                // shown to the user includes the exception text.
                logger.Error(ex, "Edit Plate: save failed.");
                PluginMessageBox.Show(
                    hub.OwnerWindow,
                    strings.FailedEditPlateOverlap(ex.Message),
                    "Lormetra.Segments",
                    MessageBoxButton.OK,
                    MessageBoxImage.None,
                    strings);
            }
        }
    }
}
