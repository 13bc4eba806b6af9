/*
 * Turns the JSON arguments of the two dialog tools into typed requests and refuses wrong shapes
 * with a DialogArgumentException whose message is written for the AI client. Object turns a
 * missing or null argument set into null and refuses anything but an object. Present treats a JSON
 * null property as absent, and ProcessId reads the optional revitProcessId for both requests.
 * ParseClick needs a dialog and a button, and its dryRun stays true unless false is sent.
 */
using System.Text.Json;

namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>What lormetra_dialogs was asked for.</summary>
internal sealed record DialogsRequest(long? RevitProcessId);

/// <summary>What lormetra_dialog_click was asked to press: a dialog by title or handle, and a button by exact name.</summary>
internal sealed record DialogClickRequest(string? Title, long? Handle, string Button, string? AutomationId, bool DryRun, long? RevitProcessId);

/// <summary>Why the arguments of a dialog tool were refused, as words for the AI client.</summary>
internal sealed class DialogArgumentException(string message) : Exception(message);

/// <summary>Reads the arguments of lormetra_dialogs and lormetra_dialog_click.</summary>
internal static class DialogArguments
{
    /// <summary>
    /// The limit is checked against the button text before trimming, so 199 letters with two
    /// surrounding spaces (201 characters) is refused.
    /// </summary>
    public const int MaxButtonLength = 200;

    /// <summary>
    /// With no arguments, or JSON null, this gives a request with a null process id; a non-object
    /// still throws.
    /// </summary>
    public static DialogsRequest ParseList(JsonElement? arguments) => new(ProcessId(Object(arguments)));

    public static DialogClickRequest ParseClick(JsonElement? arguments)
    {
        // Unlike the list, a click with no arguments is refused, because dialog and button have no
        // defaults.
        var raw = Object(arguments)
                  ?? throw new DialogArgumentException("Arguments 'dialog' and 'button' are needed: take them from lormetra_dialogs.");

        string? title = null;
        long? handle = null;
        if (!Present(raw, "dialog", out var dialog))
            throw new DialogArgumentException("Argument 'dialog' is needed: the title or handle of the dialog, as lormetra_dialogs lists it.");
        // Exactly one of handle and title is set. A number counts only if it fits a long, so 1.5
        // fails TryGetInt64, is not a string, and is refused. A title is kept trimmed, and one of
        // only spaces is refused.
        if (dialog.ValueKind == JsonValueKind.Number && dialog.TryGetInt64(out var number)) handle = number;
        else if (dialog.ValueKind == JsonValueKind.String && dialog.GetString()!.Trim() is { Length: > 0 } text) title = text;
        else throw new DialogArgumentException("Argument 'dialog' must be the title of a dialog or its handle number.");

        // The button must be a string with at least one non-space character; it is returned
        // untrimmed, since ButtonMatcher trims both sides when it compares.
        if (!Present(raw, "button", out var button) || button.ValueKind != JsonValueKind.String || button.GetString()!.Trim().Length == 0)
            throw new DialogArgumentException("Argument 'button' is needed: the exact name of the button, as lormetra_dialogs lists it.");
        if (button.GetString()!.Length > MaxButtonLength)
            throw new DialogArgumentException($"Argument 'button' must be at most {MaxButtonLength} characters.");

        string? automationId = null;
        // An empty string is kept as "", not null, so ButtonMatcher then needs an empty automation
        // id.
        if (Present(raw, "automationId", out var id))
            automationId = id.ValueKind == JsonValueKind.String ? id.GetString() : throw new DialogArgumentException("Argument 'automationId' must be text.");

        // Without dryRun nothing is pressed: only an explicit false presses.
        var dryRun = true;
        // Only JSON booleans are accepted: the string "false" is refused, not read as false.
        if (Present(raw, "dryRun", out var dry))
            dryRun = dry.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => throw new DialogArgumentException("Argument 'dryRun' must be true or false."),
            };
        // A bad revitProcessId is reported only after every other argument has passed.
        return new DialogClickRequest(title, handle, button.GetString()!, automationId, dryRun, ProcessId(raw));
    }

    private static JsonElement? Object(JsonElement? arguments)
    {
        // Undefined and Null both mean no arguments; any other non-object kind, such as an array,
        // is refused.
        if (arguments is not { ValueKind: not (JsonValueKind.Undefined or JsonValueKind.Null) } raw) return null;
        return raw.ValueKind == JsonValueKind.Object ? raw : throw new DialogArgumentException("The arguments must be a JSON object.");
    }

    private static long? ProcessId(JsonElement? arguments)
    {
        if (arguments is not { } raw || !Present(raw, "revitProcessId", out var value)) return null;
        // A fractional or out-of-range number fails TryGetInt64 and is refused like a string.
        return value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var pid)
            ? pid
            : throw new DialogArgumentException("revitProcessId must be an integer process id from lormetra_list_revit_instances.");
    }

    private static bool Present(JsonElement arguments, string name, out JsonElement value) =>
        arguments.TryGetProperty(name, out value) && value.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null);
}
