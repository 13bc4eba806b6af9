/*
 * Creates and saves self-test models. The new-model tool checks that the path is an .rvt inside
 * the self-test folder and not yet on disk. It then builds a project from a found template, or a
 * blank imperial one, and draws five walls in one transaction. It saves to the path, closes that
 * document and reopens the saved file as the active document, reporting the wall ids. The save
 * tool saves a document in place, but only when the self-test check gives no refusal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Testing;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Structured result of the new-model tool: Template stays null for a project built without a
    /// template, and WallIds lists the wall ids as longs in creation order.
    /// </summary>
    internal sealed class DevNewModelResult
    {
        [JsonPropertyName("template")]
        public string? Template { get; set; }

        [JsonPropertyName("document")]
        public string Document { get; set; } = string.Empty;

        [JsonPropertyName("path")]
        public string Path { get; set; } = string.Empty;

        [JsonPropertyName("wallIds")]
        public long[] WallIds { get; set; } = Array.Empty<long>();
    }

    /// <summary>
    /// lormetra_dev_new_model: creates a test model with a few walls in the self-test folder and activates it.
    /// </summary>
    internal sealed class LormetraDevNewModelTool : McpTool<DevOpenModelArguments>
    {
        /// <summary>Revit works in feet; the test model is sketched in metres.</summary>
        private const double FeetPerMeter = 3.280839895013123;

        public LormetraDevNewModelTool()
            : base(new ToolDefinition(
                name: "lormetra_dev_new_model",
                title: "Create test model",
                description: "Development only. Creates a new project from the default project template of this Revit version, adds a few walls, saves it to the given path in the self-test folder ("
                    + "%LocalAppData%\\Lormetra\\Mcp\\selftest" + ") and makes it the active document.",
                inputSchemaJson: "{\"type\":\"object\",\"properties\":{"
                    + "\"path\":{\"type\":\"string\",\"description\":\"Full path of the new .rvt inside the self-test folder; must not exist.\"}},"
                    + "\"required\":[\"path\"]}",
                annotations: new ToolAnnotations(readOnlyHint: false, destructiveHint: false, idempotentHint: false),
                outputSchema: null,
                developmentOnly: true))
        {
        }

        /// <summary>
        /// Both checks must pass, so a file in the self-test folder without the extension, or an
        /// .rvt outside it, is rejected as invalid params; the extension test ignores case, so
        /// '.RVT' passes.
        /// </summary>
        protected override void Validate(DevOpenModelArguments arguments)
        {
            if (!SelfTestPaths.IsSelfTestDocument(arguments.Path) || !arguments.Path.EndsWith(".rvt", StringComparison.OrdinalIgnoreCase))
            {
                throw new McpInvalidParamsException($"path must be an .rvt file inside {SelfTestPaths.Root}.");
            }
        }

        protected override ToolCallResult Execute(DevOpenModelArguments arguments, McpToolContext context)
        {
            var revit = (RevitToolContext)context;
            // Checked before anything is created, so an existing file gives an error result and no
            // project is made.
            if (File.Exists(arguments.Path))
            {
                return ToolCallResult.Error($"File already exists: {arguments.Path}");
            }

            var application = revit.UiApplication.Application;
            // Null means no template was found, which selects the blank imperial project below and
            // the 'without a template' wording of the summary.
            var template = FindTemplate(application.DefaultProjectTemplate, application.VersionNumber);

            long[] walls;
            Document document;
            try
            {
                Document created = template is null
                    ? application.NewProjectDocument(UnitSystem.Imperial)
                    : application.NewProjectDocument(template);
                // The finally closes the created document without saving, whether the walls and
                // SaveAs succeed or throw; after a successful SaveAs nothing is lost, since the
                // file is reopened from disk below.
                try
                {
                    walls = AddWalls(created);
                    // The target folder is created when it is missing, so a fresh self-test folder
                    // works.
                    Directory.CreateDirectory(Path.GetDirectoryName(arguments.Path)!);
                    created.SaveAs(arguments.Path, new SaveAsOptions { OverwriteExistingFile = false });
                }
                finally
                {
                    created.Close(false);
                }
            }
            catch (Exception exc) when (exc is Autodesk.Revit.Exceptions.ApplicationException or System.InvalidOperationException)
            {
                // Only Revit application errors and InvalidOperationException, which AddWalls
                // throws on a rollback, become an error result; other exceptions propagate.
                return ToolCallResult.Error($"Revit could not create the test model: {exc.Message}");
            }

            try
            {
                // The active document is the reopened file, not the created one, so its Title and
                // PathName describe the saved model; a failure here leaves the saved file on disk.
                document = revit.UiApplication.OpenAndActivateDocument(arguments.Path).Document;
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException exc)
            {
                return ToolCallResult.Error($"The test model was saved but Revit could not open it: {exc.Message}");
            }

            return ToolCallResult.Structured(
                $"Created '{document.Title}' with {walls.Length} walls"
                + (template is null ? " without a template" : $" from {Path.GetFileName(template)}")
                + " and made it the active document.",
                new DevNewModelResult { Document = document.Title, Path = document.PathName, Template = template, WallIds = walls });
        }

        /// <summary>
        /// Prefers the configured default template when that file exists; otherwise searches the
        /// common application data folder under Autodesk, 'RVT ' plus the version, Templates for
        /// Default_M_*.rte, taking one ending in _ENU.rte if any, else the first; null when the
        /// folder is missing or holds none.
        /// </summary>
        private static string? FindTemplate(string configured, string version)
        {
            if (!string.IsNullOrEmpty(configured) && File.Exists(configured)) return configured;
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Autodesk", "RVT " + version, "Templates");
            if (!Directory.Exists(folder)) return null;
            var templates = Directory.GetFiles(folder, "Default_M_*.rte");
            return templates.FirstOrDefault(t => t.EndsWith("_ENU.rte", StringComparison.OrdinalIgnoreCase)) ?? templates.FirstOrDefault();
        }

        /// <summary>
        /// Makes all walls in one transaction on the level whose elevation is closest to zero, or
        /// on a new level at zero when the document has none, and returns the ids of the five
        /// walls.
        /// </summary>
        private static long[] AddWalls(Document document)
        {
            using var transaction = new Transaction(document, "Lormetra self-test — walls");
            transaction.Start();
            var level = new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>()
                    .OrderBy(l => Math.Abs(l.Elevation)).FirstOrDefault()
                ?? Level.Create(document, 0);
            var phase = document.Phases.Size > 0 ? document.Phases[0] : null;
            var corners = new[] { (0.0, 0.0), (12.0, 0.0), (12.0, 8.0), (0.0, 8.0) };
            // Each corner joins the next and the modulo wraps the last back to the first, so (0,
            // 8) joins (0, 0) and the four lines close a 12 by 8 metre rectangle; the added line
            // is an inner wall at x = 6.
            var lines = corners.Select((c, i) => Line.CreateBound(Point(c), Point(corners[(i + 1) % corners.Length]))).ToList();
            lines.Add(Line.CreateBound(Point((6.0, 0.0)), Point((6.0, 8.0))));
            var ids = new List<long>();
            foreach (var line in lines)
            {
                var wall = Wall.Create(document, line, level.Id, false);
                if (phase is not null) wall.CreatedPhaseId = phase.Id;
                ids.Add(RevitIds.ToLong(wall.Id));
            }
            // A commit that does not end Committed is turned into an exception, so Execute reports
            // it as an error and its finally still closes the document.
            if (transaction.Commit() != TransactionStatus.Committed)
            {
                throw new System.InvalidOperationException("Revit rolled back the walls of the test model.");
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Converts a metre pair on the plane z = 0 to feet, e.g. 12 m becomes about 39.37 ft.
        /// </summary>
        private static XYZ Point((double X, double Y) meters) => new XYZ(meters.X * FeetPerMeter, meters.Y * FeetPerMeter, 0);
    }

    /// <summary>
    /// lormetra_dev_save: saves a test model in the self-test folder so it can be closed without a save prompt. Refuses any
    /// other document: the project is not saved through Lormetra.
    /// </summary>
    internal sealed class LormetraDevSaveTool : McpTool<McpDocumentArguments>
    {
        public LormetraDevSaveTool()
            : base(new ToolDefinition(
                name: "lormetra_dev_save",
                title: "Save test model",
                description: "Development only. Saves a copy of a test model in the self-test folder, so Revit can close without asking to save. Refuses any other document.",
                inputSchemaJson: "{\"type\":\"object\",\"properties\":{"
                    + "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}}}",
                annotations: new ToolAnnotations(readOnlyHint: false, destructiveHint: false, idempotentHint: true),
                outputSchema: null,
                developmentOnly: true))
        {
        }

        /// <summary>
        /// Resolves the document by title or takes the active one, and returns the refusal message
        /// as an error before saving when the self-test check gives one; Save writes the document
        /// to its own path.
        /// </summary>
        protected override ToolCallResult Execute(McpDocumentArguments arguments, McpToolContext context)
        {
            var document = ((RevitToolContext)context).GetDocument(arguments.Document);
            var refusal = SelfTestDocuments.Refusal(document);
            if (refusal != null) return ToolCallResult.Error(refusal);
            try
            {
                document.Save();
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException exc)
            {
                return ToolCallResult.Error($"Revit could not save the model: {exc.Message}");
            }
            return ToolCallResult.Structured($"Saved '{document.Title}'.", new DevModelResult { Document = document.Title, Path = document.PathName });
        }
    }
}
