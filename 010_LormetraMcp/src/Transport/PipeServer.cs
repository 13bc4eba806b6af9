/*
 * Accepts clients on a named pipe, one listening instance at a time. Start creates the first
 * instance and runs the accept loop on the thread pool. The loop waits for a client, hands the
 * connected stream to the callback and then replaces the listening instance. The current instance
 * is shared between the loop and Stop under a lock. Stop cancels the token and disposes that
 * instance, so a pending wait ends.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Transport;

/// <summary>
/// Listens on a named pipe and hands each connected stream to a callback, then opens the next
/// listening instance.
/// </summary>
internal sealed partial class PipeServer
{
    private const int RetryDelayMs = 1000;
    private const int BufferSize = 64 * 1024;

    private readonly string _pipeName;
    private readonly Action<NamedPipeServerStream> _onConnected;
    private readonly McpLogger _log;
    private readonly CancellationTokenSource _stop = new();
    private readonly object _lock = new();

    /// <summary>
    /// Read by the loop and cleared by Stop, both under _lock; null means the server is stopping.
    /// </summary>
    private NamedPipeServerStream? _listening;
    private Task? _acceptLoop;

    public PipeServer(string pipeName, Action<NamedPipeServerStream> onConnected, McpLogger log)
    {
        _pipeName = pipeName;
        _onConnected = onConnected;
        _log = log;
    }

    public void Start()
    {
        // Created before the loop starts, so a failure to create the pipe throws from Start rather
        // than inside the loop task.
        _listening = CreateInstance(_pipeName);
        _acceptLoop = Task.Run(AcceptLoopAsync);
    }

    public void Stop(TimeSpan wait)
    {
        // Cancelling before disposing lets the loop's exception filter treat the dispose as
        // shutdown instead of a failed connection.
        _stop.Cancel();
        lock (_lock)
        {
            _listening?.Dispose();
            _listening = null;
        }

        try
        {
            // Wait throws AggregateException if the loop faulted; a timeout is only logged.
            if (_acceptLoop != null && !_acceptLoop.Wait(wait))
            {
                _log.Warning("ServerStopping", "Pipe {Pipe}: accept loop did not finish in time", _pipeName);
            }
        }
        catch (AggregateException failure)
        {
            _log.Error("Error", failure, "Pipe {Pipe}: accept loop failed", _pipeName);
        }
    }

    internal static NamedPipeServerStream CreateInstance(string pipeName)
    {
        // Pipe ACLs exist only on Windows; elsewhere the pipe is a socket file in the user's
        // temporary folder and is created without one.
        if (!OperatingSystem.IsWindows())
        {
            // MaxAllowedServerInstances lets a new listening instance exist while earlier
            // connected streams stay open.
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous, BufferSize, BufferSize);
        }

        var security = PipeSecurityFactory.CreateForCurrentUser();
        return NamedPipeServerStreamAcl.Create(
            pipeName,
            PipeDirection.InOut,
            maxNumberOfServerInstances: NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous,
            BufferSize,
            BufferSize,
            security,
            HandleInheritability.None,
            default(PipeAccessRights));
    }

    private async Task AcceptLoopAsync()
    {
        while (true)
        {
            NamedPipeServerStream? listening;
            lock (_lock)
            {
                listening = _listening;
            }

            // Checked on every pass because Stop can run between iterations.
            if (listening == null || _stop.IsCancellationRequested)
            {
                return;
            }

            try
            {
                await listening.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false);
            }
            catch (Exception) when (_stop.IsCancellationRequested)
            {
                // Once cancellation is requested, any exception here, including one caused by Stop
                // disposing the instance, ends the loop quietly.
                return;
            }
            catch (IOException failure)
            {
                _log.Warning("ConnectFailed", "Pipe {Pipe}: client connection failed: {Error}", _pipeName, failure.Message);
                // The broken instance is disposed and replaced so later clients can still connect;
                // a false result from the replacement ends the loop.
                listening.Dispose();
                if (!await ReplaceListeningAsync().ConfigureAwait(false))
                {
                    return;
                }
                continue;
            }

            // The callback takes the connected stream; the loop neither keeps nor disposes it.
            _onConnected(listening);

            if (!await ReplaceListeningAsync().ConfigureAwait(false))
            {
                return;
            }
        }
    }
}
