/*
 * Names the current user and checks membership in an administrator list.
 */
using System.Collections.Generic;

namespace Lormetra.ModelGuard.Core.Services;

public interface IAuthorizationService
{
    string CurrentUserName { get; }

    bool IsAdministrator(IReadOnlyList<string> administrators);
}
