using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;
using RevitStandIn;

namespace Lormetra.Mcp.Adapter.Tests;

/// <summary>
/// An AI client's session: a plugin host made by McpRevitHost.Create on the host stand-in (the
/// library's own host, with its lormetra_* tools, in this process), and the adapter program
/// started as a child process that speaks MCP over its standard input/output.
/// </summary>
public sealed class AdapterSession : IDisposable
{
    private const string Model = """
        {
          "title": "Adapter Test Model",
          "activeView": 2,
          "elements": [
            { "id": 1, "class": "Level", "name": "Level 1", "elevation": 0.0 },
            { "id": 2, "class": "ViewPlan", "name": "Level 1", "viewType": "FloorPlan", "level": 1 },
            { "id": 100, "class": "Wall", "name": "Wall 1", "category": "OST_Walls", "level": 1 }
          ]
        }
        """;

    private readonly Thread _pump;
    private readonly Process _adapter;
    private volatile bool _stop;
    private int _nextId;

    public AdapterSession()
    {
        Folder = Directory.CreateTempSubdirectory("lormetra-adapter-tests").FullName;
        // State (agent-mode.json, settings, timeline, tool cache) and local data (logs) in the temp folder.
        Environment.SetEnvironmentVariable("LORMETRA_MCP_STATE_DIR", Folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        SetAgentMode(true);
        File.WriteAllText(Path.Combine(Folder, "settings.json"), """{"plugins":{}}""");

        var modelPath = Path.Combine(Folder, "model.json");
        File.WriteAllText(modelPath, Model);
        Session = new HostSession { Output = _ => { } };
        Session.OpenModel(modelPath);
        Host = McpRevitHost.Create(Session.UIControlledApplication, new McpHostOptions("adaptertest", "Adapter Test", "1.2.0"));
        Host.Start();
        _pump = new Thread(() =>
        {
            while (!_stop)
            {
                Session.PumpIdle();
                Thread.Sleep(5);
            }
        }) { IsBackground = true };
        _pump.Start();
        _adapter = Start();
        Initialize = Request("initialize", new JsonObject { ["protocolVersion"] = "2025-06-18", ["capabilities"] = new JsonObject(), ["clientInfo"] = new JsonObject { ["name"] = "tests", ["version"] = "1" } });
        Send(new JsonObject { ["jsonrpc"] = "2.0", ["method"] = "notifications/initialized" });
    }

    public string Folder { get; }

    /// <summary>The flag the Agent Mode button switches (through the adapter's register/unregister).</summary>
    public void SetAgentMode(bool on) => File.WriteAllText(Path.Combine(Folder, "agent-mode.json"), on ? """{"enabled":true}""" : """{"enabled":false}""");
    public HostSession Session { get; }
    public McpHost Host { get; }
    public JsonElement Initialize { get; }

    /// <summary>The adapter program with this session's folders; the plugin host is trusted by its process name.</summary>
    public Process Start(params string[] arguments)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Lormetra.Mcp.Adapter.dll"));
        foreach (var argument in arguments) start.ArgumentList.Add(argument);
        start.Environment["LORMETRA_MCP_STATE_DIR"] = Folder;
        start.Environment["XDG_DATA_HOME"] = Folder;
        start.Environment["HOME"] = Folder;
        start.Environment["XDG_CONFIG_HOME"] = Path.Combine(Folder, "config");
        using var self = Process.GetCurrentProcess();
        start.Environment["LORMETRA_MCP_PLUGIN_PROCESSES"] = self.ProcessName;
        return Process.Start(start)!;
    }

    public JsonElement Request(string method, JsonObject? parameters = null)
    {
        var id = Interlocked.Increment(ref _nextId);
        Send(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method, ["params"] = parameters ?? new JsonObject() });
        while (true)
        {
            var line = _adapter.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The adapter ended: " + _adapter.StandardError.ReadToEnd());
            var message = JsonDocument.Parse(line).RootElement.Clone();
            if (message.TryGetProperty("id", out var answered) && answered.ValueKind == JsonValueKind.Number && answered.GetInt32() == id)
                return message;
        }
    }

    /// <summary>The result of a tools/call.</summary>
    public JsonElement Call(string tool, JsonObject? arguments = null)
    {
        var answer = Request("tools/call", new JsonObject { ["name"] = tool, ["arguments"] = arguments ?? new JsonObject() });
        return answer.TryGetProperty("result", out var result) ? result : throw new InvalidOperationException(answer.GetRawText());
    }

    private void Send(JsonObject message)
    {
        _adapter.StandardInput.WriteLine(message.ToJsonString());
        _adapter.StandardInput.Flush();
    }

    public void Dispose()
    {
        // Closing standard input is how a client ends the session.
        _adapter.StandardInput.Close();
        _adapter.WaitForExit(10000);
        _adapter.Dispose();
        Host.Stop();
        _stop = true;
        _pump.Join();
        Directory.Delete(Folder, true);
    }
}
