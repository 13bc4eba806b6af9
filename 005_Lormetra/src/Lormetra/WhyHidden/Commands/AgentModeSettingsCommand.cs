/*
 * Settings command reusing AgentModeSettingsCommandBase, pointed at the same Application.AgentMode
 * controller, run read-only.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Revit;

namespace Lormetra.WhyHidden.Commands;

[Transaction(TransactionMode.ReadOnly)]
public sealed class AgentModeSettingsCommand : AgentModeSettingsCommandBase
{
    protected override AgentModeController Controller => Application.AgentMode;
}
