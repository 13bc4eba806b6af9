/*
 * Holds the most recent pending diff together with the user's ignore, review and accept-failure
 * state, raising DiffChanged when that state visibly changes. SetDiff stores a diff and a snapshot
 * of document fingerprints, and IgnoreCurrent records the current diff hash plus its own
 * fingerprint snapshot. ShouldNotify then suppresses a diff whose hash matches the ignored one,
 * unless fingerprints differ from either snapshot, which drops the ignore first. Clear and
 * MarkReviewed share Reset, which wipes everything and raises both DiffChanged and Accepted.
 */
namespace Lormetra.WhatsChanged.Core;

public sealed class PendingDiffSession : Interfaces.IPendingDiffSession
{
    private IReadOnlyDictionary<string, string>? _ignoredDocumentFingerprints;

    public Models.PendingDiff? Current { get; private set; }

    public string? IgnoredDiffHash { get; private set; }

    public IReadOnlyDictionary<string, string>? LastDocumentFingerprints { get; private set; }

    /// <summary>
    /// False when Current is null, is a first run, or has a zero total.
    /// </summary>
    public bool HasPendingChanges =>
        Current is { IsFirstRun: false, TotalCount: > 0 };

    public bool AcceptFailed { get; private set; }

    public bool IsReviewedClean { get; private set; }

    public event EventHandler? DiffChanged;
    public event EventHandler? Accepted;

    public void SetDiff(
        Models.PendingDiff diff,
        IReadOnlyDictionary<string, string>? documentFingerprints = null)
    {
        Current = diff;
        // Any new diff withdraws an earlier review, even if the diff is identical.
        IsReviewedClean = false;
        // A private copy is kept so later edits to the caller's dictionary cannot change what
        // ResetIgnoreIfProjectFilesChanged compares against.
        LastDocumentFingerprints = documentFingerprints is null
            ? null
            : CopyDictionary(documentFingerprints);
        DiffChanged?.Invoke(this, EventArgs.Empty);
    }

    public void IgnoreCurrent(IReadOnlyDictionary<string, string>? documentFingerprints = null)
    {
        // With no current diff this does nothing, leaving any earlier ignore in place.
        if (Current is null) return;
        IgnoredDiffHash = Current.DiffHash;
        _ignoredDocumentFingerprints = documentFingerprints is null
            ? null
            : CopyDictionary(documentFingerprints);
    }

    public bool ShouldNotify(
        Models.PendingDiff diff,
        IReadOnlyDictionary<string, string>? currentFingerprints = null)
    {
        // First-run and empty diffs return before the resets below, so they never clear an ignore.
        if (diff.IsFirstRun || diff.TotalCount == 0)
            return false;

        ResetIgnoreIfFilesChanged(currentFingerprints);
        ResetIgnoreIfProjectFilesChanged(currentFingerprints);

        // For example, after ignoring hash "a1", a diff with hash "a1" returns false unless a
        // reset above cleared the ignore.
        return !string.Equals(IgnoredDiffHash, diff.DiffHash, StringComparison.Ordinal);
    }

    public void Clear() => Reset(reviewed: false);
    public void MarkReviewed() => Reset(reviewed: true);

    public void InvalidateReview()
    {
        if (!IsReviewedClean) return;
        IsReviewedClean = false;
        DiffChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Both Clear and MarkReviewed raise Accepted, differing only in the final IsReviewedClean
    /// value.
    /// </summary>
    private void Reset(bool reviewed)
    {
        Current = null;
        IgnoredDiffHash = null;
        _ignoredDocumentFingerprints = null;
        LastDocumentFingerprints = null;
        AcceptFailed = false;
        IsReviewedClean = reviewed;
        DiffChanged?.Invoke(this, EventArgs.Empty);
        Accepted?.Invoke(this, EventArgs.Empty);
    }

    public void MarkAcceptFailed()
    {
        AcceptFailed = true;
        DiffChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises no event, unlike MarkAcceptFailed.
    /// </summary>
    public void ClearAcceptFailed() => AcceptFailed = false;

    private void ResetIgnoreIfFilesChanged(IReadOnlyDictionary<string, string>? currentFingerprints)
    {
        if (IgnoredDiffHash is null || _ignoredDocumentFingerprints is null || currentFingerprints is null)
            return;

        // Only paths present in both maps are compared, so added or removed files never clear the
        // ignore; ignored {a:"1"} against current {a:"2", b:"x"} clears it because of a.
        foreach (var (path, currentFingerprint) in currentFingerprints)
        {
            if (!_ignoredDocumentFingerprints.TryGetValue(path, out var ignoredFingerprint))
                continue;

            if (!string.Equals(ignoredFingerprint, currentFingerprint, StringComparison.Ordinal))
            {
                IgnoredDiffHash = null;
                _ignoredDocumentFingerprints = null;
                return;
            }
        }
    }

    private void ResetIgnoreIfProjectFilesChanged(IReadOnlyDictionary<string, string>? currentFingerprints)
    {
        // Compares against the snapshot from the latest SetDiff rather than the one taken at
        // ignore time, so an edit made after the newest diff also clears the ignore.
        if (IgnoredDiffHash is null || currentFingerprints is null || LastDocumentFingerprints is null)
            return;

        foreach (var (path, currentFingerprint) in currentFingerprints)
        {
            if (!LastDocumentFingerprints.TryGetValue(path, out var previousFingerprint))
                continue;

            if (!string.Equals(previousFingerprint, currentFingerprint, StringComparison.Ordinal))
            {
                IgnoredDiffHash = null;
                _ignoredDocumentFingerprints = null;
                return;
            }
        }
    }

    private static Dictionary<string, string> CopyDictionary(
        IReadOnlyDictionary<string, string> source)
    {
        var copy = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in source)
            copy[key] = value;

        return copy;
    }
}
