/*
 * Serves one client over a stream: a loop reads one message at a time, passes it to the protocol
 * handler with this connection's session, and writes back any answer. Answers that are already
 * complete are sent inline, while slower ones run alongside the loop and are tracked so they can
 * be awaited later. The loop ends on end of stream, a read failure or cancellation. Then it
 * cancels the shared token, waits for tracked answers and disposes the stream and writer. Close,
 * called from another thread, ends the loop early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Transport;

namespace Lormetra.Mcp.Hosting
{
    internal sealed class McpConnection
    {
        private readonly Stream _stream;
        private readonly ProtocolHandler _handler;
        private readonly McpLogger _log;
        private readonly McpSession _session;
        private readonly LineReader _reader;
        private readonly LineWriter _writer;
        /// <summary>
        /// Cancelled by both the loop's finally block and Close; it stops the pending read and
        /// reaches every handler call.
        /// </summary>
        private readonly CancellationTokenSource _closed = new CancellationTokenSource();
        /// <summary>
        /// Answer tasks still running; guarded by locking the list, since Track runs on the read
        /// loop while DrainAsync may run on another thread.
        /// </summary>
        private readonly List<Task> _inFlight = new List<Task>();

        public McpConnection(int id, Stream stream, ProtocolHandler handler, McpLogger log)
        {
            _stream = stream;
            _handler = handler;
            _log = log;
            _session = new McpSession(id);
            _reader = new LineReader(stream, LineReader.DefaultMaxMessageBytes);
            _writer = new LineWriter(stream);
        }

        public int Id
        {
            get { return _session.ConnectionId; }
        }

        public async Task RunAsync()
        {
            _log.Info("ClientConnected", "Connection {Connection} opened", Id);
            try
            {
                while (true)
                {
                    LineReadResult line;
                    try
                    {
                        // A false continuation is load-bearing: this task runs on the ThreadPool
                        // and must not wait for the initiator of its own shutdown.
                        line = await _reader.ReadAsync(_closed.Token).ConfigureAwait(false);
                    }
                    catch (Exception error) when (
                        error is IOException || error is ObjectDisposedException || error is OperationCanceledException)
                    {
                        _log.Debug("ClientDisconnected", "Connection {Connection}: read ended: {Reason}", Id,
                            error.GetType().Name);
                        break;
                    }

                    if (line.Status == LineReadStatus.EndOfStream)
                    {
                        break;
                    }

                    if (line.Status == LineReadStatus.TooLarge)
                    {
                        // The oversized message gets the handler's own answer and the connection
                        // stays open for the next message.
                        await SendAsync(_handler.TooLarge(_session)).ConfigureAwait(false);
                        continue;
                    }

                    Task<string> handling = _handler.HandleAsync(line.Message, _session, _closed.Token);
                    if (handling.IsCompleted)
                    {
                        // A notification or a parse error: nothing to wait for, nothing to lose.
                        await RespondAsync(handling).ConfigureAwait(false);
                    }
                    else
                    {
                        // Not awaited, so the loop keeps reading while a slow call waits; its
                        // answer may therefore go out after later ones.
                        Track(RespondAsync(handling));
                    }
                }
            }
            catch (Exception error)
            {
                _log.Error("Error", error, "Connection {Connection} failed", Id);
            }
            finally
            {
                // Cancelling before draining lets handlers that watch the token finish instead of
                // holding up the drain.
                _closed.Cancel();
                await DrainAsync().ConfigureAwait(false);
                // The stream is disposed only after the drain, so pending answers can still be
                // written.
                _stream.Dispose();
                _writer.Dispose();
                _log.Info("ClientDisconnected", "Connection {Connection} closed", Id);
            }
        }

        public Task DrainAsync()
        {
            Task[] snapshot;
            lock (_inFlight)
            {
                snapshot = _inFlight.ToArray();
            }
            // Tasks tracked after the snapshot is copied are not waited for. RespondAsync catches
            // every exception, so WhenAll does not fault from handler failures.
            return Task.WhenAll(snapshot);
        }

        public void Close()
        {
            _closed.Cancel();
            // Does not wait; disposing the stream also breaks a read that ignores the token, and
            // RunAsync's finally does the rest.
            _stream.Dispose();
        }

        private async Task RespondAsync(Task<string> handling)
        {
            try
            {
                string response = await handling.ConfigureAwait(false);
                await SendAsync(response).ConfigureAwait(false);
            }
            catch (Exception error)
            {
                _log.Error("Error", error, "Connection {Connection}: request handling failed", Id);
            }
        }

        private void Track(Task task)
        {
            lock (_inFlight)
            {
                // Pruning finished tasks keeps the list from growing over a long-lived connection.
                _inFlight.RemoveAll(delegate(Task t) { return t.IsCompleted; });
                _inFlight.Add(task);
            }
        }

        private async Task SendAsync(string json)
        {
            // A null answer means nothing is to be sent.
            if (json == null)
            {
                return;
            }

            try
            {
                // The token is not passed, so answers are still written during the drain after the
                // connection's token is cancelled.
                await _writer.WriteAsync(json, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception error) when (
                error is IOException || error is ObjectDisposedException || error is OperationCanceledException)
            {
                _log.Debug("ResponseLost", "Connection {Connection}: response not delivered, the connection is closed", Id);
            }
        }
    }
}
