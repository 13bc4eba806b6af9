using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace System;

/// <summary>Represent a range has start and end indexes.</summary>
[ExcludeFromCodeCoverage]
internal readonly struct IndexRange : IEquatable<IndexRange>
{
    /// <summary>Represent the inclusive start index of the Range.</summary>
    public IndexPosition Start { get; }

    /// <summary>Represent the exclusive end index of the Range.</summary>
    public IndexPosition End { get; }

    /// <summary>Construct a Range object using the start and end indexes.</summary>
    /// <param name="start">Represent the inclusive start index of the range.</param>
    /// <param name="end">Represent the exclusive end index of the range.</param>
    public IndexRange(IndexPosition start, IndexPosition end)
    {
        Start = start;
        End = end;
    }

    /// <summary>Indicates whether the current Range object is equal to another object of the same type.</summary>
    /// <param name="value">An object to compare with this object</param>
    public override bool Equals([NotNullWhen(true)] object? value) =>
        value is IndexRange r &&
        r.Start.Equals(Start) &&
        r.End.Equals(End);

    /// <summary>Indicates whether the current Range object is equal to another Range object.</summary>
    /// <param name="other">An object to compare with this object</param>
    public bool Equals(IndexRange other) => other.Start.Equals(Start) && other.End.Equals(End);

    /// <summary>Returns the hash code for this instance.</summary>
    public override int GetHashCode() => HashHelpers.Combine(Start.GetHashCode(), End.GetHashCode());

    /// <summary>Converts the value of the current Range object to its equivalent string representation.</summary>
    public override string ToString() => Start + ".." + End;

    /// <summary>Create a Range object starting from start index to the end of the collection.</summary>
    public static IndexRange StartAt(IndexPosition start) => new IndexRange(start, IndexPosition.End);

    /// <summary>Create a Range object starting from first element in the collection to the end Index.</summary>
    public static IndexRange EndAt(IndexPosition end) => new IndexRange(IndexPosition.Start, end);

    /// <summary>Create a Range object starting from first element to the end.</summary>
    public static IndexRange All => new IndexRange(IndexPosition.Start, IndexPosition.End);

    /// <summary>Calculate the start offset and length of range object using a collection length.</summary>
    /// <param name="length">The length of the collection that the range will be used with. length has to be a positive value.</param>
    /// <remarks>
    /// For performance reason, we don't validate the input length parameter and the returned offset and length values against negative values.
    /// we don't validate either the returned offset is greater than the input length.
    /// It is expected Range will be used with collections which always have non negative length/count.
    /// We validate the range is inside the length scope though.
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public (int Offset, int Length) GetOffsetAndLength(int length)
    {
        // A from-end start counts back from length: with length 10, a from-end value of 3 resolves
        // to 7.
        int start;
        IndexPosition startIndex = Start;
        if (startIndex.IsFromEnd)
            start = length - startIndex.Value;
        else
            start = startIndex.Value;

        // The end resolves the same way and is exclusive, so a from-end value of 0 gives the full
        // length.
        int end;
        IndexPosition endIndex = End;
        if (endIndex.IsFromEnd)
            end = length - endIndex.Value;
        else
            end = endIndex.Value;

        // The uint casts fold in the negative checks: a negative end or start becomes a huge
        // unsigned value and fails the comparison. Start equal to end passes and gives length 0.
        if ((uint)end > (uint)length || (uint)start > (uint)end)
        {
            ThrowHelper.ThrowArgumentOutOfRangeException();
        }

        // Example: length 10, start 2 and a from-end end of 1 give end 9, so the result is (2, 7).
        return (start, end - start);
    }

    private static class HashHelpers
    {
        /// <summary>
        /// Rotates h1 left by 5 bits, adds h1 and XORs in h2, so swapping Start and End usually
        /// changes the hash.
        /// </summary>
        public static int Combine(int h1, int h2)
        {
            // RyuJIT optimizes this to use the ROL instruction
            uint rol5 = (uint)h1 << 5 | (uint)h1 >> 27;
            return ((int)rol5 + h1) ^ h2;
        }
    }

    /// <summary>
    /// Keeping the throw in its own method keeps the aggressively inlined GetOffsetAndLength small.
    /// </summary>
    private static class ThrowHelper
    {
        [ThrowingMethod]
        public static void ThrowArgumentOutOfRangeException()
        {
            // Always throws. The reported name is length, the only argument GetOffsetAndLength
            // takes.
            throw new ArgumentOutOfRangeException("length");
        }
    }
}
