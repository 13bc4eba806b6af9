using System.Collections.Generic;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core.Interfaces
{
    /// <summary>
    /// Compares captured documents against stored baseline rows and returns the pending diff.
    /// </summary>
    public interface IDiffEngine
    {
        /// <param name="scopedDocumentKeys">When non-null, only these documents are compared; others are treated as extra context.</param>
        /// <param name="movementToleranceMm">
        /// Distance in mm below which a geometry change is suppressed as float noise. Defaults to
        /// 1 mm; zero means any nonzero centroid or bounding-box shift counts as a change.
        /// </param>
        PendingDiff Compare(
            IReadOnlyList<DocumentCapture> current,
            IReadOnlyList<ElementBaseline> baseline,
            IReadOnlyDictionary<string, string> baselineDocumentFingerprints,
            bool isFirstRun,
            ICollection<string>? scopedDocumentKeys = null,
            double movementToleranceMm = 1.0,
            IReadOnlyDictionary<string, string>? baselineDocumentNames = null);
    }
}
