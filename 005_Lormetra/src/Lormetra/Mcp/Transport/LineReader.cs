using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.Mcp.Transport
{
    /// <summary>
    /// Outcome of a single <see cref="LineReader.ReadAsync"/> call. One inbound message, an
    /// over-large message, or end of stream.
    /// </summary>
    internal readonly struct LineReadResult
    {
        private LineReadResult(LineReadStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public LineReadStatus Status { get; }

        public string Message { get; }

        public static LineReadResult FromMessage(string message)
        {
            return new LineReadResult(LineReadStatus.Message, message);
        }

        public static LineReadResult TooLarge()
        {
            return new LineReadResult(LineReadStatus.TooLarge, null);
        }

        public static LineReadResult EndOfStream()
        {
            return new LineReadResult(LineReadStatus.EndOfStream, null);
        }
    }

    /// <summary>
    /// Reads a framed byte stream as <c>\n</c>-delimited UTF-8 messages, holding the bytes
    /// of at most one message at a time.
    ///
    /// Each bounded byte chunk is searched for a newline and only the bytes up to that point,
    /// which belong to the current line, are appended. A line that exceeds the limit marks the
    /// reader as discarding and keeps reading off the wire until its newline or end of stream,
    /// so an abusive sender can still only make this process hold one message's worth of
    /// memory, and the framing stays intact for the messages that follow.
    ///
    /// Not thread-safe. Do not interleave <see cref="ReadAsync"/> calls; they share the scan
    /// state.
    /// </summary>
    internal sealed class LineReader
    {
        /// <summary>
        /// Upper bound on one message's UTF-8 bytes, excluding the newline and any trailing
        /// carriage return; 16 MiB is 16,777,216 bytes.
        /// </summary>
        public const int DefaultMaxMessageBytes = 16 * 1024 * 1024;

        private const int ReadBufferSize = 64 * 1024;
        /// <summary>
        /// A line buffer that grew past 1 MiB is dropped on reset rather than kept, so one big
        /// message does not pin that memory for the life of the connection.
        /// </summary>
        private const int RetainedLineCapacity = 1024 * 1024;

        private readonly Stream _stream;
        private readonly int _maxMessageBytes;
        private readonly byte[] _buffer = new byte[ReadBufferSize];
        private readonly Encoding _utf8 = new UTF8Encoding(false);

        // Reused between lines so a long-lived connection does not allocate per message.
        private MemoryStream _line = new MemoryStream();

        private int _start; // first unscanned byte of the buffered chunk
        private int _end;   // bytes held in the buffered chunk
        private bool _discarding;

        public LineReader(Stream stream, int maxMessageBytes = DefaultMaxMessageBytes)
        {
            _stream = stream ?? throw new ArgumentNullException("stream");
            if (maxMessageBytes <= 0)
            {
                throw new ArgumentOutOfRangeException("maxMessageBytes");
            }
            _maxMessageBytes = maxMessageBytes;
        }

        /// <summary>Reads the next message. Blank lines are skipped.</summary>
        public async Task<LineReadResult> ReadAsync(CancellationToken cancellationToken)
        {
            while (true)
            {
                // Only read from the stream once the buffered chunk is fully scanned; leftover
                // bytes after a newline belong to the next message.
                if (_start == _end)
                {
                    _start = 0;
                    _end = await _stream.ReadAsync(_buffer, 0, _buffer.Length, cancellationToken)
                        .ConfigureAwait(false);
                    // A zero-byte read is end of stream; a partial line with no newline is
                    // dropped, not returned as a message.
                    if (_end == 0)
                    {
                        ResetLine();
                        _discarding = false;
                        return LineReadResult.EndOfStream();
                    }
                }

                // Searches only the unscanned part of the chunk, so a newline already consumed is
                // never found twice.
                int newline = Array.IndexOf(_buffer, (byte)'\n', _start, _end - _start);
                int stop = newline >= 0 ? newline : _end;

                // Append reads from _start, so it must run before _start is advanced past the
                // newline.
                Append(stop - _start);
                _start = newline >= 0 ? newline + 1 : _end;

                if (newline < 0)
                {
                    continue; // the line continues in the next chunk
                }

                // The line that overflowed is reported once, at its newline, and scanning resumes
                // cleanly with the next line.
                if (_discarding)
                {
                    _discarding = false;
                    ResetLine();
                    return LineReadResult.TooLarge();
                }

                string line = TakeLine();
                // Whitespace-only lines, including a lone carriage return, are skipped and the
                // loop reads on.
                if (line.Trim().Length > 0)
                {
                    return LineReadResult.FromMessage(line);
                }
            }
        }

        private void Append(int count)
        {
            if (_discarding || count == 0)
            {
                return;
            }
            // For example, with a 16 MiB limit and 16,777,000 bytes already held, a 300-byte chunk
            // gives 16,777,300 and switches to discarding.
            if (_line.Length + count > _maxMessageBytes)
            {
                _discarding = true;

                // Discard everything held so far; further bytes of this line are
                // skipped above instead of being buffered.
                ResetLine();
                return;
            }

            _line.Write(_buffer, _start, count);
        }

        private string TakeLine()
        {
            int length = (int)_line.Length;
            // GetBuffer returns the underlying array, which can be longer than the data, so only
            // the first length bytes are decoded.
            byte[] raw = _line.GetBuffer();
            // Strips one trailing carriage return so CRLF-terminated senders produce the same text
            // as LF ones.
            if (length > 0 && raw[length - 1] == (byte)'\r')
            {
                length--;
            }

            string text = _utf8.GetString(raw, 0, length);

            ResetLine();
            return text;
        }

        private void ResetLine()
        {
            if (_line.Capacity > RetainedLineCapacity)
            {
                _line = new MemoryStream();
            }
            else
            {
                _line.SetLength(0);
            }
        }
    }
}
