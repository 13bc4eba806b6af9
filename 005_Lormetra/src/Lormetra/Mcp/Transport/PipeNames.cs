using System.Globalization;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Transport
{
    /// <summary>
    /// Names the per-session Windows named pipe. The name is the session's address: anything
    /// that can open it can drive an MCP session, so <see cref="PipeSecurityFactory"/> is what
    /// confines that to the current user.
    /// </summary>
    internal static class PipeNames
    {
        public const string Prefix = "lormetra-mcp-";

        /// <summary>
        /// For example, plugin id "abc" and process 1234 give "lormetra-mcp-abc-1234".
        /// </summary>
        public static string For(string pluginId, int processId)
        {
            return Prefix + pluginId + "-" + processId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits a pipe name back into its plugin id and Revit process id.
        /// </summary>
        public static bool TryParse(string name, out string pluginId, out int processId)
        {
            pluginId = "";
            processId = 0;
            // Only lowercase letters and digits are accepted for the plugin id, so a name built by
            // For from an id with other characters does not parse back.
            Match match = Regex.Match(name ?? "", "^lormetra-mcp-([a-z0-9]+)-([0-9]{1,10})$",
                RegexOptions.CultureInvariant);
            // Up to 10 digits can still overflow int; TryParse rejects those, and
            // NumberStyles.None refuses signs and whitespace.
            if (!match.Success
                || !int.TryParse(match.Groups[2].Value, NumberStyles.None,
                    CultureInfo.InvariantCulture, out processId))
            {
                return false;
            }

            pluginId = match.Groups[1].Value;
            return true;
        }
    }
}
