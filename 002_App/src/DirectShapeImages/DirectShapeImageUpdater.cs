using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using App.Updates;
using App.FaceCorners;
using Resources;

namespace DirectShapeImages
{
    /// <summary>
    /// Assigns images to direct shapes that are linked to source elements.
    /// </summary>
    public sealed class DirectShapeImageUpdater : ISegmentDefinitionImagePropagator
    {
        private readonly Document _document;
        private readonly ElementLinker _elementLink;
        private readonly SharedParameterBinder _parameterBinder;
        private readonly SegmentWriter _parameterWriter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectShapeImageUpdater"/> class.
        /// </summary>
        public DirectShapeImageUpdater(Document document, ElementLinker elementLink, SharedParameterBinder parameterBinder, SegmentWriter parameterWriter)
        {
            _document = document ?? throw new ArgumentNullException(StringTable.CachedText023());
            _elementLink = elementLink ?? throw new ArgumentNullException(StringTable.CachedText043());
            _parameterBinder = parameterBinder ?? throw new ArgumentNullException(StringTable.CachedString776());
            _parameterWriter = parameterWriter ?? throw new ArgumentNullException(StringTable.CachedText193());
        }

        /// <summary>
        /// Updates images of all linked direct shapes whose mark matches the given value.
        /// </summary>
        /// <param name="mark">Mark value to match, compared trimmed and case-insensitively.</param>
        /// <param name="imagePath">Path to the image to assign to matching direct shapes.</param>
        /// <returns>Count of direct shapes that were updated.</returns>
        public int Propagate(string mark, string imagePath)
        {
            if (string.IsNullOrWhiteSpace(mark))
            {
                // Blank or whitespace-only marks are rejected outright, since trimming would leave
                // nothing to match.
                throw new ArgumentException(StringTable.CachedString797(), StringTable.CachedParamName());
            }

            // Shared parameters are synced before any mark is read or image set, so the parameters
            // those calls use exist on the document.
            _parameterBinder.SyncSharedParameters(_document);

            // The image type is resolved once and reused for every matching shape rather than per
            // shape.
            var imageTypeId = new ImageTypeResolver(_document).Resolve(SegmentImagePath.Normalize(imagePath));
            var updated = 0;

            foreach (DirectShape shape in new FilteredElementCollector(_document)
                         .OfClass(typeof(DirectShape))
                         .Cast<DirectShape>())
            {
                // Shapes with no link id are skipped, so unlinked shapes are never updated even
                // when their mark matches.
                if (!_elementLink.GetSegmentId(shape).HasValue)
                {
                    continue;
                }

                // Shapes whose mark cannot be read are skipped rather than treated as empty.
                if (!_parameterWriter.TryReadMark(shape, out var currentMark))
                {
                    continue;
                }

                // Only the search value is trimmed; a stored mark with surrounding spaces will not
                // match, for example "A1 " against "A1".
                if (!string.Equals(currentMark, mark.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                _parameterWriter.SetImage(shape, imageTypeId);
                updated++;
            }

            return updated;
        }

        /// <summary>
        /// Updates images of direct shapes linked to the specified source-link identifiers.
        /// </summary>
        /// <param name="segmentIds">Source-link identifiers to match against each direct shape's link.</param>
        /// <param name="imagePath">Path to the image to assign to matching direct shapes.</param>
        /// <returns>Count of direct shapes that were updated.</returns>
        public int PropagateToSegments(IReadOnlyList<Guid> segmentIds, string imagePath)
        {
            if (segmentIds == null)
            {
                throw new ArgumentNullException(StringTable.CachedText229());
            }

            // An empty list returns before syncing parameters or resolving the image, so no
            // document changes are made.
            if (segmentIds.Count == 0)
            {
                return 0;
            }

            _parameterBinder.SyncSharedParameters(_document);
            // A set removes duplicate ids and makes each per-shape lookup constant time; a shape
            // is updated once however often its id appears.
            var segmentIdSet = new HashSet<Guid>(segmentIds);

            var imageTypeId = new ImageTypeResolver(_document).Resolve(SegmentImagePath.Normalize(imagePath));
            var updated = 0;

            foreach (DirectShape shape in new FilteredElementCollector(_document)
                         .OfClass(typeof(DirectShape))
                         .Cast<DirectShape>())
            {
                Guid? segmentId = _elementLink.GetSegmentId(shape);
                // Unlinked shapes and shapes whose link id is not requested are both skipped; no
                // mark check applies here.
                if (!segmentId.HasValue || !segmentIdSet.Contains(segmentId.Value))
                {
                    continue;
                }

                _parameterWriter.SetImage(shape, imageTypeId);
                updated++;
            }

            return updated;
        }
    }
}
