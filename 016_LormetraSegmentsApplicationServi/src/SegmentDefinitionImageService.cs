/*
 * Sets the image path of a segment type and pushes it to existing segments. UpdateImage finds the
 * type by id and hands its mark to UpdateImageForMark. UpdateImageForMark finds the catalog entry
 * by trimmed mark, saves the normalized path on the type only when it differs, then lets the
 * propagator update instances with that mark. UpdateImageFromPlateEdit starts from one segment:
 * Shared types take the mark route, and other types resolve target ids among the type's segments
 * and go through UpdateImageForSegments. Every public method returns the propagator's count, not
 * the number of saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Serilog;

namespace Lormetra.Segments.Application.Services
{
    /// <summary>
    /// Updates a type's building-model image and propagates to existing instances that share the same mark.
    /// </summary>
    public sealed class SegmentDefinitionImageService : ISegmentDefinitionImageService
    {
        private readonly ISegmentDefinitionRepository _definitions;
        private readonly ISegmentRepository _segments;
        private readonly ISegmentDefinitionImagePropagator _propagator;
        private readonly ILogger _logger;

        public SegmentDefinitionImageService(
            ISegmentDefinitionRepository definitions,
            ISegmentRepository segments,
            ISegmentDefinitionImagePropagator propagator,
            ILogger logger)
        {
            _definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
            _segments = segments ?? throw new ArgumentNullException(nameof(segments));
            _propagator = propagator ?? throw new ArgumentNullException(nameof(propagator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public int UpdateImage(Guid definitionId, string? imagePath)
        {
            // A missing id throws before anything is saved. Only the found type's mark is passed
            // on, and UpdateImageForMark looks the type up again by that mark.
            var definition = _definitions.FindById(definitionId)
                ?? throw new InvalidOperationException($"Finner ikke segmenttype {definitionId}.");

            return UpdateImageForMark(definition.Mark, imagePath);
        }

        /// <inheritdoc />
        public int UpdateImageForMark(string mark, string? imagePath)
        {
            // A null, empty or whitespace-only mark fails here, before any repository read.
            if (string.IsNullOrWhiteSpace(mark))
                throw new ArgumentException("Markering mangler. Velg en lengde i listen først.", nameof(mark));

            // The trimmed mark is used for both the catalog lookup and the propagation, so " A1 "
            // and "A1" reach the same type and the same instances.
            var normalizedMark = mark.Trim();
            // The whole catalog from GetAll is searched. If no entry matches, the method throws,
            // and neither the type nor any instance is touched.
            var definition = SegmentDefinitionCatalogLookup.FindByMark(
                normalizedMark,
                _definitions.GetAll())
                ?? throw new InvalidOperationException(
                    $"Finner ikke segmenttype med markering '{normalizedMark}'.");

            // A null imagePath is also passed through Normalize. The result may be null, which is
            // stored and propagated as a cleared image.
            var normalizedPath = SegmentImagePath.Normalize(imagePath);

            // Lagrer på bibliotekstypen (lengdekataloget).
            UpdateDefinitionImageIfChanged(definition, normalizedPath);

            // Propagation runs even when the type already had this path, so instances get the path
            // either way. The returned count covers instances only, not the type save.
            int updated = _propagator.Propagate(normalizedMark, normalizedPath);
            _logger.Information(
                "Oppdaterte segmentbilde for type {Mark}, {Updated} eksisterende instanser.",
                normalizedMark,
                updated);

            return updated;
        }

        /// <inheritdoc />
        public int UpdateImageFromPlateEdit(Guid segmentId, string? imagePath)
        {
            // Both lookups throw before any path is normalized or saved.
            var segment = _segments.FindById(segmentId)
                ?? throw new InvalidOperationException($"Finner ikke segment {segmentId}.");
            var definition = _definitions.FindById(segment.DefinitionId)
                ?? throw new InvalidOperationException($"Finner ikke segmenttype {segment.DefinitionId}.");

            var normalizedPath = SegmentImagePath.Normalize(imagePath);

            // Shared types keep one image per mark, so a plate edit on one piece updates the
            // whole type through the catalog.
            if (definition.LengthInheritanceMode == LengthInheritanceMode.Shared)
                return UpdateImageForMark(definition.Mark, normalizedPath);

            // Only segments of the edited segment's own type are offered as candidates.
            var overlappedSegments = _segments.GetAll()
                .Where(candidate => candidate.DefinitionId == definition.Id)
                .ToList();
            // Resolve decides which ids get the image, given the type, its segments, the
            // LengthGroup scope and the edited segment as the starting selection. On this route
            // the type's own image is left as it is.
            var targetIds = SegmentImageEditTargets.Resolve(
                definition,
                overlappedSegments,
                LengthEditScope.LengthGroup,
                new[] { segmentId });

            return UpdateImageForSegments(targetIds, normalizedPath);
        }

        /// <inheritdoc />
        public int UpdateImageForSegments(
            IReadOnlyList<Guid> segmentIds,
            string? imagePath)
        {
            // A null list throws. An empty list returns 0 with no save, no propagation and no log
            // entry.
            if (segmentIds is null)
                throw new ArgumentNullException(nameof(segmentIds));

            if (segmentIds.Count == 0)
                return 0;

            var normalizedPath = SegmentImagePath.Normalize(imagePath);
            // The set is used only for membership tests, so duplicate ids do not cause extra
            // saves. The log count and the list passed to the propagator still include duplicates.
            var targetIds = new HashSet<Guid>(segmentIds);
            var allSegments = _segments.GetAll();

            // Ids that match no stored segment are skipped silently.
            foreach (var segment in allSegments)
            {
                if (!targetIds.Contains(segment.Id))
                    continue;

                // A segment whose path already equals the new one under AreEqual is not saved
                // again.
                if (SegmentImagePath.AreEqual(segment.ImagePath, normalizedPath))
                    continue;

                _segments.Save(segment.WithImagePath(normalizedPath));
            }

            // The propagator receives every requested id, including ones that were unchanged or
            // unknown above.
            int propagated = _propagator.PropagateToSegments(segmentIds, normalizedPath);

            _logger.Information(
                "Oppdaterte segmentbilde for {SegmentCount} valgte instanser, {PropagatedCount} eksemplarer i modellen.",
                segmentIds.Count,
                propagated);

            return propagated;
        }

        private void UpdateDefinitionImageIfChanged(
            SegmentDefinition definition,
            string? normalizedPath)
        {
            // Equal paths return early, so the definition repository sees no save.
            if (SegmentImagePath.AreEqual(definition.ImagePath, normalizedPath))
                return;

            // A non-null path goes through With. Clearing uses the full constructor with
            // imagePath: null and copies every other field by hand, so any field later added to
            // SegmentDefinition must be passed here as well.
            var updated = normalizedPath is { } path
                ? definition.With(imagePath: path)
                : new SegmentDefinition(
                    definition.Id,
                    definition.Mark,
                    definition.Description,
                    definition.Kind,
                    definition.Dimensions,
                    definition.Color,
                    definition.Transparency,
                    imagePath: null,
                    definition.UnfoldedWidth,
                    definition.ScheduleGroup,
                    definition.RalCode,
                    definition.ConstructionColor,
                    definition.LengthInheritanceMode);

            _definitions.Save(updated);
        }
    }
}
