/*
 * Exports segment schedules from the hub's schedule page to an .xlsx workbook. The two public
 * entry points pick either the selected group's existing schedule or every group's existing
 * schedule. When nothing is found, they set a status and return early; otherwise they pass the
 * list to the shared Export step. Export calls WriteWorkbook, which resolves the document's
 * context from the host's services and builds the workbook with SegmentsXlsx from its profile and
 * segment stores. It then sets a status text built from the schedule count, and any exception is
 * logged and shown in a message box instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Localization;
using Lormetra.Segments.Mcp;
using Lormetra.Segments.UI.Dialogs;
using Lormetra.Segments.UI.ViewModels.Hub;
using Serilog;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>Schedule page exports: the selected group's schedule, or every existing one, to the .xlsx the user chose.</summary>
internal static class HubScheduleExportActions
{
    public static void ExportSelectedSchedule(
        Window hubWindow,
        Document document,
        SegmentsHubViewModel hub,
        string filePath,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        var strings = localization.Current;
        // With no group selected, or when FindExisting finds no schedule for the group, schedule
        // is null and the export stops with the "no schedules" status.
        var schedule = hub.ScheduleSection.SelectedScheduleGroup is { } group
            ? CreateScheduleCommand.FindExisting(document, group.GroupName)
            : null;
        if (schedule is null)
        {
            hub.SetStatus(strings.StatusNoSchedulesToExport);
            return;
        }

        // The single schedule goes in as a one-item list whose GroupName field holds the
        // schedule's own name, which SegmentsXlsx uses for the sheet name; this status text
        // ignores the count.
        Export(hub, document, [(schedule.Name, schedule)], filePath, logger, strings,
            count => strings.StatusScheduleExported(Path.GetFileName(filePath)));
    }

    public static void ExportAllSchedules(
        Window hubWindow,
        Document document,
        SegmentsHubViewModel hub,
        string filePath,
        ILogger logger,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        var strings = localization.Current;
        var schedules = FindAllSchedules(document);
        // FindAllSchedules drops groups whose schedule does not exist, so zero here means no group
        // has one yet.
        if (schedules.Count == 0)
        {
            hub.SetStatus(strings.StatusNoSchedulesToExport);
            return;
        }

        Export(hub, document, schedules, filePath, logger, strings,
            count => strings.StatusAllSchedulesExported(count, Path.GetFileName(filePath)));
    }

    /// <summary>The existing schedule of every segment schedule group, in group name order.</summary>
    internal static IReadOnlyList<(string GroupName, ViewSchedule Schedule)> FindAllSchedules(Document document) =>
        CreateScheduleCommand.DiscoverGroups(document)
            .OrderBy(g => g.GroupName, StringComparer.OrdinalIgnoreCase)
            .Select(g => CreateScheduleCommand.FindExisting(document, g.GroupName))
            .Where(s => s is not null)
            .Select(s => (s.Name, s))
            .ToList();

    /// <summary>Writes the schedules' workbook to the path (replacing a file the user chose to overwrite).</summary>
    internal static void WriteWorkbook(
        Document document, IReadOnlyList<(string GroupName, ViewSchedule Schedule)> schedules, string filePath, ILogger logger)
    {
        // The context is resolved on every call, from the factory the host registers, for the
        // document being exported.
        var context = Host.GetService<Func<Document, DocumentContext>>().Invoke(document);
        using var workbook = SegmentsXlsx.Build(document, schedules, context.GetProfileStore(), logger, context.GetSegmentStore());
        // The workbook is disposed by the using declaration only after SaveAs has written it.
        workbook.SaveAs(filePath);
    }

    private static void Export(
        SegmentsHubViewModel hub,
        Document document,
        IReadOnlyList<(string GroupName, ViewSchedule Schedule)> schedules,
        string filePath,
        ILogger logger,
        IPluginStrings strings,
        Func<int, string> status)
    {
        // Errors from both building and saving are caught here, so neither entry point throws; the
        // success status is set only after the file is written.
        try
        {
            WriteWorkbook(document, schedules, filePath, logger);
            hub.SetStatus(status(schedules.Count));
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Segment schedules: export failed.");
            // The user sees the exception's message inside the localized failure text, and the
            // full exception goes to the log.
            PluginMessageBox.Show(hub.OwnerWindow, strings.FailedExportSchedule(ex.Message), "Lormetra.Segments",
                MessageBoxButton.OK, MessageBoxImage.None, strings);
        }
    }
}
