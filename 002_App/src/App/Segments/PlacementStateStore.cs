using Model;

namespace App.Segments;

/// <summary>
/// Keeps the most recent <see cref="Placement"/> and lets it be frozen in a reversed or aligned form.
/// </summary>
public sealed class PlacementStateStore
{
    /// <summary>
    /// Kept apart from the frozen value, so recording while frozen does not change what
    /// GetCurrentPlacement returns.
    /// </summary>
    private Placement? _lastPlacement;
    private Placement? _frozenPlacement;
    /// <summary>
    /// Set by either freeze method; nothing in this class clears it.
    /// </summary>
    private bool _isFrozen;

    /// <summary>Gets the most recent placement that was recorded via <see cref="RecordPlacement(Placement)"/>.</summary>
    public Placement? GetLastPlacement() => _lastPlacement;

    /// <summary>Gets a value indicating whether the store is currently frozen.</summary>
    public bool IsFrozen() => _isFrozen;

    /// <summary>
    /// Gets the effective placement. While the store is frozen the
    /// frozen placement is returned; otherwise the latest recorded placement is used.
    /// </summary>
    public Placement? GetCurrentPlacement() => _isFrozen ? _frozenPlacement : GetLastPlacement();

    /// <summary>Gets the frozen placement, if any.</summary>
    public Placement? GetFrozenPlacement() => _frozenPlacement;

    /// <summary>
    /// Records the placement without freezing, setting the current tracking value.
    /// </summary>
    public void RecordPlacement(Placement placement) => _lastPlacement = placement;

    /// <summary>
    /// Freezes the effective placement with its frame reversed.
    /// </summary>
    /// <param name="result">The frozen placement.</param>
    public bool TryFreezePlacement(out Placement result)
    {
        // Once frozen, the frozen placement is the source, so repeated calls reverse the previous
        // result rather than the last recorded one.
        var currentPlacement = _isFrozen ? _frozenPlacement : _lastPlacement;

        if (currentPlacement is null)
        {
            result = default;
            return false;
        }

        var frame = SegmentReverser.ReverseFrame(currentPlacement.Value.Frame);
        // Placement is a value type, so setting Frame on this copy leaves _lastPlacement
        // untouched.
        var placement = currentPlacement.Value;
        placement.Frame = frame;
        _frozenPlacement = placement;
        _isFrozen = true;
        result = _frozenPlacement.Value;
        return true;
    }

    /// <summary>
    /// Freezes the effective placement with its frame aligned.
    /// </summary>
    /// <param name="result">The frozen placement.</param>
    public bool TryFreezeAlternate(out Placement result)
    {
        // Same source rule as TryFreezePlacement: alignment builds on an existing frozen
        // placement.
        var currentPlacement = _isFrozen ? _frozenPlacement : _lastPlacement;

        if (currentPlacement is null)
        {
            result = default;
            return false;
        }

        var frame = FrameOrienter.AlignFrame(currentPlacement.Value.Frame);
        var placement = currentPlacement.Value;
        placement.Frame = frame;
        _frozenPlacement = placement;
        _isFrozen = true;
        result = _frozenPlacement.Value;
        return true;
    }
}
