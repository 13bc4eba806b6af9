using Lormetra.Segments.Core;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System;
using Autodesk.Revit.DB;
using Resources;

namespace App.FaceCorners
{
    /// <summary>
    /// Resolves the active Revit project's default length unit. Projects can be Imperial (feet / inches)
    /// or Metric (millimeters / meters / centimeters).
    /// </summary>
    public static class UnitSystemDetector
    {
        /// <summary>
        /// Detects the unit system of <paramref name="document"/> and hands it to <paramref name="unitService"/>.
        /// No-op when <paramref name="document"/> is null.
        /// </summary>
        /// <param name="document">Model to read; safe to pass null.</param>
        /// <param name="unitService">Receiver of the resolved system; must not be null.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="unitService"/> is null.</exception>
        public static void ApplyUnitSystem(Document document, IUnitService unitService)
        {
            if (unitService == null)
            {
                // The receiver is checked before the document, so a null receiver is reported even
                // when the document is also null.
                throw new ArgumentNullException(StringTable.CachedText234());
            }
            if (document == null)
            {
                // A null document leaves the receiver untouched rather than passing it a metric
                // default.
                return;
            }

            LengthUnitSystem unitSystem = DetectUnitSystem(document);
            unitService.SetUnitSystem(unitSystem);
        }

        /// <summary>
        /// Returns <see cref="LengthUnitSystem.Imperial"/> when the model's length display unit is feet /
        /// inches / fractional inches; <see cref="LengthUnitSystem.Metric"/> otherwise. Defaults to metric when
        /// the document is null or its units cannot be read.
        /// </summary>
        /// <param name="document">Open Revit document.</param>
        public static LengthUnitSystem DetectUnitSystem(Document document)
        {
            if (document == null)
            {
                return LengthUnitSystem.Metric;
            }

            try
            {
                // Only the length spec is read; area or volume units set differently in the same
                // project do not affect the result.
                ForgeTypeId unitTypeId = document.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
                // Known imperial unit ids are tested first, so any of these returns imperial
                // before the metric list or the text match is consulted.
                if (unitTypeId == UnitTypeId.Feet ||
                    unitTypeId == UnitTypeId.Inches ||
                    unitTypeId == UnitTypeId.FractionalInches ||
                    unitTypeId == UnitTypeId.FeetFractionalInches ||
                    unitTypeId == UnitTypeId.UsSurveyFeet)
                {
                    return LengthUnitSystem.Imperial;
                }

                if (unitTypeId == UnitTypeId.Millimeters ||
                    unitTypeId == UnitTypeId.Centimeters ||
                    unitTypeId == UnitTypeId.Meters ||
                    unitTypeId == UnitTypeId.MetersCentimeters ||
                    unitTypeId == UnitTypeId.Decimeters)
                {
                    return LengthUnitSystem.Metric;
                }

                // Unit ids outside both lists fall back to a case-insensitive substring test on
                // the raw type id; a null id becomes an empty string and ends as metric.
                string typeId = unitTypeId?.TypeId ?? string.Empty;
                if (typeId.IndexOf(StringTable.CachedText235(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                    typeId.IndexOf(StringTable.CachedText236(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                    typeId.IndexOf(StringTable.CachedText237(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                    typeId.IndexOf(StringTable.CachedText238(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return LengthUnitSystem.Imperial;
                }

                return LengthUnitSystem.Metric;
            }
            catch
            {
                // Any failure while reading the units is treated as metric, the same default used
                // for a null document.
                return LengthUnitSystem.Metric;
            }
        }
    }
}
