/*
 * Drives the adapter as an AI client would, through the shared AdapterSession fixture. That
 * fixture runs one adapter child process spoken to as JSON-RPC over standard input/output, with
 * the add-in's MCP server hosted in this test process. The fixture lives for the whole class, so
 * every test sees the same adapter, host and state folder, and tests that change agent mode or add
 * a plugin put it back in finally. Plugin calls carry this process's id as revitProcessId because
 * the host runs in-process.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Revit;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Adapter.Tests;

/// <summary>The adapter's jobs as an AI client runs them: over its standard input/output, against a hosted plugin.</summary>
public sealed class EndToEndTests : IClassFixture<AdapterSession>
{
    private readonly AdapterSession _session;

    public EndToEndTests(AdapterSession session) => _session = session;

    /// <summary>
    /// The text of the first content item, used both as a failure message and for wording checks.
    /// </summary>
    private static string Text(JsonElement result) => result.GetProperty("content")[0].GetProperty("text").GetString()!;

    [Fact]
    public void Initialize_announces_tools_with_list_changed()
    {
        var result = _session.Initialize.GetProperty("result");
        Assert.Equal("2025-06-18", result.GetProperty("protocolVersion").GetString());
        // listChanged is what allows the adapter to send tools/list_changed later.
        Assert.True(result.GetProperty("capabilities").GetProperty("tools").GetProperty("listChanged").GetBoolean());
    }

    [Fact]
    public void Tools_list_holds_the_adapter_tools_and_the_plugin_tools_with_revitProcessId()
    {
        var tools = _session.Request("tools/list").GetProperty("result").GetProperty("tools").EnumerateArray()
            .ToDictionary(t => t.GetProperty("name").GetString()!);
        // The adapter's own tools lead the list, starting with lormetra_list_revit_instances.
        Assert.Equal("lormetra_list_revit_instances", tools.Keys.First());
        Assert.Contains("lormetra_timeline", tools.Keys);
        Assert.Contains("whyhidden_apply_fix", tools.Keys);
        var diagnose = tools["whyhidden_diagnose"];
        // The adapter adds an integer revitProcessId to each plugin tool's schema so a call can
        // pick its host.
        Assert.Equal("integer", diagnose.GetProperty("inputSchema").GetProperty("properties").GetProperty("revitProcessId").GetProperty("type").GetString());
    }

    /// <summary>
    /// A one-tool plugin registered under the id "adaptertwo", so its tool shows as
    /// adaptertwo_echo.
    /// </summary>
    private sealed class EchoTool() : McpTool<JsonObject>(new ToolDefinition("adaptertwo_echo", "Echo", "Says it back.",
        """{"type":"object","properties":{}}""", new ToolAnnotations(true, false)))
    {
        protected override ToolCallResult Execute(JsonObject arguments, McpToolContext context) => ToolCallResult.Text("echo");
    }

    [Fact]
    public void A_plugin_that_starts_later_changes_the_tool_list_and_the_client_is_told()
    {
        // The client has seen the list once before the second plugin starts.
        _session.Request("tools/list");
        var second = McpRevitHost.Create(_session.Session.UIControlledApplication, new Hosting.McpHostOptions("adaptertwo", "Adapter Two", "1.0.0"));
        second.AddTool(new EchoTool());
        second.Start();
        try
        {
            // One call in between, then up to 30 seconds of reading for the list_changed
            // notification. Any other messages read meanwhile are dropped.
            _session.Call("lormetra_list_revit_instances");
            _session.WaitForNotification("notifications/tools/list_changed", TimeSpan.FromSeconds(30));
            var tools = _session.Request("tools/list").GetProperty("result").GetProperty("tools").EnumerateArray();
            Assert.Contains(tools, t => t.GetProperty("name").GetString() == "adaptertwo_echo");
        }
        finally
        {
            // Stopped in finally so the extra plugin doesn't stay in the shared host for later
            // tests.
            second.Stop();
        }
    }

    [Fact]
    public void Whyhidden_diagnose_is_routed_to_the_add_in()
    {
        // Elements 101 and 105 in view 200 of the sample model, sent to this process's host.
        var result = _session.Call("whyhidden_diagnose", new JsonObject
        {
            ["elementIds"] = new JsonArray(101, 105), ["viewId"] = 200, ["revitProcessId"] = Environment.ProcessId,
        });
        Assert.False(result.GetProperty("isError").GetBoolean(), Text(result));
        var statuses = result.GetProperty("structuredContent").GetProperty("results").EnumerateArray().Select(r => r.GetProperty("status").GetString()!).ToArray();
        // One status per element, in the order the ids were sent.
        Assert.Equal(["Hidden", "Camouflaged"], statuses);
    }

    [Fact]
    public void List_revit_instances_names_the_host_and_its_plugin()
    {
        // Single, since exactly one instance must carry this process's id.
        var instance = _session.Call("lormetra_list_revit_instances").GetProperty("structuredContent").GetProperty("instances").EnumerateArray()
            .Single(i => i.GetProperty("processId").GetInt32() == Environment.ProcessId);
        Assert.Equal("2025", instance.GetProperty("revitVersion").GetString());
        Assert.Equal("whyhidden", instance.GetProperty("plugins")[0].GetProperty("pluginId").GetString());
    }

    [Fact]
    public void Timeline_start_mark_stop_logs_the_calls_and_writes_the_chapters()
    {
        Assert.True(_session.Call("lormetra_timeline", new JsonObject { ["action"] = "start", ["name"] = "Demo" }).GetProperty("structuredContent").GetProperty("recording").GetBoolean());
        _session.Call("lormetra_list_revit_instances");
        _session.Call("lormetra_timeline", new JsonObject { ["action"] = "mark", ["name"] = "Scene 1" });
        var stopped = _session.Call("lormetra_timeline", new JsonObject { ["action"] = "stop" }).GetProperty("structuredContent");

        // Only the list call between start and stop counts as a call; the timeline's own actions
        // are not counted.
        Assert.Equal(1, stopped.GetProperty("calls").GetInt32());
        Assert.Equal(1, stopped.GetProperty("marks").GetInt32());
        var log = File.ReadAllLines(stopped.GetProperty("path").GetString()!);
        // The log holds JSON lines, one event per line under "ev".
        Assert.Equal(["start", "call", "mark", "stop"], log.Select(l => JsonDocument.Parse(l).RootElement.GetProperty("ev").GetString()!).ToArray());
        Assert.Contains("lormetra_list_revit_instances", log[1]);
        // Start and mark come moments apart, so both chapters sit at 00:00.
        Assert.StartsWith("Chapters (for a video description)\n00:00 Demo\n00:00 Scene 1", File.ReadAllText(stopped.GetProperty("textPath").GetString()!));
    }

    [Fact]
    public void Diagnostics_reports_the_connected_plugin_and_the_agent_mode()
    {
        var result = _session.Call("lormetra_diagnostics");
        var structured = result.GetProperty("structuredContent");
        Assert.True(structured.GetProperty("adapter").GetProperty("agentMode").GetBoolean());
        var revit = structured.GetProperty("revit").EnumerateArray().Single(r => r.GetProperty("processId").GetInt32() == Environment.ProcessId);
        Assert.Equal("whyhidden", revit.GetProperty("plugins")[0].GetProperty("pluginId").GetString());
        // The text report names the host's process id and version and each connected plugin with
        // its version.
        Assert.Contains($"Revit {Environment.ProcessId} (2025): connected plugins whyhidden 1.0.0", Text(result));
    }

    [Fact]
    public void Status_register_and_unregister_report_the_clients_and_switch_agent_mode()
    {
        // Claude Code counts as installed when its folder exists.
        Directory.CreateDirectory(Path.Combine(_session.Folder, ".claude"));
        // register, status and unregister each run as a separate adapter process with --json,
        // through Run.
        try
        {
            var registered = Run("register", "--json");
            var code = registered.GetProperty("clients").EnumerateArray().Single(c => c.GetProperty("client").GetString() == "claudeCode");
            Assert.Equal("registered", code.GetProperty("state").GetString());
            Assert.True(code.GetProperty("changed").GetBoolean());
            Assert.True(registered.GetProperty("agentMode").GetBoolean());
            // The registered command is the adapter's path without the .dll extension.
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Lormetra.Mcp.Adapter"), code.GetProperty("registeredCommand").GetString());
            // The config is written under the session folder, which is HOME for the child, and
            // points at the same command.
            var config = JsonDocument.Parse(File.ReadAllText(Path.Combine(_session.Folder, ".claude.json"))).RootElement;
            Assert.Equal(code.GetProperty("registeredCommand").GetString(), config.GetProperty("mcpServers").GetProperty("lormetra").GetProperty("command").GetString());

            var status = Run("status", "--json");
            Assert.Equal(1, status.GetProperty("cli").GetInt32());
            // A client whose folder is absent reports notInstalled.
            Assert.Equal("notInstalled", status.GetProperty("clients").EnumerateArray().Single(c => c.GetProperty("client").GetString() == "antigravity").GetProperty("state").GetString());

            var unregistered = Run("unregister", "--json");
            // Unregister also turns agent mode off, which is why finally turns it back on.
            Assert.False(unregistered.GetProperty("agentMode").GetBoolean());
            Assert.Equal("notRegistered", unregistered.GetProperty("clients").EnumerateArray().Single(c => c.GetProperty("client").GetString() == "claudeCode").GetProperty("state").GetString());
        }
        finally
        {
            _session.SetAgentMode(true);
        }
    }

    [Fact]
    public void Calls_are_refused_for_a_missing_instance_an_unknown_tool_and_with_agent_mode_off()
    {
        // Process id 1 isn't a running host. These two calls are made while agent mode is still
        // on, and their results are checked at the end.
        var missing = _session.Call("whyhidden_diagnose", new JsonObject { ["elementIds"] = new JsonArray(101), ["revitProcessId"] = 1 });
        var unknown = _session.Call("nothing_here");
        _session.SetAgentMode(false);
        try
        {
            var refused = _session.Call("whyhidden_diagnose", new JsonObject { ["elementIds"] = new JsonArray(101) });
            var instances = _session.Call("lormetra_list_revit_instances");

            Assert.True(refused.GetProperty("isError").GetBoolean());
            Assert.StartsWith("Agent Mode is off in Revit.", Text(refused));
            // The adapter's own tools keep working with agent mode off; only the plugin call is
            // refused.
            Assert.False(instances.GetProperty("isError").GetBoolean());
        }
        finally
        {
            _session.SetAgentMode(true);
        }
        Assert.StartsWith("No Revit with process id 1 is running (running: ", Text(missing));
        Assert.StartsWith("Unknown tool nothing_here.", Text(unknown));
    }

    private JsonElement Run(params string[] arguments)
    {
        using var cli = _session.Start(arguments);
        // Standard output is read to its end before WaitForExit so the child can't block on a full
        // pipe. A non-zero exit shows both its output and its error stream.
        var output = cli.StandardOutput.ReadToEnd();
        cli.WaitForExit();
        Assert.True(cli.ExitCode == 0, output + cli.StandardError.ReadToEnd());
        return JsonDocument.Parse(output).RootElement.Clone();
    }
}
