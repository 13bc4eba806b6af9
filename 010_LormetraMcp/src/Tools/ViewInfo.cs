using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

/// <summary>The view the user is looking at, reduced to what the model may reference back.</summary>
internal sealed class ViewInfo
{
    public ViewInfo(long id, string name, string viewType)
    {
        Id = id;
        Name = name;
        ViewType = viewType;
    }

    [JsonPropertyName("id")]
    public long Id { get; }

    [JsonPropertyName("name")]
    public string Name { get; }

    [JsonPropertyName("viewType")]
    public string ViewType { get; }
}
