/*
 * Snapshots a fixed set of shared parameters, looked up by GUID, from a Revit element into a
 * private dictionary keyed by element id, so that RestoreParameters can later write them back to
 * the same elements. CaptureParameters must run before RestoreParameters for a given element, and
 * capturing the same element again replaces its earlier snapshot.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace App.FaceCorners
{
    internal sealed partial class ParameterCache
    {
        /// <summary>
        /// One snapshot per element id; because the assignment below uses the indexer, the last
        /// capture of an element wins.
        /// </summary>
        private readonly Dictionary<ElementId, ParameterValues> _values =
            new Dictionary<ElementId, ParameterValues>();

        public void CaptureParameters(Element element)
        {
            var includeParam = ParameterHelper.GetParameter(element, SegmentParameters.IncludeInScheduleParameterGuid);
            // An element carrying none of the eleven parameters is not recorded, and any snapshot
            // already stored for its id is left as it was.
            if (null == includeParam
                && null == ParameterHelper.GetParameter(element, SegmentParameters.MarkParameterGuid)
                && null == ParameterHelper.GetParameter(element, SegmentParameters.DescriptionParameterGuid)
                && null == ParameterHelper.GetParameter(element, SegmentParameters.LengthParameterGuid)
                && null == ParameterHelper.GetParameter(element, SegmentParameters.WidthParameterGuid)
                && null == ParameterHelper.GetParameter(element, SegmentParameters.ThicknessParameterGuid)
                && null == ParameterHelper.GetParameter(element, SegmentParameters.UnfoldedWidthParameterGuid)
                && null == ParameterHelper.GetParameter(element, SegmentParameters.ScheduleGroupParameterGuid)
                && null == ParameterHelper.GetParameter(element, SegmentParameters.ImageParameterGuid)
                && null == ParameterHelper.GetParameter(element, SegmentParameters.AreaParameterGuid)
                && null == ParameterHelper.GetParameter(element, SegmentParameters.RalColorParameterGuid))
            {
                return;
            }
            // The image value is an element id, so it is read from the parameter object itself
            // rather than through a text or double getter.
            var imageParam = ParameterHelper.GetParameter(element, SegmentParameters.ImageParameterGuid);
            // A null field, such as IncludeInSchedule when includeParam is null, is skipped by
            // RestoreParameters rather than written back.
            _values[element.Id] = new ParameterValues(
                includeParam?.AsInteger(),
                ParameterHelper.GetTextParameter(element, SegmentParameters.MarkParameterGuid),
                ParameterHelper.GetTextParameter(element, SegmentParameters.DescriptionParameterGuid),
                ParameterHelper.GetDoubleParameter(element, SegmentParameters.LengthParameterGuid),
                ParameterHelper.GetDoubleParameter(element, SegmentParameters.WidthParameterGuid),
                ParameterHelper.GetDoubleParameter(element, SegmentParameters.ThicknessParameterGuid),
                ParameterHelper.GetTextParameter(element, SegmentParameters.UnfoldedWidthParameterGuid),
                ParameterHelper.GetTextParameter(element, SegmentParameters.ScheduleGroupParameterGuid),
                imageParam?.AsElementId(),
                ParameterHelper.GetDoubleParameter(element, SegmentParameters.AreaParameterGuid),
                ParameterHelper.GetTextParameter(element, SegmentParameters.RalColorParameterGuid));
        }
    }
}
