/*
 * Defines the JSON shapes of a fix request and its reply, mapped to camelCase names by
 * JsonPropertyName. The request adds an element, an optional view and a fix kind to the
 * McpChangeArguments fields. The reply reports document, view, outcome and message, plus nullable
 * diagnosis snapshots taken before and after.
 */
using System.Text.Json.Serialization;
using Lormetra.Mcp.Tools;

namespace Lormetra.WhyHidden.Mcp;

internal sealed class ApplyFixArguments : McpChangeArguments
{
    /// <summary>
    /// With JsonRequired, System.Text.Json rejects a request that lacks this property instead of
    /// leaving it 0.
    /// </summary>
    [JsonRequired]
    [JsonPropertyName("elementId")]
    public long ElementId { get; set; }

    /// <summary>
    /// Null when the request does not name a view.
    /// </summary>
    [JsonPropertyName("viewId")]
    public long? ViewId { get; set; }

    [JsonRequired]
    [JsonPropertyName("fixKind")]
    public string FixKind { get; set; } = string.Empty;
}

internal sealed class ApplyFixResult
{
    [JsonPropertyName("document")]
    public string Document { get; set; } = string.Empty;

    [JsonPropertyName("elementId")]
    public long ElementId { get; set; }

    [JsonPropertyName("viewId")]
    public long ViewId { get; set; }

    [JsonPropertyName("viewName")]
    public string? ViewName { get; set; }

    [JsonPropertyName("fixKind")]
    public string FixKind { get; set; } = string.Empty;

    [JsonPropertyName("dryRun")]
    public bool DryRun { get; set; }

    [JsonPropertyName("outcome")]
    public string Outcome { get; set; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    [JsonPropertyName("affects")]
    public string Affects { get; set; } = string.Empty;

    [JsonPropertyName("before")]
    public DiagnosisItem? Before { get; set; }

    [JsonPropertyName("after")]
    public DiagnosisItem? After { get; set; }

    [JsonPropertyName("revealHiddenElements")]
    public bool RevealHiddenElements { get; set; }

    [JsonPropertyName("warning")]
    public string? Warning { get; set; }
}
