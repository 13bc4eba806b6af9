/*
 * Changes the instance length of a segment, or of the segments of its type that share its length,
 * RAL and construction color. UpdateLength loads the segment and its type and rejects any type
 * that is not in Unique mode. When grouping, it compares each sibling's effective length with the
 * caller-given source length within a tiny tolerance. RAL and color are taken from the edited
 * segment itself. An empty selection falls back to the edited segment, and each selected segment
 * gets the new length, is saved, re-rendered and counted.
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
    /// Updates instance length on a segment or on the segments of its type that share
    /// its length, RAL and construction color.
    /// </summary>
    public sealed class SegmentInstanceLengthEditService : ISegmentInstanceLengthEditService
    {
        /// <summary>
        /// This is an absolute tolerance in feet used by NearlyEqual. 10.0 against 10.0000000005
        /// differs by 5e-10 and matches, while 10.000000002 differs by 2e-9 and does not.
        /// </summary>
        private const double ToleranceFeet = 1e-9;

        private readonly ISegmentRepository _segments;
        private readonly ISegmentDefinitionRepository _definitions;
        private readonly ISegmentRenderer _renderer;
        private readonly ILogger _logger;

        public SegmentInstanceLengthEditService(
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
        public int UpdateLength(
            Guid segmentId,
            double newLengthFeet,
            double groupSourceLengthFeet,
            bool applyToMatchingGroup = true)
        {
            var segment = _segments.FindById(segmentId)
                ?? throw new InvalidOperationException($"Finner ikke segment {segmentId}.");
            var definition = _definitions.FindById(segment.DefinitionId)
                ?? throw new InvalidOperationException($"Finner ikke segmenttype {segment.DefinitionId}.");

            // Per-piece length is allowed only on Unique types; other modes fail before
            // any lookup of the group.
            if (definition.LengthInheritanceMode != LengthInheritanceMode.Unique)
                throw new InvalidOperationException("Overstyring er bare tilgjengelig for segmenttyper med unntak per segment.");

            List<Segment> overlappedSegments;
            if (applyToMatchingGroup)
            {
                // Unlike the length, the RAL and color to match come from the edited segment's
                // effective values, not from the caller.
                var sourceRal = SegmentEffectiveRal.Resolve(segment, definition);
                var sourceColor = SegmentEffectiveConstructionColor.Resolve(segment, definition);

                // A sibling is included only if it passes all three filters. A segment of the same
                // length but another RAL or another color keeps its length.
                overlappedSegments = _segments.GetAll()
                    .Where(candidate => candidate.DefinitionId == definition.Id)
                    .Where(candidate => NearlyEqual(
                        SegmentEffectiveLength.Resolve(candidate, definition),
                        groupSourceLengthFeet))
                    .Where(candidate => string.Equals(
                        SegmentEffectiveRal.Resolve(candidate, definition),
                        sourceRal,
                        StringComparison.Ordinal))
                    .Where(candidate => SameColor(
                        SegmentEffectiveConstructionColor.Resolve(candidate, definition),
                        sourceColor))
                    .ToList();

                // If the caller's source length matches nothing, only the edited segment is
                // changed.
                if (overlappedSegments.Count == 0)
                    overlappedSegments = new List<Segment> { segment };
            }
            else
            {
                overlappedSegments = new List<Segment> { segment };
            }

            int updated = 0;
            foreach (var existingSegment in overlappedSegments)
            {
                // The new length is applied as given, and this method does no range check on it.
                var updatedSegment = existingSegment.WithLength(newLengthFeet);
                _segments.Save(updatedSegment);
                _renderer.Update(updatedSegment, definition);
                updated++;
            }

            // The Scope placeholder receives the applyToMatchingGroup flag.
            _logger.Information(
                "Oppdaterte valgt lengde til {LengthFeet} fot på {Count} valgte instanser i type {Mark}{Scope}.",
                newLengthFeet,
                updated,
                definition.Mark,
                applyToMatchingGroup);

            return updated;
        }

        /// <summary>
        /// The comparison is strict, so a difference exactly equal to ToleranceFeet does not count
        /// as equal.
        /// </summary>
        private static bool NearlyEqual(double a, double b) =>
            Math.Abs(a - b) < ToleranceFeet;

        /// <summary>
        /// Colors are compared on their R, G and B channels only.
        /// </summary>
        private static bool SameColor(Domain.ValueObjects.SegmentColor a, Domain.ValueObjects.SegmentColor b)
        {
            return a.R == b.R
                && a.G == b.G
                && a.B == b.B;
        }
    }
}
