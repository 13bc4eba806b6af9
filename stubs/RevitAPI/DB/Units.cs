// Stand-in for the CAD host's API (units): the document's length display unit comes from the
// model file's "lengthUnit" key (a UnitTypeId member name such as "Millimeters" or "Feet";
// default Millimeters) and its rounding from "lengthAccuracy" (in that unit; default 1). Values are
// held in feet, the host's internal unit.
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public static class UnitTypeId
    {
        public static ForgeTypeId Feet { get; } = new("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Inches { get; } = new("autodesk.unit.unit:inches-1.0.1");
        public static ForgeTypeId FractionalInches { get; } = new("autodesk.unit.unit:fractionalInches-1.0.0");
        public static ForgeTypeId FeetFractionalInches { get; } = new("autodesk.unit.unit:feetFractionalInches-1.0.0");
        public static ForgeTypeId UsSurveyFeet { get; } = new("autodesk.unit.unit:usSurveyFeet-1.0.1");
        public static ForgeTypeId Millimeters { get; } = new("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId Centimeters { get; } = new("autodesk.unit.unit:centimeters-1.0.1");
        public static ForgeTypeId Decimeters { get; } = new("autodesk.unit.unit:decimeters-1.0.1");
        public static ForgeTypeId Meters { get; } = new("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId MetersCentimeters { get; } = new("autodesk.unit.unit:metersCentimeters-1.0.0");

        internal static ForgeTypeId? ByName(string? name) =>
            typeof(UnitTypeId).GetProperty(name ?? string.Empty)?.GetValue(null) as ForgeTypeId;

        /// <summary>Feet per one of the unit.</summary>
        internal static double FeetPer(ForgeTypeId unit) =>
            unit == Millimeters ? 1 / 304.8 : unit == Centimeters ? 1 / 30.48 : unit == Decimeters ? 1 / 3.048
            : unit == Meters || unit == MetersCentimeters ? 1 / 0.3048 : unit == Inches || unit == FractionalInches ? 1 / 12.0
            : 1.0;
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Area { get; } = new("autodesk.spec.aec:area-2.0.0");

        public static class String
        {
            public static ForgeTypeId Text { get; } = new("autodesk.spec:spec.string-2.0.0");
        }

        public static class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new("autodesk.spec:spec.bool-1.0.0");
        }

        public static class Reference
        {
            public static ForgeTypeId Image { get; } = new("autodesk.spec:spec.reference.image-1.0.0");
        }
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId Geometry { get; } = new("autodesk.parameter.group:geometry-1.0.0");
        public static ForgeTypeId IdentityData { get; } = new("autodesk.parameter.group:identityData-1.0.0");
    }

    public class FormatOptions
    {
        private readonly ForgeTypeId _unit;
        internal FormatOptions(ForgeTypeId unit, double accuracy) { _unit = unit; Accuracy = accuracy; }
        public ForgeTypeId GetUnitTypeId() => _unit;
        public double Accuracy { get; }
    }

    public class Units
    {
        private readonly ForgeTypeId _length;
        private readonly double _accuracy;
        internal Units(ForgeTypeId length, double accuracy) { _length = length; _accuracy = accuracy; }
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) => new(_length, _accuracy);
    }

    public static class UnitUtils
    {
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / UnitTypeId.FeetPer(unitTypeId);
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * UnitTypeId.FeetPer(unitTypeId);
    }

    public static class UnitFormatUtils
    {
        /// <summary>Parses a length written as a number in the document's length unit.</summary>
        public static bool TryParse(Units units, ForgeTypeId specTypeId, string text, out double value)
        {
            value = 0;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return false;
            value = UnitUtils.ConvertToInternalUnits(number, units.GetFormatOptions(specTypeId).GetUnitTypeId());
            return true;
        }

        /// <summary>A value in the document's display unit of the spec (lengths only here), as "0.###".</summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing) =>
            UnitUtils.ConvertFromInternalUnits(value, units.GetFormatOptions(specTypeId).GetUnitTypeId()).ToString("0.###", CultureInfo.InvariantCulture);
    }

    public partial class Document
    {
        public Units GetUnits() => new(UnitTypeId.ByName(Model.Str(Root, "lengthUnit")) ?? UnitTypeId.Millimeters,
            Root["lengthAccuracy"] is null ? 1 : Model.Num(Root, "lengthAccuracy"));
    }

    public class SolidOptions
    {
        public SolidOptions(ElementId materialId, ElementId graphicsStyleId) { MaterialId = materialId; GraphicsStyleId = graphicsStyleId; }
        public ElementId MaterialId { get; }
        public ElementId GraphicsStyleId { get; }
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>The solid swept from the loops along the direction; the stand-in keeps its bounding box.</summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist, SolidOptions options)
        {
            var points = profileLoops.SelectMany(l => l).Select(c => c.GetEndPoint(0)).ToList();
            var swept = points.Concat(points.Select(p => p + extrusionDir * extrusionDist)).ToList();
            return new Solid(new BoundingBoxXYZ
            {
                Min = new XYZ(swept.Min(p => p.X), swept.Min(p => p.Y), swept.Min(p => p.Z)),
                Max = new XYZ(swept.Max(p => p.X), swept.Max(p => p.Y), swept.Max(p => p.Z)),
            });
        }
    }
}
