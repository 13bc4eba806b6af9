using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Lormetra.Updater
{
    /// <summary>
    /// Per-plugin persistence for update-check schedule/skip state, kept as a
    /// small JSON file named after the plugin so plugins share nothing.
    /// </summary>
    /// <remarks>
    /// The default directory puts state under the user's local application data
    /// folder, never under the add-in's own install directory: installers
    /// replace/delete that directory at will.
    /// Writes are temp-file + replace so a crash mid-write never leaves a
    /// half-written state file behind; reads skip files larger than
    /// <see cref="MaxStateBytes"/> and fall back to fresh empty state when a
    /// file cannot be read or parsed.
    /// </remarks>
    public sealed class UpdateStateStore
    {
        /// <summary>
        /// This is 64 KiB. A larger file is treated as absent and not read.
        /// </summary>
        private const int MaxStateBytes = 65536;

        /// <summary>Creates a store. <paramref name="directory"/> <c>null</c> or
        /// whitespace uses the per-user default location; a non-null value
        /// overrides it — used by tests and kept available for consumers that
        /// want a different location.</summary>
        public UpdateStateStore(string? directory = null)
        {
            // A supplied directory is used as given, whether relative or not.
            DirectoryPath = string.IsNullOrWhiteSpace(directory) ? DefaultDirectory() : directory!;
        }

        /// <summary>Absolute path of the directory containing each plugin's state
        /// file.</summary>
        public string DirectoryPath { get; }

        /// <summary>Absolute path of the state file for
        /// <paramref name="pluginName"/>: <c>&lt;DirectoryPath&gt;/&lt;safe-name&gt;.state.json</c>.</summary>
        /// <param name="pluginName">Plugin name; see <see cref="SafeFileName"/> for
        /// how it is sanitised for the path.</param>
        public string GetFilePath(string pluginName)
        {
            // Names differing only in disallowed characters map to the same file: "a b" and "a_b"
            // share "a_b.state.json".
            return Path.Combine(DirectoryPath, SafeFileName(pluginName) + ".state.json");
        }

        /// <summary>
        /// Load persisted state for <paramref name="pluginName"/>, or fresh empty
        /// state when nothing is stored yet. A missing, oversized, unreadable or
        /// unparseable file all come back as <c>new UpdateState()</c>.
        /// </summary>
        public UpdateState Load(string pluginName)
        {
            try
            {
                string path = GetFilePath(pluginName);
                var info = new FileInfo(path);
                // A missing file is an expected first-run case and returns fresh state without
                // throwing.
                if (!info.Exists || info.Length > MaxStateBytes)
                    return new UpdateState();

                string text = File.ReadAllText(path, Encoding.UTF8);
                // A file that holds the JSON literal null deserializes to null, and it is also
                // replaced with fresh state.
                return JsonSerializer.Deserialize<UpdateState>(text) ?? new UpdateState();
            }
            catch (Exception ex) when (IsStorageProblem(ex))
            {
                return new UpdateState();
            }
        }

        /// <summary>
        /// Persist <paramref name="state"/> for <paramref name="pluginName"/>.
        /// Returns <c>false</c> on an I/O or serialization failure so a read-only
        /// or otherwise unwritable host never fails the caller's operation.
        /// </summary>
        public bool Save(string pluginName, UpdateState state)
        {
            string? tempPath = null;
            try
            {
                // CreateDirectory does nothing when the folder already exists, so it is safe to
                // call on every save.
                Directory.CreateDirectory(DirectoryPath);

                string path = GetFilePath(pluginName);
                // The temp file sits in the same directory as the target, so Replace and Move stay
                // on one volume.
                tempPath = Path.Combine(DirectoryPath, Guid.NewGuid().ToString("N") + ".tmp");

                // Indent the file so a tiny per-user JSON file stays readable to
                // anyone inspecting their AppData folder.
                string json = JsonSerializer.Serialize(
                    state,
                    new JsonSerializerOptions { WriteIndented = true });
                // UTF-8 is written without a BOM. Load reads it back with Encoding.UTF8.
                File.WriteAllText(tempPath, json, new UTF8Encoding(false));

                // File.Replace needs the destination to already exist, hence the
                // explicit split.
                if (File.Exists(path))
                    File.Replace(tempPath, path, null);
                else
                    File.Move(tempPath, path);

                // A true result means the final file is in place. A failure at any earlier step
                // returns false and leaves any previous state file as it was.
                return true;
            }
            catch (Exception ex) when (IsStorageProblem(ex))
            {
                // This removes the temp file if it was created. A failed delete is swallowed so
                // the caller still gets false.
                DeleteLeftover(tempPath);
                return false;
            }
        }

        // This store is optional state, so an unwritable or unreadable per-user
        // folder, a bad path, or a JSON fault lands here as a plain bool rather
        // than an exception.
        private static bool IsStorageProblem(Exception ex)
        {
            // Anything outside this list escapes Load and Save. In the checker, RunSafeAsync
            // catches it.
            return ex is System.IO.IOException
                || ex is System.UnauthorizedAccessException
                || ex is System.Text.Json.JsonException
                || ex is System.NotSupportedException
                || ex is System.ArgumentException
                || ex is System.Security.SecurityException;
        }

        private static bool DeleteLeftover(string? path)
        {
            if (path is null) return false;
            try { File.Delete(path); return true; }
            catch (Exception ex)
            {
                // Only the storage-related exceptions are absorbed. Any other one propagates from
                // the cleanup.
                if (!IsStorageProblem(ex)) throw;
                return false;
            }
        }

        private static string SafeFileName(string pluginName)
        {
            var sb = new StringBuilder(pluginName.Length);
            foreach (char c in pluginName)
            {
                bool keep = (c >= '0' && c <= '9')
                    || (c >= 'a' && c <= 'z')
                    || (c >= 'A' && c <= 'Z')
                    || c == '.' || c == '_' || c == '-';
                // Disallowed characters are replaced, not dropped, so the name keeps its length,
                // e.g. "my add-in" becomes "my_add-in".
                sb.Append(keep ? c : '_');
            }

            // An empty plugin name still yields the file name "_".
            return sb.Length > 0 ? sb.ToString() : "_";
        }

        private static string DefaultDirectory()
        {
            string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // When no local application data folder resolves, state goes to the temp directory and
            // may not last.
            if (string.IsNullOrEmpty(baseDir))
                baseDir = Path.GetTempPath();

            return Path.Combine(baseDir, "Lormetra", "Updater");
        }
    }
}
