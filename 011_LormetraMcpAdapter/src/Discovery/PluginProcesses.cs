namespace Lormetra.Mcp.Adapter.Discovery;

/// <summary>
/// The process names whose pipes are trusted: Revit always, plus the names listed, comma-separated,
/// in the variable.
/// </summary>
internal sealed class PluginProcesses
{
    public const string Variable = "LORMETRA_MCP_PLUGIN_PROCESSES";

    private const string Revit = "Revit";

    private readonly System.Func<string, System.Collections.Generic.IReadOnlyList<int>> _idsByName;

    private PluginProcesses(
        System.Collections.Generic.IReadOnlyList<string> names,
        System.Func<string, System.Collections.Generic.IReadOnlyList<int>> idsByName)
    {
        Names = names;
        _idsByName = idsByName;
    }

    /// <summary>The names, in the order they were read — Revit first.</summary>
    public System.Collections.Generic.IReadOnlyList<string> Names { get; }

    /// <summary>
    /// Parses the variable. Duplicate names are dropped without regard to letter case.
    /// </summary>
    public static PluginProcesses FromEnvironment(
        System.Func<string, string?> getVariable,
        System.Func<string, System.Collections.Generic.IReadOnlyList<int>>? idsByName = null)
    {
        // When the variable is unset, or holds only commas and spaces, the list is just Revit.
        var extra = getVariable(Variable)?.Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
                    ?? System.Array.Empty<string>();
        // Revit is placed first, so if the variable names it again in some other letter case, the
        // entry from the variable is the one dropped. For example, "revit, Foo,,Foo" gives Revit,
        // Foo.
        var names = new[] { Revit }.Concat(extra).Distinct(System.StringComparer.OrdinalIgnoreCase).ToArray();
        // The process table is the default source. Passing a different lookup replaces it.
        return new PluginProcesses(names, idsByName ?? SystemIds);
    }

    /// <summary>The ids of the running processes under all of these names.</summary>
    public System.Collections.Generic.IReadOnlySet<int> Running() =>
        Names.SelectMany(_idsByName).ToHashSet();

    private static System.Collections.Generic.IReadOnlyList<int> SystemIds(string processName)
    {
        var processes = System.Diagnostics.Process.GetProcessesByName(processName);
        try
        {
            // The ids are copied into an array before the finally block disposes each Process.
            return processes.Select(p => p.Id).ToArray();
        }
        finally
        {
            foreach (var process in processes)
                process.Dispose();
        }
    }
}

/// <summary>
/// Which processes are actually Revit — through the process table, and nothing else.
/// </summary>
internal sealed class SystemRevitProcesses : IRevitProcesses
{
    public System.Collections.Generic.IReadOnlyList<int> Running()
    {
        var processes = System.Diagnostics.Process.GetProcessesByName("Revit");
        try
        {
            // The ids are sorted, so callers see the same order on every call.
            return processes.Select(p => p.Id).OrderBy(id => id).ToArray();
        }
        finally
        {
            foreach (var process in processes)
                process.Dispose();
        }
    }
}

/// <summary>Reports no Revit processes at all.</summary>
internal sealed class NoRevitProcesses : IRevitProcesses
{
    public System.Collections.Generic.IReadOnlyList<int> Running() => System.Array.Empty<int>();
}
