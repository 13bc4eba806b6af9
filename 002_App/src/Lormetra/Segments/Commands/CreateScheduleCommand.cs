/*
 * Finds, creates and describes the Revit schedule views that list segments, one view per schedule
 * group. Group names go through SegmentDefinition normalization before any lookup, and the view
 * name for a group is that normalized group itself. FindExisting first asks ViewScheduleFinder for
 * a schedule by its stored group, then tries the view name, then the older "prefix — group" title.
 * A name match counts only when the view's stored group is unreadable or agrees. DiscoverGroups
 * gathers groups from segment types and plate counts and reports, per group, its counts and
 * whether a schedule exists; column checks, column sync and row setup are handed to
 * ScheduleConfigurator.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using App.FaceCorners;
using App.Updates;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Nice3point.Revit.Toolkit.External;
using Serilog;

namespace Lormetra.Segments.Commands;

[Transaction(TransactionMode.Manual)]
public class CreateScheduleCommand : ExternalCommand
{
    /// <summary>
    /// All three constants hold the same text, and every comparison against them is ordinal, so a
    /// title that differs only in case does not match.
    /// </summary>
    public const string ScheduleName = "Lormetra Segments";
    public const string DefaultScheduleGroup = "Lormetra Segments";
    public const string ScheduleNamePrefix = "Lormetra Segments";

    /// <summary>
    /// Running the command directly only writes a log line; the schedule work lives in the static
    /// members below.
    /// </summary>
    public override void Execute()
    {
        var logger = Host.GetService<ILogger>();
        logger.Information("Segment Schedule: use the Lormetra.Segments hub.");
    }

    public static string NormalizeScheduleGroup(string scheduleGroup) =>
        SegmentDefinition.NormalizeScheduleGroup(scheduleGroup);

    public static string GetViewScheduleName(string scheduleGroup)
    {
        return NormalizeScheduleGroup(scheduleGroup);
    }

    /// <summary>
    /// Only if the group-based search returns null are view names tried, canonical before legacy.
    /// Returns null when all searches fail.
    /// </summary>
    public static ViewSchedule FindExisting(Document document, string scheduleGroup)
    {
        if (document is null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        var normalizedGroup = NormalizeScheduleGroup(scheduleGroup);
        // The schedule list is fetched once and reused by every search in this method.
        var schedules = ViewScheduleFinder.GetAllSchedules(document);
        var resolved = ViewScheduleFinder.FindScheduleByGroup(document, normalizedGroup, schedules);
        if (resolved is not null)
        {
            return resolved;
        }

        var canonicalViewName = GetViewScheduleName(normalizedGroup);
        var byCanonicalName = FindCompatibleByName(document, schedules, canonicalViewName, normalizedGroup);
        if (byCanonicalName is not null)
        {
            return byCanonicalName;
        }

        var legacyViewName = GetLegacyViewScheduleName(normalizedGroup);
        // For the default group both names are "Lormetra Segments", so the second name search would
        // repeat the first and is skipped.
        if (string.Equals(legacyViewName, canonicalViewName, StringComparison.Ordinal))
        {
            return null;
        }

        return FindCompatibleByName(document, schedules, legacyViewName, normalizedGroup);
    }

    /// <summary>
    /// Takes the first schedule with exactly this name. If its group can be read and differs from
    /// the wanted group, the match is rejected; if the group cannot be read, the name alone is
    /// enough. Example: a view named "Roof" whose stored group is "Walls" is not returned for group
    /// "Roof".
    /// </summary>
    private static ViewSchedule FindCompatibleByName(
        Document document,
        IReadOnlyList<ViewSchedule> schedules,
        string viewName,
        string normalizedGroup)
    {
        var candidate = schedules.FirstOrDefault(view => view.Name == viewName);
        if (candidate is null)
        {
            return null;
        }

        if (ViewScheduleFinder.TryGetScheduleGroup(document, candidate, out var candidateGroup)
            && !string.Equals(candidateGroup, normalizedGroup, StringComparison.Ordinal))
        {
            return null;
        }

        return candidate;
    }

    public static ViewSchedule FindExisting(Document document) => FindExisting(document, DefaultScheduleGroup);

    /// <summary>
    /// Maps a view title back to a group, and every path that returns gives true: the default title
    /// maps to the default group, the older prefixed title yields its suffix, and any other title
    /// is read as a group name.
    /// </summary>
    public static bool TryResolveScheduleGroup(string viewScheduleName, out string scheduleGroup)
    {
        if (string.Equals(viewScheduleName, ScheduleName, StringComparison.Ordinal))
        {
            scheduleGroup = DefaultScheduleGroup;
            return true;
        }

        // "Lormetra Segments — Roof" yields "Roof" after normalization.
        var legacyPrefix = ScheduleNamePrefix + " — ";
        if (viewScheduleName.StartsWith(legacyPrefix, StringComparison.Ordinal))
        {
            scheduleGroup = NormalizeScheduleGroup(viewScheduleName.Substring(legacyPrefix.Length));
            return true;
        }

        scheduleGroup = NormalizeScheduleGroup(viewScheduleName);
        return true;
    }

    public static bool NeedsScheduleColumnSync(Document document, ViewSchedule schedule, string scheduleGroup) =>
        ScheduleConfigurator.NeedsScheduleUpdate(document, schedule, scheduleGroup);

    public static bool NeedsScheduleColumnSync(Document document, ViewSchedule schedule) =>
        NeedsScheduleColumnSync(document, schedule, DefaultScheduleGroup);

    public static void SyncScheduleColumns(
        Document document,
        ViewSchedule schedule,
        string scheduleGroup,
        ILogger logger = null) =>
        ScheduleConfigurator.ApplySchedule(document, schedule, scheduleGroup, logger);

    public static void SyncScheduleColumns(Document document, ViewSchedule schedule, ILogger logger = null) =>
        SyncScheduleColumns(document, schedule, DefaultScheduleGroup, logger);

    public static void ApplyImageRowHeight(ViewSchedule schedule) =>
        ScheduleConfigurator.EnsureSchedule(schedule);

    /// <summary>
    /// Creates a Generic Model schedule named after the normalized group, then lets
    /// ScheduleConfigurator set up its definition for that group. No transaction is started here,
    /// and Revit requires one to be open for this change.
    /// </summary>
    public static ViewSchedule CreateSchedule(
        Document document,
        string scheduleGroup,
        ILogger logger = null)
    {
        var normalizedGroup = NormalizeScheduleGroup(scheduleGroup);
        var schedule = ViewSchedule.CreateSchedule(document, new ElementId(BuiltInCategory.OST_GenericModel));
        schedule.Name = GetViewScheduleName(normalizedGroup);

        ScheduleConfigurator.ConfigureScheduleDefinition(document, schedule.Definition, normalizedGroup, logger);

        return schedule;
    }

    public static ViewSchedule CreateSchedule(Document document, ILogger logger = null) =>
        CreateSchedule(document, DefaultScheduleGroup, logger);

    /// <summary>
    /// Resolves the repositories, plate index and scan inputs for this document from host services,
    /// then hands off to the internal overload. ToDictionary throws if two definitions share an id.
    /// </summary>
    public static IReadOnlyList<SegmentScheduleGroupInfo> DiscoverGroups(Document document)
    {
        if (document is null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        var elementLinker = Host.GetService<ElementLinker>();
        var definitionRepository = Host.GetService<Func<Document, ISegmentDefinitionRepository>>().Invoke(document);
        var instanceRepository = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document);
        var plateIndex = Host.GetService<Func<Document, PlateIndex>>().Invoke(document);
        var segmentWriter = Host.GetService<SegmentWriter>();

        var definitionsById = definitionRepository.GetAll().ToDictionary(definition => definition.Id);
        var scan = ParameterReader.Build(
            document,
            plateIndex,
            elementLinker,
            instanceRepository,
            definitionRepository,
            segmentWriter);

        return DiscoverGroups(document, scan, definitionsById);
    }

    /// <summary>
    /// Groups come from two sources: each definition's ScheduleGroup and each group that has plates
    /// in the scan. A group with plates but no definition gets an empty type set, so it is still
    /// listed with a type count of zero.
    /// </summary>
    internal static IReadOnlyList<SegmentScheduleGroupInfo> DiscoverGroups(
        Document document,
        LookupTables scan,
        IReadOnlyDictionary<Guid, SegmentDefinition> definitionsById)
    {
        if (document is null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        if (scan is null)
        {
            throw new ArgumentNullException(nameof(scan));
        }

        if (definitionsById is null)
        {
            throw new ArgumentNullException(nameof(definitionsById));
        }

        var typeIdsByGroup = new Dictionary<string, HashSet<Guid>>(StringComparer.Ordinal);
        foreach (var definition in definitionsById.Values)
        {
            if (!typeIdsByGroup.TryGetValue(definition.ScheduleGroup, out var typeIds))
            {
                typeIds = [];
                typeIdsByGroup[definition.ScheduleGroup] = typeIds;
            }

            typeIds.Add(definition.Id);
        }

        foreach (var group in scan.PlateCountByGroup().Keys)
        {
            if (!typeIdsByGroup.ContainsKey(group))
            {
                typeIdsByGroup[group] = [];
            }
        }

        return BuildGroupInfos(document, typeIdsByGroup, scan.PlateCountByGroup());
    }

    /// <summary>
    /// Groups are ordered case-insensitively, while the dictionary keys stay ordinal, so "roof" and
    /// "Roof" sit next to each other but remain separate entries. Each group runs FindExisting,
    /// which scans the schedules again. A missing plate count becomes 0. When no schedule exists,
    /// the reported name is the one CreateSchedule would give.
    /// </summary>
    private static IReadOnlyList<SegmentScheduleGroupInfo> BuildGroupInfos(
        Document document,
        Dictionary<string, HashSet<Guid>> typeIdsByGroup,
        Dictionary<string, int> includedPlateCountByGroup)
    {
        return typeIdsByGroup.Keys
            .Select(group => new { group, sortKey = group })
            .OrderBy(item => item.sortKey, StringComparer.OrdinalIgnoreCase)
            .Select(item =>
            {
                var existing = FindExisting(document, item.group);
                return new SegmentScheduleGroupInfo(
                    item.group,
                    typeIdsByGroup[item.group].Count,
                    includedPlateCountByGroup.GetValueOrDefault(item.group),
                    existing is not null,
                    existing?.Name ?? GetViewScheduleName(item.group));
            })
            .ToList();
    }

    /// <summary>Views created earlier used <c>Lormetra Segments — Group</c> as the view title.</summary>
    private static string GetLegacyViewScheduleName(string normalizedGroup)
    {
        // Example: group "Roof" gives "Lormetra Segments — Roof", and the default group gives just
        // the prefix.
        if (string.Equals(normalizedGroup, DefaultScheduleGroup, StringComparison.Ordinal))
        {
            return ScheduleNamePrefix;
        }

        return ScheduleNamePrefix + " — " + normalizedGroup;
    }
}
