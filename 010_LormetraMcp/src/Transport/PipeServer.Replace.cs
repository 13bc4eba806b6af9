using System;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace Lormetra.Mcp.Transport;

internal sealed partial class PipeServer
{
    /// <summary>
    /// Opens the next listening instance in place of the one just handed off or discarded. A
    /// failure is logged and retried every second until it works or the server stops; false means
    /// the server is stopping and no instance listens.
    /// </summary>
    private async Task<bool> ReplaceListeningAsync()
    {
        lock (_lock)
        {
            _listening = null;
        }

        while (!_stop.IsCancellationRequested)
        {
            try
            {
                NamedPipeServerStream next = CreateInstance(_pipeName);
                lock (_lock)
                {
                    // Stop may have run while the instance was created; it must not outlive it.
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
                _log.Warning("PipeFailed", "Pipe {Pipe}: could not re-arm: {Error}", _pipeName, ex.Message);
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

        return false;
    }
}
