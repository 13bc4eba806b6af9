/*
 * Runs the WhyHidden MCP tools and the update check. One McpServerFixture, shared by every test in
 * the class, points the data and MCP state folders at a temp folder, writes agent mode as enabled,
 * opens the sample model, registers the diagnose and apply-fix tools and starts the host. Tests
 * call tools through PipeClient on the host's pipe, and those calls complete only while the
 * fixture's thread keeps pumping the session's idle pass. The update test serves a release
 * manifest from a local HttpListener and polls UpdateScheduler until a result arrives or the check
 * finishes.
 */
using System.Net;
using System.Text.Json;
using Autodesk.Revit.DB;
using HiddenReasons;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;
using Lormetra.Updater;
using Lormetra.WhyHidden.Mcp;
using RevitStandIn;

// ExternalEvent.Create binds to the host session made last, so sessions are not made in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lormetra.WhyHidden.Tests;

/// <summary>
/// The MCP server as Application.StartMcpServer builds it (McpRevitHost.Create with the two
/// WhyHidden tools) on the host stand-in with the sample model open; a thread plays the host's
/// idle pass, which runs the external events that carry the tool calls.
/// </summary>
public sealed class McpServerFixture : IDisposable
{
    private readonly Thread _pump;
    /// <summary>
    /// Marked volatile so the pump thread sees the flag that Dispose sets from another thread.
    /// </summary>
    private volatile bool _stop;

    public McpServerFixture()
    {
        Folder = Directory.CreateTempSubdirectory("lormetra-whyhidden-tests").FullName;
        // Both variables point at the same folder before any host object is made.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        Environment.SetEnvironmentVariable("LORMETRA_MCP_STATE_DIR", Folder);
        // The agent-mode file is written as enabled before the host starts.
        File.WriteAllText(Path.Combine(Folder, "agent-mode.json"), "{\n  \"enabled\": true,\n  \"changedAt\": \"2026-01-01T00:00:00.000+00:00\"\n}\n");
        Session = new HostSession { Output = _ => { } };
        Document = AddIn.Open(Session, "whyhidden-sample.json", Folder);
        Host = McpRevitHost.Create(Session.UIControlledApplication, new McpHostOptions("whyhidden", "Lormetra.WhyHidden", "1.0.0")
        {
            Log = new SerilogMcpLog(AddIn.Log),
        });
        var diagnoser = AddIn.Diagnoser();
        Host.AddTool(new DiagnoseVisibilityTool(diagnoser));
        Host.AddTool(new ApplyFixTool(diagnoser, new VisibilityFixer()));
        Host.Start();
        _pump = new Thread(() =>
        {
            while (!_stop)
            {
                Session.PumpIdle();
                // The 5 ms pause keeps the loop from spinning between idle passes.
                Thread.Sleep(5);
            }
        }) { IsBackground = true };
        _pump.Start();
    }

    public string Folder { get; }
    public HostSession Session { get; }
    public Document Document { get; }
    public McpHost Host { get; }

    public void Dispose()
    {
        // The host stops while the pump still runs. Setting the flag then ends the loop, and Join
        // waits for the last pass before the folder is deleted.
        Host.Stop();
        _stop = true;
        _pump.Join();
        Directory.Delete(Folder, true);
    }
}

public sealed class WhyHiddenJobsTests : IClassFixture<McpServerFixture>
{
    private readonly McpServerFixture _server;

    public WhyHiddenJobsTests(McpServerFixture server) => _server = server;

    [Fact]
    public void Diagnose_tool_answers_status_and_reasons_of_several_elements_from_the_model()
    {
        // The pipe name starts with a fixed prefix followed by the server name given in
        // McpHostOptions.
        Assert.StartsWith("lormetra-mcp-whyhidden-", _server.Host.PipeName);
        using var client = PipeClient.Hello(_server.Host.PipeName);

        // 999 is not in the model, so the reply also carries a not-found row next to the real
        // elements.
        var result = client.CallTool("whyhidden_diagnose", new { elementIds = new[] { 100, 101, 102, 103, 104, 105, 999 }, viewId = 200 }).GetProperty("result");

        Assert.False(result.GetProperty("isError").GetBoolean());
        var rows = result.GetProperty("structuredContent").GetProperty("results").EnumerateArray()
            .Select(r => (r.GetProperty("elementId").GetInt64(), r.GetProperty("status").GetString(),
                string.Join(",", r.GetProperty("reasons").EnumerateArray().Select(x => x.GetProperty("reason").GetString() + ":" + x.GetProperty("fixKind")))))
            .ToArray();
        // The view's temporary hide is reported for every element it doesn't show.
        const string TemporaryHide = "TemporaryHide:ResetTemporaryHide";
        // 100 is visible; 101 to 104 are hidden by the temporary hide, with 102 to 104 also
        // listing their own cause; 105 is camouflaged by an override.
        Assert.Equal(new (long, string?, string)[]
        {
            (100L, "Visible", ""),
            (101L, "Hidden", TemporaryHide),
            (102L, "Hidden", "Phase:," + TemporaryHide),
            (103L, "Hidden", "SectionBox:," + TemporaryHide),
            (104L, "Hidden", "ViewFilter:," + TemporaryHide),
            (105L, "Camouflaged", "OverrideGraphics:ResetOverrideGraphics"),
            (999L, "ElementNotFound", ""),
        }, rows);
        // English texts for the agent, in the language's own slot.
        Assert.Contains("Element 102 on view 200: Hidden. Wrong phase (Future Works)", result.GetProperty("content")[0].GetProperty("text").GetString());
    }

