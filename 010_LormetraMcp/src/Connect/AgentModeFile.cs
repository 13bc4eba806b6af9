using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// The agent mode flag published by the Revit add-in and checked by the Connect tool.
/// The default path lies in the state directory, which <c>LORMETRA_MCP_STATE_DIR</c> can override.
///
/// Absence of the file means off, and so does a file that cannot be read or parsed:
/// <see cref="IsEnabled"/> never throws.
/// </summary>
internal sealed class AgentModeFile
{
    public const string FileName = "agent-mode.json";

    /// <summary>The single sentence the tool returns once Agent Mode is off.</summary>
    public const string RefusalText = "Agent Mode is off in Revit. Ask the user to turn on Agent Mode with the Agent Mode button on the Revit ribbon (Lormetra tab), then try again.";

    private static readonly UTF8Encoding Utf8NoBom = new(false);

    // the last value read, kept as long as the file's write time and length stay the same;
    // Write replaces the file through a rename, so a new write changes them
    private readonly object _lock = new();
    /// <summary>
    /// long.MinValue cannot match a real write time and length, so the first IsEnabled call always
    /// reads the file.
    /// </summary>
    private long _cachedTicks = long.MinValue;
    private long _cachedLength = long.MinValue;
    private bool _cachedValue;

    public AgentModeFile(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }

    public static AgentModeFile Default() => new(DefaultPath(Environment.GetEnvironmentVariable));

    public static string DefaultPath(Func<string, string?> getVariable)
    {
        string? overrideDir = getVariable("LORMETRA_MCP_STATE_DIR");
        string dir = string.IsNullOrEmpty(overrideDir)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lormetra", "Mcp")
            : overrideDir!;
        return Path.Combine(dir, FileName);
    }

    /// <summary>False for an absent file or one that cannot be read or parsed.</summary>
    public bool IsEnabled()
    {
        lock (_lock)
        {
            try
            {
                FileInfo info = new(FilePath);
                if (!info.Exists)
                {
                    return false;
                }
                long ticks = info.LastWriteTimeUtc.Ticks;
                long length = info.Length;
                // A change that keeps both the write time and the length the same is not seen and
                // returns the old value.
                if (ticks == _cachedTicks && length == _cachedLength)
                {
                    return _cachedValue;
                }
                _cachedValue = Read();
                _cachedTicks = ticks;
                _cachedLength = length;
                return _cachedValue;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }
    }

    /// <summary>Writes the flag and the time of the change through a temporary file.</summary>
    public void Write(bool enabled, DateTimeOffset now)
    {
        string? directory = Path.GetDirectoryName(FilePath);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        string json = "{\n  \"enabled\": " + (enabled ? "true" : "false")
            + ",\n  \"changedAt\": \"" + now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture) + "\"\n}\n";
        string tempPath = FilePath + ".tmp";
        try
        {
            // The JSON goes to a temporary file first, so a reader never sees a half-written flag
            // file.
            File.WriteAllText(tempPath, json, Utf8NoBom);
            if (File.Exists(FilePath))
            {
                // File.Replace needs an existing target, so the first write uses File.Move
                // instead.
                File.Replace(tempPath, FilePath, null);
            }
            else
            {
                File.Move(tempPath, FilePath);
            }
        }
        finally
        {
            // Whatever the outcome, a leftover temporary file is removed, so a failed write leaves
            // no stray .tmp file.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    private bool Read()
    {
        try
        {
            using FileStream stream = new(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using JsonDocument document = JsonDocument.Parse(stream);
            // Only a JSON object whose "enabled" is the literal true counts as on; "true" as a
            // string or 1 reads as off.
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("enabled", out JsonElement enabled)
                && enabled.ValueKind == JsonValueKind.True;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
