/*
 * Fetches the release manifest with one HTTP GET and returns either its text or a failure code,
 * turning timeouts and network errors into codes instead of exceptions. A cancellation source
 * linked to the caller's token enforces the timeout. Only the response headers are awaited at
 * first, so the redirect target, the status and the declared length are checked before any body is
 * read. The body is then streamed in chunks under a running size cap and decoded as UTF-8 with a
 * leading byte-order mark removed.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.Updater;

internal static class ManifestHttpClient
{
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);
    public const int DefaultMaxResponseBytes = 256 * 1024;

    public static bool IsDisabledByEnvironment(Func<string, string?> getEnvironmentVariable)
    {
        string? value;
        try
        {
            value = getEnvironmentVariable("LORMETRA_DISABLE_UPDATE_CHECK");
        }
        // A host without environment-read permission throws rather than returning null;
        // treat that as "not disabled" instead of letting the exception abort the check.
        catch (SecurityException)
        {
            return false;
        }

        // Only "1" or "true" in any case, after trimming, disables the check: " TRUE " disables
        // it, while "yes" or an unset variable does not.
        value = value?.Trim();
        return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
    }

    public static async Task<(string? Body, UpdateCheckFailure Failure)> FetchAsync(
        Uri url, string userAgentPluginName, string userAgentVersion,
        TimeSpan timeout, int maxResponseBytes, HttpMessageHandler? handler, CancellationToken ct)
    {
        // Zero or negative arguments fall back to the defaults: a timeout of 0 becomes 10 seconds,
        // and a cap of -1 becomes 262144 bytes.
        var effectiveTimeout = timeout > TimeSpan.Zero ? timeout : DefaultTimeout;
        var maxBytes = maxResponseBytes > 0 ? maxResponseBytes : DefaultMaxResponseBytes;
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(effectiveTimeout);

        // A handler passed in stays owned by the caller and is not disposed. Only a handler
        // created here is disposed with the client.
        try
        {
            // Per-call client: the core cannot hold a process-global Timeout because callers
            // pass different timeouts, and "GET only" needs no shared connection-pool state.
            using var client = handler == null
                ? new HttpClient(new HttpClientHandler(), disposeHandler: true)
                : new HttpClient(handler, disposeHandler: false);
            // Without an infinite client timeout, HttpClient's own default could cancel on its own
            // schedule, separate from the linked token.
            client.Timeout = Timeout.InfiniteTimeSpan;

            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.UserAgent.TryParseAdd("Lormetra.Updater/" + LibraryVersion());
            request.Headers.UserAgent.TryParseAdd("(" + userAgentPluginName + "/" + userAgentVersion + ")");
            request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
            {
                NoCache = true
            };

            using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false);

            // Redirect target must satisfy the same scheme/host/port rules as the origin.
            var final = response.RequestMessage?.RequestUri;
            if (final != null && !ManifestLocation.IsAcceptable(final))
                return (null, UpdateCheckFailure.InvalidUrl);

            if (!response.IsSuccessStatusCode)
                return (null, UpdateCheckFailure.HttpError);

            // When the server sends no length header, this check is skipped and the streaming cap
            // below still applies.
            if (response.Content.Headers.ContentLength is { } length && length > maxBytes)
                return (null, UpdateCheckFailure.TooLarge);

            using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var buffer = new MemoryStream())
            {
                var chunk = new byte[8192];
                int read;
                while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, cts.Token).ConfigureAwait(false)) > 0)
                {
                    buffer.Write(chunk, 0, read);
                    // The cap is checked after each write, so at most one 8192-byte chunk past the
                    // limit is buffered before the fetch is rejected.
                    if (buffer.Length > maxBytes)
                        return (null, UpdateCheckFailure.TooLarge);
                }

                var body = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false)
                    .GetString(buffer.ToArray())
                    .TrimStart('\uFEFF');
                return (body, UpdateCheckFailure.None);
            }
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            return (null, UpdateCheckFailure.Timeout);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException)
        {
            return (null, UpdateCheckFailure.NoNetwork);
        }
    }

    private static string LibraryVersion()
    {
        var version = typeof(UpdateChecker).Assembly.GetName().Version;
        return version == null ? "0" : $"{version.Major}.{version.Minor}.{version.Build}";
    }
}
