using System.Text.Json;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;
using RevitStandIn;

namespace Lormetra.Mcp.Tests;

/// <summary>
/// Two hosts made by McpRevitHost.Create on the host stand-in: one with a JSON model open, one on
/// a session with no document. A thread plays the host's idle pass, which runs the raised external
/// events that carry the tool calls; Paused stops it.
/// </summary>
public sealed class McpHostFixture : IDisposable
{
    /// <summary>
    /// Seven elements. The active view 3 is the Level 1 floor plan, element 6 is a template and so
    /// is not openable, and wall 100 is the element the constructor selects.
    /// </summary>
    private const string Model = """
        {
          "title": "Mcp Test Model",
          "activeView": 3,
          "elements": [
            { "id": 1, "class": "Level", "name": "Level 1", "elevation": 0.0 },
            { "id": 2, "class": "Phase", "name": "New Construction", "sequence": 1 },
            { "id": 3, "class": "ViewPlan", "name": "Level 1", "viewType": "FloorPlan", "level": 1, "phase": 2 },
            { "id": 4, "class": "View3D", "name": "{3D}", "viewType": "ThreeD" },
            { "id": 5, "class": "ViewSection", "name": "Section 1", "viewType": "Section" },
            { "id": 6, "class": "ViewPlan", "name": "Plan Template", "viewType": "FloorPlan", "isTemplate": true },
            { "id": 100, "class": "Wall", "name": "Wall 1", "category": "OST_Walls", "level": 1 }
          ]
        }
        """;

    private readonly Thread _pump;
    /// <summary>
    /// The pump thread reads this flag and Dispose sets it, so it is volatile and each new loop
    /// pass sees the change.
    /// </summary>
    private volatile bool _stop;

    public McpHostFixture()
    {
        // Each fixture gets a fresh temp folder, which Dispose deletes only after both hosts and
        // the pump have stopped.
        Folder = Directory.CreateTempSubdirectory("lormetra-mcp-tests").FullName;
        // Logs and snapshots (the local application data) and the agent-mode and settings files
        // (the state folder) go to the temp folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        Environment.SetEnvironmentVariable("LORMETRA_MCP_STATE_DIR", Folder);
        // Agent Mode starts on so tool calls are accepted. The agent-mode test turns it off and
        // writes true again in its finally block.
        AgentMode = AgentModeFile.Default();
        AgentMode.Write(true, DateTimeOffset.Now);

        var modelPath = Path.Combine(Folder, "model.json");
        File.WriteAllText(modelPath, Model);
        Session = new HostSession();
        Session.Output = _ => { };
        // Selecting wall 100 is what makes lormetra_get_context report selectedElementIds as
        // [100].
        Session.OpenModel(modelPath).Selection.SetElementIds([new ElementId(100L)]);
        // The tests check the plugin id "mcptest" through hello and the settings store, and look
        // for the display name "Mcp Test" in the text of the disabled-plugin refusal.
        Host = McpRevitHost.Create(Session.UIControlledApplication, new McpHostOptions("mcptest", "Mcp Test", "1.0.0"));
        Host.Start();

        // The session made last is the one ExternalEvent.Create binds to, so each host is made
        // right after its own session.
        EmptySession = new HostSession { Output = _ => { } };
        // No model is opened on this session, so tool calls on this host fail with -32002 and are
        // not retryable.
        EmptyHost = McpRevitHost.Create(EmptySession.UIControlledApplication, new McpHostOptions("mcpempty", "Mcp Empty", "1.0.0"));
        EmptyHost.Start();

        // About every 5 ms both sessions get an idle pass. While Paused is set, the loop keeps
        // running but skips the passes, so no queued call is carried out until it is cleared.
        _pump = new Thread(() =>
        {
            while (!_stop)
            {
                if (!Paused)
                {
                    Session.PumpIdle();
                    EmptySession.PumpIdle();
                }
                Thread.Sleep(5);
            }
        }) { IsBackground = true, Name = "stand-in API thread" };
        _pump.Start();
    }

