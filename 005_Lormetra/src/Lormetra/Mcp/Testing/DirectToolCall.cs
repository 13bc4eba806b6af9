using System;
using System.Text.Json;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Testing
{
    // Runs one tool the way a "tools/call" would, but without the JSON-RPC framing around it.
    //
    // Nothing goes through the transport: the tool's arguments are handed over as JSON, parsed,
    // prepared and executed right away. What comes back keeps apart the two failure kinds the
    // protocol has - a tool that could not run (unknown tool, bad arguments, protocol error) and
    // a tool that ran and reports a problem of its own (isError).

    internal static class DirectToolCall
    {
        /// <summary>
        /// Unknown tool names, unparsable or non-object arguments, argument preparation failures
        /// and exceptions all come back as an error code with a message, so the caller never has to
        /// catch anything.
        /// </summary>
        public static McpToolAnswer Invoke(McpToolRegistry registry, string name, string argumentsJson, McpToolContext context)
        {
            if (!registry.TryGet(name, out var tool))
            {
                // The not-found answer uses a literal code rather than a named McpErrorCodes
                // constant.
                return Failure(-32003, $"Tool '{name}' not found.");
            }

            JsonElement arguments;
            try
            {
                // Null, empty or whitespace-only arguments count as an empty object, so a tool
                // without parameters can be called with no JSON at all.
                using (var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(argumentsJson) ? "{}" : argumentsJson))
                {
                    // Clone lets the element outlive the disposed JsonDocument; without it,
                    // reading the arguments later would touch released memory.
                    arguments = document.RootElement.Clone();
                }
            }
            catch (JsonException exception)
            {
                return Failure(McpErrorCodes.InvalidParams, $"Invalid arguments: {exception.Message}");
            }

            // Valid JSON that is not an object, such as an array or a number, is still refused as
            // invalid params.
            if (arguments.ValueKind != JsonValueKind.Object)
            {
                return Failure(McpErrorCodes.InvalidParams, "params.arguments must be an object.");
            }

            try
            {
                // Tool-defined parameter errors during preparation come out as McpErrorException
                // with their own code; only other exceptions become InternalError.
                var prepared = tool.PrepareArguments(arguments);
                // A tool that ran but reports isError still lands here as a result, not as an
                // error code.
                return new McpToolAnswer(tool.Execute(prepared, context), null, null);
            }
            catch (McpErrorException exception)
            {
                return Failure(exception.Code, exception.Message);
            }
            catch (Exception exception)
            {
                return Failure(McpErrorCodes.InternalError, ProtocolHandler.UnexpectedText(name, exception));
            }
        }

        private static McpToolAnswer Failure(int code, string message)
        {
            return new McpToolAnswer(null, code, message);
        }
    }
}
