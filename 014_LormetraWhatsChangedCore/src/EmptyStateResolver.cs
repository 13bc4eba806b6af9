using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Checks run in order and the first match wins, so an active scan hides every other state.
/// </summary>
public static class EmptyStateResolver
{
    /// <param name="diff">Снимок, сохранённый сканированием.</param>
    /// <param name="allChangeCount">Полный список до фильтров.</param>
    /// <param name="filteredChangeCount">После фильтров.</param>
    /// <param name="isScanning">Идёт сканирование.</param>
    /// <param name="isReviewedClean">Пользователь отметил снимок как проверенный чистый.</param>
    public static EmptyStateKind Resolve(
        PendingDiff? diff,
        int allChangeCount,
        int filteredChangeCount,
        bool isScanning = false,
        bool isReviewedClean = false)
    {
        // While scanning, a list that already has changes is shown as it is.
        if (isScanning && allChangeCount == 0)
            return EmptyStateKind.Scanning;

        // Without a snapshot, a reviewed-clean mark shows the reviewed-clean state instead of asking
        // for a scan.
        if (diff == null)
            return isReviewedClean ? EmptyStateKind.ReviewedClean : EmptyStateKind.NotScanned;

        if (diff.IsFirstRun)
            return EmptyStateKind.BaselineReady;

        // An empty diff after the first run means nothing changed, whatever the filters are.
        if (diff.TotalCount == 0)
            return EmptyStateKind.NoChanges;

        if (allChangeCount > 0 && filteredChangeCount == 0)
            return EmptyStateKind.FilterEmpty;

        // None means there are rows to show.
        return EmptyStateKind.None;
    }
}
