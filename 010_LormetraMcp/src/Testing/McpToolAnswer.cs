namespace Lormetra.Mcp.Testing;

using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Lormetra.Mcp.Protocol;

/// <summary>
/// What a tool call amounts to once it has passed through <c>tools/call</c>: a result, or
/// what the protocol answers with instead.
/// </summary>
public sealed class McpToolAnswer
{
    /// <summary>
    /// Creates an answer.
    /// </summary>
    /// <param name="result">The result, or null for a protocol error.</param>
    /// <param name="errorCode">The protocol error code, or null for a result.</param>
    /// <param name="errorMessage">The protocol error message.</param>
    internal McpToolAnswer(ToolCallResult? result, int? errorCode, string? errorMessage)
    {
        Result = result;
        ErrorCode = errorCode;
        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// The result, or null for a protocol error.
    /// </summary>
    public ToolCallResult? Result { get; }

    /// <summary>
    /// The protocol error code, or null when there is a result.
    /// </summary>
    public int? ErrorCode { get; }

    /// <summary>
    /// The protocol error message, or null when there is a result.
    /// </summary>
    public string? ErrorMessage { get; }

    /// <summary>
    /// Raised inside the run, unlike a protocol error.
    /// </summary>
    public bool IsToolError => Result?.IsError ?? false;

    /// <summary>
    /// The text the answer carries, either the result's or the error's.
    /// </summary>
    public string Text =>
        Result == null
            ? ErrorMessage ?? string.Empty
            : string.Join("\n", Result.Content.Select(c => c.Text));

    /// <summary>
    /// The field at a path into the structured result, null when there is no structured
    /// result or no such field.
    /// </summary>
    /// <param name="path">Properties and numbered positions in a list, dotted.</param>
    /// <returns>The field, null when absent.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
    public string? Value(string path)
    {
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }
        if (Result?.StructuredContent is not JsonElement node)
        {
            return null;
        }
        // Numbered segments index only into arrays. On an object, a segment such as "0" is read as
        // a property name.
        foreach (var segment in path.Split('.'))
        {
            // NumberStyles.None turns away signs and spaces, so "-1" never parses to a negative
            // index.
            if (node.ValueKind == JsonValueKind.Array
                && int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out var index))
            {
                if (index >= node.GetArrayLength())
                {
                    return null;
                }
                node = node[index];
            }
            else if (node.ValueKind != JsonValueKind.Object || !node.TryGetProperty(segment, out node))
            {
                return null;
            }
        }
        // Strings come back unquoted, JSON null becomes null, and numbers, booleans, objects and
        // arrays come back as their raw JSON text.
        return node.ValueKind switch
        {
            JsonValueKind.String => node.GetString(),
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            _ => node.GetRawText(),
        };
    }

    /// <summary>
    /// The answer in one line, the isError state and the error code included, for the
    /// failure summary.
    /// </summary>
    internal string Outcome()
    {
        // The error code is checked first. A protocol error has no result, so IsToolError would be
        // false and the answer would wrongly read as ok.
        return ErrorCode is int code
            ? "error " + McpErrorCodes.KindOf(code) + ": " + Text
            : (IsToolError ? "isError: " : "ok: ") + Text;
    }
}
