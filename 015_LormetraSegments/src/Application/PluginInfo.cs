namespace Lormetra.Segments;

/// <summary>The add-in's own version, as the status reports it.</summary>
internal static class PluginInfo
{
    public static string GetVersion() => typeof(PluginInfo).Assembly.GetName().Version?.ToString(3) ?? "unknown";
}
