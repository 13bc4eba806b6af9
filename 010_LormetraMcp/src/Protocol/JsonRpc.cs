/*
 * Builds JSON-RPC 2.0 response envelopes. Success fills result, and Failure fills error with a
 * code, a message and a data block whose kind and retryable flag come from McpErrorCodes. Under
 * the shared null-omitting options, only the member that was set appears beside jsonrpc and id.
 */
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol;

/// <summary>
/// JSON-RPC 2.0 response envelope. The id is always written, even when null.
/// </summary>
internal sealed class JsonRpcResponse
{
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; } = "2.0";

    [JsonPropertyName("id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public System.Text.Json.JsonElement? Id { get; set; }

    [JsonPropertyName("result")]
    public object? Result { get; set; }

    [JsonPropertyName("error")]
    public JsonRpcError? Error { get; set; }

    public static JsonRpcResponse Success(System.Text.Json.JsonElement? id, object result)
        => new() { Id = id, Result = result };

    /// <summary>
    /// e.g. -32001 gives kind "RevitBusy" with retryable true, -32602 gives "InvalidParams" with
    /// false, and a code outside the list gives "Unknown".
    /// </summary>
    public static JsonRpcResponse Failure(System.Text.Json.JsonElement? id, int code, string message)
        => new()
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

internal sealed class JsonRpcError
{
    [JsonPropertyName("code")]
    public int Code { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; } = "";

    [JsonPropertyName("data")]
    public JsonRpcErrorData? Data { get; set; }
}

internal sealed class JsonRpcErrorData
{
    [JsonPropertyName("retryable")]
    public bool Retryable { get; set; }

    [JsonPropertyName("kind")]
    public string Kind { get; set; } = "";
}

/// <summary>Result of a method that has nothing to report back. Serializes as {}.</summary>
internal sealed class EmptyResult;
