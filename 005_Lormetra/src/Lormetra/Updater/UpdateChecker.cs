using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.Updater;

/// <summary>
/// Coordinates one update check: honors disable toggles and throttling, fetches the
/// manifest, applies the policy, and persists per-plugin state.
/// </summary>
public sealed partial class UpdateChecker {
	/// <summary>Environment variable that disables update checks.</summary>
	public const string DisableEnvironmentVariable = "LORMETRA_DISABLE_UPDATE_CHECK";

	private readonly UpdateStateStore _store;
	private readonly HttpMessageHandler _handler;
	private readonly Func<DateTime> _utcNow;
	private readonly Func<string, string> _getEnvironmentVariable;

	public UpdateChecker()
		: this(null, null, null, null) {
	}

	/// <param name="store">State store; null uses the per-user default.</param>
	public UpdateChecker(UpdateStateStore store)
		: this(store, null, null, null) {
	}

	/// <summary>Test seam: injects the HTTP handler, clock and environment source.</summary>
	internal UpdateChecker(
		UpdateStateStore store,
		HttpMessageHandler handler,
		Func<DateTime> utcNow,
		Func<string, string> getEnvironmentVariable) {
		// Each missing dependency falls back to the live default: per-user store, wall clock and
		// process environment.
		_store = store ?? new UpdateStateStore();
		_handler = handler;
		_utcNow = utcNow ?? (() => DateTime.UtcNow);
		_getEnvironmentVariable = getEnvironmentVariable ?? ((Func<string, string>)Environment.GetEnvironmentVariable);
	}

	/// <summary>
	/// Runs one stateful check on a thread-pool thread.
	/// </summary>
	public Task<UpdateCheckResult> CheckAsync(UpdateCheckOptions options, CancellationToken cancellationToken = default) {
		// Task.Run keeps the network and file work off the caller's thread, such as the Revit UI
		// thread.
		return Task.Run(() => RunSafeAsync(options, cancellationToken));
	}

	/// <summary>Records an explicit "skip this version" for the plugin. Returns true on success.</summary>
	public bool SkipVersion(string pluginName, string version) {
		// The skipped version is stored in its normalized ToString form, so "v2.1" and "2.1.0"
		// record the same value.
		if (!ManifestLocation.IsValidPluginName(pluginName) || !SemVer.TryParse(version, out SemVer parsed)) {
			return false;
		}

		UpdateState state = _store.Load(pluginName);
		state.SkippedVersion = parsed.ToString();
		return _store.Save(pluginName, state);
	}

	private async Task<UpdateCheckResult> RunAsync(UpdateCheckOptions options, CancellationToken ct) {
		if (options == null) {
			return new UpdateCheckResult(UpdateCheckStatus.InvalidOptions);
		}

		if (!options.Enabled || ManifestHttpClient.IsDisabledByEnvironment(_getEnvironmentVariable)) {
			return new UpdateCheckResult(UpdateCheckStatus.Disabled);
		}

		if (!ManifestLocation.TryBuild(options.PluginName, options.ManifestUrl, out Uri url)
			|| !SemVer.TryParse(options.InstalledVersion, out SemVer installed)) {
			return new UpdateCheckResult(UpdateCheckStatus.InvalidOptions);
		}

		// Cancellation is checked only after the cheap validation, before any state is read.
		ct.ThrowIfCancellationRequested();
		UpdateState state = _store.Load(options.PluginName);
		DateTime now = _utcNow();
		// Force skips only the schedule; the disable toggles above still apply.
		if (!options.Force && !UpdateSchedule.IsDue(state, now, options.CheckInterval, options.RetryInterval)) {
			return new UpdateCheckResult(UpdateCheckStatus.NotDue);
		}

		(string body, UpdateCheckFailure failure) = await ManifestHttpClient.FetchAsync(
			url,
			options.PluginName,
			installed.ToString(),
			options.RequestTimeout,
			options.MaxResponseBytes,
			_handler,
			ct)
			.ConfigureAwait(false);

		ReleaseManifest manifest = null;
		if (failure == UpdateCheckFailure.None && !ManifestParser.TryParse(body, out manifest)) {
			failure = UpdateCheckFailure.BadManifest;
		}

		// On failure only LastAttemptUtc moves, so the retry interval applies while LastCheckUtc
		// keeps its last successful value.
		if (failure != UpdateCheckFailure.None || manifest == null) {
			// Record the attempt for the retry window.
			state.LastAttemptUtc = now;
			_store.Save(options.PluginName, state);
			return new UpdateCheckResult(UpdateCheckStatus.Failed, failure);
		}

		state.LastCheckUtc = now;
		state.LastAttemptUtc = now;
		state.LastSeenLatest = manifest.Latest.Version;

		// The normalized installed version is passed so the rule sees the same form SkipVersion
		// stores.
		UpdateDecision decision = UpdateRule.Evaluate(manifest, installed.ToString(), options.RevitVersion, state.SkippedVersion);
		UpdateCheckResult result = ToResult(decision, state);
		if (result.ShouldNotify && result.Notice != null) {
			// Only an update the user is told about is recorded as notified.
			state.LastNotifiedVersion = result.Notice.Version;
		}

		_store.Save(options.PluginName, state);
		return result;
	}

	private static UpdateCheckResult ToResult(UpdateDecision decision, UpdateState state) {
		switch (decision.Kind) {
			case UpdateDecisionKind.UpdateAvailable:
				// An update with no notice is reported as UpToDate via the fall-through.
				if (decision.Notice == null) {
					break;
				}

				UpdateNotice notice = decision.Notice;
				// Mandatory, OR new since the last recorded notification.
				bool wasLastNotified = SemVer.TryParse(state.LastNotifiedVersion, out SemVer lastNotified)
					&& SemVer.TryParse(notice.Version, out SemVer noticeVersion)
					&& lastNotified == noticeVersion;
				// A stored value that fails to parse counts as never notified, so the user is told
				// again.
				bool shouldNotify = notice.IsMandatory || !wasLastNotified;
				return new UpdateCheckResult(UpdateCheckStatus.UpdateAvailable, UpdateCheckFailure.None, notice, shouldNotify);
			case UpdateDecisionKind.SkippedByUser:
				return new UpdateCheckResult(UpdateCheckStatus.SkippedByUser);
			case UpdateDecisionKind.NoCompatibleRelease:
				return new UpdateCheckResult(UpdateCheckStatus.NoCompatibleRelease);
			case UpdateDecisionKind.UnknownInstalledVersion:
				// Defensive only: options are pre-validated, so this cannot happen.
				return new UpdateCheckResult(UpdateCheckStatus.InvalidOptions);
		}

		return new UpdateCheckResult(UpdateCheckStatus.UpToDate);
	}
}
