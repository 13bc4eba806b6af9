// Stand-in for the CAD host's API (Autodesk.Revit.UI applications and documents): the UI side of
// one host session (RevitStandIn.HostSession). UIControlledApplication is what an add-in gets at
// startup, UIApplication what its commands and external events get; both share the session's
// ribbon, Idling and dialog events.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RevitStandIn;

namespace Autodesk.Revit.UI;

public partial class UIControlledApplication
{
    internal UIControlledApplication(HostSession session) { Session = session; }

    internal HostSession Session { get; }
    public ApplicationServices.ControlledApplication ControlledApplication => Session.Controlled;
    /// <summary>
    /// Always zero in this stub, unlike Revit, which gives the handle of its main window.
    /// </summary>
    public IntPtr MainWindowHandle => IntPtr.Zero;
    public AddInId ActiveAddInId => new(Guid.Empty);
    public bool IsLateAddinLoading => false;

    public event EventHandler<IdlingEventArgs>? Idling { add => Session.Idling += value; remove => Session.Idling -= value; }
    public event EventHandler<DialogBoxShowingEventArgs>? DialogBoxShowing { add => Session.DialogBoxShowing += value; remove => Session.DialogBoxShowing -= value; }
    public event EventHandler<ViewActivatedEventArgs>? ViewActivated { add => Session.ViewActivated += value; remove => Session.ViewActivated -= value; }

    public void CreateRibbonTab(string tabName) => Session.Ribbon.CreateTab(tabName);
    public RibbonPanel CreateRibbonPanel(string panelName) => Session.Ribbon.CreatePanel(Ribbon.AddInsTab, panelName);
    public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => Session.Ribbon.CreatePanel(tabName, panelName);
    /// <summary>
    /// The tab argument is ignored and the panel goes on the add-ins tab, unlike Revit, which puts
    /// it on the built-in tab given.
    /// </summary>
    public RibbonPanel CreateRibbonPanel(Tab tab, string panelName) => Session.Ribbon.CreatePanel(Ribbon.AddInsTab, panelName);
    public List<RibbonPanel> GetRibbonPanels() => Session.Ribbon.Panels(Ribbon.AddInsTab);
    /// <summary>
    /// The tab is ignored here too and the add-ins tab's panels are listed, where Revit lists those
    /// of the tab given.
    /// </summary>
    public List<RibbonPanel> GetRibbonPanels(Tab tab) => Session.Ribbon.Panels(Ribbon.AddInsTab);
    public List<RibbonPanel> GetRibbonPanels(string tabName) => Session.Ribbon.Panels(tabName);
    public DockablePane GetDockablePane(DockablePaneId id) => Session.Pane(id);
}

public partial class UIApplication
{
    internal UIApplication(HostSession session) { Session = session; }

    internal HostSession Session { get; }
    public ApplicationServices.Application Application => Session.Application;
    public UIDocument? ActiveUIDocument => Session.ActiveUIDocument;
    public IntPtr MainWindowHandle => IntPtr.Zero;
    /// <summary>
    /// Fixed numbers in this stub, not the real window's extents as in Revit; DrawingAreaExtents
    /// and UIView.GetWindowRectangle are fixed the same way.
    /// </summary>
    public Rectangle MainWindowExtents => new(0, 0, 1920, 1080);
    public Rectangle DrawingAreaExtents => new(0, 100, 1920, 1040);

    public event EventHandler<IdlingEventArgs>? Idling { add => Session.Idling += value; remove => Session.Idling -= value; }
    public event EventHandler<DialogBoxShowingEventArgs>? DialogBoxShowing { add => Session.DialogBoxShowing += value; remove => Session.DialogBoxShowing -= value; }
    public event EventHandler<ViewActivatedEventArgs>? ViewActivated { add => Session.ViewActivated += value; remove => Session.ViewActivated -= value; }

    public UIDocument OpenAndActivateDocument(string fileName) => Session.OpenModel(fileName);

    /// <summary>Opens the model file; a detach option drops the worksharing of the opened copy.</summary>
    public UIDocument OpenAndActivateDocument(ModelPath modelPath, OpenOptions openOptions, bool detachAndPrompt)
    {
        var ui = Session.OpenModel(ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath));
        if (openOptions.DetachFromCentralOption != DetachFromCentralOption.DoNotDetach) ui.Document.Root["isWorkshared"] = openOptions.DetachFromCentralOption == DetachFromCentralOption.DetachAndPreserveWorksets;
        return ui;
    }

    /// <summary>Queues the command; the host runs it after the current API call returns.</summary>
    public void PostCommand(RevitCommandId commandId) => Session.Post(commandId);

    public bool CanPostCommand(RevitCommandId commandId) => !Session.HasPostedCommand;

    public void CreateRibbonTab(string tabName) => Session.Ribbon.CreateTab(tabName);
    public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => Session.Ribbon.CreatePanel(tabName, panelName);
    public List<RibbonPanel> GetRibbonPanels() => Session.Ribbon.Panels(Ribbon.AddInsTab);
    /// <summary>
    /// Ignores the tab, like the controlled application's overload.
    /// </summary>
    public List<RibbonPanel> GetRibbonPanels(Tab tab) => Session.Ribbon.Panels(Ribbon.AddInsTab);
    public List<RibbonPanel> GetRibbonPanels(string tabName) => Session.Ribbon.Panels(tabName);
    public DockablePane GetDockablePane(DockablePaneId id) => Session.Pane(id);
}


