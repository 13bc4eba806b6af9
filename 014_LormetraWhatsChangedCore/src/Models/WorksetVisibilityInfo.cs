namespace Lormetra.WhatsChanged.Core.Models;

/// <summary>
/// Describes whether a document's element set might be incomplete because one
/// or more user worksets are currently closed.
/// </summary>
public sealed class WorksetVisibilityInfo
{
    /// <summary>
    /// Shared empty instance meaning no closed worksets; treat it as read-only.
    /// </summary>
    public static WorksetVisibilityInfo None { get; } = new();

    public bool HasClosedWorksets { get; init; }
    public IReadOnlyList<string> ClosedWorksetNames { get; init; } = Array.Empty<string>();
}
