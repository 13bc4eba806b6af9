using System;

namespace Lormetra.Updater;

/// <summary>Builds the release-manifest URL and enforces the transport security policy.</summary>
public static class ManifestLocation
{
    public const string DefaultBaseUrl = "https://downloads.jaldara.com";
    private const int MaxPluginNameLength = 64;

    /// <summary>
    ///     Conservative plugin-name allow-list, enforced before ANY network I/O so a crafted
    ///     name can never become a path-shaped URL component.
    /// </summary>
    public static bool IsValidPluginName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name) || name!.Length > MaxPluginNameLength) return false;
        // A leading dot and ".." are refused, so the name cannot walk out of its path segment.
        if (name[0] == '.') return false; // no hidden-file / traversal-start names
        if (name.Contains("..")) return false;
        // ASCII letters, digits, '.', '_' and '-' only; '/', '%', '?' and '#' are all rejected.
        foreach (var c in name)
            if (!((c is >= '0' and <= '9') || (c is >= 'a' and <= 'z') || (c is >= 'A' and <= 'Z') ||
                  c == '.' || c == '_' || c == '-'))
                return false;
        return true;
    }

    public static bool TryBuild(string? pluginName, string? overrideUrl, out Uri? uri)
    {
        uri = null;
        if (!IsValidPluginName(pluginName)) return false;

        if (string.IsNullOrWhiteSpace(overrideUrl))
        {
            // Built from the validated name only — never a caller-supplied path.
            uri = new Uri($"{DefaultBaseUrl}/{pluginName}/releases.json");
            return true;
        }

        // An override must pass the same acceptability rule that redirects are checked against.
        if (Uri.TryCreate(overrideUrl!.Trim(), UriKind.Absolute, out var parsed) && IsAcceptable(parsed))
        {
            uri = parsed;
            return true;
        }

        return false;
    }

    /// <summary>
    ///     Accepts `https` anywhere, or loopback `http` for local mock/dev hosts. Plain `http`
    ///     to a real host is refused outright.
    /// </summary>
    public static bool IsAcceptable(Uri uri)
    {
        // Credentials embedded in the URL are refused whatever the scheme.
        if (uri.UserInfo.Length > 0) return false;
        return uri.Scheme == Uri.UriSchemeHttps ||
               (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback);
    }
}
