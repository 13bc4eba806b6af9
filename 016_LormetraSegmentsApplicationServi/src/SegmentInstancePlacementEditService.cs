/*
 * Applies one placement change to each listed segment, one by one and with no grouping by type or
 * paint. Each public method passes ApplyPlacementEdit a segment-to-segment transform and a log
 * label. For each id, ApplyPlacementEdit loads the segment and its type and skips it with a
 * warning if either is missing. Otherwise it applies the transform, saves the result, re-renders
 * it against its type and logs the change.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Serilog;

namespace Lormetra.Segments.Application.Services
{
    /// <summary>
    /// Applies placement-only edits to segment instances without creating element groups.
    /// </summary>
    public sealed class SegmentInstancePlacementEditService : ISegmentInstancePlacementEditService
    {
        private readonly ISegmentRepository _segments;
        private readonly ISegmentDefinitionRepository _definitions;
        private readonly ISegmentRenderer _renderer;
        private readonly ILogger _logger;

        public SegmentInstancePlacementEditService(
            ISegmentRepository segments,
            ISegmentDefinitionRepository definitions,
            ISegmentRenderer renderer,
            ILogger logger)
        {
            _segments = segments ?? throw new ArgumentNullException(nameof(segments));
            _definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
            _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public void SetOverlap(
            IReadOnlyList<Guid> segmentIds,
            double overlapFeet) =>
            ApplyPlacementEdit(
                segmentIds,
                segment => segment.WithOverlap(overlapFeet),
                "overlapp");

        /// <inheritdoc />
        public void SetSideOffset(
            IReadOnlyList<Guid> segmentIds,
            double sideOffsetFeet) =>
            ApplyPlacementEdit(
                segmentIds,
                segment => segment.WithSideOffset(sideOffsetFeet),
                "sideavstand");

        /// <inheritdoc />
        public void MirrorWidth(IReadOnlyList<Guid> segmentIds) =>
            ApplyPlacementEdit(
                segmentIds,
                SegmentPlacementMirror.ToggleWidthMirror,
                "bredde speilet");

        /// <inheritdoc />
        public void RotateQuarterTurnClockwise(IReadOnlyList<Guid> segmentIds) =>
            ApplyPlacementEdit(
                segmentIds,
                SegmentPlacementRotation.RotateQuarterTurnClockwise,
                "roter 90 grader");

        private void ApplyPlacementEdit(
            IReadOnlyList<Guid> segmentIds,
            Func<Segment, Segment> placementEdit,
            string editDescription)
        {
            // A null list throws. An empty list changes nothing and writes no log entry.
            if (segmentIds is null)
                throw new ArgumentNullException(nameof(segmentIds));

            // Ids are processed in list order, and a duplicate id is processed again.
            foreach (var segmentId in segmentIds)
            {
                var segment = _segments.FindById(segmentId);
                if (segment is null)
                {
                    // A missing segment is logged and skipped rather than thrown, so one stale id
                    // does not stop the rest of the list.
                    _logger.Warning("Segment {SegmentId} ble ikke funnet.", segmentId);
                    continue;
                }

                var definition = _definitions.FindById(segment.DefinitionId);
                if (definition is null)
                {
                    // A segment whose type cannot be found is skipped without saving. Rendering
                    // needs the definition.
                    _logger.Warning(
                        "Segmenttype {DefinitionId} ble ikke funnet for segment {SegmentId}.",
                        segment.DefinitionId,
                        segmentId);
                    continue;
                }

                // The segment is saved before it is re-rendered, and a throw here leaves the
                // earlier segments already saved.
                var updatedSegment = placementEdit(segment);
                _segments.Save(updatedSegment);
                _renderer.Update(updatedSegment, definition);

                _logger.Information(
                    "Redigerte segmentplassering {SegmentId}: {Edit}.",
                    segmentId,
                    editDescription);
            }
        }
    }
}
