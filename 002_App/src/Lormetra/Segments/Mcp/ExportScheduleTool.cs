/*
 * Exposes the segments_export_schedule MCP tool, which copies existing segment schedules from a
 * Revit document into a new .xlsx workbook without changing the model. Validate limits the
 * optional folder to what ExportFileName.IsAllowedFolder accepts. Execute checks the license and
 * picks schedules either from the requested group names or from all discovered groups. It returns
 * an error result if any requested group lacks a schedule or if nothing is left to export.
 * Otherwise it builds the workbook with SegmentsXlsx from the schedules and the document's profile
 * and segment stores, and writes it to a fresh path with FileMode.CreateNew.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using Autodesk.Revit.DB;
using ClosedXML.Excel;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;
using Lormetra.Segments.Commands;
using App.FaceCorners;
using App.Updates;

namespace Lormetra.Segments.Mcp
{
    /// <summary>Arguments for <c>segments_export_schedule</c>; document first per convention.</summary>
    internal sealed class ExportScheduleArguments : McpDocumentArguments
    {
        /// <summary>Optional schedule group names to export. Empty/absent exports all existing segment schedules.</summary>
        [JsonPropertyName("groups")]
        public List<string>? Groups { get; set; }

        /// <summary>Optional local folder path. Absent means Documents\Lormetra\Segments\Exports.</summary>
        [JsonPropertyName("folder")]
        public string? Folder { get; set; }
    }

    /// <summary>
    /// <c>segments_export_schedule</c>: exports existing segment schedules into a new .xlsx
    /// file without modifying model state. Output is local-only and never overwrites an existing file.
    /// </summary>
    internal sealed class ExportScheduleTool : McpTool<ExportScheduleArguments>
    {
        private const string InputSchema = """
            {"type":"object","properties":{"document":{"type":"string","description":"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document."},"groups":{"type":"array","items":{"type":"string"},"description":"Schedule group names to export. Omit to export all existing segment schedules."},"folder":{"type":"string","description":"Optional local absolute output folder path. Defaults to Documents\\Lormetra\\Segments\\Exports."}}}
            """;

        private readonly SegmentsToolServices _services;

        public ExportScheduleTool(SegmentsToolServices services) : base(new ToolDefinition(
            "segments_export_schedule",
            "Export segment schedules to Excel",
            "Exports existing Revit segment schedules into a new .xlsx file in " +
                "Documents\\Lormetra\\Segments\\Exports or a specified local folder. Never overwrites " +
                "existing files and does not modify the model.",
            InputSchema,
            new ToolAnnotations(false, false, false)))
        {
            _services = services;
        }

        /// <summary>
        /// Only the folder is checked here, while group names are matched against the document in
        /// Execute.
        /// </summary>
        protected override void Validate(ExportScheduleArguments arguments)
        {
            if (arguments.Folder != null &&
                !ExportFileName.IsAllowedFolder(arguments.Folder))
            {
                throw new McpInvalidParamsException(
                    "Parameter 'folder' must be a local absolute path (drive letter + path, no UNC shares).");
            }
        }

        protected override ToolCallResult Execute(ExportScheduleArguments arguments, McpToolContext context)
        {
            ToolCallResult? denied = _services.LicenseRefusal();
            if (denied != null)
            {
                return denied;
            }

            Document document = _services.ResolveDocument(context, arguments.Document);
            // The discovered list is only used when no groups are requested.
            IReadOnlyList<SegmentScheduleGroupInfo> discovered = CreateScheduleCommand.DiscoverGroups(document);

            // Resolve export scope.
            List<(string GroupName, ViewSchedule Schedule)> toExport = new();
            // This holds requested names that have no existing schedule. Any entry here turns the
            // whole call into an error, even if other groups were found.
            List<string> missingGroups = new();

            List<string>? requested = arguments.Groups;
            if (requested != null && requested.Count > 0)
            {
                // Names are deduplicated case-insensitively after trimming and blank entries are
                // skipped, so ["Roof", " roof ", ""] looks up one group.
                HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
                foreach (string raw in requested)
                {
                    if (string.IsNullOrWhiteSpace(raw))
                    {
                        continue;
                    }

                    string group = raw.Trim();
                    if (!seen.Add(group))
                    {
                        continue;
                    }

                    ViewSchedule? schedule = CreateScheduleCommand.FindExisting(document, group);
                    if (schedule == null)
                    {
                        missingGroups.Add(group);
                    }
                    else
                    {
                        // The schedule's own Name is recorded, so ExportedGroups lists schedule
                        // names rather than the requested text.
                        toExport.Add((schedule.Name, schedule));
                    }
                }
            }
            else
            {
                // Groups are ordered case-insensitively by name, so toExport reaches SegmentsXlsx
                // in a stable order. Discovered groups without a schedule are skipped silently
                // here, unlike requested ones.
                foreach (SegmentScheduleGroupInfo group in
                    discovered.OrderBy(g => g.GroupName, StringComparer.OrdinalIgnoreCase))
                {
                    ViewSchedule? schedule = CreateScheduleCommand.FindExisting(document, group.GroupName);
                    if (schedule != null)
                    {
                        toExport.Add((schedule.Name, schedule));
                    }
                }
            }

            // Missing requested groups take priority in the message. Either case returns before
            // any folder or file is created.
            if (missingGroups.Count > 0 || toExport.Count == 0)
            {
                string reason = missingGroups.Count > 0
                    ? "Missing Revit schedule(s) for group(s): " + string.Join(", ", missingGroups) + "."
                    : "No segment Revit schedules exist in this model yet.";
                return ToolCallResult.Error(reason + " Run segments_create_schedules first, then retry export.");
            }

            // A blank folder falls back to the default, and a given folder is trimmed after having
            // passed IsAllowedFolder in Validate.
            string outputFolder = string.IsNullOrWhiteSpace(arguments.Folder)
                ? ExportFileName.GetDefaultFolder()
                : arguments.Folder!.Trim();

            // Creates the folder and any missing parents, and leaves an existing folder as it is.
            Directory.CreateDirectory(outputFolder);
            // collision-safe candidate + create-new write contract.
            string outputPath = ExportFileName.BuildPath(
                outputFolder, document.Title, DateTime.Now, File.Exists);
            DocumentContext docContext = _services.GetContext(document);

            // Build workbook and save with a create-new contract.
            // FileMode.CreateNew ensures we never overwrite an existing file.
            using XLWorkbook workbook = SegmentsXlsx.Build(
                document,
                toExport,
                docContext.GetProfileStore(),
                _services.GetLogger(),
                docContext.GetSegmentStore());

            // If a file appears at outputPath between BuildPath and this line, CreateNew throws
            // IOException instead of writing. FileShare.None blocks other opens during the save.
            using (FileStream stream = new FileStream(outputPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                workbook.SaveAs(stream);
            }

            // MissingGroups is always empty at this point, since any missing group returned an
            // error above.
            ExportScheduleResultDto data = new()
            {
                FilePath = outputPath,
                ExportedGroups = toExport.Select(t => t.GroupName).ToList(),
                MissingGroups = missingGroups,
            };

            return ToolCallResult.Structured(
                AgentReportFormatter.FormatExport(outputPath, toExport.Count),
                data);
        }
    }
}
