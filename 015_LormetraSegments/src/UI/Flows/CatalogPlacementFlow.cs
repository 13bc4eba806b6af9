/*
 * Keeps two editing panels in step with the type catalog grid. CatalogPlacementFlow copies the
 * selected row's definition and length into the placement view model, but only when a placement
 * option has the same definition id. CatalogPlateEditFlow opens and closes the plate edit form
 * through callbacks owned by the caller. It reloads the form when the resolved edit target
 * changes. On a Revit selection of a single segment, it moves the grid to that segment's row
 * without highlighting it. The target resolver and definition lookup are optional; when either is
 * missing, the sync and start methods return before changing anything.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.UI.ViewModels;
using System;

namespace Lormetra.Segments.UI.Flows
{
    /// <summary>Catalog row → placement controls.</summary>
    internal sealed class CatalogPlacementFlow
    {
        private readonly SegmentPropertiesViewModel _placement;
        private readonly TypeCatalogViewModel _catalog;
        /// <summary>
        /// Optional. When set, its value is read before the placement is reloaded and written back
        /// afterwards, so the current image path survives a catalog switch.
        /// </summary>
        private readonly Func<string?>? _resolvePlacementImagePath;

        public CatalogPlacementFlow(
            SegmentPropertiesViewModel placement,
            TypeCatalogViewModel catalog,
            Func<string?>? resolvePlacementImagePath = null)
        {
            _placement = placement ?? throw new ArgumentNullException(nameof(placement));
            _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
            _resolvePlacementImagePath = resolvePlacementImagePath;
        }

        public void SyncFromCatalogSelection()
        {
            var row = _catalog.SelectedRow;
            // The pattern needs a selected row with a non-null DefinitionId. Without one, the
            // placement is left as it is.
            if (row is not { DefinitionId: { } definitionId })
                return;

            // Rows that the filter rejects are ignored.
            if (!CatalogTypeRowFilter.IsEditableTypeRow(row))
                return;

            // Options are matched by definition id. If no option carries this id, nothing changes.
            var option = System.Linq.Enumerable.FirstOrDefault(_placement.Options, item =>
                item.Definition?.Id == definitionId);
            if (option == null)
                return;

            // Read before the selection changes, so the value restored below is the one that was
            // shown before the switch.
            var preservedImagePath = _resolvePlacementImagePath?.Invoke();

            _placement.SelectedOption = option;
            _placement.LoadFromDefinition(option.Definition!, row.LengthFeet);
            // The path is restored only when a resolver exists. A null result from the resolver is
            // still written back, which clears the path.
            if (_resolvePlacementImagePath != null)
                _placement.ImagePath = preservedImagePath;
        }

        public string? ValidatePlace() => _placement.GetSaveError();
    }

    /// <summary>Catalog plate edit form: begin/end edit and sync with grid and Revit selection.</summary>
    internal sealed class CatalogPlateEditFlow
    {
        private readonly SegmentPlateEditViewModel _plateEdit;
        private readonly TypeCatalogViewModel _catalog;
        private readonly Func<CatalogPlateEditTarget?>? _resolvePlateEditTarget;
        private readonly Func<Guid, SegmentDefinition?>? _findDefinition;
        /// <summary>
        /// The editing flags and the status text live with the caller. This flow reads and writes
        /// them only through these delegates.
        /// </summary>
        private readonly Func<bool> _isEditingPlate;
        private readonly Func<bool> _isEditingType;
        private readonly Action _endTypeEdit;
        private readonly Action<bool> _setEditingPlate;
        private readonly Action<string?> _setStatus;

        public CatalogPlateEditFlow(
            SegmentPlateEditViewModel plateEdit,
            TypeCatalogViewModel catalog,
            Func<bool> isEditingPlate,
            Func<bool> isEditingType,
            Action endTypeEdit,
            Action<bool> setEditingPlate,
            Action<string?> setStatus,
            Func<CatalogPlateEditTarget?>? resolvePlateEditTarget = null,
            Func<Guid, SegmentDefinition?>? findDefinition = null)
        {
            _plateEdit = plateEdit ?? throw new ArgumentNullException(nameof(plateEdit));
            _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
            _isEditingPlate = isEditingPlate ?? throw new ArgumentNullException(nameof(isEditingPlate));
            _isEditingType = isEditingType ?? throw new ArgumentNullException(nameof(isEditingType));
            _endTypeEdit = endTypeEdit ?? throw new ArgumentNullException(nameof(endTypeEdit));
            _setEditingPlate = setEditingPlate ?? throw new ArgumentNullException(nameof(setEditingPlate));
            _setStatus = setStatus ?? throw new ArgumentNullException(nameof(setStatus));
            _resolvePlateEditTarget = resolvePlateEditTarget;
            _findDefinition = findDefinition;
        }

        public void Begin(
            CatalogPlateEditTarget target,
            SegmentDefinition definition,
            string editingPlateStatus)
        {
            // A type edit and a plate edit are never open together: starting a plate edit closes
            // any running type edit first.
            if (_isEditingType())
                _endTypeEdit();

            _plateEdit.LoadFrom(target, definition);
            _setEditingPlate(true);
            _setStatus(editingPlateStatus);
        }

        public void End()
        {
            // End only clears the flag and the status. The form keeps whatever it last loaded.
            _setEditingPlate(false);
            _setStatus(null);
        }

        /// <summary>
        /// Returns TargetMissing when there is no resolver or it yields null. Returns
        /// DefinitionMissing when the lookup is absent or finds nothing. Otherwise it moves the
        /// grid, starts editing, and passes the definition's Mark to buildEditingStatus to build
        /// the status text.
        /// </summary>
        public CatalogPlateEditStartResult TryStartFromResolvedTarget(
            Func<string, string> buildEditingStatus)
        {
            var target = _resolvePlateEditTarget?.Invoke();
            if (target == null)
                return CatalogPlateEditStartResult.TargetMissing;

            var definition = _findDefinition?.Invoke(target.DefinitionId);
            if (definition == null)
                return CatalogPlateEditStartResult.DefinitionMissing;

            // The grid moves only when every target segment maps to one row and that row isn't
            // already selected. An empty id list skips the move entirely.
            if (target.SegmentIds.Count > 0)
                CatalogSelectionSync.TryApplyToCatalog(_catalog, target.SegmentIds);

            Begin(target, definition, buildEditingStatus(definition.Mark));
            return CatalogPlateEditStartResult.Started;
        }

        /// <summary>
        /// Unlike SyncFromRevitSelection, this runs whatever the editing flag says.
        /// </summary>
        public void SyncFromCatalogSelection()
        {
            var target = _resolvePlateEditTarget?.Invoke();
            if (target == null)
                return;

            var definition = _findDefinition?.Invoke(target.DefinitionId);
            if (definition == null)
                return;

            // Skips the reload when the form already holds this target, so reloading doesn't
            // replace what the form currently shows.
            if (_plateEdit.IsSameEditTarget(target))
                return;

            _plateEdit.LoadFrom(target, definition);
        }

        public void SyncFromRevitSelection()
        {
            // Acts only while a plate edit is active.
            if (!_isEditingPlate())
                return;

            var target = _resolvePlateEditTarget?.Invoke();
            // Needs exactly one segment. An empty or multi-segment selection leaves both the grid
            // and the form unchanged.
            if (target == null || target.SegmentIds.Count != 1)
                return;

            var segmentId = target.SegmentIds[0];
            // Looks the row up by segment first, then by source plate id when one is present. If
            // neither finds a row, the grid stays put, but the form can still reload below.
            var row = _catalog.FindRowBySegment(segmentId)
                ?? (target.SourcePlateId is { } plateId
                    ? _catalog.FindRowByPlate(plateId)
                    : null);
            // Skipped when the row is already selected. The no-highlight setter keeps the grid
            // change from being sent back to the viewport.
            if (row is not null && !ReferenceEquals(_catalog.SelectedRow, row))
                _catalog.SetSelectedRowWithoutHighlight(row);

            var definition = _findDefinition?.Invoke(target.DefinitionId);
            if (definition == null)
                return;

            if (_plateEdit.IsSameEditTarget(target))
                return;

            _plateEdit.LoadFrom(target, definition);
        }
    }
}
