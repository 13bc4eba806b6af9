using System.Text.Json;

namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>What lormetra_screenshot was asked for.</summary>
internal sealed record ScreenshotRequest(WindowsFilter Windows, int? MaxWidth, long? RevitProcessId);

/// <summary>One picture written: the window, its size and where the file is.</summary>
internal sealed record ScreenshotItem(WindowKind Kind, string Title, int Width, int Height, long Bytes, string Path);

/// <summary>Why the arguments of lormetra_screenshot were refused, as words for the AI client.</summary>
internal sealed class ScreenshotArgumentException(string message) : Exception(message);

/// <summary>A capture that failed for a reason the user can act on; the message is shown as it is.</summary>
internal sealed class ScreenshotException(string message, Exception? inner = null) : Exception(message, inner);

/// <summary>Reads the arguments of a lormetra_screenshot call.</summary>
internal static class ScreenshotArguments
{
    public const int MinWidth = 256;
    public const int MaxWidth = 8000;

    public static ScreenshotRequest Parse(JsonElement? arguments)
    {
        if (arguments is not { ValueKind: not (JsonValueKind.Undefined or JsonValueKind.Null) } raw)
            return new ScreenshotRequest(WindowsFilter.All, null, null);
        if (raw.ValueKind != JsonValueKind.Object) throw new ScreenshotArgumentException("The arguments must be a JSON object.");

        var windows = WindowsFilter.All;
        if (Present(raw, "windows", out var value))
        {
            windows = value.ValueKind == JsonValueKind.String ? value.GetString() switch
            {
                "all" => WindowsFilter.All,
                "main" => WindowsFilter.Main,
                "dialogs" => WindowsFilter.Dialogs,
                _ => throw new ScreenshotArgumentException("Argument 'windows' must be 'all', 'main' or 'dialogs'."),
            } : throw new ScreenshotArgumentException("Argument 'windows' must be 'all', 'main' or 'dialogs'.");
        }

        int? maxWidth = null;
        if (Present(raw, "maxWidth", out value))
        {
            maxWidth = value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var width) && width is >= MinWidth and <= MaxWidth
                ? width
                : throw new ScreenshotArgumentException($"Argument 'maxWidth' must be an integer from {MinWidth} to {MaxWidth}.");
        }

        long? processId = null;
        if (Present(raw, "revitProcessId", out value))
        {
            processId = value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var pid)
                ? pid
                : throw new ScreenshotArgumentException("revitProcessId must be an integer process id from lormetra_list_revit_instances.");
        }
        return new ScreenshotRequest(windows, maxWidth, processId);
    }

    private static bool Present(JsonElement arguments, string name, out JsonElement value) =>
        arguments.TryGetProperty(name, out value) && value.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null);
}
