/*
 * Builds HostFaceCorner anchors around the boundary of a planar face. Each edge loop is reduced to
 * the transformed start points of its edges, and points closer than the nominal pitch are merged.
 * Every remaining vertex then yields one anchor toward its previous neighbour and one toward its
 * next. Each anchor's outward vector is the edge direction, with its sign chosen against the
 * centroid of the first loop. That same centroid is used for every loop.
 */
using System;
using System.Collections.Generic;
using App.Segments;
using Autodesk.Revit.DB;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace App.FaceCorners
{
    public sealed class FaceCornerBuilder
    {
        public IReadOnlyList<Anchor> CreateFaceCorners(
            PlanarFace selectedFace,
            Transform documentToSourceTransform,
            Vector3D baseWorldNormal)
        {
            if (selectedFace is null)
            {
                throw new ArgumentNullException(nameof(selectedFace));
            }

            if (documentToSourceTransform is null)
            {
                throw new ArgumentNullException(nameof(documentToSourceTransform));
            }

            Vector3D normal = baseWorldNormal.Normalize();

            // Returning here also keeps EdgeLoops[0] from being read on a face that has no loops.
            if (selectedFace.EdgeLoops.Size == 0)
            {
                return Array.Empty<Anchor>();
            }

            // The profile pitch is passed on as the distance below which loop points count as
            // duplicates.
            double corneringHeight = ProfileParameters.Nominal.Pitch;

            // Only the first loop's centroid is computed, and it is shared by all loops.
            // CentroidOf throws ArgumentException when that loop has fewer than three edges, so
            // this method can throw on such a face.
            Point3D firstLoopCentroid = CentroidOf(
                CollectPoints(selectedFace.EdgeLoops[0], documentToSourceTransform));

            var boundaries = new List<Anchor>();

            for (int i = 0; i < selectedFace.EdgeLoops.Size; i++)
            {
                EdgeArray edgeLoop = selectedFace.EdgeLoops[i];
                IReadOnlyList<Point3D> points = CollectPoints(edgeLoop, documentToSourceTransform);

                boundaries.AddRange(CreatePolylines(
                    points,
                    normal,
                    corneringHeight,
                    firstLoopCentroid));
            }

            return boundaries;
        }
        private static IReadOnlyList<Anchor> CreatePolylines(
            IReadOnlyList<Point3D> points,
            Vector3D planeNormal,
            double offset,
            Point3D faceCentroid)
        {
            // Later loops with fewer than three points, before or after merging, yield no anchors
            // instead of throwing.
            if (points.Count < 3)
            {
                return Array.Empty<Anchor>();
            }

            // Remove near-duplicate points
            IReadOnlyList<Point3D> uniquePoints = GeometryMath.RemoveNearDuplicatePoints(points, offset);

            if (uniquePoints.Count < 3)
            {
                return Array.Empty<Anchor>();
            }

            Vector3D planeNormalDirect = planeNormal.Normalize();

            // Capacity is two per point, since each vertex adds up to two anchors.
            var boundaries = new List<Anchor>(uniquePoints.Count * 2);

            for (int i = 0; i < uniquePoints.Count; i++)
            {
                Point3D current = uniquePoints[i];
                // The indices wrap around the loop. With 4 points, i=0 takes previous index 3 and
                // next index 1.
                Point3D previous = uniquePoints[(i - 1 + uniquePoints.Count) % uniquePoints.Count];
                Point3D next = uniquePoints[(i + 1) % uniquePoints.Count];

                // Because each vertex adds anchors toward both neighbours, every edge is
                // represented twice, once from each end. A square loop gives 8 anchors.
                AddBoundary(
                    boundaries,
                    current,
                    previous,
                    planeNormalDirect,
                    faceCentroid);

                AddBoundary(
                    boundaries,
                    current,
                    next,
                    planeNormalDirect,
                    faceCentroid);
            }

            return boundaries;
        }

        private static void AddBoundary(
            List<Anchor> boundaries,
            Point3D start,
            Point3D end,
            Vector3D planeNormal,
            Point3D faceCentroid)
        {
            Vector3D lineVector = start.VectorTo(end);

            // Coincident neighbours are skipped, so a vertex may add fewer than two anchors.
            if (lineVector.IsZeroLength)
            {
                return;
            }
            Vector3D outwardNormal = OutwardEdgeZ(
                lineVector.Normalize(),
                planeNormal,
                start,
                faceCentroid);

            boundaries.Add(
                new Anchor(
                    CornerKind.HostFaceCorner,
                    start,
                    start,
                    end,
                    start,
                    start,
                    outwardNormal,
                    planeNormal));

        }
        /// <summary>
        /// Returns the edge direction or its negation, never a perpendicular. The sign follows the
        /// dot product between the vector to the centroid and GeometryMath.BasisNormal(direction,
        /// normal).
        /// </summary>
        private static Vector3D OutwardEdgeZ(
            Vector3D boundaryDirection,
            Vector3D planeNormal,
            Point3D segmentStart,
            Point3D faceCentroid)
        {
            Vector3D direction = boundaryDirection.Normalize();
            Vector3D normal = planeNormal.Normalize();

            // Outward direction of the edge 
            Vector3D outwardViewXYplane = GeometryMath.BasisNormal(direction, normal);

            Vector3D toFaceCentre = segmentStart.VectorTo(faceCentroid);

            // When the vertex sits exactly on the centroid, no side can be judged and the
            // direction is kept unchanged.
            if (toFaceCentre.IsZeroLength)
            {
                return direction;
            }

            // A zero dot product counts as non-negative, so ties also keep the direction.
            if (toFaceCentre.Dot(outwardViewXYplane) >= 0)
            {
                return direction;
            }

            return direction.Negate();
        }
        private static List<Point3D> CollectPoints(
            EdgeArray faceLoop,
            Transform transform)
        {
            var points = new List<Point3D>();

            // Only endpoint 0 of each edge is taken, so a loop of n edges yields n points in loop
            // order.
            foreach (Edge edge in faceLoop)
            {
                Curve sourceCurve = edge.AsCurve();
                Curve transformedCurve = sourceCurve.CreateTransformed(transform);

                points.Add(GeometryConverter.ToPoint3D(transformedCurve.GetEndPoint(0)));
            }

            return points;
        }

        /// <summary>
        /// Averages the midpoints of consecutive point pairs. Each point lands in two midpoints at
        /// half weight, so the result equals the plain vertex mean. For example, the square
        /// (0,0),(2,0),(2,2),(0,2) has midpoints (1,0),(2,1),(1,2),(0,1), whose mean is (1,1).
        /// </summary>
        private static Point3D CentroidOf(IReadOnlyList<Point3D> points)
        {
            if (points.Count < 3)
            {
                throw new ArgumentException("Face loop must contain at least three points.", nameof(points));
            }

            double x = 0;
            double y = 0;
            double z = 0;

            for (int i = 0; i < points.Count; i++)
            {
                Point3D start = points[i];
                Point3D end = points[(i + 1) % points.Count];
                x += (start.X + end.X) / 2;
                y += (start.Y + end.Y) / 2;
                z += (start.Z + end.Z) / 2;
            }

            int n = points.Count;
            return new Point3D(x / n, y / n, z / n);
        }
    }
}
