/*
 * Ties the shared agent-mode command, availability and settings bases to this application's
 * controller; both commands are declared with Revit's read-only transaction mode.
 */
using Autodesk.Revit.Attributes;
using Lormetra.Mcp.Revit;

namespace Lormetra.Segments.Mcp
{
    [Transaction(TransactionMode.ReadOnly)]
    public sealed class AgentModeCommand : AgentModeCommandBase
    {
        /// <summary>
        /// The controller is read from LormetraSegmentsApplication on every access rather than
        /// stored in the command.
        /// </summary>
        protected override AgentModeController Controller => LormetraSegmentsApplication.AgentModeController;
    }

    public sealed class AgentModeAvailability : AgentModeAvailabilityBase
    {
    }

    [Transaction(TransactionMode.ReadOnly)]
    public sealed class AgentModeSettingsCommand : AgentModeSettingsCommandBase
    {
        protected override AgentModeController Controller => LormetraSegmentsApplication.AgentModeController;
    }
}
