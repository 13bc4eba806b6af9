using System;

namespace Lormetra.Updater;

/// <summary>Validates and normalises installer download links before they become user-facing actions.</summary>
public static class LinkPolicy
{
    /// <summary>
    /// Only these exact hosts pass; a lookalike such as a subdomain of another domain fails because
    /// the comparison is whole-string equality.
    /// </summary>
    private static readonly string[] AllowedHosts = { "downloads.jaldara.com", "jaldara.com", "www.jaldara.com" };
    private const int MaxUrlLength = 2048;

    /// <summary>
    ///     Accepts only `https` on the exact-default port, on an exact host match (case-insensitive)
    ///     from the allow-list — never a substring match.
    /// </summary>
    public static bool TryNormalize(string? url, out string normalized)
    {
        normalized = string.Empty;
        // Length is checked before parsing, so an oversized input is rejected without being handed
        // to Uri.
        if (string.IsNullOrWhiteSpace(url) || url.Length > MaxUrlLength) return false;
        if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri)) return false;
        if (uri.Scheme != Uri.UriSchemeHttps || uri.UserInfo.Length > 0 || !uri.IsDefaultPort) return false;

        foreach (var host in AllowedHosts)
            if (string.Equals(uri.Host, host, StringComparison.OrdinalIgnoreCase))
            {
                // AbsoluteUri is Uri's canonical form, so the caller gets a normalised string
                // rather than the trimmed input.
                normalized = uri.AbsoluteUri;
                return true;
            }

        return false;
    }
}
