/*
 * Exposes the segments_get_totals MCP tool, which reports schedule-aligned counts and total
 * lengths. After the license check it reads the catalog snapshot and passes its schedule group
 * sections and excluded entries to ScheduleTotals.Compute. The summary is then mapped into
 * GetTotalsResultDto as group rows and excluded rows. Lengths arrive in fields suffixed Feet and
 * each one is converted with units.FeetToDisplay during mapping, so the result reads in the
 * project's active unit.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System.Linq;
using App.FaceCorners;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp
{
    /// <summary>
    /// <c>segments_get_totals</c>: schedule-aligned totals (count and total length) grouped by
    /// schedule group, plus a rollup of excluded segments.
    /// </summary>
    internal sealed class GetTotalsTool : McpTool<McpDocumentArguments>
    {
        private const string InputSchema = """
            {"type":"object","properties":{"document":{"type":"string","description":"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document."}}}
            """;

        private readonly SegmentsToolServices _services;

        public GetTotalsTool(SegmentsToolServices services) : base(new ToolDefinition(
            "segments_get_totals",
            "Get segment schedule totals",
            "Computes schedule-aligned counts and total lengths grouped by schedule group, " +
                "mark, length, and RAL color, plus excluded segments. Read-only.",
            InputSchema,
            new ToolAnnotations(true, false, true)))
        {
            _services = services;
        }

        protected override ToolCallResult Execute(McpDocumentArguments arguments, McpToolContext context)
        {
            // A refused call returns before the document is resolved.
            ToolCallResult? denied = _services.LicenseRefusal();
            if (denied != null)
            {
                return denied;
            }

            Autodesk.Revit.DB.Document document = _services.ResolveDocument(context, arguments.Document);
            AgentUnits units = _services.CreateUnits(document);

            CatalogSnapshot catalog = _services.ReadCatalog(document);
            // Totals come only from two parts of the snapshot, the per-group sections and the
            // excluded entries, not from the segment store.
            ScheduleTotalsSummary totals = ScheduleTotals.Compute(catalog.Data.ScheduleGroupSections, catalog.Data.ExcludedEntries);

            // Each group carries its own count and total length plus rows of mark, length and RAL
            // code. Every length and total length is converted separately, and colors become DTOs
            // through ToRgbDto.
            GetTotalsResultDto result = new()
            {
                Units = units.UnitCode,
                TotalIncludedCount = totals.TotalIncludedInstances,
                TotalIncludedLength = units.FeetToDisplay(totals.TotalIncludedLengthFeet),
                TotalExcludedCount = totals.TotalExcludedInstances,
                TotalExcludedLength = units.FeetToDisplay(totals.TotalExcludedLengthFeet),
                Groups = totals.Groups.Select(g => new TotalsGroupDto
                {
                    GroupName = g.GroupName,
                    Count = g.IncludedInstanceCount,
                    TotalLength = units.FeetToDisplay(g.TotalLengthFeet),
                    Rows = g.Rows.Select(r => new TotalsRowDto
                    {
                        TypeId = r.TypeId,
                        Mark = r.Mark,
                        Length = units.FeetToDisplay(r.LengthFeet),
                        RalCode = r.RalCode,
                        Color = SegmentsToolServices.ToRgbDto(r.Color),
                        Count = r.InstanceCount,
                        TotalLength = units.FeetToDisplay(r.TotalLengthFeet),
                    }).ToList(),
                }).ToList(),
                Excluded = totals.ExcludedRows.Select(r => new TotalsExcludedRowDto
                {
                    TypeId = r.TypeId,
                    Mark = r.Mark,
                    ScheduleGroup = r.ScheduleGroup,
                    Length = units.FeetToDisplay(r.LengthFeet),
                    RalCode = r.RalCode,
                    Color = SegmentsToolServices.ToRgbDto(r.Color),
                    Count = r.ExcludedInstanceCount,
                    TotalLength = units.FeetToDisplay(r.TotalLengthFeet),
                }).ToList(),
            };

            // The text reports only the included length and the excluded count, while the excluded
            // length appears only in the structured result.
            string text = $"Totals ({result.Units}): {result.TotalIncludedCount} included segment(s), " +
                $"total length {result.TotalIncludedLength} {result.Units}; {result.TotalExcludedCount} excluded.";

            return ToolCallResult.Structured(text, result);
        }
    }
}
