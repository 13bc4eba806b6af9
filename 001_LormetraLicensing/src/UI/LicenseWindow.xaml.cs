/*
 * Hosts the license control in a window and keeps the title, close button, website tooltip and
 * language toggle in step with the control's language. The toggle writes UseRussian to the
 * control. The control's LanguageChanged event refreshes the window and is re-raised to the
 * window's own subscribers. The manager is handed to the control once, during construction.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Lormetra.Licensing.Localization;

namespace Lormetra.Licensing.UI;

/// <summary>
/// Окно управления лицензией. Тонкая обёртка вокруг <see cref="LicenseControl"/>:
/// держит переключатель языка в шапке, делегирует бизнес-логику в UserControl.
/// </summary>
public partial class LicenseWindow : Window
{
    private readonly LicenseManager _manager;
    /// <summary>
    /// This is true only while UpdateLanguage sets the toggle from code, so OnLanguageToggleChanged
    /// ignores that change instead of writing UseRussian back.
    /// </summary>
    private bool _isUpdatingToggle;

    public bool UseRussian
    {
        get => LicenseControlElement.UseRussian;
        // Sets the control first and then refreshes the window text; this path does not itself
        // raise the window's LanguageChanged.
        set
        {
            LicenseControlElement.UseRussian = value;
            UpdateLanguage(value);
        }
    }

    public event EventHandler<bool>? LanguageChanged;

    public LicenseWindow(LicenseManager manager, bool useRussian = false)
    {
        _manager = manager ?? throw new ArgumentNullException(nameof(manager));
        InitializeComponent();

        // Проксируем событие из UserControl чтобы тулбар оставался в синхронизации
        LicenseControlElement.LanguageChanged += OnControlLanguageChanged;

        // The handler is attached before UseRussian is set, so any LanguageChanged raised during
        // the set reaches the window. UpdateLanguage still runs explicitly afterwards.
        LicenseControlElement.UseRussian = useRussian;
        LicenseControlElement.Initialize(_manager);
        UpdateLanguage(useRussian);
    }

    private void OnControlLanguageChanged(object? sender, bool isRussian)
    {
        UpdateLanguage(isRussian);
        LanguageChanged?.Invoke(this, isRussian);
    }

    private void UpdateLanguage(bool isRussian)
    {
        Title = LicenseStrings.WindowTitle(isRussian);
        CloseButton.Content = LicenseStrings.CloseButton(isRussian);
        WebsiteHyperlink.ToolTip = LicenseStrings.WebsiteTooltip(isRussian);

        _isUpdatingToggle = true;
        // finally clears the flag even if setting IsChecked throws, so later user clicks are not
        // ignored.
        try { LanguageToggle.IsChecked = isRussian; } finally { _isUpdatingToggle = false; }
    }

    private void OnLanguageToggleChanged(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingToggle) return;
        // A null IsChecked counts as English.
        UseRussian = LanguageToggle.IsChecked == true;
    }

    private void OnWebsiteRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            // UseShellExecute passes the link to the system's default handler; Handled is set only
            // after the launch succeeds.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true,
            });
            e.Handled = true;
        }
        catch
        {
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();
}
