/*
 * Holds a plugin's identity, process and Revit details, plus exceptions for a rejected plugin,
 * which may flag an incompatible protocol, and for a lost Revit connection.
 */
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Adapter.Discovery;

internal sealed record PluginInfo(
    string PluginId,
    string PluginName,
    string PluginVersion,
    string LormetraMcpVersion,
    int ProcessId,
    string RevitVersion,
    string RevitBuild,
    string RevitLanguage);

internal sealed class PluginRejectedException(string message, bool incompatibleProtocol = false) : Exception(message)
{
    public bool IncompatibleProtocol { get; } = incompatibleProtocol;
}

/// <summary>
/// Derives from IOException, so any handler catching IOException also catches a lost connection.
/// </summary>
internal sealed class PluginConnectionLostException() : System.IO.IOException("The connection to Revit was lost.");
