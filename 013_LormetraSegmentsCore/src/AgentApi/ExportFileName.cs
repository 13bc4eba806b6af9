/*
 * Builds JSON export paths: a default folder under the user's Documents, a check that a given
 * folder is an absolute drive-letter path, and a file name that does not collide with existing
 * ones. BuildPath validates the folder, cleans the model name through Sanitize, stamps the time to
 * the second in invariant culture, then asks the caller's exists predicate until a name is free.
 * Nothing is created on disk here, and whether a name is taken is decided only by that predicate.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Lormetra.Segments.Core.AgentApi
{
    // Default export path policy:
    //   <UserDocuments>\dynamo-segments-agent-api\exports\untitled_[<sanitized-model>_]<yyyyMMdd_HHmmss>.json
    // with _2, _3 ... on collision in the same second.
    public static class ExportFileName
    {
        public static string GetDefaultFolder()
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Path.Combine(documents, "dynamo-segments-agent-api", "exports");
        }

        // Folder must be an absolute drive-letter Windows path; UNC-style paths and values
        // holding invalid path characters are rejected.
        public static bool IsAllowedFolder(string? folder)
        {
            if (string.IsNullOrWhiteSpace(folder)) return false;
            string trimmed = folder!.Trim();
            if (trimmed.StartsWith(@"\\", StringComparison.Ordinal) || trimmed.StartsWith(@"//", StringComparison.Ordinal)) return false;
            // "C:\exports" passes, while the drive-relative "C:exports" fails because the third
            // character must be a slash.
            return trimmed.Length >= 3 && char.IsLetter(trimmed[0]) && trimmed[1] == ':' &&
                   (trimmed[2] == '\\' || trimmed[2] == '/') &&
                   trimmed.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        public static string BuildPath(string folder, string? modelName, DateTime now, Func<string, bool> exists)
        {
            if (!IsAllowedFolder(folder)) throw new ArgumentException("Export folder must be a valid absolute Windows path.", nameof(folder));
            if (exists == null) throw new ArgumentNullException(nameof(exists));

            string sanitized = Sanitize(modelName);
            string timestamp = now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            // For a model " Site A.dyn " the stem is untitled_Site A_<timestamp>; a blank model
            // name drops the middle part.
            string stem = sanitized.Length == 0 ? $"untitled_{timestamp}" : $"untitled_{sanitized}_{timestamp}";

            string candidate = Path.Combine(folder.Trim(), stem + ".json");
            // The first collision yields _2, then _3, with each candidate checked again through
            // exists.
            int counter = 2;
            while (exists(candidate))
            {
                candidate = Path.Combine(folder.Trim(), $"{stem}_{counter}.json");
                counter++;
            }

            return candidate;
        }

        private static string Sanitize(string? modelName)
        {
            if (string.IsNullOrWhiteSpace(modelName)) return string.Empty;

            string name = modelName!.Trim();
            // Only a trailing ".dyn" is removed, in any case; other extensions stay, dot included.
            if (name.EndsWith(".dyn", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 4);

            char[] invalid = Path.GetInvalidFileNameChars();
            char[] cleaned = name.Select(c => Array.IndexOf(invalid, c) < 0 ? c : '_').ToArray();
            // Trimming again removes spaces left before a stripped ".dyn", and a name of just
            // ".dyn" ends up empty.
            return new string(cleaned).Trim();
        }
    }
}
