using System;

namespace Lormetra.Updater
{
    /// <summary>
    /// The one place that knows where the update manifest lives and which URLs are acceptable.
    /// </summary>
    public static class ManifestLocation
    {
        /// <summary>
        /// Base of every plugin's update channel; <see cref="TryBuild"/> composes the default
        /// manifest URL from it.
        /// </summary>
        public const string DefaultBaseUrl = "https://downloads.vendor-site.example";

        /// <summary>Longest accepted <c>pluginName</c>.</summary>
        private const int MaxPluginNameLength = 64;

        /// <summary>
        /// Whether <paramref name="name"/> is a valid <c>pluginName</c> for the update channel:
        /// 1..64 characters of [A-Za-z0-9._-], the first character is not '.', and there is no
        /// "..". This blocks path traversal, any path with a slash and URL escapes before
        /// <see cref="Uri"/> would interpret either.
        /// </summary>
        public static bool IsValidPluginName(string? name)
        {
            // The length and leading-dot checks come first, before the per-character loop, so an
            // overlong name is rejected cheaply.
            if (string.IsNullOrWhiteSpace(name) || name.Length > MaxPluginNameLength
                || name[0] == '.' || name.Contains(".."))
            {
                return false;
            }

            foreach (var ch in name)
            {
                // Explicit ASCII ranges are used instead of char.IsLetterOrDigit, which would
                // accept non-ASCII letters and digits.
                var allowed = (ch >= '0' && ch <= '9')
                    || (ch >= 'a' && ch <= 'z')
                    || (ch >= 'A' && ch <= 'Z')
                    || ch == '.' || ch == '_' || ch == '-';
                if (!allowed)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the manifest URL. With <paramref name="overrideUrl"/> null or blank the URL
        /// is composed from the plugin name (<c>{DefaultBaseUrl}/{pluginName}/releases.json</c>);
        /// invalid names have no default URL and produce false without composing anything.
        /// The override is used as-is once <see cref="IsAcceptable"/> accepts it: https, or http
        /// to a loopback host for tests, and no userinfo.
        /// </summary>
        public static bool TryBuild(string? pluginName, string? overrideUrl, out Uri uri)
        {
            uri = null!;

            // The name is validated even when an override URL is given, so an invalid name always
            // fails.
            if (!IsValidPluginName(pluginName))
                return false;

            if (string.IsNullOrWhiteSpace(overrideUrl))
            {
                // Safe to interpolate: the validated name contains no '/', '?', '#' or '%' that
                // could change the path.
                uri = new Uri($"{DefaultBaseUrl}/{pluginName}/releases.json");
                return true;
            }

            if (Uri.TryCreate(overrideUrl.Trim(), UriKind.Absolute, out var parsed) && IsAcceptable(parsed))
            {
                uri = parsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Whether <paramref name="uri"/> is acceptable as the manifest source: scheme https, or
        /// http to a loopback host, and no userinfo. The .NET scheme check is already
        /// case-insensitive; the host is normalized to lowercase by <see cref="Uri.Host"/>.
        /// </summary>
        public static bool IsAcceptable(Uri uri)
        {
            if (uri.UserInfo.Length != 0)
                return false;

            // Plain http is accepted only for loopback hosts, which keeps local test servers
            // usable without allowing cleartext to remote hosts.
            return uri.Scheme == Uri.UriSchemeHttps
                || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback);
        }
    }
}
