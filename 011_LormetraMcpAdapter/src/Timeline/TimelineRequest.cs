using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lormetra.Mcp.Adapter.Timeline;

/// <summary>Why a lormetra_timeline request was refused, as words for the AI client.</summary>
internal sealed class TimelineArgumentException : Exception
{
    public TimelineArgumentException(string message)
        : base(message) { }
}

/// <summary>What lormetra_timeline was asked to do.</summary>
internal sealed record TimelineRequest(TimelineAction Action, string? Name, string? Note);
