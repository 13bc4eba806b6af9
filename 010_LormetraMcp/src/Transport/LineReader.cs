using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.Mcp.Transport;

/// <summary>
/// Outcome of one read: Message is set only when Status is Message; a too-large line and end of
/// stream carry null.
/// </summary>
internal readonly struct LineReadResult
{
    private LineReadResult(LineReadStatus status, string? message)
    {
        Status = status;
        Message = message;
    }

    public LineReadStatus Status { get; }

    public string? Message { get; }

    public static LineReadResult FromMessage(string message) => new(LineReadStatus.Message, message);

    public static LineReadResult TooLarge() => new(LineReadStatus.TooLarge, null);

    public static LineReadResult EndOfStream() => new(LineReadStatus.EndOfStream, null);
}

/// <summary>
/// Reads newline-delimited messages without retaining an unbounded line.
/// </summary>
internal sealed class LineReader
{
    /// <summary>
    /// 16 MiB per line; anything longer is skipped whole and reported as TooLarge rather than
    /// buffered.
    /// </summary>
    public const int DefaultMaxMessageBytes = 16 * 1024 * 1024;
    private const int ReadBufferSize = 64 * 1024;
    /// <summary>
    /// A line buffer grown past 1 MiB by one big message is dropped on reset, so idle memory stays
    /// near this size.
    /// </summary>
    private const int RetainedLineCapacity = 1024 * 1024;

    private readonly Stream _stream;
    private readonly int _maxMessageBytes;
    private readonly UTF8Encoding _utf8 = new(encoderShouldEmitUTF8Identifier: false);
    private readonly byte[] _buffer = new byte[ReadBufferSize];

    private MemoryStream _line = new();
    private int _start;
    private int _end;
    /// <summary>
    /// Set once a line passes the limit; stays set until that line's newline arrives, so the tail
    /// is never buffered.
    /// </summary>
    private bool _discarding;

    public LineReader(Stream stream, int maxMessageBytes = DefaultMaxMessageBytes)
    {
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        if (maxMessageBytes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxMessageBytes));
        }

        _maxMessageBytes = maxMessageBytes;
    }

    /// <summary>
    /// Returns one message, a TooLarge marker for each oversized line, or EndOfStream once the
    /// stream reads zero bytes.
    /// </summary>
    public async Task<LineReadResult> ReadAsync(CancellationToken cancellationToken)
    {
        while (true)
        {
            // The buffer is refilled only once fully consumed, so _start and _end always index the
            // same read.
            if (_start == _end)
            {
                _start = 0;
                _end = await _stream.ReadAsync(_buffer, 0, _buffer.Length, cancellationToken)
                    .ConfigureAwait(false);
                if (_end == 0)
                {
                    // A partial trailing line is abandoned by design.
                    ResetLine();
                    _discarding = false;
                    return LineReadResult.EndOfStream();
                }
            }

            // Copy a segment at a time instead of testing every byte through a function wrapper.
            var newline = Array.IndexOf(_buffer, (byte)'\n', _start, _end - _start);
            var segmentEnd = newline >= 0 ? newline : _end;
            Append(segmentEnd - _start);
            // Skip past the newline so the next call starts on the following line's first byte.
            _start = newline >= 0 ? newline + 1 : _end;
            if (newline < 0)
            {
                continue;
            }

            // The oversized line is reported once, at its newline, after which reading resumes
            // normally.
            if (_discarding)
            {
                _discarding = false;
                ResetLine();
                return LineReadResult.TooLarge();
            }

            var message = TakeLine();
            // An all-whitespace line is not a message; keep reading.
            if (message.Trim().Length > 0)
            {
                return LineReadResult.FromMessage(message);
            }
        }
    }

    private void Append(int count)
    {
        // After limit breach, ignore the remainder and do not grow memory.
        if (_discarding || count == 0)
        {
            return;
        }

        // The limit counts raw bytes before CR removal and decoding: with a 16-byte limit, a
        // 15-byte line plus "\r" fits, but a 16-byte line plus "\r" is dropped.
        if (_line.Length + count > _maxMessageBytes)
        {
            _discarding = true;
            ResetLine();
        }
        else
        {
            _line.Write(_buffer, _start, count);
        }
    }

    private string TakeLine()
    {
        var length = (int)_line.Length;
        // GetBuffer avoids a copy, but its array may be longer than the line, so only the first
        // Length bytes are used.
        var bytes = _line.GetBuffer();
        if (length > 0 && bytes[length - 1] == (byte)'\r')
        {
            // Accept both LF and CRLF.
            length--;
        }

        // Invalid UTF-8 becomes replacement characters here instead of throwing.
        var text = _utf8.GetString(bytes, 0, length);
        ResetLine();
        return text;
    }

    private void ResetLine()
    {
        // If one large frame created a large buffer, replace it with a
        // normal buffer instead of keeping that capacity permanently.
        if (_line.Capacity > RetainedLineCapacity)
        {
            _line = new MemoryStream();
            return;
        }

        _line.SetLength(0);
    }
}