    [Fact]
    public void Apply_fix_refuses_a_fix_not_offered_and_otherwise_stops_at_the_hidden_transaction_name_leaving_the_model()
    {
        using var client = PipeClient.Hello(_server.Host.PipeName);
        var view = (View)_server.Document.GetElement(new ElementId(200L));

        // UnhideElement is a valid kind but is not offered for 101, so the call is refused with
        // NotApplicable and the fixes that are available.
        var refused = client.CallTool("whyhidden_apply_fix", new { elementId = 101, viewId = 200, fixKind = "UnhideElement" }).GetProperty("result");
        Assert.True(refused.GetProperty("isError").GetBoolean());
        Assert.Contains("(NotApplicable): No hiding reason of this element on this view offers UnhideElement. Status: Hidden; available fixes: ResetTemporaryHide.",
            refused.GetProperty("content")[0].GetProperty("text").GetString());

        // The fixer names its transaction with a hidden text, which this repository does not hold.
        foreach (var dryRun in new[] { true, false })
        {
            var failed = client.CallTool("whyhidden_apply_fix", new { elementId = 101, viewId = 200, fixKind = "ResetTemporaryHide", dryRun }).GetProperty("result");
            Assert.Contains("(Failed): Object reference not set", failed.GetProperty("content")[0].GetProperty("text").GetString());
            // Both the dry run and the real run fail, leaving the temporary hide active and no
            // transaction open.
            Assert.True(view.IsTemporaryHideIsolateActive());
            Assert.False(_server.Document.IsModifiable);
        }

        // A raw tools/call without a viewId and with an unknown fixKind is rejected with the list
        // of allowed kinds.
        var invalid = client.Call("tools/call", new { name = "whyhidden_apply_fix", arguments = new { elementId = 101, fixKind = "Reset" } });
        Assert.Contains("fixKind must be one of: UnhideElement, ResetOverrideGraphics, ResetTemporaryHide.", invalid.GetRawText());
    }

    [Fact]
    public void Update_check_at_start_takes_the_newer_release_from_the_manifest_server()
    {
        using var listener = new HttpListener();
        // Binding to port 0 lets the OS choose a free port, which is released again for the
        // HttpListener.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Answers one request with the manifest and closes; no later request is served.
        _ = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var body = """{"schemaVersion":1,"plugin":"Lormetra.WhyHidden","latest":{"version":"1.2.0","revitVersions":["2025"],"changelog":["Faster"]},"history":[]}"""u8.ToArray();
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        // The scheduler reads the manifest URL from this variable, which sends it to the local
        // listener.
        Environment.SetEnvironmentVariable(UpdateScheduler.ManifestUrlVariable, $"http://127.0.0.1:{port}/Lormetra.WhyHidden/releases.json");
        var logged = new List<string>();
        using var updates = new UpdateScheduler("Lormetra.WhyHidden", logged.Add, TimeSpan.Zero,
            new UpdateChecker(new UpdateStateStore(Path.Combine(_server.Folder, "updater"))));

        // As Application.StartUpdateCheck and its Idling poll do.
        updates.RunCheck("1.0.0", "2025", true);
        UpdateCheckResult? found = null;
        // Polls up to 200 times at 50 ms, about ten seconds in all, and stops early if the check
        // finishes with no result.
        for (var i = 0; i < 200 && found is null; i++)
        {
            found = updates.TakePending(out var done);
            if (done && found is null) break;
            Thread.Sleep(50);
        }

        Assert.Equal(UpdateCheckStatus.UpdateAvailable, found?.Status);
        // The notice carries both the offered version and the installed version.
        Assert.Equal(("1.2.0", "1.0.0"), (found!.Notice!.Version, found.Notice.InstalledVersion));
        // Its log line and the notice dialog read hidden texts.
        Assert.Empty(logged);
    }
}
