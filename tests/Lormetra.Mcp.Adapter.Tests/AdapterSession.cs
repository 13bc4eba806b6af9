using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Reflection;
using HiddenReasons;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;
using Lormetra.Mcp.Tools;
using RevitStandIn;
using Lormetra.WhyHidden.Tests;

namespace Lormetra.Mcp.Adapter.Tests;

/// <summary>
/// An AI client's session: the WhyHidden add-in's MCP server as its Application.StartMcpServer
/// builds it (McpRevitHost.Create with its two tools over the diagnoser of its 17 checks) on the
/// host stand-in with the WhyHidden sample model, and the adapter program started as a child
/// process that speaks MCP over its standard input/output. The add-in's own start can't run here
/// (its service registration loads WPF), so its tools, internal to the add-in, are made the way
/// the start makes them.
/// </summary>
public sealed class AdapterSession : IDisposable
{
    private readonly Thread _pump;
    private readonly Process _adapter;
    private volatile bool _stop;
    private int _nextId;

    public AdapterSession()
    {
        Folder = Directory.CreateTempSubdirectory("lormetra-adapter-tests").FullName;
        // State (agent-mode.json, timeline, tool cache, activity) and local data (logs) in the temp folder.
        Environment.SetEnvironmentVariable("LORMETRA_MCP_STATE_DIR", Folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        SetAgentMode(true);

        Session = new HostSession { Output = _ => { } };
        AddIn.Open(Session, "whyhidden-sample.json", Folder);
        Host = McpRevitHost.Create(Session.UIControlledApplication, new McpHostOptions("whyhidden", "Lormetra.WhyHidden", "1.0.0"));
        var diagnoser = AddIn.Diagnoser();
        Host.AddTool(AddInTool("DiagnoseVisibilityTool", diagnoser));
        Host.AddTool(AddInTool("ApplyFixTool", diagnoser, new VisibilityFixer()));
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

    private static IMcpTool AddInTool(string name, params object[] arguments) =>
        (IMcpTool)Activator.CreateInstance(typeof(VisibilityDiagnoser).Assembly.GetType("Lormetra.WhyHidden.Mcp." + name, true)!,
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arguments, null)!;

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
            var message = Read(TimeSpan.FromSeconds(60));
            if (message.TryGetProperty("id", out var answered) && answered.ValueKind == JsonValueKind.Number && answered.GetInt32() == id)
                return message;
        }
    }

    /// <summary>Reads messages until a notification with this method arrives.</summary>
    public void WaitForNotification(string method, TimeSpan timeout)
    {
        while (!(Read(timeout).TryGetProperty("method", out var got) && got.GetString() == method))
        {
        }
    }

    private JsonElement Read(TimeSpan timeout)
    {
        var line = _adapter.StandardOutput.ReadLineAsync().WaitAsync(timeout).GetAwaiter().GetResult()
                   ?? throw new InvalidOperationException("The adapter ended: " + _adapter.StandardError.ReadToEnd());
        return JsonDocument.Parse(line).RootElement.Clone();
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
