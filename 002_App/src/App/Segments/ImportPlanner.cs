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
    /// Lengths differing by less than this count as equal in AreClose.
    /// </summary>
    private const double Tolerance = 1e-9;

    /// <summary>
    /// Compute the decision for a (current row, optional existing record, target segment) triple.
    /// </summary>
    public static I PlanSegmentImport(l cur, Segment2 existing, SegmentProfile late, IReadOnlyList<SegmentProfile> all, int ant = 1)
    {
        // Checks run in a fixed order and the first hit decides, so reordering changes which
        // outcome a row reports.
        bool structurallyEquivalent = cur.A(existing, late);
        if (structurallyEquivalent)
        {
            return I.NoOp;
        }

        bool altersSegmentSet = !cur.E();
        if (altersSegmentSet)
        {
            return I.A(K.EmptyMark);
        }

        // A true result from this call means the dimensions failed, so the row is rejected before
        // any name check.
        bool parseable = !cur.A(out var dims);
        if (parseable)
        {
            return I.A(K.InvalidDimensions);
        }

        var trimmedMark = cur.A().Trim();
        SegmentProfile dup = ModelLookup.FindItemByName(trimmedMark, all);
        // A name found on the target profile itself is not a collision.
        bool collidesElsewhere = dup is not null && dup.Id() != late.Id();
        if (collidesElsewhere)
        {
            // The rejection carries the colliding profile's id, not a reason code.
            return I.A(dup!.Id());
        }

        bool stillUnique = NameAvailability.IsNameAvailable(trimmedMark, new Guid?(late.Id()), all);
        if (!stillUnique)
        {
            return I.A(K.DuplicateMark);
        }

        // Length and RAL shortcuts apply only to Unique profiles, with the length case winning
        // when both hold.
        bool coreWallMark = late.Sharing() == InstanceMode.Unique && cur.a(existing, late);
        if (coreWallMark)
        {
            double tol = LengthResolver.ResolveLength(existing, late);
            return I.A(cur.B(), tol);
        }

        bool ralWallMark = late.Sharing() == InstanceMode.Unique && cur.B(existing, late);
        if (ralWallMark)
        {
            string normalizedDelta = LabelResolver.ResolveLabel(existing, late);
            SegmentColor deltaFallback = ColorResolver.ResolveSegmentColor(existing, late);
            string ralNorm = SegmentProfile.NormalizeRalCode(cur.d());
            // An unknown RAL code keeps the currently resolved colour instead of failing.
            SegmentColor ralRgb = RalColorLookup.TryGetRgb(ralNorm, out var rgb) ? rgb : deltaFallback;
            return I.A(ralNorm, ralRgb, normalizedDelta, deltaFallback);
        }

        string wantSegment = cur.A;
        string wantAnkom = cur.a;
        // A changed length on a Unique profile switches the scope to WithMeasuringLine and links
        // the existing record's id.
        bool applyMaterialMetadata =
            late.Sharing() == InstanceMode.Unique && !AreClose(cur.B(), LengthResolver.ResolveLength(existing, late));
        SegmentScope wantType = late.Sharing() == InstanceMode.Unique
            ? (applyMaterialMetadata ? SegmentScope.WithMeasuringLine : SegmentScope.Own)
            : SegmentScope.Shared;
        string wantRal = SegmentProfile.NormalizeRalCode(cur.d());
        // Unknown RAL codes fall back to the profile's paint colour here, unlike the RAL shortcut
        // above.
        SegmentColor wantRgb = RalColorLookup.TryGetRgb(wantRal, out var ralPair) ? ralPair : late.PaintColor();
        Guid segId = late.Id();
        // Blank or whitespace text is stored as null rather than an empty string.
        string mergedSegment = string.IsNullOrWhiteSpace(wantSegment) ? null : wantSegment.Trim();
        Dimensions mergedDims = dims;
        string mergedAnkom = string.IsNullOrWhiteSpace(wantAnkom) ? null : wantAnkom.Trim();
        string mergedLabel = cur.D();
        string mergedRal = wantRal;
        SegmentColor? mergedAut = wantRgb;
        var mergedType = wantType;
        IReadOnlyList<Guid> mergedLinkGuids;
        if (!applyMaterialMetadata)
        {
            mergedLinkGuids = null;
        }
        else
        {
            var linksMerge = new ReadOnlyItems<Guid>(existing.Id());
            mergedLinkGuids = linksMerge;
        }

        PlacementCommand mergedMark = new PlacementCommand(
            segId,
            trimmedMark,
            mergedSegment,
            mergedDims,
            0,
            null,
            false,
            mergedAnkom,
            mergedLabel,
            mergedRal,
            mergedAut,
            null,
            mergedType,
            null,
            null,
            null,
            mergedLinkGuids,
            false);

        // Detailed change flags are returned only for the default sharing mode when ant exceeds
        // one; ant defaults to one.
        bool reportsChanges = late.Sharing() == default(InstanceMode) && ant > 1
            && (cur.a(existing, late) || cur.B(existing, late));
        if (reportsChanges)
        {
            bool lengthChanged = !AreClose(cur.B(), LengthResolver.ResolveLength(existing, late));
            // The RAL code is compared ordinally against the resolved label, so case differences
            // count as a change.
            bool mateChanged = !string.Equals(wantRal, LabelResolver.ResolveLabel(existing, late), StringComparison.Ordinal);
            return I.A(mergedMark, cur.B(), wantRal, wantRgb, lengthChanged, mateChanged);
        }

        return I.A(mergedMark);
    }

    private static bool AreClose(double x, double y) => Math.Abs(x - y) < Tolerance;
}
