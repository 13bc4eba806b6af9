/*
 * Runs the two setup paths of the setup window against ConnectionService and ConfigurationService
 * over SandboxStorage: creating a new configuration on a share, and connecting to an existing one.
 * Creating lays out the share's two folders and a runtime clients folder, writes a version 1
 * document with the given admin and every policy disabled, and saves the connection and a local
 * cache. It refuses an existing settings file or a folder it cannot write. Connecting is
 * ValidateConfigurationFile, then TestRuntimeWriteAccess, then SaveConfigurationPath. A last test
 * ties the built assembly's name to the launch path.
 */
using System.Reflection;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Localization;
using Lormetra.ModelGuard.Core.Services;

namespace Lormetra.ModelGuard.Tests;

/// <summary>
/// The window (MainWindow.xaml.cs) is WPF and can't open here. Its two buttons hand the chosen
/// folder to the Core services it builds in its constructor; these tests build them the same way,
/// over the real FileStorageService (the machine and user roots moved into a temp folder), and
/// check what the window would show: a ConfigErr_ key it looks up in the English catalog.
/// </summary>
public sealed class InitialConfigurationTests : IDisposable
{
    private const string Admin = @"CORP\bim.manager";
    private readonly SandboxStorage _storage = new();
    private readonly ConnectionService _connectionService;
    private readonly ConfigurationService _configurationService;

    /// <summary>
    /// Both services share one storage and one ConnectionService. Some tests also build fresh
    /// services over the same storage, so they see only what was written to files.
    /// </summary>
    public InitialConfigurationTests()
    {
        _connectionService = new ConnectionService(_storage);
        _configurationService = new ConfigurationService(_storage, _connectionService);
    }

    public void Dispose() => _storage.Dispose();

    private string Share => _storage.Share;

    private string SettingsPath => PathConstants.GetSettingsFilePath(Share);

    [Fact]
    public void Create_new_configuration_builds_the_shared_folder_and_connects_this_machine()
    {
        ConfigurationSaveResult result = _configurationService.CreateNewConfiguration(Share, Admin);

        Assert.True(result.IsSuccess, result.ErrorMessage);
        // The share holds exactly the two numbered folders. The runtime folder holds only the
        // clients folder and no files.
        Assert.Equal(new[] { "01_Config_ReadOnly", "02_Runtime_ReadWrite" }, Directory.GetDirectories(Share).Select(Path.GetFileName).Order());
        string runtime = PathConstants.GetReadWriteRuntimeFolderPath(Share);
        Assert.Equal(new[] { PathConstants.GetClientsFolderPath(Share) }, Directory.GetDirectories(runtime));
        Assert.Empty(Directory.GetFiles(runtime));
        ConfigurationDocument document = ConfigurationJsonSerializer.Deserialize<ConfigurationDocument>(File.ReadAllText(SettingsPath));
        // A new document starts at version 1 with schema version 2, and UpdatedBy is the creating
        // admin.
        Assert.Equal((1, 2, Admin), (document.Version, document.SchemaVersion, document.UpdatedBy));
        Assert.Equal(Admin, Assert.Single(document.Administrators));
        // Policies come in the order of PolicyIds.All, and every one is Disabled.
        Assert.Equal(PolicyIds.All, document.Policies.Select(p => p.Id));
        Assert.All(document.Policies, p => Assert.Equal(PolicyMode.Disabled, p.Mode));
        Assert.Equal(SettingsPath, new ConnectionService(_storage).GetConfigurationPath());
        Assert.True(_storage.FileExists(PathConstants.CachedSettingsFilePath));

        // Revit's next start (a fresh service) finds the configuration through the connection file.
        ConfigurationService addIn = new(_storage, new ConnectionService(_storage));
        Assert.Equal(ConnectionState.Connected, addIn.Load().State);
        Assert.Equal(document.ConfigurationId, addIn.Current!.ConfigurationId);
    }

    [Fact]
    public void A_second_run_keeps_the_existing_configuration()
    {
        Assert.True(_configurationService.CreateNewConfiguration(Share, Admin).IsSuccess);
        string before = File.ReadAllText(SettingsPath);

        // A second create from fresh services with another admin must fail and leave the file's
        // text unchanged.
        ConfigurationSaveResult again = new ConfigurationService(_storage, new ConnectionService(_storage))
            .CreateNewConfiguration(Share, @"CORP\someone.else");

        Assert.Equal((false, "ConfigErr_ConfigurationAlreadyExists"), (again.IsSuccess, again.ErrorMessage));
        Assert.True(UiStringCatalog.English.ContainsKey(again.ErrorMessage!));
        Assert.Equal(before, File.ReadAllText(SettingsPath));
    }

