namespace Lormetra.ModelGuard.Core.AgentRead;

using System;

/// <summary>Thrown when the configuration snapshot is unavailable (service offline and no cached snapshot).</summary>
public sealed class SnapshotUnavailableException : Exception
{
    /// <summary>Create with a message.</summary>
    public SnapshotUnavailableException(string message) : base(message)
    {
    }
}
