/*
 * Repaints a segment, or the segments of its type that currently carry a caller-given source
 * paint, with a new RAL code and construction color. UpdatePaint loads the segment and its type
 * and rejects any type that is not in Unique mode. When grouping, it selects the type's segments
 * whose effective RAL equals the normalized source RAL and whose effective construction color
 * matches the source RGB. An empty selection falls back to the edited segment alone, and each
 * selected segment is saved, re-rendered and counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Serilog;

namespace Lormetra.Segments.Application.Services
{
    /// <summary>
    /// Updates RAL and construction color on a segment instance or on its matching group.
    /// </summary>
    public sealed class SegmentInstanceColorEditService : ISegmentInstanceColorEditService
    {
        private readonly ISegmentRepository _segments;
        private readonly ISegmentDefinitionRepository _definitions;
        private readonly ISegmentRenderer _renderer;
        private readonly ILogger _logger;

        public SegmentInstanceColorEditService(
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
        public int UpdatePaint(
            Guid segmentId,
            string newRalCode,
            SegmentColor newConstructionColor,
            string groupSourceRalCode,
            SegmentColor groupSourceConstructionColor,
            bool applyToMatchingGroup = true)
        {
            var segment = _segments.FindById(segmentId)
                ?? throw new InvalidOperationException($"Finner ikke segment {segmentId}.");
            var definition = _definitions.FindById(segment.DefinitionId)
                ?? throw new InvalidOperationException($"Finner ikke segmenttype {segment.DefinitionId}.");

            // Per-piece paint is allowed only on Unique types; other modes fail before
            // anything is read or saved.
            if (definition.LengthInheritanceMode != LengthInheritanceMode.Unique)
                throw new InvalidOperationException("Overstyring er bare tilgjengelig for segmenttyper med unntak per segment.");

            // Both codes go through the same normalization, so the group match compares values of
            // the same form as the resolved effective RAL.
            string normalizedRal = SegmentDefinition.NormalizeRalCode(newRalCode);
            string normalizedSourceRal = SegmentDefinition.NormalizeRalCode(groupSourceRalCode);

            // The source paint comes from the caller, not from the edited segment, so that segment
            // is updated only if it matches the source or the match is empty. For example, with
            // source "7016" and a matching color, a sibling in "7016" is included and one in
            // "9010" is left out.
            var overlappedSegments = applyToMatchingGroup
                ? _segments.GetAll()
                    .Where(candidate => candidate.DefinitionId == definition.Id)
                    .Where(candidate => string.Equals(
                            SegmentEffectiveRal.Resolve(candidate, definition),
                            normalizedSourceRal,
                            StringComparison.Ordinal)
                        && SameColor(
                            SegmentEffectiveConstructionColor.Resolve(candidate, definition),
                            groupSourceConstructionColor))
                    .ToList()
                : new List<Segment> { segment };

            // Even when no segment matches the caller's source paint, the edited segment is still
            // repainted, so the result is never 0.
            if (overlappedSegments.Count == 0)
                overlappedSegments = new List<Segment> { segment };

            int updated = 0;
            foreach (var existingSegment in overlappedSegments)
            {
                // There is no rollback: if Save or Update throws partway, the segments already
                // handled stay saved.
                var updatedSegment = existingSegment.WithPaint(normalizedRal, newConstructionColor);
                _segments.Save(updatedSegment);
                _renderer.Update(updatedSegment, definition);
                updated++;
            }

            // The Scope placeholder receives the applyToMatchingGroup flag.
            _logger.Information(
                "Oppdaterte valgt farge til {Ral} på {Count} valgte instanser i type {Mark}{Scope}.",
                normalizedRal,
                updated,
                definition.Mark,
                applyToMatchingGroup);

            return updated;
        }

        /// <summary>
        /// Colors are compared on their R, G and B channels only.
        /// </summary>
        private static bool SameColor(SegmentColor a, SegmentColor b)
        {
            return a.R == b.R
                && a.G == b.G
                && a.B == b.B;
        }
    }
}
