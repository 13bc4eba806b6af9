/*
 * Delays an action until Request calls have stopped arriving for the set delay. Each Request
 * replaces the pending one-shot timer, so only the last request in a burst fires, on a thread-pool
 * thread. Cancel drops the pending timer, and Dispose stops it and makes later Request calls
 * throw.
 */
namespace Lormetra.Segments.Infrastructure.Ui;

/// <summary>Дебаунс hub-действий.</summary>
public sealed class HubActionDebounceGate : IDisposable
{
    private readonly int _delayMs;
    private readonly object _sync = new();
    private readonly Action _onFire;

    private System.Threading.Timer? _timer;
    private bool _disposed;

    public HubActionDebounceGate(int delayMs, Action onFire)
    {
        if (delayMs < 0)
            throw new ArgumentOutOfRangeException(nameof(delayMs));

        _delayMs = delayMs;
        _onFire = onFire ?? throw new ArgumentNullException(nameof(onFire));
    }

    public void Request()
    {
        lock (_sync)
        {
            ThrowIfDisposed();
            _timer?.Dispose();
            // Timeout.Infinite as the period makes the timer fire once; the static lambda gets the
            // gate through the state argument.
            _timer = new System.Threading.Timer(static state => ((HubActionDebounceGate)state!).Fire(), this, _delayMs, Timeout.Infinite);
        }
    }

    public void Cancel()
    {
        lock (_sync)
        {
            if (_disposed)
                return;

            _timer?.Dispose();
            _timer = null;
        }
    }

    public void Dispose()
    {
        lock (_sync)
        {
            if (_disposed)
                return;

            _timer?.Dispose();
            _timer = null;
            _disposed = true;
        }
    }

    private void Fire()
    {
        System.Threading.Timer? timer;
        lock (_sync)
        {
            // A callback that reaches this point after Dispose has run sees _disposed and does not
            // call the action.
            if (_disposed)
                return;

            timer = _timer;
            _timer = null;
        }

        timer?.Dispose();
        // _onFire runs outside the lock, so other threads calling Request or Cancel are not
        // blocked while it runs.
        _onFire();
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(HubActionDebounceGate));
    }
}