public class Rectangle
{
    public Rectangle(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    public int Left { get; }
    public int Top { get; }
    public int Right { get; }
    public int Bottom { get; }
}

/// <summary>A document as the UI shows it: its selection, active view and open view windows.</summary>
public class UIDocument
{
    private readonly List<ElementId> _openViews = [];

    public UIDocument(Document document) : this(HostSession.Current, document) { }

    internal UIDocument(HostSession session, Document document)
    {
        Session = session;
        Document = document;
        Selection = new Selection.Selection(document);
        document.VisibleRegion = view => new UIView(this, view.Id).GetZoomCorners();
        if (document.ActiveView is { } v) _openViews.Add(v.Id);
    }

    internal HostSession Session { get; }
    internal Dictionary<long, (XYZ, XYZ)> Zoom { get; } = new();
    public Document Document { get; }
    public Selection.Selection Selection { get; }
    public UIApplication Application => Session.UIApplication;

    public View ActiveView
    {
        get => Document.ActiveView ?? throw new Exceptions.InvalidOperationException("The document has no active view.");
        set
        {
            if (value.IsTemplate || !ReferenceEquals(value.Document, Document))
                throw new Exceptions.ArgumentException("The view cannot be made active.");
            var previous = Document.ActiveView;
            Document.ActiveView = value;
            if (!_openViews.Contains(value.Id)) _openViews.Add(value.Id);
            Session.RaiseViewActivated(Document, previous, value);
        }
    }

    public View? ActiveGraphicalView => Document.ActiveView;

    public IList<UIView> GetOpenUIViews() =>
        _openViews.Where(id => Document.GetElement(id) is View).Select(id => new UIView(this, id)).ToList();

    public void RequestViewChange(View view) => ActiveView = view;
    /// <summary>
    /// This and both ShowElements overloads do nothing here, while Revit redraws the view or zooms
    /// to the elements.
    /// </summary>
    public void RefreshActiveView() { }
    public void ShowElements(ICollection<ElementId> ids) { }
    public void ShowElements(ElementId id) { }

    internal void CloseView(ElementId id) => _openViews.Remove(id);
}

/// <summary>A view's window: zoom corners are kept per view (default: the crop box, else a 100 ft square).</summary>
public class UIView
{
    private readonly UIDocument _owner;

    internal UIView(UIDocument owner, ElementId viewId)
    {
        _owner = owner;
        ViewId = viewId;
    }

    public ElementId ViewId { get; }

    public IList<XYZ> GetZoomCorners()
    {
        if (_owner.Zoom.TryGetValue(ViewId.Value, out var z)) return [z.Item1, z.Item2];
        return WholeView((View)_owner.Document.GetElement(ViewId)!);
    }

    /// <summary>The corners of the whole view: its crop box, else a 100 ft square.</summary>
    internal static IList<XYZ> WholeView(View view)
    {
        var box = view.Data["cropBox"] is not null ? view.CropBox : new BoundingBoxXYZ(new XYZ(-50, -50, 0), new XYZ(50, 50, 0));
        return [box.Transform.OfPoint(box.Min), box.Transform.OfPoint(box.Max)];
    }

    public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2) => _owner.Zoom[ViewId.Value] = (viewCorner1, viewCorner2);
    public void ZoomToFit() => _owner.Zoom.Remove(ViewId.Value);
    /// <summary>
    /// Resets to the whole view like ZoomToFit, where Revit zooms to the sheet's size.
    /// </summary>
    public void ZoomSheetSize() => _owner.Zoom.Remove(ViewId.Value);

    public void Zoom(double zoomFactor)
    {
        var c = GetZoomCorners();
        var centre = (c[0] + c[1]) / 2;
        _owner.Zoom[ViewId.Value] = (centre + (c[0] - centre) / zoomFactor, centre + (c[1] - centre) / zoomFactor);
    }

    public Rectangle GetWindowRectangle() => new(0, 100, 1920, 1040);
    public void Close() => _owner.CloseView(ViewId);
}
