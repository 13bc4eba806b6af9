/*
 * Opens a model from the self-test folder as Revit's active document. A workshared file is opened
 * detached with its worksets kept and at once saved as a new central model beside it, with a
 * '-detached' suffix; any other file is opened as it is. The path argument is shared with the
 * new-model tool, and the title-and-path result with the save tool. The self-test check runs only
 * after opening and only adds a warning to the summary.
 */
using System;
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
    internal sealed class DevOpenModelArguments
    {
        /// <summary>
        /// Marked required for the JSON reader, so a call without 'path' fails to deserialize
        /// instead of arriving with an empty string.
        /// </summary>
        [JsonRequired]
        [JsonPropertyName("path")]
        public string Path { get; set; } = string.Empty;
    }

    /// <summary>
    /// Filled from the document after it is opened, and after SaveAs for a detached copy, so Path
    /// gives the file that is actually open.
    /// </summary>
    internal sealed class DevModelResult
    {
        [JsonPropertyName("document")]
        public string Document { get; set; } = string.Empty;

        [JsonPropertyName("path")]
        public string Path { get; set; } = string.Empty;
    }

    /// <summary>
    /// lormetra_dev_open_model: activates a test model in the self-test folder so that later calls have a document to act
    /// on. Development only and never a real model: a path outside the self-test folder is refused.
    /// </summary>
    internal sealed class LormetraDevOpenModelTool : McpTool<DevOpenModelArguments>
    {
        public LormetraDevOpenModelTool()
            : base(new ToolDefinition(
                name: "lormetra_dev_open_model",
                title: "Open test model",
                description: "Development only. Opens a Revit model and makes it the active document. Works only with a copy of a test model in the self-test folder ("
                    + "%LocalAppData%\\Lormetra\\Mcp\\selftest" + "), never with a real model. A workshared copy is detached from its central model and saved as '<name>-detached.rvt' next to it; the result gives the path of the opened file.",
                inputSchemaJson: "{\"type\":\"object\",\"properties\":{"
                    + "\"path\":{\"type\":\"string\",\"description\":\"Full path of the .rvt copy inside the self-test folder.\"}},"
                    + "\"required\":[\"path\"]}",
                annotations: new ToolAnnotations(readOnlyHint: false, destructiveHint: false, idempotentHint: true),
                outputSchema: null,
                developmentOnly: true))
        {
        }

        /// <summary>
        /// Only the folder is checked here; unlike the new-model tool, the extension is not, so
        /// another file type is left for Revit to reject.
        /// </summary>
        protected override void Validate(DevOpenModelArguments arguments)
        {
            if (!SelfTestPaths.IsSelfTestDocument(arguments.Path))
            {
                throw new McpInvalidParamsException($"path must be a file inside {SelfTestPaths.Root}: copy the test model there first.");
            }
        }

        protected override ToolCallResult Execute(DevOpenModelArguments arguments, McpToolContext context)
        {
            var revit = (RevitToolContext)context;
            if (!File.Exists(arguments.Path))
            {
                return ToolCallResult.Error($"File not found: {arguments.Path}");
            }

            Document document;
            bool detached = false;
            try
            {
                // A copy of a workshared file cannot be saved until it is detached from its central model, so the
                // detached result is saved as its own central file next to the copy instead of over it.
                if (BasicFileInfo.Extract(arguments.Path).IsWorkshared)
                {
                    // For example, a copy named house.rvt is saved as house-detached.rvt in the
                    // same folder.
                    var detachedPath = Path.Combine(
                        Path.GetDirectoryName(arguments.Path)!,
                        Path.GetFileNameWithoutExtension(arguments.Path) + "-detached.rvt");
                    // An existing detached file is never overwritten: the call stops before
                    // opening anything, and the SaveAs below also refuses to overwrite.
                    if (File.Exists(detachedPath))
                    {
                        return ToolCallResult.Error($"File already exists: {detachedPath}. Open it directly or use a new copy.");
                    }
                    var openOptions = new OpenOptions { DetachFromCentralOption = DetachFromCentralOption.DetachAndPreserveWorksets };
                    document = revit.UiApplication.OpenAndActivateDocument(
                        ModelPathUtils.ConvertUserVisiblePathToModelPath(arguments.Path), openOptions, false).Document;
                    var detachedSave = new SaveAsOptions
                    {
                        OverwriteExistingFile = false,
                    };
                    detachedSave.SetWorksharingOptions(new WorksharingSaveAsOptions { SaveAsCentral = true });
                    document.SaveAs(detachedPath, detachedSave);
                    // Only the wording of the summary depends on this flag.
                    detached = true;
                }
                else
                {
                    document = revit.UiApplication.OpenAndActivateDocument(arguments.Path).Document;
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException exc)
            {
                // Only Revit application errors are caught; when SaveAs fails after the open, this
                // error is returned although the document was already opened and activated.
                return ToolCallResult.Error($"Revit could not open the model: {exc.Message}");
            }

            // A refusal does not stop the call here, since the document is already open: its
            // message is appended to the summary as a warning.
            var refusal = SelfTestDocuments.Refusal(document);
            return ToolCallResult.Structured(
                $"Opened '{document.Title}' as the active document" + (detached ? ", detached from its central model and saved as its own central model in the self-test folder." : ".")
                    + (refusal is null ? string.Empty : $" Warning: {refusal}"),
                new DevModelResult { Document = document.Title, Path = document.PathName });
        }
    }
}
