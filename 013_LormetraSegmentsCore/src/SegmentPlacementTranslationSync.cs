/*
 * Decides whether one corner set is another moved without rotation or scaling, and recovers a run
 * anchor from four measured corners. MatchCorners takes the offset between the two centroids as
 * the candidate move. It then requires each expected corner, shifted by that move, to land within
 * tolerance on a distinct actual corner; ApplyDelta applies such a move to a point.
 * TryResolveAnchorFromBaseCorners works on its own, picking the corner lowest along both the run
 * and width axes and offsetting it.
 */
namespace Lormetra.Segments.Core;

using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;

/// <summary>Detects pure translations between corner sets for host movement / detachment.</summary>
public static class SegmentPlacementTranslationSync
{
    /// <summary>
    /// One millimetre expressed in feet, at 304.8 mm per foot.
    /// </summary>
    public const double DefaultToleranceFeet = 1.0 / 304.8;

    public readonly record struct TranslationMatch(
        bool IsPureTranslation,
        Vector3D Delta,
        bool IsSignificant);

    public static TranslationMatch MatchCorners(
        IReadOnlyList<Point3D> expectedCorners,
        IReadOnlyList<Point3D> actualCorners,
        double toleranceFeet = DefaultToleranceFeet)
    {
        if (expectedCorners == null) throw new ArgumentNullException(nameof(expectedCorners));
        if (actualCorners == null) throw new ArgumentNullException(nameof(actualCorners));
        if (toleranceFeet < 0d) throw new ArgumentOutOfRangeException(nameof(toleranceFeet));

        // Unequal or empty sets cannot match one to one, and this guard also keeps Centroid from
        // dividing by zero.
        if (expectedCorners.Count == 0 || actualCorners.Count == 0 || expectedCorners.Count != actualCorners.Count)
            return new TranslationMatch(false, default, false);

        Point3D expectedCentroid = Centroid(expectedCorners);
        Point3D actualCentroid = Centroid(actualCorners);
        // Example: the unit square (0,0,0),(1,0,0),(1,1,0),(0,1,0) against the same square at x+2
        // gives centroids (0.5,0.5,0) and (2.5,0.5,0), so delta is (2,0,0). Every shifted corner
        // hits an actual one and 2 exceeds the tolerance, so the result is a significant pure
        // translation whatever order the corners are listed in.
        Vector3D delta = expectedCentroid.VectorTo(actualCentroid);

        if (!AreTranslationCorresponding(expectedCorners, actualCorners, delta, toleranceFeet))
            return new TranslationMatch(false, default, false);

        // A move within the tolerance still counts as a pure translation but is reported as not
        // significant.
        bool significant = delta.Length > toleranceFeet;
        return new TranslationMatch(true, delta, significant);
    }

    public static Point3D ApplyDelta(Point3D startPoint, Vector3D delta) => startPoint.Translate(delta);

    /// <summary>
    /// After WPF detach clears movement, snapped wall may still report frozen corners for heuristic detection.
    /// Resolves the occupied base-plane corner that matches the logical run anchor before clearing.
    /// </summary>
    public static bool TryResolveAnchorFromBaseCorners(
        IReadOnlyList<Point3D> actualCorners,
        Vector3D direction,
        Vector3D normal,
        bool isWidthMirrored,
        double overlap,
        double sideOffset,
        out Point3D resolvedAnchor,
        double toleranceFeet = DefaultToleranceFeet)
    {
        resolvedAnchor = default;
        if (actualCorners == null || actualCorners.Count != 4)
            return false;

        // A zero direction falls back to the X axis and a zero width to the Y axis instead of
        // normalizing a zero vector.
        Vector3D alongUnit = direction.IsZeroLength ? new Vector3D(1d, 0d, 0d) : direction.Normalize();
        double widthSign = isWidthMirrored ? -1d : 1d;
        Vector3D widthUnit = SegmentFootprint.GetWidthDirection(alongUnit, normal).Scale(widthSign);
        Vector3D sideUnit = widthUnit.IsZeroLength ? new Vector3D(0d, 1d, 0d) : widthUnit.Normalize();

        double minAlong = double.MaxValue;
        double minSide = double.MaxValue;
        var alongValues = new double[4];
        var sideValues = new double[4];

        for (int i = 0; i < 4; i++)
        {
            Point3D p = actualCorners[i];
            double along = p.X * alongUnit.X + p.Y * alongUnit.Y + p.Z * alongUnit.Z;
            double side = p.X * sideUnit.X + p.Y * sideUnit.Y + p.Z * sideUnit.Z;
            alongValues[i] = along;
            sideValues[i] = side;
            if (along < minAlong) minAlong = along;
            if (side < minSide) minSide = side;
        }

        int anchorIndex = -1;
        for (int i = 0; i < 4; i++)
        {
            // The anchor is the first corner that sits at both minima at once. If the run is along
            // X and sideUnit is (0,1,0), corners (0,0,0),(10,0,0),(10,2,0),(0,2,0) project to
            // along 0,10,10,0 and side 0,0,2,2, so index 0 wins; a footprint turned against these
            // axes may have no such corner, and the method then returns false.
            if (System.Math.Abs(alongValues[i] - minAlong) <= toleranceFeet
                && System.Math.Abs(sideValues[i] - minSide) <= toleranceFeet)
            {
                anchorIndex = i;
                break;
            }
        }

        if (anchorIndex < 0)
            return false;

        Point3D occupiedCorner = actualCorners[anchorIndex];
        Point3D logicalAnchor = occupiedCorner;

        // Continuing the example, overlap 0.5 and sideOffset -0.25 move (0,0,0) to (0.5,-0.25,0).
        if (System.Math.Abs(overlap) > 0d)
            logicalAnchor = logicalAnchor.Translate(alongUnit.Scale(overlap));

        if (System.Math.Abs(sideOffset) > 0d)
            logicalAnchor = logicalAnchor.Translate(sideUnit.Scale(sideOffset));

        resolvedAnchor = logicalAnchor;
        return true;
    }

    private static Point3D Centroid(IReadOnlyList<Point3D> points)
    {
        double sx = 0d, sy = 0d, sz = 0d;
        for (int i = 0; i < points.Count; i++)
        {
            sx += points[i].X;
            sy += points[i].Y;
            sz += points[i].Z;
        }

        int n = points.Count;
        return new Point3D(sx / n, sy / n, sz / n);
    }

    private static bool AreTranslationCorresponding(
        IReadOnlyList<Point3D> expected,
        IReadOnlyList<Point3D> actual,
        Vector3D delta,
        double tolerance)
    {
        // Greedy one-to-one matching: each expected corner claims the nearest unclaimed actual
        // corner, and the check fails as soon as that nearest one lies beyond the tolerance.
        var used = new bool[actual.Count];
        for (int i = 0; i < expected.Count; i++)
        {
            Point3D shifted = expected[i].Translate(delta);
            int bestIndex = -1;
            double bestDistance = double.MaxValue;
            for (int j = 0; j < actual.Count; j++)
            {
                if (used[j])
                    continue;
                double d = shifted.DistanceTo(actual[j]);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    bestIndex = j;
                }
            }

            if (bestIndex < 0 || bestDistance > tolerance)
                return false;

            used[bestIndex] = true;
        }

        return true;
    }
}
