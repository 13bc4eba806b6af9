/*
 * Routes tool calls against a snapshot of running plugin endpoints. The instance-list tool is
 * answered locally; any other call has its arguments checked, gets a serving endpoint chosen, and
 * is forwarded with the adapter's revitProcessId removed unless the plugin declares it. Choose is
 * the one routing rule, used both for real calls and for labelling the activity feed. It narrows
 * to plugins listing the tool, honours a requested process id or else defers to RevitSelector and
 * the window order, then takes the newest library version within that Revit. Routing problems and
 * PluginCallException come back as isError tool results.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Adapter.Discovery;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Adapter.Routing;

/// <summary>
/// Sends a plugin tool call to the plugin that serves it in the chosen Revit, and answers
/// <c>lormetra_list_revit_instances</c> from the same picture of the running plugins.
/// </summary>
internal sealed class ToolRouter
{
    private readonly IWindowOrder _order;
    private readonly McpLogger _log;

    public ToolRouter(IWindowOrder order, McpLogger log)
    {
        _order = order;
        _log = log;
    }

    /// <summary>A tool result that tells the client what went wrong, in words it can act on.</summary>
    public static JsonElement ErrorResult(string text)
    {
        // The body is built as a node, serialized and parsed again. Clone detaches the element
        // from the disposed document.
        var body = new JsonObject
        {
            ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = text }),
            ["isError"] = true,
        };
        using var document = JsonDocument.Parse(body.ToJsonString());
        return document.RootElement.Clone();
    }

    public async Task<JsonElement> CallAsync(DirectoryState state, IReadOnlySet<string> knownTools, string name,
        JsonElement? arguments, CancellationToken cancellationToken)
    {
        // The instance list is answered before any argument check, so malformed arguments do not
        // block it.
        if (name == ToolAggregator.ListInstancesTool) return ListInstances(state.Plugins);
        // Absent or null arguments pass, while an array or a string, e.g. [1], is refused.
        if (arguments is { ValueKind: not (JsonValueKind.Object or JsonValueKind.Null or JsonValueKind.Undefined) })
            return ErrorResult("The arguments must be a JSON object.");
        // A revitProcessId that is not an integer fitting a long, e.g. 12.5 or "123", is refused.
        // A missing or null value means no preference.
        if (!TryReadProcessId(arguments, out var requested)) return ErrorResult("revitProcessId must be an integer process id from lormetra_list_revit_instances.");

        var (endpoint, error) = Choose(state.Plugins, knownTools, name, requested);
        if (endpoint is null) return ErrorResult(error!);

        try
        {
            // Only PluginCallException is turned into an error result; cancellation and any other
            // exception propagate to the caller.
            return await endpoint.CallToolAsync(name, Forwarded(endpoint, name, arguments), cancellationToken).ConfigureAwait(false);
        }
        catch (PluginCallException failed)
        {
            _log.Warning("ToolCallFailed", "Tool {Tool} in Revit {Pid}: {Error}", name, endpoint.Info.ProcessId, failed.Message);
            return ErrorResult(failed.Message + " Revit may be busy, hung or closed; call lormetra_diagnostics to see its state.");
        }
    }

    /// <summary>
    /// Which Revit session and plugin a call will be served by, for the activity feed. Tools of the
    /// adapter itself count as plugin "lormetra".
    /// </summary>
    public (int? ProcessId, string PluginId) ResolveActivityTarget(IReadOnlyList<IPluginEndpoint> plugins, string name, JsonElement? arguments)
    {
        // The result is ignored, so an unreadable revitProcessId simply counts as none for the
        // label.
        TryReadProcessId(arguments, out var requested);
        // An empty known-tools set is enough here, because only the endpoint is used, not the
        // wording of the error.
        var (endpoint, _) = Choose(plugins, new HashSet<string>(), name, requested);
        if (endpoint is not null) return (endpoint.Info.ProcessId, endpoint.Info.PluginId);
        // With a requested id but no serving endpoint, the adapter itself is named, e.g.
        // revitProcessId 4120 on an adapter tool gives (4120, "lormetra").
        if (requested is { } wanted) return ((int)wanted, "lormetra");
        // Otherwise the label uses the most recently active Revit among all with plugins, or null
        // when none run.
        var processes = plugins.Select(p => p.Info.ProcessId).Distinct().ToArray();
        try
        {
            return (processes.Length == 0 ? null : RevitSelector.Select(processes, null, _order).ProcessId, "lormetra");
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            // Only the feed's label is lost; the call itself goes on.
            return (null, "lormetra");
        }
    }

    private (IPluginEndpoint? Endpoint, string? Error) Choose(IReadOnlyList<IPluginEndpoint> plugins, IReadOnlySet<string> knownTools,
        string name, long? requested)
    {
        // Several endpoints may serve one name, both within one Revit and across Revits.
        var serving = plugins.Where(p => p.Tools.Any(t => t.GetProperty("name").GetString() == name)).ToArray();
        if (serving.Length == 0)
        {
            // knownTools tells a tool seen before, whose plugin is now gone, from a name never
            // heard of.
            return (null, knownTools.Contains(name)
                ? $"The tool {name} belongs to a Lormetra plugin that is not running in any Revit now. Ask the user to start Revit with that plugin and open a model, then try again."
                : $"Unknown tool {name}. Call tools/list for the tools available now.");
        }
        var processes = serving.Select(p => p.Info.ProcessId).Distinct().ToArray();
        // The requested id must be among the serving processes. E.g. a request for 200 when 100
        // and 300 serve: if 200 runs other plugins, the message names 100, 300; otherwise it lists
        // every running id.
        if (requested is { } wanted && !processes.Contains((int)wanted))
        {
            return (null, plugins.Any(p => p.Info.ProcessId == wanted)
                ? $"Revit {wanted.ToString(CultureInfo.InvariantCulture)} has no Lormetra plugin with the tool {name}; it is served by Revit {string.Join(", ", processes)}."
                : RevitSelector.NoSuchInstance(wanted, plugins.Select(p => p.Info.ProcessId).Distinct().ToArray()));
        }
        int? processId;
        try
        {
            // Here processes is non-empty and any requested id is in it, so Select yields a
            // process id and no error.
            processId = RevitSelector.Select(processes, requested, _order).ProcessId;
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            // The window order is an operating-system service; where it fails the client must choose.
            return (null, $"Revit {string.Join(", ", processes.Order())} all serve {name}, and which of them was active last could not be told ({error.Message}). Pass revitProcessId from lormetra_list_revit_instances.");
        }
        // The shared lormetra_* tools are served by every plugin of a Revit: the newest library answers.
        var endpoint = serving.Where(p => p.Info.ProcessId == processId)
            .OrderByDescending(p => ToolAggregator.ParseVersion(p.Info.LormetraMcpVersion)).First();
        return (endpoint, null);
    }

    /// <summary>
    /// The arguments as the plugin expects them: revitProcessId was added by the adapter and is
    /// taken out again, unless the plugin's own schema declares it.
    /// </summary>
    private static JsonElement Forwarded(IPluginEndpoint endpoint, string name, JsonElement? arguments)
    {
        // Absent or null arguments become an empty object, so the plugin always receives an
        // object.
        var body = arguments is { ValueKind: JsonValueKind.Object } given ? JsonNode.Parse(given.GetRawText())!.AsObject() : new JsonObject();
        var tool = endpoint.Tools.First(t => t.GetProperty("name").GetString() == name);
        // The argument counts as declared only when inputSchema.properties is an object holding
        // revitProcessId; any other schema shape counts as not declared.
        var ownArgument = tool.TryGetProperty("inputSchema", out var schema) && schema.ValueKind == JsonValueKind.Object
            && schema.TryGetProperty("properties", out var properties) && properties.ValueKind == JsonValueKind.Object
            && properties.TryGetProperty(ToolAggregator.RevitProcessIdArgument, out _);
        if (!ownArgument) body.Remove(ToolAggregator.RevitProcessIdArgument);
        using var document = JsonDocument.Parse(body.ToJsonString());
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Returns false only for a present, non-null value that is not an integer a long can hold.
    /// Absent, null or non-object arguments return true with null.
    /// </summary>
    private static bool TryReadProcessId(JsonElement? arguments, out long? processId)
    {
        processId = null;
        if (arguments is not { ValueKind: JsonValueKind.Object } given
            || !given.TryGetProperty(ToolAggregator.RevitProcessIdArgument, out var value) || value.ValueKind == JsonValueKind.Null)
            return true;
        if (value.ValueKind != JsonValueKind.Number || !value.TryGetInt64(out var number)) return false;
        processId = number;
        return true;
    }

    private JsonElement ListInstances(IReadOnlyList<IPluginEndpoint> plugins)
    {
        // Grouped by Revit process in ascending id order, so the text and the structured list line
        // up.
        var instances = plugins.GroupBy(p => p.Info.ProcessId).OrderBy(g => g.Key).ToArray();
        var text = new StringBuilder();
        text.Append(instances.Length == 0
            ? "No Revit with Lormetra plugins is running. Ask the user to start Revit and open a model; lormetra_diagnostics tells more."
            : $"{instances.Length} Revit instance(s) with Lormetra plugins:");
        var list = new JsonArray();
        foreach (var instance in instances)
        {
            // Revit version, build and language are taken from the group's first endpoint.
            var first = instance.First().Info;
            var names = instance.Select(p => p.Info).OrderBy(i => i.PluginId, StringComparer.Ordinal).ToArray();
            // The version and language appear in parentheses only when RevitVersion is non-empty.
            text.Append("\nRevit ").Append(instance.Key.ToString(CultureInfo.InvariantCulture))
                .Append(first.RevitVersion.Length > 0 ? $" ({first.RevitVersion}, {first.RevitLanguage})" : "")
                .Append(": ").Append(string.Join(", ", names.Select(i => $"{i.PluginName} {i.PluginVersion}")));
            list.Add(new JsonObject
            {
                ["processId"] = instance.Key,
                ["revitVersion"] = first.RevitVersion,
                ["revitBuild"] = first.RevitBuild,
                ["language"] = first.RevitLanguage,
                ["plugins"] = new JsonArray([.. names.Select(i => (JsonNode)new JsonObject
                {
                    ["pluginId"] = i.PluginId,
                    ["pluginName"] = i.PluginName,
                    ["pluginVersion"] = i.PluginVersion,
                })]),
            });
        }
        // The revitProcessId hint is added only when two or more instances run.
        if (instances.Length > 1) text.Append("\nPass revitProcessId to aim a tool at one of them; without it the most recently active Revit is used.");
        // The text and structuredContent describe the same instances. isError stays false even
        // when no Revit is running.
        var body = new JsonObject
        {
            ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = text.ToString() }),
            ["structuredContent"] = new JsonObject { ["instances"] = list },
            ["isError"] = false,
        };
        using var document = JsonDocument.Parse(body.ToJsonString());
        return document.RootElement.Clone();
    }
}
