/*
 * Validates and holds the metadata a tool advertises. The constructor rejects a blank name, title
 * or description, null annotations, and schema text that is not JSON or not an object whose "type"
 * is the string "object". Each rejection throws ArgumentException naming the parameter, and every
 * property is get-only, so a built definition stays valid. Schemas are kept as parsed
 * JsonElements, so they serialize as nested JSON rather than as strings. ToolAnnotations holds the
 * four hints and refuses read-only together with destructive in its bool constructor, which both
 * nullable overloads call.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol;

/// <summary>
/// A tool advertised to MCP clients through tools/list: name, title,
/// description, inputSchema, outputSchema and annotations. Schemas are given as
/// JSON text and must be objects with "type":"object".
/// </summary>
public sealed class ToolDefinition
{
    public ToolDefinition(
        string name,
        string title,
        string description,
        string inputSchemaJson,
        ToolAnnotations annotations,
        string? outputSchema = null,
        bool developmentOnly = false)
    {
        DevelopmentOnly = developmentOnly;
        // RequireText treats null, empty and whitespace-only text alike, e.g. "  " is rejected.
        Name = RequireText(name, nameof(name));
        Title = RequireText(title, nameof(title));
        Description = RequireText(description, nameof(description));
        Annotations = annotations ?? throw new ArgumentNullException(nameof(annotations));
        InputSchema = ParseObjectSchema(inputSchemaJson, nameof(inputSchemaJson));
        // A null output schema stays null instead of being parsed.
        OutputSchema = outputSchema is null
            ? null
            : ParseObjectSchema(outputSchema, nameof(outputSchema));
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

    /// <summary>
    /// Marks a tool meant for development only. It never reaches the wire.
    /// </summary>
    [JsonIgnore]
    public bool DevelopmentOnly { get; }

    private static string RequireText(string value, string parameter)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value;
        }
        throw new ArgumentException("Value must not be empty.", parameter);
    }

    private static JsonElement ParseObjectSchema(string json, string parameter)
    {
        JsonElement root;
        try
        {
            using var document = JsonDocument.Parse(json);
            // Clone detaches the element from the document that the using disposes at the end of
            // this block; without it the stored schema would become unusable.
            root = document.RootElement.Clone();
        }
        catch (JsonException ex)
        {
            throw new ArgumentException("Schema is not valid JSON: " + ex.Message, parameter, ex);
        }
        // {"type":"object"} passes; [] fails as not an object, {"type":["object"]} fails as the
        // type is not a string, and {} fails as the type is missing.
        if (root.ValueKind != JsonValueKind.Object
            || !root.TryGetProperty("type", out var type)
            || type.ValueKind != JsonValueKind.String
            || type.GetString() != "object")
        {
            throw new ArgumentException(
                "Schema must be a JSON object with \"type\":\"object\".",
                parameter);
        }
        return root;
    }
}

public sealed class ToolAnnotations
{
    public ToolAnnotations(bool readOnlyHint, bool destructiveHint, bool idempotentHint = false, bool openWorldHint = false)
    {
        // Only this pair is rejected; other combinations pass, e.g. destructive together with
        // idempotent.
        if (readOnlyHint && destructiveHint)
        {
            throw new ArgumentException(
                "A tool cannot be both read-only and destructive.",
                nameof(destructiveHint));
        }
        ReadOnlyHint = readOnlyHint;
        DestructiveHint = destructiveHint;
        IdempotentHint = idempotentHint;
        OpenWorldHint = openWorldHint;
    }

    /// <summary>
    /// The same hints named as the properties. The nullable types only keep this overload apart from
    /// the one above; an unset hint is false.
    /// </summary>
    public ToolAnnotations(bool? ReadOnlyHint, bool? DestructiveHint, bool? IdempotentHint = null, bool? OpenWorldHint = null)
        : this(ReadOnlyHint ?? false, DestructiveHint ?? false, IdempotentHint ?? false, OpenWorldHint ?? false)
    {
    }

    /// <summary>The short names of the same hints.</summary>
    public ToolAnnotations(bool? readOnly, bool? destructive, bool? openWorld)
        : this(readOnly ?? false, destructive ?? false, false, openWorld ?? false)
    {
    }

    [JsonPropertyName("readOnlyHint")]
    public bool ReadOnlyHint { get; }

    [JsonPropertyName("destructiveHint")]
    public bool DestructiveHint { get; }

    [JsonPropertyName("idempotentHint")]
    public bool IdempotentHint { get; }

    [JsonPropertyName("openWorldHint")]
    public bool OpenWorldHint { get; }
}
