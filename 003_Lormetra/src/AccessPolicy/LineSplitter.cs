/*
 * Reads a character span one line at a time without allocating, splitting at separator characters
 * taken from the string table. Being a struct, each copy keeps its own position.
 */
namespace AccessPolicy;

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Localization;

[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal ref struct LineSplitter
{
    private ReadOnlySpan<char> remaining;
    private bool isActive;
    private ReadOnlySpan<char> newlines;

    internal LineSplitter(ReadOnlySpan<char> text)
    {
        newlines = StringTable.LookupString806().AsSpan();
        remaining = text;
        Current = default;
        isActive = true;
    }

    public ReadOnlySpan<char> Current { get; private set; }

    public LineSplitter GetEnumerator() => this;

    public bool TryReadLine()
    {
        if (!isActive)
            return false;

        int index = remaining.IndexOfAny(newlines);

        if ((uint)index < (uint)remaining.Length)
        {
            int newSegmentLength = 1;

            // A carriage return directly followed by a line feed is consumed as one two-character
            // break, so "a\r\nb" yields "a" and then "b".
            if (remaining[index] == '\r' && (uint)(index + 1) < (uint)remaining.Length && remaining[index + 1] == '\n')
            {
                newSegmentLength = 2;
            }

            Current = remaining.Slice(0, index);
            remaining = remaining.Slice(index + newSegmentLength);

            return true;
        }

        // When no separator is left, the remaining text becomes the last line, so text ending in a
        // break yields a trailing empty line and the next call returns false.
        Current = remaining;
        remaining = default;

        isActive = false;
        return true;
    }
}
