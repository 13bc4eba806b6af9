/*
 * Implements the segments_select tool. Arguments are validated, then the licence is checked, then
 * the requested ids or catalog mark are resolved against the stored segments. Each resolved
 * segment is mapped through the plate index to a Revit element. The found elements replace the
 * current selection and, when zoom is on, the view is moved to them. Three id lists let a caller
 * tell unknown segments apart from known ones that have no plate element.
 */
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using App.FaceCorners;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Revit;
using Lormetra.Mcp.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Segments.Mcp;

internal sealed class SelectSegmentsArguments : McpDocumentArguments
{
    [System.Text.Json.Serialization.JsonPropertyName("segmentIds")]
    public List<Guid> SegmentIds { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("mark")]
    public string Mark { get; set; }

    /// <summary>
    /// Defaults to true, so an omitted zoom flag still moves the view; the schema advertises the
    /// same default.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("zoom")]
    public bool Zoom { get; set; } = true;
}

/// <summary>
/// segments_select — highlight placed segment plates by segmentId (up to 200)
/// or by catalog mark, optionally zooming the view to them. Selection and view
/// state only; no model changes.
/// </summary>
internal sealed class SelectSegmentsTool : McpTool<SelectSegmentsArguments>
{
    /// <summary>
    /// Caps both explicit id lists, which Validate rejects when too long, and mark results, which
    /// ResolveTargetIds truncates. The schema's maxItems repeats 200 as a literal and must be
    /// changed along with this value.
    /// </summary>
    public const int MaxIds = 200;

