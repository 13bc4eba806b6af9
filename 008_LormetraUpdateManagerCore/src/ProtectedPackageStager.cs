/*
 * Copies a job's MSI into the staging directory while hashing the same bytes with SHA-256, and
 * returns Valid with the staged path only when the hash equals the job's expected value. A missing
 * or reparse-point source, a malformed expected hash, a package over the size cap and any I/O
 * failure each return a distinct non-Valid status. A copy that fails partway is deleted through
 * TryDelete.
 */
using System;
using System.IO;
using System.Security;
using Lormetra.Updater;
using SHA256 = System.Security.Cryptography.SHA256;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>
    /// Stages an MSI into a protected staging directory, copying the package and computing its
    /// SHA-256 in one pass over the same stream, and rejects it when the hash does not match.
    /// </summary>
    public sealed class ProtectedPackageStager
    {
        /// <summary>
        /// Used both as the FileStream buffer size and as the read chunk size.
        /// </summary>
        private const int BufferSize = 81920;
        private readonly string _stagingDirectory;
        private readonly long _maxPackageBytes;

        /// <summary>
        /// The size cap defaults to the downloader's limit, so a package it accepted is not
        /// rejected here by size alone.
        /// </summary>
        public ProtectedPackageStager(string stagingDirectory, long maxPackageBytes = PackageDownloader.DefaultMaxPackageBytes)
        {
            if (string.IsNullOrWhiteSpace(stagingDirectory))
            {
                throw new ArgumentException("Staging directory is required.", nameof(stagingDirectory));
            }

            _stagingDirectory = stagingDirectory;
            _maxPackageBytes = maxPackageBytes;
        }

        public string StagingDirectory => _stagingDirectory;

        /// <summary>Copies <paramref name="item"/>'s MSI into staging while verifying SHA-256; cleans up a bad copy.</summary>
        public PreInstallVerificationStatus TryStage(InstallJobItem item, out string stagedPath)
        {
            // Stays empty on every non-Valid return; the path is set only after the hash matches.
            stagedPath = string.Empty;
            if (item == null || string.IsNullOrWhiteSpace(item.MsiPath) || !File.Exists(item.MsiPath))
            {
                return PreInstallVerificationStatus.FileMissing;
            }

            // Fail closed: an absent or malformed expected hash never matches.
            if (!Sha256Hex.TryNormalize(item.ExpectedSha256, out var expectedHash))
            {
                return PreInstallVerificationStatus.Sha256Mismatch;
            }

            // Only the file name is kept, and FileMode.Create overwrites an earlier staged file
            // with the same name.
            var target = Path.Combine(_stagingDirectory, Path.GetFileName(item.MsiPath));

            try
            {
                // Links are refused, so the copied and hashed bytes come from the named file
                // itself.
                var attributes = File.GetAttributes(item.MsiPath);
                if ((attributes & FileAttributes.ReparsePoint) != 0)
                {
                    return PreInstallVerificationStatus.InvalidJob;
                }

                Directory.CreateDirectory(_stagingDirectory);

                string hash;
                long totalRead = 0;
                using (var source = new FileStream(item.MsiPath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize))
                using (var dest = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize))
                using (var sha = SHA256.Create())
                {
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        totalRead += read;
                        // The cap is checked before the chunk is hashed or written. For example,
                        // with a 100-byte cap, the first 81920-byte read already exceeds it.
                        if (totalRead > _maxPackageBytes)
                        {
                            // The destination is opened with FileShare.None, so its handle is
                            // closed first to let the delete succeed.
                            dest.Dispose();
                            TryDelete(target);
                            return PreInstallVerificationStatus.InvalidJob;
                        }

                        sha.TransformBlock(buffer, 0, read, null, 0);
                        dest.Write(buffer, 0, read);
                    }

                    sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

                    // Lowercase hex without dashes, compared ordinally against the normalized
                    // expected value.
                    hash = BitConverter.ToString(sha.Hash).Replace("-", string.Empty).ToLowerInvariant();
                }

                if (!string.Equals(hash, expectedHash, StringComparison.Ordinal))
                {
                    TryDelete(target);
                    return PreInstallVerificationStatus.Sha256Mismatch;
                }

                stagedPath = target;
                return PreInstallVerificationStatus.Valid;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException)
            {
                TryDelete(target);
                return PreInstallVerificationStatus.FileMissing;
            }
        }

        /// <summary>
        /// Best effort: failures to delete are swallowed, and a missing file is a no-op.
        /// </summary>
        public static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException)
            {
            }
        }
    }
}
