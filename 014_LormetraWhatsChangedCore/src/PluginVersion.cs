using System.Reflection;

namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// The add-in's product version for display: "v" plus the major, minor and build parts of
/// the assembly version, or "v?" when the version is unavailable.
/// </summary>
public static class PluginVersion
{
    public static string Display
    {
        get
        {
            // Version.Build is -1 when the assembly version has only two parts, giving e.g.
            // "v1.2.-1".
            Version? version = Assembly.GetExecutingAssembly().GetName().Version;
            return version is not null
                ? $"v{version.Major}.{version.Minor}.{version.Build}"
                : "v?";
        }
    }
}
