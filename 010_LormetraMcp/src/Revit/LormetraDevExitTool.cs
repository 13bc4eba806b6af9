using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// lormetra_dev_exit: asks Revit to close, as the user would through its Exit command, so a test
/// run can end the session it started. Revit asks about unsaved models as usual.
/// </summary>
internal sealed class LormetraDevExitTool : McpTool<McpDocumentArguments>
{
    public LormetraDevExitTool()
        : base(new ToolDefinition(
            name: "lormetra_dev_exit",
            title: "Close Revit",
            description: "Development only. Posts Revit's Exit command, so Revit closes after this call has answered. Revit asks about unsaved models as usual; save test models with lormetra_dev_save first.",
            inputSchemaJson: "{\"type\":\"object\",\"properties\":{}}",
            annotations: new ToolAnnotations(readOnlyHint: false, destructiveHint: false, idempotentHint: true),
            outputSchema: null,
            developmentOnly: true))
    {
    }

    protected override ToolCallResult Execute(McpDocumentArguments arguments, McpToolContext context)
    {
        var application = ((RevitToolContext)context).UiApplication;
        var exit = RevitCommandId.LookupPostableCommandId(PostableCommand.ExitRevit);
        if (!application.CanPostCommand(exit))
        {
            return ToolCallResult.Error("Revit cannot run its Exit command now (a dialog or a command is open).");
        }

        // A posted command runs once the current API call has returned, so this answer still
        // reaches the client.
        application.PostCommand(exit);
        return ToolCallResult.Text("Revit is closing.");
    }
}