    public string Folder { get; }
    internal AgentModeFile AgentMode { get; }
    public HostSession Session { get; }
    public HostSession EmptySession { get; }
    public McpHost Host { get; }
    public McpHost EmptyHost { get; }
    /// <summary>
    /// Set from the test thread by the busy test and read by the pump thread.
    /// </summary>
    public volatile bool Paused;

    public void Dispose()
    {
        Host.Stop();
        EmptyHost.Stop();
        _stop = true;
        _pump.Join();
        Directory.Delete(Folder, true);
    }
}

public sealed class McpHostTests : IClassFixture<McpHostFixture>
{
    private readonly McpHostFixture _fixture;

    public McpHostTests(McpHostFixture fixture) => _fixture = fixture;

    /// <summary>
    /// Fails the test with the first content text as its message if isError is true, and otherwise
    /// returns structuredContent.
    /// </summary>
    private static JsonElement Structured(JsonElement response)
    {
        var result = response.GetProperty("result");
        Assert.False(result.GetProperty("isError").GetBoolean(), result.GetProperty("content")[0].GetProperty("text").GetString());
        return result.GetProperty("structuredContent");
    }

    private static int ErrorCode(JsonElement response) => response.GetProperty("error").GetProperty("code").GetInt32();

    [Fact]
    public void Hello_ping_and_tools_list()
    {
        // A plain PipeClient with no handshake, because this test sends lormetra/hello itself. Of
        // the offered protocol versions 3 and 1, the host answers 1.
        using var client = new PipeClient(_fixture.Host.PipeName);
        var hello = client.Call("lormetra/hello", new { protocolVersions = new[] { 3, 1 }, client = new { name = "tests", version = "1" } });
        var result = hello.GetProperty("result");
        Assert.Equal(1, result.GetProperty("protocolVersion").GetInt32());
        Assert.Equal("mcptest", result.GetProperty("server").GetProperty("pluginId").GetString());
        Assert.Equal("0.5.0", result.GetProperty("server").GetProperty("lormetraMcpVersion").GetString());
        // The host runs inside the test process, so it reports the test's own process id.
        Assert.Equal(Environment.ProcessId, result.GetProperty("revit").GetProperty("processId").GetInt32());

        Assert.Equal(JsonValueKind.Object, client.Call("lormetra/ping").GetProperty("result").ValueKind);

        var names = client.Call("tools/list").GetProperty("result").GetProperty("tools").EnumerateArray()
            .Select(t => t.GetProperty("name").GetString()).ToArray();
        Assert.Contains("lormetra_get_context", names);
        Assert.Contains("lormetra_list_views", names);
        Assert.Contains("lormetra_view_frame", names);
        // Development tools are registered only when the options allow them.
        Assert.DoesNotContain(names, n => n!.StartsWith("lormetra_dev_", StringComparison.Ordinal));
    }

    [Fact]
    public void Get_context_reports_the_open_model_its_active_view_and_selection()
    {
        using var client = PipeClient.Hello(_fixture.Host.PipeName);
        var context = Structured(client.CallTool("lormetra_get_context"));
        var document = context.GetProperty("document");
        Assert.Equal("Mcp Test Model", document.GetProperty("title").GetString());
        Assert.Equal("Level 1", document.GetProperty("activeView").GetProperty("name").GetString());
        Assert.Equal("FloorPlan", document.GetProperty("activeView").GetProperty("viewType").GetString());
        // The wall selected in the fixture constructor.
        Assert.Equal([100L], document.GetProperty("selectedElementIds").EnumerateArray().Select(e => e.GetInt64()));
        Assert.True(context.GetProperty("documents")[0].GetProperty("isActive").GetBoolean());
    }

