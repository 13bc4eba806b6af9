/*
 * Parses each incoming JSON-RPC line, checks its shape and routes it by method. lormetra/hello
 * negotiates the protocol version and marks the session as handshaken, which every other method
 * requires. tools/call validates its parameters, checks Agent Mode and the plugin switch, and
 * prepares the arguments on the calling thread. It then runs the tool through the job queue under
 * a timeout. Every reply passes through Respond, which caps the serialized response at 16 MB. A
 * null result means nothing is written back: for notifications, and for calls dropped because the
 * connection was cancelled.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Hosting;

/// <summary>Handles JSON-RPC requests.</summary>
internal sealed class ProtocolHandler
{
    /// <summary>
    /// Used when a call gives no timeoutMs. A given value must lie from 1 to MaxTimeoutMs: 120000
    /// passes, 120001 is rejected.
    /// </summary>
    public const int DefaultTimeoutMs = 30000;
    public const int MaxTimeoutMs = 120000;

    private readonly McpHostOptions _options;
    private readonly McpToolRegistry _registry;
    private readonly McpJobQueue _queue;
    private readonly McpLogger _log;
    /// <summary>
    /// Passed to the tool when a call has no arguments, so PrepareArguments always receives an
    /// object.
    /// </summary>
    private readonly JsonElement _emptyArguments;
    /// <summary>
    /// Both checks are invoked on each tools/call, not once at construction. Options may supply
    /// their own; otherwise the defaults in the constructor are used.
    /// </summary>
    private readonly Func<bool> _isAgentModeOn;
    private readonly Func<bool> _isPluginEnabled;
    private readonly IReadOnlyList<int> _supportedVersions = McpVersion.SupportedProtocolVersions;
    private readonly JsonSerializerOptions _json = McpJson.CreateOptions();

    public ProtocolHandler(McpHostOptions options, McpToolRegistry registry, McpJobQueue queue, McpLogger log)
    {
        _options = options;
        _registry = registry;
        _queue = queue;
        _log = log;
        _isAgentModeOn = options.IsAgentModeOn ?? AgentModeFile.Default().IsEnabled;
        var settingsStore = McpSettingsStore.Default();
        // The lambda calls Load on every invocation, so each call sees the current settings for
        // this plugin id.
        _isPluginEnabled = options.IsPluginEnabled ?? (() => settingsStore.Load().IsPluginEnabled(_options.PluginId));
        // The document is disposed when the constructor ends, so the root element is cloned to
        // outlive it.
        using var argumentsDocument = JsonDocument.Parse("{}");
        _emptyArguments = argumentsDocument.RootElement.Clone();
    }

    /// <summary>One message → one response. Null for notifications: JSON-RPC says a server must not answer them.</summary>
    public async Task<string?> HandleAsync(string line, McpSession session, CancellationToken cancellationToken)
    {
        JsonDocument document;
        try
        {
            document = JsonDocument.Parse(line);
        }
        catch (JsonException)
        {
            // An unparsable line has no readable id, so the error goes out with a null id and "-"
            // is logged as the method.
            return ProtocolError(session, null, McpErrorCodes.ParseError, "Parse error: the line is not valid JSON.", "-");
        }

        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                var reason = root.ValueKind == JsonValueKind.Array
                    ? "Batch requests are not supported."
                    : "A request must be a JSON object.";
                return ProtocolError(session, null, McpErrorCodes.InvalidRequest, reason, "-");
            }

            JsonElement? id = null;
            if (root.TryGetProperty("id", out var idProperty))
            {
                // Null, boolean, object and array ids are rejected. The id is cloned so it does
                // not depend on the document's lifetime.
                if (idProperty.ValueKind is not (JsonValueKind.String or JsonValueKind.Number))
                    return ProtocolError(session, null, McpErrorCodes.InvalidRequest, "Request id must be a number or a string.", "-");
                id = idProperty.Clone();
            }

            // A missing or non-string method is answered only when an id exists; without an id the
            // message is treated as a notification and gets no reply.
            if (!root.TryGetProperty("method", out var methodProperty) || methodProperty.ValueKind != JsonValueKind.String)
                return id != null ? ProtocolError(session, id, McpErrorCodes.InvalidRequest, "Request method must be a string.", "-") : null;

            var method = methodProperty.GetString()!;
            // This runs before the jsonrpc version check, so a notification with a wrong or
            // missing jsonrpc field is also silently ignored.
            if (id == null)
            {
                _log.Debug("Notification", "Connection {Connection}: ignored notification {Method}", session.ConnectionId, method);
                return null;
            }

            if (!root.TryGetProperty("jsonrpc", out var version) || version.ValueKind != JsonValueKind.String || version.GetString() != "2.0")
                return ProtocolError(session, id, McpErrorCodes.InvalidRequest, "Field jsonrpc must be \"2.0\".", method);

            // params may be absent. It then stays a default element whose kind is not Object,
            // which both Hello and CallAsync reject.
            root.TryGetProperty("params", out var parameters);

            // Hello is accepted before the handshake and may be repeated on the same session.
            if (method == "lormetra/hello")
                return Hello(session, id, parameters);

            if (!session.HandshakeCompleted)
                return ProtocolError(session, id, McpErrorCodes.InvalidRequest, "Handshake required: call lormetra/hello first.", method);

            switch (method)
            {
                case "lormetra/ping":
                    return Respond(JsonRpcResponse.Success(id, new EmptyResult()));
                case "tools/list":
                    return Respond(JsonRpcResponse.Success(id, new ToolListResult { Tools = _registry.List() }));
                case "tools/call":
                    return await CallAsync(session, id, parameters, cancellationToken).ConfigureAwait(false);
                default:
                    return ProtocolError(session, id, McpErrorCodes.MethodNotFound, $"Method '{method}' is not supported.", method);
            }
        }
    }

    /// <summary>
    /// The message is skipped unread, so its id is unknown and the failure carries a null id.
    /// </summary>
    public string TooLarge(McpSession session)
    {
        _log.Warning("MessageTooLarge", "Connection {Connection}: message longer than 16 MB skipped", session.ConnectionId);
        return Respond(JsonRpcResponse.Failure(null, McpErrorCodes.InvalidRequest, "The message exceeds the 16 MB protocol limit."));
    }

    private string Hello(McpSession session, JsonElement? id, JsonElement parameters)
    {
        // Every element must be a number that fits in an int, so 2.5 or a string fails. An empty
        // array passes this check and then fails below for having no common version.
        if (parameters.ValueKind != JsonValueKind.Object ||
            !parameters.TryGetProperty("protocolVersions", out var offered) ||
            offered.ValueKind != JsonValueKind.Array ||
            offered.EnumerateArray().Any(v => v.ValueKind != JsonValueKind.Number || !v.TryGetInt32(out _)))
        {
            return ProtocolError(session, id, McpErrorCodes.InvalidParams, "params.protocolVersions must be an array of integers.", "lormetra/hello");
        }

        var offeredVersions = offered.EnumerateArray().Select(v => v.GetInt32()).ToArray();
        var (clientName, clientVersion) = ReadClient(parameters);
        var common = offeredVersions.Where(v => _supportedVersions.Contains(v)).ToArray();
        if (common.Length == 0)
        {
            // A failed hello also clears an earlier successful handshake, so later calls on this
            // session are refused until a new hello succeeds.
            session.HandshakeCompleted = false;
            _log.Warning("HandshakeFailed", "Connection {Connection}: client {Client} {ClientVersion} offers protocol versions {Offered}, server supports {Supported}",
                session.ConnectionId, clientName, clientVersion, string.Join(",", offeredVersions), string.Join(",", _supportedVersions));
            return Respond(JsonRpcResponse.Failure(id, McpErrorCodes.ProtocolVersionUnsupported, $"No common protocol version. Server supports: {string.Join(", ", _supportedVersions)}."));
        }

        // The highest version both sides support wins. For example, an offer of 1,2,3 against
        // server support of 1,2 yields 2.
        session.ProtocolVersion = common.Max();
        session.HandshakeCompleted = true;
        _log.Info("Handshake", "Client {Client} {ClientVersion}, protocol {Version}", clientName, clientVersion, session.ProtocolVersion);
        return Respond(JsonRpcResponse.Success(id, new HelloResult
        {
            ProtocolVersion = session.ProtocolVersion,
            Server = new ServerInfo
            {
                PluginId = _options.PluginId,
                PluginName = _options.PluginName,
                PluginVersion = _options.PluginVersion,
                LormetraMcpVersion = McpVersion.Product
            },
            Revit = new RevitInfo
            {
                Version = _options.RevitVersion,
                Build = _options.RevitBuild,
                ProcessId = _options.ProcessId,
                Language = _options.RevitLanguage
            }
        }));
    }

    private async Task<string?> CallAsync(McpSession session, JsonElement? id, JsonElement parameters, CancellationToken cancellationToken)
    {
        if (parameters.ValueKind != JsonValueKind.Object)
            return ProtocolError(session, id, McpErrorCodes.InvalidParams, "params must be an object with the tool name.", "tools/call");

        if (!parameters.TryGetProperty("name", out var nameProperty) || nameProperty.ValueKind != JsonValueKind.String)
            return ProtocolError(session, id, McpErrorCodes.InvalidParams, "params.name must be the tool name.", "tools/call");
        var name = nameProperty.GetString()!;

        // A call without an arguments property runs with the empty object.
        var arguments = _emptyArguments;
        if (parameters.TryGetProperty("arguments", out var argumentsProperty))
        {
            if (argumentsProperty.ValueKind != JsonValueKind.Object)
                return ProtocolError(session, id, McpErrorCodes.InvalidParams, "params.arguments must be an object.", "tools/call");
            arguments = argumentsProperty;
        }

        var timeoutMs = DefaultTimeoutMs;
        if (parameters.TryGetProperty("timeoutMs", out var timeoutProperty))
        {
            // TryGetInt32 fails for fractions such as 1.5 and for numbers beyond the int range, so
            // these get the same error as out-of-range values.
            if (timeoutProperty.ValueKind != JsonValueKind.Number || !timeoutProperty.TryGetInt32(out timeoutMs) ||
                timeoutMs < 1 || timeoutMs > MaxTimeoutMs)
            {
                return ProtocolError(session, id, McpErrorCodes.InvalidParams, $"params.timeoutMs must be an integer from 1 to {MaxTimeoutMs}.", "tools/call");
            }
        }

        // The unknown-tool check comes before the Agent Mode and plugin checks, so a bad name is
        // reported as an error even while Agent Mode is off.
        if (!_registry.TryGet(name, out var tool))
            return ProtocolError(session, id, McpErrorCodes.ToolNotFound, $"Tool '{name}' not found.", "tools/call");

        // Both refusals are successful JSON-RPC responses carrying an error tool result, not
        // protocol errors.
        if (!_isAgentModeOn())
        {
            _log.Info("AgentModeOff", "Tool {Tool} refused: Agent Mode is off", name);
            return Respond(JsonRpcResponse.Success(id, ToolCallResult.Error("Agent Mode is off in Revit. Ask the user to turn on Agent Mode with the Agent Mode button on the Revit ribbon (Lormetra tab), then try again.")));
        }

        if (!_isPluginEnabled())
        {
            _log.Info("PluginDisabled", "Tool {Tool} refused: plugin {Plugin} is disabled in Lormetra Settings", name, _options.PluginId);
            return Respond(JsonRpcResponse.Success(id, ToolCallResult.Error(McpSettingsStore.PluginDisabledRefusal(_options.PluginName))));
        }

        object prepared;
        try
        {
            // Parameter types are checked on the agent thread, without Revit's help, so a malformed
            // call comes back at once instead of waiting its turn in the Revit queue.
            prepared = tool.PrepareArguments(arguments);
        }
        catch (McpErrorException exception)
        {
            // The tool's own error code and message go to the client unchanged.
            return ProtocolError(session, id, exception.Code, exception.Message, name);
        }
        catch (Exception exception)
        {
            _log.Error("ToolCall", exception, "Tool {Tool}: argument check failed", name);
            return Respond(JsonRpcResponse.Failure(id, McpErrorCodes.InternalError, UnexpectedText(name, exception)));
        }

        // queuedMs is set by the job when the queue starts it. For example, start at 300 ms and
        // finish at 900 ms logs queued 300, ran 600.
        var watch = Stopwatch.StartNew();
        var queuedMs = 0L;
        try
        {
            var result = await _queue.EnqueueAsync(context =>
            {
                queuedMs = watch.ElapsedMilliseconds;
                return tool.Execute(prepared, context);
            }, TimeSpan.FromMilliseconds(timeoutMs), cancellationToken).ConfigureAwait(false);

            var ranMs = watch.ElapsedMilliseconds;
            _log.Info("ToolCall", "Tool {Tool} finished in {Ms} ms, isError={IsError}, queued {QueuedMs} ms, ran {RanMs} ms",
                name, ranMs, result.IsError, queuedMs, Math.Max(0L, ranMs - queuedMs));
            return Respond(JsonRpcResponse.Success(id, result));
        }
        catch (McpErrorException exception) when (exception.Code == McpErrorCodes.RevitBusy)
        {
            _log.Warning("RevitBusy", "Tool {Tool} did not start within {Timeout} ms: Revit is busy", name, timeoutMs);
            return Respond(JsonRpcResponse.Failure(id, exception.Code, exception.Message));
        }
        catch (McpErrorException exception)
        {
            _log.Warning("ToolCall", "Tool {Tool} failed after {Ms} ms with {Kind}: {Message}",
                name, watch.ElapsedMilliseconds, McpErrorCodes.KindOf(exception.Code), exception.Message);
            return Respond(JsonRpcResponse.Failure(id, exception.Code, exception.Message));
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _log.Info("ToolCall", "Tool {Tool} dropped: connection {Connection} closed before it started", name, session.ConnectionId);
            return null;
        }
        catch (Exception exception)
        {
            _log.Error("ToolCall", exception, "Tool {Tool} failed after {Ms} ms", name, watch.ElapsedMilliseconds);
            return Respond(JsonRpcResponse.Failure(id, McpErrorCodes.InternalError, UnexpectedText(name, exception)));
        }
    }

    /// <summary>
    /// A missing client object, or a missing or non-string name or version, is reported as
    /// "unknown".
    /// </summary>
    private static (string Name, string Version) ReadClient(JsonElement parameters)
    {
        if (parameters.TryGetProperty("client", out var client) && client.ValueKind == JsonValueKind.Object)
            return (ReadString(client, "name") ?? "unknown", ReadString(client, "version") ?? "unknown");
        return ("unknown", "unknown");
    }

    private static string? ReadString(JsonElement element, string property)
    {
        if (element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.String)
            return value.GetString();
        return null;
    }

    /// <summary>Keeps the exception type and message, but not where it was thrown.</summary>
    internal static string UnexpectedText(string tool, Exception ex) =>
        $"Tool '{tool}' failed with an unexpected error: {ex.GetType().Name}: {ex.Message}";

    /// <summary>
    /// Logs the error kind with the method, then builds the failure reply through Respond.
    /// </summary>
    private string ProtocolError(McpSession session, JsonElement? id, int code, string message, string method)
    {
        _log.Warning("ProtocolError", "Connection {Connection}: {Kind} for {Method}: {Message}",
            session.ConnectionId, McpErrorCodes.KindOf(code), method, message);
        return Respond(JsonRpcResponse.Failure(id, code, message));
    }

    private string Respond(JsonRpcResponse response)
    {
        var line = JsonSerializer.Serialize(response, _json);
        // 16777216 is 16 × 1024 × 1024. The limit is measured in UTF-8 bytes, not characters,
        // because non-ASCII text takes more bytes than characters.
        if (Encoding.UTF8.GetByteCount(line) <= 16777216)
            return line;

        // Answer with a small failure instead of writing a frame the client would reject and drop.
        _log.Error("ProtocolError", null, "Response of {Bytes} bytes exceeds the 16 MB limit", Encoding.UTF8.GetByteCount(line));
        // The failure keeps the original id, so the client can still match it to its request.
        return JsonSerializer.Serialize(
            JsonRpcResponse.Failure(response.Id, McpErrorCodes.InternalError, "The response exceeds the 16 MB protocol limit. Ask for less data."),
            _json);
    }
}
