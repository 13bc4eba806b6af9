/*
 * Loads, saves and creates the shared configuration document, and keeps the latest outcome in
 * Current, State and the path properties. Load takes the path from the connection service and
 * tries the configured file, then the local cache, then the legacy cache; if all fail it falls
 * into safe mode. Save uses the file's Version as an optimistic lock and writes atomically. Each
 * successful load from the configured file, save or create also refreshes the local cache. Load,
 * Save and CreateNewConfiguration share one lock, so their state updates do not interleave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Diagnostics;

namespace Lormetra.ModelGuard.Core.Services;

public sealed class ConfigurationService : IConfigurationService
{
    /// <summary>
    /// Held by Load, Save and CreateNewConfiguration only; ValidateConfigurationFile,
    /// TestRuntimeWriteAccess and the path getters run without it.
    /// </summary>
    private readonly object _sync;
    private IFileStorageService _fileStorage;
    private IConnectionService _connectionService;
    /// <summary>
    /// JSON this instance last wrote to the cache file, used to skip rewriting identical content.
    /// </summary>
    private string? _lastCachedJson;

    public ConfigurationService(IFileStorageService fileStorage, IConnectionService connectionService)
    {
        _fileStorage = fileStorage;
        _connectionService = connectionService;
        _sync = new object();
    }

    public ConfigurationDocument? Current { get; private set; }

    public ConnectionState State { get; private set; }

    public string? ConfigurationPath { get; private set; }

    public string? ConfigurationRootPath { get; private set; }

    public DateTime? LastLoadedUtc { get; private set; }

    public ConfigurationLoadResult Load()
    {
        lock (_sync)
        {
            return LoadCore();
        }
    }

    private ConfigurationLoadResult LoadCore()
    {
        // With no saved path, every state property except LastLoadedUtc is cleared and
        // NotConfigured is returned without a document.
        string? configurationPath = _connectionService.GetConfigurationPath();
        if (string.IsNullOrWhiteSpace(configurationPath))
        {
            State = ConnectionState.NotConfigured;
            Current = null;
            ConfigurationPath = null;
            ConfigurationRootPath = null;
            return new ConfigurationLoadResult
            {
                State = ConnectionState.NotConfigured
            };
        }
        ConfigurationPath = configurationPath;
        ConfigurationRootPath = PathConstants.GetConfigurationRootPath(configurationPath);
        // A parse failure and a missing ConfigurationId both count as failure here and send
        // control on to the cache fallback.
        if (TryLoadFromPath(configurationPath, out var document) && document != null)
        {
            Current = document;
            State = ConnectionState.Connected;
            CacheDocument(document);
            LastLoadedUtc = DateTime.UtcNow;
            return new ConfigurationLoadResult
            {
                Document = document,
                State = ConnectionState.Connected,
                ConfigurationPath = configurationPath
            };
        }
        // The legacy cache is read only when the current cache file is missing, unparseable or
        // lacks an id. A cached document is not written to the cache again. ConfigurationPath
        // still names the unreachable file, so a later Save targets it and fails while it is
        // missing.
        if ((TryLoadFromPath(PathConstants.CachedSettingsFilePath, out var cachedDocument) || TryLoadFromPath(PathConstants.LegacyCachedSettingsFilePath, out cachedDocument)) && cachedDocument != null)
        {
            Current = cachedDocument;
            State = ConnectionState.CachedConfiguration;
            LastLoadedUtc = DateTime.UtcNow;
            return new ConfigurationLoadResult
            {
                Document = cachedDocument,
                State = ConnectionState.CachedConfiguration,
                ConfigurationPath = configurationPath,
                ErrorMessage = "ConfigErr_NetworkUnavailableUsingCache"
            };
        }
        // Safe mode keeps both path properties but clears Current; LastLoadedUtc keeps its
        // previous value.
        Current = null;
        State = ConnectionState.SafeMode;
        return new ConfigurationLoadResult
        {
            State = ConnectionState.SafeMode,
            ConfigurationPath = configurationPath,
            ErrorMessage = "ConfigErr_UnavailableNoCache"
        };
    }

    /// <summary>
    /// Runs exactly the same steps as Load.
    /// </summary>
    public ConfigurationLoadResult ReloadFromNetwork()
    {
        return Load();
    }

    public ConfigurationSaveResult Save(ConfigurationDocument document, int expectedVersion)
    {
        lock (_sync)
        {
            return SaveCore(document, expectedVersion);
        }
    }

    private ConfigurationSaveResult SaveCore(ConfigurationDocument document, int expectedVersion)
    {
        if (string.IsNullOrWhiteSpace(ConfigurationPath))
        {
            return ConfigurationSaveResult.Failed("ConfigErr_PathNotSet");
        }
        if (!_fileStorage.FileExists(ConfigurationPath))
        {
            return ConfigurationSaveResult.Failed("ConfigErr_FileNotFound");
        }
        ConfigurationSaveResult result;
        try
        {
            ConfigurationDocument? current;
            // The file is reread and its Version must equal expectedVersion, the version the
            // caller edited. Example: the caller loaded version 4 and the file is still 4, so the
            // document is saved as 5. If another client already saved 5, Conflict is returned and
            // nothing is written.
            bool parsed = ConfigurationJsonSerializer.TryDeserialize<ConfigurationDocument>(_fileStorage.ReadAllText(ConfigurationPath), out current);
            if (!parsed || current == null)
            {
                result = ConfigurationSaveResult.Failed("ConfigErr_UnableReadCurrent");
            }
            else if (current.Version != expectedVersion)
            {
                result = ConfigurationSaveResult.Conflict("ConfigErr_ConflictReload");
            }
            else
            {
                // The caller's own document object is changed in place: new version, timestamp, a
                // schema floor of 2 and a non-null preset list, all set before serializing.
                document.Version = current.Version + 1;
                document.UpdatedAtUtc = DateTime.UtcNow;
                if (document.SchemaVersion < 2)
                {
                    document.SchemaVersion = 2;
                }
                document.PolicyPresets ??= new List<PolicyPreset>();
                string content = ConfigurationJsonSerializer.Serialize(document);
                // Current, State and the cache change only after the atomic write returns, so a
                // failed write leaves them on the previous document.
                _fileStorage.WriteAllTextAtomic(ConfigurationPath, content);
                Current = document;
                State = ConnectionState.Connected;
                CacheDocument(document);
                LastLoadedUtc = DateTime.UtcNow;
                result = ConfigurationSaveResult.Success();
            }
        }
        catch (Exception ex)
        {
            CoreLog.Report(ex, ConfigurationPath);
            // Exceptions produce Failed with the raw exception message instead of a message key.
            result = ConfigurationSaveResult.Failed(ex.Message);
        }

        return result;
    }

    public ConfigurationSaveResult CreateNewConfiguration(string folderPath, string administratorUserName)
    {
        lock (_sync)
        {
            return CreateNewConfigurationCore(folderPath, administratorUserName);
        }
    }

    private ConfigurationSaveResult CreateNewConfigurationCore(string folderPath, string administratorUserName)
    {
        // An existing settings file in the folder is never overwritten; Failed is returned before
        // anything is created.
        if (_fileStorage.FileExists(PathConstants.GetSettingsFilePath(folderPath)))
        {
            return ConfigurationSaveResult.Failed("ConfigErr_ConfigurationAlreadyExists");
        }
        try
        {
            // Folders are created first, then the new document is written, then runtime write
            // access is probed. A failed probe returns Failed but leaves the folders and settings
            // file on disk and the connection path unchanged.
            _fileStorage.EnsureDirectory(folderPath);
            string readOnlyConfigFolderPath = PathConstants.GetReadOnlyConfigFolderPath(folderPath);
            string readWriteRuntimeFolderPath = PathConstants.GetReadWriteRuntimeFolderPath(folderPath);
            string clientsFolderPath = PathConstants.GetClientsFolderPath(folderPath);
            _fileStorage.EnsureDirectory(readOnlyConfigFolderPath);
            _fileStorage.EnsureDirectory(readWriteRuntimeFolderPath);
            _fileStorage.EnsureDirectory(clientsFolderPath);
            string settingsFilePath = PathConstants.GetSettingsFilePath(folderPath);
            ConfigurationDocument configurationDocument = DefaultConfigurationFactory.CreateNew(administratorUserName);
            string content = ConfigurationJsonSerializer.Serialize(configurationDocument);
            _fileStorage.WriteAllTextAtomic(settingsFilePath, content);
            if (!TestRuntimeWriteAccess(folderPath, out string? errorMessage))
            {
                return ConfigurationSaveResult.Failed(errorMessage ?? "ConfigErr_RuntimeWriteAccessDenied");
            }
            // The connection path is saved before any in-memory state changes, so if saving it
            // throws, the service state stays as it was and Failed is returned.
            _connectionService.SaveConfigurationPath(settingsFilePath);
            ConfigurationPath = settingsFilePath;
            ConfigurationRootPath = folderPath;
            Current = configurationDocument;
            State = ConnectionState.Connected;
            CacheDocument(configurationDocument);
            LastLoadedUtc = DateTime.UtcNow;
            return ConfigurationSaveResult.Success();
        }
        catch (Exception ex)
        {
            CoreLog.Report(ex, folderPath);
            return ConfigurationSaveResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Checks only that the file exists, parses and has a non-blank ConfigurationId; service state
    /// and the cache are left untouched.
    /// </summary>
    public bool ValidateConfigurationFile(string configurationPath, out string? errorMessage)
    {
        errorMessage = null;
        if (!_fileStorage.FileExists(configurationPath))
        {
            errorMessage = "ConfigErr_FileNotFound";
            return false;
        }
        try
        {
            ConfigurationDocument? document;
            bool parsed = ConfigurationJsonSerializer.TryDeserialize<ConfigurationDocument>(_fileStorage.ReadAllText(configurationPath), out document);
            if (!parsed || document == null)
            {
                errorMessage = "ConfigErr_FormatInvalid";
                return false;
            }
            if (string.IsNullOrWhiteSpace(document.ConfigurationId))
            {
                errorMessage = "ConfigErr_IdMissing";
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Creates the runtime and clients folders when absent, then writes and deletes a uniquely
    /// named probe file in the runtime folder. A failing delete is only logged and still returns
    /// true.
    /// </summary>
    public bool TestRuntimeWriteAccess(string rootFolderPath, out string? errorMessage)
    {
        errorMessage = null;
        if (string.IsNullOrWhiteSpace(rootFolderPath))
        {
            errorMessage = "ConfigErr_PathNotSet";
            return false;
        }
        try
        {
            string readWriteRuntimeFolderPath = PathConstants.GetReadWriteRuntimeFolderPath(rootFolderPath);
            if (!_fileStorage.DirectoryExists(readWriteRuntimeFolderPath))
            {
                _fileStorage.EnsureDirectory(readWriteRuntimeFolderPath);
            }
            string clientsFolderPath = PathConstants.GetClientsFolderPath(rootFolderPath);
            if (!_fileStorage.DirectoryExists(clientsFolderPath))
            {
                _fileStorage.EnsureDirectory(clientsFolderPath);
            }
            string path = Path.Combine(readWriteRuntimeFolderPath, $".probe_{Guid.NewGuid():N}.tmp");
            try
            {
                _fileStorage.WriteAllText(path, "probe");
            }
            finally
            {
                try
                {
                    _fileStorage.DeleteFile(path);
                }
                catch (Exception ex)
                {
                    CoreLog.Report(ex, path);
                }
            }
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            // Access denial maps to a message key; other exceptions pass their message through.
            errorMessage = "ConfigErr_RuntimeWriteAccessDenied";
            return false;
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Both path getters return an empty string while no root path is known, such as before a load
    /// or after NotConfigured.
    /// </summary>
    public string GetClientsFolderPath()
    {
        return !string.IsNullOrWhiteSpace(ConfigurationRootPath) ? PathConstants.GetClientsFolderPath(ConfigurationRootPath!) : string.Empty;
    }

    public string GetLogFilePath()
    {
        return !string.IsNullOrWhiteSpace(ConfigurationRootPath) ? PathConstants.GetLogFilePath(ConfigurationRootPath!) : string.Empty;
    }

    /// <summary>
    /// Returns true only for an existing file that parses and has a non-blank ConfigurationId,
    /// after EnsureAllPolicies fills in missing policies. When the id is missing, the out document
    /// is still set, but callers ignore it because false is returned.
    /// </summary>
    private bool TryLoadFromPath(string path, out ConfigurationDocument? document)
    {
        document = null;
        if (!_fileStorage.FileExists(path))
        {
            return false;
        }
        try
        {
            string json = _fileStorage.ReadAllText(path);
            bool parsed = ConfigurationJsonSerializer.TryDeserialize<ConfigurationDocument>(json, out document);
            if (parsed && document != null)
            {
                if (string.IsNullOrWhiteSpace(document.ConfigurationId))
                {
                    return false;
                }
                DefaultConfigurationFactory.EnsureAllPolicies(document);
                return true;
            }
        }
        catch (Exception ex)
        {
            CoreLog.Report(ex, path);
            document = null;
        }
        return false;
    }

    /// <summary>
    /// Skips the write when the JSON equals the last cached JSON and the cache file still exists.
    /// Any exception is logged and never propagates, so caching cannot fail a load, save or create.
    /// </summary>
    private void CacheDocument(ConfigurationDocument document)
    {
        try
        {
            string value = ConfigurationJsonSerializer.Serialize(document);
            if (string.Equals(value, _lastCachedJson, StringComparison.Ordinal) && _fileStorage.FileExists(PathConstants.CachedSettingsFilePath))
            {
                return;
            }
            _fileStorage.EnsureDirectory(PathConstants.CacheFolderPath);
            _fileStorage.WriteAllTextAtomic(PathConstants.CachedSettingsFilePath, value);
            _lastCachedJson = value;
        }
        catch (Exception ex)
        {
            CoreLog.Report(ex, PathConstants.CachedSettingsFilePath);
        }
    }
}
