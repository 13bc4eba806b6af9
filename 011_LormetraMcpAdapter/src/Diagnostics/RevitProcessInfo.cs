namespace Lormetra.Mcp.Adapter.Diagnostics;

/// <summary>Snapshot of a Revit process — the enriched platform block.</summary>
internal sealed record RevitProcessInfo(
    DateTimeOffset? StartedAt, long? WorkingSetBytes, int? Handles);

/// <summary>Last lines of the session's own journal file.</summary>
internal sealed record JournalTail(string Path, IReadOnlyList<string> Lines);
