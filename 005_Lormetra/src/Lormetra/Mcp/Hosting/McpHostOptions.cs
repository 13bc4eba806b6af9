using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Hosting
{
    /// <summary>
    /// What a plugin and the Revit host tell the MCP server. Convention:
    /// identity (<see cref="PluginId"/>, name, version) comes from the plugin;
    /// the Revit fields are filled in by the host and defaulted to nulls here.
    /// </summary>
    public sealed class McpHostOptions
    {
        /// <param name="pluginId">Short <c>[a-z0-9]+</c> id; forms part of the pipe name.</param>
        public McpHostOptions(string pluginId, string pluginName, string pluginVersion)
        {
            // "lormetra" is reserved and cannot be used as a plugin id.
            if (pluginId == null || !Regex.IsMatch(pluginId, "^[a-z0-9]+$") || pluginId == "lormetra")
                throw new ArgumentException("Plugin id must contain only lowercase Latin letters and digits; 'lormetra' is reserved.", "pluginId");
            if (string.IsNullOrWhiteSpace(pluginName))
                throw new ArgumentException("Plugin name must not be empty.", "pluginName");
            if (string.IsNullOrWhiteSpace(pluginVersion))
                throw new ArgumentException("Plugin version must not be empty.", "pluginVersion");
            PluginId = pluginId;
            PluginName = pluginName;
            PluginVersion = pluginVersion;
            // The process id also goes into the pipe name, so plugins in separate Revit processes
            // never share a pipe.
            using (var process = Process.GetCurrentProcess()) ProcessId = process.Id;
        }

        public string PluginId { get; }
        public string PluginName { get; }
        public string PluginVersion { get; }
        /// <summary>
        /// These are left null here and filled in by the host after construction, so they have
        /// setters.
        /// </summary>
        public string RevitVersion { get; set; }
        public string RevitBuild { get; set; }
        public string RevitLanguage { get; set; }
        /// <summary>Receives the server's own log events; null for no sink.</summary>
        public IMcpLog Log { get; set; }

        /// <summary>
        /// Register development tools. Never for end users.
        /// </summary>
        public bool AllowDevelopmentTools { get; set; }

        /// <summary>
        /// Register the temporary-view tool. On by default.
        /// </summary>
        public bool AllowViewTempTool { get; set; } = true;

        /// <summary>Id of the current process; forms part of the pipe name.</summary>
        internal int ProcessId { get; set; }
        /// <summary>Host's log folder; default when null.</summary>
        internal string LogDirectory { get; set; }
        /// <summary>
        /// The host's agent-mode gate. Null keeps agent mode permanently on.
        /// </summary>
        internal Func<bool> IsAgentModeOn { get; set; }
        /// <summary>
        /// The plugin's user switch. Null keeps the plugin permanently on.
        /// </summary>
        internal Func<bool> IsPluginEnabled { get; set; }
    }
}
