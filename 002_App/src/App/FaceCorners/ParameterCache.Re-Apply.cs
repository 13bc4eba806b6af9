/*
 * Declares the per-element snapshot that CaptureParameters builds and RestoreParameters
 * deconstructs.
 */
using Autodesk.Revit.DB;

namespace App.FaceCorners
{
    internal sealed partial class ParameterCache
    {
        /// <summary>
        /// Positional: field order must match both the constructor call and the deconstruction.
        /// </summary>
        private readonly record struct ParameterValues(
            int? IncludeInSchedule,
            string Mark,
            string Description,
            double? Length,
            double? Width,
            double? Thickness,
            string UnfoldedWidth,
            string ScheduleGroup,
            ElementId Image,
            double? Area,
            string RalColor);
    }
}
