/*
 * Four connection states with fixed numbers; zero, the default, is NotConfigured.
 */
namespace Lormetra.ModelGuard.Core.Configuration;

public enum ConnectionState
{
    NotConfigured = 0,
    Connected = 1,
    CachedConfiguration = 2,
    SafeMode = 3
}
