// Stand-in for the CAD host's API (Autodesk.Revit.UI.Events): arguments of the UI events the
// host session raises.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events;

public class IdlingEventArgs : EventArgs
{
    internal bool WithoutDelay { get; private set; }
    public void SetRaiseWithoutDelay() => WithoutDelay = true;
}

public class DialogBoxShowingEventArgs : EventArgs
{
    internal DialogBoxShowingEventArgs(string dialogId) { DialogId = dialogId; }
    public string DialogId { get; }
    public bool Cancellable => true;
    internal int? Override { get; private set; }
    public bool OverrideResult(int resultCode) { Override = resultCode; return true; }
}

public class TaskDialogShowingEventArgs : DialogBoxShowingEventArgs
{
    internal TaskDialogShowingEventArgs(string dialogId, string message) : base(dialogId) { Message = message; }
    public string Message { get; }
}

public class MessageBoxShowingEventArgs : DialogBoxShowingEventArgs
{
    internal MessageBoxShowingEventArgs(string dialogId, string message, int dialogType) : base(dialogId) { Message = message; DialogType = dialogType; }
    public string Message { get; }
    public int DialogType { get; }
}

public class ViewActivatedEventArgs : EventArgs
{
    internal ViewActivatedEventArgs(Document document, View? previous, View current)
    {
        Document = document; PreviousActiveView = previous; CurrentActiveView = current;
    }

    public Document Document { get; }
    public View? PreviousActiveView { get; }
    public View CurrentActiveView { get; }
}
