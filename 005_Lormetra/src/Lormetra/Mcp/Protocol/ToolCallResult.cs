using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol
{
    /// <summary>
    /// Result payload of a tools/call: human-readable content
    /// blocks, optional machine-readable structured content, and an error flag.
    /// </summary>
    public sealed class ToolCallResult
    {
        /// <summary>
        /// Always exactly one text block; text must not be null, since ContentBlock rejects null.
        /// </summary>
        private ToolCallResult(string text, JsonElement? structuredContent, bool isError)
        {
            Content = new[] { new ContentBlock(text) };
            // Null when there is no structured data, so WhenWritingNull leaves the member out.
            StructuredContent = structuredContent;
            IsError = isError;
        }

        [JsonPropertyName("content")]
        public IReadOnlyList<ContentBlock> Content { get; }

        [JsonPropertyName("structuredContent")]
        public JsonElement? StructuredContent { get; }

        [JsonPropertyName("isError")]
        public bool IsError { get; }

        /// <summary>A successful result carrying only human-readable text.</summary>
        public static ToolCallResult Text(string text)
        {
            // Passing null text throws ArgumentNullException from ContentBlock.
            return new ToolCallResult(text, structuredContent: null, isError: false);
        }

        /// <summary>
        /// A failed result. The text is shown to the language model so it can
        /// understand and correct the problem, so it must be actionable.
        /// </summary>
        public static ToolCallResult Error(string text)
        {
            // A tool-level failure reported as a normal result with isError set, not as a JSON-RPC
            // error.
            return new ToolCallResult(text, structuredContent: null, isError: true);
        }

        /// <summary>
        /// A successful result carrying both text and machine-readable data.
        /// Throws when the data does not serialize to a JSON object.
        /// </summary>
        public static ToolCallResult Structured<T>(string text, T data)
        {
            // Uses the wire options so the structured copy drops nulls the same way responses do.
            var element = JsonSerializer.SerializeToElement(data, McpJson.CreateOptions());
            // Arrays, strings or numbers are refused; a null data value serializes to JSON null
            // and throws here too.
            if (element.ValueKind != JsonValueKind.Object)
            {
                throw new ArgumentException("Structured content must serialize to a JSON object.", nameof(data));
            }

            return new ToolCallResult(text, element, isError: false);
        }
    }

    public sealed class ContentBlock
    {
        internal ContentBlock(string text)
        {
            // Enforces non-null text for every block, including the Text and Error factories.
            Text = text ?? throw new ArgumentNullException(nameof(text));
        }

        [JsonPropertyName("type")]
        public string Type => "text";

        [JsonPropertyName("text")]
        public string Text { get; }
    }
}
