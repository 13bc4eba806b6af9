/*
 * Applies an edited profile definition to its segments in one pass and returns how many segments
 * it visited. Resolve records the source length, label and color from the state before the edit.
 * It converts the segments when the mode changes between shared and unique, then builds and stores
 * the new profile. For each segment it then decides, by mode and scope, whether length, appearance
 * or image path change. Segments are written only when something differs, but every one is
 * unlinked against the new profile, and each kind of change is logged once as a joined list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Segments;
using Contracts;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;
using Serilog;

namespace Factories;

/// <summary>
/// Applies an edited profile definition to its segments, converting between shared and unique
/// instance modes and propagating length, color and image changes to the affected segments.
/// </summary>
public sealed class SegmentPlacementHandler : IElementResolver
{
    /// <summary>
    /// The same 1e-9 feet tolerance decides both whether the edit changes length and whether each
    /// segment's length differs.
    /// </summary>
    private const double ToleranceFeet = 1e-9;
    private readonly IMarkerRepository _definitions;
    private readonly IItemRepository _segments;
    private readonly ISegmentLinkStore _renderer;
    private readonly ILogger _logger;

    public SegmentPlacementHandler(
        IMarkerRepository definitions,
        IItemRepository segments,
        ISegmentLinkStore renderer,
        ILogger logger)
    {
        _definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
        _segments = segments ?? throw new ArgumentNullException(nameof(segments));
        _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// A null command, an unknown profile id or a name rejected by NameAvailability throws before
    /// anything is written.
    /// </summary>
    public int Resolve(PlacementCommand command)
    {
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        SegmentProfile current = _definitions.Get(command.ProfileId()) ??
                                 throw new InvalidOperationException(string.Format(StringTable.CachedString832(), command.ProfileId()));

        if (!NameAvailability.IsNameAvailable(command.Name, command.ProfileId(), _definitions.GetAll()))
        {
            throw new InvalidOperationException(
                StringTable.CachedText649() + command.Name.Trim() + StringTable.CachedText650());
        }

        // A missing requested mode keeps the current one. Source length, label and color are
        // resolved before any split or merge, so later tests measure the edit against the old
        // state.
        InstanceMode mode = command.RequestedMode() ?? current.Sharing();
        List<Segment2> siblings = _segments.GetAll()
            .Where(x => x.OwnerId() == current.Id())
            .ToList();
        double sourceLength = SectorLengthCalculator.ResolveSectorLength(current, mode, command, siblings);
        (string sourceRal, SegmentColor sourceColor) = SegmentLabelColor.ResolveLabelAndColor(current, mode, command, siblings);

        SegmentProfile baseProfile = current;
        List<Segment2> targets = siblings;
        // Target RAL code and color fall back to the base profile's values. The RAL code is
        // normalized before it is compared ordinally with the source and segment codes.
        string targetRal = SegmentProfile.NormalizeRalCode(command.TargetRal() ?? baseProfile.RalCode());
        SegmentColor targetColor = command.TargetColor() ?? baseProfile.PaintColor();

        // Shared to unique: each segment is split to carry the source length, label, color and
        // current image path, and is written at once.
        if (current.Sharing() == InstanceMode.Shared && mode == InstanceMode.Unique)
        {
            targets = SegmentSplitter.SplitToUnique(targets, sourceLength, sourceRal, sourceColor, current.Description).ToList();
            foreach (Segment2 segment in targets)
            {
                _segments.Update(segment);
            }
        }

        // Unique to shared: divergent segments throw unless Force is set. The merge yields both
        // the profile to build on and the merged segments, which replace the targets and are
        // written.
        if (current.Sharing() == InstanceMode.Unique && mode == InstanceMode.Shared)
        {
            if (SegmentSplitter.HasDivergentSegments(targets, current) && !command.Force())
            {
                throw new InvalidOperationException(StringTable.CachedString838());
            }

            baseProfile = SegmentSplitter.MergeToShared(baseProfile, targets, out IReadOnlyList<Segment2> merged);
            targets = merged.ToList();
            foreach (Segment2 segment in targets)
            {
                _segments.Update(segment);
            }
        }

        // The command's image path is used only when an image update is requested and the scope
        // applies under the resolved mode; otherwise the base path is kept.
        string imagePath = command.UpdateImage() && SharedGroupHelper.AppliesToScope(mode, command.Scope())
            ? command.ImagePath()
            : baseProfile.Description;
        // Kind and Color come from the base profile, transparency is set to 0, the schedule group
        // falls back to the base profile's, and the mode is the resolved one.
        SegmentProfile updatedProfile = new SegmentProfile(
            baseProfile.Id(),
            command.Name,
            command.Caption(),
            baseProfile.Kind(),
            command.Size(),
            baseProfile.Color(),
            0,
            imagePath,
            command.Comment(),
            command.ScheduleGroup() ?? baseProfile.ScheduleGroup(),
            targetRal,
            targetColor,
            mode);
        _definitions.Add(updatedProfile);

        IReadOnlyList<Guid> imageTargetIds = command.UpdateImage()
            ? SharedGroupHelper.ResolveTargetIds(updatedProfile, targets, command.Scope(), command.SelectedIds())
            : Array.Empty<Guid>();
        // An empty id list leaves imageTargets null, so no segment gets an image in the loop.
        HashSet<Guid> imageTargets = imageTargetIds.Count > 0 ? new HashSet<Guid>(imageTargetIds) : null;
        string normalizedImagePath = command.UpdateImage() ? FilePathValidator.NormalizePath(command.ImagePath()) : null;
        // Both flags compare the command with the pre-edit source values, not with each segment.
        // For example, a source length of 12.0 and a command length of 12.0 make lengthChanged
        // false, so every segment keeps its own length.
        bool lengthChanged = !NearlyEqual(command.Size().Length, sourceLength);
        bool appearanceChanged = !string.Equals(targetRal, sourceRal, StringComparison.Ordinal) ||
                                 !ColorEquals(targetColor, sourceColor);

        int processedCount = 0;
        List<string> lengthChanges = new List<string>();
        List<string> colorChanges = new List<string>();
        List<string> imageChanges = new List<string>();
        foreach (Segment2 target in targets)
        {
            double length = ResolveTargetLength(target, updatedProfile, command, lengthChanged);
            (string ral, SegmentColor color) = ResolveTargetAppearance(target, updatedProfile, command, targetRal, targetColor, appearanceChanged);
            // updated stays the same reference as target unless a With call replaces it. That
            // identity test below decides whether anything is written.
            Segment2 updated = target;

            if (!NearlyEqual(length, target.Length()))
            {
                updated = updated.WithLength(length);
            }

            if (!string.Equals(ral, target.ColorCode(), StringComparison.Ordinal) || !ColorEquals(color, target.Color()))
            {
                updated = updated.WithColorAndCode(ral, color);
            }

            if (command.UpdateImage() &&
                imageTargets != null &&
                imageTargets.Contains(target.Id()) &&
                !FilePathValidator.PathsEqual(target.Note, normalizedImagePath))
            {
                updated = updated.WithImagePath(normalizedImagePath);
                imageChanges.Add(string.Format(StringTable.CachedString839(), target.Id()));
            }

            // Length and color are checked again against the untouched target so the log records
            // old and new values; image changes were recorded above.
            if (!ReferenceEquals(updated, target))
            {
                _segments.Update(updated);
                if (!NearlyEqual(length, target.Length()))
                {
                    lengthChanges.Add(string.Format(StringTable.CachedString840(), target.Id(), target.Length(), length));
                }

                if (!string.Equals(ral, target.ColorCode(), StringComparison.Ordinal) || !ColorEquals(color, target.Color()))
                {
                    colorChanges.Add(string.Format(StringTable.CachedString841(), target.Id(), target.ColorCode(), ral));
                }
            }

            // Unlink runs for every target, changed or not, and each target adds one to the
            // returned total.
            _renderer.Unlink(updated, updatedProfile);
            processedCount++;
        }

        if (lengthChanges.Count > 0)
        {
            // SourceLength logs as 0 when the command has none, and a null selection logs a count
            // of 0.
            _logger.Information(
                StringTable.CachedString842(),
                updatedProfile.Mark(),
                command.Scope(),
                command.SourceLength().GetValueOrDefault(),
                command.SelectedIds()?.Count ?? 0,
                string.Join(StringTable.CachedText552(), lengthChanges));
        }

        if (colorChanges.Count > 0)
        {
            _logger.Information(
                StringTable.CachedString843(),
                updatedProfile.Mark(),
                command.Scope(),
                command.SourceRal() ?? updatedProfile.RalCode(),
                command.SelectedIds()?.Count ?? 0,
                string.Join(StringTable.CachedText552(), colorChanges));
        }

        if (imageChanges.Count > 0)
        {
            _logger.Information(
                StringTable.CachedString844(),
                updatedProfile.Mark(),
                command.Scope(),
                imageTargetIds.Count,
                string.Join(StringTable.CachedText552(), imageChanges));
        }

        _logger.Information(StringTable.CachedString845(), updatedProfile.Mark(), updatedProfile.Id(), processedCount);
        return processedCount;
    }

    /// <summary>
    /// Keeps the segment's length when the edit does not change length. Under a shared profile,
    /// every segment takes the profile length. Under unique mode, AllInstances applies it to all
    /// segments, LengthGroup and SelectedInstances apply it only to selected ids, and any other
    /// scope leaves the segment unchanged. For example, unique mode with LengthGroup and no
    /// selected ids keeps every old length.
    /// </summary>
    private static double ResolveTargetLength(Segment2 segment, SegmentProfile profile, PlacementCommand command, bool lengthChanged)
    {
        if (!lengthChanged)
        {
            return segment.Length();
        }

        if (profile.Sharing() == InstanceMode.Shared)
        {
            return profile.Size().Length;
        }

        switch (command.Scope())
        {
            case SegmentScope.AllInstances:
                return profile.Size().Length;
            case SegmentScope.LengthGroup:
            case SegmentScope.SelectedInstances:
                return IsSelected(segment, command) ? profile.Size().Length : segment.Length();
            default:
                return segment.Length();
        }
    }

    /// <summary>
    /// Follows the same scope and selection rules as ResolveTargetLength. Under a shared profile,
    /// the profile's RAL code and paint color are imposed; under unique mode, the command's targets
    /// apply.
    /// </summary>
    private static (string RalCode, SegmentColor Color) ResolveTargetAppearance(
        Segment2 segment,
        SegmentProfile profile,
        PlacementCommand command,
        string targetRal,
        SegmentColor targetColor,
        bool appearanceChanged)
    {
        if (!appearanceChanged)
        {
            return (segment.ColorCode(), segment.Color());
        }

        if (profile.Sharing() == InstanceMode.Shared)
        {
            return (profile.RalCode(), profile.PaintColor());
        }

        switch (command.Scope())
        {
            case SegmentScope.AllInstances:
                return (targetRal, targetColor);
            case SegmentScope.LengthGroup:
            case SegmentScope.SelectedInstances:
                return IsSelected(segment, command) ? (targetRal, targetColor) : (segment.ColorCode(), segment.Color());
            default:
                return (segment.ColorCode(), segment.Color());
        }
    }

    /// <summary>
    /// A null or empty selection selects nothing.
    /// </summary>
    private static bool IsSelected(Segment2 segment, PlacementCommand command)
    {
        IReadOnlyList<Guid> selectedIds = command.SelectedIds();
        return selectedIds != null && selectedIds.Count > 0 && selectedIds.Contains(segment.Id());
    }

    private static bool ColorEquals(SegmentColor left, SegmentColor right)
    {
        return left.R == right.R && left.G == right.G && left.B == right.B;
    }

    private static bool NearlyEqual(double left, double right)
    {
        return Math.Abs(left - right) < ToleranceFeet;
    }
}
