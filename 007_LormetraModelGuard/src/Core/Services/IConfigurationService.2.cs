/*
 * Declares the contract for loading, reloading from the network, saving and creating a
 * configuration document, and exposes the current document, connection state and paths. Save takes
 * the version the caller expects to replace, and both validation methods report failure through a
 * bool plus an out message.
 */
using System;
using Lormetra.ModelGuard.Core.Configuration;

namespace Lormetra.ModelGuard.Core.Services;

public interface IConfigurationService
{
    ConfigurationDocument Current { get; }

    ConnectionState State { get; }

    string ConfigurationPath { get; }

    string ConfigurationRootPath { get; }

    DateTime? LastLoadedUtc { get; }

    ConfigurationLoadResult Load();

    ConfigurationLoadResult ReloadFromNetwork();

    ConfigurationSaveResult Save(ConfigurationDocument document, int expectedVersion);

    ConfigurationSaveResult CreateNewConfiguration(string folderPath, string administratorUserName);

    bool ValidateConfigurationFile(string configurationPath, out string errorMessage);

    bool TestRuntimeWriteAccess(string rootFolderPath, out string errorMessage);

    string GetClientsFolderPath();

    string GetLogFilePath();
}
