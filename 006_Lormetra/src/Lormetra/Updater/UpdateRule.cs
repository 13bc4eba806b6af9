using System;
using System.Collections.Generic;

namespace Lormetra.Updater
{
    /// <summary>
    /// Rough classification of an <see cref="UpdateDecision"/>'s outcome,
    /// independent of the richer
    /// <see cref="UpdateCheckStatus"/> a host reports.
    /// </summary>
    public enum UpdateDecisionKind
    {
        /// <summary>No newer compatible release than the installed version was
        /// found in the manifest.</summary>
        UpToDate,

        /// <summary>A newer compatible release was found and a
        /// <see cref="UpdateNotice"/> should be offered.</summary>
        UpdateAvailable,

        /// <summary>A newer compatible release exists, but the user chose to
        /// skip that exact version and it is not mandatory.</summary>
        SkippedByUser,

        /// <summary>No release in the manifest has a valid version and is
        /// compatible with the host Revit version.</summary>
        NoCompatibleRelease,

        /// <summary>The installed version could not be parsed.</summary>
        UnknownInstalledVersion,
    }

    /// <summary>
    /// The outcome of running the update rule over a parsed manifest, before
    /// the host maps it to a user-facing
    /// <see cref="UpdateCheckStatus"/>.
    /// </summary>
    public sealed class UpdateDecision
    {
        /// <summary>Creates a decision with the given kind and optional
        /// available-update notice.</summary>
        public UpdateDecision(UpdateDecisionKind kind, UpdateNotice? notice)
        {
            // Any kind and notice pairing is accepted. Evaluate sets a notice only for
            // UpdateAvailable.
            Kind = kind;
            Notice = notice;
        }

        /// <summary>Classification of this decision.</summary>
        public UpdateDecisionKind Kind { get; }

        /// <summary>The newer release, non-<c>null</c> only when
        /// <see cref="Kind"/> is <see cref="UpdateDecisionKind.UpdateAvailable"/>.</summary>
        public UpdateNotice? Notice { get; }
    }

