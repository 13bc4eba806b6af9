using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>The active view before a pick, made active again once the hub is back.</summary>
internal sealed class ActiveViewNavigationState
{
    private readonly ElementId _viewId;

    private ActiveViewNavigationState(ElementId viewId) => _viewId = viewId;

    public static ActiveViewNavigationState? Capture(UIDocument uiDocument) =>
        uiDocument?.Document.ActiveView is { } view ? new ActiveViewNavigationState(view.Id) : null;

    public void Restore(UIDocument uiDocument)
    {
        if (uiDocument.Document.GetElement(_viewId) is View view && uiDocument.ActiveView?.Id != _viewId)
            uiDocument.ActiveView = view;
    }
}