    [Fact]
    public void An_existing_newer_configuration_is_refused_for_creation_and_can_be_connected_to()
    {
        Directory.CreateDirectory(PathConstants.GetReadOnlyConfigFolderPath(Share));
        ConfigurationDocument newer = DefaultConfigurationFactory.CreateNew(@"CORP\first.admin");
        // The existing document has a higher version than a new document's 1. Creation still
        // refuses, and a load after connecting reports 5.
        newer.Version = 5;
        string json = ConfigurationJsonSerializer.Serialize(newer);
        File.WriteAllText(SettingsPath, json);

        Assert.Equal("ConfigErr_ConfigurationAlreadyExists", _configurationService.CreateNewConfiguration(Share, Admin).ErrorMessage);
        Assert.Equal(json, File.ReadAllText(SettingsPath));
        // The refused create leaves this machine unconnected.
        Assert.False(_connectionService.IsConfigured());

        // "Connect to existing" on the same folder: validate, probe the runtime folder, save the connection.
        Assert.True(_configurationService.ValidateConfigurationFile(SettingsPath, out _));
        Assert.True(_configurationService.TestRuntimeWriteAccess(Share, out _));
        _connectionService.SaveConfigurationPath(SettingsPath);
        Assert.Equal(5, new ConfigurationService(_storage, _connectionService).Load().Document!.Version);
        // Only the read-only config folder was created by hand, yet the clients folder exists
        // after the connect steps and the load.
        Assert.True(Directory.Exists(PathConstants.GetClientsFolderPath(Share)));
    }

    [Fact]
    public void A_folder_that_cannot_be_written_is_refused_and_nothing_is_connected()
    {
        Directory.CreateDirectory(Share);
        // A file stands where the runtime folder must go, so it can't be created (this holds for root too).
        File.WriteAllText(PathConstants.GetReadWriteRuntimeFolderPath(Share), "");

        // The failure comes before the settings file is written, the connection is saved or
        // Current is set.
        ConfigurationSaveResult created = _configurationService.CreateNewConfiguration(Share, Admin);

        Assert.False(created.IsSuccess);
        Assert.False(string.IsNullOrWhiteSpace(created.ErrorMessage));
        Assert.False(File.Exists(SettingsPath));
        Assert.False(_connectionService.IsConfigured());
        Assert.Null(_configurationService.Current);
        Assert.False(_configurationService.TestRuntimeWriteAccess(Share, out string? probeError));
        Assert.False(string.IsNullOrWhiteSpace(probeError));
        // A blank share path is refused with ConfigErr_PathNotSet.
        Assert.False(_configurationService.TestRuntimeWriteAccess(" ", out probeError));
        Assert.Equal("ConfigErr_PathNotSet", probeError);
    }

    [Theory]
    [InlineData(null, "ConfigErr_FileNotFound")]
    [InlineData("{ not json", "ConfigErr_FormatInvalid")]
    [InlineData("{\"configurationId\":\"  \",\"version\":3}", "ConfigErr_IdMissing")]
    public void Connecting_to_a_folder_without_a_valid_configuration_is_refused(string? content, string expected)
    {
        // With null content nothing is created, so the settings path does not exist.
        if (content != null)
        {
            Directory.CreateDirectory(PathConstants.GetReadOnlyConfigFolderPath(Share));
            File.WriteAllText(SettingsPath, content);
        }

        // A missing file, unparseable JSON and a blank configurationId each map to their own key,
        // and the window can look each one up in the English catalog.
        Assert.False(_configurationService.ValidateConfigurationFile(SettingsPath, out string? error));
        Assert.Equal(expected, error);
        Assert.True(UiStringCatalog.English.ContainsKey(error!));
    }

    [Fact]
    public void The_program_is_built_under_the_name_the_add_in_launches()
    {
        // The InitialConfiguration assembly is read from the test output folder. Its name must
        // equal the file name in InitialConfigurationExePath, the path the add-in launches.
        string built = Path.Combine(AppContext.BaseDirectory, "Lormetra.ModelGuard.InitialConfiguration.dll");

        Assert.Equal(Path.GetFileNameWithoutExtension(PathConstants.InitialConfigurationExePath), AssemblyName.GetAssemblyName(built).Name);
    }
}
