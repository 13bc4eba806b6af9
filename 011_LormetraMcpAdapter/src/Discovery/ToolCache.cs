using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Adapter.Discovery;

/// <summary>
/// The plugins seen in earlier sessions and the tools they served, kept in one JSON file, so the
/// client still learns the plugin tools while Revit is not running yet.
/// </summary>
internal sealed class ToolCache
{
    private static readonly UTF8Encoding Utf8NoBom = new(false);

    private readonly string _path;
    private readonly Func<DateTimeOffset> _now;
    private readonly McpLogger _log;
    private readonly object _lock = new();
    private IReadOnlyList<CachedPlugin> _plugins;

    public ToolCache(string path, Func<DateTimeOffset> now, McpLogger log)
    {
        _path = path;
        _now = now;
        _log = log;
        _plugins = Load();
    }

    /// <summary>The remembered plugins, one per plugin id.</summary>
    public IReadOnlyList<CachedPlugin> Plugins
    {
        get { lock (_lock) return _plugins; }
    }

    /// <summary>
    /// Remembers what the live plugins serve now. The file is written only when a plugin, its
    /// version or its tools changed, or when it was last seen on another day.
    /// </summary>
    public void Update(IReadOnlyList<IPluginEndpoint> live)
    {
        lock (_lock)
        {
            var now = _now();
            var byId = _plugins.ToDictionary(p => p.PluginId, StringComparer.Ordinal);
            var changed = false;
            foreach (var plugin in live)
            {
                var info = plugin.Info;
                byId.TryGetValue(info.PluginId, out var known);
                if (known is not null && known.PluginVersion == info.PluginVersion && known.LormetraMcpVersion == info.LormetraMcpVersion
                    && known.LastSeen.Date == now.Date && Same(known.Tools, plugin.Tools))
                    continue;
                byId[info.PluginId] = new CachedPlugin(info.PluginId, info.PluginName, info.PluginVersion, info.LormetraMcpVersion, now, plugin.Tools);
                changed = true;
            }
            if (!changed) return;
            _plugins = [.. byId.Values.OrderBy(p => p.PluginId, StringComparer.Ordinal)];
            Save();
        }
    }

    private static bool Same(IReadOnlyList<JsonElement> a, IReadOnlyList<JsonElement> b) =>
        a.Count == b.Count && a.Zip(b).All(pair => pair.First.GetRawText() == pair.Second.GetRawText());

    private IReadOnlyList<CachedPlugin> Load()
    {
        try
        {
            if (!File.Exists(_path)) return [];
            using var document = JsonDocument.Parse(File.ReadAllText(_path, Encoding.UTF8));
            return [.. document.RootElement.GetProperty("plugins").EnumerateArray().Select(p => new CachedPlugin(
                p.GetProperty("pluginId").GetString()!, p.GetProperty("pluginName").GetString()!,
                p.GetProperty("pluginVersion").GetString()!, p.GetProperty("lormetraMcpVersion").GetString()!,
                p.GetProperty("lastSeen").GetDateTimeOffset(),
                [.. p.GetProperty("tools").EnumerateArray().Select(t => t.Clone())]))];
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException
                                          or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            // A broken cache is only a lost memory: the live plugins fill it again.
            _log.Warning("ToolCacheUnreadable", "Tool cache {Path} could not be read: {Error}", _path, error.Message);
            return [];
        }
    }

    private void Save()
    {
        var body = new JsonObject
        {
            ["plugins"] = new JsonArray([.. _plugins.Select(p => (JsonNode)new JsonObject
            {
                ["pluginId"] = p.PluginId,
                ["pluginName"] = p.PluginName,
                ["pluginVersion"] = p.PluginVersion,
                ["lormetraMcpVersion"] = p.LormetraMcpVersion,
                ["lastSeen"] = p.LastSeen,
                ["tools"] = new JsonArray([.. p.Tools.Select(t => JsonNode.Parse(t.GetRawText()))]),
            })]),
        };
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var temp = _path + ".tmp";
            File.WriteAllText(temp, body.ToJsonString(), Utf8NoBom);
            File.Move(temp, _path, true);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _log.Warning("ToolCacheUnwritable", "Tool cache {Path} could not be written: {Error}", _path, error.Message);
        }
    }
}
