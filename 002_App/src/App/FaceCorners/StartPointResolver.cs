using Autodesk.Revit.DB;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Storage;

namespace App.FaceCorners
{
    /// <summary>
    /// Where a segment starts as its plate stands in the model: a plate moved in the host moves its
    /// segment's start by the same offset; without a plate the stored start stands.
    /// </summary>
    internal static class StartPointResolver
    {
        public static Point3D Resolve(Document document, Segment segment, SegmentDefinition definition, PlateIndex plates)
        {
            if (!plates.TryGetElementId(segment.Id, out ElementId plateId)
                || document.GetElement(plateId)?.get_BoundingBox(null) is not BoundingBoxXYZ actual)
            {
                return segment.StartPoint;
            }

            BoundingBoxXYZ expected = PathBuilder.BuildPlateSolid(segment, definition, ElementId.InvalidElementId).GetBoundingBox();
            XYZ drift = actual.Min - expected.Min;
            return segment.StartPoint.Translate(new Vector3D(drift.X, drift.Y, drift.Z));
        }
    }
}