    [Fact]
    public void List_views_lists_the_openable_views_of_the_model()
    {
        using var client = PipeClient.Hello(_fixture.Host.PipeName);
        var all = Structured(client.CallTool("lormetra_list_views"));
        // The template is not openable, so three of the four views are listed.
        Assert.Equal(3, all.GetProperty("total").GetInt32());
        // The expected order matches an ordinal sort of the names, where "{" comes after the
        // letters.
        Assert.Equal(["Level 1", "Section 1", "{3D}"], all.GetProperty("views").EnumerateArray().Select(v => v.GetProperty("name").GetString()));

        // The lowercase filter "section" is expected to match the view whose viewType is Section.
        var sections = Structured(client.CallTool("lormetra_list_views", new { type = "section" }));
        Assert.Equal("Section 1", Assert.Single(sections.GetProperty("views").EnumerateArray()).GetProperty("name").GetString());
    }

    [Fact]
    public void View_frame_restore_brings_back_the_saved_view_and_zoom()
    {
        using var client = PipeClient.Hello(_fixture.Host.PipeName);
        // Saves the current view and window under "intro". The reply's window is compared after
        // the restore.
        var saved = Structured(client.CallTool("lormetra_view_frame", new { action = "save", name = "intro" }));

        // Zooming by 4 and then opening {3D} change both the zoom and the view, so the restore has
        // to bring back both.
        Structured(client.CallTool("lormetra_zoom", new { factor = 4.0 }));
        Assert.Equal("{3D}", Structured(client.CallTool("lormetra_open_view", new { view = "{3D}" })).GetProperty("view").GetProperty("name").GetString());

        var restored = Structured(client.CallTool("lormetra_view_frame", new { action = "restore", name = "intro" }));
        Assert.Equal("Level 1", restored.GetProperty("view").GetProperty("name").GetString());
        Assert.Equal(saved.GetProperty("window").GetRawText(), restored.GetProperty("window").GetRawText());
        // Checks the session's actual active view as well as the tool's reply.
        Assert.Equal("Level 1", _fixture.Session.ActiveUIDocument!.ActiveView.Name);

        var unknown = client.CallTool("lormetra_view_frame", new { action = "restore", name = "outro" });
        // Restoring a frame name that was never saved is an invalid-params error.
        Assert.Equal(-32602, ErrorCode(unknown));
    }

    [Fact]
    public void Snapshot_pictures_the_window_for_visible_and_the_whole_view_for_whole()
    {
        var window = _fixture.Session.ActiveUIDocument!.GetOpenUIViews().Single(v => v.ViewId == new ElementId(3L));
        // A 40 by 10 window pictured 800 pixels wide gives 800 × 10 / 40 = 200 pixels of height
        // for the visible area.
        window.ZoomAndCenterRectangle(new XYZ(0, 0, 0), new XYZ(40, 10, 0));
        try
        {
            using var client = PipeClient.Hello(_fixture.Host.PipeName);
            var visible = Structured(client.CallTool("lormetra_snapshot", new { area = "visible", width = 800 }));
            var whole = Structured(client.CallTool("lormetra_snapshot", new { area = "whole", width = 800 }));

            Assert.Equal(200, visible.GetProperty("heightPixels").GetInt32());
            Assert.Equal(800, whole.GetProperty("heightPixels").GetInt32());
        }
        finally
        {
            // Refits the shared Level 1 window so later tests do not see this zoom.
            window.ZoomToFit();
        }
    }

