using System.Text.Json.Serialization;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

internal sealed class DevDialogArguments
{
    public const int MaxTextLength = 200;

    [JsonPropertyName("text")]
    public string? Text { get; set; }
}

/// <summary>
/// lormetra_dev_dialog: opens a Revit task dialog on the next idle pass, after this call has
/// answered, so the adapter's dialog tools have a dialog to read and click. Disposing detaches a
/// dialog that has not been shown yet.
/// </summary>
internal sealed class LormetraDevDialogTool : McpTool<DevDialogArguments>, IDisposable
{
    private readonly object _lock = new();
    private UIApplication? _application;
    private string? _pending;

    public LormetraDevDialogTool()
        : base(new ToolDefinition(
            name: "lormetra_dev_dialog",
            title: "Open a test dialog",
            description: "Development only. Opens a Revit task dialog titled 'Lormetra test dialog' right after this call answers, so lormetra_dialogs and lormetra_dialog_click can be tried on it. Does not change the model.",
            inputSchemaJson: "{\"type\":\"object\",\"properties\":{\"text\":{\"type\":\"string\",\"maxLength\":200,\"description\":\"The text of the dialog.\"}}}",
            annotations: new ToolAnnotations(readOnlyHint: true, destructiveHint: false, idempotentHint: false),
            outputSchema: null,
            developmentOnly: true))
    {
    }

    protected override void Validate(DevDialogArguments arguments)
    {
        if (arguments.Text is { Length: > DevDialogArguments.MaxTextLength })
        {
            throw new McpInvalidParamsException($"Argument 'text' must be at most {DevDialogArguments.MaxTextLength} characters.");
        }
    }

    protected override ToolCallResult Execute(DevDialogArguments arguments, McpToolContext context)
    {
        var application = ((RevitToolContext)context).UiApplication;
        lock (_lock)
        {
            // One dialog at a time: a second call before the first is shown only changes its text.
            if (_application == null)
            {
                application.Idling += OnIdling;
                _application = application;
            }
            _pending = arguments.Text ?? "A dialog opened by lormetra_dev_dialog.";
        }
        return ToolCallResult.Text("The test dialog opens when Revit is idle.");
    }

    private void OnIdling(object? sender, IdlingEventArgs e)
    {
        string text;
        lock (_lock)
        {
            if (_application == null || _pending == null) return;
            _application.Idling -= OnIdling;
            _application = null;
            text = _pending;
            _pending = null;
        }
        TaskDialog.Show("Lormetra test dialog", text);
    }

    public void Dispose()
    {
        lock (_lock)
        {
            if (_application != null) _application.Idling -= OnIdling;
            _application = null;
            _pending = null;
        }
    }
}
