namespace Lormetra.Segments.Infrastructure.Ui;

/// <summary>
/// Tells the hub's pollers that the model changed outside them, so they read it again from the
/// start instead of trusting what they cached. The pollers are not part of this repository, so
/// there is nothing to tell.
/// </summary>
public sealed class CacheInvalidator
{
    public void RestartPolling()
    {
    }
}
