using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Testing
{
    // What one tools/call came back with, in the same two kinds the protocol tells apart: a tool
    // the host could not run (bad name, broken arguments, protocol error) and a tool that ran and
    // reports a problem of its own (isError).

    public sealed class McpToolAnswer
    {
        // Built straight off a tool's own result or error.
        internal McpToolAnswer(ToolCallResult? result, int? errorCode, string? errorMessage)
        {
            Result = result;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public ToolCallResult? Result { get; }

        public int? ErrorCode { get; }

        public string? ErrorMessage { get; }

        /// <summary>
        /// Only a result can be a tool error; a protocol error with no result reads false here.
        /// </summary>
        public bool IsToolError => Result?.IsError ?? false;

        // What the call came back with as text: the message of a protocol error or the content of
        // a result.
        public string Text
        {
            get
            {
                if (Result != null)
                {
                    // Content items are joined by newlines; an empty content list gives an empty
                    // string.
                    return string.Join("\n", Result.Content.Select(c => c.Text));
                }

                // With neither result nor message, Text is empty rather than null.
                return ErrorMessage ?? string.Empty;
            }
        }

        // The tool's own structured content, down a '.' separated path. Listing indexes turn into
        // array positions. Null when there is no structured content or a step of the path is
        // missing. Values come back as text: strings unquoted, the rest as they are written.
        public string? Value(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // A protocol error, or a result without structured content, gives null for every path.
            if (!(Result?.StructuredContent is { } structured))
            {
                return null;
            }

            var element = structured;
            foreach (var step in path.Split('.'))
            {
                // A step counts as an index only while the current element is an array; on an
                // object, "0" is looked up as a property name.
                if (element.ValueKind == JsonValueKind.Array
                    && int.TryParse(step, NumberStyles.None, CultureInfo.InvariantCulture, out var index))
                {
                    // NumberStyles.None already excludes negative numbers, so only the upper bound
                    // needs checking.
                    if (index >= element.GetArrayLength())
                    {
                        return null;
                    }

                    element = element[index];
                    continue;
                }

                // TryGetProperty overwrites element even on failure, which is harmless only
                // because null is returned right away.
                if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(step, out element))
                {
                    return null;
                }
            }

            // Example: {"a":[{"b":"x"},{"b":5}]} gives "x" for "a.0.b", "5" for "a.1.b", and the
            // raw JSON text for "a".
            return element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Undefined or JsonValueKind.Null => null,
                _ => element.GetRawText(),
            };
        }

        // The call's outcome as the self-test report tells it: which kind went wrong, and with
        // what message.
        internal string Outcome()
        {
            // A protocol error takes precedence over the result, so the report shows it even if a
            // result were also set.
            if (ErrorCode is int code)
            {
                return $"error {McpErrorCodes.KindOf(code)}: {Text}";
            }

            return IsToolError ? $"isError: {Text}" : $"ok: {Text}";
        }
    }
}
