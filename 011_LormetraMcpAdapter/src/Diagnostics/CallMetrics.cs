using System.Globalization;
using System.Text.Json;

namespace Lormetra.Mcp.Adapter.Diagnostics;

/// <summary>One served tool call: when, which tool, how long, how big the answer, and whether it failed.</summary>
internal sealed record CallRecord(DateTimeOffset At, string Tool, long Ms, int Bytes, bool IsError);

/// <summary>
/// This session's tool calls, aggregates only and in memory: how many, and the slowest recent ones.
/// </summary>
internal sealed class CallMetrics
{
    /// <summary>How many recent calls are kept for the slow-call list.</summary>
    private const int Kept = 200;

    private readonly Queue<CallRecord> _recent = new();
    private readonly object _lock = new();
    private int _total;

    public CallMetrics(TimeSpan? slowThreshold = null)
    {
        SlowThreshold = slowThreshold ?? TimeSpan.FromSeconds(10);
    }

    /// <summary>A call that takes at least this long counts as slow.</summary>
    public TimeSpan SlowThreshold { get; }

    public int Total
    {
        get { lock (_lock) return _total; }
    }

    public void Record(CallRecord call)
    {
        lock (_lock)
        {
            _total++;
            _recent.Enqueue(call);
            if (_recent.Count > Kept) _recent.Dequeue();
        }
    }

    /// <summary>The newest slow calls, newest first.</summary>
    public IReadOnlyList<CallRecord> SlowCalls(int count)
    {
        lock (_lock)
            return [.. _recent.Where(c => c.Ms >= SlowThreshold.TotalMilliseconds).Reverse().Take(count)];
    }

    /// <summary>The size of a result as the client receives it, in UTF-8 bytes.</summary>
    public static int BytesOf(JsonElement result) => System.Text.Encoding.UTF8.GetByteCount(result.GetRawText());

    /// <summary>For example "lormetra_snapshot 12.4 s, 2 KB at 10:02:05 (error)".</summary>
    public static string Describe(CallRecord call) =>
        string.Create(CultureInfo.InvariantCulture,
            $"{call.Tool} {call.Ms / 1000.0:0.0} s, {Math.Max(1, call.Bytes / 1024)} KB at {call.At:HH:mm:ss}{(call.IsError ? " (error)" : "")}");
}
