using System;
using System.Collections.Generic;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core.Interfaces
{
    public interface IPendingDiffSession
    {
        /// <summary>
        /// The diff the user is currently reviewing; read by the changes list and the toast.
        /// </summary>
        PendingDiff? Current { get; }
        /// <summary>
        /// Hash of a diff the user chose to ignore, so the same diff does not raise a toast again;
        /// null when nothing is ignored.
        /// </summary>
        string? IgnoredDiffHash { get; }

        /// <summary>
        /// Per-document fingerprints of the model exactly as it was when the last scan ran
        /// (document key → fingerprint value; bound links included). Lets <see cref="ShouldNotify"/>
        /// tell a genuinely new model change apart from a duplicate copy of one the user saw.
        /// Null before the first scan or after a clear.
        /// </summary>
        IReadOnlyDictionary<string, string>? LastDocumentFingerprints { get; }

        /// <summary>
        /// Drives whether accept and export actions have anything to act on.
        /// </summary>
        bool HasPendingChanges { get; }

        // Set when the commit fails, cleared by the next successful accept or clear. Lets the
        // changes list render an explicit failure state instead of misreading the now-empty
        // Current diff as a successful accept.
        bool AcceptFailed { get; }

        // True once the user marked the current (empty) diff checked: scanned, nothing flagged,
        // nobody changed the model since, and the baseline was not changed. The Complete message is
        // stale the moment any of that stops holding, so it is cleared on the first model change and
        // on baseline adoption. Marking reviewed suppresses the toast for the same diff.
        bool IsReviewedClean { get; }

        /// <summary>
        /// Raised whenever Current is replaced or cleared, so views rebuild from the new diff.
        /// </summary>
        event EventHandler? DiffChanged;
        event EventHandler? Accepted;
        /// <summary>
        /// Fingerprints passed here become LastDocumentFingerprints; when null, the previous set
        /// cannot be assumed to stay.
        /// </summary>
        void SetDiff(PendingDiff diff, IReadOnlyDictionary<string, string>? documentFingerprints = null);
        /// <summary>
        /// Records the current diff as ignored so ShouldNotify can suppress a repeat of it.
        /// </summary>
        void IgnoreCurrent(IReadOnlyDictionary<string, string>? documentFingerprints = null);
        /// <summary>
        /// Compares against the ignored hash and the last fingerprints, so an unchanged model does
        /// not re-toast.
        /// </summary>
        bool ShouldNotify(PendingDiff diff, IReadOnlyDictionary<string, string>? currentFingerprints = null);
        void Clear();
        /// <summary>
        /// Sets IsReviewedClean; InvalidateReview clears it when the model or baseline moves.
        /// </summary>
        void MarkReviewed();
        void InvalidateReview();
        /// <summary>
        /// Pair with ClearAcceptFailed; a later successful accept or clear also resets it.
        /// </summary>
        void MarkAcceptFailed();
        void ClearAcceptFailed();
    }
}
