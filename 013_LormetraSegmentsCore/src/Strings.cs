namespace Lormetra.Segments.Core;

/// <summary>Error messages of the segment mode transitions.</summary>
internal static class Strings
{
    public const string ErrorNoSegmentInstancesForUniqueLengthTransition =
        "No segment instances to take the unique length from.";
}
