using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Lormetra.Segments.Core;

/// <summary>Display metadata for the Lormetra Segments add-in.</summary>
public static class AddinMetadata
{
    /// <summary>Canonical add-in name.</summary>
    public const string Name = "Lormetra.Segments";

    /// <summary>
    /// The version is resolved once, on first read, and reused afterwards.
    /// </summary>
    private static readonly Lazy<string> VersionLazy = new(ResolveVersion);

    /// <summary>
    /// Assembly version used in user-facing UI (ribbon). Prefers
    /// <see cref="AssemblyInformationalVersionAttribute"/> (without build metadata after '+'), then falls back
    /// to the CLR assembly version.
    /// </summary>
    public static string Version => VersionLazy.Value;

    /// <summary>Main ribbon window title with the current assembly version.</summary>
    public static string WindowTitle => "Optimization menu v" + Version;

    private static string ResolveVersion()
    {
        var assembly = typeof(AddinMetadata).Assembly;
        var info = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrEmpty(info))
        {
            var cut = info.IndexOf('+');
            // Build metadata after '+' is dropped so the UI shows e.g. "1.4.0" for "1.4.0+abc123".
            return cut >= 0 ? info.Substring(0, cut) : info;
        }

        // Falls back to three parts (major.minor.build), or "1" when the assembly carries no
        // version at all.
        return assembly.GetName().Version?.ToString(3) ?? "1";
    }
}
