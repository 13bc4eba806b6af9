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
using App.Segments;
using App.Updates;
using Contracts;
using Model;

namespace Lormetra.Segments.Infrastructure.Ui.Hub
{
    /// <summary>
    /// Type edit actions for the hub catalog: switching a type between shared and unique lengths,
    /// and resolving the unique-length edit target.
    /// </summary>
    internal static class HubCatalogTypeEditActions
    {
        /// <summary>
        /// Returns null, leaving the type edit untouched, unless unique length is enabled and a
        /// target resolves from the selected catalog row. The logged baseline is the measured
        /// length in Revit units.
        /// </summary>
        private static LengthEditTarget? SyncTypeEditTargetsFromSelectedCatalogRow(
            Document document,
            UIDocument uiDocument,
            SegmentsHubViewModel hub,
            SegmentTypeEditViewModel typeEdit,
            SegmentProfile definition,
            ILogger logger)
        {
            if (!typeEdit.IsUniqueLengthEnabled)
                return null;

            var segmentLinkService = Host.GetService<ElementLinker>();
            var geometryReader = Host.GetService<Func<Document, IItemRepository>>().Invoke(document);
            var catalogRow = hub.CatalogSection.Catalog.SelectedRow;
            var target = CatalogLengthEditTargetResolver.Resolve(
                document,
                uiDocument,
                definition,
                typeEdit.GetTargetLengthInheritanceMode(),
                catalogRow,
                segmentLinkService,
                geometryReader,
                logger);

            if (target is null)
                return null;

            typeEdit.SyncUniqueLengthEditTargets(
                target.MeasuredLengthMillimeters,
                target.PlateId?.Value,
                target.AngleCutBaselineRatio,
                target.TargetSegmentIds,
                forcePositiveLengthEdit: false,
                measuredLengthRevit: target.MeasuredLengthRevit);
            logger.Information(
                "Length edit target for '{Mark}': plate={PlateId}, segments=[{Segments}], baseline={Baseline:F6}",
                definition.Mark(),
                target.PlateId?.Value,
                string.Join(", ", target.TargetSegmentIds),
                target.MeasuredLengthRevit);
            return target;
        }

        /// <summary>
        /// Yields true with a positive count only in this case: unique length, no shared-field
        /// change, a grouped scope, at least one seed, and an image path that differs from the
        /// anchor's effective one. In every other case the count is zero.
        /// </summary>
        private static bool TryResolveUniqueImageGroupAffectedCount(
            SegmentTypeEditViewModel typeEdit,
            SegmentProfile definition,
            IReadOnlyList<Segment2> typeInstances,
            out int imageGroupCount)
        {
            imageGroupCount = 0;
            if (!typeEdit.IsUniqueLengthEnabled)
                return false;

            if (typeEdit.HasSharedTypeFieldChanges(definition))
                return false;

            if (!InstanceScopeChooser.IsGroupedScope(typeEdit.GetLengthEditScope()))
                return false;

            var seeds = typeEdit.GetTargetSegmentIdsForLengthEdit();
            if (seeds is null || seeds.Count == 0)
                return false;

            // If the first seed is not among the type's instances, the first instance serves as
            // the anchor.
            var anchor = typeInstances.FirstOrDefault(i => i.Id() == seeds[0])
                ?? typeInstances.FirstOrDefault();
            if (anchor is null)
                return false;

            var effectiveImagePath = NameResolver.ResolveSegmentName(anchor, definition);
            if (FilePathValidator.PathsEqual(typeEdit.ImagePath, effectiveImagePath))
                return false;

            imageGroupCount = SharedGroupHelper.BuildImageGroups(
                    definition,
                    typeInstances,
                    SegmentScope.LengthGroup,
                    seeds)
                .Count;
            return imageGroupCount > 0;
        }

        /// <summary>
        /// Persists the length mode chosen in the type edit panel. Every exit that does not commit
        /// the mode reverts the UI toggle to the stored mode.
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
                var definition = repository.GetById(typeEdit.DefinitionId);
                if (definition is null)
                {
                    MessageDialog.Show(
                        hub.OwnerWindow,
                        strings.StatusTypeNotFoundInCatalog,
                        "Lormetra.Segments",
                        MessageBoxButton.OK,
                        MessageBoxImage.None,
                        strings);
                    HubCatalogTypeEditSupport.RevertLengthModeOnUi(hub, typeEdit);
                    return;
                }

                // When the mode is unchanged, only the UI state is committed and the model is not
                // written.
                var targetMode = typeEdit.GetTargetLengthInheritanceMode();
                if (targetMode == definition.Sharing())
                {
                    HubCatalogTypeEditSupport.RunOnUi(hub, () =>
                    {
                        typeEdit.CommitPersistedLengthMode(targetMode);
                        catalogSection.SyncTypeEditLengthContextAfterModeApplied();
                    });
                    return;
                }

                // True only when the unique-to-shared dialog was shown and accepted. Otherwise the
                // switch proceeds with keepSharedLength false.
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
                    HubCatalogTypeEditSupport.RevertLengthModeOnUi(hub, typeEdit);
                    return;
                }

                var updatedType = PlacementCommand.Create(
                    definition,
                    targetMode,
                    keepSharedLength);

                EditSegmentCommand.UpdateType(document, updatedType, definition.Mark(), logger);

                // Expanded groups are restored. No selection anchor is passed here.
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
                    refreshed.DefinitionsRead());

                // The UI commits the new mode only after the model update and both refreshes have
                // returned without throwing.
                Lormetra.Segments.Infrastructure.Ui.Hub.HubCatalogTypeEditSupport.RunOnUi(hub, () =>
                {
                    typeEdit.CommitPersistedLengthMode(targetMode);
                    catalogSection.SyncTypeEditLengthContextAfterModeApplied();
                });

                hub.SetStatus(strings.StatusEditingType(definition.Mark()));
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Edit Segment: apply length mode failed.");
                MessageDialog.Show(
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
