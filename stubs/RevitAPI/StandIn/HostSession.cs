// Part of the stand-in for the CAD host's API: one running host session. It is not in the real
// API; the host program (stubs/RevitHost) and tests drive the stand-in through it. It owns the
// application, the ribbon, the open documents with their UI state, the answer TaskDialogs get, and
// the idle pass: PumpIdle raises Idling, then runs the external events raised since the last pass
// and the command posted last, on the thread that calls it (the stand-in's "API thread").
// UserActions.cs holds what the user does in the host's UI.
using System.Collections.Concurrent;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace RevitStandIn;

public sealed partial class HostSession
{
    private static HostSession? _current;
    private readonly ConcurrentQueue<ExternalEvent> _raised = new();
    private readonly Dictionary<Document, UIDocument> _uiDocuments = new();
    private readonly Dictionary<DockablePaneId, DockablePane> _panes = new();
    private RevitCommandId? _posted;
    private Document? _active;

    public HostSession(string versionNumber = "2025", LanguageType language = LanguageType.English_USA)
    {
        Application = new Application(versionNumber, language);
        Controlled = new ControlledApplication(Application);
        UIControlledApplication = new UIControlledApplication(this);
        UIApplication = new UIApplication(this);
        Application.DocumentClosing += (_, e) => _uiDocuments.Remove(e.Document);
        _current = this;
    }

    /// <summary>The session the stand-in's static entry points (ExternalEvent.Create, TaskDialog) use: the last one made.</summary>
    public static HostSession Current => _current ?? new HostSession();

    public Application Application { get; }
    public ControlledApplication Controlled { get; }
    public UIControlledApplication UIControlledApplication { get; }
    public UIApplication UIApplication { get; }
    public Ribbon Ribbon { get; } = new();

    /// <summary>Where the stand-in prints dialogs and host notes; standard output unless set.</summary>
    public Action<string> Output { get; set; } = Console.WriteLine;

    /// <summary>Face and edge picks the host answers next, in order (Selection.PickObject); empty, a pick is cancelled.</summary>
    public Queue<Reference> Picks { get; } = new();

    /// <summary>The answer every TaskDialog gets; null gives the dialog's default button, else Close.</summary>
    public TaskDialogResult? DialogAnswer { get; set; }

    /// <summary>Set when an add-in posts the command that exits the host.</summary>
    public bool ExitRequested { get; private set; }

    public UIDocument? ActiveUIDocument => _active is not null && _uiDocuments.TryGetValue(_active, out var ui) ? ui : null;

    internal event EventHandler<IdlingEventArgs>? Idling;
    internal event EventHandler<DialogBoxShowingEventArgs>? DialogBoxShowing;
    internal event EventHandler<ViewActivatedEventArgs>? ViewActivated;

    internal bool HasPostedCommand => _posted is not null;

    /// <summary>Opens a JSON model file and makes it the active document.</summary>
    public UIDocument OpenModel(string path)
    {
        var full = Path.GetFullPath(path);
        var document = Application.Documents.FirstOrDefault(d => d.PathName == full) ?? Application.OpenDocumentFile(full);
        if (!_uiDocuments.TryGetValue(document, out var ui)) _uiDocuments[document] = ui = new UIDocument(this, document);
        _active = document;
        return ui;
    }

    /// <summary>Creates a new model, not saved yet (no path), and makes it the active document.</summary>
    public UIDocument NewModel(string templateFileName = "")
    {
        var document = Application.NewProjectDocument(templateFileName);
        var ui = _uiDocuments[document] = new UIDocument(this, document);
        _active = document;
        return ui;
    }

    /// <summary>Raises ControlledApplication.ApplicationInitialized, once every add-in has started.</summary>
    public void Initialized() => Controlled.RaiseApplicationInitialized();

    /// <summary>Runs a command as the host does when its button is pressed.</summary>
    public Result RunCommand(IExternalCommand command, out string message)
    {
        message = string.Empty;
        return command.Execute(new ExternalCommandData(UIApplication), ref message, new ElementSet());
    }

    /// <summary>
    /// One idle pass: Idling, then every external event raised before the pass began (events raised
    /// during it wait for the next), then the posted command. Returns true when anything ran.
    /// </summary>
    public bool PumpIdle()
    {
        var any = Idling is not null;
        var args = new IdlingEventArgs();
        foreach (var handler in Idling?.GetInvocationList() ?? [])
            Guard("Idling handler", () => ((EventHandler<IdlingEventArgs>)handler)(UIApplication, args));
        for (var count = _raised.Count; count > 0 && _raised.TryDequeue(out var raised); count--)
        {
            any = true;
            Guard("External event " + raised.Handler.GetType().Name, () => raised.Run(UIApplication));
        }
        if (Interlocked.Exchange(ref _posted, null) is { } posted)
        {
            any = true;
            Print(["[PostCommand] " + posted.Name]);
            if (UIApplication.RunBoundCommand(posted)) CarryOut(posted);
        }
        return any;
    }

    internal void Queue(ExternalEvent raised) => _raised.Enqueue(raised);

    internal void Post(RevitCommandId command)
    {
        if (Interlocked.CompareExchange(ref _posted, command, null) is not null)
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("A command is already posted.");
    }

    internal DockablePane Pane(DockablePaneId id) => _panes.TryGetValue(id, out var p) ? p : _panes[id] = new DockablePane(id);

    internal void RaiseViewActivated(Document document, View? previous, View current) =>
        ViewActivated?.Invoke(UIApplication, new ViewActivatedEventArgs(document, previous, current));

    internal TaskDialogResult AnswerDialog(string dialogId, string message, TaskDialogResult defaultButton)
    {
        var args = new TaskDialogShowingEventArgs(dialogId, message);
        DialogBoxShowing?.Invoke(UIApplication, args);
        if (args.Override is { } code) return (TaskDialogResult)code;
        return DialogAnswer ?? (defaultButton != TaskDialogResult.None ? defaultButton : TaskDialogResult.Close);
    }

    internal void Print(IEnumerable<string> lines)
    {
        foreach (var line in lines) Output(line);
    }

    private void Guard(string what, Action action)
    {
        try { action(); }
        catch (Exception e) { Print([$"[host] {what} threw {e.GetType().Name}: {e.Message}"]); }
    }
}
