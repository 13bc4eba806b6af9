/*
 * Presents license status and activation controls for a LicenseManager and keeps them in sync with
 * its State object. State raises PropertyChanged; OnStateChanged moves each notification onto the
 * UI thread and calls UpdateUI, which repaints the loading overlay, error banner, status badge,
 * panels and device-limit list. UpdateLanguage sets the fixed captions from LicenseStrings using
 * the UseRussian flag, then calls UpdateUI. A manager has to be attached through Initialize, the
 * two-argument constructor, or a LicenseManager DataContext found on Loaded; until then UpdateUI
 * does nothing. Button handlers forward to the manager's async activate, trial and deactivate
 * calls and rely on state notifications to redraw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Lormetra.Licensing.Localization;

namespace Lormetra.Licensing.UI
{
    public partial class LicenseControl : UserControl
    {
        /// <summary>
        /// Null until a manager is attached; UpdateUI, the click handlers and the background
        /// refresh all return early or skip work while it is null.
        /// </summary>
        private LicenseManager _manager;

        /// <summary>
        /// Defaults to true. WPF does not run the change callback for the default value, so the
        /// header keeps the visibility it was created with until the property actually changes.
        /// </summary>
        public static readonly DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register(
                nameof(ShowHeader),
                typeof(bool),
                typeof(LicenseControl),
                new PropertyMetadata(true, OnShowHeaderChanged));

        public bool ShowHeader
        {
            get => (bool)GetValue(ShowHeaderProperty);
            set => SetValue(ShowHeaderProperty, value);
        }

        /// <summary>
        /// True maps to Visible and false to Collapsed, so a hidden header also gives up its layout
        /// space.
        /// </summary>
        private static void OnShowHeaderChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is LicenseControl control)
            {
                control.HeaderPanel.Visibility =
                    (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Defaults to false, which selects the English strings from LicenseStrings.
        /// </summary>
        public static readonly DependencyProperty UseRussianProperty =
            DependencyProperty.Register(
                nameof(UseRussian),
                typeof(bool),
                typeof(LicenseControl),
                new PropertyMetadata(false, OnUseRussianChanged));

        public bool UseRussian
        {
            get => (bool)GetValue(UseRussianProperty);
            set => SetValue(UseRussianProperty, value);
        }

        /// <summary>
        /// Raised whenever the UseRussian dependency property changes.
        /// </summary>
        public event EventHandler<bool> LanguageChanged;

        /// <summary>
        /// The captions are rewritten before LanguageChanged is raised, so subscribers already see
        /// localized text. WPF calls this only when the value really changes, so assigning the same
        /// value again neither relocalizes nor raises the event.
        /// </summary>
        private static void OnUseRussianChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is LicenseControl control)
            {
                bool isRussian = (bool)e.NewValue;
                control.UpdateLanguage();
                control.LanguageChanged?.Invoke(control, isRussian);
            }
        }

        /// <summary>
        /// InitializeComponent must come first because UpdateLanguage writes to named elements.
        /// With no manager yet, UpdateLanguage clears ProductIdText and its UpdateUI call returns
        /// at once.
        /// </summary>
        public LicenseControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            
            // Set default language
            UpdateLanguage();
        }

        /// <summary>
        /// Equivalent to constructing the control and calling Initialize.
        /// </summary>
        public LicenseControl(LicenseManager manager, bool useRussian = false)
            : this()
        {
            // The language is set before Initialize so that the UpdateLanguage call inside
            // Initialize already uses it. Setting true here also triggers OnUseRussianChanged
            // while _manager is still null, which only localizes the fixed captions.
            UseRussian = useRussian;
            Initialize(manager);
        }

        /// <summary>
        /// Wires the control up to a LicenseManager.
        /// </summary>
        /// <param name="manager">The manager; must not be null.</param>
        public void Initialize(LicenseManager manager)
        {
            // Detaching from the previous state first means a second Initialize, with the same or
            // another manager, leaves exactly one OnStateChanged subscription. Without this, an
            // old manager would keep repainting the control.
            if (_manager != null && _manager.State != null)
            {
                _manager.State.PropertyChanged -= OnStateChanged;
            }

            // The null check runs after the old handler has been removed.
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));

            // Subscribe to state changes
            _manager.State.PropertyChanged += OnStateChanged;
            // Refreshes ProductIdText now that a manager exists and, through UpdateUI, paints the
            // current state at once instead of waiting for the next PropertyChanged.
            UpdateLanguage();

            // If the control is already in the visual tree (re-Initialize after Loaded),
            // do the same background refresh as OnLoaded.
            if (IsLoaded)
            {
                TriggerBackgroundRefresh();
            }
        }

        /// <summary>
        /// Every caption is taken from LicenseStrings with the current UseRussian value. It ends
        /// with UpdateUI, so status-dependent texts such as the badge title are relocalized
        /// together with the fixed captions.
        /// </summary>
        public void UpdateLanguage()
        {
            HeaderTitleText.Text = LicenseStrings.HeaderTitle(UseRussian);
            KeyLabelText.Text = LicenseStrings.KeyLabel(UseRussian);
            ActivateButton.Content = LicenseStrings.ActivateButton(UseRussian);
            TrialButton.Content = LicenseStrings.TrialButton(UseRussian);
            ActiveKeyLabelText.Text = LicenseStrings.ActiveKeyLabel(UseRussian);
            ActiveEmailLabelText.Text = LicenseStrings.ActiveEmailLabel(UseRussian);
            ActiveDevicesLabelText.Text = LicenseStrings.ActiveDevicesLabel(UseRussian);
            
            // Localize Limit Exceeded panel
            LimitExceededPromptText.Text = LicenseStrings.LimitExceededDevicesTitle(UseRussian);
            LimitExceededHintText.Text = LicenseStrings.LimitExceededHint(UseRussian);
            
            DeactivateButton.Content = LicenseStrings.DeactivateButton(UseRussian);
            DeactivateButton.ToolTip = LicenseStrings.DeactivateTooltip(UseRussian);
            DeactivateHintText.Text = LicenseStrings.DeactivateInlineHint(UseRussian);
            LoadingText.Text = LicenseStrings.LoadingText(UseRussian);
            
            // Only update ProductId display if manager is available
            if (_manager != null)
            {
                // The plugin label needs the manager's ProductId, so it stays empty until a
                // manager is attached.
                ProductIdText.Text = LicenseStrings.PluginLabel(UseRussian, _manager.State.ProductId);
            }
            else
            {
                ProductIdText.Text = string.Empty;
            }

            // Refresh dynamic labels based on current state if initialized
            UpdateUI();
        }
        /// <summary>
        /// When a DataContext manager is adopted, Initialize already runs UpdateLanguage and,
        /// because IsLoaded is true during Loaded, the background refresh; returning early avoids
        /// doing both twice.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Fall back to a LicenseManager supplied via DataContext when none was set through Initialize.
            if (_manager == null && DataContext is LicenseManager dataContextManager)
            {
                Initialize(dataContextManager);
                return;
            }

            UpdateLanguage();

            TriggerBackgroundRefresh();
        }

        /// <summary>
        /// Validation is started only when all four conditions hold: a manager exists, it is not
        /// busy, the status is Active and the key is non-empty. For example, a Trial status or an
        /// Active status with an empty key starts nothing. The task is not awaited; its outcome
        /// reaches the UI through state notifications.
        /// </summary>
        private void TriggerBackgroundRefresh()
        {
            // Trigger background validation when opening the dialog if we have an active license
            if (_manager != null && !_manager.State.IsBusy && _manager.State.Status == LicenseStatus.Active && !string.IsNullOrEmpty(_manager.State.LicenseKey))
            {
                _manager.ValidateInBackgroundAsync();
            }
        }

        /// <summary>
        /// Removing the handler stops state changes from repainting a control that is out of the
        /// visual tree. _manager itself is kept.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Cleanup subscription
            if (_manager?.State != null)
            {
                _manager.State.PropertyChanged -= OnStateChanged;
            }
        }

        /// <summary>
        /// Any property change, whatever its name, triggers a full UpdateUI.
        /// </summary>
        private void OnStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged may be raised from a worker thread. Dispatcher.Invoke runs this same
            // method synchronously on the UI thread, where CheckAccess passes and UpdateUI runs.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnStateChanged(sender, e));
                return;
            }

            UpdateUI();
        }

        /// <summary>
        /// Rebuilds the whole visible state from _manager.State on every call, so repeated calls
        /// with the same state give the same result.
        /// </summary>
        public void UpdateUI()
        {
            if (_manager == null) return;

            LicenseState state = _manager.State;

            // Sync busy state / loading overlay
            LoadingOverlay.Visibility = state.IsBusy ? Visibility.Visible : Visibility.Collapsed;

            // Error display: show the banner when either a message or an error code is set.
            if (!string.IsNullOrEmpty(state.ErrorMessage) || !string.IsNullOrEmpty(state.ErrorCode))
            {
                ErrorBorder.Visibility = Visibility.Visible;
                // Both the code and the message go to FormatError, so a state with only an error
                // code still produces banner text.
                ErrorText.Text = LicenseStrings.FormatError(state.ErrorCode, state.ErrorMessage, UseRussian);
            }
            else
            {
                ErrorBorder.Visibility = Visibility.Collapsed;
            }

            // Each branch sets badge colours, title and detail text, and chooses between the
            // activation and deactivation panels. Any status without its own case is drawn as
            // NotActivated.
            switch (state.Status)
            {
                case LicenseStatus.Trial:
                    StatusBadge.Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(254, 249, 195)); // #FEF9C3 (Amber-100)
                    StatusBadge.BorderBrush = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(253, 224, 71)); // #FDE047 (Amber-300)
                    StatusText.Text = LicenseStrings.StatusTrialTitle(UseRussian);
                    StatusText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(133, 77, 14)); // #854D0E (Amber-800)
                    // The remaining trial days are formatted into the detail line by
                    // LicenseStrings.
                    StatusDetailText.Text = LicenseStrings.StatusTrialDetail(UseRussian, state.DaysLeft);
                    StatusDetailText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(161, 98, 7)); // #A16207 (Amber-700)
                    
                    ShowDeactivationPanel(false);
                    ShowActivationPanel(true);
                    break;

                case LicenseStatus.Active:
                    StatusBadge.Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(220, 248, 230)); // #DCF8E6 (Custom Teal)
                    StatusBadge.BorderBrush = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(134, 239, 172)); // #86EFAC (Emerald-300)
                    StatusText.Text = LicenseStrings.StatusActiveTitle(UseRussian);
                    StatusText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(22, 101, 52)); // #166534 (Emerald-800)
                    // A null ExpiresAt is shown as a lifetime license, otherwise the expiry is
                    // formatted into the detail line.
                    StatusDetailText.Text = state.ExpiresAt.HasValue
                        ? LicenseStrings.StatusActiveDetailExpiring(UseRussian, state.ExpiresAt.Value)
                        : LicenseStrings.StatusActiveDetailLifetime(UseRussian);
                    StatusDetailText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(21, 128, 61)); // #15803D (Emerald-700)
                    
                    ShowDeactivationPanel(true);
                    ShowActivationPanel(false);
                    break;

                case LicenseStatus.Expired:
                    StatusBadge.Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(254, 226, 226)); // #FEE2E2 (Rose-100)
                    StatusBadge.BorderBrush = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(254, 202, 202)); // #FECACA (Rose-200)
                    StatusText.Text = LicenseStrings.StatusExpiredTitle(UseRussian);
                    StatusText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(153, 27, 27)); // #991B1B (Rose-800)
                    
                    // Special handling for offline token expiration
                    bool isOfflineExpired = state.StatusMessage == "Срок офлайн-токена истёк. Подключитесь к интернету для продления."
                                         || state.StatusMessage == "Offline token has expired. Connect to the internet to renew.";
                    // StatusMessage is compared for exact equality with two fixed texts, one per
                    // language; any other wording takes the generic branch. On a match the message
                    // is replaced by the localized offline-expiry string, so it follows UseRussian
                    // and not the language the message was written in.
                    if (isOfflineExpired)
                    {
                        StatusDetailText.Text = LicenseStrings.StatusOfflineTokenExpired(UseRussian);
                    }
                    else
                    {
                        // Always show a non-empty detail line on the red Expired panel — either the
                        // caller-supplied message or the canonical "Expired" label.
                        StatusDetailText.Text = string.IsNullOrEmpty(state.StatusMessage)
                            ? LicenseStrings.StatusExpiredTitle(UseRussian)
                            : state.StatusMessage;
                    }
                    StatusDetailText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(220, 38, 38)); // #DC2626 (Rose-600)
                    
                    ShowDeactivationPanel(false);
                    ShowActivationPanel(true);
                    break;

                case LicenseStatus.NotActivated:
                default:
                    StatusBadge.Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(245, 245, 245)); // #F5F5F5
                    StatusBadge.BorderBrush = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(221, 221, 221)); // #DDDDDD
                    StatusText.Text = LicenseStrings.StatusNotActivatedTitle(UseRussian);
                    StatusText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(34, 34, 34)); // #222222
                    StatusDetailText.Text = LicenseStrings.StatusNotActivatedDetail(UseRussian);
                    StatusDetailText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(85, 85, 85)); // #555555
                    
                    ShowDeactivationPanel(false);
                    ShowActivationPanel(true);
                    break;
            }

            // Sync active license key, email & devices count
            if (state.Status == LicenseStatus.Active)
            {
                // These fields are written only while Active; in other statuses they keep their
                // last text. A null key or email is shown as an em dash.
                ActiveKeyText.Text = state.LicenseKey ?? "—";
                ActiveEmailText.Text = state.CustomerEmail ?? "—";
                ActiveDevicesText.Text = LicenseStrings.ActiveDevicesFormat(UseRussian, state.ActivationsUsed, state.MaxActivations);
            }

            // Sync Device Limit Exceeded UI
            bool isLimitExceeded = (state.ErrorCode == "DEVICE_LIMIT_EXCEEDED" && state.Devices.Count > 0);
            // The device list appears only when ErrorCode is exactly DEVICE_LIMIT_EXCEEDED and at
            // least one device is reported. With an empty list the panel stays collapsed while the
            // error banner still shows.
            if (isLimitExceeded)
            {
                LimitExceededPanel.Visibility = Visibility.Visible;
                
                // Update headers (already handled via UpdateLanguage, but ensure dynamic updates)
                LimitExceededPromptText.Text = LicenseStrings.LimitExceededDevicesTitle(UseRussian);
                LimitExceededHintText.Text = LicenseStrings.LimitExceededHint(UseRussian);

                // Render active devices using structural grids to reliably arrange title structure and muted metadata
                RenderActiveDevices(LimitExceededDevicesContainer, state.Devices);
            }
            else
            {
                LimitExceededPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears the container first, so each UpdateUI call replaces the rows instead of adding
        /// more. Each device becomes a two-column Grid: a star-width name column with an optional
        /// current-device badge, then an auto-width activation date. FindResource throws if either
        /// named brush cannot be resolved from this control.
        /// </summary>
        private void RenderActiveDevices(StackPanel container, IList<DeviceInfo> devices)
        {
            container.Children.Clear();

            foreach (var device in devices)
            {
                var grid = new Grid { Margin = new Thickness(0, 3, 0, 3) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Left Column: Computer name & "Текущий" badge
                var namePanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                var nameText = new TextBlock
                {
                    Text = device.MachineName,
                    FontSize = 12,
                    FontWeight = FontWeights.Medium,
                    Foreground = (System.Windows.Media.Brush)FindResource("HubTextPrimaryBrush")
                };
                namePanel.Children.Add(nameText);

                if (device.IsCurrent)
                {
                    var badge = new TextBlock
                    {
                        Text = " " + LicenseStrings.CurrentDeviceBadge(UseRussian),
                        FontSize = 11,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(21, 128, 61)), // Match Emerald-700 success green
                        Margin = new Thickness(4, 0, 0, 0)
                    };
                    namePanel.Children.Add(badge);
                }

                Grid.SetColumn(namePanel, 0);
                grid.Children.Add(namePanel);

                // Right Column: Formatted date
                if (DateTimeOffset.TryParse(device.ActivatedAt, out var activatedDate))
                {
                    // A date cell is added only when ActivatedAt parses; a null or unparseable
                    // value leaves the row with just the name. The dd.MM.yyyy format drops the
                    // time of day and uses the parsed value's own offset.
                    var dateText = new TextBlock
                    {
                        Text = LicenseStrings.DeviceActivatedAt(UseRussian, activatedDate.ToString("dd.MM.yyyy")),
                        FontSize = 11,
                        Foreground = (System.Windows.Media.Brush)FindResource("HubTextMutedBrush"),
                        Margin = new Thickness(8, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    Grid.SetColumn(dateText, 1);
                    grid.Children.Add(dateText);
                }

                container.Children.Add(grid);
            }
        }

        /// <summary>
        /// Passing false collapses only the panel and leaves TrialButton as it was. Passing true
        /// shows the trial button in every status except Trial.
        /// </summary>
        private void ShowActivationPanel(bool show)
        {
            ActivationPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

            // Hide the trial button while a trial is already running.
            bool isTrialState = show && _manager != null && _manager.State.Status == LicenseStatus.Trial;
            if (isTrialState)
            {
                TrialButton.Visibility = Visibility.Collapsed;
            }
            else if (show)
            {
                TrialButton.Visibility = Visibility.Visible;
            }
        }

        private void ShowDeactivationPanel(bool show)
        {
            DeactivationPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        // Event Handlers
        private void LicenseKeyInput_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the key box takes the same path as the Activate button. A fresh
            // RoutedEventArgs is enough because OnActivateClick never reads it.
            if (e.Key == Key.Return)
            {
                OnActivateClick(sender, new RoutedEventArgs());
            }
        }

        private async void OnActivateClick(object sender, RoutedEventArgs e)
        {
            if (_manager == null) return;

            // Trimming makes a key of only whitespace count as empty.
            string key = LicenseKeyInput.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                // The empty-key error is set and then painted directly, so the banner appears
                // without depending on a state notification.
                _manager.State.SetError("EMPTY_KEY");
                UpdateUI();
                return;
            }

            // The input is cleared only on success; after a failure the typed key stays so it can
            // be corrected. Status changes arrive through OnStateChanged.
            bool success = await _manager.ActivateAsync(key);
            if (success)
            {
                LicenseKeyInput.Clear();
            }
        }

        private async void OnTrialClick(object sender, RoutedEventArgs e)
        {
            if (_manager == null) return;
            // The outcome, including any error, is shown through the manager's state
            // notifications.
            await _manager.StartTrialAsync();
        }

        private async void OnDeactivateClick(object sender, RoutedEventArgs e)
        {
            if (_manager == null) return;

            // A modal Yes/No prompt that includes ExpiresAt, which may be null. Any answer other
            // than Yes leaves the license untouched.
            var result = System.Windows.MessageBox.Show(
                LicenseStrings.DeactivateConfirmPrompt(UseRussian, _manager.State.ExpiresAt),
                LicenseStrings.DeactivateConfirmTitle(UseRussian),
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question);

            if (result == System.Windows.MessageBoxResult.Yes)
            {
                await _manager.DeactivateAsync();
            }
        }
    }
}
