/*
 * Speaks line-delimited JSON-RPC 2.0 to the host over a named pipe. Hello connects and makes the
 * lormetra/hello handshake. Call sends a request with the next id and reads one line back, and
 * CallTool wraps tools/call. Each call reads exactly one message, so a notification arriving
 * before the response would fail the id check.
 */
using System.IO.Pipes;
using System.Text;
using System.Text.Json;

namespace Lormetra.Mcp.Tests;

/// <summary>A client on the host's real pipe: one JSON message per line each way.</summary>
internal sealed class PipeClient : IDisposable
{
    private readonly NamedPipeClientStream _pipe;
    private readonly StreamReader _reader;
    private readonly StreamWriter _writer;
    private int _nextId;

    public PipeClient(string pipeName)
    {
        _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Waits up to 5000 ms for the host's pipe server and throws a TimeoutException if it does
        // not appear.
        _pipe.Connect(5000);
        _reader = new StreamReader(_pipe, new UTF8Encoding(false));
        // No byte order mark is written ahead of the first JSON line. AutoFlush sends each line as
        // soon as it is written, so the host gets a request without a buffer filling first.
        _writer = new StreamWriter(_pipe, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
    }

    public static PipeClient Hello(string pipeName)
    {
        var client = new PipeClient(pipeName);
        client.Call("lormetra/hello", new { protocolVersions = new[] { 1 }, client = new { name = "tests", version = "1" } });
        return client;
    }

    public void SendLine(string line) => _writer.WriteLine(line);

    public JsonElement ReadMessage()
    {
        // The 20 s limit keeps a silent host from hanging the test. A null line means the host
        // closed the pipe.
        var line = _reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult();
        Assert.NotNull(line);
        return JsonDocument.Parse(line!).RootElement;
    }

    /// <summary>Sends a request and returns the whole response.</summary>
    public JsonElement Call(string method, object? parameters = null)
    {
        // Ids start at 1 and rise by one for each call, and the response must echo the same id.
        int id = ++_nextId;
        SendLine(JsonSerializer.Serialize(new { jsonrpc = "2.0", id, method, @params = parameters }));
        var response = ReadMessage();
        Assert.Equal(id, response.GetProperty("id").GetInt32());
        return response;
    }

    /// <summary>tools/call; the response's result (a tool result) or its error.</summary>
    public JsonElement CallTool(string name, object? arguments = null, int? timeoutMs = null)
    {
        // timeoutMs is added only when it is given. Missing arguments are sent as an empty object
        // rather than null.
        object parameters = timeoutMs is { } t ? new { name, arguments = arguments ?? new { }, timeoutMs = t } : new { name, arguments = arguments ?? new { } };
        return Call("tools/call", parameters);
    }

    public void Dispose() => _pipe.Dispose();
}
