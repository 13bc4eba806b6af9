/*
 * Shows and drives license state for one LicenseManager: it subscribes to the manager State's
 * PropertyChanged and redraws status, errors, device list and panel visibility in UpdateUI. The
 * manager arrives through the constructor, through Initialize, or from DataContext on Loaded, and
 * each path removes the handler before adding it so only one subscription stays attached.
 * UpdateLanguage writes every label for the current UseRussian value and then calls UpdateUI, so a
 * language switch also re-renders state-derived text. The activate, trial and deactivate handlers
 * call the manager's async operations and redraw only for the empty-key case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lormetra.Licensing.UI
{
    public partial class LicenseControl : UserControl
    {
        /// <summary>
        /// Null until Initialize runs; while it is null, UpdateUI returns at once and only static
        /// labels are shown.
        /// </summary>
        private LicenseManager? _manager;

        public static readonly DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register(nameof(ShowHeader), typeof(bool), typeof(LicenseControl),
                new PropertyMetadata(true, OnShowHeaderChanged));

        public bool ShowHeader
        {
            get => (bool)GetValue(ShowHeaderProperty);
            set => SetValue(ShowHeaderProperty, value);
        }

        private static void OnShowHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LicenseControl control)
            {
                // False collapses the header so it takes no layout space, rather than only hiding
                // it.
                control.HeaderPanel.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty UseRussianProperty =
            DependencyProperty.Register(nameof(UseRussian), typeof(bool), typeof(LicenseControl),
                new PropertyMetadata(false, OnUseRussianChanged));

        public event EventHandler<bool>? LanguageChanged;

        public bool UseRussian
        {
            get => (bool)GetValue(UseRussianProperty);
            set => SetValue(UseRussianProperty, value);
        }

        /// <summary>
        /// Runs for every value change, whether from markup, the host or the constructor; it
        /// re-renders all text and then raises LanguageChanged with the new value.
        /// </summary>
        private static void OnUseRussianChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LicenseControl control)
            {
                bool newVal = (bool)e.NewValue;
                control.UpdateLanguage();
                control.LanguageChanged?.Invoke(control, newVal);
            }
        }

        public LicenseControl()
        {
            InitializeComponent();
            // Loaded re-subscribes and Unloaded unsubscribes, so a control taken out of the visual
            // tree stops reacting to state changes.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // No manager exists yet here, so ProductIdText is emptied and the UpdateUI call inside
            // does nothing.
            UpdateLanguage();
        }

        public LicenseControl(LicenseManager manager, bool useRussian = false) : this()
        {
            // UseRussian is set before Initialize, so the language callback finds no manager yet
            // and the first full render happens inside Initialize.
            UseRussian = useRussian;
            Initialize(manager);
        }

        public void Initialize(LicenseManager manager)
        {
            // The handler is detached from the previous manager's state first, so a replaced
            // manager keeps no reference back to this control.
            if (_manager != null && _manager.State != null)
            {
                _manager.State.PropertyChanged -= OnStateChanged;
            }

            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
            _manager.State.PropertyChanged += OnStateChanged;
            UpdateLanguage();
            // Before the control is loaded, OnLoaded starts the refresh instead; this branch
            // covers a manager set after loading.
            if (IsLoaded)
            {
                TriggerBackgroundRefresh();
            }
        }

        /// <summary>
        /// Обновление текстов интерфейса в зависимости от выбранного языка
        /// </summary>
        public void UpdateLanguage()
        {
            HeaderTitleText.Text = Localization.LicenseStrings.HeaderTitle(UseRussian);
            
            KeyLabelText.Text = Localization.LicenseStrings.KeyLabel(UseRussian);
            ActivateButton.Content = Localization.LicenseStrings.ActivateButton(UseRussian);
            TrialButton.Content = Localization.LicenseStrings.TrialButton(UseRussian);
            
            ActiveKeyLabelText.Text = Localization.LicenseStrings.ActiveKeyLabel(UseRussian);
            ActiveEmailLabelText.Text = Localization.LicenseStrings.ActiveEmailLabel(UseRussian);
            ActiveDevicesLabelText.Text = Localization.LicenseStrings.ActiveDevicesLabel(UseRussian);
            // The limit-exceeded texts are set again in UpdateUI whenever that panel is shown.
            LimitExceededPromptText.Text = Localization.LicenseStrings.LimitExceededDevicesTitle(UseRussian);
            LimitExceededHintText.Text = Localization.LicenseStrings.LimitExceededHint(UseRussian);
            DeactivateButton.Content = Localization.LicenseStrings.DeactivateButton(UseRussian);
            DeactivateButton.ToolTip = Localization.LicenseStrings.DeactivateTooltip(UseRussian);
            DeactivateHintText.Text = Localization.LicenseStrings.DeactivateInlineHint(UseRussian);
            
            LoadingText.Text = Localization.LicenseStrings.LoadingText(UseRussian);

            if (_manager != null)
            {
                // The product label needs the manager's ProductId and is only filled once a
                // manager is set.
                ProductIdText.Text = Localization.LicenseStrings.PluginLabel(UseRussian, _manager.State.ProductId);
            }
            else
            {
                ProductIdText.Text = string.Empty;
            }

            // Обновляем состояние UI, так как статусы тоже локализуются динамически
            UpdateUI();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext is used only when no manager was set explicitly; Initialize then
            // subscribes and renders, and the refresh runs because IsLoaded is already true.
            if (_manager == null && DataContext is LicenseManager manager)
            {
                Initialize(manager);
            }
            else
            {
                if (_manager?.State != null)
                {
                    // Removing before adding keeps exactly one subscription when Loaded fires
                    // again after Unloaded, or after Initialize has already subscribed; removing a
                    // handler that is not attached has no effect.
                    _manager.State.PropertyChanged -= OnStateChanged;
                    _manager.State.PropertyChanged += OnStateChanged;
                }
                UpdateLanguage();
                TriggerBackgroundRefresh();
            }
        }

        private void TriggerBackgroundRefresh()
        {
            // Background validation runs only for an Active license with a key and while no other
            // operation is busy; the returned task is not awaited.
            if (_manager != null && !_manager.State.IsBusy && _manager.State.Status == LicenseStatus.Active && !string.IsNullOrEmpty(_manager.State.LicenseKey))
            {
                _ = _manager.ValidateInBackgroundAsync();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_manager?.State != null)
            {
                _manager.State.PropertyChanged -= OnStateChanged;
            }
        }

        private void OnStateChanged(object? sender, PropertyChangedEventArgs e)
        {
            // State changes may come from a worker thread; the handler calls itself again on the
            // UI thread through a blocking Invoke, because the named elements may only be touched
            // there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnStateChanged(sender, e));
                return;
            }

            UpdateUI();
        }

        /// <summary>
        /// Публичный метод для принудительного обновления UI
        /// </summary>
        public void UpdateUI()
        {
            if (_manager == null) return;

            LicenseState state = _manager.State;

            LoadingOverlay.Visibility = state.IsBusy ? Visibility.Visible : Visibility.Collapsed;

            // Either an error code or a message alone is enough to show the error box; FormatError
            // receives both and the current language.
            if (!string.IsNullOrEmpty(state.ErrorMessage) || !string.IsNullOrEmpty(state.ErrorCode))
            {
                ErrorBorder.Visibility = Visibility.Visible;
                ErrorText.Text = Localization.LicenseStrings.FormatError(state.ErrorCode, state.ErrorMessage, UseRussian);
            }
            else
            {
                ErrorBorder.Visibility = Visibility.Collapsed;
            }

            // Each status sets badge colours, title, detail text and which of the activation and
            // deactivation panels is visible; any value not listed gets the not-activated look.
            switch (state.Status)
            {
                case LicenseStatus.Trial:
                    StatusBadge.Background = new SolidColorBrush(Color.FromRgb(254, 249, 195));
                    StatusBadge.BorderBrush = new SolidColorBrush(Color.FromRgb(253, 224, 71));
                    StatusText.Text = Localization.LicenseStrings.StatusTrialTitle(UseRussian);
                    StatusText.Foreground = new SolidColorBrush(Color.FromRgb(133, 77, 14));
                    StatusDetailText.Text = Localization.LicenseStrings.StatusTrialDetail(UseRussian, state.DaysLeft);
                    StatusDetailText.Foreground = new SolidColorBrush(Color.FromRgb(161, 98, 7));
                    ShowDeactivationPanel(false);
                    ShowActivationPanel(true);
                    break;

                case LicenseStatus.Active:
                    StatusBadge.Background = new SolidColorBrush(Color.FromRgb(220, 248, 230));
                    StatusBadge.BorderBrush = new SolidColorBrush(Color.FromRgb(134, 239, 172));
                    StatusText.Text = Localization.LicenseStrings.StatusActiveTitle(UseRussian);
                    StatusText.Foreground = new SolidColorBrush(Color.FromRgb(22, 101, 52));
                    StatusDetailText.Text = state.ExpiresAt.HasValue
                        ? Localization.LicenseStrings.StatusActiveDetailExpiring(UseRussian, state.ExpiresAt.Value)
                        : Localization.LicenseStrings.StatusActiveDetailLifetime(UseRussian);
                    StatusDetailText.Foreground = new SolidColorBrush(Color.FromRgb(21, 128, 61));
                    ShowDeactivationPanel(true);
                    ShowActivationPanel(false);
                    break;

                case LicenseStatus.Expired:
                    StatusBadge.Background = new SolidColorBrush(Color.FromRgb(254, 226, 226));
                    StatusBadge.BorderBrush = new SolidColorBrush(Color.FromRgb(254, 202, 202));
                    StatusText.Text = Localization.LicenseStrings.StatusExpiredTitle(UseRussian);
                    StatusText.Foreground = new SolidColorBrush(Color.FromRgb(153, 27, 27));
                    // The offline-token expiry message is matched in both languages and replaced
                    // by the localized text, so it follows a language switch; any other message is
                    // shown as stored.
                    if (state.StatusMessage == "Срок офлайн-токена истёк. Подключитесь к интернету для продления." ||
                        state.StatusMessage == "Offline token has expired. Connect to the internet to renew.")
                    {
                        StatusDetailText.Text = Localization.LicenseStrings.StatusOfflineTokenExpired(UseRussian);
                    }
                    else
                    {
                        // An Expired state with no message repeats the expired title as its detail
                        // line.
                        StatusDetailText.Text = string.IsNullOrEmpty(state.StatusMessage) 
                            ? Localization.LicenseStrings.StatusExpiredTitle(UseRussian) 
                            : state.StatusMessage;
                    }
                    StatusDetailText.Foreground = new SolidColorBrush(Color.FromRgb(220, 38, 38));
                    ShowDeactivationPanel(false);
                    ShowActivationPanel(true);
                    break;

                case LicenseStatus.NotActivated:
                default:
                    StatusBadge.Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));
                    StatusBadge.BorderBrush = new SolidColorBrush(Color.FromRgb(221, 221, 221));
                    StatusText.Text = Localization.LicenseStrings.StatusNotActivatedTitle(UseRussian);
                    StatusText.Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34));
                    StatusDetailText.Text = Localization.LicenseStrings.StatusNotActivatedDetail(UseRussian);
                    StatusDetailText.Foreground = new SolidColorBrush(Color.FromRgb(85, 85, 85));
                    ShowDeactivationPanel(false);
                    ShowActivationPanel(true);
                    break;
            }

            // The key, email and device count are written only for Active; under other statuses
            // these fields keep whatever they showed before.
            if (state.Status == LicenseStatus.Active)
            {
                ActiveKeyText.Text = state.LicenseKey ?? "—";
                ActiveEmailText.Text = state.CustomerEmail ?? "—";
                ActiveDevicesText.Text = Localization.LicenseStrings.ActiveDevicesFormat(UseRussian, state.ActivationsUsed, state.MaxActivations);
            }

            // The device list appears only for the device-limit error code and when the state
            // holds at least one device.
            if (state.ErrorCode == "DEVICE_LIMIT_EXCEEDED" && state.Devices.Count > 0)
            {
                LimitExceededPanel.Visibility = Visibility.Visible;
                LimitExceededPromptText.Text = Localization.LicenseStrings.LimitExceededDevicesTitle(UseRussian);
                LimitExceededHintText.Text = Localization.LicenseStrings.LimitExceededHint(UseRussian);
                RenderActiveDevices(LimitExceededDevicesContainer, state.Devices);
            }
            else
            {
                LimitExceededPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void RenderActiveDevices(StackPanel container, IList<DeviceInfo> devices)
        {
            // The rows are rebuilt from scratch on each call, so repeated UpdateUI calls do not
            // pile up duplicate rows.
            container.Children.Clear();
            foreach (var device in devices)
            {
                // Each row is a two-column grid: a star-sized column for the name and badge, and
                // an auto-sized column for the activation date.
                var grid = new Grid { Margin = new Thickness(0, 3, 0, 3) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var leftPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                // FindResource looks up the brush key from this element outward and throws if no
                // resource has that key.
                var nameText = new TextBlock
                {
                    Text = device.MachineName,
                    FontSize = 12.0,
                    FontWeight = FontWeights.Medium,
                    Foreground = (Brush)FindResource("HubTextPrimaryBrush")
                };
                leftPanel.Children.Add(nameText);

                // Only the device flagged as current gets the extra badge after its name.
                if (device.IsCurrent)
                {
                    var currentBadge = new TextBlock
                    {
                        Text = " " + Localization.LicenseStrings.CurrentDeviceBadge(UseRussian),
                        FontSize = 11.0,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = new SolidColorBrush(Color.FromRgb(21, 128, 61)),
                        Margin = new Thickness(4, 0, 0, 0)
                    };
                    leftPanel.Children.Add(currentBadge);
                }

                Grid.SetColumn(leftPanel, 0);
                grid.Children.Add(leftPanel);

                // An ActivatedAt value that does not parse leaves the row without a date instead
                // of failing; a parsed value is shown as two-digit day and month and a four-digit
                // year, separated by dots.
                if (DateTimeOffset.TryParse(device.ActivatedAt, out var dt))
                {
                    var dateText = new TextBlock
                    {
                        Text = Localization.LicenseStrings.DeviceActivatedAt(UseRussian, dt.ToString("dd.MM.yyyy")),
                        FontSize = 11.0,
                        Foreground = (Brush)FindResource("HubTextMutedBrush"),
                        Margin = new Thickness(8, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    Grid.SetColumn(dateText, 1);
                    grid.Children.Add(dateText);
                }

                container.Children.Add(grid);
            }
        }

        private void ShowActivationPanel(bool show)
        {
            ActivationPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // During a trial the trial button is collapsed inside the shown panel; when the panel
            // is hidden, the button's own visibility is left as it was.
            if (show && _manager != null && _manager.State.Status == LicenseStatus.Trial)
                TrialButton.Visibility = Visibility.Collapsed;
            else if (show)
                TrialButton.Visibility = Visibility.Visible;
        }

        private void ShowDeactivationPanel(bool show)
        {
            DeactivationPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LicenseKeyInput_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter takes the same path as the Activate button, including the empty-key check.
                OnActivateClick(sender, new RoutedEventArgs());
            }
        }

        private async void OnActivateClick(object sender, RoutedEventArgs e)
        {
            if (_manager == null) return;

            // The key is trimmed, so a key of only spaces counts as empty.
            string key = LicenseKeyInput.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                // A blank key never reaches the manager; the error is stored as a code only, and
                // UI is redrawn directly in case no property-change notification follows.
                _manager.State.SetError("EMPTY_KEY");
                UpdateUI();
                return;
            }

            bool success = await _manager.ActivateAsync(key);
            if (success)
            {
                // The input is cleared only on success, so a rejected key stays in the box for
                // correction.
                LicenseKeyInput.Clear();
            }
        }

        private async void OnTrialClick(object sender, RoutedEventArgs e)
        {
            if (_manager == null) return;
            await _manager.StartTrialAsync();
        }

        private async void OnDeactivateClick(object sender, RoutedEventArgs e)
        {
            if (_manager == null) return;

            // The confirmation prompt receives the expiry date, which may be null; only Yes goes
            // on to deactivate, and No or closing the box does nothing.
            MessageBoxResult result = MessageBox.Show(
                Localization.LicenseStrings.DeactivateConfirmPrompt(UseRussian, _manager.State.ExpiresAt),
                Localization.LicenseStrings.DeactivateConfirmTitle(UseRussian),
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                await _manager.DeactivateAsync();
            }
        }
    }
}
