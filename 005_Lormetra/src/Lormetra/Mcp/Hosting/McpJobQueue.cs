using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Hosting
{
    /// <summary>
    /// The single place where connections reach Revit: connections enqueue
    /// work and wait, the <see cref="IMcpDispatcher"/> brings the main thread
    /// into <see cref="RunPending"/>.
    /// </summary>
    public sealed class McpJobQueue
    {
        private readonly IMcpDispatcher _dispatcher;
        private readonly Queue<Job> _jobs = new Queue<Job>();
        private readonly object _lock = new object();
        private bool _shutdown;

        internal McpJobQueue(IMcpDispatcher dispatcher)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException("dispatcher");
            // The dispatcher gets this queue at construction, so RequestRun can lead it into
            // RunPending.
            _dispatcher.Attach(this);
        }

        /// <summary>
        /// Runs queued jobs on the calling (main) thread, in order, until the
        /// queue is empty — jobs enqueued while running are included. Jobs
        /// whose start timeout or cancellation fired while they waited are
        /// skipped: they have already answered and must not touch Revit now.
        /// </summary>
        /// <returns>How many jobs were executed.</returns>
        public int RunPending(McpToolContext context)
        {
            int ran = 0;
            while (true)
            {
                Job job;
                // Only the dequeue holds the lock; work runs outside it, so connections can keep
                // enqueueing while a job is in Revit.
                lock (_lock)
                {
                    if (_jobs.Count == 0) break;
                    job = _jobs.Dequeue();
                }
                // Losing the race to a timeout, cancellation or shutdown means the caller already
                // has an answer, so this job is dropped and not counted.
                if (!job.TryStart()) continue;
                job.Run(context);
                ran++;
            }
            return ran;
        }

        /// <summary>
        /// Waits for the main thread: the returned task completes once
        /// <see cref="RunPending"/> ran the work. If the main thread has not
        /// started the work within <paramref name="startTimeout"/> the task
        /// fails with <i>Revit is busy</i>; if the call is cancelled the task
        /// is cancelled. Abandoned work is skipped when it is dispatched.
        /// </summary>
        internal Task<T> EnqueueAsync<T>(Func<McpToolContext, T> work, TimeSpan startTimeout, CancellationToken cancellationToken)
        {
            var job = new Job<T>(work);
            // Arming can complete the task synchronously when the token is already cancelled; that
            // case is handled on the next line.
            job.ArmDeadline(startTimeout, cancellationToken);
            if (job.Task.IsCompleted) return job.Task; // cancelled before the wait began

            lock (_lock)
            {
                // Checked under the same lock as Shutdown(), so no job can be queued after
                // Shutdown() has taken its copy.
                if (_shutdown)
                {
                    job.TryAbandon(ShuttingDownError());
                    return job.Task;
                }
                _jobs.Enqueue(job);
            }
            try { _dispatcher.RequestRun(); }
            // Requests refused outright: fail the job now. A job already
            // started does not count — its own outcome wins.
            catch (Exception ex) { job.TryAbandon(new McpErrorException(-32603, "Could not reach the Revit main thread: " + ex.Message)); }
            return job.Task;
        }

        /// <summary>
        /// Fails every still-waiting job. Called when the host stops: a job
        /// left there would block the main thread whenever it is dispatched
        /// later, keeping a connection from closing within the stop timeout.
        /// </summary>
        internal void Shutdown()
        {
            Job[] abandoned;
            lock (_lock)
            {
                // The flag is set before the copy so that later EnqueueAsync calls fail
                // immediately instead of queueing.
                _shutdown = true;
                abandoned = _jobs.ToArray();
                _jobs.Clear();
            }
            // Jobs are failed outside the lock; their continuations run asynchronously and cannot
            // re-enter the queue while it is held.
            foreach (var job in abandoned) job.TryAbandon(ShuttingDownError());
        }

        private static McpErrorException ShuttingDownError()
        {
            return new McpErrorException(-32005, "Revit or the plugin is shutting down.");
        }

        // Run-or-abandon is atomic per job: a late dispatch after an
        // abandoned wait skips the work. The loser of the compare-exchange
        // leaves the task alone.
        private abstract class Job
        {
            private const int Pending = 0, Started = 1, Abandoned = 2;
            private int _state = Pending;
            private CancellationTokenSource _timeout;
            private CancellationTokenSource _deadline;
            private CancellationTokenRegistration _registration;

            public abstract void Run(McpToolContext context);
            protected abstract void SetException(Exception error);
            protected abstract void SetCanceled(CancellationToken cancellationToken);

            /// <summary>
            /// Arms the fail-safe: after <paramref name="startTimeout"/> the
            /// task fails with <i>Revit is busy</i>; when the client cancels,
            /// the task is cancelled. Cancellation requested before the
            /// deadline exists aborts immediately — no source, no timer.
            /// </summary>
            public void ArmDeadline(TimeSpan startTimeout, CancellationToken cancellationToken)
            {
                // No token source has been made on this path, so ReleaseDeadline only disposes the
                // default registration and null sources.
                if (cancellationToken.IsCancellationRequested) { TryCancel(cancellationToken); return; }
                var timeout = new CancellationTokenSource(startTimeout);
                var deadline = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);
                _timeout = timeout;
                _deadline = deadline;
                // Register may run the callback immediately if the linked token is already
                // cancelled; the compare-exchange still admits only one outcome.
                _registration = deadline.Token.Register(() =>
                {
                    // Client cancellation is checked first, so when both fire the task ends as
                    // cancelled and not as busy.
                    if (cancellationToken.IsCancellationRequested) TryCancel(cancellationToken);
                    else TryAbandon(new McpErrorException(McpErrorCodes.Busy, ToolBusy.Message));
                });
            }

            /// <returns>True when the work may run now.</returns>
            public bool TryStart()
            {
                // Only the first move out of Pending wins; after Started, a late timer callback
                // leaves the task alone.
                if (Interlocked.CompareExchange(ref _state, Started, Pending) != Pending) return false;
                ReleaseDeadline();
                return true;
            }

            public void TryAbandon(Exception error)
            {
                if (Interlocked.CompareExchange(ref _state, Abandoned, Pending) != Pending) return;
                ReleaseDeadline();
                SetException(error);
            }

            private void TryCancel(CancellationToken cancellationToken)
            {
                if (Interlocked.CompareExchange(ref _state, Abandoned, Pending) != Pending) return;
                ReleaseDeadline();
                SetCanceled(cancellationToken);
            }

            private void ReleaseDeadline()
            {
                // Disposing the registration waits for a callback that is already running on
                // another thread, so these sources are not disposed while that callback still uses
                // them.
                _registration.Dispose();
                _deadline?.Dispose();
                _timeout?.Dispose();
            }
        }

        private sealed class Job<T> : Job
        {
            private readonly Func<McpToolContext, T> _work;
            private readonly TaskCompletionSource<T> _completion =
                new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Job(Func<McpToolContext, T> work) { _work = work; }

            public Task<T> Task { get { return _completion.Task; } }

            public override void Run(McpToolContext context)
            {
                // Exceptions from the work go to the caller's task, so one failing job does not
                // stop RunPending from running the rest.
                try { _completion.TrySetResult(_work(context)); }
                catch (Exception error) { _completion.TrySetException(error); }
            }

            protected override void SetException(Exception error) { _completion.TrySetException(error); }
            protected override void SetCanceled(CancellationToken cancellationToken) { _completion.TrySetCanceled(cancellationToken); }
        }
    }
}
