using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace App.Segments;

/// <summary>
/// Segment label and colour resolution.
/// </summary>
public static class SegmentLabelColor
{
    /// <summary>
    /// Label and colour for a segment: the profile's own pair in shared mode, the stored pair when it is complete,
    /// otherwise the pair resolved from the first sibling, falling back to the profile's own pair.
    /// </summary>
    public static (string Mark, SegmentColor Color) ResolveLabelAndColor(SegmentProfile profile,
        InstanceMode mode,
        PlacementCommand stored,
        IReadOnlyList<Segment2> siblings)
    {
        // Shared mode ignores the stored pair and the siblings entirely.
        if (mode == InstanceMode.Shared)
        {
            return (profile.RalCode(), profile.PaintColor());
        }

        var scope = stored.G();
        // A stored pair is used only for these two scopes and only when both label and colour are
        // present; a half-filled pair falls through.
        if (scope is SegmentScope.Unresolved or SegmentScope.WithMeasuringLine)
        {
            var mark = stored.H();
            var col = stored.h();
            if (mark is not null && col is not null)
            {
                return (mark, col.Value);
            }
        }

        // Siblings are compared against a Unique copy of the profile, so matching does not depend
        // on the profile's sharing mode.
        var target = profile.Sharing() != InstanceMode.Unique
            ? profile.WithChanges(null, null, null, null, null, null, null, null, null, null, InstanceMode.Unique)
            : profile;

        // Only the first sibling supplies the label and colour; an empty list or a match falls
        // back to the profile's own pair.
        if (siblings.Count > 0 && !SegmentSplitter.a(siblings, target))
        {
            var firstSibling = siblings[0];
            return (LabelResolver.ResolveLabel(firstSibling, target), ColorResolver.ResolveSegmentColor(firstSibling, target));
        }

        return (profile.RalCode(), profile.PaintColor());
    }
}
