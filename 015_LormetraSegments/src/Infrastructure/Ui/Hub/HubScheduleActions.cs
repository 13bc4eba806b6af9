/*
 * Handles the hub's three schedule actions. Opening looks up the selected group's schedule in the
 * document again and activates it; when the schedule is gone, the status says so and the group
 * rows are rebuilt. Both create actions go through Create, which passes either the one selected
 * group name or null to the batch creator and reports how many schedules were made. It shows a
 * message box on failure and rebuilds the group rows from the document in either case, so the
 * created and not-created states match the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.Dialogs;
using Lormetra.Segments.UI.ViewModels.Hub;
using Serilog;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>Schedule page actions: open the selected group's schedule, create it, or create every missing one.</summary>
internal static class HubScheduleActions
{
    public static void OpenSchedule(
        Window hubWindow,
        UIDocument uiDocument,
        Document document,
        SegmentsHubViewModel hub,
        HubSession session,
        ILogger logger,
        ILocalizationService localization)
    {
        var strings = localization.Current;
        // Without a selected row nothing is looked up; only the status changes.
        if (hub.ScheduleSection.SelectedScheduleGroup is not { } group)
        {
            hub.SetStatus(strings.StatusSelectScheduleGroup);
            return;
        }

        // The group's schedule may have been deleted since the rows were read.
        var schedule = CreateScheduleCommand.FindExisting(document, group.GroupName);
        if (schedule is null)
        {
            hub.SetStatus(strings.StatusScheduleNotCreated(group.GroupName));
            // Rebuilding the rows from the document turns the stale row back into a not-created
            // one.
            RefreshGroups(document, hub, localization, hubWindow, session);
            return;
        }

        // Setting ActiveView switches the Revit window to the found schedule view.
        uiDocument.ActiveView = schedule;
        hub.SetStatus(strings.StatusScheduleOpened(schedule.Name));
    }

    public static void CreateSchedule(
        Window hubWindow,
        UIDocument uiDocument,
        Document document,
        SegmentsHubViewModel hub,
        HubSession session,
        ILogger logger,
        ILocalizationService localization)
    {
        if (hub.ScheduleSection.SelectedScheduleGroup is not { } group)
        {
            hub.SetStatus(localization.Current.StatusSelectScheduleGroup);
            return;
        }

        // A one-element list limits the batch to the selected group.
        Create(hubWindow, document, hub, session, logger, localization, [group.GroupName]);
    }

    /// <summary>
    /// Null groups let the batch creator handle every group; the status then tells whether any
    /// schedule was missing.
    /// </summary>
    public static void CreateAllSchedules(
        Window hubWindow,
        UIDocument uiDocument,
        Document document,
        SegmentsHubViewModel hub,
        HubSession session,
        ILogger logger,
        ILocalizationService localization) =>
        Create(hubWindow, document, hub, session, logger, localization, null);

    private static void Create(
        Window hubWindow,
        Document document,
        SegmentsHubViewModel hub,
        HubSession session,
        ILogger logger,
        ILocalizationService localization,
        IReadOnlyList<string>? groups)
    {
        var strings = localization.Current;
        try
        {
            var result = ScheduleBatchCreator.CreateSchedules(document, groups, logger);
            // When every requested schedule already existed, Created is empty and the status says
            // all exist; when, for example, two were made, the count shown is 2.
            hub.SetStatus(result.Created.Count == 0
                ? strings.StatusAllSchedulesExist
                : strings.StatusSchedulesCreated(result.Created.Count));
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Segment schedules: create failed.");
            // The message box carries the exception message. Nothing is rethrown, so the refresh
            // below still runs.
            PluginMessageBox.Show(hub.OwnerWindow, strings.FailedCreateSchedules(ex.Message), "Lormetra.Segments",
                MessageBoxButton.OK, MessageBoxImage.None, strings);
        }

        // This runs after success and failure alike, so the rows show whatever the document now
        // holds.
        RefreshGroups(document, hub, localization, hubWindow, session);
    }

    /// <summary>
    /// Null groups make RefreshScheduleGroups discover the groups from the document rather than
    /// reuse rows already read.
    /// </summary>
    private static void RefreshGroups(
        Document document, SegmentsHubViewModel hub, ILocalizationService localization, Window hubWindow, HubSession session) =>
        HubDocumentSync.RefreshScheduleGroups(document, hub, localization, hubWindow, session.Services, null);
}
