/*
 * Keeps the settings hub window in step with its view model, using the view model's
 * SelectedSection string as the single source of truth. A user pick in either navigation list
 * writes SelectedSection, and the view model's PropertyChanged notifications flow back to re-sync
 * list selection, the visible section panel, grid headers and the how-to-use label. The
 * _syncingNavigation flag mutes the selection handlers while code itself sets selection. On close
 * the window unsubscribes from the view model and disposes it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lormetra.ModelGuard.ViewModels;

namespace Lormetra.ModelGuard.Views;

/// <summary>
/// Main settings hub with left navigation.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// True only while SyncNavigationSelection sets selections in code, so the SelectionChanged
    /// handlers ignore those changes instead of writing SelectedSection back.
    /// </summary>
    private bool _syncingNavigation;

    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // Removed again in OnClosed, so the view model keeps no handler pointing at a closed
        // window.
        viewModel.PropertyChanged += ViewModel_OnPropertyChanged;
    }

    protected override void OnClosed(EventArgs e)
    {
        if (DataContext is MainViewModel vm)
        {
            vm.PropertyChanged -= ViewModel_OnPropertyChanged;
            // The window disposes the view model it was given, after unsubscribing, so ownership
            // ends with the window.
            vm.Dispose();
        }

        base.OnClosed(e);
    }

    private void NavigationList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Skips selection changes raised by SyncNavigationSelection, and does nothing if no
        // MainViewModel is bound.
        if (_syncingNavigation || DataContext is not MainViewModel vm)
        {
            return;
        }

        if (NavigationList.SelectedItem is not HubNavItem nav)
        {
            return;
        }

        vm.SelectedSection = nav.Key;
        UpdateSectionVisibility();
        // Only picks from the main list trigger data reloads; the how-to-use handler below calls
        // no reload.
        OnSectionEntered(vm, nav.Key);
    }

    private void HowToUseNav_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_syncingNavigation || DataContext is not MainViewModel vm)
        {
            return;
        }

        // The sync code clears this list's selection, which raises a change with no selected item;
        // that case is ignored.
        if (HowToUseNav.SelectedItem == null)
        {
            return;
        }

        // This literal must match the "How to use" checks in SyncNavigationSelection and
        // UpdateSectionVisibility, or the panel never shows.
        vm.SelectedSection = "How to use";
        UpdateSectionVisibility();
    }

    private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Selection is synced first so the lists reflect SelectedSection, then panels and headers
        // are set.
        SyncNavigationSelection();
        UpdateSectionVisibility();
        UpdateGridHeaders();
    }

    private void ViewModel_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these properties trigger work, and TerminalColUser and LogColTimestamp act as the
        // signal for all column headers: for example a WindowTitle change refreshes the label and
        // selection but not the headers.
        if (e.PropertyName is nameof(MainViewModel.SelectedSection)
            or nameof(MainViewModel.IsAdministrator)
            or nameof(MainViewModel.TerminalColUser)
            or nameof(MainViewModel.LogColTimestamp)
            or nameof(MainViewModel.NavigationSections)
            or nameof(MainViewModel.CanEditConfiguration)
            or nameof(MainViewModel.ShowConfigurationEditLocked)
            or nameof(MainViewModel.HowToUseNavLabel)
            or nameof(MainViewModel.WindowTitle))
        {
            if (e.PropertyName is nameof(MainViewModel.HowToUseNavLabel)
                or nameof(MainViewModel.WindowTitle)
                || e.PropertyName == nameof(MainViewModel.NavigationSections))
            {
                SyncHowToUseLabel();
            }

            if (e.PropertyName is nameof(MainViewModel.TerminalColUser)
                or nameof(MainViewModel.LogColTimestamp)
                or nameof(MainViewModel.HowToUseNavLabel))
            {
                UpdateGridHeaders();
            }

            SyncNavigationSelection();
            UpdateSectionVisibility();
        }
    }

    /// <summary>
    /// Updates grid column headers from localized view model properties.
    /// </summary>
    private void UpdateGridHeaders()
    {
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        // Terminal grid headers (by index)
        if (TerminalDataGrid.Columns.Count >= 6)
        {
            // Headers are assigned by column position, so the XAML column order must match; with
            // fewer than six columns none are set.
            TerminalDataGrid.Columns[0].Header = vm.TerminalColUser;
            TerminalDataGrid.Columns[1].Header = vm.TerminalColMachine;
            TerminalDataGrid.Columns[2].Header = vm.TerminalColRevit;
            TerminalDataGrid.Columns[3].Header = vm.TerminalColPlugin;
            TerminalDataGrid.Columns[4].Header = vm.TerminalColLastActivity;
            TerminalDataGrid.Columns[5].Header = vm.TerminalColConnectionState;
        }

        // Log grid headers (by index)
        if (LogDataGrid.Columns.Count >= 8)
        {
            // Same positional rule for the log grid, which needs at least eight columns.
            LogDataGrid.Columns[0].Header = vm.LogColTimestamp;
            LogDataGrid.Columns[1].Header = vm.LogColUser;
            LogDataGrid.Columns[2].Header = vm.LogColMachine;
            LogDataGrid.Columns[3].Header = vm.LogColPolicy;
            LogDataGrid.Columns[4].Header = vm.LogColMode;
            LogDataGrid.Columns[5].Header = vm.LogColResult;
            LogDataGrid.Columns[6].Header = vm.LogColJustification;
            LogDataGrid.Columns[7].Header = vm.LogColDetails;
        }
    }

    private void SyncHowToUseLabel()
    {
        if (DataContext is not MainViewModel vm || HowToUseNav.Items.Count == 0)
        {
            return;
        }

        // Only the first entry is relabelled, and only when it is a ListBoxItem.
        if (HowToUseNav.Items[0] is ListBoxItem item)
        {
            item.Content = vm.HowToUseNavLabel;
        }
    }

    private void SyncNavigationSelection()
    {
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        // The finally block resets the flag even if setting a selection throws, so the handlers
        // are never left muted.
        _syncingNavigation = true;
        try
        {
            SyncHowToUseLabel();

            if (string.Equals(vm.SelectedSection, "How to use", StringComparison.Ordinal))
            {
                NavigationList.SelectedItem = null;
                // Selects the first entry only when none is selected, avoiding a redundant
                // selection change.
                if (HowToUseNav.SelectedIndex < 0 && HowToUseNav.Items.Count > 0)
                {
                    HowToUseNav.SelectedIndex = 0;
                }
            }
            else
            {
                HowToUseNav.SelectedItem = null;
                // If no navigation item has a matching Key, the main list keeps whatever it had
                // selected.
                var navItem = vm.NavigationSections.FirstOrDefault(s =>
                    string.Equals(s.Key, vm.SelectedSection, StringComparison.Ordinal));
                if (!Equals(NavigationList.SelectedItem, navItem) && navItem != null)
                {
                    NavigationList.SelectedItem = navItem;
                }
                else if (NavigationList.SelectedItem == null && navItem != null)
                {
                    NavigationList.SelectedItem = navItem;
                }
            }
        }
        finally
        {
            _syncingNavigation = false;
        }
    }

    private void UpdateSectionVisibility()
    {
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        // Exactly one panel is visible when SelectedSection equals one of these eight keys; any
        // other value collapses them all.
        OverviewSection.Visibility = vm.SelectedSection == "Overview" ? Visibility.Visible : Visibility.Collapsed;
        RulesSection.Visibility = vm.SelectedSection == "Rules" ? Visibility.Visible : Visibility.Collapsed;
        PoliciesSection.Visibility = vm.SelectedSection == "Policies" ? Visibility.Visible : Visibility.Collapsed;
        AdministratorsSection.Visibility = vm.SelectedSection == "Administrators" ? Visibility.Visible : Visibility.Collapsed;
        TerminalSection.Visibility = vm.SelectedSection == "Terminal" ? Visibility.Visible : Visibility.Collapsed;
        LogSection.Visibility = vm.SelectedSection == "Log" ? Visibility.Visible : Visibility.Collapsed;
        ConnectionSection.Visibility = vm.SelectedSection == "Connection" ? Visibility.Visible : Visibility.Collapsed;
        HowToUseSection.Visibility = vm.SelectedSection == "How to use" ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Reloads run on every entry into Log or Terminal; other sections load nothing here.
    /// </summary>
    private static void OnSectionEntered(MainViewModel vm, string section)
    {
        if (string.Equals(section, "Log", StringComparison.Ordinal))
        {
            vm.ReloadLog();
        }
        else if (string.Equals(section, "Terminal", StringComparison.Ordinal))
        {
            vm.ReloadTerminal();
        }
    }
}
