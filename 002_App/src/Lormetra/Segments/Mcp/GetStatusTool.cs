/*
 * Exposes the read-only segments_get_status MCP tool, which gathers license status, document
 * flags, units, parameter readiness, catalog and segment counts, schedule groups and hub state
 * into one GetStatusResultDto. Each figure comes from a SegmentsToolServices read of the resolved
 * document, and a one-line text summary is built from the same result.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System.Collections.Generic;
using System.Linq;
using App.FaceCorners;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp
{
    /// <summary>
    /// <c>segments_get_status</c>: panel-free readiness and overview of Lormetra.Segments in a
    /// document.
    /// </summary>
    internal sealed class GetStatusTool : McpTool<McpDocumentArguments>
    {
        private const string InputSchema = """
            {"type":"object","properties":{"document":{"type":"string","description":"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document."}}}
            """;

        private readonly SegmentsToolServices _services;

        public GetStatusTool(SegmentsToolServices services) : base(new ToolDefinition(
            "segments_get_status",
            "Get Segments status",
            "Reports Lormetra.Segments license status, active project units (mm or in), " +
                "catalog counts, schedule groups, parameter readiness, and hub state. Read-only.",
            InputSchema,
            new ToolAnnotations(true, false, true)))
        {
            _services = services;
        }

        /// <summary>
        /// Unlike EditTypeTool, ExportScheduleTool and GetTotalsTool, this method makes no
        /// LicenseRefusal check. Status therefore still answers when unlicensed and reports the
        /// license state in the result instead.
        /// </summary>
        protected override ToolCallResult Execute(McpDocumentArguments arguments, McpToolContext context)
        {
            Autodesk.Revit.DB.Document document = _services.ResolveDocument(context, arguments.Document);
            AgentUnits units = _services.CreateUnits(document);
            LicenseStatusDto license = _services.GetLicenseStatus();

            CatalogSnapshot typeCatalog = _services.ReadCatalog(document);
            IReadOnlyList<SegmentInstanceQueryItem> items = _services.ReadSegmentItems(document);
            // The excluded count is derived as total minus included, so 12 items with 9 included
            // report 3 excluded.
            int includedSegmentCount = items.Count(s => s.IncludedInSchedule);

            // TypeCount counts catalog entries and SegmentCount counts every segment item.
            // Schedule groups are copied field by field from the catalog snapshot into DTOs.
            GetStatusResultDto result = new()
            {
                PluginVersion = PluginInfo.GetVersion(),
                License = license,
                Document = document.Title,
                IsReadOnly = document.IsReadOnly,
                IsWorkshared = document.IsWorkshared,
                Units = units.UnitCode,
                ParametersReady = _services.AreParametersReady(document),
                TypeCount = typeCatalog.Entries.Count,
                SegmentCount = items.Count,
                IncludedInScheduleCount = includedSegmentCount,
                ExcludedFromScheduleCount = items.Count - includedSegmentCount,
                ScheduleGroups = typeCatalog.ScheduleGroups.Select(g => new ScheduleGroupStatusDto
                {
                    GroupName = g.GroupName,
                    TypeCount = g.TypeCount,
                    IncludedPlateCount = g.IncludedPlateCount,
                    ViewExists = g.ViewExists,
                    ViewScheduleName = g.ViewScheduleName,
                }).ToList(),
                Hub = _services.GetHubStatus(document),
            };

            // The text leaves out schedule groups, parameter readiness and hub state, which appear
            // only in the structured result.
            string text = "Lormetra.Segments " + result.PluginVersion + " on '" + result.Document + "' (" + result.Units + "): " +
                result.TypeCount + " type(s), " + result.SegmentCount + " segment(s) " +
                "(" + result.IncludedInScheduleCount + " in schedule, " + result.ExcludedFromScheduleCount + " excluded), " +
                "license " + result.License.Status + ".";

            return ToolCallResult.Structured(text, result);
        }
    }
}
