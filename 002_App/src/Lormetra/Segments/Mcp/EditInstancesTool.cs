/*
 * Exposes an MCP tool that sets a new length, a new RAL color, or both on chosen placed segments.
 * Validate checks the ID count and that at least one edit is given. Execute checks the license,
 * converts the length to feet, checks the mutation preconditions, and has InstanceEditPlanner
 * compute per-segment changes from full snapshots of the type and segment stores. A Ready plan is
 * checked for worksharing locks and then applied by ApplyInstanceEdits inside RunProtectedChange.
 * Lengths are reported back in display units.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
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
/// Tool '<c>segments_edit_instances</c>': per-instance length and/or RAL override.
/// </summary>
internal sealed class EditInstancesTool : McpTool<EditInstancesArguments>
{
    /// <summary>
    /// Upper bound checked in Validate; it matches the maxItems of 200 in InputSchema and the 200
    /// in the tool description.
    /// </summary>
    public const int MaxIds = 200;

    /// <summary>
    /// Only segmentIds is required. The schema requires length to be greater than zero and gives
    /// ralCode forms such as '7024' or 'RAL 9010'. switchTypeToUnique defaults to false.
    /// </summary>
    private const string InputSchema =
        """
        {"type":"object","properties":{"document":{"type":"string","description":"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document."},"dryRun":{"type":"boolean","default":true,"description":"true (default): the change runs and is rolled back, the model stays as it was, and the result reports what would change. false: apply the change; set dryRun=false only after the user has seen the dry-run report."},"segmentIds":{"type":"array","items":{"type":"string","format":"uuid"},"minItems":1,"maxItems":200,"description":"Placed segment GUIDs from segments_list_segments."},"length":{"type":"number","exclusiveMinimum":0,"description":"New length in active project units (mm or in)."},"ralCode":{"type":"string","description":"New RAL Classic code (e.g. '7024' or 'RAL 9010')."},"switchTypeToUnique":{"type":"boolean","default":false,"description":"If true and a segment belongs to a Shared type, switch that type to Unique length/paint mode before editing."}},"required":["segmentIds"]}
        """;

    private readonly SegmentsToolServices _services;

    public EditInstancesTool(SegmentsToolServices services)
        : base(new ToolDefinition(
            "segments_edit_instances",
            "Edit segment instances",
            "Updates length and/or RAL color on specific segment instances (up to 200). Changes the model. "
            + "Call without dryRun first: the change runs and is rolled back, and you get a report of what would change. "
            + "Show the report to the user, then call again with dryRun=false to apply.",
            InputSchema,
            new ToolAnnotations(false, true, true),
            outputSchema: null))
    {
        _services = services;
    }

    /// <summary>
    /// RalCode tells null apart from empty: null means no color edit, while "" or "  " is rejected.
    /// Example: length 1200 with ralCode null passes, while no length with ralCode "" passes the
    /// second check and fails the third. Length is only checked for presence here;
    /// TryValidateDimension checks its value in Execute.
    /// </summary>
    protected override void Validate(EditInstancesArguments arguments)
    {
        if (arguments.SegmentIds is null || arguments.SegmentIds.Count == 0 || arguments.SegmentIds.Count > MaxIds)
        {
            throw new McpInvalidParamsException($"Parameter 'segmentIds' must contain between 1 and {MaxIds} IDs.");
        }

        if (!arguments.Length.HasValue && arguments.RalCode is null)
        {
            throw new McpInvalidParamsException("Specify at least one of 'length' or 'ralCode'.");
        }

        if (arguments.RalCode is not null && string.IsNullOrWhiteSpace(arguments.RalCode))
        {
            throw new McpInvalidParamsException("Parameter 'ralCode' must not be empty.");
        }
    }

    protected override ToolCallResult Execute(EditInstancesArguments arguments, McpToolContext context)
    {
        ToolCallResult? licenseRefusal = _services.LicenseRefusal();
        if (licenseRefusal is not null)
        {
            return licenseRefusal;
        }

        Document document = _services.ResolveDocument(context, arguments.Document);
        AgentUnits units = _services.CreateUnits(document);
        // A length in project units is converted to feet before the preconditions are
        // checked, so a bad unit value is reported as invalid params rather than as a refusal.
        // Everything after this point works in feet.
        double? lengthFeet = null;
        if (arguments.Length.HasValue)
        {
            // On failure the message from unitError becomes the invalid-params error, and the
            // license and precondition checks already made have changed nothing.
            if (!units.TryValidateDimension("length", arguments.Length.Value, out double feet, out string unitError))
            {
                throw new McpInvalidParamsException(unitError);
            }

            lengthFeet = feet;
        }

        if (!_services.TryCheckMutationPreconditions(document, requireParametersReady: true, out string? refusalOutcome, out string? refusalMessage))
        {
            return SegmentsToolServices.Refused(refusalOutcome!, refusalMessage!);
        }

        DocumentContext docContext = _services.GetContext(document);
        var types = docContext.GetProfileStore().GetAll();
        var segments = docContext.GetSegmentStore().GetAll();

        // The planner gets the length already in feet, or null, and the RAL code exactly as the
        // caller wrote it.
        var plan = InstanceEditPlanner.Plan(
            arguments.SegmentIds,
            types,
            segments,
            lengthFeet,
            arguments.RalCode,
            arguments.SwitchTypeToUnique,
            units);

        // Any outcome other than Ready returns without running anything. For a non-refusal,
        // RequiresUniqueMarks lists the Shared types that would need switchTypeToUnique=true.
        if (plan.Outcome != InstanceEditOutcome.Ready)
        {
            // Refusals carry MissingSegmentIds. Other non-Ready outcomes report SkippedCount from
            // UnchangedSegmentIds and list no changes.
            return ChangeOutcomes.IsRefusal(plan.Outcome.ToString())
                ? SegmentsToolServices.Refused(plan.Outcome.ToString(), plan.Message ?? plan.Outcome.ToString(), plan.MissingSegmentIds)
                : ToolCallResult.Structured(
                    plan.Message ?? plan.Outcome.ToString(),
                    new EditInstancesResultDto
                    {
                        Outcome = plan.Outcome.ToString(),
                        DryRun = arguments.DryRun,
                        Units = units.UnitCode,
                        SkippedCount = plan.UnchangedSegmentIds.Count,
                        RequiresUniqueMarks = plan.TypesRequiringUnique.Select(t => t.Mark).ToList(),
                        MissingSegmentIds = plan.MissingSegmentIds.ToList()
                    });
        }

        // Prepares the plate index before the TryGetElementId lookups below read it.
        docContext.GetPlateIndex().Ensure(document, Host.GetService<ElementLinker>());

        // Only segments with a planned change are looked up and checked for locks; unchanged
        // segments are not. A segment with no index entry is passed on as InvalidElementId.
        IEnumerable<ElementId> checkoutTargets = plan.SegmentChanges.Select(c =>
            docContext.GetPlateIndex().TryGetElementId(c.SegmentId, out ElementId eid) ? eid : ElementId.InvalidElementId);
        if (_services.HasWorksharingLocks(document, checkoutTargets, out long lockedId))
        {
            return SegmentsToolServices.Refused("CheckedOutByOtherUser", $"Plate ElementId {lockedId} is checked out by another user.");
        }

        // The undo name carries the number of changed segments, for example "edit instances (3)"
        // for three changes.
        string undoName = $"Lormetra Segments: edit instances ({plan.SegmentChanges.Count})";
        var report = new ChangeReport();
        try
        {
            // The count returned by ApplyInstanceEdits is discarded; UpdatedCount below is taken
            // from plan.SegmentChanges.
            _services.RunProtectedChange(
                document,
                undoName,
                arguments.DryRun,
                () => ApplyInstanceEdits(document, plan, undoName),
                report);
        }
        catch (TransactionCommitException notCommitted)
        {
            // A failed commit returns the not-committed result with the report gathered so far.
            return SegmentsToolServices.NotCommitted(notCommitted, report);
        }

        var warnings = report.ToMessages().ToList();
        // Marks of the types switched to Unique; they are listed in the result, and their count
        // goes into the summary.
        var switchedMarks = plan.TypesToSwitchToUnique.Select(t => t.Mark).ToList();
        // Old and new lengths are kept in feet and converted with FeetToDisplay, so the deltas use
        // the same project units as the request. RAL codes are reported as the planner holds them.
        var result = new EditInstancesResultDto
        {
            Outcome = arguments.DryRun ? "WouldApply" : "Applied",
            DryRun = arguments.DryRun,
            Units = units.UnitCode,
            UpdatedCount = plan.SegmentChanges.Count,
            SkippedCount = plan.UnchangedSegmentIds.Count,
            SwitchedToUniqueMarks = switchedMarks,
            Changes = plan.SegmentChanges
                .Select(c => new InstanceEditDeltaDto
                {
                    SegmentId = c.SegmentId,
                    Mark = c.Mark,
                    OldLength = units.FeetToDisplay(c.OldLengthFeet),
                    NewLength = units.FeetToDisplay(c.NewLengthFeet),
                    OldRalCode = c.OldRalCode,
                    NewRalCode = c.NewRalCode
                })
                .ToList(),
            Warnings = warnings
        };

        string structured = AgentReportFormatter.FormatInstanceEdit(arguments.DryRun, plan.SegmentChanges.Count, switchedMarks.Count);
        return ToolCallResult.Structured(structured, result);
    }

    /// <summary>
    /// Inside one transaction, each type marked for switching is realigned and then updated, which
    /// matches the schema's wording that the switch happens before editing. Next, the definitions
    /// of every changed segment are realigned. Then each change applies only the parts it flags, so
    /// a segment with only a new color gets no length call. The length and paint calls get both the
    /// new and the old values. If an exception occurs before the commit, the started transaction is
    /// disposed and Revit rolls it back.
    /// </summary>
    private static int ApplyInstanceEdits(Document document, InstanceEditPlan plan, string transactionName)
    {
        ISegmentDefinitionEditService definitionEditService = Host.GetService<Func<Document, ISegmentDefinitionEditService>>()!.Invoke(document);
        ISegmentInstanceLengthEditService lengthEditService = Host.GetService<Func<Document, ISegmentInstanceLengthEditService>>()!.Invoke(document);
        ISegmentInstanceColorEditService colorEditService = Host.GetService<Func<Document, ISegmentInstanceColorEditService>>()!.Invoke(document);
        ISegmentRepository segments = Host.GetService<Func<Document, ISegmentRepository>>()!.Invoke(document);
        ISegmentDefinitionRepository definitions = Host.GetService<Func<Document, ISegmentDefinitionRepository>>()!.Invoke(document);
        PlateIndex plateIndex = Host.GetService<Func<Document, PlateIndex>>()!.Invoke(document);
        using Transaction tx = new Transaction(document, transactionName);
        tx.Start();
        foreach (SegmentDefinitionEditRequest t in plan.TypesToSwitchToUnique)
        {
            ElementRealigner.RealignDefinition(document, t.DefinitionId, segments, definitions, plateIndex);
            definitionEditService.Update(t);
        }

        ElementRealigner.RealignDefinitions(
            document,
            plan.SegmentChanges.Select(c => c.SegmentId),
            segments,
            definitions,
            plateIndex);
        foreach (InstanceEditChange c in plan.SegmentChanges)
        {
            if (c.LengthChanged)
            {
                lengthEditService.UpdateLength(c.SegmentId, c.NewLengthFeet, c.OldLengthFeet, false);
            }

            if (c.PaintChanged)
            {
                colorEditService.UpdatePaint(c.SegmentId, c.NewRalCode, c.NewColor, c.OldRalCode, c.OldColor, false);
            }
        }

        TransactionCommitter.CommitTransaction(tx, true);
        return plan.SegmentChanges.Count;
    }
}
