using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using App.FaceCorners;
using Autodesk.Revit.DB;
using Serilog;

namespace Lormetra.Segments.Commands;

/// <summary>
/// One schedule created during a batch-create run.
/// </summary>
/// <param name="GroupName">Original (canonically trimmed) segment name.</param>
/// <param name="ScheduleId">Revit element id of the new schedule.</param>
/// <param name="ScheduleName">Display name Revit assigned (after duplicate suffixing).</param>
/// <param name="IncludedPlateCount">Number of plates included in the schedule.</param>
internal sealed record CreatedScheduleItem(string GroupName, long ScheduleId, string ScheduleName, int IncludedPlateCount);

/// <summary>
/// Aggregate result of one batch-create run. Carries the typed plan, the per-group created summary, and the side-effect counts the result text needs (backfilled plate count, rename count).
/// </summary>
/// <param name="Plan">Typed plan that produced this run.</param>
/// <param name="Created">Per-group created schedule summary, in plan order.</param>
/// <param name="BackfilledPlateCount">Number of plates that had new ownership segments written.</param>
/// <param name="RenamedScheduleCount">Number of preexisting schedules that were renamed before schedule creation.</param>
internal sealed record ScheduleBatchCreateResult(
    ScheduleCreatePlan Plan,
    IReadOnlyList<CreatedScheduleItem> Created,
    int BackfilledPlateCount,
    int RenamedScheduleCount);

/// <summary>
/// Reusable, transaction-wrapped batch creation graph for the thin "Create Schedule" commands. Wraps plan, preparation, schedule creation, and schedule configuration into one call so a command (or a test) can drive the full pipeline with a single delegation.
/// </summary>
/// <remarks>
/// This deliberately does not return a task-dialog viewmodel or write the ClosedXML workbook. Callers compose those concerns at the dispatch boundary. The split keeps batch creation reusable: a future command, a test, or an automation surface that wants the 'just do the thing' flow can call this directly and post-process however they need.
/// </remarks>
internal static class ScheduleBatchCreator
{
    /// <summary>
    /// Creates one schedule per resolved group after preparing the plate segment data, and configures each new schedule.
    /// </summary>
    /// <param name="document">Active Revit document.</param>
    /// <param name="requestedGroups">Optional batch limit; null creates all ready groups.</param>
    /// <param name="logger">Serilog logger; warnings and errors propagate from the underlying create-schedule and configuration collaborators.</param>
    /// <param name="transactionName">Transaction label.</param>
    /// <param name="throwIfNotCommitted">Forwarded to the Revit transaction commit helper.</param>
    /// <returns>Aggregate result with the typed plan, per-group created summary, and backfilled plate count.</returns>
    public static ScheduleBatchCreateResult CreateSchedules(
        Document document,
        IReadOnlyList<string> requestedGroups,
        ILogger logger,
        string transactionName = "Lormetra: Segment Schedules",
        bool throwIfNotCommitted = false)
    {
        if (document is null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        if (logger is null)
        {
            throw new ArgumentNullException(nameof(logger));
        }

        // The preparation service is resolved from the host container rather than passed in, so
        // callers must have the host configured before calling.
        var preparationService = Host.GetService<ParameterChecker>();

        // The using declaration disposes the transaction when the method exits; if an exception
        // escapes before the commit, the transaction is disposed uncommitted and Revit rolls back
        // every change made here, including the preparation writes.
        using var transaction = new Transaction(document, transactionName);
        transaction.Start();
        // Preparation runs inside the transaction before group discovery so its backfilled plates
        // and renamed schedules are part of the same undoable change and are visible to
        // DiscoverGroups.
        var prepare = preparationService.Prepare(document, logger);
        // Requested names go through the same registry canonicalization as segment names, so a
        // request like " A " matches the stored group; blank or whitespace-only entries are
        // dropped. A null list stays null and means all ready groups, while a list of only blanks
        // becomes an empty list.
        var requestedCanonical = requestedGroups is null
            ? null
            : requestedGroups
                .Where(static g => !string.IsNullOrWhiteSpace(g))
                .Select(g => prepare.Registry.CanonicalizeSegmentName(g.Trim()))
                .ToList();

        var plan = ScheduleCreatePlanner.ResolveGroups(
            CreateScheduleCommand.DiscoverGroups(document),
            requestedCanonical);

        // Capacity is sized to the plan, and items are added in plan order, which the result's
        // Created list relies on.
        var createdSchedules = new List<CreatedScheduleItem>(plan.Groups.Count);
        foreach (var group in plan.Groups)
        {
            var schedule = CreateScheduleCommand.CreateSchedule(document, group.GroupName, logger);
            ScheduleConfigurator.ApplySchedule(document, schedule, group.GroupName, logger);
            // Runs after ApplySchedule so the final check sees the configured schedule.
            ScheduleConfigurator.EnsureSchedule(schedule);
            createdSchedules.Add(new CreatedScheduleItem(
                group.GroupName,
                schedule.Id.Value,
                schedule.Name,
                group.IncludedPlateCount));
        }

        // Commit happens only after every group succeeded; one failing group leaves no schedules
        // behind.
        TransactionCommitter.CommitTransaction(transaction, throwIfNotCommitted);

        return new ScheduleBatchCreateResult(
            plan,
            createdSchedules,
            prepare.BackfilledPlateCount,
            prepare.Registry.RenamedScheduleCount);
    }
}
