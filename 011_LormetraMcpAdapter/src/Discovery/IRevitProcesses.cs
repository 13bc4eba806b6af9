namespace Lormetra.Mcp.Adapter.Discovery;

/// <summary>Enumerates running Revit processes (the application process, not the plugin host).</summary>
internal interface IRevitProcesses
{
    /// <summary>
    /// Process ids of the application; an empty list means no instance is running.
    /// </summary>
    IReadOnlyList<int> Running();
}
