/*
 * Exercises ConfigurationService, ConnectionService and FileStorageService over SandboxStorage.
 * The tests cover creating a configuration on a share and saving it under a version check. They
 * also cover loading with a fallback to the local cached copy and then to safe mode, filling in
 * policies a stored document lacks, and keeping this machine's pointer to the settings file.
 * NewService builds a fresh ConfigurationService each time, so a reread sees only what reached the
 * files and none of the state held in memory.
 */
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Services;

namespace Lormetra.ModelGuard.Tests;

public sealed class ConfigurationTests : IDisposable
{
    private readonly SandboxStorage _storage = new();

    public void Dispose() => _storage.Dispose();

    private ConfigurationService NewService() => new(_storage, new ConnectionService(_storage));

    private string SettingsPath => PathConstants.GetSettingsFilePath(_storage.Share);

    [Fact]
    public void Configuration_is_saved_and_loaded_through_the_file_storage_and_a_stale_save_is_refused()
    {
        // Creating the configuration also saves the connection file that the later NewService
        // calls rely on.
        Assert.True(NewService().CreateNewConfiguration(_storage.Share, @"CORP\admin").IsSuccess);

        ConfigurationService service = NewService();
        ConfigurationLoadResult loaded = service.Load();
        Assert.Equal(ConnectionState.Connected, loaded.State);
        ConfigurationDocument document = loaded.Document!;
        Assert.Equal(SettingsPath, service.ConfigurationPath);
        Assert.Equal(PathConstants.GetLogFilePath(_storage.Share), service.GetLogFilePath());
        // The list holds a padded path and an empty entry, and PolicyPresets is set to null. After
        // the round trip the path comes back trimmed, the empty entry is dropped and the presets
        // are empty.
        document.GetPolicy(PolicyIds.LoadFamilyApprovedPaths)!.Mode = PolicyMode.StrictBlock;
        document.GetPolicy(PolicyIds.LoadFamilyApprovedPaths)!.Parameters["approvedPaths"] = new List<string> { " /lib/families ", "" };
        document.PolicyPresets = null!;

        // expectedVersion 1 matches the stored version, so the save succeeds and the stored
        // version becomes 2.
        Assert.True(service.Save(document, expectedVersion: 1).IsSuccess);

        ConfigurationDocument reread = NewService().Load().Document!;
        PolicySettings policy = reread.GetPolicy(PolicyIds.LoadFamilyApprovedPaths)!;
        Assert.Equal((2, PolicyMode.StrictBlock), (reread.Version, policy.Mode));
        Assert.Equal(new[] { "/lib/families" }, policy.GetStringList("approvedPaths"));
        // No justification settings were set above; 15 and the requirement are what the reloaded
        // StrictBlock policy reports.
        Assert.Equal(15, policy.GetMinJustificationLength());
        Assert.True(policy.RequiresJustification());
        Assert.Empty(reread.PolicyPresets);

        // A writer still holding version 1 is refused and the file keeps version 2.
        ConfigurationSaveResult stale = service.Save(DefaultConfigurationFactory.CreateNew(@"CORP\other"), expectedVersion: 1);
        // The refusal is a conflict reported as the key ConfigErr_ConflictReload, not as display
        // text.
        Assert.Equal((false, true, "ConfigErr_ConflictReload"), (stale.IsSuccess, stale.IsConflict, stale.ErrorMessage));
        Assert.Equal(2, NewService().Load().Document!.Version);
        // Neither the accepted atomic write nor the refused one leaves a .tmp file in the
        // read-only config folder.
        Assert.Empty(Directory.GetFiles(PathConstants.GetReadOnlyConfigFolderPath(_storage.Share), "*.tmp"));
    }

