/*
 * Stores the Agent Mode on/off flag as a small JSON file in a per-user state folder. DefaultPath
 * picks the folder from LORMETRA_MCP_STATE_DIR or from local application data. Write rewrites the
 * whole file through a sibling temp file, so the flag and its change time are replaced together.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Lormetra.Mcp.Connect
{
    internal sealed class AgentModeFile
    {
        public const string FileName = "agent-mode.json";
        public const string RefusalText = "Agent Mode is off in Revit. Ask the user to turn on Agent Mode with the Agent Mode button on the Revit ribbon (Lormetra tab), then try again.";
        private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(false);
        private readonly object _lock = new object();
        private long _cachedTicks = long.MinValue;
        private long _cachedLength = long.MinValue;
        private bool _cachedValue;

        public AgentModeFile(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public static AgentModeFile Default()
        {
            return new AgentModeFile(DefaultPath(Environment.GetEnvironmentVariable));
        }

        /// <summary>
        /// The variable reader is passed in so callers can supply their own values; Default passes
        /// Environment.GetEnvironmentVariable.
        /// </summary>
        public static string DefaultPath(Func<string, string> getVariable)
        {
            // An empty variable counts as unset and falls back to
            // LocalApplicationData\Lormetra\Mcp.
            string explicitDir = getVariable("LORMETRA_MCP_STATE_DIR");
            string dir = explicitDir != null && explicitDir.Length > 0
                ? explicitDir
                : Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Lormetra",
                    "Mcp");
            return Path.Combine(dir, FileName);
        }

        public void Write(bool enabled, DateTimeOffset now)
        {
            string directory = Path.GetDirectoryName(FilePath);
            // A bare file name has no directory part, so nothing is created and the file lands in
            // the working directory.
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            string json =
                "{\n" +
                "  \"enabled\": " + (enabled ? "true" : "false") + ",\n" +
                "  \"changedAt\": \"" + now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture) + "\"\n" +
                "}\n";

            // The temp file sits beside the target, so File.Replace and File.Move stay on one
            // volume. File.Replace needs an existing target, hence the branch.
            string temp = FilePath + ".tmp";
            try
            {
                File.WriteAllText(temp, json, Utf8NoBom);
                if (File.Exists(FilePath))
                    File.Replace(temp, FilePath, null);
                else
                    File.Move(temp, FilePath);
            }
            finally
            {
                // After success the temp name no longer exists. If writing or replacing threw, the
                // leftover temp is removed and the exception still propagates.
                if (File.Exists(temp))
                    File.Delete(temp);
            }
        }
    }
}
