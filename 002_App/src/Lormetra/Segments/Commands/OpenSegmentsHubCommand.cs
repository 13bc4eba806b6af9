/*
 * Revit external command that opens the segments hub window. A Shift+click only shows the license
 * window. Otherwise an unlicensed user gets the license window, and the command continues only if
 * licensing succeeds there. With an active document, an already running hub session is brought
 * forward if it can be. If not, the document is prepared, the view model is wired to Revit, the
 * catalog and schedule groups are filled, and a modeless hub is shown. Any exception during setup
 * is logged and reported in a message box.
 */
using System;
using App.FaceCorners;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Models;
using Lormetra.Segments.Storage;
using Lormetra.Segments.UI.Dialogs;
using App.Updates;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Licensing;
using Lormetra.Licensing.UI;
using Lormetra.Segments.Infrastructure.Ui;
using Lormetra.Segments.Infrastructure.Ui.Hub;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.Hub;
using Lormetra.Segments.UI.ViewModels.Hub;
using Lormetra.Segments.UI.Views;
using Nice3point.Revit.Toolkit.External;
using Serilog;

namespace Lormetra.Segments.Commands;

/// <summary>
/// Manual mode means Revit opens no transaction around Execute, so any model change made by the
/// services below must open its own.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class OpenSegmentsHubCommand : ExternalCommand
{
    /// <summary>Refreshes the section the hub was restored to.</summary>
    private static void RefreshRestoredSection(SegmentsHubViewModel hub)
    {
        // Only the Schedule and Display sections get a refresh; any other restored section falls
        // through untouched, and a null delegate is skipped by the null-conditional call.
        switch (hub.SelectedSection)
        {
            case HubSection.Schedule:
                hub.OnRefreshScheduleGroups?.Invoke();
                break;
            case HubSection.Display:
                hub.OnRefreshDisplayTargets?.Invoke();
                break;
        }
    }

    public override void Execute()
    {
        var licensing = Host.GetService<LicenseManager>();
        var localization = Host.GetService<ILocalizationService>();

        // Shift+click: shows the license window, which also lets the user switch the language.
        if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift))
        {
            // Owning the dialog by Revit's main window keeps it in front of Revit while it is
            // modal.
            var licenseWindow = new LicenseWindow(licensing, localization.Language == PluginLanguage.Russian);
            new System.Windows.Interop.WindowInteropHelper(licenseWindow).Owner = Application.MainWindowHandle;
            licenseWindow.LanguageChanged += (_, isRu) =>
            {
                var lang = isRu ? PluginLanguage.Russian : PluginLanguage.English;
                if (localization.Language != lang)
                    localization.SetLanguage(lang, true);
            };
            licenseWindow.ShowDialog();
            return;
        }

        // The license state is checked again after the window closes, so activating inside the
        // dialog lets this same click go on to open the hub.
        if (!licensing.State.IsLicensed)
        {
            var licenseWindow = new LicenseWindow(licensing, localization.Language == PluginLanguage.Russian);
            new System.Windows.Interop.WindowInteropHelper(licenseWindow).Owner = Application.MainWindowHandle;
            licenseWindow.LanguageChanged += (_, isRu) =>
            {
                var lang = isRu ? PluginLanguage.Russian : PluginLanguage.English;
                if (localization.Language != lang)
                    localization.SetLanguage(lang, true);
            };
            licenseWindow.ShowDialog();
            if (!licensing.State.IsLicensed)
                return;
        }

        var log = Host.GetService<ILogger>();
        var uiDoc = Application.ActiveUIDocument;
        // Everything below reads uiDoc.Document, so without an open document the command only logs
        // and stops.
        if (uiDoc == null)
        {
            log.Warning("Lormetra.Segments hub: no active document.");
            return;
        }

        try
        {
            // The handler is initialized before the single-instance check, so this also runs when
            // an existing session is just activated.
            var actionHandler = Host.GetService<SegmentsHubActionHandler>();
            actionHandler.Initialize();
            var revitServices = Host.GetService<HubRevitServices>();
            var registry = Host.GetService<HubSessionRegistry>();

            // Single-instance hub: a running session for the active document is raised
            // instead of opening a second window.
            if (registry.TryGetPrimary() is { } running && running.TryActivate(uiDoc))
                return;

            var document = uiDoc.Document;

            var unitSystemApplier = Host.GetService<IUnitService>();
            // Units, storage, schema and index are all prepared before any hub refresh reads
            // segment data from the document.
            UnitSystemDetector.ApplyUnitSystem(document, unitSystemApplier);
            Host.GetService<SegmentStoreInitializer>().Initialize(document, log);
            Host.GetService<SegmentSchemaUpdater>().Update(document, log);
            Host.GetService<SegmentIndexBuilder>().Build(document, log);

            var hub = Host.GetService<SegmentsHubView>();
            var hubViewModel = hub.ViewModel;
            // The bridge is wired before RefreshRestoredSection, because that method calls the
            // view model's refresh delegates.
            var bridge = new SegmentsHubRevitBridge(actionHandler, document, uiDoc, localization, revitServices);
            bridge.Wire(hubViewModel);
            RefreshRestoredSection(hubViewModel);

            CreateSegmentCommand.LoadPlacementOptions(document, hubViewModel.CatalogSection.Placement, false);
            var catalog = HubDocumentSync.RefreshCatalog(
                document, hubViewModel, uiDoc, localization, revitServices, false, null, null, null, hub);
            // Schedule groups are built from the catalog read just above, so that refresh must come
            // first.
            HubDocumentSync.RefreshScheduleGroups(
                document, hubViewModel, localization, hub, revitServices, catalog.ScheduleGroups);

            // The owner is set before Show so the modeless hub stays above Revit; Show returns at
            // once and Execute ends while the window stays open.
            new System.Windows.Interop.WindowInteropHelper(hub).Owner = Application.MainWindowHandle;
            var session = new HubSession(hub, bridge, revitServices, localization, registry, actionHandler);
            hub.Show();
            // The session is created before Show and synced with the active document right after
            // it appears.
            session.TrySync(uiDoc);
        }
        catch (Exception ex)
        {
            // The exception goes to the log in full, while the user sees only its message in the
            // current language.
            log.Error(ex, "Lormetra.Segments hub: failed.");
            var strings = Host.GetService<ILocalizationService>().Current;
            PluginMessageBox.Show(
                null,
                strings.FailedOpenHub(ex.Message),
                "Lormetra.Segments",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.None,
                strings);
        }
    }
}
