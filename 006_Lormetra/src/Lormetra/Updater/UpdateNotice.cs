using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Lormetra.Updater
{
    /// <summary>
    /// A newer release the current plugin may offer, with its remote details
    /// (download <see cref="DownloadUrl"/>, <see cref="Sha256"/> and
    /// <see cref="FileName"/>) exposed so the consuming installer can download,
    /// hash-verify and hand the bytes to its own MSI-based flow.
    /// </summary>
    /// <remarks>
    /// The host must verify the SHA-256 of the downloaded bytes itself:
    /// <see cref="Sha256"/> is exposed for that check, not as proof that it has
    /// already happened. <see cref="DownloadUrl"/> is the manifest-supplied
    /// address a download would fetch from; never log it, since it may carry
    /// credentials.
    /// </remarks>
    public sealed class UpdateNotice
    {
        /// <summary>Cap on the changelog lines carried forward; a manifest's
        /// changelog is otherwise unbounded.</summary>
        public const int MaxChangelogLines = 10;

        /// <summary>Per-line cap. Truncating a changelog line is tolerable;
        /// carrying an attacker-sized one into a dialog is not.</summary>
        public const int MaxLineLength = 200;

        private UpdateNotice(
            string version,
            string installedVersion,
            DateTime? releaseDate,
            bool isMandatory,
            IReadOnlyList<string> changelogLines,
            string? downloadUrl,
            string? sha256,
            string? fileName)
        {
            // The changelog list is stored as given. Create passes a fresh list that no one else
            // holds.
            Version = version;
            InstalledVersion = installedVersion;
            ReleaseDate = releaseDate;
            IsMandatory = isMandatory;
            ChangelogLines = changelogLines;
            DownloadUrl = downloadUrl;
            Sha256 = sha256;
            FileName = fileName;
        }

        /// <summary>The offered newer version.</summary>
        public string Version { get; }

        /// <summary>The installed version that was compared against.</summary>
        public string InstalledVersion { get; }

        /// <summary>Release date when the manifest value is a <c>yyyy-MM-dd</c>
        /// date, or <c>null</c> when the date was absent or not exactly that
        /// shape.</summary>
        public DateTime? ReleaseDate { get; }

        /// <summary>Whether the offered release is mandatory.</summary>
        public bool IsMandatory { get; }

        /// <summary>Human-readable changelog lines, capped at
        /// <see cref="MaxChangelogLines"/> then <see cref="MaxLineLength"/> each.</summary>
        public IReadOnlyList<string> ChangelogLines { get; }

        /// <summary>Installer download URL as normalized by
        /// <see cref="LinkPolicy.TryNormalize"/>, or <c>null</c> when the manifest
        /// value was not accepted. This is the value the consuming installer
        /// downloads from; never log it, since it may carry credentials.</summary>
        public string? DownloadUrl { get; }

        /// <summary>Expected SHA-256 (64 lower-case hex) of the installer bytes,
        /// or <c>null</c> when the manifest value was not a valid digest. The host
        /// must hash what it downloads and compare it before acting on the
        /// notice.</summary>
        public string? Sha256 { get; }

        /// <summary>Installer file name when the manifest supplies one, otherwise
        /// <c>null</c>; advisory metadata only, never a trusted path. Kept only when
        /// <see cref="SanitizeMsiFileName"/> accepts it: a relative <c>.msi</c> name,
        /// no path separator, no drive marker, and no invalid-file-name character.</summary>
        public string? FileName { get; }

        /// <summary>Builds the notice for <paramref name="release"/>, offered
        /// against the <paramref name="installed"/> version.</summary>
        public static UpdateNotice Create(ReleaseInfo release, SemVer installed, bool isMandatory)
        {
            // A version that fails to parse is kept verbatim. UpdateRule passes only releases that
            // parsed, so the canonical form is the normal case.
            string version = SemVer.TryParse(release.Version, out SemVer parsedVersion)
                ? parsedVersion.ToString()
                : release.Version;

            DateTime? releaseDate = null;
            // The format must match exactly. "2024-1-5" or a value carrying a time gives null
            // instead of a guessed date, and a null release date also yields null.
            if (DateTime.TryParseExact(
                release.ReleaseDate,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out DateTime parsedDate))
            {
                releaseDate = parsedDate;
            }

            var lines = new List<string>();
            // The cap counts kept lines, not manifest lines, so blank entries do not use up the
            // ten slots.
            foreach (string line in release.Changelog ?? Array.Empty<string>())
            {
                if (lines.Count >= MaxChangelogLines)
                    break;

                string? cleaned = CleanLine(line);
                if (cleaned is not null)
                    lines.Add(cleaned);
            }

            // A rejected link or digest becomes null on its own. The notice is still created, and
            // the host decides what to do without them.
            string? downloadUrl = LinkPolicy.TryNormalize(release.DownloadUrl, out string normalized)
                ? normalized
                : null;
            string? sha256 = Sha256Hex.TryNormalize(release.Sha256, out string? normalizedHash)
                ? normalizedHash
                : null;

            return new UpdateNotice(
                version,
                installed.ToString(),
                releaseDate,
                isMandatory,
                lines,
                downloadUrl,
                sha256,
                SanitizeMsiFileName(release.FileName));
        }

        private static string? SanitizeMsiFileName(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            string value = raw!.Trim();
            // This requires at least one character before ".msi", so ".msi" alone is rejected. The
            // 128 limit bounds the name.
            if (value.Length <= 4 || value.Length > 128 || !value.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
                return null;

            // A leading dot, "..", separators and ':' are all rejected, so the name cannot climb
            // directories, be rooted, or name an alternate data stream when combined with a
            // folder.
            if (value.Contains("..")
                || value.IndexOfAny(new[] { '/', '\\', ':' }) >= 0
                || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || value[0] == '.')
            {
                return null;
            }

            return value;
        }

        /// <summary>Removes angle brackets and format characters, collapses
        /// control characters and whitespace, caps line length. Returns <c>null</c>
        /// for a blank line.</summary>
        private static string? CleanLine(string? raw)
        {
            // Whitespace-only lines return null, and Create drops them.
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            var builder = new StringBuilder(raw!.Length);
            bool pendingSpace = false;

            foreach (char c in raw!)
            {
                // Angle brackets are dropped outright rather than escaped, so "a<b>c" becomes
                // "abc".
                if (c == '<' || c == '>')
                    continue;

                UnicodeCategory category = char.GetUnicodeCategory(c);
                // Format characters such as zero-width or bidi marks are removed entirely. Unlike
                // whitespace, they do not act as separators.
                if (category == UnicodeCategory.Format)
                    continue;

                if (char.IsControl(c) || char.IsWhiteSpace(c))
                {
                    // A run of controls or whitespace collapses to at most one space. Leading runs
                    // give none because the builder is still empty, and a trailing run is never
                    // appended.
                    pendingSpace = builder.Length > 0;
                    continue;
                }

                if (pendingSpace)
                {
                    builder.Append(' ');
                    pendingSpace = false;
                }

                builder.Append(c);
            }

            if (builder.Length == 0)
                return null;

            // The result has at most MaxLineLength characters including the ellipsis: 199
            // characters from the cut, minus any trimmed trailing space, plus "…".
            if (builder.Length > MaxLineLength)
            {
                // Never split a surrogate pair: a lone high surrogate at the cut
                // is not a valid character.
                int cut = MaxLineLength - 1;
                // When the character before the cut is a high surrogate, the cut moves back one so
                // the pair stays out together.
                if (char.IsHighSurrogate(builder[cut - 1]))
                    cut--;
                return builder.ToString(0, cut).TrimEnd() + "…";
            }

            return builder.ToString();
        }
    }
}
