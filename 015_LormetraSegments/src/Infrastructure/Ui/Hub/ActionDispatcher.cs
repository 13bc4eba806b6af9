using System;
using System.Threading;

namespace App.Updates;

/// <summary>
/// Holds back the "plates deleted" toast while the hub itself deletes (a type delete removes its
/// plates on purpose); scopes nest.
/// </summary>
public sealed class ActionDispatcher
{
    private int _suppressions;

    public bool IsPlateDeleteToastSuppressed => Volatile.Read(ref _suppressions) > 0;

    public IDisposable BeginScope()
    {
        Interlocked.Increment(ref _suppressions);
        return new Scope(this);
    }

    private sealed class Scope(ActionDispatcher owner) : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
                Interlocked.Decrement(ref owner._suppressions);
        }
    }
}
