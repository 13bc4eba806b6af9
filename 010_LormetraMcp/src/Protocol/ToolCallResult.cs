using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol;

/// <summary>
/// What a tool hands back, serialized as the JSON-RPC result: one text
/// content block, optional structured content and an error flag.
/// </summary>
public sealed class ToolCallResult
{
    private ToolCallResult(string text, JsonElement? structuredContent, bool isError)
    {
        // Every result carries exactly one text block, so clients that ignore structuredContent
        // still get a readable reply.
        Content = new[] { new ContentBlock(text) };
        StructuredContent = structuredContent;
        IsError = isError;
    }

    [JsonPropertyName("content")]
    public IReadOnlyList<ContentBlock> Content { get; }

    /// <summary>Null for error results and for tools that return nothing.</summary>
    [JsonPropertyName("structuredContent")]
    public JsonElement? StructuredContent { get; }

    [JsonPropertyName("isError")]
    public bool IsError { get; }

    public static ToolCallResult Text(string text) => new(text, null, false);

    public static ToolCallResult Error(string text) => new(text, null, true);

    /// <summary>
    /// A text block plus the data as structuredContent, which must serialize
    /// to a JSON object. Serialized with the shared options, so nulls are
    /// omitted.
    /// </summary>
    public static ToolCallResult Structured<T>(string text, T data)
    {
        // Serialized now, not at write time, so a non-object result fails inside the tool instead
        // of producing a malformed reply.
        var element = JsonSerializer.SerializeToElement(data, McpJson.CreateOptions());
        // Arrays, strings and numbers are rejected, because clients read structuredContent as an
        // object.
        if (element.ValueKind != JsonValueKind.Object)
        {
            throw new ArgumentException(
                "Structured content must serialize to a JSON object.",
                nameof(data));
        }
        return new ToolCallResult(text, element, false);
    }
}

public sealed class ContentBlock
{
    /// <summary>
    /// A null text would serialize as "text": null, so it is refused here.
    /// </summary>
    internal ContentBlock(string text) => Text = text ?? throw new ArgumentNullException(nameof(text));

    [JsonPropertyName("type")]
    public string Type => "text";

    [JsonPropertyName("text")]
    public string Text { get; }
}
