namespace Lormetra.Mcp.Adapter.Discovery;

/// <summary>
/// One refresh of the plugin directory: the connected plugins, whether that set changed since the
/// last refresh, and the pipes that did not give a usable answer.
/// </summary>
internal sealed record DirectoryState(IReadOnlyList<IPluginEndpoint> Plugins, bool Changed, IReadOnlyList<PipeFailure> Failures);

/// <summary>A pipe that was knocked on without getting a usable plugin, and why.</summary>
internal sealed record PipeFailure(PluginPipe Pipe, PipeFailureKind Kind, string Message);
