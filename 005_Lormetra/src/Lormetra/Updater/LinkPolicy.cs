using System;

namespace Lormetra.Updater
{
    /// <summary>
    /// Policy that decides whether a URL from the update manifest may be opened in the default
    /// browser (the "Open download page" button). Only exact HTTPS hosts from the allowlist
    /// (plus the default port) are accepted.
    /// </summary>
    public static class LinkPolicy
    {
        /// <summary>Extra defence against pathologically long "URL" strings.</summary>
        private const int MaxUrlLength = 2048;

        /// <summary>
        /// Only these hosts are trusted for an update.
        /// </summary>
        private static readonly string[] AllowedHosts =
        {
            "downloads.vendor-site.example",
            "vendor-site.example",
            "www.vendor-site.example",
        };

        /// <summary>
        /// Whether the URL is allowed: HTTPS, no userinfo, default port, host from the allowlist
        /// (compared ordinally, case-insensitive as host names are case-insensitive).
        /// </summary>
        public static bool TryNormalize(string? url, out string normalized)
        {
            // Normalized is set to empty first so every false return leaves it in a defined state.
            normalized = string.Empty;
            // The length cap applies to the untrimmed input, before any parsing work is done.
            if (string.IsNullOrWhiteSpace(url) || url.Length > MaxUrlLength)
                return false;

            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
                return false;
            if (uri.Scheme != Uri.UriSchemeHttps)
                return false;
            if (uri.UserInfo.Length != 0)
                return false;
            // An explicit non-default port on an allowed host is refused, so only port 443 is
            // reachable.
            if (!uri.IsDefaultPort)
                return false;

            foreach (var host in AllowedHosts)
            {
                // Exact host match only: subdomains not in the list, such as
                // "x.vendor-site.example", are rejected.
                if (string.Equals(uri.Host, host, StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the parsed absolute form rather than the input, so what is opened is
                    // exactly what was checked.
                    normalized = uri.AbsoluteUri;
                    return true;
                }
            }

            return false;
        }
    }
}
