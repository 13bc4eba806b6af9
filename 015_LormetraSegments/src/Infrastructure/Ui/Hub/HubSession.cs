using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.ViewModels.Hub;
using Lormetra.Segments.UI.Views;
using Serilog;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>
/// One open hub window and the document it is bound to.
/// </summary>
public sealed partial class HubSession
{
    private readonly HubSessionRegistry _registry;
    private readonly SegmentsHubActionHandler _actionHandler;
    private readonly HubCatalogSelectionSync _selectionSync = new();

    /// <summary>Binds the shown hub to the bridge's document and registers it; closing the window ends the session.</summary>
    public HubSession(
        SegmentsHubView view,
        SegmentsHubRevitBridge bridge,
        HubRevitServices services,
        ILocalizationService localization,
        HubSessionRegistry registry,
        SegmentsHubActionHandler actionHandler)
    {
        View = view;
        DocumentKey = App.Updates.DocumentKey.ComputeKey(bridge.Document);
        Bridge = bridge;
        Services = services;
        Localization = localization;
        _registry = registry;
        _actionHandler = actionHandler;
        registry.Add(this);
        view.Closed += (_, _) => Close();
    }

    public SegmentsHubView View { get; }

    /// <summary>Key (DocumentKey.ComputeKey) of the document the hub shows.</summary>
    public string DocumentKey { get; set; }

    public ISegmentsHubRevitBridge Bridge { get; }

    public HubRevitServices Services { get; }

    public ILocalizationService Localization { get; }

    /// <summary>Raises the open hub, bound to the active document; false when its window is gone.</summary>
    public bool TryActivate(UIDocument uiDocument)
    {
        if (!View.IsVisible)
        {
            Close();
            return false;
        }

        TrySync(uiDocument);
        View.Activate();
        return true;
    }

    /// <summary>
    /// Follows the host's selection in the catalog (on Idling), and rebinds the hub to the document of
    /// <paramref name="uiDocument"/> when it shows another one, queueing a catalog refresh for it.
    /// Returns true when the hub was rebound.
    /// </summary>
    public bool TrySync(UIDocument uiDocument)
    {
        if (uiDocument?.Document is not { } document)
            return false;

        _selectionSync.Attach(this, uiDocument.Application);
        if (Bridge.IsBoundTo(document))
            return false;

        Bridge.UpdateContext(document, uiDocument);
        DocumentKey = App.Updates.DocumentKey.ComputeKey(document);
        _actionHandler.RequestCatalogRefresh(DocumentKey);
        return true;
    }

    private void Close()
    {
        _registry?.Remove(this);
        _selectionSync.Detach();
        Bridge?.Unwire(View.ViewModel);
    }
}

/// <summary>
/// The open hub sessions; only one hub exists at a time, the primary one.
/// </summary>
public sealed partial class HubSessionRegistry
{
    private readonly List<HubSession> _sessions = new();
    private readonly object _sync = new();

    public void Add(HubSession session)
    {
        lock (_sync) _sessions.Add(session);
    }

    public void Remove(HubSession session)
    {
        lock (_sync) _sessions.Remove(session);
    }

    /// <summary>The hub that is open, or null.</summary>
    public HubSession TryGetPrimary()
    {
        lock (_sync) return _sessions.FirstOrDefault();
    }

    /// <summary>The hub bound to the document, or null.</summary>
    public HubSession FindByDocumentKey(string documentKey)
    {
        lock (_sync) return _sessions.FirstOrDefault(s => s.DocumentKey == documentKey);
    }
}

/// <summary>
/// Runs the hub's queued actions inside the host's API context: the hub's callbacks queue them,
/// the external event runs them on the host's next idle pass through <see cref="HubActionRouter"/>.
/// </summary>
public sealed partial class SegmentsHubActionHandler : IExternalEventHandler
{
    private readonly SegmentsHubActionQueue _queue = new();
    private readonly ILocalizationService _localization;
    private readonly ILogger _logger;
    private readonly HubWindowSettings _settings;
    private readonly HubRevitServices _services;
    private readonly HubSessionRegistry _registry;
    private ExternalEvent _externalEvent;

    public SegmentsHubActionHandler(
        ILocalizationService localization,
        ILogger logger,
        HubWindowSettings settings,
        HubRevitServices services,
        HubSessionRegistry registry)
    {
        _localization = localization;
        _logger = logger;
        _settings = settings;
        _services = services;
        _registry = registry;
    }

    /// <summary>Creates the external event; called from a command, inside the API context.</summary>
    public void Initialize() => _externalEvent ??= ExternalEvent.Create(this);

    /// <summary>Queues a catalog refresh of the hub bound to the document.</summary>
    public void RequestCatalogRefresh(string documentKey) =>
        Enqueue(new SegmentsHubActionItem(SegmentsHubActionKind.RefreshCatalog, documentKey));

    /// <summary>Queues one hub action and asks for a run unless one is already scheduled.</summary>
    public SegmentsHubActionEnqueueResult Enqueue(SegmentsHubActionItem item)
    {
        var result = _queue.Enqueue(item);
        if (result != SegmentsHubActionEnqueueResult.RejectedQueueFull && _queue.TryScheduleExecution())
        {
            ScheduleExecution();
        }

        return result;
    }

    /// <summary>Asks the host to run the queue on its next pass (the hub's external event).</summary>
    private void ScheduleExecution()
    {
        // Before a hub was opened there is no event to raise: the items wait for the next run.
        if (_externalEvent is null || _externalEvent.Raise() == ExternalEventRequest.Denied)
            _queue.CompleteExecution();
    }

    public void Execute(UIApplication app)
    {
        try
        {
            while (_queue.TryDequeue(out var item))
            {
                Run(item, app);
            }
        }
        finally
        {
            _queue.CompleteExecution();
        }
    }

    public string GetName() => "Lormetra.Segments hub actions";

    private void Run(SegmentsHubActionItem item, UIApplication app)
    {
        var session = item.DocumentKey is { } key ? _registry.FindByDocumentKey(key) : _registry.TryGetPrimary();
        var uiDocument = app.ActiveUIDocument;
        if (session is null || uiDocument is null)
            return;

        var hub = session.View.ViewModel;
        hub.SetBusy(true);
        try
        {
            HubActionRouter.Execute(item, uiDocument, uiDocument.Document, session.View, hub, session, _logger, _localization, _services);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Lormetra.Segments hub: action {Kind} failed.", item.Kind);
        }
        finally
        {
            hub.SetBusy(false);
        }
    }
}
