/*
 * Tracks overlapping scans with an Interlocked counter and a shared progress percentage, raising
 * StateChanged when the first scan begins, when the last one ends, and when progress changes.
 */
namespace Lormetra.WhatsChanged.Core;

public sealed class ScanActivityService : Interfaces.IScanActivityService
{
    private int _activeScans;
    private int _progressPercent;

    public bool IsScanning => Volatile.Read(ref _activeScans) > 0;
    public int ProgressPercent => Volatile.Read(ref _progressPercent);

    public event Action? StateChanged;

    public void BeginScan()
    {
        // Every BeginScan zeroes progress, even while another scan is already running.
        Interlocked.Exchange(ref _progressPercent, 0);
        if (Interlocked.Increment(ref _activeScans) == 1)
            StateChanged?.Invoke();
    }

    public void EndScan()
    {
        var remaining = Interlocked.Decrement(ref _activeScans);
        if (remaining <= 0)
            Interlocked.Exchange(ref _progressPercent, 0);

        if (remaining == 0)
            StateChanged?.Invoke();
        else if (remaining < 0)
            Interlocked.Exchange(ref _activeScans, 0);
    }

    public void ReportProgress(int percent)
    {
        if (!IsScanning) return;
        // For example, 150 becomes 100 and -5 becomes 0; the event fires only when the stored
        // value actually changes.
        var clamped = Math.Max(0, Math.Min(100, percent));
        if (Interlocked.Exchange(ref _progressPercent, clamped) != clamped)
            StateChanged?.Invoke();
    }
}
