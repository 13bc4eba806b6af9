/*
 * Validates a tool's description as it is built. Name, title and description need non-whitespace
 * text, and annotations must be present. Each schema string must parse to a JSON object whose
 * "type" is the string "object". Invalid input throws ArgumentException or ArgumentNullException
 * naming the parameter, so a bad definition fails in the constructor. The parsed schemas are kept
 * as JsonElement values for serialization.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol
{
    /// <summary>
    /// Description of a tool advertised through tools/list.
    /// </summary>
    public sealed class ToolDefinition
    {
        public ToolDefinition(string name, string title, string description,
                              string inputSchemaJson, ToolAnnotations annotations,
                              string outputSchemaJson = null, bool developmentOnly = false)
        {
            DevelopmentOnly = developmentOnly;
            Name = RequireText(name, nameof(name));
            Title = RequireText(title, nameof(title));
            Description = RequireText(description, nameof(description));
            Annotations = annotations ?? throw new ArgumentNullException(nameof(annotations));
            InputSchema = ParseObjectSchema(inputSchemaJson, nameof(inputSchemaJson));
            // The output schema is optional. Null leaves OutputSchema null, and a given string is
            // checked the same way as the input schema.
            OutputSchema = outputSchemaJson == null
                ? null
                : (JsonElement?)ParseObjectSchema(outputSchemaJson, nameof(outputSchemaJson));
        }

        [JsonPropertyName("name")]
        public string Name { get; }

        [JsonPropertyName("title")]
        public string Title { get; }

        [JsonPropertyName("description")]
        public string Description { get; }

        [JsonPropertyName("inputSchema")]
        public JsonElement InputSchema { get; }

        [JsonPropertyName("outputSchema")]
        public JsonElement? OutputSchema { get; }

        [JsonPropertyName("annotations")]
        public ToolAnnotations Annotations { get; }

        /// <summary>Not part of the wire format.</summary>
        [JsonIgnore]
        public bool DevelopmentOnly { get; }

        private static string RequireText(string value, string parameter)
        {
            // Whitespace-only text such as "  " is rejected along with null and empty strings.
            return string.IsNullOrWhiteSpace(value)
                ? throw new ArgumentException("Value must not be empty.", parameter)
                : value;
        }

        private static JsonElement ParseObjectSchema(string json, string parameter)
        {
            JsonElement root;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    // Clone copies the root out of the document, so it stays usable after the
                    // using block disposes the document.
                    root = document.RootElement.Clone();
                }
            }
            catch (JsonException exception)
            {
                // Only JSON syntax errors are rewrapped, keeping the parser's message and the
                // original exception as the inner one.
                throw new ArgumentException("Schema is not valid JSON: " + exception.Message, parameter, exception);
            }

            // Example: {"type":"object"} passes. [] fails as not an object, {"type":"array"} fails
            // on the value, and {"type":["object"]} fails because type is not a string.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("type", out JsonElement type)
                || type.ValueKind != JsonValueKind.String
                || type.GetString() != "object")
            {
                throw new ArgumentException("Schema must be a JSON object with \"type\":\"object\".", parameter);
            }

            return root;
        }
    }
}
