namespace Lormetra.Mcp.Testing
{
	/// <summary>
	/// Per-test behaviour the listener brackets around a run.
	/// </summary>
	internal interface ISelfTestIsolation
	{
		void Run(SelfTestContext context, Action body);

		string? CannotRun(Lormetra.Mcp.Tools.McpToolContext context, string? document);
	}
}
