/*
 * Treats the current user as an administrator when the name captured once at construction appears
 * in the given list, compared ordinally ignoring case.
 */
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Lormetra.ModelGuard.Core.Services;

public sealed class AuthorizationService : IAuthorizationService
{
    public string CurrentUserName { get; } = DefaultConfigurationFactory.GetCurrentUserName();

    public bool IsAdministrator(IReadOnlyList<string> administrators) =>
        administrators.Any(a => string.Equals(a, CurrentUserName, StringComparison.OrdinalIgnoreCase));
}
