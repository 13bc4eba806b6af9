namespace Lormetra.ModelGuard.Commands;

using Lormetra.Mcp.Revit;

/// <summary>Executes the Revit hosted server availability request from the compact ribbon control.</summary>
[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
public sealed class AgentModeCommand : AgentModeCommandBase
{
    /// <summary>
    /// Read on every access, so the command uses whatever controller
    /// ModelGuardApplication.AgentMode holds when it runs; ReadOnly mode forbids document changes.
    /// </summary>
    protected override AgentModeController Controller => ModelGuardApplication.AgentMode;
}

/// <summary>Uses the same truthful Revit availability rules as the MCP commands.</summary>
public sealed class AgentModeAvailability : AgentModeAvailabilityBase
{
}
