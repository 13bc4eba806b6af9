/*
 * Provides point-set helpers for aligning geometry. GetTranslation finds a pure translation that
 * carries one set of points onto another. TryGetCornerPoint picks the corner of a four-point
 * outline that is minimal along both an axis and a cross direction, then shifts it by offsets.
 * GetTranslation derives the shift from the two centroids and confirms it with
 * MatchesWithTranslation, and it calls ComputeCentroid only after checking that the counts are
 * equal and non-zero.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;

namespace App.Segments
{
    public static class PointSetMatcher
    {
        /// <summary>既定の点同期トレランス[ft]（1mm相当）。</summary>
        public const double DefaultToleranceFeet = 0.0032808398950131233;

        public static TranslationResult GetTranslation(
            System.Collections.Generic.IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> sourcePoints,
            System.Collections.Generic.IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> targetPoints,
            double tolerance = DefaultToleranceFeet)
        {
            if (sourcePoints == null)
            {
                throw new System.ArgumentNullException(nameof(sourcePoints));
            }

            if (targetPoints == null)
            {
                throw new System.ArgumentNullException(nameof(targetPoints));
            }

            if (tolerance < 0d)
            {
                throw new System.ArgumentOutOfRangeException(nameof(tolerance));
            }

            // Sets of unequal or zero size cannot be matched point for point, and returning here
            // also keeps ComputeCentroid from dividing by zero.
            if (sourcePoints.Count == 0 || targetPoints.Count == 0 || sourcePoints.Count != targetPoints.Count)
            {
                return new TranslationResult(
                    false,
                    new Lormetra.Segments.Domain.ValueObjects.Vector3D(0d, 0d, 0d),
                    false);
            }

            var sourceCentroid = ComputeCentroid(sourcePoints);
            var targetCentroid = ComputeCentroid(targetPoints);
            // The translation is the vector from the source centroid to the target centroid; for
            // example sources (0,0,0) and (1,0,0) against targets (2,0,0) and (3,0,0) give
            // centroids (0.5,0,0) and (2.5,0,0) and a translation of (2,0,0).
            var translation = sourceCentroid.VectorTo(targetCentroid);

            var matched = MatchesWithTranslation(sourcePoints, targetPoints, translation, tolerance);
            if (!matched)
            {
                return new TranslationResult(
                    false,
                    new Lormetra.Segments.Domain.ValueObjects.Vector3D(0d, 0d, 0d),
                    false);
            }

            // IsNonZero is true only when the shift is longer than the tolerance; in the example
            // above a length of 2 exceeds the default tolerance, so it is true.
            var isNonZero = translation.Length > tolerance;
            return new TranslationResult(true, translation, isNonZero);
        }

        public static Lormetra.Segments.Domain.ValueObjects.Point3D OffsetPoint(
            Lormetra.Segments.Domain.ValueObjects.Point3D point,
            Lormetra.Segments.Domain.ValueObjects.Vector3D offset)
        {
            return point.Translate(offset);
        }

        public static bool TryGetCornerPoint(
            System.Collections.Generic.IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> corners,
            Lormetra.Segments.Domain.ValueObjects.Vector3D axis,
            Lormetra.Segments.Domain.ValueObjects.Vector3D normal,
            bool flip,
            double axisOffset,
            double crossOffset,
            out Lormetra.Segments.Domain.ValueObjects.Point3D cornerPoint,
            double tolerance = DefaultToleranceFeet)
        {
            cornerPoint = new Lormetra.Segments.Domain.ValueObjects.Point3D(0d, 0d, 0d);

            // Exactly four corners are required; on any failure cornerPoint is left at the origin.
            var isValid = corners == null || corners.Count != 4
                ? false
                : true;
            if (!isValid)
            {
                return false;
            }

            // A zero axis falls back to the X unit vector and a zero cross direction to the Y unit
            // vector, so the projections below always use unit directions.
            var axisUnit = axis.IsZeroLength ? new Lormetra.Segments.Domain.ValueObjects.Vector3D(1d, 0d, 0d) : axis.Normalize();

            // Flip reverses the cross direction, so the minimum along it selects the opposite side
            // of the outline.
            var sign = flip ? -1d : 1d;
            var basisNormal = GeometryMath.BasisNormal(axisUnit, normal);
            var crossVector = basisNormal.Scale(sign);

            var crossUnit = crossVector.IsZeroLength ? new Lormetra.Segments.Domain.ValueObjects.Vector3D(0d, 1d, 0d) : crossVector.Normalize();

            var minAxis = double.MaxValue;
            var minCross = double.MaxValue;

            double[] axisValues = new double[4];
            double[] crossValues = new double[4];

            for (var index = 0; index < 4; index++)
            {
                var corner = corners[index];
                var axisValue = (corner.X * axisUnit.X) + (corner.Y * axisUnit.Y) + (corner.Z * axisUnit.Z);
                var crossValue = (corner.X * crossUnit.X) + (corner.Y * crossUnit.Y) + (corner.Z * crossUnit.Z);

                axisValues[index] = axisValue;
                crossValues[index] = crossValue;

                if (axisValue < minAxis)
                {
                    minAxis = axisValue;
                }

                if (crossValue < minCross)
                {
                    minCross = crossValue;
                }
            }

            var selectedIndex = -1;
            // A corner is chosen only if it is minimal along both directions at once, within
            // tolerance, and the first such corner wins. For a unit square
            // (0,0,0),(1,0,0),(1,1,0),(0,1,0) with axis X and crossUnit +Y the result is (0,0,0),
            // and with crossUnit -Y it is (0,1,0). If the two minima belong to different corners,
            // as for an outline rotated against the axes, no corner qualifies.
            for (var index = 0; index < 4; index++)
            {
                if (Math.Abs(axisValues[index] - minAxis) <= tolerance &&
                    Math.Abs(crossValues[index] - minCross) <= tolerance)
                {
                    selectedIndex = index;
                    break;
                }
            }

            if (selectedIndex < 0)
            {
                return false;
            }

            var result = corners[selectedIndex];

            // The offsets are applied along the same unit directions used for selection, axis
            // first and then cross.
            if (Math.Abs(axisOffset) > 0d)
            {
                result = result.Translate(axisUnit.Scale(axisOffset));
            }

            if (Math.Abs(crossOffset) > 0d)
            {
                result = result.Translate(crossUnit.Scale(crossOffset));
            }

            cornerPoint = result;
            return true;
        }

        private static Lormetra.Segments.Domain.ValueObjects.Point3D ComputeCentroid(
            System.Collections.Generic.IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> points)
        {
            double sumX = 0d;
            double sumY = 0d;
            double sumZ = 0d;

            for (var index = 0; index < points.Count; index++)
            {
                sumX += points[index].X;
                sumY += points[index].Y;
                sumZ += points[index].Z;
            }

            var count = points.Count;
            return new Lormetra.Segments.Domain.ValueObjects.Point3D(sumX / count, sumY / count, sumZ / count);
        }

        private static bool MatchesWithTranslation(
            System.Collections.Generic.IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> sourcePoints,
            System.Collections.Generic.IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> targetPoints,
            Lormetra.Segments.Domain.ValueObjects.Vector3D translation,
            double tolerance)
        {
            // Matching is greedy in source order: each translated source claims its nearest unused
            // target and claims are never revisited, so each target is used at most once.
            bool[] used = new bool[targetPoints.Count];

            for (var sourceIndex = 0; sourceIndex < sourcePoints.Count; sourceIndex++)
            {
                var moved = sourcePoints[sourceIndex].Translate(translation);

                var bestIndex = -1;
                var bestDistance = double.MaxValue;

                for (var targetIndex = 0; targetIndex < targetPoints.Count; targetIndex++)
                {
                    if (used[targetIndex])
                    {
                        continue;
                    }

                    var distance = moved.DistanceTo(targetPoints[targetIndex]);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestIndex = targetIndex;
                    }
                }

                // A single source without an unused target within tolerance fails the whole match.
                if (bestIndex < 0 || bestDistance > tolerance)
                {
                    return false;
                }

                used[bestIndex] = true;
            }

            return true;
        }

        /// <summary>
        /// Translation is the zero vector whenever Found is false.
        /// </summary>
        public readonly record struct TranslationResult(
            bool Found,
            Lormetra.Segments.Domain.ValueObjects.Vector3D Translation,
            bool IsNonZero);
    }
}
