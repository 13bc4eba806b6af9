using System;

namespace Lormetra.ModelGuard.Core.Services;

/// <summary>
/// The ID must stay the same across calls so one client is always seen as the same client.
/// </summary>
public interface IClientIdentityService
{
    /// <summary>
    /// Returns the client ID: the existing one when present, else a new one.
    /// </summary>
    Guid GetOrCreateClientId();
}
