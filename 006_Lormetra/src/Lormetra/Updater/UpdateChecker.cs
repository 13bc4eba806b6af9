namespace Lormetra.Updater
{
    /// <summary>
    /// Reusable auto-update manifest checker for independently installed Lormetra
    /// plugins. Owns the whole check lifecycle — schedule gating, environment
    /// disable, fetch, validation, the update rule, the 24h/6h schedule and the
    /// per-plugin skip.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This checker deliberately stops at a <see cref="UpdateCheckResult"/> with
    /// durable state; per-product UX classification and presentation (dialog,
    /// ribbon, etc.) stay outside this class.
    /// </para>
    /// <para>
    /// Install integrity has two layers, kept separate on purpose:
    ///
    /// <list type="number">
    /// <item>
    ///   <b>Manifest authenticity</b> comes from transport, because the file is
    ///   unsigned. Pass an <em>exact, reviewed</em> HTTPS URL.
    /// </item>
    /// <item>
    ///   <b>The installer</b> is verified, because the consumer downloads it from
    ///   a host the manifest names. Release notices expose <c>downloadUrl</c>,
    ///   <c>sha256</c> and <c>fileName</c>: compare the bytes you read against
    ///   <c>sha256</c> and reject anything that does not match.
    /// </item>
    /// </list>
    ///
    /// Mandatory releases ignore a user's skip, so a skip never silences a
    /// critical release.
    /// </para>
    /// </remarks>
    public sealed class UpdateChecker
    {
        /// <summary>
        /// Environment variable that disables update checks entirely, e.g. for
        /// offline or air-gapped installs.
        /// </summary>
        public const string DisableEnvironmentVariable = "LORMETRA_DISABLE_UPDATE_CHECK";

        private readonly UpdateStateStore _store;
        /// <summary>
        /// When this is null, FetchAsync receives null for the handler.
        /// </summary>
        private readonly System.Net.Http.HttpMessageHandler? _handler; // internal seam for tests
        private readonly System.Func<System.DateTime> _utcNow;
        private readonly System.Func<string, string?> _getEnvironmentVariable;

        /// <summary>
        /// Create a checker using the default per-user state location and real
        /// OS services (UTC clock, process environment).
        /// </summary>
        public UpdateChecker()
            : this(null, null, null, null)
        {
        }

        /// <summary>
        /// Create a checker reading and persisting its per-plugin state under
        /// <paramref name="store"/>'s directory. A <c>null</c> store uses the
        /// default per-user location.
        /// </summary>
        /// <param name="store">State store to use, or <c>null</c> for the
        /// default per-user location.</param>
        public UpdateChecker(UpdateStateStore? store)
            : this(store, null, null, null)
        {
        }

        /// <summary>
        /// Internal test seam: injects the HTTP handler, clock, and
        /// environment-variable source so the full check lifecycle can be
        /// exercised without network or real time. <c>null</c> arguments keep
        /// the corresponding default.
        /// </summary>
        internal UpdateChecker(
            UpdateStateStore? store,
            System.Net.Http.HttpMessageHandler? handler,
            System.Func<System.DateTime>? utcNow,
            System.Func<string, string?>? getEnvironmentVariable)
        {
            // Each argument left null falls back to the real default: the per-user store,
            // DateTime.UtcNow and the process environment.
            _store = store ?? new UpdateStateStore();
            _handler = handler;
            _utcNow = utcNow ?? (() => System.DateTime.UtcNow);
            _getEnvironmentVariable = getEnvironmentVariable ?? System.Environment.GetEnvironmentVariable;
        }

        /// <summary>
        /// Run one update check on the thread pool. Never throws and never returns
        /// null: every failure, however it arises, comes back as a
        /// <see cref="UpdateCheckResult"/> with an appropriate
        /// <see cref="UpdateCheckStatus"/>.
        /// </summary>
        /// <param name="options">Check options for this run.</param>
        /// <param name="cancellationToken">Cancels the network fetch.</param>
        public System.Threading.Tasks.Task<UpdateCheckResult> CheckAsync(
            UpdateCheckOptions options,
            System.Threading.CancellationToken cancellationToken = default)
        {
            // Task.Run moves the whole check, including synchronous file I/O in the store, off the
            // caller's thread. RunSafeAsync turns every exception into a result.
            return System.Threading.Tasks.Task.Run(() => RunSafeAsync(options, cancellationToken));
        }

        /// <summary>
        /// Record that the user chose to skip <paramref name="version"/> for
        /// <paramref name="pluginName"/>, so later checks stop offering it.
        /// Mandatory releases ignore the skip.
        /// </summary>
        /// <param name="pluginName">Plugin name, validated with
        /// <see cref="ManifestLocation.IsValidPluginName"/>.</param>
        /// <param name="version">Version to skip; must parse as a
        /// <see cref="SemVer"/>.</param>
        /// <returns><c>true</c> when the skip was durably recorded; <c>false</c>
        /// for an invalid plugin name or version, or when persisting failed.</returns>
        public bool SkipVersion(string? pluginName, string? version)
        {
            // The name check and the parse both happen before the store is touched, so an invalid
            // request never reads or writes a file.
            if (!ManifestLocation.IsValidPluginName(pluginName) || !SemVer.TryParse(version, out SemVer parsed))
                return false;

            // Load then Save keeps the other fields of the state intact. Only the skipped version
            // changes.
            UpdateState state = _store.Load(pluginName!);
            // The canonical form is stored, so a skip of "v1.2" matches a later "1.2.0".
            state.SkippedVersion = parsed.ToString();
            return _store.Save(pluginName!, state);
        }

        // The public contract is "never throws", so any exception escaping the
        // check is turned into a result value here.
        private async System.Threading.Tasks.Task<UpdateCheckResult> RunSafeAsync(
            UpdateCheckOptions? options,
            System.Threading.CancellationToken ct)
        {
            // The task awaited here always completes with a result value, so CheckAsync's task
            // never faults.
            try
            {
                return await RunAsync(options, ct).ConfigureAwait(false);
            }
            catch (System.OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Keep Cancelled rather than folding it into the generic Failed below.
                return new UpdateCheckResult(UpdateCheckStatus.Cancelled);
            }
            catch (System.Exception)
            {
                // Failures that are already expected come back as values from RunAsync. This catch
                // covers only exceptions that escape.
                return new UpdateCheckResult(UpdateCheckStatus.Failed, UpdateCheckFailure.Unexpected);
            }
        }

        private async System.Threading.Tasks.Task<UpdateCheckResult> RunAsync(
            UpdateCheckOptions? options,
            System.Threading.CancellationToken ct)
        {
            // 0. Options are the caller's input, not trusted data, so a null or
            // malformed one must report, never throw. This check precedes
            // everything else: Disabled only means something when there is an
            // options value to consult.
            if (options is null)
                return new UpdateCheckResult(UpdateCheckStatus.InvalidOptions);

            // The environment switch overrides Enabled = true, so a machine can opt out without
            // each plugin's own setting.
            if (!options.Enabled || ManifestHttpClient.IsDisabledByEnvironment(_getEnvironmentVariable))
                return new UpdateCheckResult(UpdateCheckStatus.Disabled);

            // An unusable URL or installed version is reported as InvalidOptions and is not
            // counted as an attempt, so it never throttles later checks.
            if (!ManifestLocation.TryBuild(options.PluginName, options.ManifestUrl, out System.Uri? manifestUri)
                || !SemVer.TryParse(options.InstalledVersion, out SemVer installed))
            {
                return new UpdateCheckResult(UpdateCheckStatus.InvalidOptions);
            }

            // This is the last cancellation point before state is read. After the fetch begins,
            // cancellation surfaces as an exception from FetchAsync.
            ct.ThrowIfCancellationRequested();

            // A missing or corrupt state file loads as fresh state, which makes the check due at
            // once.
            UpdateState state = _store.Load(options.PluginName);
            // The clock is read once, so LastCheckUtc and LastAttemptUtc get the identical
            // instant.
            System.DateTime now = _utcNow();

            // Force bypasses only the schedule. The options and disable checks above still apply.
            if (!options.Force && !UpdateSchedule.IsDue(state, now, options.CheckInterval, options.RetryInterval))
                return new UpdateCheckResult(UpdateCheckStatus.NotDue);

            // From here every path counts as an attempt, so the retry interval
            // throttles retries after transport, HTTP, and manifest failures.
            (string json, UpdateCheckFailure failure) = await ManifestHttpClient.FetchAsync(
                manifestUri!,
                options.PluginName,
                installed.ToString(),
                options.RequestTimeout,
                options.MaxResponseBytes,
                _handler,
                ct).ConfigureAwait(false);

            ReleaseManifest? manifest = null;
            // Parsing runs only after a clean fetch, so the first failure reason is the one kept.
            if (failure == UpdateCheckFailure.None && !ManifestParser.TryParse(json, out manifest))
                failure = UpdateCheckFailure.BadManifest;

            // The null test is kept even when failure is None, so a parser that returns true
            // without a manifest is still reported as a failure.
            if (failure != UpdateCheckFailure.None || manifest is null)
            {
                // Only the attempt time moves on failure. LastCheckUtc stays old, so the shorter
                // retry interval governs the next try.
                state.LastAttemptUtc = now;
                // The return value of Save is ignored. An unwritable store only means the schedule
                // is not throttled.
                _store.Save(options.PluginName, state);
                return new UpdateCheckResult(UpdateCheckStatus.Failed, failure);
            }

            state.LastCheckUtc = now;
            state.LastAttemptUtc = now;
            // This records latest.version even when a history entry is the one offered.
            state.LastSeenLatest = manifest.Latest.Version;

            // installed.ToString() hands the rule the canonical form. Evaluate parses it again,
            // and that parse cannot fail.
            UpdateCheckResult result = ToResult(
                UpdateRule.Evaluate(manifest, installed.ToString(), options.RevitVersion, state.SkippedVersion),
                state);

            // The notified version is updated before saving. A ShouldNotify of false leaves it
            // unchanged.
            if (result.ShouldNotify && result.Notice is not null)
                state.LastNotifiedVersion = result.Notice.Version;

            // Save runs for every successful fetch, so LastCheckUtc advances even when the outcome
            // is up to date or skipped.
            _store.Save(options.PluginName, state);
            return result;
        }

        private static UpdateCheckResult ToResult(UpdateDecision decision, UpdateState state)
        {
            switch (decision.Kind)
            {
                case UpdateDecisionKind.UpdateAvailable:
                    // A mandatory update is always re-surfaced; any other offer is
                    // surfaced only when that exact version was not offered before.
                    if (decision.Notice is not null)
                    {
                        UpdateNotice notice = decision.Notice;
                        // Both sides are parsed before comparing, so "1.2" and "1.2.0" count as
                        // the same offer. An unparsable stored value means "never offered".
                        bool offeredBefore = SemVer.TryParse(state.LastNotifiedVersion, out SemVer prev)
                            && SemVer.TryParse(notice.Version, out SemVer current)
                            && prev == current;
                        bool shouldNotify = notice.IsMandatory || !offeredBefore;
                        return new UpdateCheckResult(UpdateCheckStatus.UpdateAvailable, UpdateCheckFailure.None, notice, shouldNotify);
                    }
                    // An UpdateAvailable decision without a notice falls through to UpToDate.
                    break;

                case UpdateDecisionKind.SkippedByUser:
                    return new UpdateCheckResult(UpdateCheckStatus.SkippedByUser);

                case UpdateDecisionKind.NoCompatibleRelease:
                    return new UpdateCheckResult(UpdateCheckStatus.NoCompatibleRelease);

                case UpdateDecisionKind.UnknownInstalledVersion:
                    // This does not happen from RunAsync, because the installed version was parsed
                    // before the rule ran.
                    return new UpdateCheckResult(UpdateCheckStatus.InvalidOptions);
            }

            return new UpdateCheckResult(UpdateCheckStatus.UpToDate);
        }
    }
}