    private const string InputSchema =
        "{\"type\":\"object\",\"properties\":{"
        + "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"},"
        + "\"segmentIds\":{\"type\":\"array\",\"items\":{\"type\":\"string\",\"format\":\"uuid\"},\"minItems\":1,\"maxItems\":200,\"description\":\"Placed segment GUIDs from segments_list_segments.\"},"
        + "\"mark\":{\"type\":\"string\",\"description\":\"Catalog mark to select all of its placed segments (alternative to segmentIds).\"},"
        + "\"zoom\":{\"type\":\"boolean\",\"default\":true,\"description\":\"Zoom the active view to the selected plates.\"}"
        + "}}";

    private readonly SegmentsToolServices _services;

    /// <summary>
    /// Annotated as not read-only because it replaces the user's selection and may move the view,
    /// even though the model is unchanged.
    /// </summary>
    public SelectSegmentsTool(SegmentsToolServices services)
        : base(new ToolDefinition(
            "segments_select",
            "Select segments in Revit",
            "Selects placed segment plates in Revit by segmentIds (up to 200) or by catalog mark and optionally zooms to them. Does not change the model, but replaces the user's current selection and may move the view.",
            InputSchema,
            new ToolAnnotations(readOnly: false, destructive: false, openWorld: true)))
    {
        _services = services;
    }

    protected override void Validate(SelectSegmentsArguments arguments)
    {
        // An empty segmentIds list counts as absent, so a call with [] plus a mark selects by
        // mark.
        bool hasIds = arguments.SegmentIds != null && arguments.SegmentIds.Count > 0;
        bool hasMark = !string.IsNullOrWhiteSpace(arguments.Mark);

        if (!hasIds && !hasMark)
        {
            throw new McpInvalidParamsException("Specify either 'segmentIds' (1..200) or 'mark'.");
        }

        // A call that gives both ids and a mark passes validation; ResolveTargetIds then uses the
        // ids and ignores the mark.
        if (arguments.SegmentIds != null && arguments.SegmentIds.Count > MaxIds)
        {
            throw new McpInvalidParamsException($"At most {MaxIds} segmentIds may be selected at once.");
        }
    }

    protected override ToolCallResult Execute(SelectSegmentsArguments arguments, McpToolContext context)
    {
        ToolCallResult licenseRefusal = _services.LicenseRefusal();
        if (licenseRefusal != null)
        {
            return licenseRefusal;
        }

        Document document = _services.ResolveDocument(context, arguments.Document);
        UIDocument uiDocument = _services.ResolveUIDocument(context, document);

        DocumentContext docContext = _services.GetContext(document);
        // Ensuring the plate index here keeps the per-segment element lookups below current.
        docContext.GetPlateIndex().Ensure(document, Host.GetService<ElementLinker>());

        List<Guid> targetIds = ResolveTargetIds(arguments, docContext, out List<Guid> missingIds);

        var elementIds = new List<ElementId>();
        var selectedSegmentIds = new List<Guid>();
        var unrenderedSegmentIds = new List<Guid>();
        foreach (Guid segmentId in targetIds)
        {
            // A segment counts as selected only if the index maps it to an element id and that
            // element still exists; otherwise it goes to the unrendered list.
            if (docContext.GetPlateIndex().TryGetElementId(segmentId, out ElementId plateId)
                && document.GetElement(plateId) != null)
            {
                elementIds.Add(plateId);
                selectedSegmentIds.Add(segmentId);
            }
            else
            {
                unrenderedSegmentIds.Add(segmentId);
            }
        }

        // The selection is replaced even when nothing matched, so an empty element list clears the
        // user's current selection.
        uiDocument.Selection.SetElementIds(elementIds);
        bool zoomed = false;
        // Zoomed is reported true only when zoom was requested and at least one plate was found.
        if (arguments.Zoom && elementIds.Count > 0)
        {
            uiDocument.ShowElements(elementIds);
            zoomed = true;
        }

        var resultDto = new SelectResultDto
        {
            SelectedSegmentIds = selectedSegmentIds,
            SelectedPlateElementIds = elementIds.Select(id => id.Value).ToList(),
            MissingSegmentIds = missingIds,
            UnrenderedSegmentIds = unrenderedSegmentIds,
            Zoomed = zoomed
        };

        string message = elementIds.Count > 0
            ? $"Selected {elementIds.Count} segment plate(s) in '{document.Title}'."
            : "No rendered segment plates matched the selection criteria.";

        return ToolCallResult.Structured(message, resultDto);
    }

    /// <summary>
    /// Returns the stored segment ids to try, de-duplicated and in request order, and puts ids
    /// absent from the segment store into missingIds. For example, [A, A, X] with only A stored
    /// yields [A] and missing [X].
    /// </summary>
    private static List<Guid> ResolveTargetIds(
        SelectSegmentsArguments arguments,
        DocumentContext docContext,
        out List<Guid> missingIds)
    {
        missingIds = new List<Guid>();
        IReadOnlyList<Segment> placedSegments = docContext.GetSegmentStore().GetAll();
        Dictionary<Guid, Segment> placedById = placedSegments.ToDictionary(s => s.Id);

        if (arguments.SegmentIds is { Count: > 0 })
        {
            var resolved = new List<Guid>(arguments.SegmentIds.Count);
            var seen = new HashSet<Guid>();
            foreach (Guid id in arguments.SegmentIds)
            {
                if (!seen.Add(id))
                {
                    continue;
                }

                if (placedById.ContainsKey(id))
                {
                    resolved.Add(id);
                }
                else
                {
                    missingIds.Add(id);
                }
            }

            return resolved;
        }

        // In mark mode missingIds stays empty, and an unknown mark gives an empty target list,
        // which Execute reports as no match.
        SegmentDefinition definition = SegmentDefinitionCatalogLookup.FindByMark(arguments.Mark, docContext.GetProfileStore().GetAll());
        if (definition == null)
        {
            return new List<Guid>();
        }

        // Only the first 200 segments of the mark, in segment-store order, are returned; the rest
        // are neither selected nor reported.
        return placedSegments
            .Where(s => s.DefinitionId == definition.Id)
            .Select(s => s.Id)
            .Take(MaxIds)
            .ToList();
    }
}
