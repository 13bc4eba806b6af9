using System;
using System.Collections.Generic;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// Options for turning Agent Mode on: where the <c>AiAgentAdapter</c> is looked for, how long
/// one of its commands may take and where traces go.
/// </summary>
public sealed class AiAgentConnectionOptions
{
    /// <summary>Where the <c>AiAgentAdapter</c> is looked for. Empty by default.</summary>
    public IReadOnlyList<string> AdapterLocations { get; set; } = Array.Empty<string>();

    /// <summary>How long one command of the adapter may take.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);

    /// <summary>Where traces are written; null when none is set.</summary>
    public IMcpLog? Log { get; set; }
}
