/*
 * Keeps one primary instance per user by holding a named mutex, and lets later launches ask that
 * primary to come forward through a named auto-reset event. Both names come from a hash of the
 * domain and user name, so different users get separate objects. The primary calls
 * TryAcquirePrimary and then StartActivationListener; a launch that fails to acquire calls
 * SignalPrimaryActivation. Dispose unregisters the listener, closes the event and releases the
 * mutex if it is held.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Lormetra.UpdateManager.Core;

/// <summary>Per-user single instance plus activation handoff from later launches.</summary>
public sealed class SingleInstanceGuard : IDisposable
{
    private readonly string _mutexName;
    private readonly string _activationEventName;

    private Mutex? _mutex;
    private bool _ownsMutex;

    private EventWaitHandle? _activationEvent;
    private RegisteredWaitHandle? _registeredWait;

    public SingleInstanceGuard()
        : this(BuildUserScopedName("Mutex"), BuildUserScopedName("Activate"))
    {
    }

    /// <summary>
    /// Lets callers supply their own object names in place of the user-derived ones.
    /// </summary>
    internal SingleInstanceGuard(string mutexName, string activationEventName)
    {
        _mutexName = mutexName;
        _activationEventName = activationEventName;
    }

    /// <summary>Returns true when this process is the primary instance.</summary>
    public bool TryAcquirePrimary()
    {
        if (_ownsMutex)
        {
            return true;
        }

        // The mutex is created once and reused on later calls; with initiallyOwned false,
        // ownership comes only from the wait below.
        _mutex ??= new Mutex(initiallyOwned: false, name: _mutexName);
        try
        {
            // A zero timeout makes the check non-blocking: false means another holder already owns
            // the mutex.
            _ownsMutex = _mutex.WaitOne(0, exitContext: false);
        }
        catch (AbandonedMutexException)
        {
            // An abandoned mutex means the previous owner ended without releasing it; the wait
            // still grants ownership to this thread, so this instance becomes primary.
            _ownsMutex = true;
        }

        return _ownsMutex;
    }

    /// <summary>Starts listening for activation signals from secondary launches.</summary>
    public void StartActivationListener(Action onActivate, CancellationToken cancellationToken)
    {
        if (onActivate is null)
        {
            throw new ArgumentNullException(nameof(onActivate));
        }

        _activationEvent ??= new EventWaitHandle(
            initialState: false,
            mode: EventResetMode.AutoReset,
            name: _activationEventName);

        // The callback runs on a thread-pool thread after every Set, because executeOnlyOnce is
        // false; cancellation only suppresses the callback and leaves the wait registered.
        _registeredWait = ThreadPool.RegisterWaitForSingleObject(
            _activationEvent,
            (state, timedOut) =>
            {
                if (!timedOut && !cancellationToken.IsCancellationRequested)
                {
                    ((Action)state!).Invoke();
                }
            },
            onActivate,
            millisecondsTimeOutInterval: Timeout.Infinite,
            executeOnlyOnce: false);
    }

    /// <summary>Signals an already-running primary instance to show its window.</summary>
    public void SignalPrimaryActivation()
    {
        try
        {
            // If no process has created the event yet, opening it fails and the signal is dropped
            // silently.
            using var handle = EventWaitHandle.OpenExisting(_activationEventName);
            handle.Set();
        }
        catch (WaitHandleCannotBeOpenedException)
        {
        }
    }

    public void Dispose()
    {
        // The wait is unregistered before the event is disposed, so the pool stops waiting on the
        // handle before it closes.
        _registeredWait?.Unregister(null);
        _registeredWait = null;

        _activationEvent?.Dispose();
        _activationEvent = null;

        if (_mutex is not null)
        {
            if (_ownsMutex)
            {
                try
                {
                    // Mutex ownership belongs to the thread that acquired it; a release from
                    // another thread throws ApplicationException, which is ignored so disposal
                    // still completes.
                    _mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                }

                _ownsMutex = false;
            }

            _mutex.Dispose();
            _mutex = null;
        }
    }

    private static string BuildUserScopedName(string kind)
    {
        var domainUser = Environment.UserDomainName + "\\" + Environment.UserName;
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(domainUser));
        // The first 8 hash bytes become 16 hex digits once the dashes are removed; the Local\
        // prefix limits the name to the current session.
        var suffix = BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty);
        return $"Local\\Lormetra.UpdateManager.{kind}.{suffix}";
    }
}
