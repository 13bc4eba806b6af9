namespace Lormetra.ModelGuard.Commands;

using Lormetra.Mcp.Revit;

/// <summary>Executes the selected Codex/Claude setup action from the ribbon secondary Pen control.</summary>
[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
public sealed class AgentModeSettingsCommand : AgentModeSettingsCommandBase
{
    /// <summary>
    /// Read on every access; ReadOnly mode forbids modifying the document.
    /// </summary>
    protected override AgentModeController Controller => ModelGuardApplication.AgentMode;
}
