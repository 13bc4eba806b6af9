/*
 * A view model for a catalog section that switches between placing segments, editing a type's
 * parameters and editing plate overlap. It builds three flow objects over the injected placement,
 * type-edit, plate-edit and catalog view models, and hands them lambdas that read and write its
 * own edit flags and call back into host-supplied delegates. Change events from the catalog and
 * the child view models are relayed into command can-execute refreshes and derived visibility
 * properties. Placing, saving and deleting are passed on to settable callbacks, and most commands
 * are also gated by a predicate the host attaches later. Localized labels are re-read on each get,
 * so a language change only has to re-raise their names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.Dialogs;
using Lormetra.Segments.UI.Flows;

namespace Lormetra.Segments.UI.ViewModels.Hub;

/// <summary>
/// Implements IDisposable to detach from the localization service and dispose the plate-edit and
/// catalog view models it was given.
/// </summary>
public sealed class CatalogSectionViewModel : ObservableObject, IDisposable
{
    private readonly ILocalizationService _localization;
    /// <summary>
    /// The three flows hold the per-mode logic; this class only wires them to its flags, its
    /// callbacks and the catalog.
    /// </summary>
    private readonly CatalogPlacementFlow _placementFlow;
    private readonly CatalogTypeEditFlow _typeEditFlow;
    private readonly CatalogPlateEditFlow _plateEditFlow;
    /// <summary>
    /// Defaults to always allowing actions until AttachRevitActionGate replaces it. Every gated
    /// CanExecute check and IsLengthModeToggleEnabled calls it afresh.
    /// </summary>
    private Func<bool> _canRunRevitActions = () => true;
    /// <summary>
    /// Backing flags for IsEditingType and IsEditingPlate. They are written only through the
    /// private setters, which the flows reach through the lambdas passed in the constructor.
    /// </summary>
    private bool _isEditingType;
    private bool _isEditingPlate;
    /// <summary>
    /// Kept so that dialogs shown from this class and from the type-edit flow can be parented to
    /// the same window.
    /// </summary>
    private Window? _ownerWindow;

    public CatalogSectionViewModel(
        ILocalizationService localization,
        SegmentPropertiesViewModel placement,
        SegmentTypeEditViewModel typeEdit,
        SegmentPlateEditViewModel plateEdit,
        TypeCatalogViewModel catalog)
    {
        // Each dependency is checked for null up front, because the event subscriptions and flows
        // below dereference them right away.
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));

        Placement = placement ?? throw new ArgumentNullException(nameof(placement));
        TypeEdit = typeEdit ?? throw new ArgumentNullException(nameof(typeEdit));
        PlateEdit = plateEdit ?? throw new ArgumentNullException(nameof(plateEdit));
        Catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
        // The image path is read through a lambda rather than passed as a value, so a resolver
        // assigned to ResolvePlacementImagePath after construction is still the one the flow
        // calls.
        _placementFlow = new CatalogPlacementFlow(
            Placement,
            Catalog,
            () => ResolvePlacementImagePath?.Invoke());
        // The lambda that ends the plate edit reads _plateEditFlow when it is invoked, not now. So
        // building the type flow before the plate flow works, provided the flow does not call that
        // lambda inside this constructor. The other delegates also read the settable callback
        // properties at call time, and do nothing when those are null.
        _typeEditFlow = new CatalogTypeEditFlow(
            TypeEdit,
            Catalog,
            () => IsEditingType,
            () => IsEditingPlate,
            () => _plateEditFlow.End(),
            value => IsEditingType = value,
            status => SetStatus?.Invoke(status),
            () => TypeEdit.OwnerWindow = OwnerWindow,
            definition => PrepareTypeEdit?.Invoke(definition),
            id => FindDefinition?.Invoke(id),
            () => ResolveLengthEditTarget?.Invoke(),
            () => ResolveTypeFromSelection?.Invoke());
        // Mirrors the type flow: it reads both edit flags, can end the type edit, and writes
        // IsEditingPlate through the private setter. The setter raises the dependent
        // notifications.
        _plateEditFlow = new CatalogPlateEditFlow(
            PlateEdit,
            Catalog,
            () => IsEditingPlate,
            () => IsEditingType,
            () => _typeEditFlow.End(),
            value => IsEditingPlate = value,
            status => SetStatus?.Invoke(status),
            () => ResolvePlateEditTarget?.Invoke(),
            id => FindDefinition?.Invoke(id));

        // Cancel commands are enabled purely by their edit flag, and the help command has no
        // condition. The other commands pass through a Can method that consults the Revit action
        // gate.
        PlaceCommand = new RelayCommand(ExecutePlace, CanPlace);
        SaveTypeEditCommand = new RelayCommand(ExecuteSaveTypeEdit, CanSaveTypeEdit);
        CancelTypeEditCommand = new RelayCommand(ExecuteCancelTypeEdit, () => IsEditingType);
        EditSelectedCatalogTypeCommand = new RelayCommand(ExecuteEditSelectedCatalogType, CanEditSelectedCatalogType);
        EditPlateOverlapCommand = new RelayCommand(ExecuteEditPlateOverlap, CanEditPlateOverlap);
        SavePlateEditCommand = new RelayCommand(ExecuteSavePlateEdit, CanSavePlateEdit);
        CancelPlateEditCommand = new RelayCommand(ExecuteCancelPlateEdit, () => IsEditingPlate);
        DeleteSelectedCatalogTypeCommand = new RelayCommand(ExecuteDeleteSelectedCatalogType, CanDeleteSelectedCatalogType);
        EnableUniqueLengthCommand = new RelayCommand(
            ExecuteEnableUniqueLength,
            CanToggleUniqueLength);
        DisableUniqueLengthCommand = new RelayCommand(
            ExecuteDisableUniqueLength,
            CanToggleUniqueLength);
        SelectPlacementModeCommand = new RelayCommand(
            ExecuteSelectPlacementMode,
            CanSelectPlacementMode);
        SelectTypeEditModeCommand = new RelayCommand(
            ExecuteSelectTypeEditMode,
            CanEditSelectedCatalogType);
        SelectPlateEditModeCommand = new RelayCommand(
            ExecuteSelectPlateEditMode,
            CanEditPlateOverlap);
        ContextPlaceAnotherCommand = new RelayCommand(ExecuteContextPlaceAnother, CanContextPlaceAnother);
        // The context-menu edit entries reuse the mode-switch actions but add
        // CanContextCatalogAction, so they only enable for a single editable row.
        ContextEditParametersCommand = new RelayCommand(ExecuteSelectTypeEditMode, CanContextCatalogAction);
        ContextEditOverlapCommand = new RelayCommand(ExecuteSelectPlateEditMode, CanContextCatalogAction);
        ContextDeleteCommand = new RelayCommand(ExecuteDeleteSelectedCatalogType, CanContextDelete);
        OpenCreateHelpCommand = new RelayCommand(ExecuteOpenCreateHelp);

        // Selection and deletability changes can flip the enabled state of every
        // selection-dependent command, so all of them are re-queried here.
        Catalog.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName is nameof(TypeCatalogViewModel.CanDeleteSelected)
                or nameof(TypeCatalogViewModel.SelectedRow))
            {
                EditSelectedCatalogTypeCommand.NotifyCanExecuteChanged();
                EditPlateOverlapCommand.NotifyCanExecuteChanged();
                DeleteSelectedCatalogTypeCommand.NotifyCanExecuteChanged();
                ContextPlaceAnotherCommand.NotifyCanExecuteChanged();
                ContextEditParametersCommand.NotifyCanExecuteChanged();
                ContextEditOverlapCommand.NotifyCanExecuteChanged();
                ContextDeleteCommand.NotifyCanExecuteChanged();
            }

            // HasSegmentsInModel drives the empty-catalog guidance versus the grid and hints.
            if (args.PropertyName == nameof(TypeCatalogViewModel.HasSegmentsInModel))
            {
                NotifyCatalogPresenceVisibilityChanged();
            }

            // A new catalog selection refreshes the goal text and placement defaults. Each edit
            // flow is re-synced only while that edit is active, so an idle edit view model is left
            // untouched.
            if (args.PropertyName == nameof(TypeCatalogViewModel.SelectedRow))
            {
                OnPropertyChanged(nameof(CatalogActionGoalText));

                _placementFlow.SyncFromCatalogSelection();

                if (IsEditingType)
                {
                    _typeEditFlow.SyncFromCatalogSelection();
                    NotifyTypeEditScopeHintChanged();
                }

                if (IsEditingPlate)
                    _plateEditFlow.SyncFromCatalogSelection();
            }
        };

        // Adding or removing entries can change the instance count that TypeEditScopeHint derives
        // from Catalog.Entries.
        Catalog.Entries.CollectionChanged += (_, _) =>
        {
            if (IsEditingType)
                NotifyTypeEditScopeHintChanged();
        };

        // CanPlace reads Placement.IsValid, so any placement property change may change whether
        // placing is allowed. SelectedOption also affects the options list and the locked-fields
        // hint.
        Placement.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(SegmentPropertiesViewModel.SelectedOption))
            {
                OnPropertyChanged(nameof(PlacementTypeOptions));
                OnPropertyChanged(nameof(ShowLockedFieldsHint));
            }

            PlaceCommand.NotifyCanExecuteChanged();
            ContextPlaceAnotherCommand.NotifyCanExecuteChanged();
        };

        TypeEdit.PropertyChanged += (_, args) =>
        {
            // The mark shows in the mode path and edit header only while the type edit is active.
            // Changes made outside an edit are ignored.
            if (args.PropertyName == nameof(SegmentTypeEditViewModel.Mark) && IsEditingType)
            {
                OnPropertyChanged(nameof(CatalogModePath));
                OnPropertyChanged(nameof(CatalogEditMark));
            }

            if (args.PropertyName == nameof(SegmentTypeEditViewModel.IsUniqueLengthEnabled)
                && IsEditingType)
            {
                // The host callback to apply the length mode runs only when the type-edit view
                // model reports the change should be persisted. The hint and toggle states refresh
                // either way.
                if (TypeEdit.ShouldPersistLengthModeChange)
                    OnApplyLengthModeInEdit?.Invoke();

                NotifyTypeEditScopeHintChanged();
                OnPropertyChanged(nameof(IsSharedLengthModeSelected));
                OnPropertyChanged(nameof(IsUniqueLengthModeSelected));
                EnableUniqueLengthCommand.NotifyCanExecuteChanged();
                DisableUniqueLengthCommand.NotifyCanExecuteChanged();
            }
        };

        // Same refresh as for the type edit, but only the mark is tracked for the plate edit.
        PlateEdit.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(SegmentPlateEditViewModel.Mark) && IsEditingPlate)
            {
                OnPropertyChanged(nameof(CatalogModePath));
                OnPropertyChanged(nameof(CatalogEditMark));
            }
        };

        // Stored as a method group rather than a lambda so that Dispose can unsubscribe the same
        // delegate.
        _localization.LanguageChanged += OnLanguageChanged;
    }

    public SegmentPropertiesViewModel Placement { get; }

    public SegmentTypeEditViewModel TypeEdit { get; }

    public SegmentPlateEditViewModel PlateEdit { get; }

    public TypeCatalogViewModel Catalog { get; }

    public ObservableCollection<SegmentTypeOption> PlacementTypeOptions => Placement.Options;

    /// <summary>
    /// The setter is private; the type flow sets it through the lambda given in the constructor.
    /// </summary>
    public bool IsEditingType
    {
        get => _isEditingType;
        private set
        {
            // SetProperty returns false when the value is unchanged, so the long notification
            // cascade runs only on real transitions.
            if (!SetProperty(ref _isEditingType, value))
                return;

            SaveTypeEditCommand.NotifyCanExecuteChanged();
            CancelTypeEditCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(IsLengthModeToggleEnabled));
            OnPropertyChanged(nameof(IsSharedLengthModeSelected));
            OnPropertyChanged(nameof(IsUniqueLengthModeSelected));
            OnPropertyChanged(nameof(IsPlacementModeSelected));
            OnPropertyChanged(nameof(IsTypeEditModeSelected));
            OnPropertyChanged(nameof(IsPlateEditModeSelected));
            OnPropertyChanged(nameof(CatalogEditMark));
            EnableUniqueLengthCommand.NotifyCanExecuteChanged();
            DisableUniqueLengthCommand.NotifyCanExecuteChanged();
            SelectPlacementModeCommand.NotifyCanExecuteChanged();
            NotifyEditModeVisibilityChanged();
            NotifyTypeEditScopeHintChanged();
        }
    }

    /// <summary>
    /// The plate counterpart of IsEditingType, with a shorter cascade: length-mode properties do
    /// not depend on it.
    /// </summary>
    public bool IsEditingPlate
    {
        get => _isEditingPlate;
        private set
        {
            if (!SetProperty(ref _isEditingPlate, value))
                return;

            SavePlateEditCommand.NotifyCanExecuteChanged();
            CancelPlateEditCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(IsPlacementModeSelected));
            OnPropertyChanged(nameof(IsTypeEditModeSelected));
            OnPropertyChanged(nameof(IsPlateEditModeSelected));
            OnPropertyChanged(nameof(CatalogEditMark));
            SelectPlacementModeCommand.NotifyCanExecuteChanged();
            NotifyEditModeVisibilityChanged();
        }
    }

    /// <summary>
    /// The placement panel and catalog actions show only when neither edit flag is set.
    /// </summary>
    public bool ShowPlacementPanel => !IsEditingType && !IsEditingPlate;

    public bool ShowTypeEditPanel => IsEditingType;

    public bool ShowPlateEditPanel => IsEditingPlate;

    public bool ShowCatalogActions => !IsEditingType && !IsEditingPlate;

    public bool ShowTypeEditActions => IsEditingType;

    public bool ShowPlateEditActions => IsEditingPlate;

    public bool ShowCatalogEditMark => IsEditingType || IsEditingPlate;

    /// <summary>
    /// The placement hint and the empty-catalog guidance are complementary inside the placement
    /// panel. For example, with no segments in the model and no edit active, only the guidance
    /// shows.
    /// </summary>
    public bool ShowPlacementHint => ShowPlacementPanel && Catalog.HasSegmentsInModel;

    public bool ShowEmptyCatalogGuidance => ShowPlacementPanel && !Catalog.HasSegmentsInModel;

    /// <summary>
    /// Shown in placement mode when the selected placement option is an existing type rather than a
    /// new one.
    /// </summary>
    public bool ShowLockedFieldsHint => ShowPlacementPanel && !Placement.IsNewType;

    public bool ShowCatalogGrid => Catalog.HasSegmentsInModel;

    public bool ShowCatalogManagementActions => ShowCatalogActions && Catalog.HasSegmentsInModel;

    /// <summary>
    /// Requires both the Revit gate and an active type edit. It is re-raised whenever either of
    /// them may have changed.
    /// </summary>
    public bool IsLengthModeToggleEnabled => _canRunRevitActions()
        && IsEditingType;

    /// <summary>
    /// A missing row and a row without a DefinitionId both yield the empty-goal text. Otherwise the
    /// mark and instance count go into the localized sentence.
    /// </summary>
    public string CatalogActionGoalText
    {
        get
        {
            var row = Catalog.SelectedRow;
            return row?.DefinitionId == null
                ? _localization.Current.CatalogActionGoalEmpty
                : _localization.Current.CatalogActionGoal(row.Mark, row.InstanceCount);
        }
    }

    /// <summary>
    /// Both length-mode flags are false outside a type edit, so neither toggle appears selected
    /// then.
    /// </summary>
    public bool IsSharedLengthModeSelected => IsEditingType && !TypeEdit.IsUniqueLengthEnabled;

    public bool IsUniqueLengthModeSelected => IsEditingType && TypeEdit.IsUniqueLengthEnabled;

    public bool IsPlacementModeSelected => ShowPlacementPanel;

    public bool IsTypeEditModeSelected => ShowTypeEditPanel;

    public bool IsPlateEditModeSelected => ShowPlateEditPanel;

    /// <summary>
    /// If both edit flags were set, the type-edit mark would win because it is tested first.
    /// </summary>
    public string? CatalogEditMark => IsEditingType ? TypeEdit.Mark : IsEditingPlate ? PlateEdit.Mark : null;

    public RelayCommand PlaceCommand { get; }

    public RelayCommand SaveTypeEditCommand { get; }

    public RelayCommand CancelTypeEditCommand { get; }

    public RelayCommand EditSelectedCatalogTypeCommand { get; }

    public RelayCommand EditPlateOverlapCommand { get; }

    public RelayCommand SavePlateEditCommand { get; }

    public RelayCommand CancelPlateEditCommand { get; }

    public RelayCommand DeleteSelectedCatalogTypeCommand { get; }

    public RelayCommand EnableUniqueLengthCommand { get; }

    public RelayCommand DisableUniqueLengthCommand { get; }

    public RelayCommand SelectPlacementModeCommand { get; }

    public RelayCommand SelectTypeEditModeCommand { get; }

    public RelayCommand SelectPlateEditModeCommand { get; }

    public RelayCommand ContextPlaceAnotherCommand { get; }

    public RelayCommand ContextEditParametersCommand { get; }

    public RelayCommand ContextEditOverlapCommand { get; }

    public RelayCommand ContextDeleteCommand { get; }

    public RelayCommand OpenCreateHelpCommand { get; }

    /// <summary>
    /// The window is pushed into the placement and type-edit view models when set. The type flow
    /// also gets a lambda that reapplies it to TypeEdit on demand.
    /// </summary>
    public Window? OwnerWindow
    {
        get => _ownerWindow;
        set
        {
            _ownerWindow = value;
            Placement.OwnerWindow = value;
            TypeEdit.OwnerWindow = value;
        }
    }

    /// <summary>
    /// Host callbacks and resolvers: each is invoked with ?. so an unassigned one simply does
    /// nothing, or yields null for the Func resolvers.
    /// </summary>
    public Action? OnPlaceSegment { get; set; }

    public Action? OnSaveTypeEdit { get; set; }

    public Action? OnSavePlateEdit { get; set; }

    public Action? OnApplyLengthModeInEdit { get; set; }

    public Action<Guid, string>? OnDeleteType { get; set; }

    public Action? OnNavigateToLengthColorHelp { get; set; }

    public Action? OnNavigateToCreateHelp { get; set; }

    public Action<SegmentDefinition>? PrepareTypeEdit { get; set; }

    public Func<Guid, SegmentDefinition?>? FindDefinition { get; set; }

    public Action<string>? SetStatus { get; set; }

    public Func<CatalogLengthEditTarget?>? ResolveLengthEditTarget { get; set; }

    public Func<CatalogPlateEditTarget?>? ResolvePlateEditTarget { get; set; }

    public Func<CatalogTypeEditSelection?>? ResolveTypeFromSelection { get; set; }

    /// <summary>
    /// When this resolver is missing or returns null, SyncCatalogFromRevitBeforeAction skips the
    /// catalog sync and the action uses the current catalog selection.
    /// </summary>
    public Func<IReadOnlyList<Guid>?>? ResolveSelectedSegmentIds { get; set; }

    public Func<string?>? ResolvePlacementImagePath { get; set; }

    /// <summary>
    /// Entry point for the host to start a type edit directly. The optional length group and target
    /// segment ids are passed unchanged to the flow.
    /// </summary>
    public void BeginTypeEdit(
        SegmentDefinition definition,
        double? lengthGroupFeet = null,
        IReadOnlyList<Guid>? targetSegmentIdsForLengthEdit = null)
        => _typeEditFlow.Begin(definition, lengthGroupFeet, targetSegmentIdsForLengthEdit);

    public void EndTypeEdit() => _typeEditFlow.End();

    /// <summary>
    /// The status text is built here from the current language and the definition's mark, before
    /// the flow starts.
    /// </summary>
    public void BeginPlateEdit(CatalogPlateEditTarget target, SegmentDefinition definition)
        => _plateEditFlow.Begin(target, definition, _localization.Current.StatusEditingPlate(definition.Mark));

    public void EndPlateEdit() => _plateEditFlow.End();

    public void SyncPlateEditFromRevitSelection() => _plateEditFlow.SyncFromRevitSelection();

    /// <summary>
    /// After syncing, the scope hint is re-raised, because the flow may have changed the
    /// length-edit targets it depends on.
    /// </summary>
    public void SyncTypeEditFromRevitSelection()
    {
        _typeEditFlow.SyncFromRevitSelection();
        NotifyTypeEditScopeHintChanged();
    }

    /// <summary>
    /// Returns the result of CatalogSelectionSync.TryApplyToCatalog. The internal pre-action sync
    /// ignores it.
    /// </summary>
    public bool SyncCatalogSelectionFromRevit(IReadOnlyList<Guid> selectedSegmentIds)
        => CatalogSelectionSync.TryApplyToCatalog(Catalog, selectedSegmentIds);

    public void SyncTypeEditLengthContextAfterModeApplied()
    {
        _typeEditFlow.SyncLengthContextAfterModeApplied();
        NotifyTypeEditScopeHintChanged();
    }

    /// <summary>
    /// A null gate throws instead of being stored, since every gated check calls the delegate
    /// without a null test.
    /// </summary>
    public void AttachRevitActionGate(Func<bool> canRunRevitActions)
        => _canRunRevitActions = canRunRevitActions ?? throw new ArgumentNullException(nameof(canRunRevitActions));

    /// <summary>
    /// Changing the gate's underlying state raises nothing by itself, so the host must call this to
    /// make buttons re-query CanExecute.
    /// </summary>
    public void NotifyRevitActionAvailabilityChanged()
    {
        PlaceCommand.NotifyCanExecuteChanged();
        SaveTypeEditCommand.NotifyCanExecuteChanged();
        SavePlateEditCommand.NotifyCanExecuteChanged();
        EditSelectedCatalogTypeCommand.NotifyCanExecuteChanged();
        EditPlateOverlapCommand.NotifyCanExecuteChanged();
        DeleteSelectedCatalogTypeCommand.NotifyCanExecuteChanged();
        SelectPlacementModeCommand.NotifyCanExecuteChanged();
        SelectTypeEditModeCommand.NotifyCanExecuteChanged();
        SelectPlateEditModeCommand.NotifyCanExecuteChanged();
        ContextPlaceAnotherCommand.NotifyCanExecuteChanged();
        ContextEditParametersCommand.NotifyCanExecuteChanged();
        ContextEditOverlapCommand.NotifyCanExecuteChanged();
        ContextDeleteCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(IsLengthModeToggleEnabled));
        EnableUniqueLengthCommand.NotifyCanExecuteChanged();
        DisableUniqueLengthCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Called whenever an edit flag flips. It raises every property derived from those flags and
    /// then the catalog-presence properties that also read ShowPlacementPanel or
    /// ShowCatalogActions.
    /// </summary>
    private void NotifyEditModeVisibilityChanged()
    {
        OnPropertyChanged(nameof(ShowPlacementPanel));
        OnPropertyChanged(nameof(ShowTypeEditPanel));
        OnPropertyChanged(nameof(ShowPlateEditPanel));
        OnPropertyChanged(nameof(ShowCatalogActions));
        OnPropertyChanged(nameof(ShowTypeEditActions));
        OnPropertyChanged(nameof(ShowPlateEditActions));
        OnPropertyChanged(nameof(ShowCatalogEditMark));
        OnPropertyChanged(nameof(CatalogModePath));
        OnPropertyChanged(nameof(CatalogEditMark));
        OnPropertyChanged(nameof(IsPlacementModeSelected));
        OnPropertyChanged(nameof(IsTypeEditModeSelected));
        OnPropertyChanged(nameof(IsPlateEditModeSelected));
        OnPropertyChanged(nameof(IsLengthModeToggleEnabled));
        OnPropertyChanged(nameof(IsSharedLengthModeSelected));
        OnPropertyChanged(nameof(IsUniqueLengthModeSelected));
        NotifyCatalogPresenceVisibilityChanged();
    }

    /// <summary>
    /// These five depend on Catalog.HasSegmentsInModel, and some also on the mode flags, so both
    /// kinds of change route here.
    /// </summary>
    private void NotifyCatalogPresenceVisibilityChanged()
    {
        OnPropertyChanged(nameof(ShowPlacementHint));
        OnPropertyChanged(nameof(ShowEmptyCatalogGuidance));
        OnPropertyChanged(nameof(ShowLockedFieldsHint));
        OnPropertyChanged(nameof(ShowCatalogGrid));
        OnPropertyChanged(nameof(ShowCatalogManagementActions));
    }

    /// <summary>
    /// Placement needs the gate plus a valid placement form. The edit flows add their own checks
    /// when executed.
    /// </summary>
    private bool CanPlace() => _canRunRevitActions()
        && Placement.IsValid;

    private bool CanSaveTypeEdit() => _canRunRevitActions()
        && IsEditingType;

    private bool CanDeleteSelectedCatalogType() => _canRunRevitActions()
        && Catalog.CanDeleteSelected;

    private bool CanSavePlateEdit() => _canRunRevitActions()
        && IsEditingPlate;

    /// <summary>
    /// Editing plate overlap and type parameters is gated only by Revit availability. A missing
    /// target is reported when the command runs, not by disabling it.
    /// </summary>
    private bool CanEditPlateOverlap() => _canRunRevitActions();

    private bool CanEditSelectedCatalogType() => _canRunRevitActions();

    private bool CanToggleUniqueLength() => _canRunRevitActions()
        && IsEditingType;

    private bool CanSelectPlacementMode() => _canRunRevitActions();

    /// <summary>
    /// Context-menu actions need the gate, an editable selected row and at most one selected row,
    /// so multi-selection disables them.
    /// </summary>
    private bool CanContextCatalogAction()
        => _canRunRevitActions()
        && CatalogTypeRowFilter.IsEditableTypeRow(Catalog.SelectedRow)
        && Catalog.SelectedRows.Count <= 1;

    /// <summary>
    /// Placing another needs both a valid placement form and a single editable row.
    /// </summary>
    private bool CanContextPlaceAnother()
        => CanPlace() && CanContextCatalogAction();

    /// <summary>
    /// Context delete uses the toolbar rule, so unlike the other context actions it stays enabled
    /// for multi-selection.
    /// </summary>
    private bool CanContextDelete() => CanDeleteSelectedCatalogType();

    /// <summary>
    /// Returns early if unique length is already on. Otherwise a confirmation with a help button is
    /// shown. A help request navigates away and leaves the mode unchanged whatever button was
    /// pressed. Only OK turns the mode on.
    /// </summary>
    private void ExecuteEnableUniqueLength()
    {
        if (TypeEdit.IsUniqueLengthEnabled)
            return;

        var strings = _localization.Current;
        var result = PluginMessageBox.ShowWithOptionalHelp(
            OwnerWindow,
            strings.ConfirmEnableUniqueLengthOrColor,
            strings.DialogTypeEdit,
            MessageBoxButton.OKCancel,
            MessageBoxImage.Question,
            strings,
            strings.ButtonHelpMoreInfo,
            out var helpRequested);

        if (helpRequested)
        {
            OnNavigateToLengthColorHelp?.Invoke();
            return;
        }

        if (result != MessageBoxResult.OK)
            return;

        TypeEdit.IsUniqueLengthEnabled = true;
    }

    /// <summary>
    /// Turning unique length off needs no confirmation. The IsUniqueLengthEnabled change then
    /// triggers the persistence check in the TypeEdit handler.
    /// </summary>
    private void ExecuteDisableUniqueLength()
    {
        if (!TypeEdit.IsUniqueLengthEnabled)
            return;

        TypeEdit.IsUniqueLengthEnabled = false;
    }

    /// <summary>
    /// Returning to placement cancels whichever edit is active. The type edit is tested first, and
    /// with neither active nothing happens.
    /// </summary>
    private void ExecuteSelectPlacementMode()
    {
        if (IsEditingType)
            ExecuteCancelTypeEdit();
        else if (IsEditingPlate)
            ExecuteCancelPlateEdit();
    }

    private void ExecuteOpenCreateHelp() => OnNavigateToCreateHelp?.Invoke();

    /// <summary>
    /// Already in type edit is a no-op. A running plate edit is cancelled first, then the type edit
    /// starts from the current selection.
    /// </summary>
    private void ExecuteSelectTypeEditMode()
    {
        if (IsEditingType)
            return;

        if (IsEditingPlate)
            ExecuteCancelPlateEdit();

        ExecuteEditSelectedCatalogType();
    }

    /// <summary>
    /// The mirror of ExecuteSelectTypeEditMode for the plate edit.
    /// </summary>
    private void ExecuteSelectPlateEditMode()
    {
        if (IsEditingPlate)
            return;

        if (IsEditingType)
            ExecuteCancelTypeEdit();

        ExecuteEditPlateOverlap();
    }

    /// <summary>
    /// The flow's validation error, if any, is shown as a warning and stops placement. Otherwise
    /// the host callback does the placing.
    /// </summary>
    private void ExecutePlace()
    {
        var error = _placementFlow.ValidatePlace();
        if (error is not null)
        {
            ShowWarning(error, _localization.Current.DialogCatalog);
            return;
        }

        OnPlaceSegment?.Invoke();
    }

    /// <summary>
    /// Leaves any edit mode and re-syncs the placement form from the selected catalog row before
    /// placing. Order matters: placing first would use the stale form.
    /// </summary>
    private void ExecuteContextPlaceAnother()
    {
        ExecuteSelectPlacementMode();
        _placementFlow.SyncFromCatalogSelection();
        ExecutePlace();
    }

    /// <summary>
    /// Validation comes first; then the length context is refreshed from the selected row without
    /// rewriting the length field, so the user's typed value survives the save callback.
    /// </summary>
    private void ExecuteSaveTypeEdit()
    {
        var error = TypeEdit.GetSaveError();
        if (error is not null)
        {
            ShowWarning(error, _localization.Current.DialogTypeEdit);
            return;
        }

        _typeEditFlow.SyncLengthContextFromSelectedRow(refreshLengthField: false);
        OnSaveTypeEdit?.Invoke();
    }

    /// <summary>
    /// Unlike cancelling a plate edit, cancelling a type edit also re-syncs the placement form to
    /// the catalog selection.
    /// </summary>
    private void ExecuteCancelTypeEdit()
    {
        EndTypeEdit();
        _placementFlow.SyncFromCatalogSelection();
    }

    private void ExecuteSavePlateEdit()
    {
        var error = PlateEdit.GetSaveError();
        if (error is not null)
        {
            ShowWarning(error, _localization.Current.DialogPlateEdit);
            return;
        }

        OnSavePlateEdit?.Invoke();
    }

    private void ExecuteCancelPlateEdit() => EndPlateEdit();

    /// <summary>
    /// The catalog is synced from the Revit selection first, so the flow resolves its target from
    /// what is currently selected. Only the two failure results get a message.
    /// </summary>
    private void ExecuteEditPlateOverlap()
    {
        SyncCatalogFromRevitBeforeAction();

        switch (_plateEditFlow.TryStartFromResolvedTarget(
            mark => _localization.Current.StatusEditingPlate(mark)))
        {
            case CatalogPlateEditStartResult.TargetMissing:
                ShowInfo(_localization.Current.InfoSelectPlateToEdit, _localization.Current.DialogCatalog);
                break;
            case CatalogPlateEditStartResult.DefinitionMissing:
                ShowWarning(_localization.Current.WarningTypeNotFoundInCatalog, _localization.Current.DialogCatalog);
                break;
        }
    }

    /// <summary>
    /// The flow picks which callback to run: the warning when the type is not found in the catalog,
    /// and the info prompt when nothing suitable is selected.
    /// </summary>
    private void ExecuteEditSelectedCatalogType()
    {
        SyncCatalogFromRevitBeforeAction();
        _typeEditFlow.BeginFromSelectionOrShowInfo(
            () => ShowWarning(_localization.Current.WarningTypeNotFoundInCatalog, _localization.Current.DialogCatalog),
            () => ShowInfo(_localization.Current.InfoSelectTypeToEdit, _localization.Current.DialogCatalog));
    }

    /// <summary>
    /// A multi-row selection that resolves to several distinct types goes straight to confirmation
    /// with no Revit sync. Otherwise the catalog is synced from Revit and only the single
    /// SelectedRow is considered. Example: two selected rows of the same type give one target, so
    /// the single path runs.
    /// </summary>
    private void ExecuteDeleteSelectedCatalogType()
    {
        var targets = ResolveDeletableTargets(Catalog.SelectedRows);
        if (targets.Count > 1)
        {
            ConfirmAndDeleteTypes(targets);
            return;
        }

        SyncCatalogFromRevitBeforeAction();
        var singleTargets = ResolveDeletableTargets(
            Catalog.SelectedRow is { } row ? [row] : Array.Empty<TypeCatalogRowViewModel>());
        ConfirmAndDeleteTypes(singleTargets);
    }

    /// <summary>
    /// Keeps editable rows, groups them by definition so one type selected through several rows is
    /// deleted once, and takes the mark and total instance count from the first row of each group.
    /// The null-forgiving Value takes for granted that filtered rows carry a DefinitionId.
    /// </summary>
    private static IReadOnlyList<(Guid DefinitionId, string Mark, int InstanceCount)> ResolveDeletableTargets(
        IReadOnlyList<TypeCatalogRowViewModel> rows)
        => rows.Where(CatalogTypeRowFilter.IsEditableTypeRow)
            .GroupBy(row => row.DefinitionId!.Value)
            .Select(group =>
            {
                var first = group.First();
                return (group.Key, first.Mark, first.TotalInstanceCount);
            })
            .ToList();

    /// <summary>
    /// Zero targets show a prompt to select a type. One target gets a message that mentions
    /// instances only when their count is above zero. Several targets get one combined
    /// confirmation. Example: targets with 3 and 0 instances ask about 2 types and 3 instances,
    /// then call OnDeleteType twice.
    /// </summary>
    private void ConfirmAndDeleteTypes(IReadOnlyList<(Guid DefinitionId, string Mark, int InstanceCount)> targets)
    {
        if (targets.Count == 0)
        {
            ShowInfo(_localization.Current.InfoSelectTypeToDelete, _localization.Current.DialogCatalog);
            return;
        }

        var strings = _localization.Current;
        if (targets.Count == 1)
        {
            var (definitionId, mark, instanceCount) = targets[0];
            var confirmMessage = instanceCount > 0
                ? strings.ConfirmDeleteTypeWithInstances(mark, instanceCount)
                : strings.ConfirmDeleteTypeFromCatalog(mark);
            if (!Confirm(confirmMessage))
                return;

            OnDeleteType?.Invoke(definitionId, mark);
            return;
        }

        var totalInstances = targets.Sum(target => target.InstanceCount);
        if (!Confirm(strings.ConfirmDeleteMultipleTypesFromCatalog(targets.Count, totalInstances)))
            return;

        foreach (var (definitionId, mark, _) in targets)
            OnDeleteType?.Invoke(definitionId, mark);
    }

    /// <summary>
    /// Any answer other than Yes, including closing the dialog, counts as a refusal.
    /// </summary>
    private bool Confirm(string message)
    {
        var result = PluginMessageBox.Show(
            OwnerWindow,
            message,
            _localization.Current.DialogCatalog,
            MessageBoxButton.YesNo,
            MessageBoxImage.Question,
            _localization.Current);
        return result == MessageBoxResult.Yes;
    }

    /// <summary>
    /// Aligns the catalog selection with the Revit selection before an action resolves its target.
    /// </summary>
    private void SyncCatalogFromRevitBeforeAction()
    {
        var selectedSegmentIds = ResolveSelectedSegmentIds?.Invoke();
        if (selectedSegmentIds is null)
            return;

        SyncCatalogSelectionFromRevit(selectedSegmentIds);
    }

    /// <summary>
    /// Both helpers parent the dialog to OwnerWindow and pass the current strings, with which the
    /// message box is shown.
    /// </summary>
    private void ShowWarning(string message, string title)
        => PluginMessageBox.Show(OwnerWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Warning, _localization.Current);

    private void ShowInfo(string message, string title)
        => PluginMessageBox.Show(OwnerWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Information, _localization.Current);

    private void OnLanguageChanged() => NotifyLanguageChanged();

    /// <summary>
    /// Only the language subscription is removed here. PlateEdit and Catalog are disposed, while
    /// Placement and TypeEdit are not disposed by this method.
    /// </summary>
    public void Dispose()
    {
        _localization.LanguageChanged -= OnLanguageChanged;
        PlateEdit.Dispose();
        Catalog.Dispose();
    }

    /// <summary>
    /// Each label reads _localization.Current on every get. Nothing is cached, so raising
    /// PropertyChanged is enough to show the new language.
    /// </summary>
    public string SectionTitle => _localization.Current.SectionCatalog;

    public string CatalogPlacementHint => _localization.Current.CatalogPlacementHint;

    public string CatalogLockedFieldsHint => _localization.Current.CatalogLockedFieldsHint;

    public string CatalogEmptyTitle => _localization.Current.CatalogEmptyTitle;

    public string CatalogEmptyStep1 => _localization.Current.CatalogEmptyStep1;

    public string CatalogEmptyStep2 => _localization.Current.CatalogEmptyStep2;

    public string CatalogEmptyStep3 => _localization.Current.CatalogEmptyStep3;

    public string CatalogEmptyStep4 => _localization.Current.CatalogEmptyStep4;

    public string CatalogEmptyStep5 => _localization.Current.CatalogEmptyStep5;

    public string CatalogTypeEditHint => _localization.Current.CatalogTypeEditHint;

    public string CatalogPlateEditHint => _localization.Current.CatalogPlateEditHint;

    public string PlacementModeTitle => _localization.Current.PlacementModeTitle;

    public string PlateEditTitle => _localization.Current.PlateEditTitle;

    public string ModeTabParameters => _localization.Current.ModeTabParameters;

    public string ModeTabOverlap => _localization.Current.ModeTabOverlap;

    public string TypeEditTitle => _localization.Current.TypeEditTitle;

    /// <summary>
    /// The breadcrumb combines the active mode's title with the edited mark. In placement mode the
    /// mark is null.
    /// </summary>
    public string CatalogModePath
    {
        get
        {
            if (IsEditingType)
                return _localization.Current.CatalogModePath(TypeEditTitle, TypeEdit.Mark);

            if (IsEditingPlate)
                return _localization.Current.CatalogModePath(PlateEditTitle, PlateEdit.Mark);

            return _localization.Current.CatalogModePath(PlacementModeTitle, null);
        }
    }

    /// <summary>
    /// Recomputed on every read from the edit state and the catalog entries. Callers re-raise it
    /// after any change that could move the count.
    /// </summary>
    public string TypeEditScopeHint
    {
        get
        {
            var (kind, affectedCount) = ResolveTypeEditNotification();
            return _localization.Current.TypeEditScopeHint(kind, affectedCount);
        }
    }

    public string LengthModeHint => _localization.Current.LengthModeHint;

    public string PropertiesHubBridgeHint => _localization.Current.PropertiesHubBridgeHint;

    public string ButtonHelpMoreInfo => _localization.Current.ButtonHelpMoreInfo;

    public string ButtonPlace => _localization.Current.ButtonPlace;

    public string ContextMenuPlaceAnother => _localization.Current.ContextMenuPlaceAnother;

    public string ContextMenuEditParameters => _localization.Current.ContextMenuEditParameters;

    public string ContextMenuEditOverlap => _localization.Current.ContextMenuEditOverlap;

    public string ContextMenuDelete => _localization.Current.ContextMenuDelete;

    public string CatalogFilterLabel => _localization.Current.CatalogFilterLabel;

    public string ButtonSave => _localization.Current.ButtonSave;

    public string ButtonApply => _localization.Current.ButtonApply;

    public string ButtonEdit => _localization.Current.ButtonEdit;

    public string ButtonEditTooltip => _localization.Current.ButtonEditTooltip;

    public string ButtonEditPlate => _localization.Current.ButtonEditPlate;

    public string ButtonEditPlateTooltip => _localization.Current.ButtonEditPlateTooltip;

    public string ButtonDelete => _localization.Current.ButtonDelete;

    public string LengthModeSharedLabel => _localization.Current.LengthModeSharedLabel;

    public string LengthModeUniqueLabel => _localization.Current.LengthModeUniqueLabel;

    public string ColumnMark => _localization.Current.ColumnMark;

    public string ColumnDescription => _localization.Current.ColumnDescription;

    public string ColumnLengthMode => _localization.Current.ColumnLengthMode;

    public string ColumnSizeMillimeters => _localization.Current.ColumnSizeMillimeters;

    public string ColumnCheck => _localization.Current.ColumnCheck;

    public string ColumnConstruction => _localization.Current.ColumnConstruction;

    public string ColumnRal => _localization.Current.ColumnRal;

    public string ColumnInstances => _localization.Current.ColumnInstances;

    /// <summary>
    /// Re-raises every localized label of this class. The child view models then refresh their own
    /// labels, and PlacementTypeOptions is re-raised after Placement relabels its options.
    /// </summary>
    public void NotifyLanguageChanged()
    {
        OnPropertyChanged(nameof(SectionTitle));
        OnPropertyChanged(nameof(CatalogPlacementHint));
        OnPropertyChanged(nameof(CatalogLockedFieldsHint));
        OnPropertyChanged(nameof(CatalogEmptyTitle));
        OnPropertyChanged(nameof(CatalogEmptyStep1));
        OnPropertyChanged(nameof(CatalogEmptyStep2));
        OnPropertyChanged(nameof(CatalogEmptyStep3));
        OnPropertyChanged(nameof(CatalogEmptyStep4));
        OnPropertyChanged(nameof(CatalogEmptyStep5));
        OnPropertyChanged(nameof(CatalogTypeEditHint));
        OnPropertyChanged(nameof(CatalogPlateEditHint));
        OnPropertyChanged(nameof(PlacementModeTitle));
        OnPropertyChanged(nameof(PlateEditTitle));
        OnPropertyChanged(nameof(ModeTabParameters));
        OnPropertyChanged(nameof(ModeTabOverlap));
        OnPropertyChanged(nameof(TypeEditTitle));
        OnPropertyChanged(nameof(CatalogModePath));
        OnPropertyChanged(nameof(CatalogEditMark));
        OnPropertyChanged(nameof(TypeEditScopeHint));
        OnPropertyChanged(nameof(LengthModeHint));
        OnPropertyChanged(nameof(PropertiesHubBridgeHint));
        OnPropertyChanged(nameof(ButtonHelpMoreInfo));
        OnPropertyChanged(nameof(CatalogActionGoalText));
        OnPropertyChanged(nameof(ButtonPlace));
        OnPropertyChanged(nameof(ContextMenuPlaceAnother));
        OnPropertyChanged(nameof(ContextMenuEditParameters));
        OnPropertyChanged(nameof(ContextMenuEditOverlap));
        OnPropertyChanged(nameof(ContextMenuDelete));
        OnPropertyChanged(nameof(CatalogFilterLabel));
        OnPropertyChanged(nameof(ButtonSave));
        OnPropertyChanged(nameof(ButtonApply));
        OnPropertyChanged(nameof(ButtonEdit));
        OnPropertyChanged(nameof(ButtonEditTooltip));
        OnPropertyChanged(nameof(ButtonEditPlate));
        OnPropertyChanged(nameof(ButtonEditPlateTooltip));
        OnPropertyChanged(nameof(ButtonDelete));
        OnPropertyChanged(nameof(LengthModeSharedLabel));
        OnPropertyChanged(nameof(LengthModeUniqueLabel));
        OnPropertyChanged(nameof(ColumnMark));
        OnPropertyChanged(nameof(ColumnDescription));
        OnPropertyChanged(nameof(ColumnLengthMode));
        OnPropertyChanged(nameof(ColumnSizeMillimeters));
        OnPropertyChanged(nameof(ColumnCheck));
        OnPropertyChanged(nameof(ColumnConstruction));
        OnPropertyChanged(nameof(ColumnRal));
        OnPropertyChanged(nameof(ColumnInstances));

        Placement.RefreshLocalizedLabels();
        OnPropertyChanged(nameof(PlacementTypeOptions));

        TypeEdit.NotifyLanguageChanged();
        PlateEdit.NotifyLanguageChanged();
    }

    /// <summary>
    /// Outside a type edit this returns all-instances with a count of zero. Otherwise the kind
    /// comes from the length mode and edit scope, with shared-field changes always passed as false
    /// here. The affected count then uses the total and the number of target segment ids, which is
    /// null when there are none.
    /// </summary>
    private (TypeEditNotificationKind Kind, int AffectedCount) ResolveTypeEditNotification()
    {
        if (!IsEditingType)
            return (TypeEditNotificationKind.AllInstances, 0);

        var totalInstances = ResolveTypeEditTotalInstanceCount();
        var kind = TypeEditNotificationScope.ResolveKind(
            TypeEdit.IsUniqueLengthEnabled,
            TypeEdit.GetLengthEditScope(),
            hasSharedTypeFieldChanges: false);
        var affected = TypeEditNotificationScope.ResolveAffectedCount(
            kind,
            totalInstances,
            TypeEdit.GetTargetSegmentIdsForLengthEdit()?.Count);
        return (kind, affected);
    }

    /// <summary>
    /// Takes the largest TotalInstanceCount among entries for the edited definition instead of
    /// summing, so several entries for one definition are not added together. Example: entries with
    /// 5, 5 and 2 give 5; no matching entry gives 0.
    /// </summary>
    private int ResolveTypeEditTotalInstanceCount()
    {
        if (!IsEditingType)
            return 0;

        var definitionId = TypeEdit.DefinitionId;
        var max = 0;
        foreach (var entry in Catalog.Entries)
        {
            if (entry.DefinitionId != definitionId)
                continue;

            if (entry.TotalInstanceCount > max)
                max = entry.TotalInstanceCount;
        }

        return max;
    }

    /// <summary>
    /// The one place the scope hint is raised, so all triggers share the same property name.
    /// </summary>
    private void NotifyTypeEditScopeHintChanged() => OnPropertyChanged(nameof(TypeEditScopeHint));
}
