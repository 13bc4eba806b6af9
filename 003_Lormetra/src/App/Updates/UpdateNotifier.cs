using System;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Updater;
using Localization;

namespace App.Updates;

/// <summary>
/// One-shot background update check. A found update is parked until <see cref="TakePendingResult" /> picks it up;
/// <see cref="IsDone" /> reports that the check has run.
/// </summary>
internal sealed class UpdateNotifier : IDisposable
{
    private readonly string _pluginName;
    private readonly Action<string> _log;
    private readonly UpdateChecker _checker;
    private readonly TimeSpan _startupDelay;
    /// <summary>
    /// One token source cancels both the startup and the manual checks.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    private UpdateCheckResult? _pending;
    /// <summary>
    /// 0 while the check is pending and 1 once it has run; it is only read and written through
    /// Volatile.
    /// </summary>
    private int _done;


    /// <param name="pluginName">Plugin name passed to the update checker.</param>
    /// <param name="log">Trace sink.</param>
    /// <param name="startupDelay">Delay before the startup check; default 30 s.</param>
    /// <param name="checker">Overrides the <see cref="UpdateChecker" />.</param>
    public UpdateNotifier(string pluginName, Action<string> log, TimeSpan? startupDelay = null, UpdateChecker? checker = null)
    {
        _pluginName = pluginName;
        _log = log;
        _startupDelay = startupDelay ?? TimeSpan.FromSeconds(30);
        _checker = checker ?? new UpdateChecker();
    }


    public bool IsDone()
    {
        return Volatile.Read(ref _done) == 1;
    }

    /// <summary>Fires the startup check once: the delayed query runs in the background; an available update is picked up via <see cref="TakePendingResult" />.</summary>
    /// <param name="installedVersion">The running plugin version used for the upgrade query.</param>
    /// <param name="revitVersion">Optional Revit version.</param>
    public void RunCheck(string installedVersion, string? revitVersion, bool enabled)
    {
        if (!enabled)
        {
            // With checks disabled the notifier is marked done at once, so pollers stop waiting.
            Volatile.Write(ref _done, 1);
            return;
        }

        // Fire-and-forget: CheckAsync catches every exception itself, so the discarded task never
        // faults unobserved.
        _ = CheckAsync(Options(installedVersion, revitVersion, false), _cts.Token);
    }


    /// <summary>
    /// Takes (and clears) a parked result of the startup check. <paramref name="done" /> tells whether the check has run.
    /// </summary>
    public UpdateCheckResult? TakePendingResult(out bool done)
    {
        done = IsDone();
        // The exchange hands a result out once even when polled from several threads.
        return Interlocked.Exchange(ref _pending, null);
    }


    /// <summary>Marks the given version as skipped for this plugin.</summary>
    public bool SkipVersion(string version)
    {
        return _checker.SkipVersion(_pluginName, version);
    }


    /// <summary>
    /// Manual check: forced and without the startup delay; cancelled by <see cref="Dispose" />.
    /// </summary>
    public Task<UpdateCheckResult> CheckForUpdateAsync(string installedVersion, string? revitVersion)
    {
        // Unlike the startup check, exceptions from this call reach the caller.
        return _checker.CheckAsync(Options(installedVersion, revitVersion, true), _cts.Token);
    }


    public void Dispose()
    {
        // The token source is cancelled but not disposed; cancelling twice does no harm.
        _cts.Cancel();
    }


    private async Task CheckAsync(UpdateCheckOptions options, CancellationToken ct)
    {
        try
        {
            // A zero or negative delay skips waiting.
            if (_startupDelay > TimeSpan.Zero)
                await Task.Delay(_startupDelay, ct).ConfigureAwait(false);

            var result = await _checker.CheckAsync(options, ct).ConfigureAwait(false);
            // Only an available update is parked; other statuses are only logged.
            if (result.Status == UpdateCheckStatus.UpdateAvailable)
                Interlocked.Exchange(ref _pending, result);

            _log(string.Format(StringTable.LookupString901(), result.Status, result.Failure));
        }
        catch (OperationCanceledException)
        {
            _log(StringTable.LookupString902());
        }
        catch (Exception e)
        {
            _log(StringTable.LookupString903() + e.Message);
        }
        finally
        {
            // Runs on cancel and on error too, so IsDone never stays false after the check ends.
            Volatile.Write(ref _done, 1); // one-shot: the check has run, whatever it concluded
        }
    }


    private UpdateCheckOptions Options(string installedVersion, string? revitVersion, bool force)
    {
        return new UpdateCheckOptions
        {
            PluginName = _pluginName,
            InstalledVersion = installedVersion,
            RevitVersion = revitVersion,
            Enabled = true,
            Force = force
        };
    }
}
