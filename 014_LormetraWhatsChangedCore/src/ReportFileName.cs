using System.Globalization;

namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Builds the default file name for the report:
/// "WhatsChanged - &lt;model&gt; - &lt;yyyy-MM-dd HHmm&gt;.xlsx|.pdf" - the time in
/// minutes, HH = 00-23. The extension equals the chosen format.
/// Pure logic for testability: folder validation, name composition and collision handling.
/// </summary>
public static class ReportFileName
{
    /// <summary>Formats that can be produced as a full report.</summary>
    public static bool IsKnownFormat(string format) =>
        string.Equals(format, "xlsx", StringComparison.OrdinalIgnoreCase)
        || string.Equals(format, "pdf", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether the folder may receive the default file name: a rooted LOCAL path (drive letter
    /// + separator) - never a UNC/network path or a relative path - and free of invalid path
    /// characters.
    /// </summary>
    public static bool IsAllowedFolder(string folder)
    {
        if (string.IsNullOrWhiteSpace(folder))
        {
            return false;
        }

        // Surrounding whitespace is ignored for validation.
        string trimmed = folder.Trim();

        // UNC or UNC-equivalent forward-slash paths (e.g. "//server/share") - never local.
        if (trimmed.StartsWith(@"\\", StringComparison.Ordinal)
            || trimmed.StartsWith("//", StringComparison.Ordinal))
        {
            return false;
        }

        // Requires "X:\" or "X:/"; "C:" and "C:foo" are rejected because they resolve against the
        // current directory of the drive.
        return trimmed.Length >= 3
               && char.IsLetter(trimmed[0])
               && trimmed[1] == ':'
               && (trimmed[2] == '\\' || trimmed[2] == '/')
               && trimmed.IndexOfAny(Path.GetInvalidPathChars()) < 0;
    }

    /// <summary>
    /// Composes the default full path "&lt;folder&gt;\WhatsChanged - &lt;model&gt; - &lt;stamp&gt;.&lt;ext&gt;"
    /// (extension derived from the format, lowercased) where stamp = now formatted yyyy-MM-dd HHmm.
    /// A name without a usable model name drops the model segment ("WhatsChanged -
    /// &lt;stamp&gt;.&lt;ext&gt;"). On a name collision an appended counter " (2)", " (3)" ...
    /// keeps the path unique. Characters invalid in file names are replaced by '_'.
    /// </summary>
    public static string Build(string folder, string? modelName, string format, DateTime now, Func<string, bool> exists)
    {
        // The format is used as given, so callers should check IsKnownFormat first; "XLSX" becomes
        // ".xlsx".
        string extension = format.ToLowerInvariant();
        string model = CleanModelName(modelName);
        // The invariant culture keeps the stamp digits and separators the same on every system
        // locale, e.g. 2024-03-05 14:07 -> "2024-03-05 1407".
        string stamp = now.ToString("yyyy-MM-dd HHmm", CultureInfo.InvariantCulture);
        string baseName = model.Length == 0
            ? "WhatsChanged - " + stamp
            : "WhatsChanged - " + model + " - " + stamp;

        string path = Path.Combine(folder, baseName + "." + extension);
        // Keeps counting until exists returns false; the first collision gives " (2)". If exists
        // never returns false the loop does not end.
        for (int n = 2; exists(path); n++)
        {
            path = Path.Combine(folder, $"{baseName} ({n}).{extension}");
        }

        return path;
    }

    private static string CleanModelName(string? modelName)
    {
        if (string.IsNullOrWhiteSpace(modelName))
        {
            return string.Empty;
        }

        // The model name is frequently suffixed ".rvt".
        string name = modelName!.Trim();
        // The ".rvt" suffix is dropped before character cleaning, so "Tower.rvt" becomes "Tower".
        if (name.EndsWith(".rvt", StringComparison.OrdinalIgnoreCase))
        {
            name = name.Substring(0, name.Length - ".rvt".Length);
        }

        char[] invalid = Path.GetInvalidFileNameChars();
        var chars = name.Select(c => Array.IndexOf(invalid, c) >= 0 ? '_' : c).ToArray();
        // Trimmed again because removing the suffix can expose trailing spaces, e.g. "Tower .rvt";
        // an all-blank result drops the model segment.
        return new string(chars).Trim();
    }
}
