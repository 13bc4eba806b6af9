namespace Lormetra.Mcp.Adapter.Diagnostics;

/// <summary>The sentences that explain a pipe that gave no usable answer.</summary>
internal static class ErrorTexts
{
    public static string AccessDenied(int processId) =>
        $"Revit {processId}: Windows refused the connection to its Lormetra plugins (access denied). Revit probably runs as administrator while the AI client does not: ask the user to start Revit normally.";

    public static string IncompatibleProtocol(string pluginId, int processId) =>
        $"Plugin {pluginId} in Revit {processId} answered in a way this adapter does not understand: the plugin and the adapter are of incompatible versions. Ask the user to update the Lormetra plugins.";

    public static string Refused(string pluginId, int processId, string message) =>
        $"Plugin {pluginId} in Revit {processId} refused the connection: {message}";

    public static string PipeNoAnswer(int processId) =>
        $"Revit {processId}: a Lormetra plugin channel exists but did not answer in time. Revit may be starting, busy or hung.";
}
