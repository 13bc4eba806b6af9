/*
 * Maps RAL color codes to catalog items read from a JSON resource embedded in the assembly, and
 * keeps those items' localized names in step with a process-wide display language. The resource is
 * parsed on first use of GetAll, TryGetRgb or TryGetCatalogItem into a case-insensitive code
 * dictionary and a sorted list that share the same item instances. Lookups pass codes through
 * NormalizeCode first, so " RAL 9010 " and "9010" reach the same entry. Assigning a new value to
 * RalDisplayLanguage.Current raises Changed, which RalColorLookup subscribes to so that each
 * loaded item receives NotifyLanguageChanged.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Current UI-display language for RAL names. Raising <see cref="Changed"/> lets every
    /// already-created catalog item refresh its localized RAL name.
    /// </summary>
    public static class RalDisplayLanguage
    {
        private static RalNameLanguage _current;

        public static RalNameLanguage Current
        {
            get => _current;
            set
            {
                // Assigning the value already held returns here without raising Changed, so
                // repeated assignments trigger no refresh.
                if (_current == value) return;
                _current = value;
                // Handlers run synchronously inside the setter, on the thread that assigns the
                // value.
                Changed?.Invoke();
            }
        }

        public static event Action? Changed;
    }

    public static class RalColorLookup
    {
        private const string CatalogResourceName = "ral-classic-catalog.json";
        /// <summary>
        /// Lazy's default thread-safety mode runs LoadCatalog at most once even under concurrent
        /// first access, and an exception it throws is cached and rethrown on later accesses.
        /// </summary>
        private static readonly Lazy<CatalogCache> Cache = new Lazy<CatalogCache>(LoadCatalog);

        static RalColorLookup()
        {
            // The subscription is made the first time RalColorLookup is touched and is never
            // removed.
            RalDisplayLanguage.Changed += OnDisplayLanguageChanged;
        }

        public static IReadOnlyList<RalCatalogItem> GetAll()
            => Cache.Value.AllItems;

        private static void OnDisplayLanguageChanged()
        {
            // A language change before the catalog has loaded does nothing, so changing the
            // language never forces the resource to be parsed.
            if (!Cache.IsValueCreated) return;
            foreach (var item in Cache.Value.AllItems)
                item.NotifyLanguageChanged();
        }

        /// <summary>
        /// Blank or null input maps to SegmentDefinition.DefaultRalCode. Otherwise the text is
        /// trimmed and a leading "RAL" in any case is cut off. " ral 7016 " gives "7016", and "RAL"
        /// alone gives the default code.
        /// </summary>
        public static string NormalizeCode(string? ralCode)
        {
            if (ralCode is null || string.IsNullOrWhiteSpace(ralCode))
            {
                return SegmentDefinition.DefaultRalCode;
            }

            var normalized = ralCode.Trim();
            if (normalized.StartsWith("RAL", StringComparison.OrdinalIgnoreCase))
            {
                normalized = normalized.Substring(3).Trim();
            }

            return string.IsNullOrWhiteSpace(normalized) ? SegmentDefinition.DefaultRalCode : normalized;
        }

        public static bool TryGetRgb(string? ralCode, out SegmentColor color)
        {
            color = default;
            // Blank input fails here before reaching NormalizeCode, so it is never silently mapped
            // to the default code's color.
            if (string.IsNullOrWhiteSpace(ralCode))
            {
                return false;
            }

            var normalized = NormalizeCode(ralCode);
            // Keys use OrdinalIgnoreCase, so letter codes match whatever their case.
            if (Cache.Value.ByCode.TryGetValue(normalized, out var item))
            {
                color = item.Color;
                return true;
            }

            return false;
        }

        public static bool TryGetCatalogItem(string? ralCode, out RalCatalogItem? item)
        {
            item = null;
            if (string.IsNullOrWhiteSpace(ralCode))
            {
                return false;
            }

            var normalized = NormalizeCode(ralCode);
            return Cache.Value.ByCode.TryGetValue(normalized, out item);
        }

        private static CatalogCache LoadCatalog()
        {
            // GetManifestResourceStream returns null when no resource has this exact manifest
            // name, and that case is turned into an exception.
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(CatalogResourceName)
                ?? throw new InvalidOperationException($"Embedded resource '{CatalogResourceName}' was not found.");
            using var reader = new StreamReader(stream);
            var json = reader.ReadToEnd();

            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // Deserialize returns null when the JSON is the literal null. Malformed JSON throws a
            // JsonException instead.
            var entries = JsonSerializer.Deserialize<List<RalCatalogEntry>>(json, jsonOptions)
                ?? throw new InvalidOperationException($"Embedded resource '{CatalogResourceName}' is empty or invalid.");

            var byCode = BuildByCode(entries);
            // Codes that parse as integers come first in ascending numeric order, and all others
            // sort after them at int.MaxValue. "1000" comes before "9010", and "9010" comes before
            // any non-numeric code. Ties are broken by the code itself.
            var allItems = byCode.Values
                .OrderBy(item => int.TryParse(item.Code, out var numeric) ? numeric : int.MaxValue)
                .ThenBy(item => item.Code, StringComparer.OrdinalIgnoreCase)
                .ToList();

            return new CatalogCache(byCode, allItems);
        }

        internal static IReadOnlyDictionary<string, RalCatalogItem> BuildByCode(IReadOnlyList<RalCatalogEntry> entries)
        {
            // A later entry with the same code, compared case-insensitively, overwrites an earlier
            // one. Codes are stored as written, so only catalog codes already in the form
            // NormalizeCode returns can be found by lookups.
            var map = new Dictionary<string, RalCatalogItem>(entries.Count, StringComparer.OrdinalIgnoreCase);
            foreach (var entry in entries)
            {
                var item = new RalCatalogItem(
                    entry.Code,
                    entry.Name,
                    entry.NameRu,
                    new SegmentColor((byte)entry.R, (byte)entry.G, (byte)entry.B));
                map[entry.Code] = item;
            }

            return map;
        }

        /// <summary>
        /// Both views hold the same RalCatalogItem objects, so a language notification sent through
        /// AllItems also reaches items returned from ByCode.
        /// </summary>
        private sealed class CatalogCache
        {
            public CatalogCache(IReadOnlyDictionary<string, RalCatalogItem> byCode, IReadOnlyList<RalCatalogItem> allItems)
            {
                ByCode = byCode;
                AllItems = allItems;
            }

            public IReadOnlyDictionary<string, RalCatalogItem> ByCode { get; }
            public IReadOnlyList<RalCatalogItem> AllItems { get; }
        }

        public sealed class RalCatalogEntry
        {
            [JsonPropertyName("code")]
            public string Code { get; set; } = string.Empty;

            [JsonPropertyName("name")]
            public string Name { get; set; } = string.Empty;

            [JsonPropertyName("nameRu")]
            public string NameRu { get; set; } = string.Empty;

            [JsonPropertyName("r")]
            public int R { get; set; }

            [JsonPropertyName("g")]
            public int G { get; set; }

            [JsonPropertyName("b")]
            public int B { get; set; }
        }
    }
}
