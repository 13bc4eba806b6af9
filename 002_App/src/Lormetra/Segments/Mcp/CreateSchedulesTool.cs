/*
 * Exposes an MCP tool that creates Revit schedules for segment groups, either for named groups or
 * for a default set. Execute checks the license and the mutation preconditions, then hands
 * ScheduleBatchCreator.CreateSchedules to RunProtectedChange together with the dryRun flag. It
 * maps the returned batch into a result DTO and a text summary. No argument validation or
 * worksharing lock check happens in this file before the change runs.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System.Linq;
using Autodesk.Revit.DB;
using App.FaceCorners;
using Lormetra.Segments.Commands;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// Tool '<c>segments_create_schedules</c>': creates Revit schedules for segment groups with
/// included segments, with an optional dry-run mode.
/// </summary>
internal sealed class CreateSchedulesTool : McpTool<CreateSchedulesArguments>
{
    /// <summary>
    /// Nothing is required. When groups is omitted, ScheduleBatchCreator chooses the groups; the
    /// schema text describes these as groups with included segments that have no schedule yet.
    /// </summary>
    private const string InputSchema =
        """
        {"type":"object","properties":{"document":{"type":"string","description":"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document."},"dryRun":{"type":"boolean","default":true,"description":"true (default): the change runs and is rolled back, the model stays as it was, and the result reports what would change. false: apply the change; set dryRun=false only after the user has seen the dry-run report."},"groups":{"type":"array","items":{"type":"string"},"description":"Schedule group names to create. Omit to create schedules for all groups with included segments that do not have one yet."}}}
        """;

    private readonly SegmentsToolServices _services;

    public CreateSchedulesTool(SegmentsToolServices services)
        : base(new ToolDefinition(
            "segments_create_schedules",
            "Create segment schedules",
            "Creates Revit ViewSchedules for segment groups. Changes the model. "
            + "Call without dryRun first: the change runs and is rolled back, and you get a report of what would change. "
            + "Show the report to the user, then call again with dryRun=false to apply.",
            InputSchema,
            new ToolAnnotations(false, true, true),
            outputSchema: null))
    {
        _services = services;
    }

    protected override ToolCallResult Execute(CreateSchedulesArguments arguments, McpToolContext context)
    {
        ToolCallResult? licenseRefusal = _services.LicenseRefusal();
        if (licenseRefusal is not null)
        {
            return licenseRefusal;
        }

        Document document = _services.ResolveDocument(context, arguments.Document);
        if (!_services.TryCheckMutationPreconditions(document, requireParametersReady: true, out string? refusalOutcome, out string? refusalMessage))
        {
            return SegmentsToolServices.Refused(refusalOutcome!, refusalMessage!);
        }

        // A constant undo name, passed both to RunProtectedChange and to CreateSchedules as its
        // transaction name.
        const string undoName = "Lormetra Segments: create schedules";
        Serilog.ILogger logger = _services.GetLogger();
        var report = new ChangeReport();
        ScheduleBatchCreateResult batch;
        try
        {
            // throwIfNotCommitted: true asks CreateSchedules to throw when the commit fails, which
            // the catch below turns into the not-committed result. batch is assigned only when the
            // call returns normally.
            batch = _services.RunProtectedChange(
                document,
                undoName,
                arguments.DryRun,
                () => ScheduleBatchCreator.CreateSchedules(
                    document,
                    arguments.Groups,
                    logger,
                    undoName,
                    throwIfNotCommitted: true),
                report);
        }
        catch (TransactionCommitException notCommitted)
        {
            return SegmentsToolServices.NotCommitted(notCommitted, report);
        }

        var warnings = report.ToMessages().ToList();
        // NotApplicable only when nothing was created, backfilled or renamed; skipped groups alone
        // do not count. Example: 0 created, 3 plates backfilled and 0 renamed gives WouldApply in
        // a dry run and Applied otherwise.
        string outcome = batch.Created.Count == 0 && batch.BackfilledPlateCount == 0 && batch.RenamedScheduleCount == 0
            ? "NotApplicable"
            : (arguments.DryRun ? "WouldApply" : "Applied");
        // Skipped entries come from the batch plan, and each reason enum is turned into its name.
        var result = new CreateSchedulesResultDto
        {
            Outcome = outcome,
            DryRun = arguments.DryRun,
            Created = batch.Created
                .Select(c => new ScheduleCreatedItemDto
                {
                    GroupName = c.GroupName,
                    ScheduleName = c.ScheduleName,
                    IncludedPlateCount = c.IncludedPlateCount
                })
                .ToList(),
            Skipped = batch.Plan.Skipped
                .Select(s => new ScheduleSkippedItemDto { GroupName = s.GroupName, Reason = s.Reason.ToString() })
                .ToList(),
            BackfilledPlateCount = batch.BackfilledPlateCount,
            RenamedScheduleCount = batch.RenamedScheduleCount,
            Warnings = warnings
        };

        // The text summary leaves out the renamed count, which appears only in the structured
        // result.
        string structured = AgentReportFormatter.FormatCreateSchedules(
            arguments.DryRun,
            batch.Created.Count,
            batch.Plan.Skipped.Count,
            batch.BackfilledPlateCount);
        return ToolCallResult.Structured(structured, result);
    }
}
