namespace Lormetra.Mcp.Connect;

using System.Text.Json.Serialization;

/// <summary>Whether this add-in offers the MCP server to AI tools at all.</summary>
internal sealed record PluginMcpSettings
{
    /// <summary>The default: a newly seen add-in is reachable like any other.</summary>
    public static PluginMcpSettings Default { get; } = new();

    /// <summary>Whether the add-in's tools are listed and callable.</summary>
    public bool Enabled { get; init; } = true;
}

/// <summary>
/// The MCP integration's persisted settings: how the data-use notifications are shown,
/// how long they stay up, the optional local History and which add-ins are exposed.
/// </summary>
internal sealed record McpSettings
{
    /// <summary>
    /// Declared before <see cref="Default"/>: static initializers run in order, and the default
    /// settings take this map.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, PluginMcpSettings> EmptyPlugins =
        new Dictionary<string, PluginMcpSettings>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The default settings.</summary>
    public static McpSettings Default { get; } = new();

    /// <summary>Shortest auto-hide, seconds — long enough to read, never sticky by accident.</summary>
    public const int MinToastDurationSeconds = 2;

    /// <summary>Longest auto-hide, seconds.</summary>
    public const int MaxToastDurationSeconds = 15;

    /// <summary>Default auto-hide, seconds.</summary>
    public const int DefaultToastDurationSeconds = 4;

    /// <summary>Shortest reachable History retention, days.</summary>
    public const int MinHistoryRetentionDays = 1;

    /// <summary>Longest reachable History retention, days — the 30-day cap.</summary>
    public const int MaxHistoryRetentionDays = 30;

    /// <summary>Default History retention, days.</summary>
    public const int DefaultHistoryRetentionDays = 7;

    /// <summary>Whether data-use notifications appear at all.</summary>
    public McpToastMode ToastMode { get; init; } = McpToastMode.Default;

    /// <summary>How long a toast stays up before hiding itself.</summary>
    public int ToastDurationSeconds { get; init; } = DefaultToastDurationSeconds;

    /// <summary>Whether the local history is kept.</summary>
    public bool HistoryEnabled { get; init; } = true;

    /// <summary>Which client automation calls are locally remembered when History is on.</summary>
    public McpHistoryScope HistoryScope { get; init; } = McpHistoryScope.Default;

    /// <summary>Horizon past which history entries stop being shown or kept.</summary>
    public int HistoryRetentionDays { get; init; } = DefaultHistoryRetentionDays;

    /// <summary>Per-add-in exposure choices.</summary>
    public IReadOnlyDictionary<string, PluginMcpSettings> Plugins { get; init; } = EmptyPlugins;

    /// <summary>Whether an unknown add-in is treated as reachable until the user says otherwise.</summary>
    public bool IsPluginEnabled(string? pluginId)
    {
        // Missing or blank ids and ids without a stored choice count as enabled, so a new add-in
        // is reachable until the user turns it off. Lookup trims the id and ignores letter case.
        return string.IsNullOrWhiteSpace(pluginId) || !Plugins.TryGetValue(pluginId.Trim(), out var plugin) || plugin.Enabled;
    }

    /// <summary>Enables or disables one add-in's tools, replacing only that add-in's choice.</summary>
    public McpSettings WithPluginEnabled(string pluginId, bool enabled)
    {
        // A blank id leaves the settings unchanged instead of storing an empty key.
        if (string.IsNullOrWhiteSpace(pluginId))
        {
            return this;
        }

        // Keys are stored trimmed and lower-cased, the same form NormalizePlugins produces; the
        // map is case-insensitive, so "Foo" and "foo" cannot both be present.
        var key = pluginId.Trim().ToLowerInvariant();
        // A fresh map is built so this instance and its Plugins map are never modified.
        var plugins = new Dictionary<string, PluginMcpSettings>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in Plugins)
        {
            plugins[item.Key] = item.Value;
        }

