/*
 * Exposes the segments_edit_type MCP tool, which changes one catalog segment type and re-renders
 * the plates that use it. Validate rejects requests that have no identifier or that have blank
 * mark, group or RAL text. Execute then checks the license, resolves the document, converts
 * dimensions to internal values and checks mutation preconditions. It hands the stores' types and
 * items to TypeEditPlanner. Only a Ready plan goes on to the worksharing-lock check and
 * RunProtectedChange, which runs EditSegmentCommand.UpdateTypeCore for real or as a dry run. The
 * plan's deltas and the re-rendered count become an EditTypeResultDto plus a text summary.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using App.FaceCorners;
using App.Updates;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;
using Lormetra.Segments.Commands;
using Serilog;

namespace Lormetra.Segments.Mcp
{
    /// <summary>Arguments for <c>segments_edit_type</c>; document first per convention.</summary>
    internal sealed class EditTypeArguments : McpChangeArguments
    {
        /// <summary>
        /// TypeId and Mark are alternative identifiers. Validate requires at least one of them, and
        /// Execute passes both on to the planner when both are set.
        /// </summary>
        [JsonPropertyName("typeId")] public Guid? TypeId { get; set; }
        [JsonPropertyName("mark")] public string? Mark { get; set; }
        /// <summary>
        /// Null leaves the mark as it is, and Validate rejects a value that is present but blank.
        /// </summary>
        [JsonPropertyName("newMark")] public string? NewMark { get; set; }

        /// <summary>
        /// Unlike newMark, an empty string is accepted here. Execute also sends a presence flag, so
        /// an empty string reaches the planner as a value rather than being read as "unchanged".
        /// </summary>
        [JsonPropertyName("description")] public string? Description { get; set; }

        /// <summary>Length in active project units (mm or in).</summary>
        [JsonPropertyName("length")] public double? Length { get; set; }

        /// <summary>Width in active project units (mm or in).</summary>
        [JsonPropertyName("width")] public double? Width { get; set; }

        /// <summary>Thickness in active project units (mm or in).</summary>
        [JsonPropertyName("thickness")] public double? Thickness { get; set; }

        /// <summary>
        /// Like description, empty text is allowed and is paired with a presence flag in Execute.
        /// The schema describes empty text as clearing the field.
        /// </summary>
        [JsonPropertyName("unfoldedWidth")] public string? UnfoldedWidth { get; set; }
        /// <summary>
        /// scheduleGroup and ralCode have no presence flag, so null means unchanged and Validate
        /// rejects blank strings.
        /// </summary>
        [JsonPropertyName("scheduleGroup")] public string? ScheduleGroup { get; set; }
        [JsonPropertyName("ralCode")] public string? RalCode { get; set; }

        /// <summary>
        /// Unique types only: also overwrite the existing instances' lengths/RAL values with
        /// the new type defaults.
        /// </summary>
        [JsonPropertyName("applyToAllInstances")]
        public bool ApplyToAllInstances { get; set; }
    }

    /// <summary>
    /// <c>segments_edit_type</c>: edits one catalog type and re-renders its plates.
    /// dryRun default is true: the change runs and is rolled back, the model stays as it
    /// was, and the tool reports what would change. dryRun=false applies.
    /// </summary>
    internal sealed class EditTypeTool : McpTool<EditTypeArguments>
    {
        /// <summary>
        /// The JSON Schema advertised to clients mirrors EditTypeArguments. Execute still checks
        /// each dimension itself through AgentUnits.TryValidateDimension.
        /// </summary>
        private const string InputSchema = """
            {"type":"object","properties":{"document":{"type":"string","description":"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document."},"dryRun":{"type":"boolean","default":true,"description":"true (default): the change runs and is rolled back, the model stays as it was, and the result reports what would change. false: apply the change; set dryRun=false only after the user has seen the dry-run report."},"typeId":{"type":"string","format":"uuid","description":"Catalog typeId to edit (alternative to mark)."},"mark":{"type":"string","description":"Current catalog mark of the type to edit (alternative to typeId)."},"newMark":{"type":"string","description":"New unique mark for the type."},"description":{"type":"string","description":"New description text (pass empty string to clear)."},"length":{"type":"number","exclusiveMinimum":0,"description":"New length in active project units (mm or in)."},"width":{"type":"number","exclusiveMinimum":0,"description":"New width in active project units (mm or in)."},"thickness":{"type":"number","exclusiveMinimum":0,"description":"New thickness in active project units (mm or in)."},"unfoldedWidth":{"type":"string","description":"New unfolded width schedule text (pass empty string to clear)."},"scheduleGroup":{"type":"string","description":"New schedule group name."},"ralCode":{"type":"string","description":"New RAL Classic paint code (e.g. '7024' or 'RAL 9010')."},"applyToAllInstances":{"type":"boolean","default":false,"description":"For Unique types, also overwrite existing instance lengths/RAL values with the new type defaults."}}}
            """;

        private readonly SegmentsToolServices _services;

        public EditTypeTool(SegmentsToolServices services) : base(new ToolDefinition(
            "segments_edit_type",
            "Edit segment type",
            "Edits a segment catalog type and re-renders its plates. Changes the model. Call " +
                "without dryRun first: the change runs and is rolled back, and you get a report of what " +
                "would change. Show the report to the user, then call again with dryRun=false to apply.",
            InputSchema,
            new ToolAnnotations(false, true, true)))
        {
            _services = services;
        }

        /// <summary>
        /// Checks only the shape of the arguments, without touching a document. For example, mark "
        /// " with no typeId fails the first check, while an omitted newMark passes.
        /// </summary>
        protected override void Validate(EditTypeArguments arguments)
        {
            if (arguments.TypeId == null && string.IsNullOrWhiteSpace(arguments.Mark))
            {
                throw new McpInvalidParamsException("Specify 'typeId' or 'mark' to identify the segment type.");
            }

            if (arguments.NewMark != null && string.IsNullOrWhiteSpace(arguments.NewMark))
            {
                throw new McpInvalidParamsException("Parameter 'newMark' must not be empty.");
            }

            if (arguments.ScheduleGroup != null && string.IsNullOrWhiteSpace(arguments.ScheduleGroup))
            {
                throw new McpInvalidParamsException("Parameter 'scheduleGroup' must not be empty.");
            }

            if (arguments.RalCode != null && string.IsNullOrWhiteSpace(arguments.RalCode))
            {
                throw new McpInvalidParamsException("Parameter 'ralCode' must not be empty.");
            }
        }

        protected override ToolCallResult Execute(EditTypeArguments arguments, McpToolContext context)
        {
            // A non-null refusal is returned unchanged, so no document is resolved for a refused
            // call.
            ToolCallResult? denied = _services.LicenseRefusal();
            if (denied != null)
            {
                return denied;
            }

            Document document = _services.ResolveDocument(context, arguments.Document);
            AgentUnits units = _services.CreateUnits(document);

            // Each given dimension is converted to an internal value before the planner sees it.
            // An invalid value throws McpInvalidParamsException here, before mutation
            // preconditions are checked.
            double? length = ValidateDimension(arguments.Length, "length", units);
            double? width = ValidateDimension(arguments.Width, "width", units);
            double? thickness = ValidateDimension(arguments.Thickness, "thickness", units);

            // Dry runs enforce the same preconditions as applied changes.
            if (!_services.TryCheckMutationPreconditions(document, requireParametersReady: true, out string? refusalCode, out string? refusalMessage))
            {
                // The failed check's code and message are returned as a refusal before any
                // planning or transaction.
                return SegmentsToolServices.Refused(refusalCode!, refusalMessage!);
            }

            DocumentContext docContext = _services.GetContext(document);
            // The planner receives both full lists, and items is reused below to find the target
            // type's plates.
            IReadOnlyList<SegmentDefinition> types = docContext.GetProfileStore().GetAll();
            IReadOnlyList<Segment> items = docContext.GetSegmentStore().GetAll();

            // Description and UnfoldedWidth are the only fields sent with a presence flag. A
            // request with description "" gives ("", true) and an omitted one gives (null, false),
            // so clearing can be told apart from leaving alone. Dimensions go in as the converted
            // internal values, not the raw arguments.
            TypeEditInput request = new(
                arguments.TypeId,
                arguments.Mark,
                arguments.NewMark,
                arguments.Description,
                arguments.Description != null,
                length,
                width,
                thickness,
                arguments.UnfoldedWidth,
                arguments.UnfoldedWidth != null,
                arguments.ScheduleGroup,
                arguments.RalCode,
                arguments.ApplyToAllInstances);

            // Plan receives only the snapshots, the request and the units, never the Document, so
            // the model is first touched inside RunProtectedChange.
            TypeEditPlan plan = TypeEditPlanner.Plan(types, items, request, units);

            // Every outcome other than Ready ends here, before any transaction starts. Refusal
            // outcomes go out as refusals, and the rest come back as structured results without
            // changes.
            if (plan.Outcome != TypeEditOutcome.Ready)
            {
                // The outcome enum's name doubles as the refusal code, and also as the message
                // when the plan carries none.
                if (ChangeOutcomes.IsRefusal(plan.Outcome.ToString()))
                {
                    return SegmentsToolServices.Refused(plan.Outcome.ToString(), plan.Message ?? plan.Outcome.ToString());
                }

                // When the planner resolved no target, typeId and mark echo the caller's arguments
                // instead.
                return OutcomeResult(
                    plan.Outcome.ToString(),
                    arguments.DryRun,
                    units.UnitCode,
                    plan.TargetDefinition?.Id ?? arguments.TypeId,
                    plan.TargetDefinition?.Mark ?? arguments.Mark,
                    plan.Message ?? plan.Outcome.ToString());
            }

            // A Ready plan is expected to carry its target, and its Id selects the plates below.
            SegmentDefinition target = plan.TargetDefinition!;

            // Ensure runs first so the plate index can map segment ids to Revit element ids for
            // the lock check.
            docContext.GetPlateIndex().Ensure(document, Host.GetService<ElementLinker>());
            // The sequence is lazy and is evaluated when HasWorksharingLocks enumerates it. It
            // keeps segments of the target type that have a mapped plate, then looks the ElementId
            // up again to project it.
            IEnumerable<ElementId> instanceIds = items
                .Where(i => i.DefinitionId == target.Id
                    && docContext.GetPlateIndex().TryGetElementId(i.Id, out _))
                .Select(i => docContext.GetPlateIndex().TryGetElementId(i.Id, out ElementId id)
                    ? id : ElementId.InvalidElementId);
            // If any plate of this type is checked out by another user, the whole edit is refused
            // before a transaction starts, and the blocking id is named in the message.
            if (_services.HasWorksharingLocks(document, instanceIds, out long blockingElementId))
            {
                return SegmentsToolServices.Refused(
                    "CheckedOutByOtherUser",
                    $"Plate ElementId {blockingElementId} is checked out by another user.");
            }

            Serilog.ILogger logger = _services.GetLogger();
            // The name uses the type's current mark, so after a rename the undo entry still
            // carries the old mark.
            string undoName = "Lormetra Segments: edit type " + target.Mark;
            // This report is passed into RunProtectedChange. It is read afterwards for warnings,
            // or handed to NotCommitted when the commit fails.
            ChangeReport metricReport = new();
            int rerendered;
            try
            {
                // The same delegate runs for dry and real runs, so a dry run still returns the
                // count that an apply would re-render. throwIfNotCommitted: true means an
                // uncommitted change surfaces through the catch below, which maps a
                // TransactionCommitException to a NotCommitted result together with the collected
                // report.
                rerendered = _services.RunProtectedChange<int>(document, undoName, arguments.DryRun,
                    () => EditSegmentCommand.UpdateTypeCore(
                        document, plan.Request, target.Mark, logger, undoName,
                        throwIfNotCommitted: true),
                    metricReport);
            }
            catch (TransactionCommitException ex)
            {
                return SegmentsToolServices.NotCommitted(ex, metricReport);
            }

            // Warnings come only from the metric report filled during the change.
            List<string> warnings = metricReport.ToMessages().ToList();

            // Outcome is "WouldApply" for a dry run and "Applied" otherwise. Mark comes from the
            // planned request rather than target.Mark. Changes holds one entry per planned delta,
            // with its old and new values.
            EditTypeResultDto result = new()
            {
                Outcome = arguments.DryRun ? "WouldApply" : "Applied",
                DryRun = arguments.DryRun,
                Units = units.UnitCode,
                TypeId = target.Id,
                Mark = plan.Request.Mark,
                AffectedInstances = rerendered,
                OverwrittenInstanceValues = plan.OverwrittenInstanceValueCount,
                Changes = plan.Deltas.Select(d => new FieldDeltaDto { Field = d.Field, OldValue = d.OldValue, NewValue = d.NewValue }).ToList(),
                Warnings = warnings,
            };

            // The text summary passes Ready here, because every other outcome has already returned
            // above.
            return ToolCallResult.Structured(
                AgentReportFormatter.FormatTypeEdit(arguments.DryRun, TypeEditOutcome.Ready, plan.Request.Mark, rerendered, plan.OverwrittenInstanceValueCount, plan.Deltas.Count),
                result);
        }

        /// <summary>
        /// Null means the dimension was not given and stays null. Otherwise the converted internal
        /// value replaces the display value, so the planner never sees project units.
        /// </summary>
        private static double? ValidateDimension(double? value, string name, AgentUnits units)
        {
            if (value == null)
            {
                return null;
            }

            if (!units.TryValidateDimension(name, value.Value, out double internalValue, out string error))
            {
                throw new McpInvalidParamsException(error);
            }

            return internalValue;
        }

        /// <summary>
        /// Builds the result for plans that are neither Ready nor a refusal. Only outcome, dryRun,
        /// units, typeId and mark are filled, and the change and count fields keep their defaults.
        /// </summary>
        private static ToolCallResult OutcomeResult(string outcome, bool dryRun, string unitCode, Guid? typeId, string mark, string message)
        {
            return ToolCallResult.Structured(
                message,
                new EditTypeResultDto { Outcome = outcome, DryRun = dryRun, Units = unitCode, TypeId = typeId, Mark = mark });
        }
    }
}
