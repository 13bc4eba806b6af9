/*
 * Runs a line-delimited JSON-RPC loop over two streams. RunAsync reads one line at a time and
 * answers oversized or malformed input with an error on the spot. It hands each request that
 * carries an id to AnswerAsync on the thread pool, so several requests are answered at once.
 * AnswerAsync dispatches by method: tool listing and tool calls go to the adapter, and any
 * exception becomes a JSON-RPC internal error. After notifications/initialized, a watcher asks the
 * adapter every poll interval whether tools changed, and each tools/call triggers the same check
 * at once.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Transport;

namespace Lormetra.Mcp.Adapter;

/// <summary>
/// Standard MCP toward the AI client over standard input/output: one JSON-RPC message a line.
/// <c>initialize</c>, <c>ping</c>, <c>tools/list</c> and <c>tools/call</c> are answered through
/// <see cref="LormetraAdapter"/>; when the aggregated tool list changes (a Revit started or
/// closed) the client gets <c>notifications/tools/list_changed</c>. Requests run side by side, so
/// a slow Revit call does not hold up a ping. Standard output carries protocol only.
/// </summary>
internal sealed class McpStdioServer
{
    /// <summary>The MCP revisions this server speaks, newest first.</summary>
    private static readonly string[] ProtocolRevisions = ["2025-06-18", "2025-03-26", "2024-11-05"];

    private readonly LormetraAdapter _adapter;
    private readonly LineReader _input;
    /// <summary>
    /// One writer is shared by the read loop, every concurrent answer task and the watcher.
    /// </summary>
    private readonly LineWriter _output;
    private readonly McpLogger _log;
    private readonly TimeSpan _pollInterval;

    public McpStdioServer(LormetraAdapter adapter, Stream input, Stream output, McpLogger log, TimeSpan? pollInterval = null)
    {
        _adapter = adapter;
        _input = new LineReader(input);
        _output = new LineWriter(output);
        _log = log;
        _pollInterval = pollInterval ?? TimeSpan.FromSeconds(10);
    }

    /// <summary>Serves until standard input ends, then waits for the requests still running.</summary>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // The linked source lets shutdown stop the watcher after input ends, while the caller's
        // token still cancels reads, answers and the watcher.
        using var stopping = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Holds the answer tasks in flight so shutdown can await them. Finished tasks are pruned
        // before each add, so the list does not grow with every request.
        var running = new List<Task>();
        Task? watch = null;
        while (true)
        {
            var line = await _input.ReadAsync(stopping.Token).ConfigureAwait(false);
            if (line.Status == LineReadStatus.EndOfStream) break;
            if (line.Status == LineReadStatus.TooLarge)
            {
                // The request's id cannot be read from an oversized line, so the error goes out
                // with a null id and the loop goes on reading.
                await SendAsync(Error(null, McpErrorCodes.InvalidRequest, "The message exceeds the 16 MB protocol limit."), stopping.Token).ConfigureAwait(false);
                continue;
            }
            JsonNode? message;
            try
            {
                message = JsonNode.Parse(line.Message!);
            }
            catch (JsonException)
            {
                await SendAsync(Error(null, McpErrorCodes.ParseError, "Parse error: the line is not valid JSON."), stopping.Token).ConfigureAwait(false);
                continue;
            }
            // Only an object whose method is a JSON string counts as a request or notification. A
            // method of 42 or null falls into this branch.
            if (message is not JsonObject request || request["method"]?.GetValueKind() != JsonValueKind.String)
            {
                // Answers to requests this server never sends, and anything without a method, are dropped.
                if (message is not JsonObject { } other || !other.ContainsKey("result") && !other.ContainsKey("error"))
                    await SendAsync(Error(null, McpErrorCodes.InvalidRequest, "A request must be a JSON object with a method."), stopping.Token).ConfigureAwait(false);
                continue;
            }
            var method = request["method"]!.GetValue<string>();
            // The tool list is watched for changes once the client has been told it exists.
            if (method == "notifications/initialized") watch ??= WatchToolsAsync(stopping.Token);
            // A message without an id is a notification and gets no answer. Only the presence of
            // the key counts, so "id": null still gets an answer.
            if (!request.ContainsKey("id")) continue;
            running.RemoveAll(t => t.IsCompleted);
            // Running each answer on the pool keeps a slow tools/call from delaying the next line.
            // Passing CancellationToken.None ensures the task always starts, and cancellation is
            // left to the token given to AnswerAsync.
            running.Add(Task.Run(() => AnswerAsync(request, method, stopping.Token), CancellationToken.None));
        }
        // All answers are drained before the watcher is cancelled, so a list_changed check started
        // by a late tools/call still uses a live token.
        await Task.WhenAll(running).ConfigureAwait(false);
        stopping.Cancel();
        if (watch is not null) await watch.ConfigureAwait(false);
    }

    private async Task AnswerAsync(JsonObject request, string method, CancellationToken cancellationToken)
    {
        // Cloned because a JsonNode can have only one parent, and the original id is still
        // attached to the request object.
        var id = request["id"]?.DeepClone();
        // Params that are missing or not an object become null, and both Initialize and CallAsync
        // handle null.
        var parameters = request["params"] as JsonObject;
        JsonObject answer;
        try
        {
            answer = method switch
            {
                "initialize" => Success(id, Initialize(parameters)),
                "ping" => Success(id, new JsonObject()),
                "tools/list" => Success(id, new JsonObject
                {
                    ["tools"] = new JsonArray([.. (await _adapter.ListToolsAsync(cancellationToken).ConfigureAwait(false)).Select(t => JsonNode.Parse(t.GetRawText()))]),
                }),
                "tools/call" => await CallAsync(id, parameters, cancellationToken).ConfigureAwait(false),
                _ => Error(id, McpErrorCodes.MethodNotFound, $"Method '{method}' is not supported."),
            };
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Cancellation through this request's token leaves it unanswered. An
            // OperationCanceledException from any other source falls through to the general
            // handler and becomes an internal error.
            return;
        }
        catch (Exception error)
        {
            _log.Error("StdioRequestFailed", error, "Request {Method} failed: {Error}", method, error.Message);
            // The client sees the method and the exception text, e.g. "The adapter failed on
            // tools/list: <message>", under the request's own id.
            answer = Error(id, McpErrorCodes.InternalError, $"The adapter failed on {method}: {error.Message}");
        }
        await SendAsync(answer, cancellationToken).ConfigureAwait(false);
        // A call may have found a Revit gone or a new one started: the client hears of it at once.
        if (method == "tools/call") await NotifyIfChangedAsync(cancellationToken).ConfigureAwait(false);
    }

    private static JsonObject Initialize(JsonObject? parameters)
    {
        // Only a string protocolVersion is considered; a number or a missing value counts as no
        // preference.
        var asked = parameters?["protocolVersion"]?.GetValueKind() == JsonValueKind.String ? parameters["protocolVersion"]!.GetValue<string>() : null;
        // A listed revision is echoed back. Any other value, or none, gets ProtocolRevisions[0],
        // the newest.
        return new JsonObject
        {
            ["protocolVersion"] = asked is not null && ProtocolRevisions.Contains(asked) ? asked : ProtocolRevisions[0],
            ["capabilities"] = new JsonObject { ["tools"] = new JsonObject { ["listChanged"] = true } },
            ["serverInfo"] = new JsonObject { ["name"] = "lormetra", ["title"] = "Lormetra for Revit", ["version"] = McpVersion.Product },
        };
    }

    private async Task<JsonObject> CallAsync(JsonNode? id, JsonObject? parameters, CancellationToken cancellationToken)
    {
        // Missing params also land here, because the null-conditional chain yields null, which is
        // not String.
        if (parameters?["name"]?.GetValueKind() != JsonValueKind.String)
            return Error(id, McpErrorCodes.InvalidParams, "params.name must be the tool name.");
        JsonElement? arguments = null;
        // A JSON null "arguments" reads back as a C# null node here, so it is treated the same as
        // absent arguments.
        if (parameters["arguments"] is { } given)
        {
            // The node becomes a JsonElement by serializing it and parsing it again. Clone keeps
            // the element valid after the document is disposed.
            using var document = JsonDocument.Parse(given.ToJsonString());
            arguments = document.RootElement.Clone();
        }
        var result = await _adapter.CallToolAsync(parameters["name"]!.GetValue<string>(), arguments, cancellationToken).ConfigureAwait(false);
        return Success(id, JsonNode.Parse(result.GetRawText())!);
    }

    private async Task WatchToolsAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (true)
            {
                // The first check comes one full interval after initialization, not immediately.
                await Task.Delay(_pollInterval, cancellationToken).ConfigureAwait(false);
                await NotifyIfChangedAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task NotifyIfChangedAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Any failure other than cancellation is logged as a warning and dropped, so neither
            // the watcher loop nor an answer already sent is disturbed.
            if (await _adapter.ToolsChangedSinceLastListAsync(cancellationToken).ConfigureAwait(false))
                await SendAsync(new JsonObject { ["jsonrpc"] = "2.0", ["method"] = "notifications/tools/list_changed" }, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            _log.Warning("ToolListWatch", "The tool list could not be checked: {Error}", error.Message);
        }
    }

    /// <summary>
    /// ToJsonString writes compact JSON with newlines inside strings escaped, so each message fits
    /// the one-line-per-message framing.
    /// </summary>
    private Task SendAsync(JsonObject message, CancellationToken cancellationToken) =>
        _output.WriteAsync(message.ToJsonString(), cancellationToken);

    private static JsonObject Success(JsonNode? id, JsonNode result) =>
        new() { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result };

    private static JsonObject Error(JsonNode? id, int code, string message) =>
        new() { ["jsonrpc"] = "2.0", ["id"] = id, ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };
}
