/*
 * Speaks JSON-RPC, one message per line, over a named pipe to one plugin. ConnectAsync opens the
 * pipe, starts ReadLoopAsync, then sends lormetra/hello and tools/list in that order; only a
 * connection that passed both is returned. Each request registers a TaskCompletionSource under a
 * fresh id in _pending, and the read loop completes the one whose id an answer carries. When the
 * loop ends it fails whatever is still pending. _alive turns false when the loop ends, when a call
 * times out or breaks, or on dispose, and later requests fail at once.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Adapter.Routing;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Transport;

namespace Lormetra.Mcp.Adapter.Discovery;

/// <summary>
/// A tool call that did not come back: timeout, broken pipe or a transport error. The endpoint is
/// dead afterwards.
/// </summary>
internal sealed class PluginCallException(string message, Exception? inner = null) : Exception(message, inner);

/// <summary>
/// The adapter's side of one plugin pipe: <c>lormetra/hello</c>, then <c>tools/list</c>, then
/// <c>tools/call</c> as often as asked. Several calls may be in flight; answers are matched by id.
/// </summary>
internal sealed class PluginConnection : IPluginEndpoint, IAsyncDisposable
{
    /// <summary>The longest a plugin may take for a call: its own queue limit and a margin.</summary>
    private static readonly TimeSpan CallTimeout = TimeSpan.FromMilliseconds(120000 + 10000);

    private readonly NamedPipeClientStream _pipe;
    private readonly LineReader _reader;
    private readonly LineWriter _writer;
    /// <summary>
    /// RequestAsync removes its own entry in its finally, so an answer that comes after its timeout
    /// finds no entry and is dropped.
    /// </summary>
    private readonly ConcurrentDictionary<long, TaskCompletionSource<JsonElement>> _pending = new();
    /// <summary>
    /// Cancelled only by DisposeAsync, which is how the read loop is stopped.
    /// </summary>
    private readonly CancellationTokenSource _closing = new();
    /// <summary>
    /// Starts as a finished task so DisposeAsync can await it even when connecting failed before
    /// the loop was started.
    /// </summary>
    private Task _readLoop = Task.CompletedTask;
    /// <summary>
    /// Incremented before use, so the first request has id 1.
    /// </summary>
    private long _nextId;
    /// <summary>
    /// Volatile because the read loop clears it on its own thread while callers read it.
    /// </summary>
    private volatile bool _alive = true;

    private PluginConnection(NamedPipeClientStream pipe)
    {
        _pipe = pipe;
        _reader = new LineReader(pipe);
        _writer = new LineWriter(pipe);
    }

    public PluginInfo Info { get; private set; } = null!;

    public IReadOnlyList<JsonElement> Tools { get; private set; } = Array.Empty<JsonElement>();

    public bool IsAlive => _alive;

    /// <summary>Connects, shakes hands and reads the tool list, each within <paramref name="timeout"/>.</summary>
    /// <exception cref="PluginRejectedException">The plugin answered, but not in a way the adapter can use.</exception>
    public static async Task<PluginConnection> ConnectAsync(PluginPipe pipe, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // "." is the local machine; Asynchronous is needed for the pipe's awaited reads and writes
        // to be truly asynchronous.
        var stream = new NamedPipeClientStream(".", pipe.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Built before connecting so the catch below can dispose it on any failure.
        var connection = new PluginConnection(stream);
        try
        {
            // Each of the three steps gets the whole timeout, so a 5-second timeout lets
            // connecting take up to 15 seconds.
            await stream.ConnectAsync((int)timeout.TotalMilliseconds, cancellationToken).ConfigureAwait(false);
            // The loop must run before the first request or no answer would be read;
            // CancellationToken.None keeps the caller's token from stopping it, since only
            // _closing ends it.
            connection._readLoop = Task.Run(connection.ReadLoopAsync, CancellationToken.None);
            var hello = await connection.RequestAsync("lormetra/hello", new JsonObject
            {
                ["protocolVersions"] = new JsonArray([.. McpVersion.SupportedProtocolVersions.Select(v => (JsonNode)v)]),
                ["client"] = new JsonObject { ["name"] = "Lormetra.Mcp.Adapter", ["version"] = McpVersion.Product },
            }, timeout, cancellationToken).ConfigureAwait(false);
            // incompatibleProtocol is false only when the error code is
            // ProtocolVersionUnsupported; any other code, including 0 when none can be read, sets
            // it to true.
            if (hello.TryGetProperty("error", out var helloError))
                throw new PluginRejectedException(ErrorMessage(helloError), incompatibleProtocol: ErrorCode(helloError) != McpErrorCodes.ProtocolVersionUnsupported);
            connection.Info = ReadInfo(Result(hello), pipe);

            var list = await connection.RequestAsync("tools/list", new JsonObject(), timeout, cancellationToken).ConfigureAwait(false);
            // One malformed entry, such as a tool whose name is a number, rejects the whole
            // plugin.
            if (!Result(list).TryGetProperty("tools", out var tools) || tools.ValueKind != JsonValueKind.Array
                || tools.EnumerateArray().Any(t => t.ValueKind != JsonValueKind.Object || !t.TryGetProperty("name", out var n) || n.ValueKind != JsonValueKind.String))
                throw new PluginRejectedException("The plugin sent a tool list the adapter cannot read.", incompatibleProtocol: true);
            connection.Tools = [.. tools.EnumerateArray().Select(t => t.Clone())];
            return connection;
        }
        catch
        {
            // Disposes the half-made connection on any failure, including cancellation, then
            // rethrows the original exception.
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    public async Task<JsonElement> CallToolAsync(string name, JsonElement arguments, CancellationToken cancellationToken)
    {
        JsonElement answer;
        try
        {
            answer = await RequestAsync("tools/call", new JsonObject
            {
                ["name"] = name,
                ["arguments"] = JsonNode.Parse(arguments.GetRawText()),
            }, CallTimeout, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is TimeoutException or IOException or ObjectDisposedException)
        {
            // A timeout also marks the connection dead, so every later call fails. A cancellation
            // by the caller is not caught and leaves the connection alive.
            _alive = false;
            throw new PluginCallException(ex is TimeoutException
                ? $"{Info.PluginId} in Revit {Info.ProcessId} did not answer {name} within {CallTimeout.TotalSeconds:0} seconds."
                : $"The connection to {Info.PluginId} in Revit {Info.ProcessId} was lost during {name}: {ex.Message}", ex);
        }
        // A JSON-RPC error (Revit busy, no document, unknown tool) is the plugin's answer: it goes
        // back to the client as a tool error with the plugin's own words.
        if (answer.TryGetProperty("error", out var error))
            return ToolRouter.ErrorResult(ErrorMessage(error));
        // An answer with neither error nor an object result throws PluginRejectedException, which
        // this method does not catch.
        return Result(answer);
    }

    private async Task<JsonElement> RequestAsync(string method, JsonObject parameters, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Interlocked keeps ids unique when several calls run at once.
        var id = Interlocked.Increment(ref _nextId);
        // Running continuations asynchronously keeps the caller's code from running inline on the
        // read loop, where it would stall reading.
        var answer = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before the write, so an answer that arrives before WaitAsync starts is still
        // matched.
        _pending[id] = answer;
        try
        {
            if (!_alive) throw new PluginConnectionLostException();
            var request = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method, ["params"] = parameters };
            await _writer.WriteAsync(request.ToJsonString(), cancellationToken).ConfigureAwait(false);
            // On timeout WaitAsync throws TimeoutException, and on cancellation
            // OperationCanceledException; the finally removes the entry in both cases.
            return await answer.Task.WaitAsync(timeout, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _pending.TryRemove(id, out _);
        }
    }

    private async Task ReadLoopAsync()
    {
        try
        {
            while (!_closing.IsCancellationRequested)
            {
                var line = await _reader.ReadAsync(_closing.Token).ConfigureAwait(false);
                if (line.Status == LineReadStatus.EndOfStream) break;
                // Any status other than a message is skipped without ending the loop.
                if (line.Status != LineReadStatus.Message) continue;
                JsonElement message;
                try
                {
                    using var document = JsonDocument.Parse(line.Message!);
                    // Cloned because the document is disposed at the end of this block.
                    message = document.RootElement.Clone();
                }
                catch (JsonException)
                {
                    // A line that is not JSON is dropped; a request whose answer was on it waits
                    // until its timeout.
                    continue;
                }
                // Answers carry the id of their request; anything else (notifications) is ignored.
                if (message.ValueKind == JsonValueKind.Object && message.TryGetProperty("id", out var id)
                    && id.ValueKind == JsonValueKind.Number && id.TryGetInt64(out var number)
                    && _pending.TryGetValue(number, out var waiting))
                    waiting.TrySetResult(message);
            }
        }
        catch (Exception ex) when (ex is IOException or OperationCanceledException or ObjectDisposedException)
        {
        }
        finally
        {
            // Runs on every way out of the loop: end of stream, a caught error, or dispose.
            _alive = false;
            foreach (var waiting in _pending.Values)
                waiting.TrySetException(new PluginConnectionLostException());
        }
    }

    private static JsonElement Result(JsonElement answer) =>
        answer.TryGetProperty("result", out var result) && result.ValueKind == JsonValueKind.Object
            ? result
            : throw new PluginRejectedException("The plugin sent an answer without a result.", incompatibleProtocol: true);

    private static PluginInfo ReadInfo(JsonElement hello, PluginPipe pipe)
    {
        // A missing "server" or "revit" leaves a default element whose kind is Undefined, and Text
        // then gives "" for every field.
        hello.TryGetProperty("server", out var server);
        hello.TryGetProperty("revit", out var revit);
        // The process is the one the pipe is named after: that is the Revit the pipe was trusted for.
        return new PluginInfo(Text(server, "pluginId"), Text(server, "pluginName"), Text(server, "pluginVersion"), Text(server, "lormetraMcpVersion"),
            pipe.ProcessId, Text(revit, "version"), Text(revit, "build"), Text(revit, "language"));
    }

    private static string Text(JsonElement owner, string name) =>
        owner.ValueKind == JsonValueKind.Object && owner.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()!
            : "";

    /// <summary>
    /// Gives 0 when the error is not an object or its code is missing or not a 32-bit integer.
    /// </summary>
    private static int ErrorCode(JsonElement error) =>
        error.ValueKind == JsonValueKind.Object && error.TryGetProperty("code", out var code) && code.TryGetInt32(out var value) ? value : 0;

    private static string ErrorMessage(JsonElement error)
    {
        var message = Text(error, "message");
        return message.Length > 0 ? message : "The plugin refused the request.";
    }

    /// <summary>
    /// The order matters: cancel the loop and dispose the pipe to end a pending read, wait for the
    /// loop, which catches those errors, and only then dispose the writer and the token source the
    /// loop was using.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _alive = false;
        _closing.Cancel();
        await _pipe.DisposeAsync().ConfigureAwait(false);
        await _readLoop.ConfigureAwait(false);
        _writer.Dispose();
        _closing.Dispose();
    }
}
