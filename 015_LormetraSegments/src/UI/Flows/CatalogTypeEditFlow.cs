/*
 * Coordinates starting, ending and re-synchronising a type edit in the catalog, driven by the
 * catalog row selection and by the model selection. All outside state is reached through the
 * injected delegates and the two view models. Begin ends any plate edit, prepares and loads the
 * type edit model, and raises the editing flag. It then takes the length-edit targets either from
 * the resolved length target or from the selected row. The two selection-sync methods act only
 * while a type edit is open: they restart Begin when the selected type differs, or else just
 * refresh the length context.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.UI.ViewModels;

namespace Lormetra.Segments.UI.Flows;

/// <summary>Steuert Beginn, Ende und Synchronisierung der Katalog-Typbearbeitung.</summary>
internal sealed class CatalogTypeEditFlow
{
    private readonly SegmentTypeEditViewModel _typeEdit;
    private readonly TypeCatalogViewModel _catalog;
    private readonly Func<bool> _isEditingType;
    private readonly Func<bool> _isEditingPlate;
    private readonly Action _endPlateEdit;
    private readonly Action<bool> _setEditingType;
    private readonly Action<string> _setStatus;
    private readonly Action _configureTypeEditOwner;
    /// <summary>
    /// The last four delegates are optional. Without _findDefinition every lookup yields null, so a
    /// catalog row of another type is ignored or only triggers the not-found warning.
    /// </summary>
    private readonly Action<SegmentDefinition>? _prepareTypeEdit;
    private readonly Func<Guid, SegmentDefinition?>? _findDefinition;
    private readonly Func<CatalogLengthEditTarget?>? _resolveLengthEditTarget;
    private readonly Func<CatalogTypeEditSelection?>? _resolveTypeFromSelection;

    public CatalogTypeEditFlow(
        SegmentTypeEditViewModel typeEdit,
        TypeCatalogViewModel catalog,
        Func<bool> isEditingType,
        Func<bool> isEditingPlate,
        Action endPlateEdit,
        Action<bool> setEditingType,
        Action<string?> setStatus,
        Action configureTypeEditOwner,
        Action<SegmentDefinition>? prepareTypeEdit = null,
        Func<Guid, SegmentDefinition?>? findDefinition = null,
        Func<CatalogLengthEditTarget?>? resolveLengthEditTarget = null,
        Func<CatalogTypeEditSelection?>? resolveTypeFromSelection = null)
    {
        // Required collaborators are checked at construction, so the methods can call them without
        // null checks.
        _typeEdit = typeEdit ?? throw new ArgumentNullException(nameof(typeEdit));
        _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
        _isEditingType = isEditingType ?? throw new ArgumentNullException(nameof(isEditingType));
        _isEditingPlate = isEditingPlate ?? throw new ArgumentNullException(nameof(isEditingPlate));
        _endPlateEdit = endPlateEdit ?? throw new ArgumentNullException(nameof(endPlateEdit));
        _setEditingType = setEditingType ?? throw new ArgumentNullException(nameof(setEditingType));
        _setStatus = setStatus ?? throw new ArgumentNullException(nameof(setStatus));
        _configureTypeEditOwner = configureTypeEditOwner ?? throw new ArgumentNullException(nameof(configureTypeEditOwner));
        _prepareTypeEdit = prepareTypeEdit;
        _findDefinition = findDefinition;
        _resolveLengthEditTarget = resolveLengthEditTarget;
        _resolveTypeFromSelection = resolveTypeFromSelection;
    }

    public void Begin(
        SegmentDefinition definition,
        double? lengthGroupFeet = null,
        IReadOnlyList<Guid>? targetSegmentIdsForLengthEdit = null)
    {
        // Any open plate edit is ended first, so it does not stay open alongside the type edit
        // started here.
        if (_isEditingPlate()) _endPlateEdit();
        _prepareTypeEdit?.Invoke(definition);
        _configureTypeEditOwner();
        // The model is loaded before the editing flag is raised, so the flag turns on with the new
        // definition already in place.
        _typeEdit.LoadFrom(definition, lengthGroupFeet, targetSegmentIdsForLengthEdit);
        _setEditingType(true);
        // With explicit targets and a type parent row selected, the baseline comes from the
        // resolved length target, and nothing further syncs if that yields no segments. In every
        // other case the selected row decides the length context.
        if (targetSegmentIdsForLengthEdit is { Count: > 0 } && CatalogTypeRowFilter.IsTypeParentRow(_catalog.SelectedRow))
        {
            CatalogLengthEditTarget? target = _resolveLengthEditTarget?.Invoke();
            if (target?.SegmentIds is { Count: > 0 })
            {
                _typeEdit.SyncUniqueLengthEditTargets(
                    target.BaselineLengthFeet,
                    target.BaselineRalCode,
                    target.BaselineConstructionColor,
                    target.SegmentIds,
                    refreshFields: true,
                    target.BaselineImagePath);
            }
        }
        else
        {
            SyncLengthContextFromSelectedRow(refreshLengthField: true);
        }
        // Clearing the status drops any earlier message once editing has started.
        _setStatus(null);
    }

    public void End()
    {
        // Only the flag and the status change here; the edit model keeps its loaded values.
        _setEditingType(false);
        _setStatus(null);
    }

    public void SyncLengthContextFromSelectedRow(bool refreshLengthField)
    {
        // There is nothing to sync unless unique-length editing is switched on in the edit model.
        if (!_typeEdit.IsUniqueLengthEnabled) return;

        TypeCatalogRowViewModel? row = _catalog.SelectedRow;
        // The row must belong to the definition being edited. A null row, or a row of another
        // type, leaves the model unchanged.
        if (row?.DefinitionId != _typeEdit.DefinitionId) return;
        if (!CatalogTypeRowFilter.IsEditableTypeRow(row)) return;

        // Resolved segment targets take priority. Only a type parent row falls back to the
        // definition's own length, colour and image, with no segment list.
        CatalogLengthEditTarget? target = _resolveLengthEditTarget?.Invoke();
        if (target?.SegmentIds is { Count: > 0 })
        {
            _typeEdit.SyncUniqueLengthEditTargets(
                target.BaselineLengthFeet,
                target.BaselineRalCode,
                target.BaselineConstructionColor,
                target.SegmentIds,
                refreshLengthField,
                target.BaselineImagePath);
        }
        else if (CatalogTypeRowFilter.IsTypeParentRow(row))
        {
            // IsEditableTypeRow has already ensured that DefinitionId is set, so the
            // null-forgiving access holds.
            SegmentDefinition? typeDefinition = _findDefinition?.Invoke(row.DefinitionId!.Value);
            if (typeDefinition is null) return;

            _typeEdit.SyncUniqueLengthEditTargets(
                typeDefinition.Dimensions.Length,
                typeDefinition.RalCode,
                typeDefinition.ConstructionColor,
                null,
                refreshLengthField,
                typeDefinition.ImagePath);
        }
    }

    public void SyncLengthContextAfterModeApplied()
        => SyncLengthContextFromSelectedRow(refreshLengthField: true);

    public void SyncFromCatalogSelection()
    {
        // Selection changes are ignored while no type edit is open.
        if (!_isEditingType()) return;

        TypeCatalogRowViewModel? row = _catalog.SelectedRow;
        if (row?.DefinitionId is not { } definitionId) return;
        if (!CatalogTypeRowFilter.IsEditableTypeRow(row)) return;

        // A row of a different type restarts the edit through Begin, using the row's length or
        // else the definition's length. For example, a row without LengthFeet for a definition 12
        // feet long starts the edit at 12. The row's segments are passed only when there are any.
        if (definitionId != _typeEdit.DefinitionId)
        {
            SegmentDefinition? definition = _findDefinition?.Invoke(definitionId);
            if (definition is null) return;

            double lengthFeet = row.LengthFeet ?? definition.Dimensions.Length;
            Begin(
                definition,
                lengthFeet,
                row.SelectableSegmentIds.Count > 0 ? row.SelectableSegmentIds : null);
            return;
        }

        // For the same type, only the length context is refreshed and the open edit is kept.
        SyncLengthContextFromSelectedRow(refreshLengthField: true);
    }

    public void SyncFromRevitSelection()
    {
        if (!_isEditingType()) return;

        CatalogTypeEditSelection? selection = _resolveTypeFromSelection?.Invoke();
        // A model selection of a different type first selects the matching catalog rows when it
        // has targets, then restarts the edit with that type.
        if (selection is not null && selection.Definition.Id != _typeEdit.DefinitionId)
        {
            if (selection.TargetSegmentIds is { Count: > 0 })
                CatalogSelectionSync.TryApplyToCatalog(_catalog, selection.TargetSegmentIds);
            Begin(selection.Definition, selection.LengthFeet, selection.TargetSegmentIds);
            return;
        }

        // Execution reaches here when the selection matched the edited type or nothing was
        // resolved. With a resolver present an empty result stops here, while a flow without a
        // resolver continues to the length-target checks.
        if (selection is null && _resolveTypeFromSelection is not null)
            return;

        if (!_typeEdit.IsUniqueLengthEnabled)
            return;

        CatalogLengthEditTarget? target = _resolveLengthEditTarget?.Invoke();
        if (target is null || target.SegmentIds.Count == 0)
            return;

        // Compares the current targets with the newly resolved ones; the result decides below
        // whether the fields are refreshed.
        bool targetsChanged = !CatalogSegmentIdSets.AreSame(
            _typeEdit.GetTargetSegmentIdsForLengthEdit(),
            target.SegmentIds);

        // For a single segment, the catalog selection moves to that segment's row, or else to its
        // source plate's row, and the row-based sync takes over.
        if (target.SegmentIds.Count == 1)
        {
            Guid segmentId = target.SegmentIds[0];
            TypeCatalogRowViewModel? row = _catalog.FindRowBySegment(segmentId);
            if (row is null && target.SourcePlateId is { } plateId)
                row = _catalog.FindRowByPlate(plateId);

            // The row is selected without highlight and the length context is synced from it;
            // returning skips the direct target sync below.
            if (row is not null && !ReferenceEquals(_catalog.SelectedRow, row))
            {
                _catalog.SetSelectedRowWithoutHighlight(row);
                SyncLengthContextFromSelectedRow(refreshLengthField: targetsChanged);
                return;
            }
        }

        // Unchanged targets leave the model as it is, so the baseline values are not written to
        // the fields again.
        if (!targetsChanged)
            return;

        _typeEdit.SyncUniqueLengthEditTargets(
            target.BaselineLengthFeet,
            target.BaselineRalCode,
            target.BaselineConstructionColor,
            target.SegmentIds,
            refreshFields: true,
            target.BaselineImagePath);
    }

    /// <summary>
    /// Returns true whenever an editable row with a definition id is selected, even if the lookup
    /// fails and only the warning is shown. False tells the caller to try the model selection
    /// instead.
    /// </summary>
    public bool TryBeginFromCatalogRow(Action showTypeNotFoundWarning)
    {
        if (_catalog.SelectedRow?.DefinitionId is not { } definitionId) return false;
        if (!CatalogTypeRowFilter.IsEditableTypeRow(_catalog.SelectedRow)) return false;

        SegmentDefinition? definition = _findDefinition?.Invoke(definitionId);
        if (definition is null)
        {
            showTypeNotFoundWarning();
            return true;
        }

        TypeCatalogRowViewModel row = _catalog.SelectedRow!;
        IReadOnlyList<Guid>? targetSegmentIds = row.SelectableSegmentIds.Count > 0
            ? row.SelectableSegmentIds
            : null;

        // A type parent row without its own segments borrows targets from the model selection, but
        // only when that selection has the same type and has targets.
        if (targetSegmentIds is null && CatalogTypeRowFilter.IsTypeParentRow(row))
        {
            CatalogTypeEditSelection? selection = _resolveTypeFromSelection?.Invoke();
            if (selection is not null
                && selection.Definition.Id == definition.Id
                && selection.TargetSegmentIds is { Count: > 0 } selectionTargets)
            {
                Begin(definition, selection.LengthFeet, selectionTargets);
                return true;
            }
        }

        // Otherwise the edit starts with the row's length, or with the definition's length when
        // the row has none.
        double lengthFeet = row.LengthFeet ?? definition.Dimensions.Length;
        Begin(definition, lengthFeet, targetSegmentIds);
        return true;
    }

    public void BeginFromSelectionOrShowInfo(
        Action showTypeNotFoundWarning,
        Action showSelectTypeInfo)
    {
        // The catalog row takes precedence; the model selection is tried only when no editable row
        // with a definition id is selected.
        if (TryBeginFromCatalogRow(showTypeNotFoundWarning)) return;

        CatalogTypeEditSelection? selection = _resolveTypeFromSelection?.Invoke();
        if (selection is not null)
        {
            if (selection.TargetSegmentIds is { Count: > 0 } targets)
                CatalogSelectionSync.TryApplyToCatalog(_catalog, targets);
            Begin(selection.Definition, selection.LengthFeet, selection.TargetSegmentIds);
        }
        else
        {
            // Neither source yielded a type, so the info action runs instead.
            showSelectTypeInfo();
        }
    }
}
