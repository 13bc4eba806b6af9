/*
 * Creates one SegmentsToolServices instance and passes it into all ten segments tools, which are
 * handed to ChangeToolGuard.RegisterAll together with the host.
 */
using Lormetra.Mcp.Hosting;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// Registers the Lormetra.Segments MCP tools with the embedded server.
/// </summary>
internal static class SegmentsTools
{
    public static void Register(McpHost host)
    {
        // The services class holds no instance fields, so one instance serves every tool.
        var services = new SegmentsToolServices();

        ChangeToolGuard.RegisterAll(host, new Lormetra.Mcp.Tools.IMcpTool[]
        {
            new GetStatusTool(services),
            new ListTypesTool(services),
            new ListSegmentsTool(services),
            new GetTotalsTool(services),
            new SelectSegmentsTool(services),
            new EditTypeTool(services),
            new EditInstancesTool(services),
            new ChangeTypeTool(services),
            new CreateSchedulesTool(services),
            new ExportScheduleTool(services),
        });
    }
}
