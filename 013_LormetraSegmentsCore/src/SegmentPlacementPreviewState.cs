/*
 * Keeps the latest computed preview and an optional frozen pose. Mirror and rotate each start from
 * the frozen pose if there is one, otherwise from the last placement, store their result as the
 * frozen pose and turn freezing on. Once frozen, SetLastPlacement still updates LastPlacement, but
 * CommittedPlacement keeps returning the frozen pose.
 */
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.Core;

/// <summary>
/// Holds the last computed preview placement and an optional frozen pose shared by placement UI.
/// </summary>
public sealed class SegmentPlacementPreviewState
{
    private SnapPlacementResult? _lastPlacement;
    private SnapPlacementResult? _frozenPlacement;
    private bool _isFrozen;

    public SnapPlacementResult? LastPlacement => _lastPlacement;

    public bool IsFrozen => _isFrozen;

    /// <summary>When mirror is pressed, freezes the mirrored pose for preview and creation.</summary>
    public SnapPlacementResult? CommittedPlacement =>
        _isFrozen ? _frozenPlacement : LastPlacement;

    public SnapPlacementResult? FrozenPlacement => _frozenPlacement;

    public void SetLastPlacement(SnapPlacementResult placement) =>
        _lastPlacement = placement;

    public bool TryMirrorAndFreeze(out SnapPlacementResult result)
    {
        // Starting from the frozen pose lets presses accumulate: two mirror presses restore the
        // original flag.
        var base_ = _isFrozen ? _frozenPlacement : _lastPlacement;
        if (base_ is null)
        {
            // With no placement computed yet, nothing is frozen and the out value is default.
            result = default;
            return false;
        }

        var mirroredRequest = SegmentPlacementMirror.ToggleWidthMirror(base_.Value.Request);
        // Only the request changes, and DidSnap and MatchedKind carry over from the base result.
        _frozenPlacement = base_.Value with { Request = mirroredRequest };
        _isFrozen = true;
        result = _frozenPlacement.Value;
        return true;
    }

    public bool TryRotateAndFreeze(out SnapPlacementResult result)
    {
        // Four presses in a row return to the original direction, because each press rotates the
        // pose frozen by the previous one.
        var base_ = _isFrozen ? _frozenPlacement : _lastPlacement;
        if (base_ is null)
        {
            result = default;
            return false;
        }

        var rotatedRequest = SegmentPlacementRotation.RotateQuarterTurnClockwise(base_.Value.Request);
        _frozenPlacement = base_.Value with { Request = rotatedRequest };
        _isFrozen = true;
        result = _frozenPlacement.Value;
        return true;
    }
}
