// Stand-in for the CAD host's API (Autodesk.Revit.UI add-in interfaces, external events, commands).
using Autodesk.Revit.DB;
using RevitStandIn;

namespace Autodesk.Revit.UI;

public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

public interface IExternalApplication
{
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
}

public interface IExternalCommand
{
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
}

public interface IExternalCommandAvailability
{
    bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
}

public interface IExternalEventHandler
{
    void Execute(UIApplication app);
    string GetName();
}

public class ExternalCommandData
{
    internal ExternalCommandData(UIApplication application) { Application = application; }
    public UIApplication Application { get; }
    public View? View => Application.ActiveUIDocument?.Document.ActiveView;
    public IDictionary<string, string> JournalData { get; } = new Dictionary<string, string>();
}

public enum ExternalEventRequest { Accepted = 0, Pending = 1, Denied = 2, TimedOut = 3 }

/// <summary>Raise queues the handler; the host runs it on its next idle pass (HostSession.PumpIdle).</summary>
public class ExternalEvent : IDisposable
{
    private readonly HostSession _session;
    private int _pending;
    private bool _disposed;

    private ExternalEvent(HostSession session, IExternalEventHandler handler)
    {
        _session = session;
        Handler = handler;
    }

    internal IExternalEventHandler Handler { get; }
    public bool IsPending => Volatile.Read(ref _pending) == 1;

    public static ExternalEvent Create(IExternalEventHandler handler)
    {
        if (handler is null) throw new Exceptions.ArgumentNullException("handler");
        return new ExternalEvent(HostSession.Current, handler);
    }

    public ExternalEventRequest Raise()
    {
        if (_disposed) return ExternalEventRequest.Denied;
        if (Interlocked.CompareExchange(ref _pending, 1, 0) == 1) return ExternalEventRequest.Pending;
        _session.Queue(this);
        return ExternalEventRequest.Accepted;
    }

    /// <summary>Clears the pending flag first, so a handler may raise its event again.</summary>
    internal void Run(UIApplication application)
    {
        Volatile.Write(ref _pending, 0);
        if (!_disposed) Handler.Execute(application);
    }

    public void Dispose() => _disposed = true;
}

/// <summary>Undo carries 33032, the number ModelGuard posts it by; the other values are the stand-in's own.</summary>
public enum PostableCommand
{
    ExitRevit, Undo = 33032, Redo, Save, Close, Open, ProjectBrowser, Properties, SystemBrowser, TypeSelector,
    DefaultThreeDView, FloorPlan, Section, ZoomToFit, VisibilityOrGraphics, TemporaryHideOrIsolate,
    RevealHiddenElements, Delete, SelectAll, SynchronizeNow,
}

public class RevitCommandId
{
    private RevitCommandId(string name, int id) { Name = name; Id = id; }
    public string Name { get; }
    public int Id { get; }
    public bool CanHaveBinding => true;
    /// <summary>
    /// Always false here, unlike Revit, which reports whether the command has a binding.
    /// </summary>
    public bool HasBinding => false;

    /// <summary>Named "ID_" and the member's name in capitals ("ID_33544" for a number the stand-in does not name).</summary>
    public static RevitCommandId LookupPostableCommandId(PostableCommand command) => new("ID_" + command.ToString().ToUpperInvariant(), (int)command + 1);

    public static RevitCommandId? LookupCommandId(string name) =>
        Enum.GetValues<PostableCommand>().Select(LookupPostableCommandId).FirstOrDefault(c => c.Name == name);
}

public class DockablePaneId
{
    public DockablePaneId(Guid guid) { Guid = guid; }
    public Guid Guid { get; }
    public override bool Equals(object? obj) => obj is DockablePaneId o && o.Guid == Guid;
    public override int GetHashCode() => Guid.GetHashCode();
}

/// <summary>A palette window: shown or hidden, nothing drawn.</summary>
public class DockablePane
{
    private bool _shown = true;
    internal DockablePane(DockablePaneId id) { Id = id; }
    public DockablePaneId Id { get; }
    public bool IsShown() => _shown;
    public void Show() => _shown = true;
    public void Hide() => _shown = false;
    /// <summary>
    /// The title is the id's Guid as text, unlike Revit, which gives the pane's shown title.
    /// </summary>
    public string GetTitle() => Id.Guid.ToString();
    /// <summary>
    /// Always true here, unlike Revit, which checks that a pane with the id exists; PaneIsBuiltIn
    /// is likewise fixed.
    /// </summary>
    public static bool PaneExists(DockablePaneId id) => true;
    public static bool PaneIsBuiltIn(DockablePaneId id) => true;
}
