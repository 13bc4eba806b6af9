using System.Text.Json;

namespace Lormetra.Mcp.Adapter.Discovery;

/// <summary>
/// One running plugin process, reachable via a pipe. Keeps callers from
/// dealing with connection management.
/// </summary>
internal interface IPluginEndpoint
{
    /// <summary>
    /// Identifies the process behind this endpoint; stays readable after the connection drops.
    /// </summary>
    PluginInfo Info { get; }

    /// <summary>Cached from the hello answer.</summary>
    IReadOnlyList<JsonElement> Tools { get; }

    /// <summary>Is the connection still up? (False after a timeout or a broken pipe.)</summary>
    bool IsAlive { get; }

    /// <summary>Calls a tool on the plugin and returns its answer.</summary>
    /// <exception cref="PluginCallException">Timeout, broken pipe, or transport error.</exception>
    Task<JsonElement> CallToolAsync(string name, JsonElement arguments, CancellationToken cancellationToken);
}
