using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// Turns whatever an activity summary contains into one safe display line: control characters become
/// spaces, runs of whitespace collapse, absolute Windows paths shrink to the bare file name, and the
/// result is cut to <see cref="DefaultMaxLength"/> characters.
/// </summary>
internal static class ActivityText
{
    /// <summary>Maximum length of a summary or a tool line; the ellipsis is not counted.</summary>
    public const int DefaultMaxLength = 160;

    /// <summary>Absolute path with a drive letter and backslashes, e.g. C:\Projects\model.rvt. Forward slashes in the same line stay as they are.</summary>
    private static readonly Regex DrivePath = new(@"[A-Za-z]:\\[^\s""'<>|*?]+", RegexOptions.CultureInvariant);

    /// <summary>UNC share path, e.g. \\server\share\file.rvt.</summary>
    private static readonly Regex UncPath = new(@"\\\\[^\s""'<>|*?\\]+\\[^\s""'<>|*?]+", RegexOptions.CultureInvariant);

    /// <summary>Returns null when nothing but whitespace and control characters remain.</summary>
    public static string? Sanitize(string? text, int maxLength = DefaultMaxLength)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        // UNC paths are shrunk first, because the drive pattern alone would not cover them.
        var shrunk = UncPath.Replace(text, ReplacePath);
        shrunk = DrivePath.Replace(shrunk, ReplacePath);

        var builder = new StringBuilder(shrunk.Length);
        var separatorPending = false;
        for (var i = 0; i < shrunk.Length; i++)
        {
            var c = shrunk[i];
            if (char.IsWhiteSpace(c) || char.IsControl(c))
            {
                // Whitespace before the first kept character sets no separator, so leading
                // whitespace disappears and trailing whitespace is never appended.
                separatorPending = builder.Length > 0;
                continue;
            }
            if (separatorPending) { builder.Append(' '); separatorPending = false; }
            builder.Append(c);
        }
        if (builder.Length == 0) return null;
        if (builder.Length <= maxLength) return builder.ToString();

        var cut = maxLength;
        // Stepping back one char can leave the result one shorter than maxLength, e.g. 159
        // characters plus the ellipsis.
        if (cut > 0 && char.IsHighSurrogate(builder[cut - 1])) cut--; // never split a surrogate pair
        return builder.ToString(0, cut) + "...";
    }

    /// <summary>Round-trippable local timestamp with milliseconds and offset.</summary>
    public static string FormatTimestamp(DateTimeOffset time) =>
        time.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);

    /// <summary>Keeps the last component and, when there is one, its extension.</summary>
    private static string ReplacePath(Match match)
    {
        // Trailing separators are trimmed so that C:\Projects\ keeps Projects as its last
        // component.
        var path = match.Value.TrimEnd('\\', '/');
        var separator = path.LastIndexOf('\\');
        if (separator >= 0 && separator + 1 < path.Length)
        {
            var fileName = path[(separator + 1)..];
            // A dot at position 0 does not count, so names like .git and folders without an
            // extension become <path>.
            if (fileName.IndexOf('.') > 0) return fileName;
        }
        return "<path>";
    }
}
