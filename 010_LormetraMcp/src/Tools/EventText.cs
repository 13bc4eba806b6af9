using System.Text;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Makes the texts the Revit events carry safe to put into one record.
/// </summary>
/// <remarks>
/// Messages and reasons may carry line breaks, control characters and paths; a record keeps one
/// line of text, with file names but without the folders they are in.
/// </remarks>
internal static class EventText
{
    public const int MaxLength = 200;
    private const string Ellipsis = "…";

    private static readonly Regex FilePath = new(
        // A Windows path whose last piece is a file name: the file name stays, the folder goes.
        @"(?:[A-Za-z]:\\|\\\\[^\\/:*?""<>|\r\n]+\\)" +
        @"(?:[^\\/:*?""<>|\r\n]+\\)*(?<name>[^\\/:*?""<>|\r\n]*\.[A-Za-z0-9]{1,5})",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static readonly Regex Folder = new(
        // A Windows path without a file name in it. Applied after the file paths are replaced.
        @"[A-Za-z]:\\[^\s""<>|*?]*",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <returns>
    /// The text on one line, with folders replaced, without control characters, cut at
    /// <see cref="MaxLength"/>.
    /// </returns>
    public static string Clean(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        // Paths are replaced before the text is put on one line.
        var named = Folder.Replace(FilePath.Replace(text, "${name}"), "<path>");
        var sb = new StringBuilder(Math.Min(named.Length, MaxLength + 8));
        var gap = false;
        foreach (var c in named)
        {
            if (char.IsWhiteSpace(c))
            {
                // Runs of whitespace, line breaks included, become one space, and leading or
                // trailing whitespace is dropped.
                gap |= sb.Length > 0;
                continue;
            }

            if (char.IsControl(c))
            {
                continue;
            }

            if (gap)
            {
                sb.Append(' ');
                gap = false;
            }

            sb.Append(c);
        }

        if (sb.Length <= MaxLength)
        {
            return sb.ToString();
        }

        // A record is one line, which is what the model reads: the text is kept to its
        // beginning, where an exception type, an error message or a document title stands.
        var cut = MaxLength - Ellipsis.Length;
        // Avoids splitting a surrogate pair, leaving a lone high surrogate before the ellipsis.
        if (char.IsHighSurrogate(sb[cut - 1]))
        {
            cut--;
        }

        return sb.ToString(0, cut) + Ellipsis;
    }

    /// <summary>The name of a file from its path, or the whole text when there is none.</summary>
    public static string FileName(string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        // Both separators are accepted; a path ending in a separator gives an empty name.
        var cut = path.LastIndexOfAny(new[] { '\\', '/' });
        return cut >= 0 ? path[(cut + 1)..] : path;
    }
}
