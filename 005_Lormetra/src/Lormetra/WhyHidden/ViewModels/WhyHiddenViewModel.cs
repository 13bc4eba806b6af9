using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HiddenReasons;
using Lormetra.WhyHidden.Models;
using Serilog;

namespace Lormetra.WhyHidden.ViewModels;

/// <summary>
///     The Why Hidden window: the element, the view, the reasons found and their fixes, in the
///     language chosen in the window. A fix button stores its payload in PendingFix and closes the
///     window; the command applies it afterwards.
/// </summary>
public sealed partial class WhyHiddenViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private IReadOnlyList<HiddenReasonResult> _results = [];

    [ObservableProperty] private bool _useRussian;
    /// <summary>
    /// ApplyLanguage keeps this the inverse of UseRussian.
    /// </summary>
    [ObservableProperty] private bool _isEnglish = true;
    [ObservableProperty] private string _headerText = string.Empty;
    [ObservableProperty] private string _noResultsText = string.Empty;
    [ObservableProperty] private string _labelView = string.Empty;
    [ObservableProperty] private string _labelCategory = string.Empty;
    [ObservableProperty] private string _copyButtonLabel = string.Empty;
    [ObservableProperty] private string _copyButtonTooltip = string.Empty;
    [ObservableProperty] private string _closeButtonLabel = string.Empty;
    [ObservableProperty] private string _updateChecksLabel = string.Empty;
    [ObservableProperty] private string _updateChecksTooltip = string.Empty;
    [ObservableProperty] private string _checkUpdatesNowLabel = string.Empty;
    [ObservableProperty] private string _checkUpdatesNowTooltip = string.Empty;
    [ObservableProperty] private string _elementName = string.Empty;
    [ObservableProperty] private string _elementCategory = string.Empty;
    [ObservableProperty] private string _elementId = string.Empty;
    [ObservableProperty] private string _viewName = string.Empty;

    public WhyHiddenViewModel(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>The reasons in the current language.</summary>
    public ObservableCollection<HiddenReasonResult> Reasons { get; } = [];

    /// <summary>The fix the user chose; null when the window was closed without one.</summary>
    public FixPayload? PendingFix { get; private set; }

    /// <summary>Set by the window to its Close method.</summary>
    public Action RequestClose { get; set; } = () => { };

    public bool UpdateChecksEnabled
    {
        get => UpdatePreferences.UpdateChecksEnabled;
        // Each change is saved at once. The change notice follows the save, so a rebinding reads
        // the stored value.
        set
        {
            UpdatePreferences.UpdateChecksEnabled = value;
            UpdatePreferences.SaveSettings();
            OnPropertyChanged();
        }
    }

    public void Initialize(Element element, View view, IReadOnlyList<HiddenReasonResult> reasons)
    {
        _results = reasons;
        // Reset so that a fix chosen in an earlier showing of the window is not applied again.
        PendingFix = null;
        ElementName = element.Name;
        // An element without a category shows an empty category.
        ElementCategory = element.Category?.Name ?? string.Empty;
        ElementId = element.Id.ToString();
        ViewName = view.Name;
        // Setting an unchanged value raises no change, so ApplyLanguage is also called directly.
        // When the value does change it runs twice, with the same result.
        UseRussian = UpdatePreferences.UseRussian;
        ApplyLanguage();
    }

    /// <summary>Called when the window closes: the view model no longer closes it.</summary>
    public void Detach()
    {
        // A no-op replaces Close, so a late ApplyFix after the window has gone calls nothing.
        RequestClose = () => { };
    }

    partial void OnUseRussianChanged(bool value) => ApplyLanguage();

    [RelayCommand]
    private void ToggleLanguage()
    {
        // The setter runs OnUseRussianChanged, which retranslates the texts before the preference
        // is saved.
        UseRussian = !UseRussian;
        UpdatePreferences.UseRussian = UseRussian;
        UpdatePreferences.SaveSettings();
    }

    [RelayCommand]
    private void ApplyFix(FixPayload? fix)
    {
        // A null payload is ignored and the window stays open.
        if (fix is null) return;
        // PendingFix is set before RequestClose so it is in place when the command reads it after
        // the window closes.
        PendingFix = fix;
        RequestClose();
    }

    [RelayCommand]
    private void Copy()
    {
        // Built from the shown texts and Reasons, so the copy is in the window's current language.
        var lines = new List<string> { HeaderText, $"{ElementCategory}: {ElementName} ({ElementId})", $"{LabelView} {ViewName}" };
        lines.AddRange(Reasons.Select(r => string.IsNullOrEmpty(r.Detail)
            ? $"- {r.Title}: {r.Description}"
            : $"- {r.Title} ({r.Detail}): {r.Description}"));
        System.Windows.Clipboard.SetText(string.Join(Environment.NewLine, lines));
    }

    [RelayCommand]
    private void CheckUpdatesNow()
    {
        // The task is not awaited, so the button returns at once and a failure of the check is not
        // seen here. A null Revit version is passed as an empty string.
        _ = UpdaterLauncher.CheckAndNotifyAsync(UseRussian, Application.RevitVersionNumber ?? string.Empty, _logger);
    }

    private void ApplyLanguage()
    {
        var ru = UseRussian;
        IsEnglish = !ru;
        // Reasons is rebuilt from _results rather than from itself, so each switch of language
        // starts from the original results.
        Reasons.Clear();
        foreach (var result in _results) Reasons.Add(result.WithLanguage(ru));
        HeaderText = ru ? "Почему элемент не виден" : "Why the element is not visible";
        // Empty while there are reasons, so the converter collapses the line.
        NoResultsText = _results.Count > 0 ? string.Empty : ru ? "Причина не найдена." : "No reason was found.";
        LabelView = ru ? "Вид:" : "View:";
        LabelCategory = ru ? "Категория:" : "Category:";
        CopyButtonLabel = ru ? "Копировать" : "Copy";
        CopyButtonTooltip = ru ? "Скопировать отчёт в буфер обмена" : "Copy the report to the clipboard";
        CloseButtonLabel = ru ? "Закрыть" : "Close";
        UpdateChecksLabel = ru ? "Проверять обновления" : "Check for updates";
        UpdateChecksTooltip = ru ? "Проверять обновления при запуске Revit" : "Check for updates when Revit starts";
        CheckUpdatesNowLabel = ru ? "Проверить сейчас" : "Check now";
        CheckUpdatesNowTooltip = ru ? "Проверить обновления сейчас" : "Check for updates now";
    }
}
