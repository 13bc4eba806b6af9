/*
 * Builds the two successful replies of lormetra_ui_read: the list of one Revit's windows, or the
 * element tree of one window. Each reply pairs a plain-text summary for the model with a
 * structuredContent object carrying the same facts, and Result wraps the pair in a content,
 * structuredContent and isError object. Outline and Describe walk the same UiNode tree
 * recursively, one writing indented lines and the other nested JSON, and both leave out empty or
 * default fields. Numbers are formatted with the invariant culture, so the text does not change
 * with the machine's locale.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>
/// What the model reads back.  The outline is indented lines, one per element, the same
/// indentation as the tree itself, so the model reads the tree without counting braces,
/// which small models do badly.  `structuredContent` carries the same tree as JSON.
/// </summary>
internal static class UiReadResult
{
    public static JsonElement Windows(int processId, IReadOnlyList<UiWindowEntry> windows)
    {
        // The count picks singular or plural wording, so two windows read as "2 windows are open
        // in Revit 1234 (dialogs first): 'A' (main); 'B' (dialog)".
        var text = new StringBuilder()
            .Append(Number(windows.Count))
            .Append(windows.Count == 1 ? " window is" : " windows are")
            .Append(" open in Revit ")
            .Append(Number(processId))
            .Append(" (dialogs first): ");
        for (var i = 0; i < windows.Count; i++)
        {
            // The separator goes only between entries, so the first window gets no leading "; ".
            text.Append(i == 0 ? string.Empty : "; ")
                .Append('\'')
                .Append(windows[i].Window.Title)
                .Append("' (")
                .Append(windows[i].Kind)
                .Append(')');
        }
        text.Append(". Read one with lormetra_ui_read and its title or handle as 'window'; ")
            .Append("for the main window also pass 'root' (the name of a pane such as Properties).");

        // Each window becomes one object, in the same order as the text. The cast to JsonNode?
        // matches the element type the JsonArray constructor takes.
        var structured = new JsonArray(windows.Select(w => (JsonNode?)new JsonObject
        {
            ["handle"] = w.Window.Handle,
            ["title"] = w.Window.Title,
            ["className"] = w.Window.ClassName,
            ["kind"] = w.Kind,
            ["enabled"] = w.Window.IsEnabled,
            ["minimized"] = w.Window.IsMinimized,
        }).ToArray());
        return Result(text.ToString(), new JsonObject
        {
            ["processId"] = processId,
            ["windows"] = structured,
        });
    }

    public static JsonElement Tree(int processId, ScreenWindow window, UiWindowAccess access,
        UiTree tree, IReadOnlyList<string> warnings)
    {
        // Root is asserted non-null because the caller returns an error before this point when the
        // read found no root.
        var root = tree.Root!;
        var text = new StringBuilder()
            .Append("Window '").Append(window.Title).Append("' (").Append(access.Kind)
            .Append(") of Revit ").Append(Number(processId)).Append(": ")
            .Append(Number(tree.NodeCount))
            .Append(tree.NodeCount == 1 ? " element." : " elements.");
        // The truncation reason goes into the text so the model knows the tree is partial and how
        // to read deeper.
        if (tree.Truncated)
        {
            text.Append(" The tree is truncated (").Append(tree.TruncatedBecause)
                .Append("): pass 'root' to read a part of it deeper.");
        }
        foreach (var warning in warnings)
        {
            text.Append('\n').Append(warning);
        }
        // The line break puts the outline on its own lines, below the summary and any warnings.
        text.Append('\n');
        Outline(root, 0, text);

        var structured = new JsonObject
        {
            ["processId"] = processId,
            ["window"] = new JsonObject
            {
                ["handle"] = window.Handle,
                ["title"] = window.Title,
                ["kind"] = access.Kind,
            },
            ["root"] = Describe(root),
            ["nodes"] = tree.NodeCount,
            ["truncated"] = tree.Truncated,
            ["warnings"] = new JsonArray(warnings.Select(w => (JsonNode?)JsonValue.Create(w)).ToArray()),
        };
        // truncatedBecause is present only when truncated is true, so a reader of the JSON can
        // check for the key.
        if (tree.Truncated)
        {
            structured["truncatedBecause"] = tree.TruncatedBecause;
        }
        // TrimEnd drops the line break that Outline writes after the last element.
        return Result(text.ToString().TrimEnd('\n'), structured);
    }

    /// <summary>
    /// Only fields that differ from their defaults are written, so an enabled, onscreen button
    /// named OK with no children becomes {"kind":"button","name":"OK"}.
    /// </summary>
    private static JsonObject Describe(UiNode node)
    {
        var json = new JsonObject { ["kind"] = node.Kind };
        if (node.Name.Length > 0) json["name"] = node.Name;
        if (node.AutomationId.Length > 0) json["automationId"] = node.AutomationId;
        if (node.ClassName.Length > 0) json["className"] = node.ClassName;
        if (!node.Enabled) json["enabled"] = false;
        if (node.Offscreen) json["offscreen"] = true;
        // Checked is nullable; a known state is written whether true or false, and an unknown one
        // is left out.
        if (node.Checked is { } isChecked) json["checked"] = isChecked;
        if (node.Value != null) json["value"] = node.Value;
        if (node.Children.Count > 0)
        {
            json["children"] = new JsonArray(node.Children.Select(c => (JsonNode?)Describe(c)).ToArray());
        }
        return json;
    }

    /// <summary>
    /// Each level indents two spaces and adds one line per element, for example "    edit 'Width' =
    /// '10'" for an edit at level 2.
    /// </summary>
    private static void Outline(UiNode node, int level, StringBuilder text)
    {
        text.Append(' ', level * 2).Append(node.Kind);
        if (node.Name.Length > 0) text.Append(" '").Append(OneLine(node.Name)).Append('\'');
        if (node.AutomationId.Length > 0) text.Append(" [").Append(node.AutomationId).Append(']');
        if (node.Checked is { } isChecked) text.Append(isChecked ? " (checked)" : " (unchecked)");
        if (!node.Enabled) text.Append(" (disabled)");
        if (node.Offscreen) text.Append(" (offscreen)");
        if (node.Value != null) text.Append(" = '").Append(OneLine(node.Value)).Append('\'');
        text.Append('\n');
        foreach (var child in node.Children)
        {
            Outline(child, level + 1, text);
        }
    }

    /// <summary>
    /// Line breaks inside a name or value would start a new outline line that looks like another
    /// element, so they become spaces.
    /// </summary>
    private static string OneLine(string text) =>
        text.Replace('\n', ' ').Replace('\r', ' ');

    private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);

    // Round-trips the JSON before handing it on: a serialisation mistake is caught here
    // instead of breaking the client's reader.
    private static JsonElement Result(string text, JsonObject structured)
    {
        var result = new JsonObject
        {
            ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = text }),
            ["structuredContent"] = structured,
            ["isError"] = false,
        };
        // Clone is needed because RootElement is no longer valid once the using disposes the
        // document.
        using var document = JsonDocument.Parse(result.ToJsonString());
        return document.RootElement.Clone();
    }
}
