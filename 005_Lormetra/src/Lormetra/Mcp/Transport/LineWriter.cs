using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.Mcp.Transport
{
    /// <summary>
    /// Writes newline-framed UTF-8 messages to a stream, serialising concurrent writers. A
    /// semaphore rather than a monitor lock so the await completes on whatever thread the pipe
    /// delivers it on, which in Revit is not always the one that started the write.
    ///
    /// JSON text cannot contain a raw newline: any control character inside a string must be
    /// escaped. <see cref="WriteAsync"/> checks that anyway, because one that slipped through
    /// would desynchronise the other end of the pipe.
    /// </summary>
    internal sealed class LineWriter : IDisposable
    {
        private readonly Stream _stream;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly Encoding _utf8 = new UTF8Encoding(false);

        public LineWriter(Stream stream)
        {
            _stream = stream ?? throw new ArgumentNullException("stream");
        }

        public async Task WriteAsync(string json, CancellationToken cancellationToken)
        {
            // Checked before encoding and before taking the lock, so a rejected message never
            // reaches the stream.
            if (json.IndexOf('\n') >= 0)
            {
                throw new ArgumentException("A message must not contain a raw newline.", "json");
            }

            // One extra byte is reserved for the trailing newline; the payload is built whole so a
            // single write carries the message and its terminator.
            byte[] payload = new byte[_utf8.GetByteCount(json) + 1];
            _utf8.GetBytes(json, 0, json.Length, payload, 0);
            payload[payload.Length - 1] = (byte)'\n';

            // Encoding happens outside the lock; only the write and flush are serialised, so two
            // messages never interleave on the wire.
            await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await _stream.WriteAsync(payload, 0, payload.Length, cancellationToken)
                    .ConfigureAwait(false);
                // Flushed inside the lock so each message leaves before the next writer starts.
                await _stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _lock.Release();
            }
        }

        public void Dispose()
        {
            _lock.Dispose();
        }
    }
}
