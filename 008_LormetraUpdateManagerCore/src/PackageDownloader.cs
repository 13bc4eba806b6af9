/*
 * Downloads one update candidate's MSI into a per-plugin cache folder and checks its SHA-256
 * against the release notice before keeping the file. DownloadAsync checks the hash, URL and file
 * name, and reuses a cached file whose hash already matches. Otherwise it streams into a uniquely
 * named .part file through DownloadAndVerifyPartAsync, which hashes while writing. Only a matching
 * part is renamed to the final name, and every other result deletes the part. Apart from a null
 * candidate, failures come back as PackageDownloadStatus values rather than exceptions.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>Downloads an exact Manager candidate to the isolated cache with hash verification.</summary>
    public sealed class PackageDownloader
    {
        /// <summary>Release MSIs are expected to be far below this; larger responses are refused.</summary>
        public const long DefaultMaxPackageBytes = 512L * 1024 * 1024;

        /// <summary>
        /// Downloads land in root\PluginName\file, the layout that
        /// InstallJobValidator.IsAllowedPackagePath expects when the root ends in
        /// Lormetra\Updater\downloads.
        /// </summary>
        private readonly string _downloadsRoot;
        /// <summary>
        /// Null means each download builds and disposes its own HttpClientHandler; a supplied
        /// handler is reused and never disposed here.
        /// </summary>
        private readonly HttpMessageHandler _handler;
        private readonly long _maxPackageBytes;
        private readonly TimeSpan _idleTimeout;

        public PackageDownloader()
            : this(DefaultDownloadsRoot(), null, DefaultMaxPackageBytes, DefaultIdleTimeout)
        {
        }

        public PackageDownloader(string downloadsRoot)
            : this(downloadsRoot, null, DefaultMaxPackageBytes, DefaultIdleTimeout)
        {
        }

        internal PackageDownloader(
            string downloadsRoot,
            HttpMessageHandler handler,
            long maxPackageBytes,
            TimeSpan idleTimeout)
        {
            _downloadsRoot = downloadsRoot;
            _handler = handler;
            // Zero or negative values fall back to the defaults, so a bad argument cannot remove
            // the size cap or the idle timeout.
            _maxPackageBytes = maxPackageBytes > 0L ? maxPackageBytes : DefaultMaxPackageBytes;
            _idleTimeout = idleTimeout > TimeSpan.Zero ? idleTimeout : DefaultIdleTimeout;
        }

        /// <summary>
        /// Downloads (or revalidates) the candidate MSI. The SHA-256 for the same version
        /// is never changed here. The final file only appears in the target path after a full
        /// hash match; partial data is removed on any failure or cancellation.
        /// </summary>
        public async Task<PackageDownloadResult> DownloadAsync(
            PluginUpdateCandidate candidate,
            IProgress<PackageDownloadProgress> progress = null,
            CancellationToken cancellationToken = default)
        {
            if (candidate == null)
            {
                throw new ArgumentNullException("candidate");
            }

            string expectedSha;
            // A missing or malformed hash stops the download, since the result could not be
            // verified without it.
            if (!Sha256Hex.TryNormalize(candidate.Notice.Sha256, out expectedSha))
            {
                return new PackageDownloadResult(PackageDownloadStatus.MissingSha256, null, false);
            }

            string normalizedUrl = null;
            Uri downloadUri;
            // The URL must pass LinkPolicy and then parse as absolute; the normalized form is the
            // one requested.
            if (!LinkPolicy.TryNormalize(candidate.Notice.DownloadUrl, out normalizedUrl) ||
                !Uri.TryCreate(normalizedUrl, UriKind.Absolute, out downloadUri))
            {
                return new PackageDownloadResult(PackageDownloadStatus.InvalidUrl, null, false);
            }

            // Null means the file name could not be used; see ResolveSafeFileName.
            string safeFileName = ResolveSafeFileName(candidate);
            if (safeFileName == null)
            {
                return new PackageDownloadResult(PackageDownloadStatus.InvalidFileName, null, false);
            }

            string pluginDir = Path.Combine(_downloadsRoot, candidate.Product.PluginName);
            string finalPath = Path.Combine(pluginDir, safeFileName);
            // A GUID in the part name keeps concurrent downloads of the same file from sharing one
            // part file. The CreateNew mode used later fails rather than reusing an existing file.
            string partPath = finalPath + "." + Guid.NewGuid().ToString("N") + ".part";

            // Existing file with matching SHA: reused without downloading again.
            if (IsCachedFileValid(finalPath, expectedSha))
            {
                // The cached file was hashed in full before reuse; a single progress report marks
                // it as complete.
                long cachedLength = new FileInfo(finalPath).Length;
                if (progress != null)
                {
                    progress.Report(new PackageDownloadProgress(cachedLength, cachedLength));
                }

                return new PackageDownloadResult(PackageDownloadStatus.Success, finalPath, true);
            }

            try
            {
                Directory.CreateDirectory(pluginDir);

                PackageDownloadStatus downloadStatus = await DownloadAndVerifyPartAsync(
                    downloadUri,
                    candidate,
                    expectedSha,
                    partPath,
                    progress,
                    cancellationToken).ConfigureAwait(false);

                // Any non-success, including TooLarge returned mid-stream, can leave a part file
                // behind, and it is deleted here.
                if (downloadStatus != PackageDownloadStatus.Success)
                {
                    TryDeleteFile(partPath);
                    return new PackageDownloadResult(downloadStatus, null, false);
                }

                // File.Move fails if the destination exists, so an older file with a wrong hash is
                // removed first. If that delete fails, Move throws and the catch below reports
                // StorageError.
                TryDeleteFile(finalPath);
                File.Move(partPath, finalPath);
                return new PackageDownloadResult(PackageDownloadStatus.Success, finalPath, false);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                TryDeleteFile(partPath);
                return new PackageDownloadResult(PackageDownloadStatus.Cancelled, null, false);
            }
            catch (Exception ex) when (IsIoOrSecurity(ex))
            {
                TryDeleteFile(partPath);
                return new PackageDownloadResult(PackageDownloadStatus.StorageError, null, false);
            }
        }

        /// <summary>Computes SHA-256 of a local file when possible; null on access errors.</summary>
        public static string TryComputeFileSha256(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return null;
            }

            try
            {
                // The result is 64 lower-case hex digits without separators, the same format
                // DownloadAndVerifyPartAsync produces.
                using (FileStream stream = File.OpenRead(filePath))
                using (SHA256 sha = SHA256.Create())
                {
                    return BitConverter.ToString(sha.ComputeHash(stream))
                        .Replace("-", string.Empty)
                        .ToLowerInvariant();
                }
            }
            catch (Exception ex) when (IsIoOrSecurity(ex))
            {
                return null;
            }
        }

        private static readonly TimeSpan DefaultIdleTimeout = TimeSpan.FromSeconds(30);

        private async Task<PackageDownloadStatus> DownloadAndVerifyPartAsync(
            Uri downloadUri,
            PluginUpdateCandidate candidate,
            string expectedSha256,
            string partPath,
            IProgress<PackageDownloadProgress> progress,
            CancellationToken callerToken)
        {
            using (CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(callerToken))
            {
                // This first timer covers the wait for response headers; the read loop resets it
                // before each read.
                linked.CancelAfter(_idleTimeout);
                try
                {
                    // A caller-supplied handler is kept alive by passing disposeHandler false.
                    HttpClient client = _handler == null
                        ? new HttpClient(new HttpClientHandler(), disposeHandler: true)
                        : new HttpClient(_handler, disposeHandler: false);
                    using (client)
                    {
                        // Timeout is idle-based: each successful read resets linked.CancelAfter below.
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        using (var request = new HttpRequestMessage(HttpMethod.Get, downloadUri))
                        {
                            // Two product tokens are added: the updater itself and, in
                            // parentheses, the plugin name and the version being fetched.
                            request.Headers.UserAgent.TryParseAdd("Lormetra.UpdateManager/1.0");
                            request.Headers.UserAgent.TryParseAdd(
                                "(" + candidate.Product.PluginName + "/" + candidate.Notice.Version + ")");

                            using (HttpResponseMessage response = await client
                                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, linked.Token)
                                .ConfigureAwait(false))
                            {
                                // The final (possibly redirected) address must pass the link policy before any bytes are written.
                                Uri finalUri = response.RequestMessage == null ? null : response.RequestMessage.RequestUri;
                                string finalNormalized = null;
                                // When there is no request message the check is skipped. Otherwise
                                // a redirect to an address LinkPolicy rejects ends as InvalidUrl
                                // before the part file is created.
                                if (finalUri != null && !LinkPolicy.TryNormalize(finalUri.AbsoluteUri, out finalNormalized))
                                {
                                    return PackageDownloadStatus.InvalidUrl;
                                }

                                if (!response.IsSuccessStatusCode)
                                {
                                    return PackageDownloadStatus.HttpError;
                                }

                                long? contentLength = response.Content.Headers.ContentLength;
                                // A declared size above the cap fails early. A missing
                                // Content-Length is covered by the running total in the loop.
                                if (contentLength.HasValue && contentLength.Value > _maxPackageBytes)
                                {
                                    return PackageDownloadStatus.TooLarge;
                                }

                                using (Stream input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                                using (FileStream output = new FileStream(
                                    partPath,
                                    FileMode.CreateNew,
                                    FileAccess.Write,
                                    FileShare.None,
                                    bufferSize: 81920,
                                    useAsync: true))
                                using (IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
                                {
                                    byte[] buffer = new byte[81920];
                                    long totalRead = 0L;

                                    while (true)
                                    {
                                        // Resetting the timer before each read makes the timeout
                                        // idle-based: a slow but steady download keeps going,
                                        // while a gap with no data longer than the idle timeout
                                        // (30 seconds by default) cancels it.
                                        linked.CancelAfter(_idleTimeout);
                                        int read = await input
                                            .ReadAsync(buffer, 0, buffer.Length, linked.Token)
                                            .ConfigureAwait(false);
                                        if (read == 0)
                                        {
                                            break;
                                        }

                                        totalRead += read;
                                        // Counts the bytes actually received, so a server that
                                        // omits or understates Content-Length still cannot exceed
                                        // the cap.
                                        if (totalRead > _maxPackageBytes)
                                        {
                                            return PackageDownloadStatus.TooLarge;
                                        }

                                        // Hashes the same buffer slice that is written next, so
                                        // the digest covers exactly what goes to disk.
                                        hash.AppendData(buffer, 0, read);
                                        // Writes use only the caller's token, so the idle timer
                                        // never cancels a disk write.
                                        await output.WriteAsync(buffer, 0, read, callerToken).ConfigureAwait(false);

                                        if (progress != null)
                                        {
                                            progress.Report(new PackageDownloadProgress(totalRead, contentLength));
                                        }
                                    }

                                    await output.FlushAsync(callerToken).ConfigureAwait(false);

                                    string actualSha = BitConverter.ToString(
                                        hash.GetHashAndReset()).Replace("-", string.Empty).ToLowerInvariant();

                                    // Ordinal comparison with the normalized expected hash; on a
                                    // mismatch the caller deletes the part file.
                                    return string.Equals(actualSha, expectedSha256, StringComparison.Ordinal)
                                        ? PackageDownloadStatus.Success
                                        : PackageDownloadStatus.Sha256Mismatch;
                                }
                            }
                        }
                    }
                }
                catch (OperationCanceledException) when (callerToken.IsCancellationRequested)
                {
                    return PackageDownloadStatus.Cancelled;
                }
                catch (OperationCanceledException)
                {
                    return PackageDownloadStatus.Timeout;
                }
                catch (HttpRequestException)
                {
                    return PackageDownloadStatus.NoNetwork;
                }
                catch (IOException)
                {
                    return PackageDownloadStatus.StorageError;
                }
            }
        }

        private static string ResolveSafeFileName(PluginUpdateCandidate candidate)
        {
            // The notice's file name is used when present. If it contains invalid file name
            // characters, which include directory separators, the result is null and no fallback
            // is tried.
            string fileName = candidate.Notice.FileName;
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 ? fileName : null;
            }

            // For example, Lormetra.Segments with version text 2.0.1 gives
            // Lormetra.Segments-v2.0.1.msi.
            string fallback = candidate.Product.PluginName + "-v" + candidate.Notice.Version + ".msi";
            return fallback.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 ? fallback : null;
        }

        private static bool IsCachedFileValid(string finalPath, string expectedSha256)
        {
            string actualSha = TryComputeFileSha256(finalPath);
            return actualSha != null && string.Equals(actualSha, expectedSha256, StringComparison.Ordinal);
        }

        private static void TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex) when (IsIoOrSecurity(ex))
            {
                // Best-effort cleanup only.
            }
        }

        private static string DefaultDownloadsRoot()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Lormetra",
                "Updater",
                "downloads");
        }

        /// <summary>
        /// Covers the file and access exceptions treated as storage problems; any other exception
        /// type propagates.
        /// </summary>
        private static bool IsIoOrSecurity(Exception ex)
        {
            return ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException;
        }
    }
}