        plugins[key] = new PluginMcpSettings { Enabled = enabled };
        return this with { Plugins = plugins };
    }

    /// <summary>A copy with unknown text values falling back to the defaults and numbers clamped
    /// to their ranges — a hand-edited settings file must never wedge the settings.</summary>
    public McpSettings Normalize()
    {
        // Fields are listed one by one, so a property added to the record needs a line here or it
        // falls back to its default.
        return new McpSettings
        {
            ToastMode = Enum.IsDefined(typeof(McpToastMode), ToastMode)
                ? ToastMode : McpToastMode.Default,
            ToastDurationSeconds = Clamp(ToastDurationSeconds, MinToastDurationSeconds, MaxToastDurationSeconds),
            HistoryEnabled = HistoryEnabled,
            HistoryScope = Enum.IsDefined(typeof(McpHistoryScope), HistoryScope)
                ? HistoryScope : McpHistoryScope.Default,
            HistoryRetentionDays = Clamp(HistoryRetentionDays, MinHistoryRetentionDays, MaxHistoryRetentionDays),
            Plugins = NormalizePlugins(Plugins),
        };
    }

    /// <summary>Structural equality including the plugin map (records compare collections by
    /// reference, which would make a changed map look unchanged).</summary>
    public bool Equals(McpSettings? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        // Comparing the counts first lets the loop below check only one direction: equal counts
        // with every key of this map matched means the maps hold the same keys.
        if (ToastMode != other.ToastMode
            || ToastDurationSeconds != other.ToastDurationSeconds
            || HistoryEnabled != other.HistoryEnabled
            || HistoryScope != other.HistoryScope
            || HistoryRetentionDays != other.HistoryRetentionDays
            || Plugins.Count != other.Plugins.Count)
        {
            return false;
        }

        foreach (var item in Plugins)
        {
            // The lookup uses the other map's comparer; values are compared by record value
            // equality.
            if (!other.Plugins.TryGetValue(item.Key, out var otherPlugin) || !Equals(item.Value, otherPlugin))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Hash consistent with <see cref="Equals(McpSettings?)"/> structure.</summary>
    public override int GetHashCode()
    {
        // Overflow wraps silently here; for example, 17 * 31 + x only ever grows, and wrapping
        // keeps the arithmetic from throwing.
        unchecked
        {
            var hash = 17;
            hash = hash * 31 + ToastMode.GetHashCode();
            hash = hash * 31 + ToastDurationSeconds;
            hash = hash * 31 + HistoryEnabled.GetHashCode();
            hash = hash * 31 + HistoryScope.GetHashCode();
            hash = hash * 31 + HistoryRetentionDays;
            // Keys are sorted so two equal maps give the same hash whatever order they enumerate
            // in. The key hash ignores letter case to match the case-insensitive lookup in Equals.
            foreach (var item in Plugins.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
            {
                hash = hash * 31 + StringComparer.OrdinalIgnoreCase.GetHashCode(item.Key);
                hash = hash * 31 + item.Value.GetHashCode();
            }

            return hash;
        }
    }

    /// <summary>
    /// Blank keys are dropped and null values become the default, which is enabled. Keys differing
    /// only in case or surrounding spaces collapse into one, and the last one read wins.
    /// </summary>
    private static IReadOnlyDictionary<string, PluginMcpSettings> NormalizePlugins(
        IReadOnlyDictionary<string, PluginMcpSettings>? source)
    {
        // Empty and null maps share one empty instance.
        if (source is null || source.Count == 0)
        {
            return EmptyPlugins;
        }

        var plugins = new Dictionary<string, PluginMcpSettings>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in source)
        {
            if (!string.IsNullOrWhiteSpace(item.Key))
            {
                plugins[item.Key.Trim().ToLowerInvariant()] = item.Value ?? PluginMcpSettings.Default;
            }
        }

        return plugins;
    }

    /// <summary>
    /// Example: Clamp(0, 2, 15) gives 2 and Clamp(60, 1, 30) gives 30.
    /// </summary>
    private static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
}

/// <summary>The settings as read from, or written to, the settings file.</summary>
/// <remarks>Text values are raw strings so an unknown one can be mapped to a default instead of
/// failing the whole read.</remarks>
internal sealed class McpSettingsDto
{
    /// <summary>The toast mode, as its persisted text form.</summary>
    [JsonPropertyName("toastMode")]
    public string? ToastMode { get; set; }

    /// <summary>The toast auto-hide duration, in seconds.</summary>
    [JsonPropertyName("toastDurationSeconds")]
    public int? ToastDurationSeconds { get; set; }

    /// <summary>Whether the history is kept.</summary>
    [JsonPropertyName("historyEnabled")]
    public bool? HistoryEnabled { get; set; }

    /// <summary>Which automation calls the history keeps, as its persisted text form.</summary>
    [JsonPropertyName("historyScope")]
    public string? HistoryScope { get; set; }

    /// <summary>The history retention horizon, in days.</summary>
    [JsonPropertyName("historyRetentionDays")]
    public int? HistoryRetentionDays { get; set; }

    /// <summary>Per-plug-in exposure choices, keyed by the plug-in's stable identifier.</summary>
    [JsonPropertyName("plugins")]
    public Dictionary<string, PluginMcpSettingsDto>? Plugins { get; set; }
}

/// <summary>Stored exposure choice of one add-in.</summary>
internal sealed class PluginMcpSettingsDto
{
    /// <summary>Whether the add-in's tools are reachable.</summary>
    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }
}
