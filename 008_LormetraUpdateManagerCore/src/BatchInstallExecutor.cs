using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.UpdateManager.Core;

/// <summary>One row update from <see cref="BatchInstallExecutor"/>; Outcome is set once msiexec has exited.</summary>
public sealed class BatchInstallProgress
{
    public BatchInstallProgress(int itemIndex, BatchInstallItemState state, MsiExitOutcome? outcome)
    {
        ItemIndex = itemIndex;
        State = state;
        Outcome = outcome;
    }

    public int ItemIndex { get; }

    public BatchInstallItemState State { get; }

    public MsiExitOutcome? Outcome { get; }
}

/// <summary>Counts for the summary banner; verification failures count as failed.</summary>
public sealed class BatchInstallSummary
{
    public BatchInstallSummary(int succeededCount, int failedCount, int cancelledCount, bool rebootRequired)
    {
        SucceededCount = succeededCount;
        FailedCount = failedCount;
        CancelledCount = cancelledCount;
        RebootRequired = rebootRequired;
    }

    public int SucceededCount { get; }

    public int FailedCount { get; }

    public int CancelledCount { get; }

    public bool RebootRequired { get; }
}

/// <summary>
/// Runs a validated install job in the elevated worker, item by item: copy the MSI into the
/// protected package folder while hashing it, re-check the staged copy (SHA-256 and signature),
/// run msiexec on it and map the exit code.
/// </summary>
public sealed class BatchInstallExecutor
{
    private readonly string _packageRoot;
    private readonly Func<string, AuthenticodeResult>? _authVerifier;
    private readonly Func<string, CancellationToken, Task<int>> _runMsiexec;

    public BatchInstallExecutor(string packageRoot)
        : this(packageRoot, null, null)
    {
    }

    /// <summary>Tests pass their own signature check and msiexec runner (arguments in, exit code out).</summary>
    internal BatchInstallExecutor(
        string packageRoot,
        Func<string, AuthenticodeResult>? authVerifier,
        Func<string, CancellationToken, Task<int>>? runMsiexec)
    {
        _packageRoot = packageRoot;
        _authVerifier = authVerifier;
        _runMsiexec = runMsiexec ?? RunMsiexecAsync;
    }

    public async Task<BatchInstallSummary> ExecuteAsync(InstallJob job, IProgress<BatchInstallProgress>? progress, CancellationToken cancellationToken)
    {
        var stager = new ProtectedPackageStager(_packageRoot);
        int succeeded = 0, failed = 0, cancelled = 0;
        var rebootRequired = false;

        for (var index = 0; index < job.Items.Count; index++)
        {
            var item = job.Items[index];
            if (cancellationToken.IsCancellationRequested)
            {
                cancelled++;
                progress?.Report(new BatchInstallProgress(index, BatchInstallItemState.Cancelled, null));
                continue;
            }

            progress?.Report(new BatchInstallProgress(index, BatchInstallItemState.Verifying, null));
            // The staged copy is what msiexec runs, so it is the file checked again.
            var status = stager.TryStage(item, out var stagedPath);
            if (status == PreInstallVerificationStatus.Valid)
            {
                status = InstallJobPlanner.VerifyJobItemBeforeInstall(item.WithMsiPath(stagedPath), _authVerifier);
            }

            if (status != PreInstallVerificationStatus.Valid)
            {
                ProtectedPackageStager.TryDelete(stagedPath);
                failed++;
                progress?.Report(new BatchInstallProgress(index, BatchInstallItemState.VerificationFailed, null));
                continue;
            }

            progress?.Report(new BatchInstallProgress(index, BatchInstallItemState.Installing, null));
            var arguments = MsiArgumentBuilder.BuildInstallArguments(stagedPath, item.LogPath, item.TargetRevitYears, job.AgentModePresent);
            var outcome = MsiExitCodeMapper.Map(await _runMsiexec(arguments, cancellationToken).ConfigureAwait(false));
            ProtectedPackageStager.TryDelete(stagedPath);

            BatchInstallItemState state;
            if (outcome.IsSuccess)
            {
                succeeded++;
                rebootRequired |= outcome.RebootRequired;
                state = outcome.RebootRequired ? BatchInstallItemState.SucceededRebootRequired : BatchInstallItemState.Succeeded;
            }
            else if (outcome.Kind == MsiOutcomeKind.CancelledByUser)
            {
                cancelled++;
                state = BatchInstallItemState.Cancelled;
            }
            else
            {
                failed++;
                state = BatchInstallItemState.Failed;
            }

            progress?.Report(new BatchInstallProgress(index, state, outcome));
        }

        return new BatchInstallSummary(succeeded, failed, cancelled, rebootRequired);
    }

    private static async Task<int> RunMsiexecAsync(string arguments, CancellationToken cancellationToken)
    {
        // msiexec is taken from the system folder, never from the search path.
        using var process = Process.Start(new ProcessStartInfo
        {
            FileName = Path.Combine(Environment.SystemDirectory, "msiexec.exe"),
            Arguments = arguments,
            UseShellExecute = false,
        }) ?? throw new InvalidOperationException("msiexec did not start.");
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        return process.ExitCode;
    }
}
