using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// The set of tools a plugin exposes. Names are checked at registration, so a malformed one fails there,
    /// never in a model's <c>tools/list</c>. Safe to use from any thread.
    /// </summary>
    internal sealed class McpToolRegistry
    {
        /// <summary>Maximum length of a registered tool name, prefix included.</summary>
        public const int MaxNameLength = 64;

        /// <summary>The prefix reserved for the library's own tools.</summary>
        public const string LibraryPrefix = "lormetra_";

        private readonly string _pluginPrefix;
        private readonly bool _allowDevelopmentTools;
        /// <summary>
        /// Snake_case with at least one underscore: "acme_get_walls" matches; "acme", "Acme_x" and
        /// "acme__x" do not.
        /// </summary>
        private readonly Regex _namePattern = new Regex("^[a-z][a-z0-9]*(_[a-z0-9]+)+$", RegexOptions.CultureInvariant);
        private readonly List<IMcpTool> _tools = new List<IMcpTool>();
        private readonly object _lock = new object();

        public McpToolRegistry(string pluginId, bool allowDevelopmentTools = false)
        {
            // With pluginId "acme" every plugin tool name must begin with "acme_".
            _pluginPrefix = pluginId + "_";
            _allowDevelopmentTools = allowDevelopmentTools;
        }

        /// <summary>
        /// Registers a plugin tool. Its name must start with the plugin's prefix, <c>&lt;pluginId&gt;_</c>.
        /// Returns false when the tool is skipped as development-only.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="tool"/> is null.</exception>
        /// <exception cref="ArgumentException">A name with the <c>lormetra_</c> prefix is passed.</exception>
        public bool Add(IMcpTool tool)
        {
            if (tool is null) throw new ArgumentNullException(nameof(tool));

            var name = tool.Definition.Name;
            // Checked before Register so a plugin cannot take the library prefix even if its own
            // id is "lormetra".
            if (name.StartsWith(LibraryPrefix, StringComparison.Ordinal))
            {
                throw new ArgumentException(
                    $"Tool name '{name}': prefix '{LibraryPrefix}' is reserved for shared tools of the library.",
                    nameof(tool));
            }

            return Register(tool, _pluginPrefix);
        }

        /// <summary>
        /// Registers a library tool with the reserved <c>lormetra_</c> prefix. Only the library calls this; plugins go
        /// through <see cref="Add"/>, which rejects that prefix.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="tool"/> is null.</exception>
        public bool AddLibraryTool(IMcpTool tool)
        {
            if (tool is null) throw new ArgumentNullException(nameof(tool));
            return Register(tool, LibraryPrefix);
        }

        private bool Register(IMcpTool tool, string prefix)
        {
            var name = tool.Definition.Name;
            // The length limit counts the prefix, so a 5-character prefix leaves 59 characters for
            // the action.
            if (name.Length > MaxNameLength || !_namePattern.IsMatch(name) || !name.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new ArgumentException(
                    $"Tool name '{name}' must be '{prefix}<action>' in snake_case, at most {MaxNameLength} characters.",
                    nameof(tool));
            }

            // A development-only tool is skipped unless development tools are allowed, so it is neither
            // listed nor served.
            if (tool.Definition.DevelopmentOnly && !_allowDevelopmentTools)
                return false;

            lock (_lock)
            {
                // The duplicate check and the add share one lock, so two threads cannot both
                // register the same name.
                if (_tools.Any(t => t.Definition.Name == name))
                    throw new ArgumentException($"Tool '{name}' is already registered.", nameof(tool));

                _tools.Add(tool);
                return true;
            }
        }

        public bool TryGet(string name, out IMcpTool tool)
        {
            lock (_lock)
            {
                tool = _tools.FirstOrDefault(t => t.Definition.Name == name);
                return tool != null;
            }
        }

        public IReadOnlyList<ToolDefinition> List()
        {
            // Returns a copy, so callers can enumerate it while other threads register tools.
            lock (_lock) return _tools.Select(t => t.Definition).ToArray();
        }
    }
}
