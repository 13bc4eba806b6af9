/*
 * Dispatcher contract with an McpJobQueue attachment and a run request.
 */
namespace Lormetra.Mcp.Hosting;

public interface IMcpDispatcher
{
    void Attach(McpJobQueue queue);

    void RequestRun();
}
