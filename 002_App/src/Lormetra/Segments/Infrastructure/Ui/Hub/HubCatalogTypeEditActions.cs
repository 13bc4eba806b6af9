/*
 * Handles two type edit actions of the hub catalog: saving the whole type edit panel, and applying
 * a length inheritance mode toggle while the panel is open. Both find the definition by the
 * panel's id and ask for confirmation through HubCatalogTypeEditSupport. They then write through
 * EditSegmentCommand, read the catalog and schedule groups again and set a status message. A
 * missing definition, a cancelled dialog or an exception stops either action; the mode toggle also
 * returns the panel's mode to the stored one in those cases. The private helpers resolve
 * unique-length targets from the selected catalog row and count the instances a unique image
 * change reaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Commands;
using Serilog;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.ViewModels;
using Lormetra.Segments.UI.ViewModels.Hub;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using Lormetra.Segments.UI.Dialogs;
using App.Updates;

namespace Lormetra.Segments.Infrastructure.Ui.Hub
{
    internal static class HubCatalogTypeEditActions
    {
        /// <summary>
        /// Returns null and changes nothing when unique length is off or the resolver finds no
        /// target for the selected row. Otherwise the resolved baseline length, RAL code,
        /// construction colour, image path and segment ids become the panel's edit targets without
        /// refreshing its fields. The target is logged with the baseline length to six decimals.
        /// </summary>
        private static CatalogLengthEditTarget? SyncTypeEditTargetsFromSelectedCatalogRow(
            Document document,
            UIDocument uiDocument,
            SegmentsHubViewModel hub,
            SegmentTypeEditViewModel typeEdit,
            SegmentDefinition definition,
            ILogger logger)
        {
            if (!typeEdit.IsUniqueLengthEnabled)
                return null;

            var segmentLinkService = Host.GetService<ElementLinker>();
            var segmentRepository = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document);
            var catalogRow = hub.CatalogSection.Catalog.SelectedRow;
            var target = CatalogLengthEditTargetResolver.Resolve(
                document,
                uiDocument,
                definition,
                typeEdit.GetTargetLengthInheritanceMode(),
                catalogRow,
                segmentLinkService,
                segmentRepository,
                logger);

            if (target is null)
                return null;

            typeEdit.SyncUniqueLengthEditTargets(
                target.BaselineLengthFeet,
                target.BaselineRalCode,
                target.BaselineConstructionColor,
                target.SegmentIds,
                refreshFields: false,
                baselineImagePath: target.BaselineImagePath);
            logger.Information(
                "Length edit target for '{Mark}': plate={PlateId}, segments=[{Segments}], baseline={Baseline:F6}",
                definition.Mark,
                target.SourcePlateId?.Value,
                string.Join(", ", target.SegmentIds),
                target.BaselineLengthFeet);
            return target;
        }

        /// <summary>
        /// Returns true with a count only for a unique-length edit that meets five conditions: it
        /// changes no shared type field, uses instance edit targets, has at least one seed segment,
        /// resolves an anchor instance, and changes the image relative to that anchor. In every
        /// other case it returns false with a count of 0, and the caller falls back to the
        /// all-instances prompt.
        /// </summary>
        private static bool TryResolveUniqueImageGroupAffectedCount(
            SegmentTypeEditViewModel typeEdit,
            SegmentDefinition definition,
            IReadOnlyList<Segment> typeInstances,
            out int imageGroupCount)
        {
            imageGroupCount = 0;
            if (!typeEdit.IsUniqueLengthEnabled)
                return false;

            if (typeEdit.HasSharedTypeFieldChanges(definition))
                return false;

            if (!SegmentTypeEditLengthScope.UsesInstanceEditTargets(typeEdit.GetLengthEditScope()))
                return false;

            var seeds = typeEdit.GetTargetSegmentIdsForLengthEdit();
            if (seeds is null || seeds.Count == 0)
                return false;

            // The anchor is the instance whose id matches the first seed; if none matches, the
            // first instance of the type is used. Example: seeds [7] with instances 3 and 4 picks
            // instance 3.
            var anchor = typeInstances.FirstOrDefault(i => i.Id == seeds[0])
                ?? typeInstances.FirstOrDefault();
            if (anchor is null)
                return false;

            var effectiveImagePath = SegmentEffectiveImage.Resolve(anchor, definition);
            // The comparison uses the anchor's effective image rather than the definition's, so an
            // image left unchanged for that instance ends here with no count.
            if (SegmentImagePath.AreEqual(typeEdit.ImagePath, effectiveImagePath))
                return false;

            // Counts the image edit targets in the seeds' length group; a count of zero also
            // returns false.
            imageGroupCount = SegmentImageEditTargets.Resolve(
                    definition,
                    typeInstances,
                    LengthEditScope.LengthGroup,
                    seeds)
                .Count;
            return imageGroupCount > 0;
        }

        /// <summary>
        /// Saves the type edit panel into the model: the unique-length targets are taken from the
        /// selected catalog row, the user confirms a unique-to-shared collapse and an edit that
        /// reaches several elements, then the type is updated and its instances drawn again
        /// (EditSegmentCommand.UpdateTypeCore), and the catalog and schedule groups are read again.
        /// A cancelled confirmation keeps the panel open and writes nothing.
        /// </summary>
        public static void SaveTypeEdit(
            Document document,
            UIDocument uiDocument,
            SegmentsHubViewModel hub,
            ILogger logger,
            ILocalizationService localization,
            HubRevitServices hubServices)
        {
            var strings = localization.Current;
            var catalogSection = hub.CatalogSection;
            if (!catalogSection.IsEditingType)
                return;

            var typeEdit = catalogSection.TypeEdit;
            try
            {
                var definition = hubServices.DefinitionRepositoryFactory(document).FindById(typeEdit.DefinitionId);
                if (definition is null)
                {
                    PluginMessageBox.Show(
                        hub.OwnerWindow,
                        strings.StatusTypeNotFoundInCatalog,
                        "Lormetra.Segments",
                        MessageBoxButton.OK,
                        MessageBoxImage.None,
                        strings);
                    return;
                }

                // Runs before any confirmation, so the unique-length targets match the catalog row
                // selected at save time.
                SyncTypeEditTargetsFromSelectedCatalogRow(document, uiDocument, hub, typeEdit, definition, logger);

                // Stays false when no collapse dialog is needed, and is passed into the edit
                // request below.
                var uniqueToSharedConfirmed = false;
                // Returning here writes nothing and leaves the panel open.
                if (typeEdit.RequiresUniqueToSharedConfirmation(definition)
                    && !HubCatalogTypeEditSupport.TryConfirmUniqueToSharedCollapse(
                        hub.OwnerWindow,
                        document,
                        definition,
                        typeEdit.GetTargetLengthInheritanceMode(),
                        localization,
                        out uniqueToSharedConfirmed))
                    return;

                // All instances of this type, read once and used here only for the image group
                // count.
                var typeInstances = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document).GetAll()
                    .Where(instance => instance.DefinitionId == definition.Id)
                    .ToList();
                // When a unique image change is found, the prompt names the length group and its
                // count; otherwise it uses every instance of the type. Either prompt is skipped
                // when its count is one or less.
                var confirmed = TryResolveUniqueImageGroupAffectedCount(typeEdit, definition, typeInstances, out var imageGroupCount)
                    ? HubCatalogTypeEditSupport.TryConfirmTypeEditAffectsElements(
                        hub.OwnerWindow, document, definition, localization, TypeEditNotificationKind.LengthGroup, imageGroupCount)
                    : HubCatalogTypeEditSupport.TryConfirmTypeEditAffectsElements(
                        hub.OwnerWindow, document, definition, localization);
                if (!confirmed)
                    return;

                // The model is changed only from here on, after both confirmations have passed.
                var request = EditSegmentCommand.BuildEditRequest(typeEdit, uniqueToSharedConfirmed);
                EditSegmentCommand.UpdateTypeCore(document, request, definition.Mark, logger);

                // The panel is closed first; then the placement options and the catalog are read
                // again, with expanded groups restored and this definition reselected.
                HubCatalogTypeEditSupport.RunOnUi(hub, hub.EndTypeEdit);
                CreateSegmentCommand.LoadPlacementOptions(document, catalogSection.Placement, preserveSelection: true);
                var refreshed = HubDocumentSync.RefreshCatalog(
                    document,
                    hub,
                    uiDocument,
                    localization,
                    hubServices,
                    restoreExpandedGroups: true,
                    new CatalogSelectionTarget(definition.Id),
                    null,
                    null,
                    hub.OwnerWindow);
                HubDocumentSync.RefreshScheduleGroups(
                    document, hub, localization, hub.OwnerWindow, hubServices, refreshed.ScheduleGroups);
                // Uses the mark from the request built from the panel, not the mark the definition
                // had before the save.
                hub.SetStatus(strings.StatusTypeSaved(request.Mark));
            }
            catch (Exception ex)
            {
                // The panel stays open only when the exception is thrown before EndTypeEdit runs.
                logger.Error(ex, "Edit Segment: save type failed.");
                PluginMessageBox.Show(
                    hub.OwnerWindow,
                    strings.FailedEditSegmentType(ex.Message),
                    "Lormetra.Segments",
                    MessageBoxButton.OK,
                    MessageBoxImage.None,
                    strings);
            }
        }

        /// <summary>
        /// Applies a length inheritance mode change from the open type edit panel to the model at
        /// once. If the chosen mode equals the stored one, only the panel is marked as persisted.
        /// Otherwise a unique-to-shared switch may need confirmation, the type is written through
        /// EditSegmentCommand.UpdateType, and the catalog is read again with no selection target.
        /// </summary>
        public static void ApplyLengthModeInEdit(
            Document document,
            UIDocument uiDocument,
            SegmentsHubViewModel hub,
            ILogger logger,
            ILocalizationService localization,
            HubRevitServices hubServices)
        {
            var strings = localization.Current;
            var catalogSection = hub.CatalogSection;
            if (!catalogSection.IsEditingType)
                return;

            var typeEdit = catalogSection.TypeEdit;
            try
            {
                var repository = hubServices.DefinitionRepositoryFactory(document);
                var definition = repository.FindById(typeEdit.DefinitionId);
                if (definition is null)
                {
                    PluginMessageBox.Show(
                        hub.OwnerWindow,
                        strings.StatusTypeNotFoundInCatalog,
                        "Lormetra.Segments",
                        MessageBoxButton.OK,
                        MessageBoxImage.None,
                        strings);
                    HubCatalogTypeEditSupport.RevertLengthModeOnUi(hub, typeEdit);
                    return;
                }

                var targetMode = typeEdit.GetTargetLengthInheritanceMode();
                // No model write is needed, but the panel still commits the mode so that its
                // length context is synced.
                if (targetMode == definition.LengthInheritanceMode)
                {
                    HubCatalogTypeEditSupport.RunOnUi(hub, () =>
                    {
                        typeEdit.CommitPersistedLengthMode(targetMode);
                        catalogSection.SyncTypeEditLengthContextAfterModeApplied();
                    });
                    return;
                }

                // Set to true only when the user confirms the collapse dialog, and passed to the
                // toggle request.
                var keepSharedLength = false;
                if (typeEdit.RequiresUniqueToSharedConfirmation(definition)
                    && !HubCatalogTypeEditSupport.TryConfirmUniqueToSharedCollapse(
                        hub.OwnerWindow,
                        document,
                        definition,
                        targetMode,
                        localization,
                        out keepSharedLength))
                {
                    // Cancelling returns the toggle to the stored mode, so the panel matches the
                    // model again.
                    HubCatalogTypeEditSupport.RevertLengthModeOnUi(hub, typeEdit);
                    return;
                }

                var updatedType = SegmentDefinitionEditRequest.ForLengthModeToggle(
                    definition,
                    targetMode,
                    keepSharedLength);

                EditSegmentCommand.UpdateType(document, updatedType, definition.Mark, logger);

                var refreshed = HubDocumentSync.RefreshCatalog(
                    document,
                    hub,
                    uiDocument,
                    localization,
                    hubServices,
                    restoreExpandedGroups: true,
                    null,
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

                // The panel's stored mode is updated only after the write and both refreshes
                // succeed; an earlier exception reaches the catch, which reverts the toggle
                // instead.
                HubCatalogTypeEditSupport.RunOnUi(hub, () =>
                {
                    typeEdit.CommitPersistedLengthMode(targetMode);
                    catalogSection.SyncTypeEditLengthContextAfterModeApplied();
                });

                // The status still shows the type as being edited, because this path does not
                // close the panel.
                hub.SetStatus(strings.StatusEditingType(definition.Mark));
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Edit Segment: apply length mode failed.");
                PluginMessageBox.Show(
                    hub.OwnerWindow,
                    strings.FailedEditSegmentType(ex.Message),
                    "Lormetra.Segments",
                    MessageBoxButton.OK,
                    MessageBoxImage.None,
                    strings);
                HubCatalogTypeEditSupport.RevertLengthModeOnUi(hub, typeEdit);
            }
        }
    }
}
