using Annotations;

namespace Lormetra.Segments.Domain.ValueObjects;

/// <summary>
/// Represents RGB color for a segment.
/// </summary>
/// <param name="R">Red component (0-255). </param>
/// <param name="G">Green component (0-255).</param>
/// <param name="B">Blue component (0-255).</param>
[ValueObject]
public readonly record struct SegmentColor(byte R, byte G, byte B)
{
    /// <summary>
    /// Default color for new segments (gray).
    /// </summary>
    public static SegmentColor Default => new(128, 128, 128);
}
