namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Pure policy for per-view overrides (Last Scanned tinting, scan focus) after the session is saved. While the policy
/// is suspended after a save, the periodic timer must not reassert overrides; the next real scan re-engages it.
/// </summary>
public sealed class ViewHighlightPolicy
{
    /// <summary>
    /// Volatile because the periodic timer may read the flag on a different thread from the one
    /// that saves or scans.
    /// </summary>
    private volatile bool _suspendedAfterSave;

    /// <summary>True once a session save has happened; periodic overrides stay disengaged until a real scan resumes.</summary>
    public bool IsSuspendedAfterSave => _suspendedAfterSave;

    /// <summary>Called on session save: stop reapplying periodic backstop overrides until the next real scan.</summary>
    public void SuspendAfterSave() => _suspendedAfterSave = true;

    /// <summary>Lifts the suspension and reports whether it was suspended.</summary>
    public bool ResumeByUser()
    {
        // Read and clear are two separate steps, not an atomic exchange, so two concurrent resumes
        // can both report true.
        var wasSuspended = _suspendedAfterSave;
        _suspendedAfterSave = false;
        return wasSuspended;
    }
}
