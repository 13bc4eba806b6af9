/*
 * Contract for loading, saving and creating the shared configuration, exposing the last loaded
 * document, its connection state and its paths. Save takes the version the caller edited, so a
 * file changed since then is reported as a conflict instead of being overwritten.
 */
using System;
using Lormetra.ModelGuard.Core.Configuration;

namespace Lormetra.ModelGuard.Core.Services;

public interface IConfigurationService
{
    ConfigurationDocument? Current { get; }

    ConnectionState State { get; }

    string? ConfigurationPath { get; }

    string? ConfigurationRootPath { get; }

    DateTime? LastLoadedUtc { get; }

    ConfigurationLoadResult Load();

    ConfigurationLoadResult ReloadFromNetwork();

    ConfigurationSaveResult Save(ConfigurationDocument document, int expectedVersion);

    ConfigurationSaveResult CreateNewConfiguration(string folderPath, string administratorUserName);

    bool ValidateConfigurationFile(string configurationPath, out string? errorMessage);

    bool TestRuntimeWriteAccess(string rootFolderPath, out string? errorMessage);

    string GetClientsFolderPath();

    string GetLogFilePath();
}
