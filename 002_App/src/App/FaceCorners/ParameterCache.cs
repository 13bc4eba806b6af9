/*
 * Writes every captured snapshot back onto the elements of a document, matching them by element id
 * and setting only the fields that were captured as non-null. It relies on CaptureParameters
 * having filled _values earlier, and it does not clear them, so calling it again re-applies the
 * same values.
 */
using Autodesk.Revit.DB;

namespace App.FaceCorners
{
    internal sealed partial class ParameterCache
    {
        public void RestoreParameters(Document document)
        {
            // The object from ScopeGuard.Capture() is disposed when the loop finishes or when a
            // setter throws part way through.
            using (ScopeGuard.Capture())
            {
                foreach (var (id, value) in _values)
                {
                    // Ids that no longer resolve to an element in this document, for example after
                    // deletion, are skipped without error.
                    if (document.GetElement(id) is Element element)
                    {
                        // These names follow the record's positional order, so reordering the
                        // record would silently assign values to the wrong parameters.
                        var (include, mark, desc,
                            length, width, thickness,
                            unfoldedWidth, scheduleGroup,
                            image,
                            area,
                            ralColor) = value;
                        // Only null is skipped: an IncludeInSchedule captured as 0 is still
                        // written back as 0.
                        if (include is int i)
                        {
                            ParameterHelper.SetIntegerParameter(element, SegmentParameters.IncludeInScheduleParameterGuid, i);
                        }
                        if (null != mark)
                        {
                            ParameterHelper.SetTextParameter(element, SegmentParameters.MarkParameterGuid, mark);
                        }
                        if (null != desc)
                        {
                            ParameterHelper.SetTextParameter(element, SegmentParameters.DescriptionParameterGuid, desc);
                        }
                        // The same holds for doubles: a captured length of 0.0 overwrites the
                        // current value, while a null length leaves it unchanged.
                        if (length is double l)
                        {
                            ParameterHelper.SetDoubleParameter(element, SegmentParameters.LengthParameterGuid, l);
                        }
                        if (width is double w)
                        {
                            ParameterHelper.SetDoubleParameter(element, SegmentParameters.WidthParameterGuid, w);
                        }
                        if (thickness is double t)
                        {
                            ParameterHelper.SetDoubleParameter(element, SegmentParameters.ThicknessParameterGuid, t);
                        }
                        if (null != unfoldedWidth)
                        {
                            ParameterHelper.SetTextParameter(element, SegmentParameters.UnfoldedWidthParameterGuid, unfoldedWidth);
                        }
                        if (null != scheduleGroup)
                        {
                            ParameterHelper.SetTextParameter(element, SegmentParameters.ScheduleGroupParameterGuid, scheduleGroup);
                        }
                        if (image is ElementId e)
                        {
                            ParameterHelper.SetElementIdParameter(element, SegmentParameters.ImageParameterGuid, e);
                        }
                        if (area is double d)
                        {
                            ParameterHelper.SetDoubleParameter(element, SegmentParameters.AreaParameterGuid, d);
                        }
                        if (null != ralColor)
                        {
                            ParameterHelper.SetTextParameter(element, SegmentParameters.RalColorParameterGuid, ralColor);
                        }
                    }
                }
            }
        }
    }
}