    [Fact]
    public void Calls_are_refused_before_hello_for_unknown_tools_bad_arguments_and_without_a_document()
    {
        // A client that skipped hello is refused with -32600, and the message names
        // lormetra/hello.
        using (var fresh = new PipeClient(_fixture.Host.PipeName))
        {
            var early = fresh.CallTool("lormetra_get_context");
            Assert.Equal(-32600, ErrorCode(early));
            Assert.Contains("lormetra/hello", early.GetProperty("error").GetProperty("message").GetString());
        }

        using var client = PipeClient.Hello(_fixture.Host.PipeName);
        var unknown = client.CallTool("lormetra_no_such_tool");
        // -32003 carries the kind ToolNotFound in its error data.
        Assert.Equal(-32003, ErrorCode(unknown));
        Assert.Equal("ToolNotFound", unknown.GetProperty("error").GetProperty("data").GetProperty("kind").GetString());

        // A limit of 0, a string limit and a tools/call with no name are all invalid params. An
        // unknown method gets -32601.
        Assert.Equal(-32602, ErrorCode(client.CallTool("lormetra_list_views", new { limit = 0 })));
        Assert.Equal(-32602, ErrorCode(client.CallTool("lormetra_list_views", new { limit = "many" })));
        Assert.Equal(-32602, ErrorCode(client.Call("tools/call", new { arguments = new { } })));
        Assert.Equal(-32601, ErrorCode(client.Call("lormetra/unknown")));

        using var empty = PipeClient.Hello(_fixture.EmptyHost.PipeName);
        var none = empty.CallTool("lormetra_list_views");
        Assert.Equal(-32002, ErrorCode(none));
        Assert.False(none.GetProperty("error").GetProperty("data").GetProperty("retryable").GetBoolean());
    }

    [Fact]
    public void With_agent_mode_off_a_call_answers_with_a_tool_error()
    {
        using var client = PipeClient.Hello(_fixture.Host.PipeName);
        // Written after the connection is open, so the next call on this same connection sees the
        // mode off.
        _fixture.AgentMode.Write(false, DateTimeOffset.Now);
        try
        {
            var result = client.CallTool("lormetra_get_context").GetProperty("result");
            Assert.True(result.GetProperty("isError").GetBoolean());
            Assert.Contains("Agent Mode is off", result.GetProperty("content")[0].GetProperty("text").GetString());
            // The mode is read on every call.
            _fixture.AgentMode.Write(true, DateTimeOffset.Now);
            Structured(client.CallTool("lormetra_get_context"));
        }
        finally
        {
            // Ensures later tests sharing the fixture are not refused, even if an assertion above
            // fails.
            _fixture.AgentMode.Write(true, DateTimeOffset.Now);
        }
    }

    [Fact]
    public void A_plugin_turned_off_in_settings_is_refused()
    {
        var store = McpSettingsStore.Default();
        using var client = PipeClient.Hello(_fixture.Host.PipeName);
        // Disables this host's plugin id after hello. The call then answers with a tool error
        // naming the plugin, not a JSON-RPC error.
        store.Save(McpSettings.Default.WithPluginEnabled("mcptest", false));
        try
        {
            var result = client.CallTool("lormetra_get_context").GetProperty("result");
            Assert.True(result.GetProperty("isError").GetBoolean());
            Assert.Contains("Mcp Test", result.GetProperty("content")[0].GetProperty("text").GetString());
        }
        finally
        {
            // Puts back the default settings so the plugin is enabled again for the other tests.
            store.Save(McpSettings.Default);
        }
    }

    [Fact]
    public void RevitChange_rolls_a_dry_run_back_and_keeps_a_real_one()
    {
        // A session of its own, so the shared model keeps its wall.
        var path = Path.Combine(_fixture.Folder, "change.json");
        // Uses a copy of the model opened in a new session, so deleting the wall here does not
        // touch the fixture's document.
        File.Copy(Path.Combine(_fixture.Folder, "model.json"), path);
        var document = new HostSession { Output = _ => { } }.OpenModel(path).Document;
        var wall = new ElementId(100L);
        // Deletes the wall in its own transaction and returns how many elements were deleted.
        int Delete()
        {
            using var transaction = new Transaction(document, "Delete wall");
            transaction.Start();
            int deleted = document.Delete(wall).Count;
            transaction.Commit();
            return deleted;
        }

        // A dry run still returns the delegate's result, 1, yet the wall is still there
        // afterwards.
        Assert.Equal(1, RevitChange.Run(document, "Dry run", dryRun: true, Delete));
        Assert.NotNull(document.GetElement(wall));

        Assert.Equal(1, RevitChange.Run(document, "Delete wall", dryRun: false, Delete));
        Assert.Null(document.GetElement(wall));
    }

