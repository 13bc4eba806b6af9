/*
 * Finds four corner points of an element's solid on its extreme plane against a given normal. It
 * takes the first solid with non-trivial volume and collects its distinct edge endpoints. Each
 * point is projected onto the unit normal, and the points within a tolerance of the smallest
 * projection are kept. The result is null when there is no solid, fewer than four vertices, or
 * fewer than four points on that plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Segments.Domain.ValueObjects;

namespace App.FaceCorners
{
    internal static class VertexExtractor
    {
        /// <summary>
        /// Endpoints closer than this many feet count as one vertex, since adjacent edges share
        /// their corner points.
        /// </summary>
        private const double VertexMergeToleranceFeet = 1e-6;

        public static IReadOnlyList<Point3D> GetQuadCorners(
            Element element,
            Vector3D outwardNormal,
            double planeToleranceFeet)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            Solid solid = TryGetSolid(element);
            if (solid == null)
                return null;

            List<Point3D> vertices = CollectEdgeEndpoints(solid);
            if (vertices.Count < 4)
                return null;

            // Normalizing turns each dot product into a signed distance in feet, so
            // planeToleranceFeet compares like with like.
            Vector3D normalUnit = outwardNormal.Normalize();
            double minProjection = double.MaxValue;

            foreach (Point3D p in vertices)
            {
                double proj = Dot(p, normalUnit);
                if (proj < minProjection)
                    minProjection = proj;
            }

            List<Point3D> onPlane = new List<Point3D>(4);
            foreach (Point3D p in vertices)
            {
                if (Math.Abs(Dot(p, normalUnit) - minProjection) <= planeToleranceFeet)
                    onPlane.Add(p);
            }

            if (onPlane.Count < 4)
                return null;

            // Exactly four points come back in the order they were found, not sorted into any
            // winding.
            if (onPlane.Count == 4)
                return onPlane;

            // With more than four candidates, the points nearest the plane win, and ties break by
            // X, then Y, then Z, so the choice is repeatable. For example, of five equally distant
            // points, the one sorting last by X, Y, Z is dropped.
            return onPlane
                .OrderBy(p => Math.Abs(Dot(p, normalUnit) - minProjection))
                .ThenBy(p => p.X)
                .ThenBy(p => p.Y)
                .ThenBy(p => p.Z)
                .Take(4)
                .ToArray();
        }

        private static double Dot(Point3D p, Vector3D v)
        {
            return (p.X * v.X) + (p.Y * v.Y) + (p.Z * v.Z);
        }

        private static List<Point3D> CollectEdgeEndpoints(Solid solid)
        {
            List<Point3D> vertices = new List<Point3D>();
            foreach (Edge edge in solid.Edges)
            {
                AddUnique(vertices, edge.AsCurve().GetEndPoint(0).ToPoint3D());
                AddUnique(vertices, edge.AsCurve().GetEndPoint(1).ToPoint3D());
            }

            return vertices;
        }

        /// <summary>
        /// Scans every kept point, so the cost grows with the square of the vertex count.
        /// </summary>
        private static void AddUnique(List<Point3D> list, Point3D point)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].DistanceTo(point) <= VertexMergeToleranceFeet)
                    return;
            }

            list.Add(point);
        }

        /// <summary>
        /// Returns the first solid with volume above 1e-12 among the top-level objects and, for
        /// instances, their instance geometry. Empty or zero-volume solids are skipped.
        /// </summary>
        private static Solid TryGetSolid(Element element)
        {
            Options options = new Options
            {
                ComputeReferences = false,
                DetailLevel = ViewDetailLevel.Fine,
                IncludeNonVisibleObjects = false
            };

            GeometryElement geometry = element.get_Geometry(options);
            if (geometry == null)
                return null;

            foreach (GeometryObject obj in geometry)
            {
                if (obj is Solid direct && direct.Volume > 1e-12)
                    return direct;

                if (obj is GeometryInstance instance)
                {
                    GeometryElement instanceGeometry = instance.GetInstanceGeometry();
                    if (instanceGeometry == null)
                        continue;

                    foreach (GeometryObject inner in instanceGeometry)
                    {
                        if (inner is Solid solidInner && solidInner.Volume > 1e-12)
                            return solidInner;
                    }
                }
            }

            return null;
        }
    }
}
