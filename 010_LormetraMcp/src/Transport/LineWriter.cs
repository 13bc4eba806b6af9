using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.Mcp.Transport;

/// <summary>
/// Writes newline-delimited messages, one at a time. Two writers interleaving bytes would
/// corrupt the stream.
/// </summary>
internal sealed class LineWriter : IDisposable
{
    private readonly Stream _stream;
    private readonly UTF8Encoding _utf8 = new(encoderShouldEmitUTF8Identifier: false);
    private readonly SemaphoreSlim _lock = new(1, 1);

    public LineWriter(Stream stream)
    {
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
    }

    /// <summary>
    /// The caller must pass compact JSON; a raw newline would split one message into two on the
    /// reader side.
    /// </summary>
    public async Task WriteAsync(string json, CancellationToken cancellationToken)
    {
        if (json.IndexOf('\n') >= 0)
        {
            throw new ArgumentException("A message must not contain a raw newline.", nameof(json));
        }

        // GetByteCount is exactly what GetBytes writes, so one array holds the message and its terminator.
        var bytes = new byte[_utf8.GetByteCount(json) + 1];
        _utf8.GetBytes(json, 0, json.Length, bytes, 0);
        bytes[bytes.Length - 1] = (byte)'\n';

        // Encoding happens before the lock so that only the write and flush are serialized.
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await _stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
            // Flushing each message keeps the peer from waiting on buffered bytes.
            await _stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _lock.Release();
        }
    }

    public void Dispose() => _lock.Dispose();
}
