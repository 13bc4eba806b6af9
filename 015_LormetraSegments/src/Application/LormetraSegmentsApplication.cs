using System;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Mcp;
using Nice3point.Revit.Extensions.UI;
using Nice3point.Revit.Toolkit.External;
using Serilog;

namespace Lormetra.Segments;

/// <summary>
///     Application entry point of Lormetra.Segments: services, ribbon (hub button and agent mode) and
///     the embedded MCP server with the segments_* tools.
/// </summary>
public class LormetraSegmentsApplication : ExternalApplication
{
    /// <summary>Revit agent mode controller, read by the agent-mode commands.</summary>
    internal static AgentModeController AgentModeController { get; private set; } = null!;

    private McpHost? _mcpHost;

    public override void OnStartup()
    {
        // The host is started first because every later step resolves services from it.
        Host.Start();
        CreateRibbon();
        try
        {
            AddAgentModeButton();
        }
        catch (Exception ex)
        {
            // The button's library promises a start without Agent Mode when it cannot add the button.
            Host.GetService<ILogger>().Warning(ex, "Agent Mode button could not be added; Lormetra.Segments starts without it");
        }

        StartMcpServer();
    }

    public override void OnShutdown()
    {
        _mcpHost?.Stop();
        AgentModeController?.Dispose();
    }

    private void CreateRibbon()
    {
        var panel = Application.CreatePanel("Segments", "Lormetra");
        panel.AddPushButton<OpenSegmentsHubCommand>("Segments")
            .SetImage("/Lormetra.Segments;component/Resources/Icons/RibbonIcon16.png")
            .SetLargeImage("/Lormetra.Segments;component/Resources/Icons/RibbonIcon32.png")
            .SetToolTip("Open the Lormetra.Segments hub.");
    }

    private void AddAgentModeButton()
    {
        AgentModeController = McpRevitHost.AddAgentModeButton(
            Application,
            new AgentModeOptions("segments", typeof(AgentModeCommand), typeof(AgentModeAvailability))
            {
                TabName = "Lormetra",
                SettingsCommandType = typeof(AgentModeSettingsCommand),
                AdapterLocations = AiAgentSetup.DevAdapterLocations(),
            });
    }

    private void StartMcpServer()
    {
        var logger = Host.GetService<ILogger>();
        try
        {
            var mcpHost = McpRevitHost.Create(Application, new McpHostOptions(
                "segments", "Lormetra.Segments", PluginInfo.GetVersion()));
            SegmentsTools.Register(mcpHost);
            mcpHost.Start();
            _mcpHost = mcpHost;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "AI agent server could not start; Lormetra.Segments works without it");
        }
    }
}
