/*
 * Builds the dialog tools' answers as MCP tool results, each pairing a readable sentence with a
 * structured JSON object. List, Preview, Pressed and NoDialogs each compose both parts, and Result
 * wraps them into content and structuredContent with isError false. List turns each DialogEntry
 * into a description: a readable one has its controls split into buttons and other controls
 * through DialogGuard, and an unreadable one carries its read error. Preview describes a button
 * before it is pressed. Pressed describes it afterwards, with whether the call returned, whether
 * the dialog closed, and which dialogs are still open.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>
/// The tools' answers: a sentence an agent can act on, plus the names and handles it holds in a structured object.
/// </summary>
internal static class DialogResult
{
    public static JsonElement NoDialogs(int processId) =>
        Result($"No dialog is open in Revit {Number(processId)}.", new JsonObject { ["processId"] = processId, ["dialogs"] = new JsonArray() });

    /// <summary>
    /// Entries are written in the order given, separated by "; " with none before the first. For
    /// example, a readable and an unreadable dialog give 'A' (buttons: Yes, No); 'B' (not readable:
    /// &lt;reason&gt;). The count picks "dialog is" only for exactly one entry.
    /// </summary>
    public static JsonElement List(int processId, IReadOnlyList<DialogEntry> entries)
    {
        StringBuilder text = new StringBuilder()
            .Append(Number(entries.Count)).Append(entries.Count == 1 ? " dialog is" : " dialogs are")
            .Append(" open in Revit ").Append(Number(processId)).Append(" (the top one first): ");
        for (int i = 0; i < entries.Count; i++)
        {
            DialogEntry entry = entries[i];
            text.Append(i == 0 ? string.Empty : "; ").Append('\'').Append(entry.Window.Title).Append('\'');
            if (entry.Snapshot is not null)
            {
                // The sentence takes its names from DialogGuard.CanPress. The structured "buttons"
                // array uses IsListed and non-blank names instead, so the two can differ.
                string[] pressed = PressableNames(entry.Snapshot).ToArray();
                text.Append(pressed.Length == 0 ? " (no buttons)" : " (buttons: " + string.Join(", ", pressed) + ")");
            }
            else
            {
                text.Append(" (not readable: ").Append(entry.ReadError).Append(')');
            }
        }
        text.Append(". To close one, call lormetra_dialog_click with the dialog and the exact button name; it only previews until dryRun is false.");

        JsonArray dialogs = new([.. entries.Select(e => (JsonNode)Describe(e))]);
        return Result(text.ToString(), new JsonObject { ["processId"] = processId, ["dialogs"] = dialogs });
    }

    /// <summary>
    /// The dialog text goes into the sentence flattened to one line but is kept unchanged in the
    /// structured dialogText field. The caution sentence is added only when caution is true.
    /// </summary>
    public static JsonElement Preview(int processId, ScreenWindow window, DialogControl button, bool caution, string dialogText)
    {
        string text = $"Dry run: would press '{button.Name}' in the dialog '{window.Title}' of Revit {Number(processId)}. " +
            $"Nothing was pressed.{(caution ? " Caution: this button may delete, overwrite or trust something." : string.Empty)}" +
            $"{(dialogText.Length > 0 ? " The dialog says: " + OneLine(dialogText) : string.Empty)} To press it, call again with dryRun false.";
        return Result(text, new JsonObject
        {
            ["processId"] = processId,
            ["dryRun"] = true,
            ["clicked"] = false,
            ["dialog"] = Identify(window),
            ["button"] = Describe(button, caution),
            ["dialogText"] = dialogText
        });
    }

    public static JsonElement Pressed(int processId, ScreenWindow window, DialogControl button, bool caution,
        bool returned, bool dialogClosed, IReadOnlyList<RemainingDialog> now)
    {
        StringBuilder text = new StringBuilder()
            .Append("Pressed '").Append(button.Name).Append("' in the dialog '").Append(window.Title).Append("' of Revit ").Append(Number(processId)).Append(". ");
        // When returned is false, a sentence about the press not reporting back in time is added;
        // the closed-or-open sentence follows either way.
        if (!returned)
        {
            text.Append("Revit did not report back in time (the button probably opened a window or started work). ");
        }

        text.Append(dialogClosed ? "The dialog is closed. " : "The dialog is still open: the button may not react to automation (seen with the command links of some Revit dialogs) or needs more time. Look with lormetra_dialogs before pressing anything again. ");
        text.Append(now.Count == 0 ? "No dialog is open now." : "Open now: " + string.Join("; ", now.Select(d => "'" + d.Title + "'" + (d.Buttons.Count > 0 ? " (buttons: " + string.Join(", ", d.Buttons) + ")" : string.Empty))) + ".");

        // dialogsNow mirrors each RemainingDialog as handle, title and button names, so a later
        // click can aim at one by handle.
        return Result(text.ToString(), new JsonObject
        {
            ["processId"] = processId,
            ["dryRun"] = false,
            ["clicked"] = true,
            ["returned"] = returned,
            ["dialogClosed"] = dialogClosed,
            ["dialog"] = Identify(window),
            ["button"] = Describe(button, caution),
            ["dialogsNow"] = new JsonArray([.. now.Select(d => (JsonNode)new JsonObject { ["handle"] = d.Handle, ["title"] = d.Title, ["buttons"] = new JsonArray([.. d.Buttons.Select(b => (JsonNode?)JsonValue.Create(b))]) })])
        });
    }

    private static JsonObject Describe(DialogEntry entry)
    {
        ScreenWindow window = entry.Window;
        // A dialog counts as clickable only when its access allows it and its controls were read;
        // an unreadable dialog is never clickable.
        JsonObject answer = new()
        {
            ["handle"] = window.Handle,
            ["title"] = window.Title,
            ["className"] = window.ClassName,
            ["clickable"] = entry.Access.Clickable && entry.Snapshot is not null
        };

        DialogSnapshot? snapshot = entry.Snapshot;
        // An unreadable dialog returns early with only its identity and readError, so it has no
        // modal, text, buttons or controls keys.
        if (snapshot is null)
        {
            answer["readError"] = entry.ReadError;
            return answer;
        }

        answer["modal"] = snapshot.IsModal;
        answer["text"] = DialogText.Build(snapshot.Controls);
        // Buttons need a non-blank name and a listing by DialogGuard. The caution flag depends on
        // the name and on whether the window belongs to a plugin.
        answer["buttons"] = new JsonArray([.. snapshot.Controls
            .Where(c => c.Kind == ControlKind.Button && DialogGuard.IsListed(c) && c.Name.Trim().Length > 0)
            .Select(c => (JsonNode)Describe(c, DialogGuard.IsCaution(c.Name, entry.Access.IsPluginWindow)))]);
        // Text controls are not listed here; they only feed the dialog text built above.
        answer["controls"] = new JsonArray([.. snapshot.Controls
            .Where(c => c.Kind is not (ControlKind.Button or ControlKind.Text) && DialogGuard.IsListed(c))
            .Select(c => (JsonNode)DescribeOther(c))]);
        // "reason" appears only when the dialog is not clickable, and "truncated" only when it is
        // true, so their absence means the opposite.
        if (!entry.Access.Clickable)
        {
            answer["reason"] = entry.Access.Reason;
        }
        if (snapshot.Truncated)
        {
            answer["truncated"] = true;
        }

        return answer;
    }

    private static JsonObject Describe(DialogControl button, bool caution)
    {
        JsonObject answer = new()
        {
            ["name"] = button.Name.Trim(),
            ["enabled"] = button.Enabled,
            ["caution"] = caution
        };
        // automationId is added only when it is non-empty, so an empty id never appears in the
        // answer.
        if (button.AutomationId.Length > 0)
        {
            answer["automationId"] = button.AutomationId;
        }
        return answer;
    }

    private static JsonObject DescribeOther(DialogControl control)
    {
        JsonObject answer = new()
        {
            ["kind"] = KindName(control.Kind),
            ["name"] = control.Name.Trim(),
            ["enabled"] = control.Enabled
        };
        // "checked" is written only when the control reports a checked state.
        if (control.Checked is bool isChecked)
        {
            answer["checked"] = isChecked;
        }
        return answer;
    }

    private static JsonObject Identify(ScreenWindow window) => new() { ["handle"] = window.Handle, ["title"] = window.Title };

    private static IEnumerable<string> PressableNames(DialogSnapshot snapshot) =>
        snapshot.Controls.Where(DialogGuard.CanPress).Select(c => c.Name.Trim());

    /// <summary>
    /// Any kind not mapped here falls back to its enum name in lower case.
    /// </summary>
    private static string KindName(ControlKind kind) => kind switch
    {
        ControlKind.CheckBox => "checkbox",
        ControlKind.RadioButton => "radio",
        ControlKind.ComboBox => "combo",
        ControlKind.Edit => "edit",
        ControlKind.Hyperlink => "link",
        _ => kind.ToString().ToLowerInvariant()
    };

    /// <summary>
    /// Each CR and LF becomes a space, so a "\r\n" pair turns into two spaces.
    /// </summary>
    private static string OneLine(string text) => text.Replace('\n', ' ').Replace('\r', ' ');

    /// <summary>
    /// Invariant culture keeps the number's text the same whatever culture the machine uses.
    /// </summary>
    private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);

    private static JsonElement Result(string text, JsonObject structured)
    {
        var body = new JsonObject
        {
            ["content"] = new JsonArray { new JsonObject { ["type"] = "text", ["text"] = text } },
            ["structuredContent"] = structured,
            ["isError"] = false
        };
        using JsonDocument document = JsonDocument.Parse(body.ToJsonString());
        // The document is disposed when the method returns, which would invalidate its
        // RootElement, so the clone is what keeps the returned element usable.
        return document.RootElement.Clone();
    }
}
