/*
 * Shared helpers for the hub's type edit actions: two OK/Cancel prompts and two ways to run
 * view-model updates. Each prompt skips its dialog and returns true when nothing needs confirming,
 * so callers treat false as a cancel. Instance counts and values come from the segment repository
 * for the given document, filtered by the definition's id.
 */
using System;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.ViewModels;
using Lormetra.Segments.UI.ViewModels.Hub;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using Lormetra.Segments.UI.Dialogs;

namespace Lormetra.Segments.Infrastructure.Ui.Hub
{
    internal static class HubCatalogTypeEditSupport
    {
        /// <summary>
        /// Returns false only when the user cancels the dialog. It returns true with confirmed
        /// false when no dialog is needed, that is, when the switch is not unique-to-shared or the
        /// instances all share one length, colour and image.
        /// </summary>
        public static bool TryConfirmUniqueToSharedCollapse(
            Window ownerWindow,
            Document document,
            SegmentDefinition definition,
            LengthInheritanceMode targetMode,
            ILocalizationService localization,
            out bool confirmed)
        {
            confirmed = false;
            // Example: a Unique to Shared switch goes on to the check below; Shared to Unique or
            // Unique to Unique returns at once.
            if (definition.LengthInheritanceMode != LengthInheritanceMode.Unique
                || targetMode != LengthInheritanceMode.Shared)
                return true;

            var repository = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document);
            var typeInstances = repository.GetAll()
                .Where(instance => instance.DefinitionId == definition.Id)
                .ToList();

            // When the instances already agree, collapsing them loses nothing, so no dialog is
            // shown.
            if (!SegmentInstanceModeTransition.HasDistinctInstanceValues(
                    typeInstances,
                    definition))
                return true;

            var strings = localization.Current;
            var result = PluginMessageBox.Show(
                ownerWindow,
                strings.ConfirmUniqueToSharedLength,
                strings.DialogTypeEdit,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Warning,
                strings);
            // Any result other than OK returns false, with confirmed still false.
            if (result != MessageBoxResult.OK)
                return false;

            confirmed = true;
            return true;
        }

        public static bool TryConfirmTypeEditAffectsElements(
            Window ownerWindow,
            Document document,
            SegmentDefinition definition,
            ILocalizationService localization,
            TypeEditNotificationKind kind = TypeEditNotificationKind.AllInstances,
            int? affectedCount = null)
        {
            var instanceRepository = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document);
            var instanceCount = instanceRepository.GetAll().Count(
                instance => instance.DefinitionId == definition.Id);

            // A supplied count takes the place of the one derived from kind and instance count.
            // Example: a length group count of 3 shows the dialog even when the type has 10
            // instances, and a count of 1 or 0 skips it.
            var count = affectedCount
                ?? TypeEditNotificationScope.ResolveAffectedCount(kind, instanceCount, null);
            if (count <= 1)
                return true;

            var strings = localization.Current;
            var result = PluginMessageBox.Show(
                ownerWindow,
                strings.ConfirmTypeEditAffectsElements(definition.Mark, kind, count),
                strings.DialogTypeEdit,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question,
                strings);
            // Any result other than OK counts as a cancel.
            return result == MessageBoxResult.OK;
        }

        /// <summary>
        /// Returns the panel's length mode to the stored one, on the path chosen by RunOnUi.
        /// </summary>
        public static void RevertLengthModeOnUi(
            SegmentsHubViewModel hub,
            SegmentTypeEditViewModel typeEdit)
        {
            RunOnUi(hub, () => typeEdit.RevertLengthModeToPersisted());
        }

        /// <summary>
        /// Without an owner window the action runs at once on the calling thread; otherwise it goes
        /// through HubUiSync.Run with that window.
        /// </summary>
        public static void RunOnUi(SegmentsHubViewModel hub, Action action)
        {
            if (hub.OwnerWindow is null)
            {
                action();
                return;
            }

            HubUiSync.Run(hub.OwnerWindow, action);
        }
    }
}
