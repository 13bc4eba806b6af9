/*
 * Moves a segment instance to another segment type. TryChangeType loads the segment, its current
 * type and the target type, and throws if any of them is missing. It returns Completed with no
 * change when the segment is already on the target. It returns a confirmation request carrying the
 * current length when the length transition needs one and the request has not confirmed it.
 * Otherwise it applies the change. ChangeType wraps TryChangeType and throws instead of returning
 * a confirmation request.
 */
using System;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Serilog;

namespace Lormetra.Segments.Application.Services
{
    /// <summary>
    /// Changes which segment type an instance belongs to (mark).
    /// </summary>
    public sealed class SegmentInstanceTypeChangeService : ISegmentInstanceTypeChangeService
    {
        private readonly ISegmentRepository _segments;
        private readonly ISegmentDefinitionRepository _definitions;
        private readonly ISegmentRenderer _renderer;
        private readonly ILogger _logger;

        public SegmentInstanceTypeChangeService(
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
        public SegmentInstanceTypeChangeResult TryChangeType(SegmentInstanceTypeChangeRequest request)
        {
            if (request is null)
                throw new ArgumentNullException(nameof(request));

            var segment = _segments.FindById(request.SegmentId)
                ?? throw new InvalidOperationException($"Finner ikke segment {request.SegmentId}.");

            var currentDefinition = _definitions.FindById(segment.DefinitionId)
                ?? throw new InvalidOperationException($"Finner ikke segmenttype {segment.DefinitionId}.");

            // All three lookups happen before the no-op check below, so a missing current type
            // throws even when the segment is already on the target.
            var targetDefinition = _definitions.FindById(request.TargetDefinitionId)
                ?? throw new InvalidOperationException($"Finner ikke segmenttype {request.TargetDefinitionId}.");

            // Nothing is saved, rendered or logged for a change to the same type.
            if (segment.DefinitionId == targetDefinition.Id)
                return SegmentInstanceTypeChangeResult.Completed;

            // Confirmation is asked for only when the transition requires it and the caller has
            // not already set ConfirmLengthAdjustment. Setting it lets the change go straight
            // through.
            if (SegmentLengthModeTransition.MarkChangeRequiresLengthConfirmation(
                    segment,
                    currentDefinition,
                    targetDefinition)
                && !request.ConfirmLengthAdjustment)
            {
                // The length is resolved against the current type, so the caller sees the
                // segment's length before the change.
                double currentLengthFeet = SegmentEffectiveLength.Resolve(segment, currentDefinition);
                return SegmentInstanceTypeChangeResult.RequiresLengthConfirmation(targetDefinition, currentLengthFeet);
            }

            ApplyTypeChange(segment, currentDefinition, targetDefinition);

            return SegmentInstanceTypeChangeResult.Completed;
        }

        /// <inheritdoc />
        public void ChangeType(SegmentInstanceTypeChangeRequest request)
        {
            // Callers that cannot show a confirmation step must confirm in the request, or this
            // throws after TryChangeType has returned without saving.
            var result = TryChangeType(request);
            if (result.RequiresConfirmation)
                throw new InvalidOperationException("Typeendringen krever at lengdejusteringen bekreftes.");
        }

        private void ApplyTypeChange(
            Segment segment,
            SegmentDefinition currentDefinition,
            SegmentDefinition targetDefinition)
        {
            // Length, paint and image are resolved in that order, and each step gets the segment
            // produced by the previous one together with both types.
            var updatedSegment = segment;
            updatedSegment = SegmentLengthModeTransition.ResolveMarkChangeLength(updatedSegment, currentDefinition, targetDefinition);
            updatedSegment = SegmentInstanceModeTransition.ResolveMarkChangePaint(updatedSegment, currentDefinition, targetDefinition);
            updatedSegment = SegmentInstanceModeTransition.ResolveMarkChangeImage(updatedSegment, currentDefinition, targetDefinition);

            // The result is saved and rendered against the target type, not the current one.
            _segments.Save(updatedSegment);
            _renderer.Update(updatedSegment, targetDefinition);

            // The log uses the original segment's id and both marks, taken before the change.
            _logger.Information(
                "Endret type for segment {SegmentId} fra {FromMark} til {ToMark}.",
                segment.Id,
                currentDefinition.Mark,
                targetDefinition.Mark);
        }
    }
}
