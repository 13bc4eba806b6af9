using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Hosting
{
    /// <summary>
    /// Hands work to Revit's main thread and gives it back to the calling thread.
    /// The queue is the main thread's only view of the server.
    /// </summary>
    public sealed class McpJobQueue
    {
        private readonly IMcpDispatcher _dispatcher;
        private readonly Queue<Job> _jobs = new Queue<Job>();
        private readonly object _lock = new object();
        private bool _shutdown;

        internal McpJobQueue(IMcpDispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            _dispatcher = dispatcher;
            _dispatcher.Attach(this);
        }

        /// <summary>
        /// Runs the queued jobs; called on Revit's main thread with its own context. Returns
        /// the number of jobs actually run, abandoned ones excluded, so a shell can tell a
        /// tick that did real work from one that found the entry already dead.
        /// </summary>
        public int RunPending(McpToolContext context)
        {
            // Keeps going until the queue is empty, including jobs that were added while this loop
            // was running.
            int run = 0;
            while (true)
            {
                Job job;
                lock (_lock)
                {
                    if (_jobs.Count == 0)
                    {
                        return run;
                    }

                    job = _jobs.Dequeue();
                }

                // An entry whose caller has already given up must not run at all. Taken
                // outside the queue lock.
                if (job.TryStart())
                {
                    // Runs outside the lock, so callers on other threads can keep enqueuing while
                    // the work runs.
                    job.Run(context);
                    run++;
                }
            }
        }

        /// <summary>
        /// Queues one unit of work and waits for it to finish. The completion source is
        /// created with RunContinuationsAsynchronously, so the awaiter resumes on the
        /// thread pool and the Revit main thread is never handed any caller's continuation.
        /// If nothing runs the work within the start timeout or the token is cancelled
        /// first, the caller receives an error and the work is abandoned.
        /// </summary>
        internal Task<T> EnqueueAsync<T>(Func<McpToolContext, T> work, TimeSpan startTimeout, CancellationToken cancellationToken)
        {
            // A token that is already cancelled completes the job inside ArmDeadline, and such a
            // job is never queued.
            Job<T> job = new Job<T>(work);
            job.ArmDeadline(startTimeout, cancellationToken);
            if (job.Task.IsCompleted)
            {
                return job.Task;
            }

            lock (_lock)
            {
                if (_shutdown)
                {
                    // Same reason as a timeout: the result must reach the waiter without
                    // anything having to run on the main thread.
                    job.TryAbandon(ShuttingDownError());
                    return job.Task;
                }

                _jobs.Enqueue(job);
            }
            try
            {
                // Called outside the lock. If this throws, the job is abandoned, but it stays in
                // the queue, where RunPending will dequeue it and TryStart will skip it.
                _dispatcher.RequestRun();
            }
            catch (Exception error)
            {
                // -32603 is the JSON-RPC internal error code.
                job.TryAbandon(new McpErrorException(McpErrorCodes.InternalError, "Could not reach the Revit main thread: " + error.Message));
            }

            return job.Task;
        }

        /// <summary>
        /// Stops accepting work and completes everything queued with an error, so no caller
        /// waits out its whole call timeout for an answer that will never come.
        /// Nothing that is already running is affected.
        /// </summary>
        internal void Shutdown()
        {
            Job[] pending;
            lock (_lock)
            {
                _shutdown = true;
                // Jobs already taken off the queue by RunPending are not here, so a job that is
                // running still completes normally.
                pending = _jobs.ToArray();
                _jobs.Clear();
            }

            foreach (Job job in pending)
            {
                job.TryAbandon(ShuttingDownError());
            }
        }

        private static McpErrorException ShuttingDownError()
        {
            // This code is separate from the -32001 "busy" code, so a client can tell shutdown
            // from a timeout.
            return new McpErrorException(McpErrorCodes.ShuttingDown, "Revit or the plugin is shutting down.");
        }

        /// <summary>
        /// _state moves once from Pending to either Started or Abandoned, by CompareExchange. The
        /// winner alone releases the deadline and completes the task, so run, timeout, cancel and
        /// shutdown never both complete a job.
        /// </summary>
        private abstract class Job
        {
            private const int Pending = 0;
            private const int Started = 1;
            private const int Abandoned = 2;
            private int _state;
            private CancellationTokenSource _timeout;
            private CancellationTokenSource _deadline;
            private CancellationTokenRegistration _registration;

            /// <summary>
            /// Runs the work on the Revit main thread and publishes the result.
            /// Reached only after <see cref="TryStart"/> has won the race.
            /// </summary>
            public abstract void Run(McpToolContext context);

            /// <summary>Publishes a failure without running the work.</summary>
            protected abstract void SetException(Exception error);

            /// <summary>Publishes cancellation without running the work.</summary>
            protected abstract void SetCanceled(CancellationToken cancellationToken);

            /// <summary>
            /// Arms the start timeout and the caller's cancellation, so the caller's giving up
            /// is seen even while the job sits in the queue.
            /// </summary>
            public void ArmDeadline(TimeSpan startTimeout, CancellationToken cancellationToken)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    TryCancel(cancellationToken);
                    return;
                }

                // One place owns these two sources and their registration.
                CancellationTokenSource timeout = new CancellationTokenSource(startTimeout);
                CancellationTokenSource deadline = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);
                _timeout = timeout;
                _deadline = deadline;
                _registration = deadline.Token.Register(delegate()
                {
                    // Both sources feed the linked token, so checking the caller's own token tells
                    // cancellation apart from a timeout.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // Cancellation wins: the caller is gone, no error answer is needed.
                        TryCancel(cancellationToken);
                    }
                    else
                    {
                        TryAbandon(new McpErrorException(McpErrorCodes.RevitBusy, "Revit is busy"));
                    }
                });
            }

            /// <summary>
            /// Claims the entry for the main thread. After this returns true the work will
            /// run, so the caller's wait must not be abandoned; after false it must not run.
            /// </summary>
            public bool TryStart()
            {
                if (Interlocked.CompareExchange(ref _state, Started, Pending) != Pending)
                {
                    return false;
                }

                ReleaseDeadline();
                return true;
            }

            public void TryAbandon(Exception error)
            {
                if (Interlocked.CompareExchange(ref _state, Abandoned, Pending) == Pending)
                {
                    ReleaseDeadline();
                    SetException(error);
                }
            }

            private void TryCancel(CancellationToken cancellationToken)
            {
                if (Interlocked.CompareExchange(ref _state, Abandoned, Pending) == Pending)
                {
                    ReleaseDeadline();
                    SetCanceled(cancellationToken);
                }
            }

            private void ReleaseDeadline()
            {
                // This is safe when nothing was registered, because a default registration
                // disposes as a no-op. The sources can be null for the same reason.
                _registration.Dispose();
                if (_deadline != null)
                {
                    _deadline.Dispose();
                }

                if (_timeout != null)
                {
                    _timeout.Dispose();
                }
            }
        }

        private sealed class Job<T> : Job
        {
            private readonly Func<McpToolContext, T> _work;
            /// <summary>
            /// Continuations run asynchronously so that completing the job on the Revit main thread
            /// never runs the caller's code there.
            /// </summary>
            private readonly TaskCompletionSource<T> _completion =
                new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Job(Func<McpToolContext, T> work)
            {
                _work = work;
            }

            public Task<T> Task
            {
                get { return _completion.Task; }
            }

            public override void Run(McpToolContext context)
            {
                try
                {
                    _completion.TrySetResult(_work(context));
                }
                catch (Exception error)
                {
                    _completion.TrySetException(error);
                }
            }

            protected override void SetException(Exception error)
            {
                _completion.TrySetException(error);
            }

            protected override void SetCanceled(CancellationToken cancellationToken)
            {
                _completion.TrySetCanceled(cancellationToken);
            }
        }
    }
}
