using System;
using System.Collections.Generic;
using Core;
using Lormetra.Segments.Core;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace App.Segments;

/// <summary>
/// Pure decision function for importing a segment row.
/// </summary>
public static class ImportPlanner
{
    /// <summary>
    /// Absolute threshold for AreClose; for example, 2.0 and 2.0000000001 differ by 1e-10 and count
    /// as the same length.
    /// </summary>
    private const double Tolerance = 1e-9;

    /// <summary>
    /// Compute the decision for a (current row, optional existing record, target segment) triple.
    /// </summary>
    public static I PlanSegmentImport(l row, Segment2 existing, SegmentProfile profile, IReadOnlyList<SegmentProfile> profiles, int ant = 1)
    {
        bool structurallyEquivalent = row.A(existing, profile);
        if (structurallyEquivalent)
        {
            return I.NoOp;
        }

        bool markMissing = !row.E();
        if (markMissing)
        {
            return I.A(K.EmptyMark);
        }

        bool dimensionsInvalid = !row.A(out var dims);
        if (dimensionsInvalid)
        {
            return I.A(K.InvalidDimensions);
        }

        var trimmedMark = row.A().Trim();
        SegmentProfile dup = ModelLookup.FindItemByName(trimmedMark, profiles);
        // Finding the profile being imported into is not a collision; only a match with a
        // different Id is.
        bool collidesElsewhere = dup is not null && dup.Id() != profile.Id();
        if (collidesElsewhere)
        {
            return I.A(dup!.Id());
        }

        // This runs even when the lookup above found no other profile. A name that
        // NameAvailability still rejects therefore yields K.DuplicateMark rather than a collision
        // id.
        bool stillUnique = NameAvailability.IsNameAvailable(trimmedMark, new Guid?(profile.Id()), profiles);
        if (!stillUnique)
        {
            return I.A(K.DuplicateMark);
        }

        // This applies only to Unique profiles. It is checked before the RAL difference, so when
        // both differ only the length result is returned.
        bool lengthDiffers = profile.Sharing() == InstanceMode.Unique && row.a(existing, profile);
        if (lengthDiffers)
        {
            double currentLength = LengthResolver.ResolveLength(existing, profile);
            return I.A(row.B(), currentLength);
        }

        bool ralDiffers = profile.Sharing() == InstanceMode.Unique && row.B(existing, profile);
        if (ralDiffers)
        {
            string currentRal = LabelResolver.ResolveLabel(existing, profile);
            SegmentColor currentColor = ColorResolver.ResolveSegmentColor(existing, profile);
            string ralNorm = SegmentProfile.NormalizeRalCode(row.d());
            // An unknown RAL code falls back to the existing segment's colour here, whereas the
            // merge path below falls back to the profile's paint colour.
            SegmentColor ralRgb = RalColorLookup.TryGetRgb(ralNorm, out var rgb) ? rgb : currentColor;
            return I.A(ralNorm, ralRgb, currentRal, currentColor);
        }

        string wantDescription = row.A;
        string wantUnfoldedWidth = row.a;
        bool lengthChangedOnUnique =
            profile.Sharing() == InstanceMode.Unique && !AreClose(row.B(), LengthResolver.ResolveLength(existing, profile));
        // Unique with a changed length gives WithMeasuringLine, and Unique with the same length
        // gives Own. Any other sharing mode gives Shared.
        SegmentScope wantScope = profile.Sharing() == InstanceMode.Unique
            ? (lengthChangedOnUnique ? SegmentScope.WithMeasuringLine : SegmentScope.Own)
            : SegmentScope.Shared;
        string wantRal = SegmentProfile.NormalizeRalCode(row.d());
        SegmentColor wantRgb = RalColorLookup.TryGetRgb(wantRal, out var ralPair) ? ralPair : profile.PaintColor();
        Guid profileId = profile.Id();
        // A blank or whitespace-only description becomes null instead of an empty string.
        string mergedDescription = string.IsNullOrWhiteSpace(wantDescription) ? null : wantDescription.Trim();
        Dimensions mergedDims = dims;
        string mergedUnfoldedWidth = string.IsNullOrWhiteSpace(wantUnfoldedWidth) ? null : wantUnfoldedWidth.Trim();
        string mergedScheduleGroup = row.D();
        string mergedRal = wantRal;
        SegmentColor? mergedColor = wantRgb;
        var mergedScope = wantScope;
        IReadOnlyList<Guid> mergedTargetIds;
        // Target ids are set only when a Unique profile's length changed. They then hold just the
        // existing segment's id.
        if (!lengthChangedOnUnique)
        {
            mergedTargetIds = null;
        }
        else
        {
            var targetIds = new ReadOnlyItems<Guid>(existing.Id());
            mergedTargetIds = targetIds;
        }

        PlacementCommand request = new PlacementCommand(
            profileId,
            trimmedMark,
            mergedDescription,
            mergedDims,
            0,
            null,
            false,
            mergedUnfoldedWidth,
            mergedScheduleGroup,
            mergedRal,
            mergedColor,
            null,
            mergedScope,
            null,
            null,
            null,
            mergedTargetIds,
            false);

        // Changes are reported only when sharing equals the enum's default value, ant exceeds 1,
        // and one of the two row comparisons holds.
        bool reportsChanges = profile.Sharing() == default(InstanceMode) && ant > 1
            && (row.a(existing, profile) || row.B(existing, profile));
        if (reportsChanges)
        {
            bool lengthChanged = !AreClose(row.B(), LengthResolver.ResolveLength(existing, profile));
            // Ordinal comparison, so RAL codes differing only in case count as changed.
            bool ralChanged = !string.Equals(wantRal, LabelResolver.ResolveLabel(existing, profile), StringComparison.Ordinal);
            return I.A(request, row.B(), wantRal, wantRgb, lengthChanged, ralChanged);
        }

        return I.A(request);
    }

    private static bool AreClose(double x, double y) => Math.Abs(x - y) < Tolerance;
}
