/*
 * Backs a WPF display panel. It holds a list of display targets and exposes a filtered view of
 * them, driven by a type filter and a case-insensitive name filter. The apply command is enabled
 * only when an external gate allows it, a mode is chosen and at least one target is selected.
 * LoadDisplayTargets replaces the list but keeps selection by element id, and each loaded item's
 * selection changes re-query the apply command. Applying and help navigation are handed to
 * callbacks the owner assigns. Language changes re-raise every text property and rebuild the mode
 * and filter lists, keeping the current choices.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Lormetra.Segments.Core;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.Dialogs;

namespace Lormetra.Segments.UI.ViewModels.Hub;

/// <summary>
/// DisplaySectionViewModel manages the state and behavior of the display section within the UI.
/// It handles filtering and selection of display targets and the choice of display mode, and provides commands for applying the mode to the selected targets, selecting all filtered targets, clearing the selection, and navigating to the display help topic. When the language changes, it refreshes its localized texts and rebuilds the display mode and display type filter options.
/// </summary>
public sealed class DisplaySectionViewModel : ObservableObject, IDisposable
{
    private readonly ILocalizationService _localization;
    private DisplayModeOption? _selectedDisplayMode;
    private DisplayFilterOption? _selectedDisplayTypeFilter;
    private string _nameFilter = string.Empty;
    /// <summary>
    /// Allows actions until AttachRevitActionGate replaces it; CanApplyDisplay calls it on every
    /// re-query.
    /// </summary>
    private Func<bool> _canRunRevitActions = () => true;

    public ObservableCollection<DisplayTargetItemViewModel> DisplayTargets { get; } = new();

    public DisplaySectionViewModel(ILocalizationService localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));

        DisplayModes = new ObservableCollection<DisplayModeOption>();
        DisplayTypeFilters = new ObservableCollection<DisplayFilterOption>();

        FilteredDisplayTargets = CollectionViewSource.GetDefaultView(DisplayTargets);
        // The filter predicate is assigned once here; later changes to the filter inputs only call
        // Refresh on the view.
        FilteredDisplayTargets.Filter = FilterDisplayTarget;

        ApplyDisplayCommand = new RelayCommand(ExecuteApplyDisplay, CanApplyDisplay);
        SelectAllDisplayTargetsCommand = new RelayCommand(ExecuteSelectAllDisplayTargets);
        ClearDisplayTargetsCommand = new RelayCommand(ExecuteClearDisplayTargets);
        OpenDisplayHelpCommand = new RelayCommand(ExecuteOpenDisplayHelp);

        // These rebuilds select Check and All, since nothing is selected yet. The setters call
        // NotifyCanExecuteChanged and refresh the view, so the view and commands above must
        // already exist.
        RebuildDisplayModes();
        RebuildDisplayTypeFilters();

        _localization.LanguageChanged += OnLanguageChanged;
    }

    public ICollectionView FilteredDisplayTargets { get; }
    public ObservableCollection<DisplayModeOption> DisplayModes { get; }
    public ObservableCollection<DisplayFilterOption> DisplayTypeFilters { get; }
    /// <summary>
    /// These three are derived from DisplayTargets.Count and are re-raised only through
    /// NotifyDisplayPresenceVisibilityChanged, which runs after LoadDisplayTargets.
    /// </summary>
    public bool ShowEmptyDisplayGuidance => DisplayTargets.Count == 0;
    public bool ShowDisplayGrid => DisplayTargets.Count > 0;
    public bool ShowDisplayContent => DisplayTargets.Count > 0;
    public string SectionTitle => _localization.Current.SectionDisplay;
    public string DisplayHint => _localization.Current.DisplayHint;
    public string DisplayEmptyTitle => _localization.Current.DisplayEmptyTitle;
    public string DisplayEmptyStep1 => _localization.Current.DisplayEmptyStep1;
    public string DisplayEmptyStep2 => _localization.Current.DisplayEmptyStep2;
    public string DisplayEmptyStep3 => _localization.Current.DisplayEmptyStep3;
    public string ButtonHelpMoreInfo => _localization.Current.ButtonHelpMoreInfo;
    public string LabelDisplayMode => _localization.Current.LabelDisplayMode;
    public string LabelDisplayTypeFilter => _localization.Current.LabelDisplayTypeFilter;
    public string LabelDisplayNameFilter => _localization.Current.LabelDisplayNameFilter;
    public string ButtonApply => _localization.Current.ButtonApply;
    public string ButtonSelectAll => _localization.Current.ButtonSelectAll;
    public string ButtonClearSelection => _localization.Current.ButtonClearSelection;
    public string ColumnKind => _localization.Current.ColumnKind;
    public string ColumnName => _localization.Current.ColumnName;
    public string ColumnMode => _localization.Current.ColumnMode;

    public string NameFilter
    {
        get => _nameFilter;
        set
        {
            // SetProperty returns false for an equal value, so setting the same text again skips
            // the refresh.
            if (!SetProperty(ref _nameFilter, value))
                return;

            RefreshFilteredDisplayTargets();
        }
    }

    /// <summary>
    /// True when the type filter is anything but All, or when the name filter has non-whitespace
    /// text. A null selected filter also counts, because null differs from All.
    /// </summary>
    public bool ShowFilteredCount =>
        SelectedDisplayTypeFilter?.Filter != DisplayTargetFilter.All
        || !string.IsNullOrWhiteSpace(NameFilter);

    public string DisplayTargetsCountLabel
    {
        get
        {
            if (!ShowFilteredCount)
                return string.Empty;

            // Counts by enumerating the view, so only items passing FilterDisplayTarget are
            // counted; for example, 3 of 12 matching targets gives DisplayTargetsFilteredCount(3,
            // 12).
            var filteredCount = FilteredDisplayTargets.Cast<DisplayTargetItemViewModel>().Count();
            return _localization.Current.DisplayTargetsFilteredCount(filteredCount, DisplayTargets.Count);
        }
    }

    public DisplayModeOption? SelectedDisplayMode
    {
        get => _selectedDisplayMode;
        set
        {
            if (!SetProperty(ref _selectedDisplayMode, value))
                return;

            // The chosen mode is one of the CanApplyDisplay conditions, so the apply button's
            // enabled state has to be re-queried.
            ApplyDisplayCommand.NotifyCanExecuteChanged();
        }
    }

    public DisplayFilterOption? SelectedDisplayTypeFilter
    {
        get => _selectedDisplayTypeFilter;
        set
        {
            if (!SetProperty(ref _selectedDisplayTypeFilter, value))
                return;

            RefreshFilteredDisplayTargets();
        }
    }

    public RelayCommand ApplyDisplayCommand { get; }
    public RelayCommand SelectAllDisplayTargetsCommand { get; }
    public RelayCommand ClearDisplayTargetsCommand { get; }
    public RelayCommand OpenDisplayHelpCommand { get; }

    /// <summary>
    /// Optional owner window used for plugin-owned message boxes.
    /// </summary>
    public Window? OwnerWindow { get; set; }
    /// <summary>
    /// Invoked only after CanApplyDisplay passes; the owner reads the selection itself, for example
    /// through GetSelectedDisplayTargetIds.
    /// </summary>
    public Action? OnApplyDisplay { get; set; }
    public Action? OnNavigateToDisplayHelp { get; set; }

    public void LoadDisplayTargets(IEnumerable<DisplayTargetItemViewModel> targets)
    {
        // Selection survives a reload by ElementIdValue. If ids 5 and 9 were selected and the new
        // list holds 9 and 12, only 9 stays selected, and every new item sharing a selected id is
        // selected.
        var previousSelection = DisplayTargets
            .Where(item => item.IsSelected)
            .Select(item => item.ElementIdValue)
            .ToHashSet();

        DisplayTargets.Clear();
        foreach (var target in targets)
        {
            // This assignment comes before the handler below is attached, so it does not re-query
            // the command per item; the single call at the end covers it.
            target.IsSelected = previousSelection.Contains(target.ElementIdValue);
            // CanApplyDisplay depends on whether any item is selected, so each item's selection
            // change re-queries the apply command.
            target.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(DisplayTargetItemViewModel.IsSelected))
                    ApplyDisplayCommand.NotifyCanExecuteChanged();
            };

            DisplayTargets.Add(target);
        }

        RefreshFilteredDisplayTargets();
        NotifyDisplayPresenceVisibilityChanged();
        ApplyDisplayCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Reads the full list rather than the filtered view, so selected targets hidden by the current
    /// filters are included.
    /// </summary>
    public IReadOnlyList<long> GetSelectedDisplayTargetIds() =>
        DisplayTargets.Where(item => item.IsSelected).Select(item => item.ElementIdValue).ToList();

    /// <summary>
    /// Null throws. Nothing else re-queries the gate, so callers must call
    /// NotifyRevitActionAvailabilityChanged whenever its answer changes.
    /// </summary>
    public void AttachRevitActionGate(Func<bool> canRunRevitActions) =>
        _canRunRevitActions = canRunRevitActions ?? throw new ArgumentNullException(nameof(canRunRevitActions));

    public void NotifyRevitActionAvailabilityChanged() => ApplyDisplayCommand.NotifyCanExecuteChanged();

    public void NotifyLanguageChanged()
    {
        OnPropertyChanged(nameof(SectionTitle));
        OnPropertyChanged(nameof(DisplayHint));
        OnPropertyChanged(nameof(DisplayEmptyTitle));
        OnPropertyChanged(nameof(DisplayEmptyStep1));
        OnPropertyChanged(nameof(DisplayEmptyStep2));
        OnPropertyChanged(nameof(DisplayEmptyStep3));
        OnPropertyChanged(nameof(ButtonHelpMoreInfo));
        OnPropertyChanged(nameof(LabelDisplayMode));
        OnPropertyChanged(nameof(LabelDisplayTypeFilter));
        OnPropertyChanged(nameof(LabelDisplayNameFilter));
        OnPropertyChanged(nameof(ButtonApply));
        OnPropertyChanged(nameof(ButtonSelectAll));
        OnPropertyChanged(nameof(ButtonClearSelection));
        OnPropertyChanged(nameof(ColumnKind));
        OnPropertyChanged(nameof(ColumnName));
        OnPropertyChanged(nameof(ColumnMode));
        // Rebuilding replaces the option objects with newly localized labels. The current choice
        // is restored by its enum value, not by object reference.
        RebuildDisplayModes();
        RebuildDisplayTypeFilters();
        // The count label's wording is localized, so it is re-raised even though the filters did
        // not change.
        OnPropertyChanged(nameof(DisplayTargetsCountLabel));
    }

    private void NotifyDisplayPresenceVisibilityChanged()
    {
        OnPropertyChanged(nameof(ShowEmptyDisplayGuidance));
        OnPropertyChanged(nameof(ShowDisplayGrid));
        OnPropertyChanged(nameof(ShowDisplayContent));
    }

    private void OnLanguageChanged() => NotifyLanguageChanged();

    private void RebuildDisplayModes()
    {
        var strings = _localization.Current;
        // With no current choice, as on the first build, Check is used.
        var selectedMode = _selectedDisplayMode?.Mode ?? SegmentViewDisplayMode.Check;

        var items = new[]
        {
            new DisplayModeOption(SegmentViewDisplayMode.Check, strings.DisplayModeCheck),
            new DisplayModeOption(SegmentViewDisplayMode.Construction, strings.DisplayModeConstruction),
            new DisplayModeOption(SegmentViewDisplayMode.Drafting, strings.DisplayModeDrafting),
            new DisplayModeOption(SegmentViewDisplayMode.Hidden, strings.DisplayModeHidden)
        };

        // The list is overwritten by index and then trimmed instead of cleared, so it never drops
        // to zero entries during a rebuild.
        for (var i = 0; i < items.Length; i++)
        {
            if (i < DisplayModes.Count)
                DisplayModes[i] = items[i];
            else
                DisplayModes.Add(items[i]);
        }
        while (DisplayModes.Count > items.Length)
            DisplayModes.RemoveAt(DisplayModes.Count - 1);

        // Reselects the option whose Mode matches the remembered one, falling back to the first
        // entry. The setter then re-queries the apply command.
        SelectedDisplayMode = DisplayModes.FirstOrDefault(option => option.Mode == selectedMode) ?? DisplayModes[0];
    }

    private void RebuildDisplayTypeFilters()
    {
        var strings = _localization.Current;
        // With no current choice, All is used.
        var selectedFilter = _selectedDisplayTypeFilter?.Filter ?? DisplayTargetFilter.All;

        var items = new[]
        {
            new DisplayFilterOption(DisplayTargetFilter.All, strings.DisplayFilterAll),
            new DisplayFilterOption(DisplayTargetFilter.ThreeD, strings.DisplayFilterThreeD),
            new DisplayFilterOption(DisplayTargetFilter.Plans, strings.DisplayFilterPlans),
            new DisplayFilterOption(DisplayTargetFilter.Sections, strings.DisplayFilterSections),
            new DisplayFilterOption(DisplayTargetFilter.Elevations, strings.DisplayFilterElevations),
            new DisplayFilterOption(DisplayTargetFilter.Sheets, strings.DisplayFilterSheets)
        };

        for (var i = 0; i < items.Length; i++)
        {
            if (i < DisplayTypeFilters.Count)
                DisplayTypeFilters[i] = items[i];
            else
                DisplayTypeFilters.Add(items[i]);
        }
        while (DisplayTypeFilters.Count > items.Length)
            DisplayTypeFilters.RemoveAt(DisplayTypeFilters.Count - 1);

        // The setter refreshes the filtered view and re-raises the count properties.
        SelectedDisplayTypeFilter = DisplayTypeFilters.FirstOrDefault(option => option.Filter == selectedFilter) ?? DisplayTypeFilters[0];
    }

    /// <summary>
    /// The view calls this for each item on Refresh, and items that are not targets are hidden. The
    /// type filter is checked first, then the name; for example, NameFilter "lev" keeps "Level 1"
    /// but hides "Roof".
    /// </summary>
    private bool FilterDisplayTarget(object item)
    {
        if (item is not DisplayTargetItemViewModel target)
            return false;

        // A null selected filter behaves like All here, while ShowFilteredCount still treats it as
        // filtered.
        var selectedFilter = SelectedDisplayTypeFilter?.Filter ?? DisplayTargetFilter.All;
        if (selectedFilter != DisplayTargetFilter.All && !MatchesTypeFilter(target.Category, selectedFilter))
            return false;

        if (!string.IsNullOrWhiteSpace(NameFilter)
            && !target.Name.Contains(NameFilter, StringComparison.OrdinalIgnoreCase))
            return false;

        return true;
    }

    /// <summary>
    /// Each listed filter matches only its own category; any other value, including All, matches
    /// every category.
    /// </summary>
    private static bool MatchesTypeFilter(DisplayTargetCategory category, DisplayTargetFilter filter) => filter switch
    {
        DisplayTargetFilter.ThreeD => category == DisplayTargetCategory.ThreeD,
        DisplayTargetFilter.Plans => category == DisplayTargetCategory.Plans,
        DisplayTargetFilter.Sections => category == DisplayTargetCategory.Sections,
        DisplayTargetFilter.Elevations => category == DisplayTargetCategory.Elevations,
        DisplayTargetFilter.Sheets => category == DisplayTargetCategory.Sheets,
        _ => true
    };

    private void RefreshFilteredDisplayTargets()
    {
        // Refresh re-runs FilterDisplayTarget over all items. The count properties read the view,
        // so they are re-raised afterwards.
        FilteredDisplayTargets.Refresh();
        OnPropertyChanged(nameof(ShowFilteredCount));
        OnPropertyChanged(nameof(DisplayTargetsCountLabel));
    }

    private bool CanApplyDisplay() =>
        _canRunRevitActions() && SelectedDisplayMode is not null && DisplayTargets.Any(item => item.IsSelected);

    private void ExecuteApplyDisplay()
    {
        // CanExecute normally blocks this path, but a direct Execute, or a gate that changed
        // without notification, shows the information box instead of invoking the callback.
        if (!CanApplyDisplay())
        {
            PluginMessageBox.Show(
                OwnerWindow,
                _localization.Current.InfoSelectDisplayModeAndTarget,
                _localization.Current.DialogDisplay,
                MessageBoxButton.OK,
                MessageBoxImage.Information,
                _localization.Current);
            return;
        }

        OnApplyDisplay?.Invoke();
    }

    private void ExecuteSelectAllDisplayTargets()
    {
        // Only targets visible through the current filters are changed, and hidden ones keep their
        // state. Each change fires the item handler, which re-queries the apply command.
        foreach (DisplayTargetItemViewModel item in FilteredDisplayTargets)
            item.IsSelected = true;
    }

    private void ExecuteClearDisplayTargets()
    {
        // Like select-all, this deselects only the visible targets, so hidden selections remain in
        // GetSelectedDisplayTargetIds.
        foreach (DisplayTargetItemViewModel item in FilteredDisplayTargets)
            item.IsSelected = false;
    }

    private void ExecuteOpenDisplayHelp()
    {
        OnNavigateToDisplayHelp?.Invoke();
    }

    public void Dispose()
    {
        // Removes the handler so the localization service no longer holds a reference to this
        // instance.
        _localization.LanguageChanged -= OnLanguageChanged;
    }
}
