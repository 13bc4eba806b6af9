using System;
using System.Text.Json.Serialization;

namespace Lormetra.ModelGuard.Core.Configuration;

/// <summary>
/// Represents the per-client shared runtime state document.
/// </summary>
public sealed class ClientStateDocument
{
    /// <summary>
    /// Gets or sets the client identifier.
    /// </summary>
    [JsonPropertyName("clientId")]
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the local user name.
    /// </summary>
    [JsonPropertyName("userName")]
    public string UserName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the machine name.
    /// </summary>
    [JsonPropertyName("machineName")]
    public string MachineName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Revit version.
    /// </summary>
    [JsonPropertyName("revitVersion")]
    public string RevitVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the add-in version.
    /// </summary>
    [JsonPropertyName("pluginVersion")]
    public string PluginVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the loaded configuration identifier.
    /// </summary>
    [JsonPropertyName("configurationId")]
    public string ConfigurationId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the client is using the local cache.
    /// </summary>
    [JsonPropertyName("isUsingLocalCache")]
    public bool IsUsingLocalCache { get; set; }

    /// <summary>
    /// Gets or sets the connection state.
    /// </summary>
    [JsonPropertyName("connectionState")]
    public string ConnectionState { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the timestamp of last activity.
    /// </summary>
    [JsonPropertyName("lastActivityUtc")]
    public DateTime LastActivityUtc { get; set; } = DateTime.UtcNow;
}
