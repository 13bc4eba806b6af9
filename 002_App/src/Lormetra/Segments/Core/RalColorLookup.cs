/*
 * Loads an embedded JSON catalog of RAL colors once, on first use, into a case-insensitive map
 * keyed by code and a list sorted by numeric code; both hold the same item instances. Lookups
 * clean the incoming code by trimming it and removing a leading "RAL" prefix before searching the
 * map. RalDisplayLanguage holds one process-wide name language. When that language changes,
 * RalColorLookup raises PropertyChanged for Name and Display on every loaded item, so bound views
 * re-read the localized text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Repository catalog item for RAL colors.
    /// </summary>
    public sealed class RalCatalogItem : INotifyPropertyChanged
    {
        public RalCatalogItem(string code, string nameEn, string nameRu, SegmentColor color)
        {
            Code = code;
            NameEn = nameEn;
            // A blank Russian name falls back to the English one, so Name shows the English text
            // in Russian mode rather than an empty string.
            NameRu = string.IsNullOrWhiteSpace(nameRu) ? nameEn : nameRu;
            Color = color;
        }

        public string Code { get; }

        public string NameEn { get; }

        public string NameRu { get; }

        /// <summary>
        /// Localized display name (matches the active UI language).
        /// </summary>
        public string Name => RalDisplayLanguage.Current == RalNameLanguage.Russian
            ? NameRu
            : NameEn;

        /// <summary>
        /// e.g. "7024 — Graphite grey".
        /// </summary>
        public string Display => Code + " — " + Name;

        public SegmentColor Color { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The item stores no language of its own. Name and Display are computed from
        /// RalDisplayLanguage.Current on each read, so announcing both is enough for bindings to
        /// pick up the new text.
        /// </summary>
        internal void NotifyLanguageChanged()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Display));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Embedded RAL colors from the repository catalog.
    /// </summary>
    public static class RalColorLookup
    {
        private const string CatalogResourceName = "ral-classic-catalog.json";
        /// <summary>
        /// The resource is read and parsed only when a lookup first needs it. The default Lazy mode
        /// runs LoadCatalog once even under concurrent access, and an exception it throws is cached
        /// and rethrown on later accesses.
        /// </summary>
        private static readonly Lazy<CatalogCache> Cache = new Lazy<CatalogCache>(LoadCatalog);

        static RalColorLookup()
        {
            // The subscription is made when the class is first touched, and it lives for the whole
            // process.
            RalDisplayLanguage.Changed += OnDisplayLanguageChanged;
        }

        public static IReadOnlyList<RalCatalogItem> GetAll()
        {
            return Cache.Value.AllItems;
        }

        private static void OnDisplayLanguageChanged()
        {
            // If the catalog has not been loaded, there is nothing to notify. Reading Cache.Value
            // here would force a load just to raise events, and items created later read the
            // current language anyway.
            if (!Cache.IsValueCreated)
            {
                return;
            }

            foreach (RalCatalogItem item in Cache.Value.AllItems)
            {
                item.NotifyLanguageChanged();
            }
        }

        /// <summary>
        /// Blank input returns the default "7024". For example, " ral 9010 " is trimmed, its prefix
        /// is matched case-insensitively and removed, and the result is "9010". Input of just "RAL"
        /// also ends up as "7024".
        /// </summary>
        public static string NormalizeCode(string ralCode)
        {
            if (ralCode == null || string.IsNullOrWhiteSpace(ralCode))
            {
                return "7024";
            }

            string code = ralCode.Trim();
            if (code.StartsWith("RAL", StringComparison.OrdinalIgnoreCase))
            {
                code = code.Substring(3).Trim();
            }

            return string.IsNullOrWhiteSpace(code) ? "7024" : code;
        }

        public static bool TryGetRgb(string ralCode, out SegmentColor color)
        {
            color = default(SegmentColor);
            if (string.IsNullOrWhiteSpace(ralCode))
            {
                return false;
            }

            // Blank input was rejected above, but "RAL" alone normalizes to "7024" and so returns
            // that color.
            string normalized = NormalizeCode(ralCode);
            if (Cache.Value.ByCode.TryGetValue(normalized, out RalCatalogItem item))
            {
                color = item.Color;
                return true;
            }

            return false;
        }

        public static bool TryGetCatalogItem(string ralCode, out RalCatalogItem item)
        {
            item = null;
            if (string.IsNullOrWhiteSpace(ralCode))
            {
                return false;
            }

            string normalized = NormalizeCode(ralCode);
            return Cache.Value.ByCode.TryGetValue(normalized, out item);
        }

        private static CatalogCache LoadCatalog()
        {
            using (Stream stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(CatalogResourceName)
                ?? throw new InvalidOperationException(
                    $"Embedded resource '{CatalogResourceName}' was not found."))
            using (StreamReader reader = new StreamReader(stream))
            {
                string json = reader.ReadToEnd();
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                List<RalCatalogEntry> items = JsonSerializer.Deserialize<List<RalCatalogEntry>>(json, options)
                    ?? throw new InvalidOperationException(
                        $"Embedded resource '{CatalogResourceName}' is empty or invalid.");
                IReadOnlyDictionary<string, RalCatalogItem> byCode = BuildByCode(items);
                // Numeric codes sort by value, so "1000" comes before "9010". Codes that are not
                // numbers get int.MaxValue, which places them after all numeric codes, and they
                // are then ordered by text.
                List<RalCatalogItem> allItems = byCode.Values
                    .OrderBy(item => int.TryParse(item.Code, out int n) ? n : int.MaxValue)
                    .ThenBy(item => item.Code, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                return new CatalogCache(byCode, allItems);
            }
        }

        internal static IReadOnlyDictionary<string, RalCatalogItem> BuildByCode(IReadOnlyList<RalCatalogEntry> entries)
        {
            // The comparer ignores case, and the indexer assignment overwrites, so a later entry
            // with the same code, in any case, replaces an earlier one.
            var map = new Dictionary<string, RalCatalogItem>(entries.Count, StringComparer.OrdinalIgnoreCase);
            foreach (RalCatalogEntry e in entries)
            {
                // Channel values are expected to be in the range 0 to 255. The byte cast does not
                // clamp them.
                var color = new SegmentColor((byte)e.R, (byte)e.G, (byte)e.B);
                var item = new RalCatalogItem(e.Code, e.Name, e.NameRu, color);

                map[e.Code] = item;
            }

            return map;
        }

        /// <summary>
        /// Both views refer to the same item objects, so notifying AllItems also updates the items
        /// reached through ByCode.
        /// </summary>
        private sealed class CatalogCache
        {
            public CatalogCache(
                IReadOnlyDictionary<string, RalCatalogItem> byCode,
                IReadOnlyList<RalCatalogItem> allItems)
            {
                ByCode = byCode;
                AllItems = allItems;
            }

            public IReadOnlyDictionary<string, RalCatalogItem> ByCode { get; }

            public IReadOnlyList<RalCatalogItem> AllItems { get; }
        }

        /// <summary>
        /// DTO for embedded RAL catalog entries.
        /// </summary>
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

    /// <summary>
    /// Controls which name column is shown in RAL combo boxes.
    /// </summary>
    public static class RalDisplayLanguage
    {
        private static RalNameLanguage _current;

        public static event Action Changed;

        public static RalNameLanguage Current
        {
            get => _current;
            set
            {
                // Assigning the current value again raises nothing, which avoids a needless
                // refresh of every catalog item.
                if (_current == value)
                {
                    return;
                }

                _current = value;
                Changed?.Invoke();
            }
        }
    }
}
