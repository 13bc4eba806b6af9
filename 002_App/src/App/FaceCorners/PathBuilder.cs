/*
 * Turns the footprint corners into a closed loop of lines and extrudes that loop into a solid. The
 * material goes on the solid, and no graphics style is set.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Segments.Core;
using Lormetra.Segments.Domain;

namespace App.FaceCorners
{
    /// <summary>
    /// Builds a segment's plate solid: its footprint on the host face, extruded along the face
    /// normal by the type's thickness.
    /// </summary>
    internal static class PathBuilder
    {
        public static Solid BuildPlateSolid(Segment segment, SegmentDefinition definition, ElementId materialId)
        {
            IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> corners = SegmentFootprint.BuildCorners(
                segment.StartPoint, segment.Direction, segment.Normal,
                SegmentEffectiveLength.Resolve(segment, definition), definition.Dimensions.Width,
                segment.IsWidthMirrored, segment.Overlap, segment.SideOffset);
            List<XYZ> points = corners.Select(c => c.ToXYZ()).ToList();
            var loop = new CurveLoop();
            // The modulo closes the loop: with four corners the edges run 0→1, 1→2, 2→3 and 3→0.
            for (int i = 0; i < points.Count; i++)
            {
                loop.Append(Line.CreateBound(points[i], points[(i + 1) % points.Count]));
            }

            // Extrudes from the face plane along the segment normal, so the plate sits on the side
            // the normal points to.
            return GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop> { loop },
                segment.Normal.ToXYZ(),
                definition.Dimensions.Thickness,
                new SolidOptions(materialId, ElementId.InvalidElementId));
        }
    }
}
