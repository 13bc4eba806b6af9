using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Connect;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Reusable command body for the Agent Mode panel button. A Shift+click can open the
    /// settings; a normal click toggles the mode.
    /// </summary>
    [TransactionAttribute(TransactionMode.ReadOnly)]
    public abstract class AgentModeCommandBase : IExternalCommand
    {
        protected abstract AgentModeController Controller { get; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var controller = Controller;
            // With no controller the click does nothing but still reports success, so Revit shows
            // no error.
            if (controller == null) return Result.Succeeded;
            // Shift is read at click time; the Shift state alone picks between opening the
            // settings and switching.
            if (AgentModeClick.For(KeyboardState.IsShiftDown())
                == AgentModeClickAction.OpenSettings) controller.OpenSettings(commandData.Application.MainWindowHandle);
            else controller.Toggle();
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Keeps the button enabled everywhere.
    /// </summary>
    public abstract class AgentModeAvailabilityBase : IExternalCommandAvailability
    {
        /// <summary>
        /// Returning true without checking documents keeps the button usable with no project open.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) => true;
    }

    /// <summary>
    /// Command that opens the Agent Mode settings window. Never calls the toggle.
    /// </summary>
    [TransactionAttribute(TransactionMode.ReadOnly)]
    public abstract class AgentModeSettingsCommandBase : IExternalCommand
    {
        protected abstract AgentModeController Controller { get; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Controller?.OpenSettings(commandData.Application.MainWindowHandle);
            return Result.Succeeded;
        }
    }
}
