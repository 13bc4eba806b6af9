using System;

namespace Lormetra.ModelGuard.Core.Services;

public interface IClientIdentityService
{
    /// <summary>
    /// Returns a client ID. The name says an existing ID is returned when present and a new one
    /// created otherwise.
    /// </summary>
    Guid GetOrCreateClientId();
}
