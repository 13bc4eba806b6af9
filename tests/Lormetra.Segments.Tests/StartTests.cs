/*
 * Starts the add-in through its external application entry point and talks to its MCP server over
 * a named pipe, as a client would. It sends a hello handshake, then tools/list, and checks that
 * the segments_* tools listed are exactly these ten. Shutdown runs in finally, so the server stops
 * even when an assertion fails.
 */
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using Autodesk.Revit.UI;
using RevitStandIn;

namespace Lormetra.Segments.Tests;

/// <summary>The add-in's start in the host stand-in: services, then the MCP server with the segments_* tools.</summary>
public sealed class StartTests
{
    [Fact]
    public void Startup_serves_the_segments_tools_on_the_pipe()
    {
        var session = new HostSession { Output = _ => { } };
        IExternalApplication application = new LormetraSegmentsApplication();
        Assert.Equal(Result.Succeeded, application.OnStartup(session.UIControlledApplication));
        try
        {
            // The pipe name ends with this process's id, so the client reaches the server started
            // in this same process.
            using var pipe = new NamedPipeClientStream(".", "lormetra-mcp-segments-" + Environment.ProcessId, PipeDirection.InOut);
            pipe.Connect(5000);
            using var reader = new StreamReader(pipe, new UTF8Encoding(false));
            // Messages are UTF-8 without a byte-order mark, one JSON text per newline-terminated
            // line, flushed on each write.
            using var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            JsonElement Call(int id, string method, object parameters)
            {
                writer.WriteLine(JsonSerializer.Serialize(new { jsonrpc = "2.0", id, method, @params = parameters }));
                // Waits up to 20 seconds for the single response line.
                return JsonDocument.Parse(reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult()!).RootElement;
            }

            // The handshake comes first, offering protocol version 1.
            Call(1, "lormetra/hello", new { protocolVersions = new[] { 1 }, client = new { name = "tests", version = "1" } });
            var tools = Call(2, "tools/list", new { }).GetProperty("result").GetProperty("tools").EnumerateArray()
                .Select(t => t.GetProperty("name").GetString()).Where(n => n!.StartsWith("segments_")).Order();
            Assert.Equal(
            [
                "segments_change_type", "segments_create_schedules", "segments_edit_instances", "segments_edit_type", "segments_export_schedule",
                "segments_get_status", "segments_get_totals", "segments_list_segments", "segments_list_types", "segments_select",
            ], tools);
        }
        finally
        {
            application.OnShutdown(session.UIControlledApplication);
        }
    }
}
