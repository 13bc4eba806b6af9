/*
 * Validates the arguments of a UI read tool call and builds a UiReadRequest from them. Parse
 * requires a JSON object, then calls one helper per field. Each helper uses Present to treat a
 * missing or null property as absent and return a default. Otherwise it throws
 * UiReadArgumentException with a message for the caller, and the first bad field stops the parse.
 */
using System.Text.Json;

namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>Turns the arguments of a lormetra_ui_read call into a request, or names what was wrong
/// with them.</summary>
internal static class UiReadArguments
{
    /// <summary>The depth a read starts at: deep enough for a menu and its entries, not the whole
    /// tree.</summary>
    public const int DefaultDepth = 6;

    /// <summary>The deepest a read may be asked for.</summary>
    public const int MaxDepth = 10;

    /// <summary>The longest an element name may be when used to find a subtree.</summary>
    public const int MaxRootLength = 200;

    /// <summary>Reads the read request out of the arguments a tool call was given, where absent
    /// arguments mean nothing at all was asked for.</summary>
    public static UiReadRequest Parse(JsonElement? arguments)
    {
        // With no arguments at all, the request is the same as for an empty object: no window, no
        // root, depth 6, text only and no process.
        if (arguments is null || arguments.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return new UiReadRequest(
                Title: null, Handle: null, Root: null, Depth: DefaultDepth, Values: false, RevitProcessId: null);
        }

        var raw = arguments.Value;
        // Arrays and scalars are rejected here because TryGetProperty throws on anything that is
        // not an object.
        if (raw.ValueKind != JsonValueKind.Object)
        {
            throw new UiReadArgumentException("The arguments must be a JSON object.");
        }

        var (window, windowHandle) = ParseWindow(raw);
        return new UiReadRequest(
            window, windowHandle, ParseRoot(raw), ParseDepth(raw), ParseValues(raw), ParseProcessId(raw));
    }

    private static (string? Title, long? Handle) ParseWindow(JsonElement arguments)
    {
        if (!Present(arguments, "window", out var value))
        {
            return (null, null);
        }

        // Only whole numbers in the Int64 range count as a handle. A value such as 12.5 fails
        // TryGetInt64 and, not being a string, reaches the throw below.
        if (value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var handle))
        {
            return (null, handle);
        }

        if (value.ValueKind == JsonValueKind.String)
        {
            // Titles are trimmed, so an all-space title counts as a wrong value.
            var title = value.GetString()!.Trim();
            if (title.Length > 0)
            {
                return (title, null);
            }
        }

        throw new UiReadArgumentException(
            "Argument 'window' must be the title of a window or its handle number, as lormetra_ui_read lists them.");
    }

    private static string? ParseRoot(JsonElement arguments)
    {
        if (!Present(arguments, "root", out var value))
        {
            return null;
        }

        if (value.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(value.GetString()))
        {
            throw new UiReadArgumentException(
                "Argument 'root' must be a non-empty string: the name or automation id of an element, as a previous read showed it.");
        }

        // The cap applies after trimming, so 200 characters with surrounding spaces still pass but
        // 201 do not.
        var root = value.GetString()!.Trim();
        return root.Length <= MaxRootLength
            ? root
            : throw new UiReadArgumentException($"Argument 'root' is too long (more than {MaxRootLength} characters).");
    }

    private static int ParseDepth(JsonElement arguments)
    {
        if (!Present(arguments, "depth", out var value))
        {
            return DefaultDepth;
        }

        // Both bounds are inclusive: 1 and 10 pass, while 0 and 11 throw. A number outside the
        // Int32 range fails TryGetInt32 and gets the same message.
        return value.ValueKind == JsonValueKind.Number
            && value.TryGetInt32(out var depth)
            && depth is >= 1 and <= MaxDepth
            ? depth
            : throw new UiReadArgumentException($"Argument 'depth' must be an integer from 1 to {MaxDepth}.");
    }

    private static bool ParseValues(JsonElement arguments)
    {
        if (!Present(arguments, "include", out var value))
        {
            return false;
        }

        // Matching is exact and case-sensitive, so "Values" throws. "text" is accepted explicitly
        // even though it gives the default.
        return value.ValueKind == JsonValueKind.String
            ? value.GetString() switch
            {
                "text" => false,
                "values" => true,
                _ => throw new UiReadArgumentException("Argument 'include' must be 'text' (default) or 'values'."),
            }
            : throw new UiReadArgumentException("Argument 'include' must be 'text' (default) or 'values'.");
    }

    private static long? ParseProcessId(JsonElement arguments)
    {
        // Any Int64 is taken as given, with no range check here.
        return !Present(arguments, "revitProcessId", out var value)
            ? null
            : value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var pid)
            ? pid
            : throw new UiReadArgumentException(
                "revitProcessId must be an integer process id from lormetra_list_revit_instances.");
    }

    /// <summary>
    /// Because a JSON null counts as missing, a caller can send null to get the default instead of
    /// a type error.
    /// </summary>
    private static bool Present(JsonElement arguments, string name, out JsonElement value) =>
        arguments.TryGetProperty(name, out value)
            && value.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null);
}
