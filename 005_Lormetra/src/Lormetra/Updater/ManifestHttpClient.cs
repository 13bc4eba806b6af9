using System;
using System.IO;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.Updater
{
    /// <summary>
    /// The only component of the update library that talks to the network; it fetches the
    /// manifest body with a bounded read.
    /// </summary>
    internal static class ManifestHttpClient
    {
        /// <summary>An HTTP request timeout (10 seconds).</summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);

        /// <summary>Maximum response size (256 KB).</summary>
        public const int DefaultMaxResponseBytes = 262144;

        /// <summary>
        /// Whether the check is administratively disabled via an environment variable
        /// (<c>LORMETRA_DISABLE_UPDATE_CHECK=1</c> or <c>LORMETRA_DISABLE_UPDATE_CHECK=true</c>,
        /// case-insensitive). Evaluated once per check.
        /// </summary>
        /// <remarks>
        /// <paramref name="getEnvironmentVariable"/> exists purely for testability — plugin code
        /// passes <see cref="Environment.GetEnvironmentVariable(string)"/>. A failing lookup is
        /// treated as "not disabled": an administrative escape hatch must never block the check.
        /// </remarks>
        public static bool IsDisabledByEnvironment(Func<string, string?> getEnvironmentVariable)
        {
            string? value;
            try
            {
                // The name is read once per call, so changing the variable takes effect on the
                // next check without a restart.
                value = getEnvironmentVariable("LORMETRA_DISABLE_UPDATE_CHECK");
            }
            catch (SecurityException)
            {
                // A lookup denied by security policy counts as "not disabled" so the check still
                // runs.
                return false;
            }

            value = value?.Trim();
            // Only "1" or "true" after trimming disables the check; "0", "yes" or an empty value
            // do not.
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fetches the manifest body: a Revit-independent GET with <c>Accept: application/json</c>
        /// and User-Agent <c>&lt;PluginName&gt;/&lt;PluginVersion&gt; UpdateChecker/&lt;LibVer&gt;</c>,
        /// bounded by <paramref name="timeout"/> (linked with <paramref name="ct"/>). On
        /// non-success HTTP the body is not read — the status category is returned directly. The
        /// read is stopped as soon as the body exceeds <paramref name="maxResponseBytes"/>
        /// (→ <see cref="UpdateCheckFailure.ResponseTooLarge"/>); an early <c>Content-Length</c>
        /// above the limit fails without downloading up to the cap. Network and other
        /// exceptions are not caught here.
        /// </summary>
        /// <remarks>
        /// <paramref name="handler"/> exists purely for testability — production passes null and
        /// gets an <see cref="HttpClientHandler"/>; tests pass a stub that plays the server's role.
        /// The manifest request never configures a proxy: the .NET Framework default engages
        /// the system proxy and authenticates with default credentials.
        /// </remarks>
        public static async Task<(string? Json, UpdateCheckFailure? Failure)> FetchAsync(
            Uri url, string userAgentPluginName, string userAgentVersion,
            TimeSpan timeout, int maxResponseBytes, HttpMessageHandler? handler,
            CancellationToken ct)
        {
            // Only the handler created here is disposed; a handler passed in by the caller stays
            // owned by the caller.
            using var handlerToDispose = handler == null ? new HttpClientHandler() : null;
            // The client timeout is switched off because the linked token enforces the limit, and
            // it also covers reading the body, which HttpClient.Timeout does not after
            // ResponseHeadersRead.
            using var client = new HttpClient(handlerToDispose ?? handler!)
            {
                Timeout = Timeout.InfiniteTimeSpan,
            };
            using var cts = new CancellationTokenSource(timeout);
            // Cancels on either the caller's token or the timeout, whichever fires first.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, cts.Token);

            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Accept.ParseAdd("application/json");
            // Added without validation so plugin names or versions that are not strict product
            // tokens do not throw.
            request.Headers.TryAddWithoutValidation(
                "User-Agent", $"{userAgentPluginName}/{userAgentVersion} UpdateChecker/{LibraryVersion()}");

            // Headers-only completion lets the status and Content-Length be checked before any
            // body is buffered.
            using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead,
                linked.Token).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var status = (int)response.StatusCode;
                if (status == 404)
                    return (null, UpdateCheckFailure.NotFound);
                if (status == 429)
                    return (null, UpdateCheckFailure.RateLimited);
                // Status codes are sorted so callers can tell "no manifest" (404) and throttling
                // (429) from server faults; other 4xx become HttpError.
                if (status >= 500)
                    return (null, UpdateCheckFailure.ServerError);
                return (null, UpdateCheckFailure.HttpError);
            }

            // A declared length over the cap fails at once; a missing length falls through to the
            // counted read.
            if (response.Content.Headers.ContentLength is long contentLength
                && contentLength > maxResponseBytes)
            {
                return (null, UpdateCheckFailure.ResponseTooLarge);
            }

            using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using var memory = new MemoryStream();
            var buffer = new byte[16 * 1024];
            while (true)
            {
                var read = await stream.ReadAsync(buffer, 0, buffer.Length, linked.Token).ConfigureAwait(false);
                if (read == 0)
                    break;

                // Checked before writing, so the buffer never holds more than maxResponseBytes;
                // with the 256 KB cap a body of 262145 bytes fails.
                if (memory.Length + read > maxResponseBytes)
                    return (null, UpdateCheckFailure.ResponseTooLarge);

                memory.Write(buffer, 0, read);
            }

            var bytes = memory.ToArray();
            var json = UpdateDecoding.DecodeUtf8(bytes);
            return (json, null);
        }

        private static string LibraryVersion()
        {
            var version = typeof(UpdateChecker).Assembly.GetName().Version;
            // Three-part version only; the revision number is left out of the User-Agent.
            return version == null ? "0" : $"{version.Major}.{version.Minor}.{version.Build}";
        }
    }
}
