/*
 * Builds a lookup from schedule group to tag name by walking a Revit document's ViewSchedules and
 * rewriting data for each schedule whose resolution yields a named pair. Build and TryAssign both
 * go through TryResolveFromVisitorOutcome, which asks ViewScheduleFinder for the schedule's group
 * and turns it into a Segment outcome through ResultFactory. A named outcome triggers
 * WriteOverrideDirectShapes, which updates matching segment profiles, the schedule's own group and
 * the group parameter on linked DirectShapes. Build collects those pairs into a ScheduleGroupMap,
 * whose Resolve falls back to the normalized key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using App.Updates;
using Contracts;
using Core;
using Model;
using Serilog;

namespace App.FaceCorners;

/// <summary>
/// Holds the schedule group → tag name overrides resolved from Revit ViewSchedules.
/// </summary>
public sealed class ScheduleGroupMap
{
    /// <summary>
    /// Supplied by the caller rather than taken from the dictionary size, so it can exceed
    /// Groups.Count when Build sees the same key from several schedules.
    /// </summary>
    private readonly int _scheduleCount;
    private readonly IReadOnlyDictionary<string, string> _overrides;

    /// <summary>
    /// One shared instance with a count of zero and an empty ordinal dictionary, returned whenever
    /// Build records nothing.
    /// </summary>
    public static ScheduleGroupMap Empty
    {
        get { return EmptyInstance; }
    }

    public ScheduleGroupMap(
        int scheduleCount,
        IReadOnlyDictionary<string, string> overrides)
    {
        _scheduleCount = scheduleCount;
        // The dictionary reference is stored as given, not copied.
        _overrides = overrides ?? throw new ArgumentNullException(nameof(overrides));
    }

    /// <summary>
    /// Number of ViewSchedules that contributed an override to this map.
    /// </summary>
    public int Count
    {
        get { return _scheduleCount; }
    }

    /// <summary>
    /// Lookup map: normalized schedule group → tag name.
    /// </summary>
    public IReadOnlyDictionary<string, string> Groups
    {
        get { return _overrides; }
    }

    /// <summary>
    /// Look up an override. Unknown keys echo back the normalized group.
    /// </summary>
    public string Resolve(string scheduleGroup)
    {
        // Lookup uses the normalized form, so keys in Groups only match if stored in the form
        // NormalizeScheduleGroup returns; on a miss the normalized input is returned.
        string key = SegmentProfile.NormalizeScheduleGroup(scheduleGroup);
        string? match;
        return Groups.TryGetValue(key, out match)
            ? match!
            : key;
    }

    /// <summary>
    /// Keys compare ordinally, so lookups are case-sensitive.
    /// </summary>
    private static readonly ScheduleGroupMap EmptyInstance =
        new ScheduleGroupMap(
            scheduleCount: 0,
            overrides: new Dictionary<string, string>(StringComparer.Ordinal));
}

/// <summary>
/// Walks Revit ViewSchedules, resolves their schedule group, and returns a
/// <see cref="ScheduleGroupMap"/> with one entry per schedule that yields a tag name.
/// </summary>
public sealed class ScheduleGroupAssigner
{
    private readonly ElementLinker _link;
    private readonly Func<Document, IItemRepository> _segmentRepositoryFactory;
    private readonly Func<Document, IMarkerRepository> _definitionRepositoryFactory;

    public ScheduleGroupAssigner(
        ElementLinker link,
        Func<Document, IItemRepository> segmentRepositoryFactory,
        Func<Document, IMarkerRepository> definitionRepositoryFactory)
    {
        _link = link ?? throw new ArgumentNullException(nameof(link));
        _segmentRepositoryFactory = segmentRepositoryFactory ?? throw new ArgumentNullException(nameof(segmentRepositoryFactory));
        _definitionRepositoryFactory = definitionRepositoryFactory ?? throw new ArgumentNullException(nameof(definitionRepositoryFactory));
    }

    public ScheduleGroupMap Build(Document document, ILogger? logger = null)
    {
        if (document == null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        // In a migration context no schedule is visited and nothing is written.
        if (RevitApplicationContext.IsMigrationContext())
        {
            return ScheduleGroupMap.Empty;
        }

        // Fetched once and passed down, so each per-schedule resolution reuses this list instead
        // of querying the document again.
        IReadOnlyList<ViewSchedule> schedules = ViewScheduleFinder.GetAllSchedules(document);
        var overridesByKey = new Dictionary<string, string>(StringComparer.Ordinal);
        int recognisedCount = 0;

        foreach (ViewSchedule schedule in schedules)
        {
            Segment outcome;
            // Only NamedPair outcomes add entries; a TaggedPair also returns true but is not
            // counted. If two schedules resolve to the same key, the later value wins yet the
            // count still rises, giving Count 2 with one entry.
            if (TryResolveFromVisitorOutcome(document, schedule, schedules, logger, out outcome))
            {
                if (outcome is Segment.NamedPair resolved)
                {
                    overridesByKey[resolved.GetName()] = resolved.GetValue();
                    recognisedCount++;
                }
            }
        }

        // Returns the shared empty map instead of allocating an empty one.
        if (recognisedCount == 0)
        {
            return ScheduleGroupMap.Empty;
        }

        return new ScheduleGroupMap(recognisedCount, overridesByKey);
    }

    /// <summary>
    /// Resolves the schedule group of a single ViewSchedule and applies the
    /// override write if the outcome carries one.
    /// </summary>
    public bool TryAssign(Document document, ViewSchedule schedule, ILogger? logger = null)
    {
        if (document == null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        if (schedule == null)
        {
            throw new ArgumentNullException(nameof(schedule));
        }

        Segment outcome;
        // Passing null makes the helper fetch all schedules itself. True means a named write
        // happened or a warning was logged.
        return TryResolveFromVisitorOutcome(document, schedule, null, logger, out outcome);
    }

    private bool TryResolveFromVisitorOutcome(
        Document document,
        ViewSchedule schedule,
        IReadOnlyList<ViewSchedule>? schedules,
        ILogger? logger,
        out Segment outcome)
    {
        // Set first so every early false return leaves the out value defined.
        outcome = Segment.NoOp;

        if (RevitApplicationContext.IsMigrationContext())
        {
            return false;
        }

        string scheduleGroupRaw;
        // Schedules with no group are dropped before the schedule list is fetched.
        if (!ViewScheduleFinder.TryGetScheduleGroup(document, schedule, out scheduleGroupRaw))
        {
            return false;
        }

        if (schedules == null)
        {
            schedules = ViewScheduleFinder.GetAllSchedules(document);
        }

        // Tells the factory whether another schedule in the list shares this schedule's group,
        // which affects which outcome it builds.
        bool matchFound = ViewScheduleFinder.HasOtherScheduleInGroup(document, schedule, schedule.Name, schedules);
        outcome = ResultFactory.Create(schedule.Name, scheduleGroupRaw, matchFound);
        switch (outcome)
        {
            case Segment.NullPair _:
                return false;
            case Segment.NamedPair resolved:
            {
                WriteOverrideDirectShapes(document, schedule, resolved.GetName(), resolved.GetValue(), logger);
                return true;
            }
            case Segment.TaggedPair warning:
                if (logger != null)
                {
                    logger.Warning(
                        "ScheduleTagNameLoader: warning on schedule {ScheduleName} → {Warning} (offending={Offending})",
                        schedule.Name,
                        warning.GetValue(),
                        warning.GetTag());
                }
                return true;
            default:
                return false;
        }
    }

    private void WriteOverrideDirectShapes(
        Document document,
        ViewSchedule schedule,
        string scheduleKey,
        string tagName,
        ILogger? logger)
    {
        // All repository, schedule and parameter writes run inside this scope, which is disposed
        // at the end of the method.
        using (RevitApplicationContext.BeginMigrationContext())
        {
            var definitionRepo = _definitionRepositoryFactory(document);
            var segmentRepo = _segmentRepositoryFactory(document);

            // Ids of profiles whose ScheduleGroup equals the key exactly (ordinal,
            // case-sensitive); segments are matched against these through OwnerId below.
            var matchedSegmentIds = new HashSet<Guid>();
            foreach (SegmentProfile def in definitionRepo.GetAll())
            {
                if (string.Equals(def.ScheduleGroup, scheduleKey, StringComparison.Ordinal))
                {
                    // Only the tag name argument is supplied; the updated profile is added back,
                    // and its Id is recorded.
                    SegmentProfile updated = def.WithChanges(null, null, null, null, null, null, null, tagName, null, null, null);
                    definitionRepo.Add(updated);
                    matchedSegmentIds.Add(updated.Id);
                }
            }

            // The schedule's own group is set to the tag name after the profiles are updated.
            ViewScheduleFinder.SetScheduleGroup(document, schedule, tagName);

            using (ScopeGuard.Enter())
            {
                // The filter keeps only DirectShapes for which FindSegmentId has a value, which is
                // why Value is read below without a check.
                foreach (Element directShape in new FilteredElementCollector(document).OfClass(typeof(DirectShape)).Where(IsSegmentDirectShape))
                {
                    Guid segmentId = _link.FindSegmentId(directShape).Value;
                    Segment2? segment = segmentRepo.GetById(segmentId);
                    // Segments missing from the repository or owned by an unmatched profile are
                    // left unchanged.
                    if (segment != null && matchedSegmentIds.Contains(segment.OwnerId))
                    {
                        ParameterHelper.SetTextParameter(directShape, SegmentParameters.ScheduleGroupParameterGuid, tagName);
                    }
                }
            }

            if (logger != null)
            {
                // segments_updated logs the number of matched profiles, not the number of
                // DirectShapes written.
                logger.Information(
                    "ScheduleTagNameLoader: override applied — schedule={ScheduleName} scheduleGroup={ScheduleGroup} tag={ScheduleTagName} segments_updated={SegmentCount}",
                    schedule.Name,
                    scheduleKey,
                    tagName,
                    matchedSegmentIds.Count);
            }
        }
    }

    private bool IsSegmentDirectShape(Element element)
    {
        // Filter predicate for the DirectShape scan; an element counts only if the linker finds a
        // segment id on it.
        return _link.FindSegmentId(element).HasValue;
    }
}
