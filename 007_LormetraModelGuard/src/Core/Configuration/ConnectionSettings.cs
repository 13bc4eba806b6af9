/*
 * Holds one configuration path, read and written under the JSON name configurationPath.
 */
using System.Text.Json.Serialization;

namespace Lormetra.ModelGuard.Core.Configuration;

public sealed class ConnectionSettings
{
    [JsonPropertyName("configurationPath")]
    public string ConfigurationPath { get; set; } = string.Empty;
}
