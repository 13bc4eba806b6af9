/*
 * Turns a list of reverted parameter syncs into one toast message, or null when there is nothing
 * to report. Each revert maps to one or more localized reason strings. Duplicate texts are dropped
 * while first-seen order is kept. The result is either a single reason with the singular
 * "restored" note, or a count heading followed by bullet lines and the plural note.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Core;
using Lormetra.Segments.Localization;

namespace Lormetra.Segments.UI.Dialogs;

/// <summary>Toast-Text für zurückgesetzte Parameter-Werte mit den Ursachen.</summary>
public static class ParameterSyncRevertToastText
{
    public static string? Build(
        IReadOnlyList<(SegmentParameterSyncRevertReason Reason, SegmentParameterValues AttemptedValues)> reverts,
        IPluginStrings strings)
    {
        // An empty list yields no toast, so callers get null rather than an empty string.
        if (reverts.Count == 0) return null;

        var reasons = new List<string>();
        foreach ((SegmentParameterSyncRevertReason reason, SegmentParameterValues attempted) in reverts)
        {
            // Reasons not handled here add nothing, so a list made only of such reasons ends at
            // the null check below.
            switch (reason)
            {
                case SegmentParameterSyncRevertReason.EmptyMark:
                    reasons.Add(strings.ToastParameterRevertEmptyMark);
                    break;
                case SegmentParameterSyncRevertReason.DuplicateMark:
                    reasons.Add(strings.ToastParameterRevertDuplicateMark);
                    break;
                case SegmentParameterSyncRevertReason.InvalidDimensions:
                    // One revert with invalid dimensions can add up to three lines, one for each
                    // non-positive length, width or thickness.
                    bool addedDimension = false;
                    if (attempted.Length <= 0) { reasons.Add(strings.ToastParameterRevertInvalidLength); addedDimension = true; }
                    if (attempted.Width <= 0) { reasons.Add(strings.ToastParameterRevertInvalidWidth); addedDimension = true; }
                    if (attempted.Thickness <= 0) { reasons.Add(strings.ToastParameterRevertInvalidThickness); addedDimension = true; }
                    // If none of the three values is zero or negative, the length message is added
                    // so the revert still contributes a reason.
                    if (!addedDimension) reasons.Add(strings.ToastParameterRevertInvalidLength);
                    break;
            }
        }

        if (reasons.Count == 0) return null;

        // Ordinal de-duplication keeps the first occurrence of each text in order, so two reverts
        // with the same cause produce one bullet.
        var distinctReasons = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (string reason in reasons)
        {
            if (seen.Add(reason))
                distinctReasons.Add(reason);
        }

        // The singular suffix needs exactly one revert with exactly one distinct reason. For
        // example, one revert with length and width both zero gives two reasons, and so the plural
        // form.
        string valueSuffix = reverts.Count == 1 && distinctReasons.Count == 1
            ? strings.ToastParameterRevertValueRestored
            : strings.ToastParameterRevertValuesRestored;

        if (distinctReasons.Count == 1 && reverts.Count == 1)
            return distinctReasons[0] + Environment.NewLine + valueSuffix;

        var builder = new System.Text.StringBuilder();
        // The heading counts reverts, not reasons: three duplicate-mark reverts give a heading for
        // 3 followed by a single bullet.
        builder.Append(strings.ToastParameterRevertCouldNotApply(reverts.Count));
        foreach (string line in distinctReasons)
        {
            builder.Append(Environment.NewLine);
            builder.Append("• ");
            builder.Append(line);
        }

        builder.Append(Environment.NewLine);
        builder.Append(Environment.NewLine);
        builder.Append(valueSuffix);
        return builder.ToString();
    }
}
