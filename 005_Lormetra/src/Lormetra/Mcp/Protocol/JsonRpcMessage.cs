/*
 * Models outgoing JSON-RPC 2.0 responses. Success fills Result, and Failure fills Error with a
 * data block whose kind and retryable flag come from McpErrorCodes. Under options that skip nulls,
 * only one of result and error appears, while id is always written.
 */
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol
{
    /// <summary>Outbound JSON-RPC response envelope.</summary>
    internal sealed class JsonRpcResponse
    {
        [JsonPropertyName("jsonrpc")]
        public string JsonRpc { get; set; } = "2.0";

        /// <summary>Explicitly serialized, even when null.</summary>
        [JsonPropertyName("id")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public System.Text.Json.JsonElement? Id { get; set; }

        /// <summary>
        /// Failure leaves this null. A success that should print {} passes an EmptyResult, because
        /// a null result would be skipped under null-skipping options.
        /// </summary>
        [JsonPropertyName("result")]
        public object Result { get; set; }

        [JsonPropertyName("error")]
        public JsonRpcError Error { get; set; }

        public static JsonRpcResponse Success(System.Text.Json.JsonElement? id, object result)
        {
            return new JsonRpcResponse { Id = id, Result = result };
        }

        /// <summary>
        /// Example: Failure(id, -32001, "busy") yields data kind "RevitBusy" with retryable true.
        /// Code -32602 gives "InvalidParams" with retryable false.
        /// </summary>
        public static JsonRpcResponse Failure(System.Text.Json.JsonElement? id, int code, string message)
        {
            return new JsonRpcResponse
            {
                Id = id,
                Error = new JsonRpcError
                {
                    Code = code,
                    Message = message,
                    Data = new JsonRpcErrorData
                    {
                        Kind = McpErrorCodes.KindOf(code),
                        Retryable = McpErrorCodes.IsRetryable(code)
                    }
                }
            };
        }
    }

    internal sealed class JsonRpcError
    {
        [JsonPropertyName("code")]
        public int Code { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; } = "";

        [JsonPropertyName("data")]
        public JsonRpcErrorData Data { get; set; }
    }

    internal sealed class JsonRpcErrorData
    {
        [JsonPropertyName("kind")]
        public string Kind { get; set; } = "";

        [JsonPropertyName("retryable")]
        public bool Retryable { get; set; }
    }

    /// <summary>Serializes as {} (object, not null).</summary>
    internal sealed class EmptyResult
    {
    }
}
