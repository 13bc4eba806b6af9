/*
 * Persists which configuration file this machine uses, as a small JSON file at a fixed local path
 * holding one ConfigurationPath value. Reading treats a missing, unparseable or blank entry as not
 * configured, and it logs read exceptions instead of throwing. Saving creates the local folder and
 * writes atomically, and Clear deletes the file.
 */
using System;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Diagnostics;

namespace Lormetra.ModelGuard.Core.Services;

public sealed class ConnectionService : IConnectionService
{
    private readonly IFileStorageService _fileStorage;

    public ConnectionService(IFileStorageService fileStorage)
    {
        _fileStorage = fileStorage;
    }

    public bool IsConfigured()
    {
        return !string.IsNullOrWhiteSpace(GetConfigurationPath());
    }

    public string? GetConfigurationPath()
    {
        try
        {
            if (!_fileStorage.FileExists(PathConstants.ConnectionFilePath))
            {
                return null;
            }
            if (!ConfigurationJsonSerializer.TryDeserialize<ConnectionSettings>(_fileStorage.ReadAllText(PathConstants.ConnectionFilePath), out var connect))
            {
                return null;
            }
            // A whitespace-only stored path comes back as null, so IsConfigured and the
            // configuration service treat it as absent.
            return string.IsNullOrWhiteSpace(connect?.ConfigurationPath) ? null : connect.ConfigurationPath;
        }
        catch (Exception ex)
        {
            CoreLog.Report(ex, PathConstants.ConnectionFilePath);
            return null;
        }
    }

    /// <summary>
    /// Unlike GetConfigurationPath, this lets exceptions propagate to the caller.
    /// </summary>
    public void SaveConfigurationPath(string configurationPath)
    {
        _fileStorage.EnsureDirectory(PathConstants.LocalRoot);
        ConnectionSettings value = new ConnectionSettings
        {
            ConfigurationPath = configurationPath
        };
        string content = ConfigurationJsonSerializer.Serialize(value);
        _fileStorage.WriteAllTextAtomic(PathConstants.ConnectionFilePath, content);
    }

    public void Clear()
    {
        _fileStorage.DeleteFile(PathConstants.ConnectionFilePath);
    }
}
