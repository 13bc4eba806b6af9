using Lormetra.Segments.UI.ViewModels;
using System;
using System.Collections.Generic;

namespace Lormetra.Segments.UI.Flows
{
    /// <summary>Sync between catalog DataGrid selection and Revit viewport selection.</summary>
    internal static class CatalogSelectionSync
    {
        /// <summary>
        /// Returns the single catalog row when all selected segments point at that row; otherwise <see langword="null"/>.
        /// </summary>
        public static TypeCatalogRowViewModel? ResolveRowToSelect(
            IReadOnlyList<Guid> selectedSegmentIds,
            Func<Guid, TypeCatalogRowViewModel?> findRowBySegment)
        {
            // An empty or null id list means nothing to select, so null is returned rather than an
            // exception.
            if (findRowBySegment == null)
                throw new ArgumentNullException(nameof(findRowBySegment));
            if (selectedSegmentIds == null || selectedSegmentIds.Count == 0)
                return null;

            TypeCatalogRowViewModel? row = null;
            foreach (var segmentId in selectedSegmentIds)
            {
                var candidate = findRowBySegment(segmentId);
                // One segment with no row is enough to return null: a partial match never selects
                // a row.
                if (candidate == null)
                    return null;

                if (row == null)
                {
                    row = candidate;
                    continue;
                }

                // Rows are compared by reference, so two equal-looking row instances count as
                // different rows.
                if (!ReferenceEquals(row, candidate))
                    return null;
            }

            return row;
        }

        /// <summary>Applies Revit selection to the catalog grid without highlighting (no viewport loop).</summary>
        public static bool TryApplyToCatalog(
            TypeCatalogViewModel catalog,
            IReadOnlyList<Guid> selectedSegmentIds)
        {
            if (catalog == null)
                throw new ArgumentNullException(nameof(catalog));

            var row = ResolveRowToSelect(selectedSegmentIds, catalog.FindRowBySegment);
            // Returns false both when no single row matches and when that row is already selected,
            // so callers can tell whether the grid changed.
            if (row == null || ReferenceEquals(catalog.SelectedRow, row))
                return false;

            catalog.SetSelectedRowWithoutHighlight(row);
            return true;
        }
    }
}
