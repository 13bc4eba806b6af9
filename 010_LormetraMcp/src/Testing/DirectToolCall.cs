namespace Lormetra.Mcp.Testing;

using System;
using System.Text.Json;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

/// <summary>
/// Calls a tool exactly as <c>tools/call</c> does, without the pipe and without the final
/// serialization.
/// </summary>
/// <remarks>
/// <para>
/// An unknown name has no registry entry to call, and the arguments must parse to a JSON
/// object before a tool sees them.
/// </para>
/// <para>
/// What stays outside is the serialization and the pipe.
/// </para>
/// </remarks>
internal static class DirectToolCall
{
    /// <summary>
    /// Calls one tool through the registry.
    /// </summary>
    /// <param name="registry">The registry to call through.</param>
    /// <param name="name">The tool name.</param>
    /// <param name="argumentsJson">The arguments as JSON text, empty for none.</param>
    /// <param name="context">The context, with the main-thread scheduler behind it.</param>
    /// <returns>The answer.</returns>
    public static McpToolAnswer Invoke(McpToolRegistry registry, string name, string? argumentsJson, McpToolContext context)
    {
        // An unknown tool is answered with -32003, not InvalidParams, and nothing gets parsed.
        if (!registry.TryGet(name, out var tool))
        {
            return Failure(McpErrorCodes.ToolNotFound, "Tool '" + name + "' not found.");
        }
        JsonElement arguments;
        try
        {
            // When the arguments are missing or blank they count as an empty object, just like
            // "{}".
            using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(argumentsJson) ? "{}" : argumentsJson!);
            // Clone keeps the element alive after the using statement disposes the document.
            arguments = document.RootElement.Clone();
        }
        catch (JsonException e)
        {
            return Failure(McpErrorCodes.InvalidParams, "Invalid arguments: " + e.Message);
        }
        // Valid JSON can still be an array, a number or a string, and tools take only objects.
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return Failure(McpErrorCodes.InvalidParams, "params.arguments must be an object.");
        }
        try
        {
            var adapted = tool.PrepareArguments(arguments);
            return new(tool.Execute(adapted, context), null, null);
        }
        catch (McpErrorException e)
        {
            return Failure(e.Code, e.Message);
        }
        catch (Exception e)
        {
            return Failure(McpErrorCodes.InternalError, ProtocolHandler.UnexpectedText(name, e));
        }
    }

    private static McpToolAnswer Failure(int code, string message) =>
        new(null, code, message);
}
