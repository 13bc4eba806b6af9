using System.Text.Json;

namespace Lormetra.Mcp.Adapter.Discovery;

/// <summary>
/// A plugin as remembered from an earlier announcement: what it is, when it was last seen, and the
/// tools it served.
/// </summary>
internal sealed record CachedPlugin(string PluginId, string PluginName, string PluginVersion, string LormetraMcpVersion, DateTimeOffset LastSeen, IReadOnlyList<JsonElement> Tools);
