using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using App.FaceCorners;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;
using Lormetra.Segments.Storage;
using Lormetra.Segments.UI.ViewModels;
using Lormetra.Segments.UI.ViewModels.Hub;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>Reads the document again into the hub's catalog, schedule groups and display targets.</summary>
internal static class HubDocumentSync
{
    /// <summary>
    /// Reloads the type catalog from the document (or from <paramref name="snapshot"/> when the caller
    /// already read it) and returns what was read, so the schedule groups can be rebuilt from it.
    /// The selection goes to <paramref name="preserveSelection"/> when given, else back to the row
    /// selected before when <paramref name="restoreExpandedGroups"/> is set.
    /// </summary>
    public static CatalogSnapshot RefreshCatalog(
        Document document,
        SegmentsHubViewModel hub,
        UIDocument uiDocument,
        ILocalizationService localization,
        HubRevitServices hubServices,
        bool restoreExpandedGroups,
        CatalogSelectionTarget? preserveSelection,
        CatalogSnapshot? snapshot,
        string? status,
        Window hubWindow)
    {
        snapshot ??= hubServices.CatalogReadServiceFactory(document).Build();
        hub.CatalogSection.Catalog.Load(snapshot.Entries, snapshot.Data, restoreExpandedGroups, preserveSelection);
        if (status is not null)
            hub.SetStatus(status);
        return snapshot;
    }

    /// <summary>Rebuilds the schedule group rows, from <paramref name="scheduleGroups"/> or from the document.</summary>
    public static void RefreshScheduleGroups(
        Document document,
        SegmentsHubViewModel hub,
        ILocalizationService localization,
        Window hubWindow,
        HubRevitServices hubServices,
        IReadOnlyList<SegmentScheduleGroupInfo>? scheduleGroups)
    {
        var strings = localization.Current;
        hub.LoadScheduleGroups(BuildScheduleRows(scheduleGroups ?? CreateScheduleCommand.DiscoverGroups(document), strings));
    }

    internal static IEnumerable<ScheduleGroupRowViewModel> BuildScheduleRows(
        IReadOnlyList<SegmentScheduleGroupInfo> groups, IPluginStrings strings) =>
        groups.Select(g => new ScheduleGroupRowViewModel(
            g.GroupName, g.TypeCount, g.IncludedPlateCount, g.ViewExists, g.ViewScheduleName,
            g.ViewExists ? strings.ScheduleStatusCreated : strings.ScheduleStatusNotCreated));

    /// <summary>Lists the views and sheets a display mode can be applied to, with the mode last applied to each.</summary>
    public static void RefreshDisplayTargets(
        Document document,
        SegmentsHubViewModel hub,
        ILocalizationService localization,
        HubRevitServices hubServices)
    {
        hub.LoadDisplayTargets(BuildDisplayTargets(document, localization.Current, hubServices.DisplaySettings));
    }

    internal static IEnumerable<DisplayTargetItemViewModel> BuildDisplayTargets(
        Document document, IPluginStrings strings, App.Updates.ViewStateStorage displaySettings) =>
        new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>()
            .Where(v => !v.IsTemplate && CategoryOf(v.ViewType) is not null)
            .OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
            .Select(v => new DisplayTargetItemViewModel(
                v.Id.Value,
                v.Name,
                v.ViewType == ViewType.DrawingSheet,
                displaySettings.Find(document, v.Id) is { } mode ? strings.GetDisplayModeLabel(mode) : strings.DisplayModeNone,
                v.ViewType == ViewType.DrawingSheet ? strings.KindSheet : strings.KindView,
                CategoryOf(v.ViewType)!.Value));

    private static DisplayTargetCategory? CategoryOf(ViewType viewType) => viewType switch
    {
        ViewType.ThreeD => DisplayTargetCategory.ThreeD,
        ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.EngineeringPlan or ViewType.AreaPlan => DisplayTargetCategory.Plans,
        ViewType.Section or ViewType.Detail => DisplayTargetCategory.Sections,
        ViewType.Elevation => DisplayTargetCategory.Elevations,
        ViewType.DrawingSheet => DisplayTargetCategory.Sheets,
        _ => null,
    };

    /// <summary>The plate element of the segment, as the catalog keys its rows; null when it has none.</summary>
    public static PlateId? FindPlateElementId(Document document, Guid segmentId, PlateIndex plateIndex) =>
        plateIndex.TryGetElementId(segmentId, out var elementId) && elementId.Value > 0
            ? new PlateId(elementId.Value)
            : null;
}
