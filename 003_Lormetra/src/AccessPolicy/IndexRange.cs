/*
 * Represents a span between two IndexValue positions and converts it to a concrete offset and
 * length once the collection length is known. The static members fill any open side with
 * IndexValue.Start or IndexValue.End.
 */
namespace AccessPolicy;

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Localization;

[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal record IndexRange(IndexValue Start, IndexValue End)
{
    public IndexValue Start { get; set; } = Start;

    public IndexValue End { get; set; } = End;

    public override string ToString() => string.Format(StringTable.LookupString802(), Start, End);

    public static IndexRange StartAt(IndexValue start) => new(start, IndexValue.End);

    public static IndexRange EndAt(IndexValue end) => new(IndexValue.Start, end);

    public static IndexRange All => new(IndexValue.Start, IndexValue.End);

    /// <summary>
    /// Returns the concrete start and length boundaries for a collection that has a known length.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public (int Offset, int Length) GetOffsetAndLength(int length)
    {
        var start = Start;
        // A from-end position counts back from the length, so with length 10, FromEnd(3) resolves
        // to 7 and IndexValue.End resolves to 10.
        int startIndex = start.IsFromEnd ? length - start.Offset : start.Offset;
        var end = End;
        int endIndex = end.IsFromEnd ? length - end.Offset : end.Offset;

        // The uint casts turn negative results into very large values, so this one check rejects
        // negatives, an end past the length and a start after the end.
        if ((uint)endIndex > (uint)length || (uint)startIndex > (uint)endIndex)
            throw new ArgumentOutOfRangeException(StringTable.LookupString803());

        return (startIndex, endIndex - startIndex);
    }
}
