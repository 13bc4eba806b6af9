using System.Collections.Generic;

namespace Lormetra.ModelGuard.Core.Services;

/// <summary>
/// Checks the current user against a list of administrators.
/// </summary>
public interface IAuthorizationService
{
    string CurrentUserName { get; }

    /// <summary>
    /// The caller supplies the administrator list to check against.
    /// </summary>
    bool IsAdministrator(IReadOnlyList<string> administrators);
}
