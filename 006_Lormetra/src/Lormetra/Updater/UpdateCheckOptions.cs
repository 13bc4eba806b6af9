namespace Lormetra.Updater
{
    /// <summary>
    /// Options for one <see cref="UpdateChecker.CheckAsync"/> run.
    /// </summary>
    public sealed class UpdateCheckOptions
    {
        /// <summary>Plugin <see cref="ReleaseManifest.PluginName"/>.</summary>
        public string PluginName { get; init; } = string.Empty;

        /// <summary>Installed version, parsed as <see cref="SemVer"/>.</summary>
        public string InstalledVersion { get; init; } = string.Empty;

        /// <summary>
        /// Exact manifest URL. <c>null</c>/empty means no caller address, in which
        /// case the product's built-in URL is used instead.
        /// </summary>
        public string? ManifestUrl { get; init; }

        /// <summary>
        /// Host Revit version, e.g. <c>"2025"</c>. Releases whose
        /// <see cref="ReleaseInfo.RevitVersions"/> do not include this are
        /// skipped; <c>null</c>/empty disables that filter.
        /// </summary>
        public string? RevitVersion { get; init; }

        /// <summary>When <c>false</c> (the default) the 24h/6h schedule applies.</summary>
        public bool Force { get; init; }

        /// <summary>When <c>false</c>, the check is skipped outright (returns
        /// <see cref="UpdateCheckStatus.Disabled"/>).</summary>
        public bool Enabled { get; init; } = true;

        /// <summary>How long to wait between successful checks. Defaults to 24 hours.</summary>
        public System.TimeSpan CheckInterval { get; init; } = System.TimeSpan.FromHours(24);

        /// <summary>How long to wait before retrying after a failed attempt. Defaults
        /// to 6 hours so an offline host is not re-checked on every document change.</summary>
        public System.TimeSpan RetryInterval { get; init; } = System.TimeSpan.FromHours(6);

        /// <summary>Timeout for the fetch. Defaults to 10 seconds.</summary>
        public System.TimeSpan RequestTimeout { get; init; } = System.TimeSpan.FromSeconds(10);

        /// <summary>Cap on the response body. Defaults to 256 KiB.</summary>
        public int MaxResponseBytes { get; init; } = ManifestHttpClient.DefaultMaxResponseBytes;
    }
}
