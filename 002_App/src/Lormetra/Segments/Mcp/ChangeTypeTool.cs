/*
 * Exposes an MCP tool that moves placed segments onto another catalog type, chosen by typeId or by
 * mark. Validate rejects a bad ID count and a missing target. Execute checks the license and the
 * mutation preconditions, reads every type and segment from the document's stores, and lets
 * ChangeTypePlanner decide the transitions. Only a Ready plan reaches the model: the affected
 * plates are checked for worksharing locks, then ApplyTypeChanges runs inside RunProtectedChange
 * with the dryRun flag, and the report's messages become the result's warnings.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using App.FaceCorners;
using App.Updates;
using Lormetra.Mcp;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// Tool '<c>segments_change_type</c>': reassigns segment instances to another catalog type.
/// </summary>
internal sealed class ChangeTypeTool : McpTool<ChangeTypeArguments>
{
    /// <summary>
    /// Upper bound on segmentIds per call, checked in Validate. It matches the maxItems of 200 in
    /// InputSchema and the 200 named in the tool description, so changing it means editing both
    /// strings too.
    /// </summary>
    public const int MaxIds = 200;

    /// <summary>
    /// JSON Schema sent to clients. Only segmentIds is required, and dryRun is advertised with a
    /// default of true. targetTypeId and targetMark are alternatives, a rule the schema does not
    /// express and Validate enforces.
    /// </summary>
    private const string InputSchema =
        """
        {"type":"object","properties":{"document":{"type":"string","description":"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document."},"dryRun":{"type":"boolean","default":true,"description":"true (default): the change runs and is rolled back, the model stays as it was, and the result reports what would change. false: apply the change; set dryRun=false only after the user has seen the dry-run report."},"segmentIds":{"type":"array","items":{"type":"string","format":"uuid"},"minItems":1,"maxItems":200,"description":"Placed segment GUIDs from segments_list_segments."},"targetTypeId":{"type":"string","format":"uuid","description":"Destination catalog typeId (alternative to targetMark)."},"targetMark":{"type":"string","description":"Destination catalog mark (alternative to targetTypeId)."},"confirmLengthAdjustment":{"type":"boolean","default":false,"description":"Required true when reassigning Unique segments to a Shared type with a different length."}},"required":["segmentIds"]}
        """;

    private readonly SegmentsToolServices _services;

    public ChangeTypeTool(SegmentsToolServices services)
        : base(new ToolDefinition(
            "segments_change_type",
            "Change segment type",
            "Reassigns up to 200 segment instances to another catalog type. Changes the model. "
            + "Call without dryRun first: the change runs and is rolled back, and you get a report of what would change. "
            + "Show the report to the user, then call again with dryRun=false to apply.",
            InputSchema,
            new ToolAnnotations(false, true, true),
            outputSchema: null))
    {
        _services = services;
    }

    /// <summary>
    /// Throws McpInvalidParamsException rather than returning a refusal result. For example, 0 or
    /// 201 IDs fail the first check. Five IDs with targetMark "  " and no targetTypeId fail the
    /// second, because a whitespace-only mark counts as absent. When both a target ID and a mark
    /// are given, both are passed on to the planner.
    /// </summary>
    protected override void Validate(ChangeTypeArguments arguments)
    {
        if (arguments.SegmentIds is null || arguments.SegmentIds.Count == 0 || arguments.SegmentIds.Count > MaxIds)
        {
            throw new McpInvalidParamsException($"Parameter 'segmentIds' must contain between 1 and {MaxIds} IDs.");
        }

        if (!arguments.TargetTypeId.HasValue && string.IsNullOrWhiteSpace(arguments.TargetMark))
        {
            throw new McpInvalidParamsException("Specify 'targetTypeId' or 'targetMark'.");
        }
    }

    /// <summary>
    /// The gates run in a fixed order: license, then document and units, then mutation
    /// preconditions with parameters required to be ready. Each failure returns a result, and
    /// nothing after it executes. The planner gets full snapshots of the profile store and the
    /// segment store, not only the requested IDs.
    /// </summary>
    protected override ToolCallResult Execute(ChangeTypeArguments arguments, McpToolContext context)
    {
        ToolCallResult? licenseRefusal = _services.LicenseRefusal();
        if (licenseRefusal is not null)
        {
            return licenseRefusal;
        }

        Document document = _services.ResolveDocument(context, arguments.Document);
        AgentUnits units = _services.CreateUnits(document);
        if (!_services.TryCheckMutationPreconditions(document, requireParametersReady: true, out string? refusalOutcome, out string? refusalMessage))
        {
            return SegmentsToolServices.Refused(refusalOutcome!, refusalMessage!);
        }

        DocumentContext docContext = _services.GetContext(document);
        var types = docContext.GetProfileStore().GetAll();
        var segments = docContext.GetSegmentStore().GetAll();

        var plan = ChangeTypePlanner.Plan(
            arguments.SegmentIds,
            arguments.TargetTypeId,
            arguments.TargetMark,
            arguments.ConfirmLengthAdjustment,
            types,
            segments,
            units);

        // Every outcome other than Ready returns here, and nothing is run. Refusals go back
        // as refusals. Any other outcome is reported as a structured result that lists skipped
        // segments, missing segments and the length confirmations still needed.
        if (plan.Outcome != ChangeTypeOutcome.Ready)
        {
            // IsRefusal is keyed on the enum name as a string, so renaming a ChangeTypeOutcome
            // member changes both the Outcome text clients see and whether it is treated as a
            // refusal. When the planner gives no Message, the outcome name is used as the message.
            // TargetTypeId and TargetMark fall back to the caller's values when no definition was
            // resolved.
            return ChangeOutcomes.IsRefusal(plan.Outcome.ToString())
                ? SegmentsToolServices.Refused(plan.Outcome.ToString(), plan.Message ?? plan.Outcome.ToString(), plan.MissingSegmentIds)
                : ToolCallResult.Structured(
                    plan.Message ?? plan.Outcome.ToString(),
                    new ChangeTypeResultDto
                    {
                        Outcome = plan.Outcome.ToString(),
                        DryRun = arguments.DryRun,
                        Units = units.UnitCode,
                        TargetTypeId = plan.TargetDefinition?.Id ?? arguments.TargetTypeId,
                        TargetMark = plan.TargetDefinition?.Mark ?? arguments.TargetMark,
                        SkippedAlreadyTarget = plan.SkippedAlreadyTarget.ToList(),
                        MissingSegmentIds = plan.MissingSegmentIds.ToList(),
                        RequiresLengthConfirmation = plan.LengthConfirmations
                            .Select(c => new LengthConfirmationDto
                            {
                                SegmentId = c.SegmentId,
                                CurrentMark = c.CurrentMark,
                                TargetMark = c.TargetMark,
                                OldLength = c.OldLengthDisplay,
                                NewLength = c.NewLengthDisplay
                            })
                            .ToList()
                    });
        }

        // Target is read with the null-forgiving operator, on the assumption that a Ready
        // plan always carries a resolved target.
        SegmentDefinition target = plan.TargetDefinition!;
        // Prepares the plate index, using an ElementLinker from Host, before the TryGetElementId
        // lookups below read the same index.
        docContext.GetPlateIndex().Ensure(document, Host.GetService<ElementLinker>());

        // A lazy sequence that maps each transition's segment to its plate ElementId. A segment
        // with no index entry becomes InvalidElementId instead of being dropped, and how that
        // value is treated is decided inside HasWorksharingLocks.
        IEnumerable<ElementId> checkoutTargets = plan.Transitions.Select(t =>
            docContext.GetPlateIndex().TryGetElementId(t.SegmentId, out ElementId eid) ? eid : ElementId.InvalidElementId);
        if (_services.HasWorksharingLocks(document, checkoutTargets, out long lockedId))
        {
            // The refusal names the ElementId returned through lockedId, and no part of the change
            // runs.
            return SegmentsToolServices.Refused("CheckedOutByOtherUser", $"Plate ElementId {lockedId} is checked out by another user.");
        }

        // The same name is used for RunProtectedChange and as the Revit transaction name inside
        // ApplyTypeChanges, and it carries the target mark.
        string undoName = $"Lormetra Segments: change type to {target.Mark}";
        var report = new ChangeReport();
        try
        {
            // The count returned by ApplyTypeChanges is discarded; ChangedCount below is taken
            // from plan.Transitions. The report collects warnings on the success path and is also
            // handed over on the not-committed path.
            _services.RunProtectedChange(
                document,
                undoName,
                arguments.DryRun,
                () => ApplyTypeChanges(document, plan, undoName),
                report);
        }
        catch (TransactionCommitException notCommitted)
        {
            // A failed commit returns the not-committed result with the report gathered so far,
            // never WouldApply or Applied.
            return SegmentsToolServices.NotCommitted(notCommitted, report);
        }

        var warnings = report.ToMessages().ToList();
        // ChangedCount and the summary text both use the planned transition count, reported next
        // to SkippedAlreadyTarget.
        var result = new ChangeTypeResultDto
        {
            Outcome = arguments.DryRun ? "WouldApply" : "Applied",
            DryRun = arguments.DryRun,
            Units = units.UnitCode,
            TargetTypeId = target.Id,
            TargetMark = target.Mark,
            ChangedCount = plan.Transitions.Count,
            SkippedAlreadyTarget = plan.SkippedAlreadyTarget.ToList(),
            Warnings = warnings
        };

        string structured = AgentReportFormatter.FormatChangeType(arguments.DryRun, target.Mark, plan.Transitions.Count, plan.SkippedAlreadyTarget.Count);
        return ToolCallResult.Structured(structured, result);
    }

    /// <summary>
    /// Resolves per-document services from Host through Func&lt;Document, T&gt; factories. Then, in
    /// one transaction, it realigns the definitions of every transitioning segment before it sends
    /// any type-change request. It returns the planned transition count, not a confirmed count. The
    /// using declaration disposes the transaction; Revit rolls back a started transaction that is
    /// disposed without a commit, so an exception in any step leaves the document as it was.
    /// </summary>
    private static int ApplyTypeChanges(Document document, ChangeTypePlan plan, string transactionName)
    {
        ISegmentInstanceTypeChangeService typeChangeService = Host.GetService<Func<Document, ISegmentInstanceTypeChangeService>>().Invoke(document);
        ISegmentRepository segments = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document);
        ISegmentDefinitionRepository definitions = Host.GetService<Func<Document, ISegmentDefinitionRepository>>().Invoke(document);
        PlateIndex plateIndex = Host.GetService<Func<Document, PlateIndex>>().Invoke(document);

        using Transaction tx = new Transaction(document, transactionName);
        tx.Start();
        ElementRealigner.RealignDefinitions(
            document,
            plan.Transitions.Select(t => t.SegmentId),
            segments,
            definitions,
            plateIndex);
        foreach (PlannedTypeTransition t in plan.Transitions)
        {
            typeChangeService.ChangeType(t.Request);
        }

        TransactionCommitter.CommitTransaction(tx, true);
        return plan.Transitions.Count;
    }
}
