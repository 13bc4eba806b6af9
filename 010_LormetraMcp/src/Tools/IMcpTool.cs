using System.Text.Json;

namespace Lormetra.Mcp.Tools
{
	public interface IMcpTool
	{
		Lormetra.Mcp.Protocol.ToolDefinition Definition { get; }
		object PrepareArguments(JsonElement arguments);
		Lormetra.Mcp.Protocol.ToolCallResult Execute(object arguments, McpToolContext context);
	}
}