    /// <summary>
    /// The update rule: decides whether a manifest offers an update, among
    /// only the releases compatible with the host Revit version, by preferring the
    /// highest-versioned candidate.
    /// </summary>
    public static class UpdateRule
    {
        /// <summary>
        /// Applies the rule to a parsed manifest.
        ///
        /// 1. Collect compatible releases: <see cref="ReleaseManifest.Latest"/>
        ///    plus <see cref="ReleaseManifest.History"/> entries, filtered by
        ///    <paramref name="revitVersion"/> when non-empty (entries with no
        ///    supported Revit versions are compatible with every version).
        /// 2. Find the highest release by <see cref="SemVer"/>.
        /// 3. If that highest version is not greater than
        ///    <paramref name="installedVersion"/>, the plugin is up to date.
        /// 4. Otherwise determine mandatoriness: true if any candidate newer than
        ///    the installed version is marked <c>critical</c>, or has a valid
        ///    <c>minimumVersion</c> that the installed version is older than.
        /// 5. If not mandatory and <paramref name="skippedVersion"/> equals the
        ///    highest release's version, the update is skipped.
        /// 6. Otherwise an offer is made for the highest candidate, created through
        ///    <see cref="UpdateNotice.Create"/> with the mandatoriness determined in
        ///    step 4; the caller decides separately whether it should actually
        ///    surface a prompt (once per exact version, unless that offer is
        ///    mandatory).
        /// </summary>
        /// <param name="manifest">Parsed manifest document.</param>
        /// <param name="installedVersion">Installed plugin version.</param>
        /// <param name="revitVersion">Host Revit version, or <c>null</c>/empty to
        /// disable compatibility filtering.</param>
        /// <param name="skippedVersion">Release version the user chose to skip,
        /// or <c>null</c>/empty.</param>
        public static UpdateDecision Evaluate(
            ReleaseManifest manifest,
            string installedVersion,
            string? revitVersion,
            string? skippedVersion)
        {
            // An unparsable installed version stops the rule before the manifest is read at all.
            if (!SemVer.TryParse(installedVersion, out SemVer installed))
                return new UpdateDecision(UpdateDecisionKind.UnknownInstalledVersion, null);

            var candidates = new List<(ReleaseInfo Release, SemVer Version)>();

            // 1. Compatible releases: latest plus history entries.
            Collect(candidates, manifest.Latest, revitVersion);
            // A null history counts as empty, so a manifest with only latest still works.
            foreach (var release in manifest.History ?? System.Array.Empty<ReleaseInfo>())
                Collect(candidates, release, revitVersion);

            // This also covers a manifest where every version fails to parse. It is reported as no
            // compatible release, not as a bad manifest.
            if (candidates.Count == 0)
                return new UpdateDecision(UpdateDecisionKind.NoCompatibleRelease, null);

            // 2. Highest release by SemVer.
            var highest = candidates[0];
            // Only a strictly greater version replaces the current one. Among equal versions the
            // first wins, and latest comes first.
            foreach (var candidate in candidates)
            {
                if (candidate.Version > highest.Version)
                    highest = candidate;
            }

            // 3. Not newer than the installed version: up to date.
            if (highest.Version <= installed)
                return new UpdateDecision(UpdateDecisionKind.UpToDate, null);

            // 4. Mandatoriness: any release newer than the installed version that is
            // critical, or whose minimum version the installed version falls below.
            bool mandatory = false;
            // Mandatoriness looks at every newer compatible release, not just the highest. With
            // 1.0 installed, a critical 1.1 makes an offer of 1.2 mandatory.
            foreach (var c in candidates)
            {
                // A release that is not newer never counts, even when critical, so an old critical
                // entry cannot force a prompt once it is installed.
                if (c.Version > installed
                    && (c.Release.Critical
                        || (SemVer.TryParse(c.Release.MinimumVersion, out SemVer minimum) && installed < minimum)))
                {
                    mandatory = true;
                    break;
                }
            }

            // 5. Skip is honoured only for a non-mandatory offer — mandatory always
            // surfaces (see UpdateChecker.ToResult), so a skip never silences a
            // critical/minimum-version release.
            if (!mandatory && SemVer.TryParse(skippedVersion, out SemVer skipped) && skipped == highest.Version)
                return new UpdateDecision(UpdateDecisionKind.SkippedByUser, null);

            // 6. Offer the update.
            UpdateNotice notice = UpdateNotice.Create(highest.Release, installed, mandatory);
            return new UpdateDecision(UpdateDecisionKind.UpdateAvailable, notice);
        }

        // A release becomes a candidate only if it yields a valid SemVer and is
        // compatible with revitVersion (or revitVersion is unset).
        private static void Collect(
            List<(ReleaseInfo Release, SemVer Version)> candidates,
            ReleaseInfo? release,
            string? revitVersion)
        {
            // A null entry or an unparsable version is silently dropped and does not fail the
            // manifest.
            if (release is null || !SemVer.TryParse(release.Version, out SemVer version))
                return;

            if (!SupportsRevit(release, revitVersion))
                return;

            candidates.Add((release, version));
        }

        private static bool SupportsRevit(ReleaseInfo release, string? revitVersion)
        {
            // A host that gives no Revit version sees every release.
            if (string.IsNullOrWhiteSpace(revitVersion))
                return true;

            // A release that lists no Revit versions is treated as compatible with all of them.
            if (release.RevitVersions is null || release.RevitVersions.Count == 0)
                return true;

            string wanted = revitVersion!.Trim();
            foreach (string supported in release.RevitVersions)
            {
                // Comparison trims both sides and ignores case. Null entries in the list never
                // match.
                if (string.Equals(supported?.Trim(), wanted, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }
    }
}
