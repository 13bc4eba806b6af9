/*
 * Copies a segment definition's values into the segment shared parameters on a Revit element and
 * reads them back. Each public write runs inside a ScopeGuard.Capture() using block. The full
 * writes funnel through one WriteSnapshot overload, which sets the include flag, text and length
 * fields, a derived area and the image reference. When a Segment is supplied, length, RAL code and
 * image path come from the SegmentEffective resolvers; otherwise the definition's own length and
 * RAL code are used. The TryRead methods return false when data is absent or incomplete and supply
 * a fallback through the out value.
 */
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Storage;
using System;
using Autodesk.Revit.DB;

namespace App.FaceCorners
{
    /// <summary>
    /// Reads and writes segment shared parameters on a Revit element.
    /// </summary>
    public sealed class SegmentWriter
    {
        /// <summary>
        /// Arguments are checked before the guard scope is entered, so a null argument throws
        /// without ScopeGuard.Capture being called.
        /// </summary>
        public void Write(Element element, Segment segment, SegmentDefinition definition, bool isNew = false)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (segment == null) throw new ArgumentNullException(nameof(segment));
            if (definition == null) throw new ArgumentNullException(nameof(definition));

            using (ScopeGuard.Capture())
                WriteSnapshot(element, segment, definition, isNew);
        }

        /// <summary>
        /// Writes from the definition alone: length from definition.Dimensions.Length, RAL from
        /// definition.RalCode, and no effective image path. Because writeImage is false,
        /// ResolveForParameterWrite decides which path is used for the image.
        /// </summary>
        public void WriteWithComputedLength(Element element, SegmentDefinition definition, bool isNew = false)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (definition == null) throw new ArgumentNullException(nameof(definition));

