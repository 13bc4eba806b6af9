/*
 * Turns one received JSON-RPC line into one response line, or into null when no reply is due.
 * HandleAsync checks the JSON shape, the id, the method and the jsonrpc field, in that order. It
 * routes lormetra/hello to Hello, refuses every other method until the session's handshake has
 * completed, and then dispatches ping, tools/list and tools/call. CallAsync validates the call,
 * checks the Agent mode and plugin toggles, runs the tool's Prepare, and then awaits one McpJob on
 * the shared queue. The McpSession carries state across lines: HandshakeCompleted and
 * ProtocolVersion are set by Hello and read by HandleAsync. Every non-null reply is serialized by
 * Respond, which swaps in an internal error when the line would pass 16 MB.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Hosting
{
    /// <summary>
    /// The protocol-logic seam between the framing layer and the tools.
    /// Takes what one line contained, returns the complete response line.
    /// Hosting and transport are above it in the layering, the tools are under it.
    /// </summary>
    internal sealed class ProtocolHandler
    {
        /// <summary>
        /// DefaultTimeoutMs is the job timeout handed to each McpJob. MaxTimeoutMs caps it through
        /// Math.Min, so with these values every job gets 30000 ms.
        /// </summary>
        public const int DefaultTimeoutMs = 30000;
        public const int MaxTimeoutMs = 120000;

        private readonly McpHostOptions _options;
        private readonly McpToolRegistry _registry;
        /// <summary>
        /// The queue that runs each tool call's Execute. Its own queue and dispatch timeouts come
        /// back to CallAsync as exceptions.
        /// </summary>
        private readonly McpJobQueue _queue;
        private readonly McpLogger _log;

        /// <summary>
        /// The server's supported protocol versions, ordered oldest first,
        /// identical to docs/protocol.md. One list for the handshake and for every response.
        /// </summary>
        private readonly System.Collections.Generic.IReadOnlyList<int> _supportedVersions = Lormetra.Mcp.Protocol.McpVersion.SupportedProtocolVersions;

        /// <summary>
        /// Options used by Respond for every outgoing line, so all replies serialize the same way.
        /// </summary>
        private readonly JsonSerializerOptions _json = McpJson.CreateOptions();
        private readonly JsonElement _emptyArguments;

        // Seams for the tests. Production leaves them unset and gets the disk and the settings file.
        private readonly Func<bool> _isAgentModeOn;
        private readonly Func<bool> _isPluginEnabled;

        public ProtocolHandler(
            McpHostOptions options,
            McpToolRegistry registry,
            McpJobQueue queue,
            McpLogger log)
        {
            _options = options;
            _registry = registry;
            _queue = queue;
            _log = log;
            // A delegate from the options takes precedence. Otherwise the default agent-mode
            // file's IsEnabled is bound here and read again on each tools/call, never cached.
            _isAgentModeOn = options.IsAgentModeOn ?? AgentModeFile.Default().IsEnabled;
            // The store is created once, but the default lambda calls Load on every tools/call. A
            // plugin toggled in settings therefore takes effect on the next call without
            // rebuilding the handler.
            var settingsStore = McpSettingsStore.Default();
            _isPluginEnabled = options.IsPluginEnabled ?? (() => settingsStore.Load().IsPluginEnabled(options.PluginId));

            using (var empty = JsonDocument.Parse("{}"))
            {
                _emptyArguments = empty.RootElement.Clone();
            }
        }

        /// <summary>
        /// One received line in, one response line out, or null for a notification.
        /// Handshake order per docs/protocol.md section 4: unparseable, parseable
        /// but invalid, pre-handshake, handshake, every other method.
        /// </summary>
        public async Task<string> HandleAsync(string line, McpSession session, CancellationToken cancellationToken)
        {
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(line);
            }
            catch (JsonException)
            {
                // The line could not be read, so there is no id to echo. The error goes out with a
                // null id and is logged with "-" as the method.
                return ProtocolError(
                    session,
                    id: null,
                    McpErrorCodes.ParseError,
                    "Parse error: the line is not valid JSON.",
                    "-");
            }

            // The document is disposed when this block ends. That is why the id is cloned below,
            // detaching it from the document's memory.
            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    // A top-level array is a JSON-RPC batch. Any other non-object gets the general
                    // message.
                    string message = document.RootElement.ValueKind == JsonValueKind.Array
                        ? "Batch requests are not supported."
                        : "A request must be a JSON object.";

                    return ProtocolError(session, id: null, McpErrorCodes.InvalidRequest, message, "-");
                }

                JsonElement root = document.RootElement;
                JsonElement? id = null;
                bool hasId = root.TryGetProperty("id", out JsonElement idElement);
                if (hasId)
                {
                    // Only numbers and strings are accepted. An explicit null, a boolean or an
                    // object id is rejected with a null id, because echoing it back is not
                    // allowed.
                    bool idShapeValid = idElement.ValueKind == JsonValueKind.Number
                        || idElement.ValueKind == JsonValueKind.String;

                    if (!idShapeValid)
                    {
                        return ProtocolError(
                            session,
                            id: null,
                            McpErrorCodes.InvalidRequest,
                            "Request id must be a number or a string.",
                            "-");
                    }

                    id = idElement.Clone();
                }

                bool methodIsString = root.TryGetProperty("method", out JsonElement methodElement)
                    && methodElement.ValueKind == JsonValueKind.String;

                if (!methodIsString)
                {
                    // A request with an id but no string method gets an error. Without an id, the
                    // line is dropped with no reply at all.
                    return hasId
                        ? ProtocolError(session, id, McpErrorCodes.InvalidRequest, "Request method must be a string.", "-")
                        : null;
                }

                string method = methodElement.GetString();

                // A message with no id is a notification and is never answered, even for an
                // unknown method. It is logged at debug level only.
                if (!hasId)
                {
                    _log.Debug("Notification", "Connection {Connection}: ignored notification {Method}", session.ConnectionId, method);
                    return null;
                }

                // This check comes after the notification check, so a notification with a wrong or
                // missing jsonrpc is still ignored silently.
                bool jsonrpcOk = root.TryGetProperty("jsonrpc", out JsonElement jsonrpcElement)
                    && jsonrpcElement.ValueKind == JsonValueKind.String
                    && jsonrpcElement.GetString() == "2.0";

                if (!jsonrpcOk)
                {
                    return ProtocolError(session, id, McpErrorCodes.InvalidRequest, "Field jsonrpc must be \"2.0\".", method);
                }

                // When params is absent, parameters stays default (Undefined). Hello and CallAsync
                // test ValueKind == Object before reading it, so a missing params ends as
                // InvalidParams.
                root.TryGetProperty("params", out JsonElement parameters);

                // Hello is accepted before and after the handshake, and a repeated hello
                // renegotiates the session's version.
                if (method == "lormetra/hello")
                {
                    return Hello(session, id, parameters);
                }

                if (!session.HandshakeCompleted)
                {
                    return ProtocolError(session, id, McpErrorCodes.InvalidRequest, "Handshake required: call lormetra/hello first.", method);
                }

                switch (method)
                {
                    case "lormetra/ping":
                        return Respond(JsonRpcResponse.Success(id, new EmptyResult()));

                    case "tools/list":
                        return Respond(JsonRpcResponse.Success(id, new ToolListResult
                        {
                            Tools = _registry.List()
                        }));

                    case "tools/call":
                        // Only tools/call awaits. The other branches answer synchronously.
                        return await CallAsync(session, id, parameters, cancellationToken).ConfigureAwait(false);

                    default:
                        return ProtocolError(session, id, McpErrorCodes.MethodNotFound, $"Method '{method}' is not supported.", method);
                }
            }
        }

        /// <summary>
        /// A line that exceeded the framer's 16 MB cap: answer with the contract error
        /// (docs/protocol.md section 4) and get back in step. The framer has already
        /// skipped the rest of the line.
        /// </summary>
        public string TooLarge(McpSession session)
        {
            // The line was never parsed, so the error carries a null id.
            _log.Warning("MessageTooLarge", "Connection {Connection}: message longer than 16 MB skipped", session.ConnectionId);
            string line = Respond(JsonRpcResponse.Failure(
                id: null,
                McpErrorCodes.InvalidRequest,
                "The message exceeds the 16 MB protocol limit."));
            return line;
        }

        private string Hello(McpSession session, JsonElement? id, JsonElement parameters)
        {
            JsonElement offered = default;
            // Every entry must be a JSON number that fits Int32. For example, [1, 2.5] fails
            // because 2.5 does not pass TryGetInt32, and so does a value above int.MaxValue.
            bool offeredInvalid = parameters.ValueKind != JsonValueKind.Object
                || !parameters.TryGetProperty("protocolVersions", out offered)
                || offered.ValueKind != JsonValueKind.Array
                || offered.EnumerateArray().Any(v => v.ValueKind != JsonValueKind.Number || !v.TryGetInt32(out _));

            if (offeredInvalid)
            {
                return ProtocolError(session, id, McpErrorCodes.InvalidParams, "params.protocolVersions must be an array of integers.", "lormetra/hello");
            }

            var offeredVersions = offered.EnumerateArray().Select(v => v.GetInt32()).ToArray();
            (string clientName, string clientVersion) = ReadClient(parameters);
            // This keeps the client's order and any duplicates. Only the maximum matters below.
            int[] common = offeredVersions.Where(v => _supportedVersions.Contains(v)).ToArray();

            if (common.Length == 0)
            {
                // A failed hello clears HandshakeCompleted, so a session that had completed an
                // earlier handshake loses access until a later hello succeeds.
                session.HandshakeCompleted = false;
                _log.Warning(
                    "HandshakeFailed",
                    "Connection {Connection}: client {Client} {ClientVersion} offers protocol versions {Offered}, server supports {Supported}",
                    session.ConnectionId, clientName, clientVersion,
                    string.Join(",", offeredVersions), string.Join(",", _supportedVersions));
                // This sends error code -32004 through Failure rather than ProtocolError, so it is
                // logged as HandshakeFailed with both version lists.
                return Respond(JsonRpcResponse.Failure(
                    id,
                    -32004,
                    "No common protocol version. Server supports: " + string.Join(", ", _supportedVersions) + "."));
            }

            // The highest common version wins. If the client offers 1, 2 and 3 and only 2 and 3
            // are supported, common is [2, 3] and the session uses 3.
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
                    LormetraMcpVersion = "0.5.0"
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

        /// <summary>
        /// Rejects, in this order: a missing name or arguments, an unknown tool name,
        /// Agent mode on, a disabled plugin, an unrecognized argument. Otherwise Prepare,
        /// then one queued job with Execute. The tool's own dispatch timeout answers
        /// with the timeout text.
        /// </summary>
        private async Task<string> CallAsync(McpSession session, JsonElement? id, JsonElement parameters, CancellationToken cancellationToken)
        {
            string name = null;
            JsonElement nameElement = default;
            // The name must be a JSON string. Arguments only need to be present here; their kind
            // is checked next, which gives a more specific message when arguments exist but are
            // not an object.
            bool hasName = parameters.ValueKind == JsonValueKind.Object
                && parameters.TryGetProperty("name", out nameElement)
                && nameElement.ValueKind == JsonValueKind.String;

            if (hasName)
            {
                name = nameElement.GetString();
            }

            JsonElement argumentsElement = default;
            bool hasArguments = parameters.ValueKind == JsonValueKind.Object
                && parameters.TryGetProperty("arguments", out argumentsElement);

            if (!hasName || !hasArguments)
            {
                return ProtocolError(session, id, McpErrorCodes.InvalidParams, "Field name must be a string and field arguments must be an object.", "tools/call");
            }

            bool argumentsValid = argumentsElement.ValueKind == JsonValueKind.Object;

            if (!argumentsValid)
            {
                return ProtocolError(session, id, McpErrorCodes.InvalidParams, "Field arguments must be an object.", "tools/call");
            }

            bool known = _registry.TryFindMetadata(name, out ToolInfo info);

            if (!known)
            {
                // Unknown names are rejected before the Agent mode and plugin checks. A bad name
                // always gets an error, even while calls are being refused.
                return ProtocolError(session, id, McpErrorCodes.InvalidParams, $"Unknown tool name '{name}'.", "tools/call");
            }

            // Tool calls are refused while Agent mode is on.
            if (_isAgentModeOn())
            {
                // The refusal is a successful JSON-RPC reply whose tool result carries the
                // explanation, not a protocol error.
                return Respond(JsonRpcResponse.Success(
                    id,
                    ToolCallResult.Success("Agent Mode is on: the Lormetra agent has control in Revit. Leave Agent Mode in the Connect window before calling Revit tools.")));
            }

            // The plugin's own toggle, checked before Prepare so a disabled plugin's tools never run.
            if (!_isPluginEnabled())
            {
                return Respond(JsonRpcResponse.Success(
                    id,
                    ToolCallResult.Success("This plugin is disabled in the Connect window. Enable it there before calling Revit tools.")));
            }

            IMcpTool tool = info.Model.Tool;

            JsonElement arguments = argumentsElement;

            // A single property name outside the tool's AllowedArgumentNames rejects the whole
            // call before Prepare runs.
            bool unrecognized = arguments.ValueKind == JsonValueKind.Object
                && arguments.EnumerateObject().Any(p => !info.Model.AllowedArgumentNames.Contains(p.Name));

            if (unrecognized)
            {
                return ProtocolError(session, id, McpErrorCodes.InvalidParams, $"Unrecognized argument for tool '{name}'.", "tools/call");
            }

            // Prepare returns the request object for Execute, so Execute never parses again.
            object prepared;
            try
            {
                // A McpErrorException from Prepare becomes a protocol error with the exception's
                // own code. Any other exception becomes a successful result whose text comes from
                // UnexpectedText, and it is logged as ToolError.
                prepared = tool.Prepare(arguments);
            }
            catch (McpErrorException ex)
            {
                return ProtocolError(session, id, ex.Code, ex.Message, "tools/call");
            }
            catch (Exception ex)
            {
                string text = UnexpectedText(name, ex);
                _log.Warning("ToolError", "Tool {Tool} failed while parsing: {Error}", name, ToolCallResult.Normalize(text));
                return Respond(JsonRpcResponse.Success(id, ToolCallResult.Success(text)));
            }

            // Measured from intake, so the time spent waiting in the queue is reported as queued.
            const long queueLimitMs = 10000;
            // The watch starts before queuing, and queuedMs is captured when the job's delegate
            // begins. queuedMs is therefore the wait before Execute, and it stays 0 if the job
            // never starts.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            long queuedMs = 0;
            // The job runs one Execute with the prepared request. It carries the tool's
            // model-writing flag, the 30000 ms timeout, and the 10000 ms queue limit with its busy
            // message.
            var job = new McpJob(
                info.Model.WritesModel,
                context => { queuedMs = watch.ElapsedMilliseconds; return tool.Execute(prepared, context); },
                afterTimeout: null,
                Math.Min(DefaultTimeoutMs, MaxTimeoutMs),
                "A previous tool call is still running. Call tools one at a time, then try again.",
                allowAfterTimeout: false,
                queueTimeoutMs: queueLimitMs,
                queueBusyMessage: "Revit has been busy for more than ten seconds. Wait a moment, then call the tool again.");
            ToolCallResult result = null;
            try
            {
                result = await _queue.ExecuteAsync(job, cancellationToken).ConfigureAwait(false);
            }
            catch (McpErrorException ex) when (ex.Code == McpErrorCodes.DispatchTimeout && ex.Timeout is ToolDispatchTimeout dispatch)
            {
                // A dispatch timeout that carries a ToolDispatchTimeout is answered as a
                // successful result with that object's text. Other McpErrorExceptions fall through
                // to the next catch as protocol errors.
                _log.Warning("McpCompleted", "Tool {Tool} exceeded its own timeout after {Elapsed} ms", name, dispatch.ElapsedMilliseconds);
                return Respond(JsonRpcResponse.Success(id, ToolCallResult.Success(dispatch.Text)));
            }
            catch (McpErrorException ex)
            {
                return ProtocolError(session, id, ex.Code, ex.Message, "tools/call");
            }
            catch (OperationCanceledException)
            {
                // Cancellation of the token, or any OperationCanceledException raised while
                // awaiting the queue, is reported as a DispatchTimeout error.
                return ProtocolError(session, id, McpErrorCodes.DispatchTimeout, $"Tool '{name}' timed out.", "tools/call");
            }
            finally
            {
                // This runs on success and on every caught failure once Prepare has succeeded, so
                // the prepared object is handed to Recycle exactly once per call.
                info.Model.Recycle?.Invoke(prepared);
            }

            // ElapsedMilliseconds here covers both the queue wait and Execute, and queuedMs is the
            // queue part of it.
            _log.Info("McpCompleted", "Tool {Tool} completed in {ElapsedMs} ms, queued {QueuedMs} ms", name, watch.ElapsedMilliseconds, queuedMs);
            return Respond(JsonRpcResponse.Success(id, result));
        }

        /// <summary>
        /// Reads client.name and client.version, using "unknown" for a missing client object or a
        /// non-string field. These values are used only in log messages.
        /// </summary>
        private static (string Name, string Version) ReadClient(JsonElement parameters)
        {
            bool hasClient = parameters.TryGetProperty("client", out JsonElement client)
                && client.ValueKind == JsonValueKind.Object;

            return hasClient
                ? (ReadString(client, "name") ?? "unknown", ReadString(client, "version") ?? "unknown")
                : ("unknown", "unknown");
        }

        private static string ReadString(JsonElement element, string property)
        {
            return element.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
        }

        /// <summary>
        /// The text shown when a tool throws outside its own result: the tool's
        /// name, the exception type, and that exception's message.
        /// </summary>
        internal static string UnexpectedText(string tool, Exception ex)
        {
            // For example, an ArgumentException with message "bad" from tool "x" gives "Tool 'x'
            // failed with an unexpected error: ArgumentException: bad".
            string text = $"Tool '{tool}' failed with an unexpected error: {ex.GetType().Name}: {ex.Message}";
            return text;
        }

        private string ProtocolError(McpSession session, JsonElement? id, int code, string message, string method)
        {
            // Each protocol error is logged as a warning with the connection, the error kind, the
            // method or "-", and the message, before it is serialized.
            _log.Warning("ProtocolError", "Connection {Connection}: {Kind} for {Method}: {Message}", session.ConnectionId, McpErrorCodes.KindOf(code), method, message);
            string line = Respond(JsonRpcResponse.Failure(id, code, message));
            return line;
        }

        private string Respond(JsonRpcResponse response)
        {
            string line = JsonSerializer.Serialize(response, _json);
            // The limit counts UTF-8 bytes, not characters: 16 * 1024 * 1024 is 16,777,216 bytes.
            // Non-ASCII text can therefore pass the limit with fewer characters.
            bool withinLimit = Encoding.UTF8.GetByteCount(line) <= 16 * 1024 * 1024;

            string result;
            if (withinLimit)
            {
                result = line;
            }
            else
            {
                _log.Error("ProtocolError", null, "Response of {Bytes} bytes exceeds the 16 MB limit", Encoding.UTF8.GetByteCount(line));
                // The replacement keeps the original response's id, so the client can still match
                // the failure to its request.
                string oversize = JsonSerializer.Serialize(
                    JsonRpcResponse.Failure(response.Id, McpErrorCodes.InternalError, "The response exceeds the 16 MB protocol limit. Ask for less data."),
                    _json);
                result = oversize;
            }
            return result;
        }
    }
}