    [Fact]
    public void Load_falls_back_to_the_cache_then_to_safe_mode()
    {
        ConfigurationService unconfigured = NewService();
        // With no connection file, Load reports NotConfigured and Save refuses with
        // ConfigErr_PathNotSet.
        Assert.Equal(ConnectionState.NotConfigured, unconfigured.Load().State);
        Assert.Equal("ConfigErr_PathNotSet", unconfigured.Save(new ConfigurationDocument(), 1).ErrorMessage);

        Assert.True(NewService().CreateNewConfiguration(_storage.Share, @"CORP\admin").IsSuccess);
        // Only the shared settings file goes; the copy at CachedSettingsFilePath stays, so Load
        // serves it with a network-unavailable key.
        File.Delete(SettingsPath);

        ConfigurationService service = NewService();
        ConfigurationLoadResult cached = service.Load();
        Assert.Equal((ConnectionState.CachedConfiguration, "ConfigErr_NetworkUnavailableUsingCache"), (cached.State, cached.ErrorMessage));
        Assert.Equal(@"CORP\admin", Assert.Single(cached.Document!.Administrators));
        // A document served from the cache cannot be saved while the shared file is missing.
        Assert.Equal("ConfigErr_FileNotFound", service.Save(cached.Document, 1).ErrorMessage);

        _storage.DeleteFile(PathConstants.CachedSettingsFilePath);
        // With neither the shared file nor the cache, Load falls back to SafeMode and Current is
        // null.
        ConfigurationLoadResult safe = service.Load();
        Assert.Equal((ConnectionState.SafeMode, "ConfigErr_UnavailableNoCache"), (safe.State, safe.ErrorMessage));
        Assert.Null(service.Current);
    }

    [Fact]
    public void Loaded_documents_get_every_policy_and_need_an_id()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        // The connection file is written directly, so the settings file holds only the JSON this
        // test writes.
        new ConnectionService(_storage).SaveConfigurationPath(SettingsPath);
        // The stored document lists one policy. Load adds the rest so there is one per id in
        // PolicyIds.All, and the added ones are Disabled.
        File.WriteAllText(SettingsPath, "{\"configurationId\":\"c1\",\"version\":7,\"policies\":[{\"id\":\"IMPORT-CAD\",\"mode\":\"Justify\"}]}");

        ConfigurationDocument document = NewService().Load().Document!;
        Assert.Equal(PolicyIds.All.Count, document.Policies.Count);
        Assert.Equal(PolicyMode.Justify, document.GetPolicy(PolicyIds.ImportCad)!.Mode);
        Assert.Equal(PolicyMode.Disabled, document.GetPolicy(PolicyIds.ExplodeCad)!.Mode);

        // A blank configurationId makes the document invalid. With the cache removed there is
        // nothing to fall back to, so Load reports SafeMode.
        File.WriteAllText(SettingsPath, "{\"configurationId\":\" \",\"version\":8}");
        _storage.DeleteFile(PathConstants.CachedSettingsFilePath);
        Assert.Equal(ConnectionState.SafeMode, NewService().Load().State);
    }

    [Fact]
    public void Connection_settings_point_this_machine_at_a_settings_file()
    {
        ConnectionService connection = new(_storage);
        Assert.False(connection.IsConfigured());

        connection.SaveConfigurationPath(SettingsPath);
        Assert.True(connection.IsConfigured());
        Assert.Equal(SettingsPath, new ConnectionService(_storage).GetConfigurationPath());
        // The connection file stores the path under a configurationPath property.
        Assert.Contains("\"configurationPath\"", _storage.ReadAllText(PathConstants.ConnectionFilePath));

        // Unparseable JSON, a JSON null and a blank path are each read as no path, not as an
        // exception.
        foreach (string broken in new[] { "{not json", "null", "{\"configurationPath\":\"  \"}" })
        {
            _storage.WriteAllText(PathConstants.ConnectionFilePath, broken);
            Assert.Null(connection.GetConfigurationPath());
        }

        connection.Clear();
        Assert.False(_storage.FileExists(PathConstants.ConnectionFilePath));
    }

    [Fact]
    public void File_storage_replaces_whole_files_and_never_overwrites_on_create_new()
    {
        FileStorageService files = new();
        string folder = Path.Combine(_storage.Root, "files");
        string path = Path.Combine(folder, "a.json");
        files.EnsureDirectory(folder);

        // TryCreateNew writes only when the file is absent. It returns false instead of throwing
        // when the file already exists or its folder is missing.
        Assert.True(files.TryCreateNew(path, "first"));
        Assert.False(files.TryCreateNew(path, "second"));
        Assert.False(files.TryCreateNew(Path.Combine(folder, "missing", "b.json"), "x"));
        files.WriteAllTextAtomic(path, "replaced");

        Assert.Equal("replaced", files.ReadAllText(path));
        Assert.Equal(new[] { path }, files.GetFiles(folder, "*"));
        // GetFiles on a missing folder gives an empty list, but WriteAllTextAtomic into one throws
        // an IOException. Either way a.json stays the only file in the folder.
        Assert.Empty(files.GetFiles(Path.Combine(folder, "missing"), "*.json"));
        Assert.ThrowsAny<IOException>(() => files.WriteAllTextAtomic(Path.Combine(folder, "missing", "c.json"), "x"));
        Assert.Single(Directory.GetFiles(folder));
    }
}
