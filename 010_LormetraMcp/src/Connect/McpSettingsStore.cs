using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// Reads and writes <see cref="McpSettings"/> as <c>settings.json</c> in the state directory
/// (<c>%LOCALAPPDATA%\Lormetra\Mcp</c> unless <c>LORMETRA_MCP_STATE_DIR</c> points elsewhere).
/// A missing or unreadable file gives the defaults; <see cref="Load"/> never throws.
/// </summary>
internal sealed class McpSettingsStore
{
    public const string FileName = "settings.json";

    /// <summary>
    /// The file is written without a byte order mark.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(false);
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    public McpSettingsStore(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }

    public static McpSettingsStore Default() =>
        new(Path.Combine(Path.GetDirectoryName(AgentModeFile.DefaultPath(Environment.GetEnvironmentVariable))!, FileName));

    /// <summary>The tool result text for a call to an add-in the user turned off.</summary>
    public static string PluginDisabledRefusal(string pluginName) =>
        $"{pluginName} is turned off for AI agents in Lormetra Settings. Ask the user to turn it on in the Agent Mode settings (Settings & History), then try again.";

    public McpSettings Load()
    {
        McpSettingsDto? dto;
        try
        {
            if (!File.Exists(FilePath))
            {
                return McpSettings.Default;
            }
            // A file holding only null deserializes to null and gives the defaults below.
            dto = JsonSerializer.Deserialize<McpSettingsDto>(File.ReadAllText(FilePath, Encoding.UTF8));
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
        {
            return McpSettings.Default;
        }
        if (dto == null)
        {
            return McpSettings.Default;
        }

        // Keys are compared ignoring case, so names that differ only in case share one entry and
        // the last one read wins.
        var plugins = new Dictionary<string, PluginMcpSettings>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in dto.Plugins ?? new Dictionary<string, PluginMcpSettingsDto>())
        {
            // A plugin entry with no Enabled value, or a null entry, counts as enabled.
            plugins[item.Key] = new PluginMcpSettings { Enabled = item.Value?.Enabled ?? true };
        }

        var defaults = McpSettings.Default;
        // Unknown text falls back to the default; Normalize clamps the numbers.
        return new McpSettings
        {
            ToastMode = Enum.TryParse(dto.ToastMode, true, out McpToastMode mode) ? mode : defaults.ToastMode,
            ToastDurationSeconds = dto.ToastDurationSeconds ?? defaults.ToastDurationSeconds,
            HistoryEnabled = dto.HistoryEnabled ?? defaults.HistoryEnabled,
            HistoryScope = Enum.TryParse(dto.HistoryScope, true, out McpHistoryScope scope) ? scope : defaults.HistoryScope,
            HistoryRetentionDays = dto.HistoryRetentionDays ?? defaults.HistoryRetentionDays,
            Plugins = plugins,
        }.Normalize();
    }

    /// <summary>Writes the settings through a temporary file, like <see cref="AgentModeFile.Write"/>.</summary>
    public void Save(McpSettings settings)
    {
        // Normalized before writing, so the file holds clamped values.
        settings = settings.Normalize();
        var plugins = new Dictionary<string, PluginMcpSettingsDto>();
        foreach (var item in settings.Plugins)
        {
            plugins[item.Key] = new PluginMcpSettingsDto { Enabled = item.Value.Enabled };
        }

        var dto = new McpSettingsDto
        {
            ToastMode = settings.ToastMode switch { McpToastMode.ErrorsOnly => "errorsOnly", McpToastMode.Off => "off", _ => "all" },
            ToastDurationSeconds = settings.ToastDurationSeconds,
            HistoryEnabled = settings.HistoryEnabled,
            HistoryScope = settings.HistoryScope == McpHistoryScope.All ? "all" : "currentRevit",
            HistoryRetentionDays = settings.HistoryRetentionDays,
            Plugins = plugins,
        };

        // Creates the state directory on the first save.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        // The full text is written to the .tmp file first and then moved over the old file. A
        // reader therefore sees either the old file or the complete new one.
        string tempPath = FilePath + ".tmp";
        File.WriteAllText(tempPath, JsonSerializer.Serialize(dto, Json), Utf8NoBom);
        File.Move(tempPath, FilePath, true);
    }
}
