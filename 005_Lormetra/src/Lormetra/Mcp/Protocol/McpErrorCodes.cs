/*
 * Defines the numeric error codes for responses and maps each to a name and a retry flag. It also
 * supplies exceptions that carry a code, for protocol and host code to throw.
 */
using System;

namespace Lormetra.Mcp.Protocol
{
    public static class McpErrorCodes
    {
        // Standard JSON-RPC 2.0.
        public const int ParseError = -32700;
        public const int InvalidRequest = -32600;
        public const int MethodNotFound = -32601;
        public const int InvalidParams = -32602;
        public const int Internal = -32603;

        // Implementation-defined.
        public const int RevitBusy = -32001;
        public const int NoActiveDocument = -32002;
        public const int ToolNotFound = -32003;
        public const int ProtocolVersionUnsupported = -32004;
        public const int ShuttingDown = -32005;

        /// <summary>
        /// The names returned match the constant names exactly. Any code outside the ten constants,
        /// such as -32099, maps to "Unknown".
        /// </summary>
        public static string KindOf(int code)
        {
            switch (code)
            {
                case ParseError: return "ParseError";
                case InvalidRequest: return "InvalidRequest";
                case MethodNotFound: return "MethodNotFound";
                case InvalidParams: return "InvalidParams";
                case Internal: return "Internal";
                case RevitBusy: return "RevitBusy";
                case NoActiveDocument: return "NoActiveDocument";
                case ToolNotFound: return "ToolNotFound";
                case ProtocolVersionUnsupported: return "ProtocolVersionUnsupported";
                case ShuttingDown: return "ShuttingDown";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Only RevitBusy is retryable. Every other code, including Internal, gets retryable false.
        /// </summary>
        public static bool IsRetryable(int code)
        {
            return code == RevitBusy;
        }
    }

    /// <summary>Thrown by protocol/host code to produce a specific error response.</summary>
    public class McpErrorException : Exception
    {
        /// <summary>
        /// Keeps the code alongside the message; these are the two inputs JsonRpcResponse.Failure
        /// takes besides the id.
        /// </summary>
        public McpErrorException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }

    /// <summary>A tool call whose arguments are structurally parseable but unusable.</summary>
    public sealed class McpInvalidParamsException : McpErrorException
    {
        /// <summary>
        /// Fixes the code to InvalidParams (-32602), so callers supply only the message.
        /// </summary>
        public McpInvalidParamsException(string message)
            : base(McpErrorCodes.InvalidParams, message)
        {
        }
    }
}
