/*
 * Encodes a non-negative position in a single int, counted either from the front or from the end
 * of a sequence. Front positions are stored as they are and end positions as their bitwise
 * complement, so the sign alone marks the direction. Offset and GetOffset decode the value, and
 * equality and hashing compare the encoded form.
 */
namespace AccessPolicy;

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Localization;

[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal readonly struct IndexValue : IEquatable<IndexValue>
{
    private readonly int _value;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IndexValue(int value, bool fromEnd = false)
    {
        if (value < 0)
            throw new ArgumentOutOfRangeException(StringTable.LookupString800());

        if (fromEnd)
        {
            // The complement maps 0 to -1 and 3 to -4, so every from-end value is negative and
            // never equals a front value.
            _value = ~value;
            return;
        }

        _value = value;
    }

    /// <summary>
    /// Stores the raw encoding with no check, for static members that have already validated or
    /// encoded it.
    /// </summary>
    private IndexValue(int value)
    {
        _value = value;
    }

    public static IndexValue Start => new IndexValue(0);

    public static IndexValue End => new IndexValue(-1);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IndexValue FromStart(int value)
    {
        if (value < 0)
            throw new IndexOutOfRangeException(StringTable.LookupString800());

        return new IndexValue(value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IndexValue FromEnd(int value)
    {
        if (value < 0)
            throw new IndexOutOfRangeException(StringTable.LookupString800());

        return new IndexValue(~value);
    }

    public int Offset => _value < 0 ? ~_value : _value;

    public bool IsFromEnd => _value < 0;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetOffset(int length)
    {
        var offset = _value;

        if (IsFromEnd)
            offset += length + 1;

        return offset;
    }

    public override bool Equals(object obj) => obj is IndexValue other && _value == other._value;

    public bool Equals(IndexValue other) => _value == other._value;

    public override int GetHashCode() => _value;

    public static implicit operator IndexValue(int value) => FromStart(value);

    public override string ToString()
    {
        if (IsFromEnd)
            return ToStringFromEnd();

        return ((uint)Offset).ToString();
    }

    private string ToStringFromEnd()
    {
        return StringTable.LookupString801() + Offset.ToString();
    }
}
