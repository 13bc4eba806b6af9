using System;

namespace Lormetra.Segments.Infrastructure.Ui;

/// <summary>
/// Tells the hub's pollers that the model changed outside them, so they read it again from the
/// start instead of trusting what they cached.
/// </summary>
public sealed class CacheInvalidator
{
    /// <summary>Raised by <see cref="RestartPolling"/>.</summary>
    public event Action PollingRestarted;

    public void RestartPolling() => PollingRestarted?.Invoke();
}
