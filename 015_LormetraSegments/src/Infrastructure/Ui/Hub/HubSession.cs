using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.UI.Views;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>
/// One open hub window and the document it is bound to.
/// </summary>
public sealed partial class HubSession
{
    public HubSession(SegmentsHubView view, string documentKey)
    {
        View = view;
        DocumentKey = documentKey;
    }

    public SegmentsHubView View { get; }

    /// <summary>Key (DocumentKey.ComputeKey) of the document the hub shows.</summary>
    public string DocumentKey { get; set; }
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
/// Runs the hub's queued actions inside the host's API context.
/// </summary>
public sealed partial class SegmentsHubActionHandler
{
    private readonly SegmentsHubActionQueue _queue = new();

    /// <summary>Queues a catalog refresh of the hub bound to the document.</summary>
    public void RequestCatalogRefresh(string documentKey)
    {
        if (_queue.Enqueue(new SegmentsHubActionItem(SegmentsHubActionKind.RefreshCatalog, documentKey)) != SegmentsHubActionEnqueueResult.RejectedQueueFull
            && _queue.TryScheduleExecution())
        {
            ScheduleExecution();
        }
    }

    /// <summary>Asks the host to run the queue on its next pass (the hub's external event).</summary>
    partial void ScheduleExecution();
}
