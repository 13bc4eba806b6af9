using System;

namespace Lormetra.Updater;

/// <summary>
/// Inputs for one host-setup update check.
/// </summary>
public sealed class UpdateCheckOptions {
	/// <summary>Plugin identity (e.g. "Lormetra.WhyHidden").</summary>
	public string PluginName { get; set; } = string.Empty;

	/// <summary>The currently installed SemVer version.</summary>
	public string InstalledVersion { get; set; } = string.Empty;

	/// <summary>The live Revit host version.</summary>
	public string RevitVersion { get; set; } = string.Empty;

	/// <summary>False turns the check into a no-op.</summary>
	public bool Enabled { get; set; } = true;

	/// <summary>Bypasses the schedule; a user action.</summary>
	public bool Force { get; set; }

	/// <summary>
	/// Manifest URL override. Null means the default location. See <see cref="ManifestLocation"/>.
	/// </summary>
	public string ManifestUrl { get; set; }

	/// <summary>Minimum age before a fresh check runs.</summary>
	public TimeSpan CheckInterval { get; set; } = TimeSpan.FromHours(24);

	/// <summary>Backoff after a failed check.</summary>
	public TimeSpan RetryInterval { get; set; } = TimeSpan.FromHours(6);

	/// <summary>Per-request HTTP timeout.</summary>
	public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(10);

	/// <summary>Manifest body cap in bytes.</summary>
	public int MaxResponseBytes { get; set; } = 256 * 1024;
}

/// <summary>
/// Outcome of a single update check.
/// </summary>
public sealed class UpdateCheckResult {
	/// <summary>
	/// Optional parameters default to a no-failure, no-notice, no-notify result for the simple
	/// statuses.
	/// </summary>
	public UpdateCheckResult(
		UpdateCheckStatus status,
		UpdateCheckFailure failure = UpdateCheckFailure.None,
		UpdateNotice notice = null,
		bool shouldNotify = false) {
		Status = status;
		Failure = failure;
		Notice = notice;
		ShouldNotify = shouldNotify;
	}

	public UpdateCheckStatus Status { get; }

	public UpdateCheckFailure Failure { get; }

	/// <summary>Populated only for <see cref="UpdateCheckStatus.UpdateAvailable"/>.</summary>
	public UpdateNotice Notice { get; }

	/// <summary>
	/// True only when the user should actually be shown the notice: a mandatory update, or
	/// an optional one that is new since the last notification.
	/// </summary>
	public bool ShouldNotify { get; }
}
