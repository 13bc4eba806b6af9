using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// One opened document, as far as workspace switching is concerned.
/// </summary>
internal sealed class DocumentInfo
{
    public DocumentInfo(string title, bool isActive, bool isFamily)
    {
        Title = title;
        IsActive = isActive;
        IsFamily = isFamily;
    }

    [JsonPropertyName("title")]
    public string Title { get; }

    [JsonPropertyName("isActive")]
    public bool IsActive { get; }

    [JsonPropertyName("isFamily")]
    public bool IsFamily { get; }
}
