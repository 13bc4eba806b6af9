using System.IO;
using AccessPolicy;
using Localization;

namespace App.Updates;

/// <summary>
/// Locates the initial configuration executable; it is accepted only when its dev-path marker
/// file lies beside it.
/// </summary>
internal static class InitialConfigurationLocator
{
    private const string ExeFileName = @"Lormetra.ModelGuard.InitialConfiguration.exe";
    private const string DevPathFileName = "Lormetra.ModelGuard.InitialConfiguration.devpath";

    public static string? FindExecutablePath()
    {
        var path = PathConstants.InitialConfigurationExePath;
        return HasDevPathMarker(path) ? path : null;
    }


    private static bool HasDevPathMarker(string? exePath)
    {
        // False when the file is missing or the path is null.
        if (!File.Exists(exePath))
            return false;

        var folder = Path.GetDirectoryName(exePath);
        if (string.IsNullOrEmpty(folder))
            return false;

        // The executable counts only when a file with its base name and the suffix from
        // StringTable.Text0 sits beside it.
        return File.Exists(Path.Combine(folder, Path.GetFileNameWithoutExtension(exePath) + StringTable.Text0()));
    }
}
