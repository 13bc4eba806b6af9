using System.Text.Json.Serialization;
using Lormetra.Mcp;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp;

/// <summary>Output DTO for the <c>segments_license_status</c> tool.</summary>
internal sealed class LicenseStatusDto
{
    [JsonPropertyName("isLicensed")] public bool IsLicensed { get; set; }
    /// <summary>
    /// Days left and expiry are nullable, so a status with no expiry can omit them.
    /// </summary>
    [JsonPropertyName("daysLeft")] public int? DaysLeft { get; set; }
    [JsonPropertyName("expiresAt")] public string? ExpiresAt { get; set; }
    [JsonPropertyName("status")] public string Status { get; set; } = string.Empty;
}

/// <summary>
/// Output DTO reporting the live Segments panel state: whether the panel is open, whether it is bound
/// to a document, and which editing workflow, if any, is active.
/// </summary>
internal sealed class HubStatusDto
{
    [JsonPropertyName("isOpen")] public bool IsOpen { get; set; }
    [JsonPropertyName("isBoundToDocument")] public bool IsBoundToDocument { get; set; }
    /// <summary>
    /// The two editing flags report which workflow is active; both false means no edit is in
    /// progress.
    /// </summary>
    [JsonPropertyName("isEditingType")] public bool IsEditingType { get; set; }
    [JsonPropertyName("isEditingPlate")] public bool IsEditingPlate { get; set; }
}