    [Fact]
    public void A_line_over_16_MiB_is_refused_and_the_connection_stays_open()
    {
        using var client = PipeClient.Hello(_fixture.Host.PipeName);
        // The 'a' string alone is 16 × 1024 × 1024 = 16,777,216 characters, so the line is over
        // the limit even before the spaces and braces are counted.
        client.SendLine(new string(' ', 100) + "{\"x\":\"" + new string('a', 16 * 1024 * 1024) + "\"}");
        var refused = client.ReadMessage();
        // The id is null because the refused line's id was never read.
        Assert.Equal(JsonValueKind.Null, refused.GetProperty("id").ValueKind);
        Assert.Equal(-32600, ErrorCode(refused));
        Assert.Contains("16 MB", refused.GetProperty("error").GetProperty("message").GetString());

        // A ping answered on the same client shows the connection survived the refusal.
        Assert.Equal(JsonValueKind.Object, client.Call("lormetra/ping").GetProperty("result").ValueKind);
    }

    [Fact]
    public void Batches_bad_json_and_notifications()
    {
        using var client = PipeClient.Hello(_fixture.Host.PipeName);
        // A batch (a JSON array) is refused with -32600 and a message mentioning Batch.
        client.SendLine("[{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"lormetra/ping\"}]");
        var batch = client.ReadMessage();
        Assert.Equal(-32600, ErrorCode(batch));
        Assert.Contains("Batch", batch.GetProperty("error").GetProperty("message").GetString());

        client.SendLine("{not json");
        // Text that is not JSON gets the parse error -32700.
        Assert.Equal(-32700, ErrorCode(client.ReadMessage()));

        // A notification gets no answer: the next line read is the ping's.
        client.SendLine("{\"jsonrpc\":\"2.0\",\"method\":\"lormetra/ping\"}");
        Assert.Equal(JsonValueKind.Object, client.Call("lormetra/ping").GetProperty("result").ValueKind);

        // Any jsonrpc version other than "2.0" is an invalid request.
        client.SendLine("{\"jsonrpc\":\"1.0\",\"id\":9,\"method\":\"lormetra/ping\"}");
        Assert.Equal(-32600, ErrorCode(client.ReadMessage()));
    }

    [Fact]
    public void A_call_the_host_does_not_start_in_time_is_busy_and_retryable()
    {
        using var client = PipeClient.Hello(_fixture.Host.PipeName);
        // A timeoutMs of 0 and one of 120001 are both rejected as invalid params.
        Assert.Equal(-32602, ErrorCode(client.CallTool("lormetra_get_context", timeoutMs: 0)));
        Assert.Equal(-32602, ErrorCode(client.CallTool("lormetra_get_context", timeoutMs: 120001)));

        _fixture.Paused = true;
        // A pass that had begun before the pause ends well within this.
        Thread.Sleep(100);
        try
        {
            // With the idle passes paused, the call is never started within 200 ms, so it is
            // answered with -32001 and marked retryable.
            var busy = client.CallTool("lormetra_get_context", timeoutMs: 200);
            Assert.Equal(-32001, ErrorCode(busy));
            Assert.True(busy.GetProperty("error").GetProperty("data").GetProperty("retryable").GetBoolean());
        }
        finally
        {
            // Resumes the idle passes even if the assertions fail, so later calls can run.
            _fixture.Paused = false;
        }

        // The abandoned call is skipped when the host runs again; the next one is answered.
        Structured(client.CallTool("lormetra_get_context", timeoutMs: 5000));
    }
}
