using System.Text.Json.Serialization;

namespace AccessPolicy;

/// <summary>
/// Represents the pointer file that identifies which configuration file should be loaded for a model.
/// </summary>
public sealed class ConfigurationLocation
{
    /// <summary>
    /// Absolute path to the configuration file.
    /// </summary>
    [JsonPropertyName("configurationPath")]
    public string ConfigurationPath { get; set; } = string.Empty;
}
