/*
 * Ribbon command that reuses AgentModeCommandBase, giving it Application.AgentMode as its
 * controller; Revit runs it with a read-only transaction mode.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Revit;

namespace Lormetra.WhyHidden.Commands;

[Transaction(TransactionMode.ReadOnly)]
public sealed class AgentModeCommand : AgentModeCommandBase
{
    protected override AgentModeController Controller => Application.AgentMode;
}

public sealed class AgentModeAvailability : AgentModeAvailabilityBase
{
}
