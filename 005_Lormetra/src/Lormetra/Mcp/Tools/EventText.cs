using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Cleans a Revit message before it is kept. It removes folders from paths, collapses
    /// whitespace, drops control characters, and cuts a long message to something that
    /// reads on one line. The rule lives in one place so every event, and a test, agree
    /// on it.
    /// </summary>
    internal static class EventText
    {
        /// <summary>
        /// The most characters a kept event keeps. Cleaning collapses whitespace runs
        /// and removes every control character before cutting anything.
        /// </summary>
        public const int MaxLength = 200;
        private const string Ellipsis = "…";

        /// <summary>
        /// A drive or UNC path that ends in a file name with an extension. The
        /// <c>name</c> group keeps the file name without its folders.
        /// </summary>
        private static readonly Regex FilePath = new Regex(
            @"(?:[A-Za-z]:\\|\\\\[^\\/:*?""<>|\r\n]+\\)(?:[^\\/:*?""<>|\r\n]+\\)*"
            + @"(?<name>[^\\/:*?""<>|\r\n]*\.[A-Za-z0-9]{1,5})",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// A drive path still left after <see cref="FilePath"/>, such as a bare folder.
        /// It is replaced as a whole.
        /// </summary>
        private static readonly Regex Folder = new Regex(
            @"[A-Za-z]:\\[^\s""<>|*?]*",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// A path that ends in a file name keeps only that name. Any other drive path
        /// becomes <c>&lt;path&gt;</c>. Whitespace runs collapse to single spaces and are
        /// trimmed at both ends, and other control characters are dropped. An empty
        /// message gives the empty string. A message over <see cref="MaxLength"/> is cut
        /// there with an ellipsis, never splitting a surrogate pair.
        /// </summary>
        public static string Clean(string? text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // FilePath runs first so a file keeps its name; Folder then replaces what is left,
            // such as "C:\Temp\" becoming "<path>".
            string withoutPaths = Folder.Replace(FilePath.Replace(text, "${name}"), "<path>");
            // The capacity is only a starting size; longer texts grow the builder before they are
            // cut.
            var builder = new StringBuilder(Math.Min(withoutPaths.Length, MaxLength + 8));
            bool pendingSpace = false;
            foreach (char ch in withoutPaths)
            {
                if (char.IsWhiteSpace(ch))
                {
                    // A space is only owed after some text, so leading whitespace vanishes;
                    // trailing whitespace never gets appended.
                    pendingSpace = builder.Length > 0;
                    continue;
                }

                // Whitespace controls like tab and newline are caught above and become spaces; the
                // remaining controls are dropped.
                if (char.IsControl(ch))
                {
                    continue;
                }

                if (pendingSpace)
                {
                    builder.Append(' ');
                    pendingSpace = false;
                }

                builder.Append(ch);
            }

            if (builder.Length <= MaxLength)
            {
                return builder.ToString();
            }

            // With MaxLength 200 and a one-character ellipsis, 199 characters are kept plus the
            // ellipsis.
            int cut = MaxLength - Ellipsis.Length;
            // If the 199th character starts a surrogate pair, it is dropped too, leaving 198 plus
            // the ellipsis.
            if (char.IsHighSurrogate(builder[cut - 1]))
            {
                cut--;
            }

            return builder.ToString(0, cut) + Ellipsis;
        }

        /// <summary>
        /// The file-name part of a path: the characters after the last separator, or
        /// the whole string when there is none. A slash counts as a separator too.
        /// </summary>
        public static string FileName(string? path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // Only the last separator counts: "a/b\c.rvt" gives "c.rvt", and a trailing separator
            // gives the empty string.
            int separator = path!.LastIndexOfAny(new[] { '\\', '/' });
            return separator < 0 ? path! : path.Substring(separator + 1);
        }
    }
}
