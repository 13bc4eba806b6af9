/*
 * Applies the display mode chosen in the hub to the selected Revit views inside one transaction.
 * It then records that mode for those views, refreshes the hub's display targets and reports the
 * outcome in the hub status. Any exception is logged, shown to the user in a message box and
 * marked in the status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.FaceCorners;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Models;
using Lormetra.Segments.Storage;
using Lormetra.Segments.UI.Dialogs;
using App.Updates;
using Autodesk.Revit.DB;
using Lormetra.Segments.Localization;
using Serilog;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

internal static class HubDisplayActions
{
    public static void ApplyDisplay(
        Document document,
        UI.ViewModels.Hub.SegmentsHubViewModel hub,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        IPluginStrings strings = localization.Current;
        try
        {
            // With no mode selected, Check is used.
            SegmentViewDisplayMode mode = hub.DisplaySection.SelectedDisplayMode?.Mode ?? SegmentViewDisplayMode.Check;
            List<ElementId> ids = hub.GetSelectedDisplayTargetIds().Select(id => new ElementId(id)).ToList();
            if (ids.Count == 0)
            {
                hub.SetStatus(strings.StatusNoViewsSelected);
                return;
            }

            // Selected ids that resolve to no views stop here without opening a transaction.
            IReadOnlyList<View> views = ViewDisplay.FindViews(document, ids);
            if (views.Count == 0)
            {
                hub.SetStatus(strings.StatusNoViewsToApply);
                return;
            }

            ViewDisplay display = hubServices.ViewDisplayServiceFactory(document);
            using (Transaction tx = new Transaction(document, "Lormetra: Segment Display Mode"))
            {
                // Revit needs a started transaction to change the document; if ApplyDisplayMode
                // throws, Commit is skipped and the catch below handles it.
                tx.Start();
                display.ApplyDisplayMode(views, mode);
                tx.Commit();
            }
            // Runs only after a successful commit, so stored settings match what was applied.
            hubServices.DisplaySettings.Set(document, views, mode);

            HubDocumentSync.RefreshDisplayTargets(document, hub, localization, hubServices);
            hub.SetStatus(strings.StatusDisplayModeApplied(strings.GetDisplayModeLabel(mode), views.Count));
            logger.Information("Segment display: mode {Mode} applied to {Count} view(s).", mode, views.Count);
        }
        catch (Exception ex)
        {
            // Catches failures from every step above, including lookup, commit and refresh.
            logger.Error(ex, "Segment display: apply failed.");
            PluginMessageBox.Show(
                hub.OwnerWindow,
                strings.FailedApplyDisplayMode(ex.Message),
                "Lormetra.Segments",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.None,
                strings);
            hub.SetStatus(strings.StatusDisplayApplyError);
        }
    }
}
