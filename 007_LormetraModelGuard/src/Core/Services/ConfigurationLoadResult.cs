/*
 * Outcome of a load; success means a document came from either the configured file or the local
 * cache.
 */
using Lormetra.ModelGuard.Core.Configuration;

namespace Lormetra.ModelGuard.Core.Services;

public sealed class ConfigurationLoadResult
{
    public ConfigurationDocument? Document { get; init; }

    public ConnectionState State { get; init; }

    public string? ConfigurationPath { get; init; }

    public string? ErrorMessage { get; init; }

    public bool IsSuccess => Document != null;
}
