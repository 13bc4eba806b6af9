using System.Collections.Generic;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// Paginated collection envelope.
/// </summary>
public sealed record PagedResult<T>(
    int TotalCount,
    int Offset,
    int Limit,
    bool Truncated,
    IReadOnlyList<T> Items);
