/*
 * Describes the stored JSON shape of the MCP settings, with a nested object per plugin. Every
 * value is nullable, so a property missing from the JSON stays null rather than taking a default,
 * and toast mode and history scope are kept as text rather than enum values.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Connect
{
    /// <summary>JSON envelope.</summary>
    internal sealed class McpSettingsDto
    {
        [JsonPropertyName("toastMode")] public string ToastMode { get; set; }
        [JsonPropertyName("toastDurationSeconds")] public int? ToastDurationSeconds { get; set; }
        [JsonPropertyName("historyEnabled")] public bool? HistoryEnabled { get; set; }
        [JsonPropertyName("historyScope")] public string HistoryScope { get; set; }
        [JsonPropertyName("historyRetentionDays")] public int? HistoryRetentionDays { get; set; }
        [JsonPropertyName("plugins")] public Dictionary<string, PluginMcpSettingsDto> Plugins { get; set; }
    }

    internal sealed class PluginMcpSettingsDto
    {
        [JsonPropertyName("enabled")] public bool? Enabled { get; set; }
    }
}
