// Stand-in for the CAD host's API (command bindings): an add-in binds a built-in command; the
// binding's BeforeExecuted handlers run before the command does, and a handler that sets Cancel
// stops it. RunBoundCommand is the stand-in's seam for the host's part (the user starting the command).
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public class AddInCommandBinding
    {
        internal AddInCommandBinding(RevitCommandId commandId) { RevitCommandId = commandId; }
        public RevitCommandId RevitCommandId { get; }
        public event EventHandler<BeforeExecutedEventArgs>? BeforeExecuted;

        /// <summary>Raises BeforeExecuted; true when no handler cancelled the command.</summary>
        internal bool RaiseBeforeExecuted(Document? activeDocument)
        {
            var args = new BeforeExecutedEventArgs(RevitCommandId, activeDocument);
            BeforeExecuted?.Invoke(this, args);
            return !args.Cancel;
        }
    }

    public partial class UIApplication
    {
        private static readonly Dictionary<string, AddInCommandBinding> Bindings = new();

        public AddInCommandBinding CreateAddInCommandBinding(RevitCommandId commandId)
        {
            if (Bindings.ContainsKey(commandId.Name)) throw new Exceptions.ArgumentException("The command is already bound.");
            return Bindings[commandId.Name] = new AddInCommandBinding(commandId);
        }

        public void RemoveAddInCommandBinding(RevitCommandId commandId) => Bindings.Remove(commandId.Name);

        /// <summary>The user starts a command: its binding's handlers run first; true when it was not cancelled.</summary>
        internal bool RunBoundCommand(RevitCommandId commandId) =>
            !Bindings.TryGetValue(commandId.Name, out var binding) || binding.RaiseBeforeExecuted(ActiveUIDocument?.Document);
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class BeforeExecutedEventArgs : EventArgs
    {
        internal BeforeExecutedEventArgs(RevitCommandId commandId, Document? activeDocument)
        {
            CommandId = commandId;
            ActiveDocument = activeDocument;
        }

        public RevitCommandId CommandId { get; }
        public Document? ActiveDocument { get; }
        public bool Cancel { get; set; }
        public bool UsingCommandData => false;
    }
}
