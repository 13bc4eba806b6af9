/*
 * Accepts clients on a named pipe by keeping one listening instance in _listening, waiting for a
 * client on it, then putting a fresh instance in its place before passing the connected stream to
 * the callback. Start creates the first instance on the caller's thread and runs the accept loop
 * on the thread pool. Stop cancels the shared token, disposes the current listening instance and
 * waits a bounded time for the loop to end. The lock guards only _listening, which the loop, both
 * re-arm helpers and Stop read or replace from different threads. An IOException while accepting
 * is logged, followed by a one-second pause and a rebuilt instance.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Transport
{
    /// <summary>
    /// Listens for MCP connections on one named pipe, handing each accepted connection to the
    /// session that owns the pipe.
    ///
    /// When a client connects, a replacement instance is created before the loop waits for the
    /// next connection.
    /// </summary>
    internal sealed class PipeServer
    {
        /// <summary>
        /// Pause between retries after an accept failure or a failed instance creation; the delay
        /// observes the stop token, so Stop interrupts it.
        /// </summary>
        private const int RetryDelayMs = 1000;
        private const int BufferSize = 64 * 1024;

        private readonly string _pipeName;
        private readonly Action<NamedPipeServerStream> _onConnected;
        private readonly McpLogger _log;
        /// <summary>
        /// Shared by the accept wait and every retry delay; it is never reset, so after Stop a
        /// later Start's loop exits on its first check.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly object _lock = new object();

        /// <summary>
        /// Null after Stop, during the hand-off to a replacement, or while a failed instance is
        /// being recreated.
        /// </summary>
        private NamedPipeServerStream _listening;
        private Task _acceptLoop;

        public PipeServer(string pipeName, Action<NamedPipeServerStream> onConnected, McpLogger log)
        {
            _pipeName = pipeName;
            _onConnected = onConnected;
            _log = log;
        }

        public void Start()
        {
            // Creating the first instance here lets any exception from it reach the caller of
            // Start instead of faulting the loop.
            _listening = CreateInstance(_pipeName);
            _acceptLoop = Task.Run(AcceptLoopAsync);
        }

        public void Stop(TimeSpan wait)
        {
            // Cancelling before disposing makes the loop's catch clauses treat the disposal below
            // as shutdown rather than as an accept failure to retry.
            _stop.Cancel();
            lock (_lock)
            {
                _listening?.Dispose();
                _listening = null;
            }

            try
            {
                // Wait rethrows a faulted loop as an AggregateException, caught below; on timeout
                // the loop is only logged and keeps running.
                if (_acceptLoop != null && !_acceptLoop.Wait(wait))
                {
                    _log.Warning("ServerStopping", "Pipe {Pipe}: accept loop did not finish in time",
                        _pipeName);
                }
            }
            catch (AggregateException ex)
            {
                _log.Error("Error", ex, "Pipe {Pipe}: accept loop failed", _pipeName);
            }
        }

        /// <summary>
        /// Creates one listening instance, restricted to the current user by
        /// <see cref="PipeSecurityFactory"/>.
        /// </summary>
        internal static NamedPipeServerStream CreateInstance(string pipeName)
        {
            // MaxAllowedServerInstances lets a new instance be created while earlier connected
            // instances stay open with their sessions.
            return new NamedPipeServerStream(
                pipeName,
                PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous,
                BufferSize,
                BufferSize,
                PipeSecurityFactory.CreateForCurrentUser());
        }

        private async Task AcceptLoopAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                bool armed;
                try
                {
                    NamedPipeServerStream listening;
                    lock (_lock)
                    {
                        listening = _listening;
                    }
                    // Null means Stop has already disposed and cleared the instance.
                    if (listening == null)
                    {
                        return;
                    }

                    await listening.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false);
                    armed = await ReplaceListeningAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException) when (_stop.IsCancellationRequested)
                {
                    // An ObjectDisposedException without a stop request is not caught here and
                    // faults the loop task, which Stop then logs.
                    return;
                }
                catch (IOException ex)
                {
                    if (_stop.IsCancellationRequested)
                    {
                        return;
                    }
                    _log.Warning("PipeFailed", "Pipe {Pipe}: accept failed, retrying: {Error}",
                        _pipeName, ex.Message);
                    try
                    {
                        await Task.Delay(RetryDelayMs, _stop.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    // The failed instance is disposed and a new instance is created in its place.
                    if (!await RecreateListeningAsync().ConfigureAwait(false))
                    {
                        return;
                    }
                    continue;
                }

                // ReplaceListeningAsync returns false only once stop is requested, so this ends
                // the loop.
                if (!armed)
                {
                    _log.Warning("PipeFailed", "Pipe {Pipe}: could not re-arm, listener stopping",
                        _pipeName);
                    return;
                }
            }
        }

        /// <summary>
        /// Creates the next listening instance before handing the connection off. Between the
        /// connect and the replacement being created, a new client finds no instance and gets
        /// <c>ERROR_PIPE_BUSY</c>; the stream this process reads from is never also the one
        /// available for the next connection.
        /// </summary>
        private async Task<bool> ReplaceListeningAsync()
        {
            // Taking the connected stream out of _listening keeps Stop, which disposes whatever
            // _listening holds, from disposing a stream already given to a session.
            NamedPipeServerStream connected;
            lock (_lock)
            {
                connected = _listening;
                _listening = null;
            }

            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    NamedPipeServerStream next = CreateInstance(_pipeName);
                    lock (_lock)
                    {
                        _listening = next;
                    }
                    // The callback runs on the loop's thread, so the next WaitForConnectionAsync
                    // starts only after it returns; if it throws, the catch below logs it and the
                    // whole step is retried.
                    _onConnected(connected);
                    return true;
                }
                catch (Exception ex)
                {
                    _log.Warning("PipeFailed", "Pipe {Pipe}: could not re-arm: {Error}",
                        _pipeName, ex.Message);
                    try
                    {
                        await Task.Delay(RetryDelayMs, _stop.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            }

            // Reached only when stop is requested before the hand-off succeeds, so the connected
            // client is closed instead of passed on.
            connected.Dispose();
            return false;
        }

        private async Task<bool> RecreateListeningAsync()
        {
            lock (_lock)
            {
                _listening?.Dispose();
                _listening = null;
            }

            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    NamedPipeServerStream next = CreateInstance(_pipeName);
                    lock (_lock)
                    {
                        // Checked under the lock because Stop may have run during CreateInstance;
                        // storing next after that would leave an instance Stop never disposes.
                        if (_stop.IsCancellationRequested)
                        {
                            next.Dispose();
                            return false;
                        }
                        _listening = next;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    _log.Warning("PipeFailed", "Pipe {Pipe}: could not re-arm: {Error}",
                        _pipeName, ex.Message);
                    try
                    {
                        await Task.Delay(RetryDelayMs, _stop.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return false;
                    }
                }
            }
            return false;
        }
    }
}
