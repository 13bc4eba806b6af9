/*
 * Serves one client stream. RunAsync reads lines in a loop and passes each to the ProtocolHandler
 * along with this connection's McpSession. For each non-null result it starts a response task and
 * does not await it, so later lines are read while earlier ones are still being handled. Each
 * started task goes into a list that DrainAsync waits on, and Close disposes the stream to end a
 * pending read. Handling and send failures are logged rather than thrown, so one bad request does
 * not end the read loop.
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
    /// <summary>
    /// One client pipe: read request lines and hand responses back as they
    /// complete.
    /// </summary>
    internal sealed class McpConnection
    {
        private readonly Stream _stream;
        private readonly ProtocolHandler _handler;
        private readonly McpLogger _log;
        private readonly McpSession _session;
        private readonly LineReader _reader;
        private readonly LineWriter _writer;
        private readonly CancellationTokenSource _closed = new CancellationTokenSource();
        /// <summary>
        /// Response tasks that may still be running. The list is locked on itself because both
        /// Track and DrainAsync touch it.
        /// </summary>
        private readonly List<Task> _inFlight = new List<Task>();

        public McpConnection(int id, Stream stream, ProtocolHandler handler, McpLogger log)
        {
            _stream = stream;
            _handler = handler;
            _log = log;
            _session = new McpSession(id);
            // The limit handed to LineReader is 16 * 1024 * 1024 = 16,777,216. A line over it
            // comes back as TooLong.
            _reader = new LineReader(stream, 16 * 1024 * 1024);
            _writer = new LineWriter(stream);
        }

        public int Id => _session.ConnectionId;

        public async Task RunAsync()
        {
            while (true)
            {
                LineReadResult read = await _reader.ReadLineAsync().ConfigureAwait(false);
                if (read.Kind == LineReadKind.EndOfStream)
                {
                    _log.Debug("ClientDisconnected", "Connection {Connection} closed", Id);
                    return;
                }

                // An oversize line is answered without the session or its text. A null task means
                // nothing is sent back for this line.
                Task<string> response = read.Kind == LineReadKind.TooLong
                    ? _handler.HandleOversizeLine()
                    : _handler.HandleLine(_session, read.Line);

                if (response != null)
                {
                    Track(RespondAsync(response));
                }
            }
        }

        public Task DrainAsync()
        {
            Task[] snapshot;
            lock (_inFlight)
            {
                // The list is copied under the lock so Task.WhenAll sees a fixed set while Track
                // keeps editing the list. Tasks added after the copy are not waited for.
                snapshot = _inFlight.ToArray();
            }

            return Task.WhenAll(snapshot);
        }

        /// <summary>
        /// Cancels and disposes the stream, which breaks a blocked read.
        /// </summary>
        public void Close()
        {
            _closed.Cancel();
            _stream.Dispose();
        }

        private async Task RespondAsync(Task<string> handling)
        {
            try
            {
                // Awaiting here surfaces the handler's exception so it can be logged.
                string json = await handling.ConfigureAwait(false);
                await SendAsync(json).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _log.Error("Error", exception, "Connection {Connection}: request handling failed", Id);
            }
        }

        private void Track(Task task)
        {
            lock (_inFlight)
            {
                // Completed tasks are pruned on each add, so the list holds only outstanding work
                // instead of growing for the life of the connection.
                _inFlight.RemoveAll(t => t.IsCompleted);
                _inFlight.Add(task);
            }
        }

        private async Task SendAsync(string json)
        {
            try
            {
                await _writer.WriteLineAsync(json).ConfigureAwait(false);
                _log.Debug("ResponseSent", "Connection {Connection} sent a response", Id);
            }
            catch (Exception exception)
            {
                // A write failure is logged at Debug and swallowed, so RespondAsync's Error branch
                // only sees handling failures.
                _log.Debug("ResponseSendFailed", "Connection {Connection}: could not send a response: {Error}", Id, exception.Message);
            }
        }
    }
}
