using System;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Updater;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Per-plugin update-check scaffolding: one <see cref="UpdateChecker"/> per
/// instance and a delayed one-shot check whose result is kept until taken.
/// </summary>
internal sealed class UpdateScheduler : IDisposable
{
    /// <summary>
    /// Stays exactly as passed in; every check's options carry it and the skip-version call uses
    /// it.
    /// </summary>
    private readonly string _pluginName;
    private readonly Action<string> _log;
    private readonly UpdateChecker _checker;
    private readonly TimeSpan _startupDelay;
    /// <summary>
    /// Dispose cancels this source, ending both the startup delay and any in-flight check.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Written from a thread-pool continuation and read from the caller's thread, so it is only
    /// touched through Interlocked.
    /// </summary>
    private UpdateCheckResult? _pending;
    /// <summary>
    /// 0 while a check is pending or running, 1 once it has finished, failed, been cancelled or was
    /// never armed.
    /// </summary>
    private int _done;

    public UpdateScheduler(string pluginName, System.Action<string> log,
        System.TimeSpan? startupDelay = null, UpdateChecker? checker = null)
    {
        _pluginName = pluginName;
        _log = log;
        // Null means the default 30-second delay; zero or a negative span skips the delay
        // entirely.
        _startupDelay = startupDelay ?? System.TimeSpan.FromSeconds(30);
        _checker = checker ?? new();
    }

    public bool IsDone =>
        System.Threading.Volatile.Read(ref _done) == 1;

    /// <inheritdoc/>
    public void Dispose() => _cts.Cancel();

    /// <summary>
    /// Arms the one-shot check. The delay is a <c>Task.Delay</c>, not UI-thread work.
    /// </summary>
    /// <param name="checkUpdates">False: mark done, arm nothing.</param>
    public void RunCheck(string installedVersion, string revitVersion, bool checkUpdates)
    {
        // With checks turned off nothing is scheduled, but callers polling IsDone still see
        // completion.
        if (!checkUpdates)
        {
            System.Threading.Volatile.Write(ref _done, 1);
            return;
        }

        // Fire-and-forget: CheckOnceAsync catches every exception itself, so none goes unobserved.
        _ = CheckOnceAsync(Options(installedVersion, revitVersion, force: false), _cts.Token);
    }

    private async Task CheckOnceAsync(
        UpdateCheckOptions options, CancellationToken ct)
    {
        try
        {
            if (_startupDelay > System.TimeSpan.Zero)
                await Task.Delay(_startupDelay, ct).ConfigureAwait(false);

            var result = await _checker.CheckAsync(options, ct)
                .ConfigureAwait(false);
            // Only an available update is kept; up-to-date and failed results are logged and
            // dropped.
            if (result.Status == UpdateCheckStatus.UpdateAvailable)
            {
                System.Threading.Interlocked.Exchange(ref _pending, result);
            }

            // Logs status and failure for every result that comes back, not only for available
            // updates.
            _log(string.Format(StringTable.StringResource32(), result.Status, result.Failure));
        }
        catch (System.OperationCanceledException) { _log(StringTable.StringResource33()); }
        catch (System.Exception ex) { _log(StringTable.StringResource34() + ex.Message); }
        finally { System.Threading.Volatile.Write(ref _done, 1); }
    }

    /// <summary>
    /// Take-and-clear: returns the pending result once, then never again.
    /// </summary>
    public UpdateCheckResult? TakePending(out bool isDone)
    {
        isDone = IsDone;
        // Reads and clears in one atomic step, so two callers can never both receive the same
        // result.
        return System.Threading.Interlocked.Exchange(ref _pending, null);
    }

    /// <summary>The "Skip this version" link. Delegates to the SDK.</summary>
    public bool SkipVersion(string version) =>
        _checker.SkipVersion(_pluginName, version);

    /// <summary>
    /// The only path that ever sets <c>Force</c>. Returns the result
    /// without storing it in <see cref="_pending"/>.
    /// </summary>
    public Task<UpdateCheckResult> CheckAsync(
        string installedVersion, string revitVersion)
    {
        // A forced check shares the cancellation source, so disposing the scheduler cancels it
        // too.
        return _checker.CheckAsync(
            Options(installedVersion, revitVersion, force: true),
            _cts.Token);
    }

    /// <summary>
    /// The setting that points the checks at another manifest address (https, or http on this
    /// machine); unset, the Updater asks the vendor's host.
    /// </summary>
    internal const string ManifestUrlVariable = "LORMETRA_UPDATE_MANIFEST_URL";

    /// <summary>
    /// Enabled is always true; turning checks off is handled before this point, in RunCheck.
    /// </summary>
    private UpdateCheckOptions Options(
        string installedVersion, string revitVersion, bool force) => new()
        {
            PluginName = _pluginName,
            InstalledVersion = installedVersion,
            RevitVersion = revitVersion,
            Force = force,
            Enabled = true,
            ManifestUrl = System.Environment.GetEnvironmentVariable(ManifestUrlVariable),
        };
}
