/*
 * Runs the setup window, which either creates a shared configuration under a chosen root or
 * connects this computer to an existing one. Creation passes the root to the configuration
 * service, with the current Windows user as the first administrator. Connecting checks, in order,
 * that the settings file exists, that it validates and that the runtime folder is writable, and
 * only then saves the settings path through the connection service. Both services share one file
 * storage instance. Service error codes are shown as English text when the catalog has them.
 */
using System.Windows;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Localization;
using Lormetra.ModelGuard.Core.Services;
using Microsoft.Win32;

namespace Lormetra.ModelGuard.InitialConfiguration;

public partial class MainWindow : Window
{
    private readonly IFileStorageService _fileStorage = new FileStorageService();
    private readonly IConnectionService _connectionService;
    private readonly IConfigurationService _configurationService;

    public MainWindow()
    {
        InitializeComponent();

        // The configuration service takes the connection service, so the connection service must
        // be built first.
        _connectionService = new ConnectionService(_fileStorage);
        _configurationService = new ConfigurationService(_fileStorage, _connectionService);
    }

    private void CreateNew_OnClick(object sender, RoutedEventArgs e)
    {
        OpenFolderDialog dialog = new()
        {
            Title = "Select configuration folder"
        };

        // ShowDialog returns a nullable bool, and cancelling or closing the dialog gives false, so
        // anything other than true leaves without doing anything.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        string administrator = DefaultConfigurationFactory.GetCurrentUserName();
        ConfigurationSaveResult result = _configurationService.CreateNewConfiguration(dialog.FolderName, administrator);

        if (result.IsSuccess)
        {
            StatusText.Text = "Configuration created with 01_Config_ReadOnly and 02_Runtime_ReadWrite. Restart Revit to continue.";
            System.Windows.MessageBox.Show(
                "Configuration created successfully!\n\nYou have been assigned as the first administrator.\n\nIT permissions reminder:\n" +
                "• 01_Config_ReadOnly: Read-only for users (Write for BIM admins)\n" +
                "• 02_Runtime_ReadWrite: Modify (Read & Write) for all users\n\nRestart Revit to continue.",
                "Lormetra ModelGuard",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        else
        {
            // Only a null error falls back to the generic text; a blank error is shown as it is.
            string message = ResolveMessage(result.ErrorMessage) ?? "Unable to create configuration.";
            StatusText.Text = message;
            System.Windows.MessageBox.Show(
                message,
                "Lormetra ModelGuard",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }

    private void ConnectExisting_OnClick(object sender, RoutedEventArgs e)
    {
        OpenFolderDialog dialog = new()
        {
            Title = "Select configuration folder"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // Only the expected layout is found, with the settings file inside
        // root\01_Config_ReadOnly. Picking the read-only folder itself therefore fails this check.
        string configurationPath = PathConstants.GetSettingsFilePath(dialog.FolderName);
        if (!_fileStorage.FileExists(configurationPath))
        {
            StatusText.Text = $"{PathConstants.SettingsFileName} was not found in '{PathConstants.ReadOnlyConfigFolderName}'.";
            return;
        }

        // Each check returns early and leaves the status text set, so later checks run only once
        // earlier ones pass.
        if (!_configurationService.ValidateConfigurationFile(configurationPath, out string validationError))
        {
            StatusText.Text = ResolveMessage(validationError) ?? "Invalid configuration file.";
            return;
        }

        // The write test takes the chosen root rather than the settings file path.
        if (!_configurationService.TestRuntimeWriteAccess(dialog.FolderName, out string runtimeError))
        {
            StatusText.Text = ResolveMessage(runtimeError)
                ?? "Write access denied for folder '02_Runtime_ReadWrite'. Ensure network Share permission is set to 'Change' and NTFS permission is set to 'Modify'.";
            return;
        }

        try
        {
            // Saving can throw, for example when access is denied. The window then stays open so
            // that another folder or user account can be tried.
            _connectionService.SaveConfigurationPath(configurationPath);
        }
        catch (Exception ex)
        {
            string message = $"Could not save the connection on this computer: {ex.Message}\n\n" +
                             "Run Initial Configuration as the user who configured this computer, or as an administrator.";
            StatusText.Text = message;
            System.Windows.MessageBox.Show(message, "Lormetra ModelGuard", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        Close();
        System.Windows.MessageBox.Show(
            "ModelGuard rules have been connected successfully.\nRestart Revit to apply them.",
            "Lormetra ModelGuard",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    /// <summary>
    /// Only strings starting with ConfigErr_ are looked up, and only in the English catalog.
    /// Unknown codes and ordinary messages pass through unchanged, and null or blank input is
    /// returned as it is.
    /// </summary>
    private static string? ResolveMessage(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return message;
        }

        if (message.StartsWith("ConfigErr_", StringComparison.Ordinal)
            && UiStringCatalog.English.TryGetValue(message, out string? translated))
        {
            return translated;
        }

        return message;
    }
}
