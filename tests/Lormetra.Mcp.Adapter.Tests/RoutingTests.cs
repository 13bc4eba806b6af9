/*
 * Feeds ToolAggregator.Build plugins that answer from memory: two live ones and one cached, with a
 * filter that disables one of them. It then checks the merged list: the adapter's seven tools
 * first, then each plugin tool name once, and which definition wins a name clash.
 */
using System.Text.Json;
using Lormetra.Mcp.Adapter.Discovery;
using Lormetra.Mcp.Adapter.Routing;

namespace Lormetra.Mcp.Adapter.Tests;

/// <summary>Tool aggregation over plugins that answer from memory.</summary>
public sealed class RoutingTests
{
    /// <summary>
    /// Always alive, with tools parsed from the given strings. CallToolAsync throws because
    /// building the list never calls a tool.
    /// </summary>
    private sealed class Plugin(string id, int processId, string mcpVersion, params string[] tools) : IPluginEndpoint
    {
        public PluginInfo Info { get; } = new(id, id, "1.0", mcpVersion, processId, "2025", "b", "English_USA");
        public IReadOnlyList<JsonElement> Tools { get; } = [.. tools.Select(Json)];
        public bool IsAlive => true;

        public Task<JsonElement> CallToolAsync(string name, JsonElement arguments, CancellationToken cancellationToken) =>
            throw new NotSupportedException();
    }

    private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement.Clone();

    /// <summary>
    /// Plain string joining, so names and descriptions must not contain quotes.
    /// </summary>
    private static string Tool(string name, string description = "") =>
        "{\"name\":\"" + name + "\",\"description\":\"" + description + "\",\"inputSchema\":{\"type\":\"object\",\"properties\":{}}}";

    [Fact]
    public void Aggregation_puts_adapter_tools_first_keeps_the_newest_definition_and_drops_disabled_plugins()
    {
        var old = new Plugin("whyhidden", 10, "0.4.0", Tool("lormetra_get_context", "old"), Tool("whyhidden_diagnose"));
        var fresh = new Plugin("modelguard", 20, "0.5.0", Tool("lormetra_get_context", "new"), Tool("modelguard_get_status"));
        // A cached plugin has no process, only its last known tool definitions.
        var cached = new CachedPlugin("segments", "Segments", "1", "0.5.0", DateTimeOffset.Now, [Json(Tool("segments_get_status")), Json(Tool("whyhidden_diagnose", "cached"))]);

        // The filter disables modelguard, so its tools are left out, the newer
        // lormetra_get_context among them.
        var tools = ToolAggregator.Build([old, fresh], [cached], id => id != "modelguard");
        var names = tools.Select(t => t.GetProperty("name").GetString()!).ToArray();

        // Here the plugin tools come after the adapter's, in name order.
        Assert.Equal(["lormetra_list_revit_instances", "lormetra_diagnostics", "lormetra_screenshot", "lormetra_timeline",
            "lormetra_dialogs", "lormetra_dialog_click", "lormetra_ui_read",
            "lormetra_get_context", "segments_get_status", "whyhidden_diagnose"], names);
        // A live plugin's definition shadows the cached one; the disabled plugin's newer one is not seen.
        Assert.Equal("old", tools[7].GetProperty("description").GetString());
        // The live whyhidden plugin's empty description shadows the cached "cached" one.
        Assert.Equal("", tools[9].GetProperty("description").GetString());
        // Plugin tools, cached ones included, get revitProcessId, while adapter tools do not.
        Assert.True(tools[8].GetProperty("inputSchema").GetProperty("properties").TryGetProperty("revitProcessId", out _));
        Assert.False(tools[0].GetProperty("inputSchema").GetProperty("properties").TryGetProperty("revitProcessId", out _));

        // With both enabled, the definition of the newer library wins.
        Assert.Equal("new", ToolAggregator.Build([old, fresh]).Single(t => t.GetProperty("name").GetString() == "lormetra_get_context").GetProperty("description").GetString());
    }
}
