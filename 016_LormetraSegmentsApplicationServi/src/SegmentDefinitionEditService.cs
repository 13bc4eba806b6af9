/*
 * Update validates the request, resolves the effective length inheritance mode and captures the
 * length and paint that were in effect before the edit. It converts placed segments when the mode
 * flips between Shared and Unique. It then saves a rebuilt definition and walks every placed
 * segment of that definition, deciding each one's length, paint and picture through
 * ResolveInstanceLength, ResolveInstancePaint and the image target set. Only segments that changed
 * are saved, but all of them are re-rendered. Change lists are logged at the end, and the return
 * value is the number of placed segments refreshed.
 */
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Application.Services;

/// <summary>
/// Applies mark / description edits to a segment definition and re-syncs labels on every placed segment.
/// </summary>
public sealed class SegmentDefinitionEditService : ISegmentDefinitionEditService
{
    /// <summary>
    /// Absolute tolerance used by AreLengthsEqual; lengths closer than this count as unchanged.
    /// </summary>
    private const double ToleranceFeet = 1e-9;
    private readonly ISegmentDefinitionRepository _definitions;
    private readonly ISegmentRepository _segments;
    private readonly ISegmentRenderer _renderer;
    private readonly Serilog.ILogger _logger;

    public SegmentDefinitionEditService(
        ISegmentDefinitionRepository definitions,
        ISegmentRepository segments,
        ISegmentRenderer renderer,
        Serilog.ILogger logger)
    {
        _definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
        _segments = segments ?? throw new ArgumentNullException(nameof(segments));
        _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public int Update(SegmentDefinitionEditRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        var current = _definitions.FindById(request.DefinitionId)
            ?? throw new InvalidOperationException(
                $"No segment definition loaded with id {request.DefinitionId}.");

        // The mark must be unique among all loaded definitions, and the edited definition is
        // excluded by passing its own id. A clash throws before anything is saved.
        if (!SegmentDefinitionMarkRules.IsUnique(
                request.Mark,
                request.DefinitionId,
                _definitions.GetAll()))
        {
            throw new InvalidOperationException(
                $"Another segment type already uses mark '{request.Mark.Trim()}'. Choose a unique mark.");
        }

        // A null LengthInheritanceMode in the request keeps the current mode.
        var mode = request.LengthInheritanceMode ?? current.LengthInheritanceMode;
        var placedSegments = _segments.GetAll()
            .Where(s => s.DefinitionId == current.Id)
            .ToList();
        // The previous length and paint are resolved before any mode transition changes the
        // segments, because lengthChanged and paintChanged below compare the request against these
        // values.
        var previousEditLength = SegmentLengthEditContext.ResolveEditContextLength(
            current,
            mode,
            request,
            placedSegments);
        var (previousEditRal, previousEditColor) = SegmentPaintEditContext.ResolveEditContextPaint(
            current,
            mode,
            request,
            placedSegments);

        var oldDefinition = current;
        var affectedSegments = placedSegments;
        // A null RalCode or ConstructionColor in the request falls back to the current
        // definition's value. The RAL code is normalized so the later ordinal comparisons see one
        // form.
        var normalizedRal = Lormetra.Segments.Domain.SegmentDefinition.NormalizeRalCode(
            request.RalCode ?? oldDefinition.RalCode);
        var normalizedColor = request.ConstructionColor ?? oldDefinition.ConstructionColor;

        if (current.LengthInheritanceMode == LengthInheritanceMode.Shared
            && mode == LengthInheritanceMode.Unique)
        {
            // Shared→Unique must snapshot shared length/colour onto every block before the
            // old definition is replaced.
            affectedSegments = SegmentInstanceModeTransition.ApplySharedToUnique(
                affectedSegments,
                previousEditLength,
                previousEditRal,
                previousEditColor,
                current.ImagePath).ToList();
            foreach (var segment in affectedSegments)
                _segments.Save(segment);
        }

        if (current.LengthInheritanceMode == LengthInheritanceMode.Unique
            && mode == LengthInheritanceMode.Shared)
        {
            // Unique→Shared overwrites per-block values, so when blocks differ the request must
            // carry UniqueToSharedConfirmed. Otherwise the edit stops here, before the definition
            // is saved.
            if (SegmentInstanceModeTransition.HasDistinctInstanceValues(affectedSegments, current)
                && !request.UniqueToSharedConfirmed)
            {
                throw new InvalidOperationException(
                    "Confirm conversion from unique to shared before overwriting per-block values.");
            }

            // The placeholder is filled through the out argument with the consolidated segments.
            IReadOnlyList<Segment> consolidated = null!;
            // ApplyUniqueToShared returns the definition to build on and hands back the
            // consolidated segments. These replace affectedSegments and are saved before the
            // per-segment loop.
            oldDefinition = SegmentInstanceModeTransition.ApplyUniqueToShared(
                oldDefinition,
                affectedSegments,
                out consolidated);
            affectedSegments = consolidated.ToList();
            foreach (var segment in affectedSegments)
                _segments.Save(segment);
        }

        // The definition's image changes only when the request specifies one and
        // SegmentImageEditTargets agrees for this mode and scope; otherwise the previous path is
        // kept.
        var newImagePath = request.ImagePathSpecified
            && SegmentImageEditTargets.ShouldUpdateDefinitionImage(
                mode,
                request.LengthEditScope)
            ? request.ImagePath
            : oldDefinition.ImagePath;

        // Mark, description, dimensions and unfolded width come straight from the request. Id,
        // kind and Color are taken from oldDefinition, which after a Unique→Shared transition is
        // the definition returned by ApplyUniqueToShared.
        var updated = new SegmentDefinition(
            oldDefinition.Id,
            request.Mark,
            request.Description,
            oldDefinition.Kind,
            request.Dimensions,
            oldDefinition.Color,
            0,
            newImagePath,
            request.UnfoldedWidth,
            request.ScheduleGroup ?? oldDefinition.ScheduleGroup,
            normalizedRal,
            normalizedColor,
            mode);

        // The definition is saved before any segment is touched, and this saved instance is what
        // ResolveInstanceLength, ResolveInstancePaint and the renderer read.
        _definitions.Save(updated);

        // Without an image in the request no segment is a picture target. An empty target list
        // gives a null set, which the loop treats as no targets.
        var imageTargetIds = request.ImagePathSpecified
            ? SegmentImageEditTargets.Resolve(
                updated,
                affectedSegments,
                request.LengthEditScope,
                request.TargetSegmentIdsForLengthEdit)
            : Array.Empty<Guid>();
        var imageTargetSet = imageTargetIds.Count > 0
            ? new HashSet<Guid>(imageTargetIds)
            : null;
        var normalizedBlockImage = request.ImagePathSpecified
            ? SegmentImagePath.Normalize(request.ImagePath)
            : null;

        // With a previous length of 2.5 and a requested length of 2.5, lengthChanged is false, so
        // every segment keeps its own length. Paint counts as changed if either the RAL code or
        // the RGB channels differ.
        var lengthChanged = !AreLengthsEqual(request.Dimensions.Length, previousEditLength);
        var paintChanged = !string.Equals(
                normalizedRal,
                previousEditRal,
                StringComparison.Ordinal)
            || !AreColorsEqual(normalizedColor, previousEditColor);

        var updatedCount = 0;
        var lengthLogEntries = new List<string>();
        var paintLogEntries = new List<string>();
        var imageLogEntries = new List<string>();
        foreach (var segment in affectedSegments)
        {
            var resolvedLength = ResolveInstanceLength(segment, updated, request, lengthChanged);
            var (resolvedRal, resolvedColor) = ResolveInstancePaint(
                segment,
                updated,
                request,
                normalizedRal,
                normalizedColor,
                paintChanged);
            // modified is reassigned only by the With* calls, so it stays the same reference as
            // segment when nothing changes.
            var modified = segment;
            if (!AreLengthsEqual(resolvedLength, segment.Length))
                modified = modified.WithLength(resolvedLength);
            if (!string.Equals(resolvedRal, segment.RalCode, StringComparison.Ordinal)
                || !AreColorsEqual(resolvedColor, segment.ConstructionColor))
            {
                modified = modified.WithPaint(resolvedRal, resolvedColor);
            }

            if (request.ImagePathSpecified
                && imageTargetSet != null
                && imageTargetSet.Contains(segment.Id)
                && !SegmentImagePath.AreEqual(segment.ImagePath, normalizedBlockImage))
            {
                modified = modified.WithImagePath(normalizedBlockImage);
                imageLogEntries.Add($"{segment.Id} -> (empty)");
            }

            // Only segments whose reference changed are saved and get length or paint log entries.
            // Every affected segment is still re-rendered against the updated definition and
            // counted.
            if (!ReferenceEquals(modified, segment))
            {
                _segments.Save(modified);
                if (!AreLengthsEqual(resolvedLength, segment.Length))
                {
                    lengthLogEntries.Add(
                        $"{segment.Id} {segment.Length}->{resolvedLength}");
                }
                if (!string.Equals(resolvedRal, segment.RalCode, StringComparison.Ordinal)
                    || !AreColorsEqual(resolvedColor, segment.ConstructionColor))
                {
                    paintLogEntries.Add(
                        $"{segment.Id} {segment.RalCode}->{resolvedRal}");
                }
            }

            _renderer.Update(modified, updated);
            updatedCount++;
        }

        if (lengthLogEntries.Count > 0)
        {
            // The reference length is logged as 0 when the request has no
            // PreviousLengthForGroupEdit.
            _logger.Information(
                "SegmentDefinitionEditService: applied {LengthScope} length on {Mark} (ref {Reference} mm, targets {TargetCount}): {Changes}",
                request.LengthEditScope,
                updated.Mark,
                request.PreviousLengthForGroupEdit ?? 0,
                request.TargetSegmentIdsForLengthEdit?.Count ?? 0,
                string.Join("; ", lengthLogEntries));
        }

        if (paintLogEntries.Count > 0)
        {
            _logger.Information(
                "SegmentDefinitionEditService: applied {LengthScope} colour on {Mark} (ref {Reference} -> {New}, targets {TargetCount}): {Changes}",
                request.LengthEditScope,
                updated.Mark,
                request.PreviousRalForGroupEdit ?? updated.RalCode,
                request.TargetSegmentIdsForLengthEdit?.Count ?? 0,
                string.Join("; ", paintLogEntries));
        }

        if (imageLogEntries.Count > 0)
        {
            _logger.Information(
                "SegmentDefinitionEditService: applied {Scope} picture on {Mark} for {Count} segment(s): {Entries}",
                request.LengthEditScope,
                updated.Mark,
                imageTargetIds.Count,
                string.Join("; ", imageLogEntries));
        }

        _logger.Information(
            "SegmentDefinitionEditService: updated {Mark} ({DefinitionId}) and refreshed {Count} segment(s)",
            updated.Mark,
            updated.Id,
            updatedCount);

        return updatedCount;
    }

    /// <summary>
    /// Decides one segment's length. With no length change the segment keeps its own, and under
    /// Shared every segment takes the definition length. Under Unique, AllInstances applies the new
    /// length to all segments, while LengthGroup and SingleInstance apply it only to ids in a
    /// non-empty target list. For Unique with SingleInstance, targets {S1} and a new length of 3.0,
    /// S1 gets 3.0 and S2 keeps 2.5.
    /// </summary>
    private static double ResolveInstanceLength(
        Segment segment,
        SegmentDefinition updated,
        SegmentDefinitionEditRequest request,
        bool lengthChanged)
    {
        if (!lengthChanged)
            return segment.Length;
        if (updated.LengthInheritanceMode == LengthInheritanceMode.Shared)
            return updated.Dimensions.Length;

        return request.LengthEditScope switch
        {
            LengthEditScope.AllInstances => updated.Dimensions.Length,
            LengthEditScope.LengthGroup or LengthEditScope.SingleInstance
                when request.TargetSegmentIdsForLengthEdit is { Count: > 0 } targets
                && targets.Contains(segment.Id) => updated.Dimensions.Length,
            _ => segment.Length
        };
    }

    /// <summary>
    /// Makes the same decision as ResolveInstanceLength for the RAL code and construction colour,
    /// using paintChanged and the same scope and target list. Under Shared it returns the updated
    /// definition's paint; under Unique it returns the normalized request paint for the chosen
    /// segments.
    /// </summary>
    private static (string Ral, SegmentColor Color) ResolveInstancePaint(
        Segment segment,
        SegmentDefinition updated,
        SegmentDefinitionEditRequest request,
        string normalizedRal,
        SegmentColor normalizedColor,
        bool paintChanged)
    {
        if (!paintChanged)
            return (segment.RalCode, segment.ConstructionColor);
        if (updated.LengthInheritanceMode == LengthInheritanceMode.Shared)
            return (updated.RalCode, updated.ConstructionColor);

        return request.LengthEditScope switch
        {
            LengthEditScope.AllInstances => (normalizedRal, normalizedColor),
            LengthEditScope.LengthGroup or LengthEditScope.SingleInstance
                when request.TargetSegmentIdsForLengthEdit is { Count: > 0 } targets
                && targets.Contains(segment.Id) => (normalizedRal, normalizedColor),
            _ => (segment.RalCode, segment.ConstructionColor)
        };
    }

    /// <summary>
    /// Colours match when R, G and B are equal; nothing else of SegmentColor is compared.
    /// </summary>
    private static bool AreColorsEqual(SegmentColor a, SegmentColor b)
        => a.R == b.R && a.G == b.G && a.B == b.B;

    /// <summary>
    /// 2.0 and 2.0000000001 differ by 1e-10, which is below ToleranceFeet, so they count as equal.
    /// </summary>
    private static bool AreLengthsEqual(double a, double b)
        => Math.Abs(a - b) < ToleranceFeet;
}
