/*
 * Lists the placed segment instances of one Revit document as a page of structured results for an
 * MCP client. Validate checks the offset and limit bounds, and Execute builds the answer. Execute
 * first checks the license, then resolves the document, reads every segment item and hands them to
 * SegmentListQuery.FilterSegments for filtering and paging. It maps each item on the returned page
 * to a SegmentInstanceDto, converting each length and coordinate to the document's display units.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Mcp;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// MCP tool that lists placed segment instances: effective length, RAL color,
/// schedule inclusion, and plate element ids. Read-only with offset paging.
/// </summary>
internal sealed class ListSegmentsTool : McpTool<ListSegmentsArguments>
{
    /// <summary>
    /// JSON Schema advertised to clients. Validate enforces the same offset and limit bounds in
    /// code, so changing a bound here needs the same change there.
    /// </summary>
    private const string InputSchema =
        "{\"type\":\"object\",\"properties\":{" +
        "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}," +
        "\"marks\":{\"type\":\"array\",\"items\":{\"type\":\"string\"},\"description\":\"Filter by catalog marks.\"}," +
        "\"typeIds\":{\"type\":\"array\",\"items\":{\"type\":\"string\",\"format\":\"uuid\"},\"description\":\"Filter by catalog type GUIDs.\"}," +
        "\"scheduleGroup\":{\"type\":\"string\",\"description\":\"Optional schedule group filter.\"}," +
        "\"includedInSchedule\":{\"type\":\"boolean\",\"description\":\"Optional filter by Include in schedule parameter.\"}," +
        "\"text\":{\"type\":\"string\",\"description\":\"Optional case-insensitive filter matching mark or description.\"}," +
        "\"offset\":{\"type\":\"integer\",\"minimum\":0,\"default\":0}," +
        "\"limit\":{\"type\":\"integer\",\"minimum\":1,\"maximum\":500,\"default\":100}}}";

    /// <summary>
    /// Shared helper that supplies the license check, document resolution, unit conversion and the
    /// segment reader.
    /// </summary>
    private readonly SegmentsToolServices _services;

    /// <summary>
    /// The annotations mark the tool as read-only and non-destructive, which matches Execute: it
    /// only reads and maps data.
    /// </summary>
    public ListSegmentsTool(SegmentsToolServices services) : base(new ToolDefinition(
        name: "segments_list_segments",
        title: "List segment instances",
        description:
            "Lists placed segment instances with effective length, RAL color, schedule inclusion, and plate ElementIds. Read-only.",
        inputSchemaJson: InputSchema,
        annotations: new ToolAnnotations(readOnlyHint: true, destructiveHint: false, openWorldHint: true)))
    {
        _services = services;
    }

    protected override void Validate(ListSegmentsArguments arguments)
    {
        if (arguments.Offset < 0)
        {
            throw new McpInvalidParamsException("Parameter 'offset' must be non-negative.");
        }

        // Rejects 0 and 501 but accepts 1 and 500, the range the schema states.
        if (arguments.Limit is < 1 or > 500)
        {
            throw new McpInvalidParamsException("Parameter 'limit' must be between 1 and 500.");
        }
    }

    protected override ToolCallResult Execute(ListSegmentsArguments arguments, McpToolContext context)
    {
        // Runs before any document access, so an unlicensed call returns the refusal as a normal
        // tool result and reads nothing.
        var refusal = _services.LicenseRefusal();
        if (refusal != null)
        {
            return refusal;
        }

        // Passes the title on as given. The schema describes an omitted title as meaning the
        // active document.
        var document = _services.ResolveDocument(context, arguments.Document);
        // Units come from the same document as the segments, so every converted value in the reply
        // shares one unit code.
        var units = _services.CreateUnits(document);
        var segments = _services.ReadSegmentItems(document);
        // Passes every filter and the paging values through unchanged. The page's TotalCount,
        // Offset, Limit and Truncated are echoed into the result as they come back.
        var page = SegmentListQuery.FilterSegments(
            segments, arguments.Marks, arguments.TypeIds, arguments.ScheduleGroup, arguments.IncludedInSchedule, arguments.Text,
            arguments.Offset, arguments.Limit);

        // Length, overlap, side offset and all three start-point coordinates go through
        // FeetToDisplay. Ids, strings, flags and the RAL code are copied as they are.
        var resultDto = new ListSegmentsResultDto
        {
            Units = units.UnitCode,
            TotalCount = page.TotalCount,
            Offset = page.Offset,
            Limit = page.Limit,
            Truncated = page.Truncated,
            Segments = page.Items.Select(s => new SegmentInstanceDto
            {
                SegmentId = s.SegmentId,
                PlateElementId = s.PlateElementId,
                TypeId = s.TypeId,
                Mark = s.Mark,
                Description = s.Description,
                Length = units.FeetToDisplay(s.LengthFeet),
                RalCode = s.RalCode,
                Color = SegmentsToolServices.ToRgbDto(s.Color),
                IsWidthMirrored = s.IsWidthMirrored,
                Overlap = units.FeetToDisplay(s.OverlapFeet),
                SideOffset = units.FeetToDisplay(s.SideOffsetFeet),
                IncludedInSchedule = s.IncludedInSchedule,
                ScheduleGroup = s.ScheduleGroup,
                StartPoint = new PointDto
                {
                    X = units.FeetToDisplay(s.StartPoint.X),
                    Y = units.FeetToDisplay(s.StartPoint.Y),
                    Z = units.FeetToDisplay(s.StartPoint.Z),
                },
            }).ToList(),
        };

        // The summary counts only the items on this page against TotalCount. For example, 50 items
        // with a total of 250 in mm gives "Returned 50 of 250 segment instance(s) in mm.".
        return ToolCallResult.Structured(
            $"Returned {resultDto.Segments.Count} of {resultDto.TotalCount} segment instance(s) in {resultDto.Units}.",
            resultDto);
    }
}
