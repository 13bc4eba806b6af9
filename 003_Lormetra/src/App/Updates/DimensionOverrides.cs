/*
 * Reads a Revit dimension's text overrides, either one per segment or the single dimension-level
 * value. It hands them to SignatureSegments to build a signature or to find which positions differ
 * from an earlier one. ResetOverrides clears the overrides at those changed positions. Each public
 * method reports exceptions and returns a neutral value instead of throwing.
 */
using System;
using System.Collections.Generic;
using AccessPolicy;
using Autodesk.Revit.DB;
using Localization;

namespace App.Updates;

internal static class DimensionOverrides
{
    public static string GetSignature(Autodesk.Revit.DB.Dimension dimension)
    {
        try { return SignatureSegments.ComputeSignature(ReadOverrides(dimension)); }
        catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.Text84(), 22, StringTable.Text85()); return string.Empty; }
    }

    public static bool IsSignatureChanged(Autodesk.Revit.DB.Dimension dimension, string? previousSignature)
    {
        try { return SignatureSegments.FindChangedIndices(previousSignature, ReadOverrides(dimension)).Count > 0; }
        catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.Text86(), 36, StringTable.Text85()); return false; }
    }

    public static bool ResetOverrides(Autodesk.Revit.DB.Dimension dimension, string? previousSignature)
    {
        try
        {
            var indexes = SignatureSegments.FindChangedIndices(previousSignature, ReadOverrides(dimension));
            // Nothing differs from the previous signature, so nothing is cleared and false tells
            // the caller no reset happened.
            if (indexes.Count == 0) return false;
            // The indexes come from ReadOverrides, so they line up with Segments here. In the
            // single-value case the list has one entry and the whole dimension override is
            // cleared.
            if (HasSegments(dimension))
                foreach (var index in indexes) dimension.Segments[index].ValueOverride = null;
            else
                TryRun(() => dimension.ValueOverride = null);
            return true;
        }
        catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.Text87(), 69, StringTable.Text85()); return false; }
    }

    private static IReadOnlyList<string?> ReadOverrides(Autodesk.Revit.DB.Dimension dimension)
    {
        // Without segments the list has exactly one entry, which is null when the override cannot
        // be read.
        if (!HasSegments(dimension)) return new[] { TryGet(() => dimension.ValueOverride) };
        var result = new List<string?>();
        foreach (DimensionSegment s in dimension.Segments) result.Add(s.ValueOverride);
        return result;
    }

    private static bool HasSegments(Autodesk.Revit.DB.Dimension dimension)
    {
        // If the segment count cannot be read, the dimension counts as having no segments, so
        // callers fall back to the dimension-level override.
        try { return dimension.NumberOfSegments >= 2 || (dimension.NumberOfSegments >= 1 && dimension.Segments?.Size > 0); }
        catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.Text88(), 94, StringTable.Text85()); return false; }
    }

    private static string? TryGet(Func<string?> getter)
    {
        try { return getter(); }
        catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.Text89(), 107, StringTable.Text85()); return null; }
    }

    private static void TryRun(Action action)
    {
        try { action(); }
        catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.Text90(), 120, StringTable.Text85()); }
    }
}
