namespace Lormetra.Mcp.Protocol;

/// <summary>
/// Every error code the bridge can report.
/// </summary>
public static class McpErrorCodes
{
    /// <summary>
    /// The standard JSON-RPC 2.0 codes.
    /// </summary>
    public const int ParseError = -32700;
    public const int InvalidRequest = -32600;
    public const int MethodNotFound = -32601;
    public const int InvalidParams = -32602;
    public const int InternalError = -32603;

    // Server-defined range (-32000..-32099).
    public const int RevitBusy = -32001;
    /// <summary>
    /// Server-defined codes stay in -32000..-32099; a new code also needs a case in KindOf, or it
    /// reports "Unknown".
    /// </summary>
    public const int NoActiveDocument = -32002;
    public const int ToolNotFound = -32003;
    public const int ProtocolVersionUnsupported = -32004;
    public const int ShuttingDown = -32005;

    /// <summary>
    /// Map a numeric code to its stable textual kind for the wire envelope.
    /// </summary>
    public static string KindOf(int code) => code switch
    {
        ParseError => nameof(ParseError),
        InvalidRequest => nameof(InvalidRequest),
        MethodNotFound => nameof(MethodNotFound),
        InvalidParams => nameof(InvalidParams),
        InternalError => nameof(InternalError),
        RevitBusy => nameof(RevitBusy),
        NoActiveDocument => nameof(NoActiveDocument),
        ToolNotFound => nameof(ToolNotFound),
        ProtocolVersionUnsupported => nameof(ProtocolVersionUnsupported),
        ShuttingDown => nameof(ShuttingDown),
        _ => "Unknown"
    };

    /// <summary>Only busyness is worth retrying; everything else is deterministic.</summary>
    public static bool IsRetryable(int code) => code == RevitBusy;
}

/// <summary>Carries a protocol error code back to the wire as a JSON-RPC error.</summary>
public class McpErrorException : Exception
{
    /// <summary>
    /// The exception message becomes the JSON-RPC error message the client sees, so it is written
    /// for the assistant to act on.
    /// </summary>
    public McpErrorException(int code, string message) : base(message) => Code = code;

    public int Code { get; }
}

/// <summary>
/// The request reached the tool but its arguments are invalid (JSON-RPC -32602):
/// a missing element, an unknown category, a malformed argument. Use this for
/// whatever a tool's own argument validation rejects; reserve the plain
/// <see cref="McpErrorException"/> with <see cref="McpErrorCodes.InternalError"/> for
/// genuine internal failures.
/// </summary>
public sealed class McpInvalidParamsException : McpErrorException
{
    /// <summary>
    /// Maps to -32602, which IsRetryable reports as false.
    /// </summary>
    public McpInvalidParamsException(string message) : base(McpErrorCodes.InvalidParams, message)
    {
    }
}