            using (ScopeGuard.Capture())
                WriteSnapshot(element, definition, isNew, definition.Dimensions.Length, definition.RalCode, null, false);
        }

        /// <summary>
        /// Updates only the image reference, resolving definition.ImagePath against the given
        /// document instead of the element's own document.
        /// </summary>
        public void WriteForDocument(Element element, SegmentDefinition definition, Document revitDocument)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (definition == null) throw new ArgumentNullException(nameof(definition));
            if (revitDocument == null) throw new ArgumentNullException(nameof(revitDocument));

            using (ScopeGuard.Capture())
                WriteSegmentImagePathReference(element, definition.ImagePath, revitDocument);
        }

        public void SetImage(Element element, ElementId imageId)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            using (ScopeGuard.Capture())
                ParameterHelper.SetElementIdParameter(element, SegmentParameters.ImageParameterGuid, imageId);
        }

        /// <summary>
        /// Passes isNew as true, so an include flag already on the element is kept; all other
        /// fields are overwritten as in Write.
        /// </summary>
        public void WriteOverwriting(Element element, Segment segment, SegmentDefinition definition)
        {
            Write(element, segment, definition, true);
        }

        /// <summary>
        /// Succeeds only when mark, length and width are all present. A missing thickness falls
        /// back to a fixed constant, empty description and unfolded width become null, and schedule
        /// group and RAL text pass through the definition's normalizers.
        /// </summary>
        public bool TryReadRecord(Element element, out SchedulableSegmentSettings settings)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            string mark = ParameterHelper.GetTextParameter(element, SegmentParameters.MarkParameterGuid);
            string description = ParameterHelper.GetTextParameter(element, SegmentParameters.DescriptionParameterGuid);
            double? lengthFt = ParameterHelper.GetDoubleParameter(element, SegmentParameters.LengthParameterGuid);
            double? widthFt = ParameterHelper.GetDoubleParameter(element, SegmentParameters.WidthParameterGuid);
            double? thicknessFt = ParameterHelper.GetDoubleParameter(element, SegmentParameters.ThicknessParameterGuid);
            string unfoldedWidthText = ParameterHelper.GetTextParameter(element, SegmentParameters.UnfoldedWidthParameterGuid);
            string scheduleGroup = ParameterHelper.GetTextParameter(element, SegmentParameters.ScheduleGroupParameterGuid);
            string ralColor = ParameterHelper.GetTextParameter(element, SegmentParameters.RalColorParameterGuid);

            if (mark == null || !lengthFt.HasValue || !widthFt.HasValue)
            {
                settings = default;
                return false;
            }

            settings = new SchedulableSegmentSettings(
                mark,
                string.IsNullOrEmpty(description) ? null : description,
                lengthFt.Value,
                widthFt.Value,
                thicknessFt ?? 0.03280839895013123,
                string.IsNullOrEmpty(unfoldedWidthText) ? null : unfoldedWidthText,
                SegmentDefinition.NormalizeScheduleGroup(scheduleGroup),
                SegmentDefinition.NormalizeRalCode(ralColor));
            return true;
        }

        /// <summary>
        /// An absent flag reports true with a false return, in line with WriteSnapshot writing 1 by
        /// default. A stored value counts as true only when it is exactly 1, so 0 or 2 both give
        /// false.
        /// </summary>
        public bool TryReadIncludeInSchedule(Element element, out bool includeInSchedule)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            int? value = ParameterHelper.GetIntegerParameter(element, SegmentParameters.IncludeInScheduleParameterGuid);
            if (!value.HasValue)
            {
                includeInSchedule = true;
                return false;
            }

            includeInSchedule = value.Value == 1;
            return true;
        }

        /// <summary>
        /// The out value is normalized even when the parameter is missing. The return value says
        /// only whether the parameter exists, not whether it holds text.
        /// </summary>
        public bool TryReadScheduleGroup(Element element, out string scheduleGroup)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            scheduleGroup = SegmentDefinition.NormalizeScheduleGroup(
                ParameterHelper.GetTextParameter(element, SegmentParameters.ScheduleGroupParameterGuid));
            return ParameterHelper.GetParameter(element, SegmentParameters.ScheduleGroupParameterGuid) != null;
        }

        /// <summary>
        /// An absent or whitespace-only mark counts as missing and yields an empty string;
        /// otherwise the mark comes back trimmed.
        /// </summary>
        public bool TryReadMark(Element element, out string mark)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            string value = ParameterHelper.GetTextParameter(element, SegmentParameters.MarkParameterGuid);
            if (string.IsNullOrWhiteSpace(value))
            {
                mark = string.Empty;
                return false;
            }

            mark = value.Trim();
            return true;
        }

        /// <summary>
        /// Returns true whenever the parameter exists, even if its stored id is InvalidElementId,
        /// so callers must check the id themselves.
        /// </summary>
        public bool TryReadImage(Element element, out ElementId imageFilePathId)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            Parameter p = ParameterHelper.GetParameter(element, SegmentParameters.ImageParameterGuid);
            if (p == null)
            {
                imageFilePathId = ElementId.InvalidElementId;
                return false;
            }

            imageFilePathId = p.AsElementId();
            return true;
        }

        /// <summary>
        /// Asks each SegmentEffective resolver for the value to write given both the segment and
        /// the definition, then writes with writeImage set to true.
        /// </summary>
        private static void WriteSnapshot(Element element, Segment segment, SegmentDefinition definition, bool isNew)
        {
            double lengthFt = SegmentEffectiveLength.Resolve(segment, definition);
            string effectiveRal = SegmentEffectiveRal.Resolve(segment, definition);
            string effectiveImagePath = SegmentEffectiveImage.Resolve(segment, definition);
            WriteSnapshot(element, definition, isNew, lengthFt, effectiveRal, effectiveImagePath, true);
        }

        /// <summary>
        /// Area is derived from the same lengthFt written to Length and from the unfolded width
        /// text, so the two stay consistent. RAL falls back to definition.RalCode when no effective
        /// value is passed.
        /// </summary>
        private static void WriteSnapshot(
            Element element,
            SegmentDefinition definition,
            bool isNew,
            double lengthFt,
            string effectiveRal = null,
            string effectiveImagePath = null,
            bool writeImage = false)
        {
            // If parameter not yet written (fields absent), include by default so schedule shows all segments.
            if (!isNew || !ParameterHelper.GetIntegerParameter(element, SegmentParameters.IncludeInScheduleParameterGuid).HasValue)
            {
                // Runs whenever isNew is false. When isNew is true, it runs only if the element
                // has no integer value yet, so an existing choice survives.
                ParameterHelper.SetIntegerParameter(element, SegmentParameters.IncludeInScheduleParameterGuid, 1);
            }
            ParameterHelper.SetTextParameter(element, SegmentParameters.MarkParameterGuid, definition.Mark);
            // A null description, and likewise a null unfolded width, is stored as an empty string
            // rather than leaving the old value.
            ParameterHelper.SetTextParameter(element, SegmentParameters.DescriptionParameterGuid, definition.Description ?? string.Empty);
            ParameterHelper.SetDoubleParameter(element, SegmentParameters.LengthParameterGuid, lengthFt);
            ParameterHelper.SetDoubleParameter(element, SegmentParameters.WidthParameterGuid, definition.Dimensions.Width);
            ParameterHelper.SetDoubleParameter(element, SegmentParameters.ThicknessParameterGuid, definition.Dimensions.Thickness);
            ParameterHelper.SetTextParameter(element, SegmentParameters.UnfoldedWidthParameterGuid, definition.UnfoldedWidth ?? string.Empty);
            ParameterHelper.SetDoubleParameter(element, SegmentParameters.AreaParameterGuid,
                ComputeAreaSquareFeet(element.Document, lengthFt, definition.UnfoldedWidth));
            ParameterHelper.SetTextParameter(element, SegmentParameters.ScheduleGroupParameterGuid,
                definition.ScheduleGroup);
            ParameterHelper.SetTextParameter(element, SegmentParameters.RalColorParameterGuid,
                effectiveRal ?? definition.RalCode);

            // The image reference is rewritten on every snapshot, using the path
            // ResolveForParameterWrite picks from the effective path, the definition path and
            // writeImage.
            string normalizedImage = SegmentEffectiveImage.ResolveForParameterWrite(effectiveImagePath, definition.ImagePath, writeImage);
            WriteSegmentImagePathReference(element, normalizedImage, element.Document);
        }

        /// <summary>
        /// Area in square feet is length times the parsed unfolded width. For example, lengthFt 10
        /// with text that parses to 2 feet gives 20. A non-positive length, or a width that fails
        /// to parse or is not positive, gives 0.
        /// </summary>
        private static double ComputeAreaSquareFeet(Document document, double lengthFt, string unfoldedWidthText)
        {
            if (lengthFt <= 0) return 0;
            double widthFt = ParseEngineeringFeetLengthFromUnfoldedText(document, unfoldedWidthText);
            return widthFt <= 0 ? 0 : lengthFt * widthFt;
        }

        private static double ParseEngineeringFeetLengthFromUnfoldedText(Document document, string unfoldedWidthText)
        {
            if (string.IsNullOrWhiteSpace(unfoldedWidthText)) return 0;
            string trimmed = unfoldedWidthText.Trim();
            // Parses the text as a length under the document's own unit settings, so the same text
            // can give different feet values in documents with different length units.
            if (!UnitFormatUtils.TryParse(document.GetUnits(), SpecTypeId.Length, trimmed, out double feet))
                return 0;
            return feet;
        }

        /// <summary>
        /// Returns silently when the parameter is missing, read-only or not stored as an ElementId.
        /// Otherwise a new ImageTypeResolver for the given document maps the path to the id that
        /// gets set.
        /// </summary>
        private static void WriteSegmentImagePathReference(Element element, string imagePath, Document revitDocument)
        {
            Parameter param = ParameterHelper.GetParameter(element, SegmentParameters.ImageParameterGuid);
            if (param == null || param.IsReadOnly || param.StorageType != StorageType.ElementId) return;
            ImageTypeResolver writer = new ImageTypeResolver(revitDocument);
            param.Set(writer.Resolve(imagePath));
        }
    }
}
