/*
 * Implements ISegmentRenderer by showing each segment as a Generic Model DirectShape whose single
 * solid comes from PathBuilder. Render creates the shape, links it to the segment, records the
 * segment-to-element mapping in the plate index and writes its parameters. Update and Erase find
 * that shape again through the same index. Update replaces the geometry in place, or falls back to
 * Render when no shape is found. Erase drops the index entry and deletes the element.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Storage;
using System;
using Autodesk.Revit.DB;
using App.FaceCorners;
using App.Updates;
using Resources;


namespace DirectShapeImages
{
    /// <summary>
    /// Revit DirectShape-based element store implementation.
    /// </summary>
    public sealed class DirectShapeSegmentWriter : ISegmentRenderer
    {
        private readonly Autodesk.Revit.DB.Document _document;
        private readonly ElementLinker _elementLink;
        private readonly PlateIndex _plateIndex;
        private readonly MaterialProvider _materialProvider;
        private readonly SharedParameterBinder _parameterBinder;
        private readonly SegmentWriter _parameterWriter;
        /// <summary>
        /// Optional; when it is null, new or updated shapes are not displayed in a view.
        /// </summary>
        private readonly ViewDisplay? _viewDisplay;

        public DirectShapeSegmentWriter(
            Autodesk.Revit.DB.Document document,
            ElementLinker elementLink,
            SharedParameterBinder parameterBinder,
            SegmentWriter parameterWriter,
            PlateIndex plateIndex,
            ViewDisplay? viewDisplay = null,
            ISegmentRepository? segmentRepository = null)
        {
            _document = document ?? throw new ArgumentNullException(StringTable.CachedText023());
            _elementLink = elementLink ?? throw new ArgumentNullException(StringTable.CachedText043());
            _parameterBinder = parameterBinder ?? throw new ArgumentNullException(StringTable.CachedString776());
            _parameterWriter = parameterWriter ?? throw new ArgumentNullException(StringTable.CachedText193());
            _plateIndex = plateIndex ?? throw new ArgumentNullException(StringTable.CachedText207());
            // Built from the same document, so materials are looked up and created where the
            // shapes live.
            _materialProvider = new MaterialProvider(document);
            _viewDisplay = viewDisplay;
        }

        public void Render(Segment segment, SegmentDefinition definition)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(StringTable.CachedText232());
            }

            if (definition == null)
            {
                throw new ArgumentNullException(StringTable.CachedText233());
            }

            // Material, geometry, linking, indexing and parameter writes all happen within the
            // scope begun here.
            using (ModelTransactionScope.Begin())
            {
                // Transparency is fixed at 0, so all segments of one color share a single opaque
                // material.
                var materialId = _materialProvider.GetOrCreateMaterial(definition.Color, 0);
                var solid = PathBuilder.BuildPlateSolid(segment, definition, materialId);

                var directShape = DirectShape.CreateElement(_document, new ElementId(BuiltInCategory.OST_GenericModel));
                directShape.SetShape(new GeometryObject[] { solid });

                _elementLink.Link(directShape, segment.Id);
                // This index entry is the only way Update and Erase find the shape later; without
                // it, Update would create a duplicate.
                _plateIndex.Add(segment.Id, directShape.Id);
                // Bindings are synced before the writer fills the element's parameters. Render
                // passes false as the last argument, while Update passes true.
                _parameterBinder.SyncSharedParameters(_document);
                _parameterWriter.Write(directShape, segment, definition, false);
                DocumentRegenerator.Regenerate(_document);
                _viewDisplay?.DisplayElementInView(directShape.Id);
            }
        }

        public void Update(Segment segment, SegmentDefinition definition)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(StringTable.CachedText232());
            }

            if (definition == null)
            {
                throw new ArgumentNullException(StringTable.CachedText233());
            }

            // Also drops a stale index entry, so the fallback Render below records a fresh
            // mapping.
            var existingShape = TryFindDirectShape(segment.Id);
            if (existingShape is null)
            {
                // Fallback: recreate to avoid leaving model without geometry.
                Render(segment, definition);
                return;
            }

            using (ModelTransactionScope.Begin())
            {
                var materialId = _materialProvider.GetOrCreateMaterial(definition.Color, 0);
                var solid = PathBuilder.BuildPlateSolid(segment, definition, materialId);

                // SetShape swaps the geometry on the same element, so its id, the index entry and
                // the link stay valid.
                existingShape.SetShape(new GeometryObject[] { solid });
                _parameterBinder.SyncSharedParameters(_document);
                _parameterWriter.Write(existingShape, segment, definition, true);
                DocumentRegenerator.Regenerate(_document);

                _viewDisplay?.DisplayElementInView(existingShape.Id);
            }
        }

        /// <summary>
        /// An unknown id, or one whose element is gone, does nothing. Otherwise the index entry is
        /// removed before the element is deleted.
        /// </summary>
        public void Erase(Guid segmentId)
        {
            var directShape = TryFindDirectShape(segmentId);
            if (directShape != null)
            {
                _plateIndex.Remove(segmentId);
                _document.Delete(directShape.Id);
            }
        }

        /// <summary>
        /// Returns a shape only when the index has an id for the segment and that id resolves to a
        /// DirectShape.
        /// </summary>
        private DirectShape? TryFindDirectShape(Guid segmentId)
        {
            if (!_plateIndex.TryGetElementId(segmentId, out var revitElementId))
            {
                return null;
            }

            if (_document.GetElement(revitElementId) is DirectShape directShape)
            {
                return directShape;
            }

            // An entry that points at a missing or non-DirectShape element is dropped, so later
            // lookups for it return null at once.
            _plateIndex.Remove(segmentId);
            return null;
        }
    }
}
