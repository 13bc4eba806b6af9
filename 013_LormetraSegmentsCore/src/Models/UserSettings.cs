/*
 * Holds per-user preferences: language, hub window placement and last section, per-grid column
 * layouts, suppressed shared length-edit keys and an update-check flag. The UserSettings With*
 * methods never change the receiver. Each returns a new instance that copies every other property
 * and replaces one group, so callers must keep the returned object. SharedLengthEditSuppressionKey
 * builds and splits the "document|guid" strings stored in the suppression list. UserSettingsJson
 * rewrites JSON whose "language" is a number into the string form before deserializing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lormetra.Segments.Core.Models;

public sealed class HubColumnLayout
{
	/// <summary>
	/// Three per-grid lists default to empty arrays rather than null. No relation between their
	/// lengths is enforced here.
	/// </summary>
	public IReadOnlyList<double> Widths
	{
		get;
		set;
	} = Array.Empty<double>();

	public IReadOnlyList<int> WidthUnitTypes
	{
		get;
		set;
	} = Array.Empty<int>();

	public IReadOnlyList<int> DisplayIndices
	{
		get;
		set;
	} = Array.Empty<int>();
}

public static class SharedLengthEditSuppressionKey
{
	/// <summary>
	/// The D format gives the 36-character hyphenated GUID, for example "docA|" followed by that
	/// GUID.
	/// </summary>
	public static string Format(string documentKey, Guid definitionId) => $"{documentKey}|{definitionId:D}";

	public static bool TryParse(string value, out string documentKey, out Guid definitionId)
	{
		documentKey = string.Empty;
		definitionId = default;
		if (string.IsNullOrWhiteSpace(value))
		{
			return false;
		}

		// The last '|' is used because the GUID part contains none. A document key that itself
		// contains '|' therefore still splits correctly.
		var separator = value.LastIndexOf('|');
		// Rejects a missing separator (-1), an empty document part (0) and a trailing separator
		// with nothing after it.
		if (separator <= 0 || separator >= value.Length - 1)
		{
			return false;
		}

		documentKey = value.Substring(0, separator);
		// documentKey stays assigned even when the GUID fails to parse and false is returned.
		return Guid.TryParse(value.Substring(separator + 1), out definitionId) && !string.IsNullOrWhiteSpace(documentKey);
	}
}

public sealed class UserSettings
{
	public string Language { get; set; }

	public string HubLastSection { get; set; }

	public double? HubLeft { get; set; }

	public double? HubTop { get; set; }

	public double? HubWidth { get; set; }

	public double? HubHeight { get; set; }

	public IReadOnlyDictionary<string, HubColumnLayout> HubColumnLayouts { get; set; }

	public IReadOnlyList<string> SuppressedSharedLengthEditKeys { get; set; }

	/// <summary>
	/// The initializer keeps checks on for new instances, and for JSON that omits this property
	/// when deserialized by System.Text.Json.
	/// </summary>
	public bool UpdateChecksEnabled { get; set; } = true;

	public UserSettings WithLanguage(string language) => new()
	{
		Language = language,
		HubLastSection = HubLastSection,
		HubLeft = HubLeft,
		HubTop = HubTop,
		HubWidth = HubWidth,
		HubHeight = HubHeight,
		HubColumnLayouts = HubColumnLayouts,
		SuppressedSharedLengthEditKeys = SuppressedSharedLengthEditKeys,
		UpdateChecksEnabled = UpdateChecksEnabled
	};

	public UserSettings WithHubWindow(string section, double left, double top, double width, double height) => new()
	{
		Language = Language,
		HubLastSection = section,
		HubLeft = left,
		HubTop = top,
		HubWidth = width,
		HubHeight = height,
		HubColumnLayouts = HubColumnLayouts,
		SuppressedSharedLengthEditKeys = SuppressedSharedLengthEditKeys,
		UpdateChecksEnabled = UpdateChecksEnabled
	};

	public UserSettings WithSuppressedSharedLengthEditKeys(IReadOnlyList<string> keys) => new()
	{
		Language = Language,
		HubLastSection = HubLastSection,
		HubLeft = HubLeft,
		HubTop = HubTop,
		HubWidth = HubWidth,
		HubHeight = HubHeight,
		HubColumnLayouts = HubColumnLayouts,
		SuppressedSharedLengthEditKeys = keys,
		UpdateChecksEnabled = UpdateChecksEnabled
	};

	public UserSettings WithUpdateChecksEnabled(bool enabled) => new()
	{
		Language = Language,
		HubLastSection = HubLastSection,
		HubLeft = HubLeft,
		HubTop = HubTop,
		HubWidth = HubWidth,
		HubHeight = HubHeight,
		HubColumnLayouts = HubColumnLayouts,
		SuppressedSharedLengthEditKeys = SuppressedSharedLengthEditKeys,
		UpdateChecksEnabled = enabled
	};

	public UserSettings WithHubColumnLayout(string gridKey, HubColumnLayout layout)
	{
		// The map is copied into a fresh dictionary so the receiver's layouts are left untouched.
		// Indexer assignment replaces an existing entry for gridKey instead of throwing.
		var layouts = new Dictionary<string, HubColumnLayout>();
		if (HubColumnLayouts is not null)
		{
			foreach (var pair in HubColumnLayouts)
			{
				layouts[pair.Key] = pair.Value;
			}
		}
		layouts[gridKey] = layout;
		return new()
		{
			Language = Language,
			HubLastSection = HubLastSection,
			HubLeft = HubLeft,
			HubTop = HubTop,
			HubWidth = HubWidth,
			HubHeight = HubHeight,
			HubColumnLayouts = layouts,
			SuppressedSharedLengthEditKeys = SuppressedSharedLengthEditKeys,
			UpdateChecksEnabled = UpdateChecksEnabled
		};
	}
}

public static class UserSettingsJson
{
	public static string MigrateLegacyLanguage(string json)
	{
		// Invalid JSON makes Parse throw. The document is disposed at the end of the method.
		using var document = JsonDocument.Parse(json);
		var root = document.RootElement;
		// Input without a numeric "language" is returned unchanged, string form included.
		if (!root.TryGetProperty("language", out var languageValue) || languageValue.ValueKind != JsonValueKind.Number)
		{
			return json;
		}

		using var stream = new MemoryStream();
		// The inner using disposes, and so flushes, the writer before the stream bytes are read.
		using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
		{
			writer.WriteStartObject();
			foreach (var property in root.EnumerateObject())
			{
				if (property.NameEquals("language"))
				{
					// 1 maps to Russian and any other integer to English. GetInt32 throws for a
					// non-integer or out-of-range number.
					writer.WriteString(
						property.Name,
						property.Value.GetInt32() == 1
							? "Russian"
							: "English");
				}
				else
				{
					// Every other property is copied verbatim, keeping the original order.
					property.WriteTo(writer);
				}
			}
			writer.WriteEndObject();
		}

		return System.Text.Encoding.UTF8.GetString(stream.ToArray());
	}
}
