/*
 * Keeps the closed set of tools a host exposes: shared library tools under the "lormetra_" prefix
 * and host tools under the plugin id plus an underscore. Add first rejects host names that use the
 * library prefix; then both Add and AddLibraryTool go through Register. Register checks the name,
 * drops development-only tools unless they are allowed, and rejects duplicates. TryGet and List
 * read the same list under the same lock.
 */
using System.Text.RegularExpressions;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Registry der Tools: geschlossen, keine Reflection bei der Ausführung.
/// </summary>
internal sealed class McpToolRegistry
{
    public const int MaxNameLength = 64;

    /// <summary>Prefix der SHARED Tools, die die Library immer für jeden Host mitregistriert.</summary>
    public const string LibraryPrefix = "lormetra_";

    private readonly string _pluginPrefix;
    private readonly bool _allowDevelopmentTools;
    /// <summary>
    /// Needs a lowercase letter first and at least one "_segment": "demo_zoom_to" matches, but
    /// "demo_" and "Demo_zoom" do not.
    /// </summary>
    private readonly Regex _namePattern = new("^[a-z][a-z0-9]*(_[a-z0-9]+)+$", RegexOptions.CultureInvariant);
    private readonly List<IMcpTool> _tools = new();
    private readonly object _lock = new();

    /// <summary>Das Präfix der Host-Tools ist die pluginId mit angehängtem Unterstrich.</summary>
    public McpToolRegistry(string pluginId, bool allowDevelopmentTools = false)
    {
        // For pluginId "demo", host tools must be named "demo_<action>".
        _pluginPrefix = pluginId + "_";
        _allowDevelopmentTools = allowDevelopmentTools;
    }

    /// <summary>Registriert ein Host-spezifisches Tool unter dem Präfix der pluginId des Hosts.</summary>
    public bool Add(IMcpTool tool)
    {
        if (tool is null)
        {
            throw new ArgumentNullException(nameof(tool));
        }

        string name = tool.Definition.Name;
        if (name.StartsWith(LibraryPrefix, StringComparison.Ordinal))
        {
            throw new ArgumentException(
                $"Tool name '{name}': prefix '{LibraryPrefix}' is reserved for shared tools of the library.",
                nameof(tool));
        }

        return Register(tool, _pluginPrefix);
    }

    /// <summary>Registriert ein mitgeliefertes SHARED Tool der Library unter dem Library-Präfix.</summary>
    public bool AddLibraryTool(IMcpTool tool)
    {
        if (tool is null)
        {
            throw new ArgumentNullException(nameof(tool));
        }

        return Register(tool, LibraryPrefix);
    }

    private bool Register(IMcpTool tool, string prefix)
    {
        string name = tool.Definition.Name;
        // The name is checked before the development-only test, so a badly named tool throws even
        // when it would be skipped.
        if (name.Length > MaxNameLength || !_namePattern.IsMatch(name) || !name.StartsWith(prefix, StringComparison.Ordinal))
        {
            throw new ArgumentException(
                $"Tool name '{name}' must be '{prefix}<action>' in snake_case, at most {MaxNameLength} characters.",
                nameof(tool));
        }

        // Returns false instead of throwing, so a host can register development tools
        // unconditionally and have them dropped silently.
        if (tool.Definition.DevelopmentOnly && !_allowDevelopmentTools)
        {
            return false;
        }

        lock (_lock)
        {
            // The duplicate check and the add share one lock, so two concurrent registrations of
            // the same name cannot both succeed.
            if (_tools.Any(t => t.Definition.Name == name))
            {
                throw new ArgumentException($"Tool '{name}' is already registered.", nameof(tool));
            }

            _tools.Add(tool);
            return true;
        }
    }

    public bool TryGet(string name, out IMcpTool? tool)
    {
        lock (_lock)
        {
            tool = _tools.FirstOrDefault(t => t.Definition.Name == name);
            return tool is not null;
        }
    }

    public IReadOnlyList<ToolDefinition> List()
    {
        lock (_lock)
        {
            // Copies the definitions to an array, so callers can enumerate them after the lock is
            // released.
            return _tools.Select(t => t.Definition).ToArray();
        }
    }
}
