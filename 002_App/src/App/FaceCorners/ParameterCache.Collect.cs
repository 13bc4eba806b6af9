using System.Collections.Generic;
using Autodesk.Revit.DB;
using Calc = App.FaceCorners.SegmentParameters;

namespace App.FaceCorners
{
    internal sealed partial class ParameterCache
    {
        /// <summary>
        /// Holds one snapshot per element. Capturing the same element again replaces its earlier
        /// entry.
        /// </summary>
        private readonly Dictionary<ElementId, ParameterValues> _values =
            new Dictionary<ElementId, ParameterValues>();

        /// <summary>
        /// Records the current schedule values of one element so RestoreParameters can write them
        /// back later.
        /// </summary>
        public void CaptureParameters(Element element)
        {
            var includeParam = ParameterHelper.GetParameter(element, Calc.IncludeInScheduleParameterGuid);
            // An element with none of the eleven parameters gets no entry, so restore never
            // touches it.
            if (null == includeParam
                && null == ParameterHelper.GetParameter(element, Calc.MarkParameterGuid)
                && null == ParameterHelper.GetParameter(element, Calc.DescriptionParameterGuid)
                && null == ParameterHelper.GetParameter(element, Calc.LengthParameterGuid)
                && null == ParameterHelper.GetParameter(element, Calc.WidthParameterGuid)
                && null == ParameterHelper.GetParameter(element, Calc.ThicknessParameterGuid)
                && null == ParameterHelper.GetParameter(element, Calc.UnfoldedWidthParameterGuid)
                && null == ParameterHelper.GetParameter(element, Calc.ScheduleGroupParameterGuid)
                && null == ParameterHelper.GetParameter(element, Calc.ImageParameterGuid)
                && null == ParameterHelper.GetParameter(element, Calc.AreaParameterGuid)
                && null == ParameterHelper.GetParameter(element, Calc.RalColorParameterGuid))
            {
                return;
            }
            var imageParam = ParameterHelper.GetParameter(element, Calc.ImageParameterGuid);
            // A parameter the element lacks is stored as null, and restore then leaves that
            // parameter alone. An element that has only some of the parameters is still recorded.
            _values[element.Id] = new ParameterValues(
                includeParam?.AsInteger(),
                ParameterHelper.GetTextParameter(element, Calc.MarkParameterGuid),
                ParameterHelper.GetTextParameter(element, Calc.DescriptionParameterGuid),
                ParameterHelper.GetDoubleParameter(element, Calc.LengthParameterGuid),
                ParameterHelper.GetDoubleParameter(element, Calc.WidthParameterGuid),
                ParameterHelper.GetDoubleParameter(element, Calc.ThicknessParameterGuid),
                ParameterHelper.GetTextParameter(element, Calc.UnfoldedWidthParameterGuid),
                ParameterHelper.GetTextParameter(element, Calc.ScheduleGroupParameterGuid),
                imageParam?.AsElementId(),
                ParameterHelper.GetDoubleParameter(element, Calc.AreaParameterGuid),
                ParameterHelper.GetTextParameter(element, Calc.RalColorParameterGuid));
        }
    }
}
