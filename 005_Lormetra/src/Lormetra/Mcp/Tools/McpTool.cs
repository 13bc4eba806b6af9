using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>What a running tool is handed; concrete contexts derive from it.</summary>
    public abstract class McpToolContext
    {
        /// <summary>
        /// Only derived contexts can be created; a tool's Execute receives one of those and casts
        /// or reads it as it needs.
        /// </summary>
        protected McpToolContext() { }
    }

    /// <summary>The document a tool works on. Omit it for the active document.</summary>
    public class McpDocumentArguments
    {
        /// <summary>
        /// A JSON schema fragment without surrounding braces, so a tool can splice it into its own
        /// properties object next to other properties.
        /// </summary>
        public const string SchemaProperty =
            "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}";

        [JsonPropertyName("document")]
        public string Document { get; set; }
    }

    /// <summary>
    /// A tool that changes the model. It defaults to a dry run: every result is rolled back, so it can be tried
    /// before anything is applied. Apply with <c>dryRun: false</c> once the change is agreed.
    /// </summary>
    public class McpChangeArguments : McpDocumentArguments
    {
        public const string DryRunSchemaProperty =
            "\"dryRun\":{\"type\":\"boolean\",\"default\":true,\"description\":\"true (default): the change runs and is rolled back, the model stays as it was, and the result reports what would change. false: apply the change; set dryRun=false only after the user has seen the dry-run report.\"}";

        public const string DescriptionHint =
            "Changes the model. Call without dryRun first: the change runs and is rolled back, and you get a report of what would change. Show the report to the user, then call again with dryRun=false to apply.";

        /// <summary>
        /// Defaults to true, so a call that omits dryRun is rolled back; only an explicit false
        /// applies the change.
        /// </summary>
        [JsonPropertyName("dryRun")]
        public bool DryRun { get; set; } = true;
    }

    /// <summary>
    /// The common case of <see cref="IMcpTool"/>: definition and arguments are declared once. Arguments arrive
    /// as <typeparamref name="TArguments"/>: they are deserialized into it, then <see cref="Validate"/> is called.
    /// </summary>
    public abstract class McpTool<TArguments> : IMcpTool where TArguments : class
    {
        /// <summary>
        /// One options instance per tool, reused for every call of PrepareArguments.
        /// </summary>
        private readonly JsonSerializerOptions _json = Protocol.McpJson.CreateOptions();

        protected McpTool(ToolDefinition definition)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }

        public ToolDefinition Definition { get; }

        object IMcpTool.PrepareArguments(JsonElement arguments)
        {
            TArguments typed;
            try
            {
                // A JSON null deserializes to null rather than throwing, which is why the null
                // check follows.
                typed = JsonSerializer.Deserialize<TArguments>(arguments, _json);
            }
            catch (JsonException ex)
            {
                // A malformed argument becomes an invalid-params error for the caller rather than
                // an unhandled exception.
                throw new McpInvalidParamsException($"Invalid arguments: {ex.Message}");
            }

            if (typed is null) throw new McpInvalidParamsException("Invalid arguments: a JSON object is required.");
            // Validate only ever sees a non-null, fully deserialized object.
            Validate(typed);
            return typed;
        }

        /// <summary>
        /// The cast holds because the object passed here is the one PrepareArguments returned for
        /// this tool.
        /// </summary>
        ToolCallResult IMcpTool.Execute(object arguments, McpToolContext context)
            => Execute((TArguments)arguments, context);

        /// <summary>
        /// Tightens what the schema cannot express and throws <see cref="McpInvalidParamsException"/> on errors.
        /// </summary>
        protected virtual void Validate(TArguments arguments) { }

        /// <summary>Does the tool's work with the validated arguments.</summary>
        protected abstract ToolCallResult Execute(TArguments arguments, McpToolContext context);
    }
}
