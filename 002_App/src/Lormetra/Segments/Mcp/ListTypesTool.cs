/*
 * Lists the segment types of a document's catalog as a page of structured results. Validate checks
 * the paging bounds. Execute checks the license, resolves the document and turns each catalog
 * entry into a SegmentTypeCatalogItem. SegmentListQuery.FilterTypes then filters and pages those
 * items, and each item on the page becomes a SegmentTypeDto with its dimensions converted to the
 * document's display units.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Mcp;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// MCP tool that lists segment types from the model catalog: length mode, dimensions in project units,
/// RAL color, schedule group, custom-image availability, and instance count. Read-only.
/// </summary>
internal sealed class ListTypesTool : McpTool<ListTypesArguments>
{
    /// <summary>
    /// Offers only a text filter and a schedule-group filter, plus the same offset and limit bounds
    /// that Validate enforces.
    /// </summary>
    private const string InputSchema =
        "{\"type\":\"object\",\"properties\":{" +
        "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}," +
        "\"text\":{\"type\":\"string\",\"description\":\"Optional case-insensitive filter matching mark or description.\"}," +
        "\"scheduleGroup\":{\"type\":\"string\",\"description\":\"Optional exact schedule group name.\"}," +
        "\"offset\":{\"type\":\"integer\",\"minimum\":0,\"default\":0}," +
        "\"limit\":{\"type\":\"integer\",\"minimum\":1,\"maximum\":500,\"default\":100}}}";

    private readonly SegmentsToolServices _services;

    public ListTypesTool(SegmentsToolServices services) : base(new ToolDefinition(
        name: "segments_list_types",
        title: "List segment types",
        description:
            "Lists segment types from the model catalog with dimensions in project units (mm or in), RAL color, schedule group, and instance count. Read-only.",
        inputSchemaJson: InputSchema,
        annotations: new ToolAnnotations(readOnlyHint: true, destructiveHint: false, openWorldHint: true)))
    {
        _services = services;
    }

    protected override void Validate(ListTypesArguments arguments)
    {
        if (arguments.Offset < 0)
        {
            throw new McpInvalidParamsException("Parameter 'offset' must be non-negative.");
        }

        if (arguments.Limit is < 1 or > 500)
        {
            throw new McpInvalidParamsException("Parameter 'limit' must be between 1 and 500.");
        }
    }

    protected override ToolCallResult Execute(ListTypesArguments arguments, McpToolContext context)
    {
        // Checked before the document is touched, so an unlicensed call returns the refusal result
        // and reads nothing.
        var refusal = _services.LicenseRefusal();
        if (refusal != null)
        {
            return refusal;
        }

        var document = _services.ResolveDocument(context, arguments.Document);
        // Conversion uses this document's units, so all dimensions in the reply share one unit
        // code.
        var units = _services.CreateUnits(document);
        // Flattens each catalog entry into a record that pairs its definition fields with the
        // entry's InstanceCount. HasImage is false when ImagePath is null, empty or whitespace,
        // such as "  ".
        var types = _services.ReadCatalog(document).Entries.Select(entry =>
        {
            var definition = entry.Definition;
            return new SegmentTypeCatalogItem(definition.Id, definition.Mark, definition.Description, definition.LengthInheritanceMode,
                definition.Dimensions.Length, definition.Dimensions.Width, definition.Dimensions.Thickness, definition.UnfoldedWidth,
                definition.ScheduleGroup, definition.RalCode, definition.ConstructionColor,
                !string.IsNullOrWhiteSpace(definition.ImagePath), entry.InstanceCount);
        }).ToList();
        // Filtering and paging run on the flattened records, after the whole catalog has been read
        // and converted.
        var page = SegmentListQuery.FilterTypes(types, arguments.Text, arguments.ScheduleGroup, arguments.Offset, arguments.Limit);

        // LengthMode is the enum's ToString name. UnfoldedWidth is copied as given, while Length,
        // Width and Thickness go through FeetToDisplay.
        var resultDto = new ListTypesResultDto
        {
            Units = units.UnitCode,
            TotalCount = page.TotalCount,
            Offset = page.Offset,
            Limit = page.Limit,
            Truncated = page.Truncated,
            Types = page.Items.Select(t => new SegmentTypeDto
            {
                TypeId = t.TypeId,
                Mark = t.Mark,
                Description = t.Description,
                LengthMode = t.LengthInheritanceMode.ToString(),
                Length = units.FeetToDisplay(t.LengthFeet),
                Width = units.FeetToDisplay(t.WidthFeet),
                Thickness = units.FeetToDisplay(t.ThicknessFeet),
                UnfoldedWidth = t.UnfoldedWidth,
                ScheduleGroup = t.ScheduleGroup,
                RalCode = t.RalCode,
                Color = SegmentsToolServices.ToRgbDto(t.Color),
                HasImage = t.HasImage,
                SegmentCount = t.InstanceCount,
            }).ToList(),
        };

        // Reports the count on this page against TotalCount, in the unit code taken from the
        // document.
        return ToolCallResult.Structured(
            $"Returned {resultDto.Types.Count} of {resultDto.TotalCount} segment type(s) in {resultDto.Units}.",
            resultDto);
    }
}
