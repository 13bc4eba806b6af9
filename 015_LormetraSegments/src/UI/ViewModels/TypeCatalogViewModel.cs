using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.Flows;

namespace Lormetra.Segments.UI.ViewModels;

/// <summary>
/// Drives the type catalog tree. It has one section per model schedule group.
/// When the model holds types that no schedule group assigns, an «Excluded types»
/// section follows them. Each section ends with a divider.
/// </summary>
public sealed class TypeCatalogViewModel : ObservableObject, IDisposable
{
    private readonly ILocalizationService _localization;
    private readonly IUnitService _unitService;
    private TypeCatalogRowViewModel? _selectedRow;
    private bool _suppressHighlight;
    private bool _hasSegmentsInModel;
    private IReadOnlyList<SegmentDefinitionCatalogEntry>? _lastEntries;
    private PlateCatalogSelectionData? _lastSelectionData;
    private IReadOnlyList<TypeCatalogRowViewModel> _selectedRows =
        Array.Empty<TypeCatalogRowViewModel>();
    private string _filterText = string.Empty;

    public ObservableCollection<TypeCatalogRowViewModel> Entries { get; } = new();

    public TypeCatalogViewModel(ILocalizationService localization, IUnitService? unitService = null)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        // Without a unit service the catalog shows metric units.
        _unitService = unitService ?? new UnitService(LengthUnitSystem.Metric);
        _localization.LanguageChanged += OnLanguageChanged;
        // Column headers and the rebuilt tree also follow changes of the unit system.
        _unitService.UnitSystemChanged += OnLanguageChanged;
    }

    /// <summary>
    /// Text of the catalog filter. Changing the text repopulates the catalog
    /// and keeps the current selection where possible.
    /// </summary>
    public string FilterText
    {
        get => _filterText;
        set
        {
            // A null value is stored as empty text, so the filter never receives null. Setting the
            // same text again returns before any rebuild.
            string normalized = value ?? string.Empty;
            if (!SetProperty(ref _filterText, normalized)) return;
            // Before the first Load there is nothing to rebuild. The text is kept and applied by
            // the next Load.
            if (_lastEntries is null || _lastSelectionData is null) return;
            PopulateEntries(_lastEntries, _lastSelectionData, preserveSelection: true);
        }
    }

    public string ColumnMark => _localization.Current.ColumnMark;
    public string ColumnDescription => _localization.Current.ColumnDescription;
    public string ColumnLengthMode => _localization.Current.ColumnLengthMode;
    public string ColumnSizeMillimeters => _localization.Current.ColumnSize(_unitService.UnitSymbol);
    public string ColumnCheck => _localization.Current.ColumnCheck;
    public string ColumnConstruction => _localization.Current.ColumnConstruction;
    public string ColumnRal => _localization.Current.ColumnRal;
    public string ColumnInstances => _localization.Current.ColumnInstances;

    public TypeCatalogRowViewModel? SelectedRow
    {
        get => _selectedRow;
        set
        {
            if (!SetProperty(ref _selectedRow, value)) return;
            OnPropertyChanged("CanDeleteSelected");
            HighlightSelectedPlates(value);
        }
    }

    /// <summary>
    /// Rows currently selected in the multiselect list. A single selection
    /// simply means one element.
    /// </summary>
    public IReadOnlyList<TypeCatalogRowViewModel> SelectedRows
    {
        get => _selectedRows;
        set
        {
            if (!SetProperty(ref _selectedRows, value ?? Array.Empty<TypeCatalogRowViewModel>())) return;
            OnPropertyChanged("CanDeleteSelected");
        }
    }

    /// <summary>True when the selected row stands for one segment type, so that type can be deleted.</summary>
    public bool CanDeleteSelected => SelectedRow?.DefinitionId is not null;

    /// <summary>
    /// True while the loaded catalog entries count at least one segment instance
    /// in the open model.
    /// </summary>
    public bool HasSegmentsInModel
    {
        get => _hasSegmentsInModel;
        private set => SetProperty(ref _hasSegmentsInModel, value);
    }

    /// <summary>Highlight plates for the preview on selection. Wired by the dialog.</summary>
    public Action<IReadOnlyList<PlateId>>? HighlightPlates { get; set; }

    /// <summary>
    /// Rebuilds the tree from the current domain catalog. Every load replaces
    /// the previous state.
    /// When <paramref name="preserveSelection"/> is true, the selection goes
    /// back to the row of the previously selected plate. If that row is gone,
    /// it goes to the previously selected type, then to the first type row.
    /// Such a restored selection does not highlight the plate preview.
    /// </summary>
    public void Load(
        IReadOnlyList<SegmentDefinitionCatalogEntry> entries,
        PlateCatalogSelectionData selectionData,
        bool preserveSelection = false,
        CatalogSelectionTarget? selectTarget = null)
    {
        if (selectionData is null) throw new ArgumentNullException(nameof(selectionData));

        // These are cached so that filter, language and unit changes can rebuild the tree without
        // a new Load.
        _lastEntries = entries;
        _lastSelectionData = selectionData;
        PopulateEntries(entries, selectionData, preserveSelection, selectTarget);
    }

    /// <summary>
    /// One handler serves both the language and the unit system events, since both change header
    /// text and row labels.
    /// </summary>
    private void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(ColumnMark));
        OnPropertyChanged(nameof(ColumnDescription));
        OnPropertyChanged(nameof(ColumnLengthMode));
        OnPropertyChanged(nameof(ColumnSizeMillimeters));
        OnPropertyChanged(nameof(ColumnCheck));
        OnPropertyChanged(nameof(ColumnConstruction));
        OnPropertyChanged(nameof(ColumnRal));
        OnPropertyChanged(nameof(ColumnInstances));

        if (_lastEntries is null || _lastSelectionData is null) return;
        PopulateEntries(_lastEntries, _lastSelectionData, preserveSelection: true);
    }

    private void PopulateEntries(
        IReadOnlyList<SegmentDefinitionCatalogEntry> entries,
        PlateCatalogSelectionData selectionData,
        bool preserveSelection,
        CatalogSelectionTarget? selectTarget = null)
    {
        var localization = _localization.Current;
        Guid? previouslySelectedDefinitionId = SelectedRow?.DefinitionId;
        TypeCatalogRowKind? previouslySelectedKind = SelectedRow?.Kind;
        // Only the first selectable plate of the old row is kept as the anchor for finding its
        // replacement row after the rebuild.
        PlateId? previouslySelectedPlate = SelectedRow?.SelectablePlateIds.FirstOrDefault();
        var rows = new List<TypeCatalogRowViewModel>();
        // This is computed from all entries, so a filter that hides every row leaves
        // HasSegmentsInModel unchanged.
        HasSegmentsInModel = entries.Sum(entry => entry.InstanceCount) > 0;
        // Instance counts come from all entries, before the filter is applied.
        var instanceCountByDefinitionId = entries
            .ToDictionary(entry => entry.Definition.Id, entry => entry.InstanceCount);

        // The schedule group sections come first. The excluded types section follows them.
        foreach (var scheduleGroupSection in selectionData.ScheduleGroupSections)
        {
            rows.Add(TypeCatalogRowViewModel.CreateSectionHeader(
                localization.CatalogSectionSchedule(scheduleGroupSection.GroupName)));
            TypeCatalogTreeBuilder.AppendScheduleGroupEntries(
                rows, scheduleGroupSection.Entries, instanceCountByDefinitionId, localization, _unitService);
            rows.Add(TypeCatalogRowViewModel.CreateSectionDivider());
        }

        if (selectionData.ExcludedEntries.Count > 0)
        {
            rows.Add(TypeCatalogRowViewModel.CreateSectionHeader(
                localization.CatalogSectionExcluded));
            TypeCatalogTreeBuilder.AppendExcludedEntries(
                rows, selectionData.ExcludedEntries, instanceCountByDefinitionId, localization, _unitService);
            rows.Add(TypeCatalogRowViewModel.CreateSectionDivider());
        }

        IReadOnlyList<TypeCatalogRowViewModel> rowsToRender =
            TypeCatalogFilter.Apply(rows, FilterText);

        // Rows are rebuilt as new instances, so the old selected row is no longer in Entries. The
        // SelectedRow assignments below always reassign it. Without them the selection would point
        // at a row that is not shown.
        Entries.Clear();
        foreach (var row in rowsToRender) Entries.Add(row);

        // The highlight must reflect only an explicitly chosen plate. Fallback
        // selections during a rebuild must not write to the plate preview.
        var highlightPlates = HighlightPlates;
        // HighlightPlates is cleared so that the SelectedRow setter below reaches a null delegate
        // and writes nothing to the preview. The original delegate is kept in a local and put back
        // in the finally block, even if a lookup throws.
        if (preserveSelection || selectTarget is not null) HighlightPlates = null;
        try
        {
            // When both targets are passed, the previous selection wins over selectTarget.
            if (preserveSelection && previouslySelectedDefinitionId is { } definitionId
                && previouslySelectedKind is { } kind)
            {
                // Fallback order: the row holding the previous plate, then the same definition
                // with the same row kind, then any row of that definition, then the first type
                // row. Each step returns null when the filter has hidden all its candidates.
                SelectedRow =
                    (previouslySelectedPlate is PlateId previousPlate
                        ? FindRowByPlate(previousPlate)
                        : null)
                    ?? Entries.FirstOrDefault(row => row.DefinitionId == definitionId && row.Kind == kind)
                    ?? Entries.FirstOrDefault(row => row.DefinitionId == definitionId)
                    ?? Entries.FirstOrDefault(row => row.Kind == TypeCatalogRowKind.Type);
            }
            else if (selectTarget is not null)
            {
                SelectedRow =
                    (selectTarget.PlateId is PlateId selectTargetPlate
                        ? FindRowByPlate(selectTargetPlate)
                        : null)
                    ?? FindSelectableRow(selectTarget.DefinitionId)
                    ?? Entries.FirstOrDefault(row => row.Kind is TypeCatalogRowKind.Type);
            }
            else
            {
                // Without preserveSelection or a target the delegate stays in place. Selecting the
                // first type row here does update the preview. If no type row survives the filter,
                // the selection becomes null.
                SelectedRow = Entries.FirstOrDefault(row => row.Kind == TypeCatalogRowKind.Type);
            }
        }
        finally
        {
            if (preserveSelection || selectTarget is not null) HighlightPlates = highlightPlates;
        }

        // The explicit plate is highlighted only after the delegate is restored and the selection
        // has settled. The preview gets exactly that one plate, not every plate of the row that
        // ended up selected.
        if (selectTarget?.PlateId is PlateId explicitPlate)
            HighlightPlates?.Invoke(new[] { explicitPlate });
    }

    /// <summary>
    /// Plates are matched by Value, not by PlateId equality. A variant row wins over other rows
    /// carrying the same plate, and a type parent is used only as a last resort. A parent can carry
    /// the plates of all its variants.
    /// </summary>
    public TypeCatalogRowViewModel? FindRowByPlate(PlateId plateId) =>
        Entries.FirstOrDefault(row => row.Kind is TypeCatalogRowKind.TypeVariant
            && row.SelectablePlateIds.Any(candidate => candidate.Value == plateId.Value))
        ?? Entries.FirstOrDefault(row => row.Kind is not TypeCatalogRowKind.TypeParent
            && row.SelectablePlateIds.Any(candidate => candidate.Value == plateId.Value))
        ?? Entries.FirstOrDefault(row => row.SelectablePlateIds.Any(
            candidate => candidate.Value == plateId.Value));

    /// <summary>
    /// Finds the row that carries the given segment. A variant row is tried
    /// first, then any row that is not a type parent, then any row.
    /// </summary>
    public TypeCatalogRowViewModel? FindRowBySegment(Guid segmentId) =>
        Entries.FirstOrDefault(row => row.Kind is TypeCatalogRowKind.TypeVariant
            && row.SelectableSegmentIds.Any(candidate => candidate == segmentId))
        ?? Entries.FirstOrDefault(row => row.Kind is not TypeCatalogRowKind.TypeParent
            && row.SelectableSegmentIds.Any(candidate => candidate == segmentId))
        ?? Entries.FirstOrDefault(row => row.SelectableSegmentIds.Any(
            candidate => candidate == segmentId));

    /// <summary>
    /// Sets the selected row without triggering the highlight preview.
    /// </summary>
    public void SetSelectedRowWithoutHighlight(TypeCatalogRowViewModel? row)
    {
        // The flag is reset in finally, so a throwing property-change handler cannot leave
        // highlighting switched off.
        _suppressHighlight = true;
        try { SelectedRow = row; }
        finally { _suppressHighlight = false; }
    }

    /// <summary>
    /// The type parent is preferred, so a target definition with variants selects its parent row
    /// rather than the first variant.
    /// </summary>
    private TypeCatalogRowViewModel? FindSelectableRow(Guid definitionId) =>
        Entries.FirstOrDefault(row => row.DefinitionId == definitionId
            && row.Kind is TypeCatalogRowKind.TypeParent)
        ?? Entries.FirstOrDefault(row => row.DefinitionId == definitionId
            && row.Kind is TypeCatalogRowKind.ScheduleGroupType or TypeCatalogRowKind.ExcludedType
                or TypeCatalogRowKind.Type or TypeCatalogRowKind.TypeVariant);

    private void HighlightSelectedPlates(TypeCatalogRowViewModel? row)
    {
        if (_suppressHighlight) return;
        // Only these kinds update the preview. Section headers, dividers, schedule group type rows
        // and rows without plates leave the previous highlight as it is.
        if (row is null
            || row.Kind is not (TypeCatalogRowKind.TypeParent
                or TypeCatalogRowKind.ExcludedType or TypeCatalogRowKind.Type
                or TypeCatalogRowKind.TypeVariant)
            || row.SelectablePlateIds.Count == 0) return;
        HighlightPlates?.Invoke(row.SelectablePlateIds);
    }

    public void Dispose()
    {
        // Both subscriptions are removed. Otherwise the services would keep this view model alive
        // and keep rebuilding its tree.
        _localization.LanguageChanged -= OnLanguageChanged;
        _unitService.UnitSystemChanged -= OnLanguageChanged;
    }
}
