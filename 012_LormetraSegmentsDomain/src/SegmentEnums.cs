using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Domain;

/// <summary>
/// Defines how a segment inherits length from its connected segments.
/// </summary>
public enum LengthInheritanceMode
{
    /// <summary>
    /// Inherit length from both ends. If asymmetric, take the shorter value.
    /// </summary>
    Shared,

    /// <summary>
    /// Use local length only, ignoring connected segments.
    /// </summary>
    Unique
}

/// <summary>
/// Defines the type of segment.
/// </summary>
public enum SegmentType
{
    /// <summary>
    /// Generic segment (can be used for any purpose).
    /// </summary>
    Generic
}
