/*
 * Backs a schedules section that lists schedule group rows, tracks which row is selected and
 * exposes commands whose enabled state combines a host-supplied gate with flags on the rows. Work
 * is not done here; each command forwards to a callback property that the owner assigns.
 * LoadScheduleGroups replaces the rows and restores the selection by group name. A language change
 * rebuilds the rows so their status text is re-localized. Export commands first show a save dialog
 * and pass the chosen path on. The constructor subscribes to the localization service, so Dispose
 * must be called to release that subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lormetra.Segments.Localization;
using System.Windows;

namespace Lormetra.Segments.UI.ViewModels.Hub;

/// <summary>
/// ViewModel for the Plate Schedules section.
/// </summary>
public sealed class ScheduleSectionViewModel : ObservableObject, IDisposable
{
    private readonly ILocalizationService _localization;

    public ScheduleSectionViewModel(ILocalizationService localization)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));

        // Each command pairs an execute handler with a can-execute predicate; RelayCommand
        // re-evaluates the predicate only when NotifyCanExecuteChanged is called, which is why
        // selection, loading and gate changes all raise it explicitly.
        OpenScheduleCommand = new RelayCommand(
            ExecuteOpenSelectedSchedule,
            CanOpenSelectedSchedule);
        CreateScheduleCommand = new RelayCommand(
            ExecuteCreateSelectedSchedule,
            CanCreateSelectedSchedule);
        CreateAllSchedulesCommand = new RelayCommand(
            ExecuteCreateAllSchedules,
            CanCreateAllSchedules);
        ExportScheduleCommand = new RelayCommand(
            ExecuteExportSelectedSchedule,
            CanExportSelectedSchedule);
        ExportAllSchedulesCommand = new RelayCommand(
            ExecuteExportAllSchedules,
            CanExportAllSchedules);
        // No predicate is given, so the help command stays enabled whatever the gate or selection.
        OpenSchedulesHelpCommand = new RelayCommand(ExecuteOpenSchedulesHelp);

        // The service keeps a reference to this instance through the handler until Dispose removes
        // it.
        _localization.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>WPF owner window used for SaveFileDialog parenting.
    /// Null if not yet set.</summary>
    public Window? OwnerWindow { get; set; }

    /// <summary>
    /// These three are raised only by NotifySchedulePresenceVisibilityChanged, which
    /// LoadScheduleGroups calls; other changes to ScheduleGroups do not refresh the bindings.
    /// </summary>
    public bool ShowEmptyScheduleGuidance => ScheduleGroups.Count == 0;
    public bool ShowScheduleGrid => ScheduleGroups.Count > 0;
    public bool ShowScheduleContent => ScheduleGroups.Count > 0;

    // --- Collections ---

    public ObservableCollection<ScheduleGroupRowViewModel> ScheduleGroups { get; } = new();

    // --- Localized display properties ---
    public string SectionTitle => _localization.Current.SectionSchedule;
    /// <summary>
    /// Each getter reads the current language's strings live, but bindings update only when
    /// NotifyLanguageChanged raises PropertyChanged, so any new property here must also be listed
    /// there.
    /// </summary>
    public string ScheduleHint => _localization.Current.ScheduleHint;
    public string ScheduleEmptyTitle => _localization.Current.ScheduleEmptyTitle;
    public string ScheduleEmptyStep1 => _localization.Current.ScheduleEmptyStep1;
    public string ScheduleEmptyStep2 => _localization.Current.ScheduleEmptyStep2;
    public string ScheduleEmptyStep3 => _localization.Current.ScheduleEmptyStep3;
    public string ScheduleEmptyStep4 => _localization.Current.ScheduleEmptyStep4;
    public string ButtonHelpMoreInfo => _localization.Current.ButtonHelpMoreInfo;
    public string ButtonOpen => _localization.Current.ButtonOpen;
    public string ButtonCreate => _localization.Current.ButtonCreate;
    public string ButtonCreateAllMissing => _localization.Current.ButtonCreateAllMissing;
    public string ButtonExportExcel => _localization.Current.ButtonExportExcel;
    public string ButtonExportAllExcel => _localization.Current.ButtonExportAllExcel;
    public string ColumnGroup => _localization.Current.ColumnGroup;
    public string ColumnTypes => _localization.Current.ColumnTypes;
    public string ColumnPlates => _localization.Current.ColumnPlates;
    public string ColumnSchedule => _localization.Current.ColumnSchedule;
    public string ColumnViewName => _localization.Current.ColumnViewName;

    // --- Selection ---

    private ScheduleGroupRowViewModel? _selectedScheduleGroup;

    public ScheduleGroupRowViewModel? SelectedScheduleGroup
    {
        get => _selectedScheduleGroup;
        set
        {
            // SetProperty returns false for the same reference, so commands are requeried only on
            // a real change; the all-groups commands are not notified here because they depend on
            // the collection, not the selection.
            if (SetProperty(ref _selectedScheduleGroup, value))
            {
                OpenScheduleCommand.NotifyCanExecuteChanged();
                CreateScheduleCommand.NotifyCanExecuteChanged();
                ExportScheduleCommand.NotifyCanExecuteChanged();
            }
        }
    }

    // --- Commands ---

    public RelayCommand OpenScheduleCommand { get; }
    public RelayCommand CreateScheduleCommand { get; }
    public RelayCommand CreateAllSchedulesCommand { get; }
    public RelayCommand ExportScheduleCommand { get; }
    public RelayCommand ExportAllSchedulesCommand { get; }
    public RelayCommand OpenSchedulesHelpCommand { get; }

    // --- Callbacks ---

    public Action? OnOpenSchedule { get; set; }
    public Action? OnCreateSchedule { get; set; }
    public Action? OnCreateAllSchedules { get; set; }
    /// <summary>
    /// Receives the full path the user confirmed in the save dialog.
    /// </summary>
    public Action<string>? OnExportSchedule { get; set; }
    public Action<string>? OnExportAllSchedules { get; set; }
    public Action? OnNavigateToSchedulesHelp { get; set; }

    // ---------------------------------------------------------------
    // Population
    // ---------------------------------------------------------------

    /// <summary>Populate from schedule group row ViewModels, keeping the previous selection when possible.</summary>
    public void LoadScheduleGroups(System.Collections.Generic.IEnumerable<ScheduleGroupRowViewModel> groups)
    {
        // The name is captured before Clear because the incoming rows are new objects; matching by
        // GroupName lets a group that was selected and is still present be selected again. For
        // example, with "B" selected and new rows "A","B", the new "B" is chosen; without "B", "A"
        // is; with no rows, null.
        var previousGroup = SelectedScheduleGroup?.GroupName;

        ScheduleGroups.Clear();
        foreach (var group in groups)
            ScheduleGroups.Add(group);

        SelectedScheduleGroup = previousGroup is null
            ? ScheduleGroups.FirstOrDefault()
            : ScheduleGroups.FirstOrDefault(group => group.GroupName == previousGroup)
              ?? ScheduleGroups.FirstOrDefault();

        // These commands look at every row, so they must be requeried after the collection is
        // refilled.
        CreateAllSchedulesCommand.NotifyCanExecuteChanged();
        ExportAllSchedulesCommand.NotifyCanExecuteChanged();
        NotifySchedulePresenceVisibilityChanged();
    }

    // ---------------------------------------------------------------
    // Action gating
    // ---------------------------------------------------------------

    private Func<bool> _canRunRevitActions = () => true;

    /// <summary>
    /// Until a gate is attached, the default gate allows every action; the gate runs on each
    /// can-execute query, but changes in its answer are not noticed until the host calls
    /// NotifyRevitActionAvailabilityChanged.
    /// </summary>
    public void AttachRevitActionGate(Func<bool> canRunRevitActions)
        => _canRunRevitActions = canRunRevitActions ?? throw new ArgumentNullException(nameof(canRunRevitActions));

    public void NotifyRevitActionAvailabilityChanged()
    {
        OpenScheduleCommand.NotifyCanExecuteChanged();
        CreateScheduleCommand.NotifyCanExecuteChanged();
        CreateAllSchedulesCommand.NotifyCanExecuteChanged();
        ExportScheduleCommand.NotifyCanExecuteChanged();
        ExportAllSchedulesCommand.NotifyCanExecuteChanged();
    }

    // ---------------------------------------------------------------
    // Refresh localized strings
    // ---------------------------------------------------------------

    public void NotifyLanguageChanged()
    {
        OnPropertyChanged(nameof(SectionTitle));
        OnPropertyChanged(nameof(ScheduleHint));
        OnPropertyChanged(nameof(ScheduleEmptyTitle));
        OnPropertyChanged(nameof(ScheduleEmptyStep1));
        OnPropertyChanged(nameof(ScheduleEmptyStep2));
        OnPropertyChanged(nameof(ScheduleEmptyStep3));
        OnPropertyChanged(nameof(ScheduleEmptyStep4));
        OnPropertyChanged(nameof(ButtonHelpMoreInfo));
        OnPropertyChanged(nameof(ButtonOpen));
        OnPropertyChanged(nameof(ButtonCreate));
        OnPropertyChanged(nameof(ButtonCreateAllMissing));
        OnPropertyChanged(nameof(ButtonExportExcel));
        OnPropertyChanged(nameof(ButtonExportAllExcel));
        OnPropertyChanged(nameof(ColumnGroup));
        OnPropertyChanged(nameof(ColumnTypes));
        OnPropertyChanged(nameof(ColumnPlates));
        OnPropertyChanged(nameof(ColumnSchedule));
        OnPropertyChanged(nameof(ColumnViewName));
        // Rows carry their own localized status text, so they are rebuilt after the section
        // strings are raised.
        RefreshLocalizedScheduleGroupLabels();
    }

    private void NotifySchedulePresenceVisibilityChanged()
    {
        OnPropertyChanged(nameof(ShowEmptyScheduleGuidance));
        OnPropertyChanged(nameof(ShowScheduleGrid));
        OnPropertyChanged(nameof(ShowScheduleContent));
    }

    private void RefreshLocalizedScheduleGroupLabels()
    {
        // With no rows there is nothing to rebuild and the selection, already null, is left alone.
        if (ScheduleGroups.Count == 0) return;

        var strings = _localization.Current;
        var previousGroup = SelectedScheduleGroup?.GroupName;

        // Rows are replaced rather than edited, each copied with a status string chosen by
        // ViewExists; assigning by index keeps the order and replaces the item in place in the
        // collection.
        for (var index = 0; index < ScheduleGroups.Count; index++)
        {
            var group = ScheduleGroups[index];
            ScheduleGroups[index] = new ScheduleGroupRowViewModel(
                group.GroupName,
                group.TypeCount,
                group.IncludedPlateCount,
                group.ViewExists,
                group.ViewScheduleName,
                group.ViewExists ? strings.ScheduleStatusCreated : strings.ScheduleStatusNotCreated);
        }

        // Replacing the rows drops the old selected object, so the selection is matched again by
        // name, falling back to the first row.
        SelectedScheduleGroup = previousGroup is null
            ? ScheduleGroups.FirstOrDefault()
            : ScheduleGroups.FirstOrDefault(group => group.GroupName == previousGroup)
              ?? ScheduleGroups.FirstOrDefault();
    }

    // ---------------------------------------------------------------
    // Language
    // ---------------------------------------------------------------

    private void OnLanguageChanged() => NotifyLanguageChanged();

    // ---------------------------------------------------------------
    // Command handlers
    // ---------------------------------------------------------------

    private bool CanOpenSelectedSchedule() =>
        _canRunRevitActions() && SelectedScheduleGroup is { CanOpen: true };

    private bool CanCreateSelectedSchedule() =>
        _canRunRevitActions() && SelectedScheduleGroup is { CanCreate: true };

    /// <summary>
    /// Create-all needs at least one row that can be created, while export-all needs at least one
    /// row whose view already exists.
    /// </summary>
    private bool CanCreateAllSchedules() =>
        _canRunRevitActions() && ScheduleGroups.Any(group => group.CanCreate);

    /// <summary>
    /// Exporting the selected group uses the same CanOpen flag as opening it.
    /// </summary>
    private bool CanExportSelectedSchedule() =>
        _canRunRevitActions() && SelectedScheduleGroup is { CanOpen: true };

    private bool CanExportAllSchedules() =>
        _canRunRevitActions() && ScheduleGroups.Any(group => group.ViewExists);

    private void ExecuteOpenSelectedSchedule() { OnOpenSchedule?.Invoke(); }
    private void ExecuteCreateSelectedSchedule() { OnCreateSchedule?.Invoke(); }
    private void ExecuteCreateAllSchedules() { OnCreateAllSchedules?.Invoke(); }
    private void ExecuteOpenSchedulesHelp() { OnNavigateToSchedulesHelp?.Invoke(); }

    private void ExecuteExportSelectedSchedule()
    {
        var group = SelectedScheduleGroup;
        if (group is null) return;

        // The schedule view name, with invalid characters replaced, becomes the default file name;
        // a null path means the user cancelled, and no callback is made.
        var filePath = ShowSaveDialog(SanitizeFileName(group.ViewScheduleName));
        if (filePath is not null)
            OnExportSchedule?.Invoke(filePath);
    }

    private void ExecuteExportAllSchedules()
    {
        // The default name comes from the current language, so it is sanitized like a view name
        // would be.
        var defaultName = SanitizeFileName(_localization.Current.ExportAllSchedulesDefaultFileName);
        var filePath = ShowSaveDialog(defaultName);
        if (filePath is not null)
            OnExportAllSchedules?.Invoke(filePath);
    }

    // ---------------------------------------------------------------
    // Dialog
    // ---------------------------------------------------------------

    private string? ShowSaveDialog(string defaultFileName)
    {
        // AddExtension with DefaultExt appends ".xlsx" when the user types a name without an
        // extension.
        var saveDialog = new SaveFileDialog
        {
            Filter = _localization.Current.ExcelFileFilter,
            FileName = defaultFileName,
            DefaultExt = ".xlsx",
            AddExtension = true,
        };

        // ShowDialog returns a nullable bool; only true counts as confirmation, and both false and
        // null yield null.
        return saveDialog.ShowDialog(OwnerWindow) == true ? saveDialog.FileName : null;
    }

    private static string SanitizeFileName(string name)
    {
        // Each character that is invalid in a file name becomes '-', keeping the length; for
        // example "Level 1/Plates" becomes "Level 1-Plates".
        var invalidChars = System.IO.Path.GetInvalidFileNameChars();
        return new string(name.Select(c =>
            Array.IndexOf(invalidChars, c) >= 0 ? '-' : c).ToArray());
    }

    public void Dispose()
    {
        // Removing the handler ends the service's reference to this view model; without it,
        // language changes would keep reaching a discarded instance.
        _localization.LanguageChanged -= OnLanguageChanged;
    }
}
