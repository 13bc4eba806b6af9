/*
 * Chooses between two modes from the arguments. A registration command builds a ClientRegistry,
 * runs RegistrationCli and returns its exit code without starting the server. Otherwise Main wires
 * the adapter's services and serves MCP on the console's standard streams until input ends. After
 * the server returns, the timeline is finished, this process's screenshots are deleted and the
 * plugin directory is disposed, before exit code 0.
 */
using System.Diagnostics;
using Lormetra.Mcp.Adapter.Diagnostics;
using Lormetra.Mcp.Adapter.Dialogs;
using Lormetra.Mcp.Adapter.Discovery;
using Lormetra.Mcp.Adapter.Registration;
using Lormetra.Mcp.Adapter.Routing;
using Lormetra.Mcp.Adapter.Screenshots;
using Lormetra.Mcp.Adapter.Timeline;
using Lormetra.Mcp.Adapter.UiRead;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Adapter;

/// <summary>
/// Without arguments: the MCP server an AI client starts (standard input/output). With
/// <c>status|register|unregister [--json]</c>: the command line the Agent Mode button runs.
/// </summary>
internal static class Program
{
    public static async Task<int> Main(string[] args)
    {
        Func<DateTimeOffset> now = () => DateTimeOffset.Now;
        var agentMode = AgentModeFile.Default();
        // The Agent Mode file's folder also serves as the state folder for tool-cache.json and the
        // timeline directory.
        var stateDirectory = Path.GetDirectoryName(agentMode.FilePath)!;
        var log = new McpLogger(null, McpFileLog.ForAdapter(McpFileLog.DefaultDirectory, now));

        if (RegistrationCli.IsCommand(args))
        {
            // The clients start the program itself (its apphost), also when this run came through "dotnet".
            var program = Path.ChangeExtension(typeof(Program).Assembly.Location, OperatingSystem.IsWindows() ? ".exe" : null);
            var registry = new ClientRegistry(program,
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify),
                client => ClientRegistry.ProcessNames(client).Any(name => Process.GetProcessesByName(name).Length > 0));
            return RegistrationCli.Run(args, registry, agentMode, now, Console.Out);
        }

        var revits = new SystemRevitProcesses();
        var windows = new Win32Windows();
        var settings = McpSettingsStore.Default();
        // Load is called on every check rather than once, so each check sees whatever the settings
        // store returns at that moment.
        Func<string, bool> isPluginEnabled = id => settings.Load().IsPluginEnabled(id);
        // The same CallMetrics instance goes to both diagnostics and the adapter, so both see the
        // same counts.
        var metrics = new CallMetrics();
        var cacheFile = Path.Combine(stateDirectory, "tool-cache.json");
        var directory = new PluginDirectory(PipeCatalog.ListSystemPipes,
            PluginProcesses.FromEnvironment(Environment.GetEnvironmentVariable).Running, log, TimeSpan.FromSeconds(3));
        var timeline = new TimelineService(Path.Combine(stateDirectory, "timeline"), TimelineLimits.Default, Environment.ProcessId, now, log);
        var screenshots = new SnapshotStore(SnapshotStore.DefaultDirectory, SnapshotLimits.Default, Environment.ProcessId, now, log, SnapshotFileName.Screenshot);
        var adapter = new LormetraAdapter(directory, new ToolRouter(windows, log), log,
            new ToolCache(cacheFile, now, log),
            new AdapterDiagnostics(revits, McpFileLog.DefaultDirectory, cacheFile, now, agentMode.IsEnabled, metrics, isPluginEnabled),
            agentMode.IsEnabled,
            new ScreenshotService(revits, windows, windows, new Win32WindowCapture(), screenshots, SnapshotLimits.Default, log),
            timeline,
            new DialogService(revits, windows, windows, new UiaDialogs(), DialogLimits.Default, log),
            new RevitHealthService(windows, HealthLimits.Default, now, log),
            new UiReadService(revits, windows, windows, new UiaTreeReader(), UiReadLimits.Default, log),
            metrics, isPluginEnabled, ActivityFeed.Default(), settings.Load, now);

        log.Info("AdapterStarted", "Lormetra.Mcp.Adapter {Version} started, process {Pid}", Protocol.McpVersion.Product, Environment.ProcessId);
        // Expired timeline data is cleaned once, before serving begins.
        timeline.CleanExpired();
        // CancellationToken.None means the server stops only when standard input ends.
        await new McpStdioServer(adapter, Console.OpenStandardInput(), Console.OpenStandardOutput(), log).RunAsync(CancellationToken.None);
        // The client closed: a running timeline is closed properly and this session's screenshots go.
        timeline.Finish();
        screenshots.DeleteOwn();
        await directory.DisposeAsync();
        log.Info("AdapterStopped", "Lormetra.Mcp.Adapter stopped");
        return 0;
    }
}
