using Autodesk.Revit.DB;
using Lormetra.Segments.Domain.ValueObjects;

namespace App.FaceCorners
{
    /// <summary>Conversions between Revit internal lengths and domain geometry.</summary>
    public static class GeometryConverter
    {
        /// <summary>XYZ lengths to domain point (Revit internal feet).</summary>
        public static Point3D ToPoint3D(this XYZ xyz)
        {
            // Copies the coordinates as they are; no unit conversion happens in either direction.
            return new Point3D(xyz.X, xyz.Y, xyz.Z);
        }

        public static Vector3D ToVector3D(this XYZ xyz)
        {
            return new Vector3D(xyz.X, xyz.Y, xyz.Z);
        }

        public static XYZ ToXYZ(this Point3D point)
        {
            return new XYZ(point.X, point.Y, point.Z);
        }

        public static XYZ ToXYZ(this Vector3D vector)
        {
            return new XYZ(vector.X, vector.Y, vector.Z);
        }
    }
}
