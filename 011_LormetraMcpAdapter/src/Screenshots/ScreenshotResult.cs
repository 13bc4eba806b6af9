/*
 * Turns a finished screenshot call into the JSON tool result: one text block for the AI client and
 * a structuredContent object with the process id and a description of each window. Build writes
 * the text line from the saved items and the limits and describes each item. NoDialogs gives the
 * same shape with an empty window list. Both go through Result, which serializes the node tree and
 * parses it again so callers get a JsonElement.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>
/// Builds the MCP result for a screenshot. The picture files are deliberately NOT returned as image content.
/// Instead the result names the PNG files, and the AI client opens them with its own file-reading tool.
/// </summary>
internal static class ScreenshotResult
{
    public static JsonElement Build(int processId, IReadOnlyList<ScreenshotItem> items, SnapshotLimits limits) =>
        Result(FormatText(processId, items, limits), processId, new JsonArray([.. items.Select(Describe)]));

    public static JsonElement NoDialogs(int processId) => Result(
        "No dialog is open in Revit " + processId.ToString(CultureInfo.InvariantCulture) + ".",
        processId,
        new JsonArray());

    private static JsonElement Result(string text, int processId, JsonArray windows)
    {
        using var document = JsonDocument.Parse(new JsonObject
        {
            ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = text }),
            ["structuredContent"] = new JsonObject { ["processId"] = processId, ["windows"] = windows },
            ["isError"] = false,
        }.ToJsonString());
        // The using disposes the document when the method returns, so the root element is cloned
        // to stay valid after that.
        return document.RootElement.Clone();
    }

    private static string FormatText(int processId, IReadOnlyList<ScreenshotItem> items, SnapshotLimits limits)
    {
        var text = new StringBuilder()
            .Append("Screenshot of Revit ").Append(processId.ToString(CultureInfo.InvariantCulture)).Append(": ");
        for (var index = 0; index < items.Count; index++)
        {
            var item = items[index];
            // The first item gets no separator and each later one is preceded by "; ", so two
            // items read "dialog 'A' (...): path; window 'B' (...): path".
            text.Append(index == 0 ? string.Empty : "; ")
                .Append(item.Kind == WindowKind.Dialog ? "dialog" : "window").Append(" '").Append(item.Title).Append("' (")
                .Append(item.Width.ToString(CultureInfo.InvariantCulture)).Append(" x ")
                .Append(item.Height.ToString(CultureInfo.InvariantCulture)).Append(" pixels): ").Append(item.Path);
        }

        // The limits are shown in readable units: MaxAge as whole hours with the "0" format, and
        // MaxTotalBytes divided by 1024 * 1024, so 52428800 bytes reads as 50 MB.
        return text.Append(". Open the files with your image reader. The pictures show everything visible in Revit, including project names and the Windows user name, ")
            .Append("and stay on this computer; they are deleted automatically (at most ")
            .Append(limits.MaxCount.ToString(CultureInfo.InvariantCulture)).Append(" screenshots, ")
            .Append(limits.MaxAge.TotalHours.ToString("0", CultureInfo.InvariantCulture)).Append(" hours, ")
            .Append((limits.MaxTotalBytes / (1024 * 1024)).ToString(CultureInfo.InvariantCulture)).Append(" MB, and when the AI client closes).")
            .ToString();
    }

    /// <summary>
    /// The structured kind says "main" for a non-dialog item, while the text says "window" for the
    /// same item.
    /// </summary>
    private static JsonNode Describe(ScreenshotItem item) => new JsonObject
    {
        ["kind"] = item.Kind == WindowKind.Dialog ? "dialog" : "main",
        ["title"] = item.Title,
        ["widthPixels"] = item.Width,
        ["heightPixels"] = item.Height,
        ["bytes"] = item.Bytes,
        ["path"] = item.Path,
    };
}
