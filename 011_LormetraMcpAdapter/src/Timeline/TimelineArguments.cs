namespace Lormetra.Mcp.Adapter.Timeline;

using System.Text.Json;

/// <summary>
/// Reads the arguments object of the lormetra_timeline call. Nothing here touches the clock or
/// the file system, so every check runs in a plain test without a server.
/// </summary>
internal static class TimelineArguments {
    /// <summary>Longest name of a timeline and of a mark.</summary>
    public const int MaxName = 120;

    /// <summary>Longest note of a timeline and of a mark.</summary>
    public const int MaxNote = 500;

    private const string ActionHelp =
        "Argument 'action' must be 'start', 'mark', 'stop' or 'status'.";

    /// <summary>Reads the arguments of one call.</summary>
    /// <exception cref="TimelineArgumentException">When an argument is missing or wrong.</exception>
    public static TimelineRequest Parse(JsonElement? arguments) {
        // A missing or null arguments object gets the action help, because 'action' is the one
        // argument always needed.
        if (arguments is not { ValueKind: not JsonValueKind.Undefined and not JsonValueKind.Null } raw) {
            throw new TimelineArgumentException(ActionHelp);
        }
        if (raw.ValueKind != JsonValueKind.Object) {
            throw new TimelineArgumentException("The arguments must be a JSON object.");
        }

        var action = ParseAction(raw);
        var name = ParseText(raw, "name", MaxName);
        var note = ParseText(raw, "note", MaxNote);
        if (action == TimelineAction.Mark && name == null) {
            throw new TimelineArgumentException("Argument 'name' is needed for the action 'mark': the name of the scene or step.");
        }
        return new TimelineRequest(action, name, note);
    }

    private static TimelineAction ParseAction(JsonElement arguments) {
        if (!Present(arguments, "action", out var source) || source.ValueKind != JsonValueKind.String) {
            throw new TimelineArgumentException(ActionHelp);
        }
        // Action names are trimmed and case-insensitive, so " Stop " is read as stop.
        return (source.GetString()!.Trim().ToLowerInvariant()) switch {
            "start" => TimelineAction.Start,
            "mark" => TimelineAction.Mark,
            "stop" => TimelineAction.Stop,
            "status" => TimelineAction.Status,
            _ => throw new TimelineArgumentException(ActionHelp)
        };
    }

    private static string? ParseText(JsonElement arguments, string name, int maxLength) {
        if (!Present(arguments, name, out var source)) return null;
        // A null value counts as absent, but any other non-string value such as a number is
        // rejected.
        if (source.ValueKind != JsonValueKind.String) throw new TimelineArgumentException($"Argument '{name}' must be text.");
        var value = source.GetString()!.Trim();
        // The length check runs after trimming, so surrounding spaces never count toward the
        // limit.
        if (value.Length > maxLength) throw new TimelineArgumentException($"Argument '{name}' must be at most {maxLength} characters.");
        // Blank text is treated as absent; Start then falls back to "Recording", and Mark fails as
        // if no name had been given.
        return value.Length == 0 ? null : value;
    }

    private static bool Present(JsonElement arguments, string name, out JsonElement value) {
        var found = arguments.TryGetProperty(name, out value);
        return found && value.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null);
    }
}
