/*
 * Holds the MCP preferences as an immutable record: toast mode and duration, history switch, scope
 * and retention, and a per-plugin enable map. WithPluginEnabled returns changed copies, and
 * Normalize clamps numbers into range, resets undefined enum values and cleans plugin keys. Equals
 * and GetHashCode are written by hand so that two instances with the same plugin entries compare
 * equal whatever the dictionary instances or key order. Keys written here are trimmed, lower-cased
 * and held in case-insensitive dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Mcp.Connect
{
    /// <summary>Revit-wide MCP preferences.</summary>
    internal sealed record McpSettings
    {
        /// <summary>
        /// Bounds applied by Normalize; the defaults lie inside them.
        /// </summary>
        public const int MinToastDurationSeconds = 2;
        public const int MaxToastDurationSeconds = 15;
        public const int DefaultToastDurationSeconds = 4;

        public const int MinHistoryRetentionDays = 1;
        public const int MaxHistoryRetentionDays = 30;
        public const int DefaultHistoryRetentionDays = 7;

        /// <summary>
        /// Shared empty map with a case-insensitive comparer, reused wherever there are no plugin
        /// entries.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, PluginMcpSettings> EmptyPlugins =
            new Dictionary<string, PluginMcpSettings>(StringComparer.OrdinalIgnoreCase);

        public static McpSettings Default { get; } = new McpSettings();

        public McpToastMode ToastMode { get; init; } = McpToastMode.All;

        public int ToastDurationSeconds { get; init; } = DefaultToastDurationSeconds;

        public bool HistoryEnabled { get; init; } = true;

        public McpHistoryScope HistoryScope { get; init; } = McpHistoryScope.CurrentRevit;

        public int HistoryRetentionDays { get; init; } = DefaultHistoryRetentionDays;

        /// <summary>Plugin ID to preference. Missing IDs are enabled so new add-ins appear by default.</summary>
        public IReadOnlyDictionary<string, PluginMcpSettings> Plugins { get; init; } = EmptyPlugins;

        /// <summary>
        /// A blank ID or one with no entry counts as enabled; the trimmed ID is looked up with
        /// whatever comparer the Plugins dictionary has.
        /// </summary>
        public bool IsPluginEnabled(string pluginId)
        {
            return string.IsNullOrWhiteSpace(pluginId)
                || !Plugins.TryGetValue(pluginId.Trim(), out var settings)
                || settings.Enabled;
        }

        /// <summary>
        /// Returns a normalised preference value for one plugin. Empty IDs are ignored because
        /// there is no safe persistence key for the caller.
        /// </summary>
        public McpSettings WithPluginEnabled(string pluginId, bool enabled)
        {
            if (string.IsNullOrWhiteSpace(pluginId))
                return this;

            // If an entry differing only in case already exists, its value is replaced and its
            // stored key keeps its old spelling.
            var key = pluginId.Trim().ToLowerInvariant();
            var plugins = new Dictionary<string, PluginMcpSettings>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in Plugins)
                plugins[item.Key] = item.Value;

            plugins[key] = new PluginMcpSettings { Enabled = enabled };
            // The with-expression copies every other property; this instance is left unchanged.
            return this with { Plugins = plugins };
        }

        /// <summary>Clamps numeric values and resets invalid choices to their defaults.</summary>
        public McpSettings Normalize()
        {
            // For example a toast duration of 30 becomes 15 and 0 becomes 2; a retention of 45
            // becomes 30; a cast enum value that is not defined falls back to the default.
            return new McpSettings
            {
                ToastMode = Enum.IsDefined(typeof(McpToastMode), ToastMode) ? ToastMode : McpToastMode.All,
                ToastDurationSeconds = Clamp(
                    ToastDurationSeconds, MinToastDurationSeconds, MaxToastDurationSeconds),
                HistoryEnabled = HistoryEnabled,
                HistoryScope = Enum.IsDefined(typeof(McpHistoryScope), HistoryScope)
                    ? HistoryScope
                    : McpHistoryScope.CurrentRevit,
                HistoryRetentionDays = Clamp(
                    HistoryRetentionDays, MinHistoryRetentionDays, MaxHistoryRetentionDays),
                Plugins = NormalizePlugins(Plugins)
            };
        }

        /// <summary>
        /// The count check catches extra keys in other; each key is then looked up through other's
        /// comparer and values are compared by record equality.
        /// </summary>
        public bool Equals(McpSettings other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other is null)
                return false;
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
                if (!other.Plugins.TryGetValue(item.Key, out var otherItem)
                    || !Equals(item.Value, otherItem))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            var hash = 17;
            hash = unchecked(hash * 31 + ToastMode.GetHashCode());
            hash = unchecked(hash * 31 + ToastDurationSeconds);
            hash = unchecked(hash * 31 + HistoryEnabled.GetHashCode());
            hash = unchecked(hash * 31 + HistoryScope.GetHashCode());
            hash = unchecked(hash * 31 + HistoryRetentionDays);

            // Entries are hashed in key order, so insertion order does not change the hash;
            // unchecked lets the arithmetic wrap on overflow.
            var orderedPlugins = Plugins.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase);
            foreach (var item in orderedPlugins)
            {
                hash = unchecked(hash * 31 + StringComparer.OrdinalIgnoreCase.GetHashCode(item.Key));
                hash = unchecked(hash * 31 + item.Value.GetHashCode());
            }

            return hash;
        }

        private static IReadOnlyDictionary<string, PluginMcpSettings> NormalizePlugins(
            IReadOnlyDictionary<string, PluginMcpSettings> source)
        {
            if (source is null || source.Count == 0)
                return EmptyPlugins;

            var result = new Dictionary<string, PluginMcpSettings>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in source)
            {
                // Keys such as "Foo" and " foo " collapse to one entry, and the value met later in
                // enumeration wins.
                if (string.IsNullOrWhiteSpace(item.Key))
                    continue;
                // Missing values normalise to enabled.
                result[item.Key.Trim().ToLowerInvariant()] = item.Value ?? PluginMcpSettings.Default;
            }

            return result;
        }

        private static int Clamp(int value, int min, int max)
        {
            // For example Clamp(20, 2, 15) is 15 and Clamp(1, 2, 15) is 2.
            return value < min ? min : value > max ? max : value;
        }
    }
}
