/*
 * Supplies one client ID per service instance and keeps it in memory after the first call. The ID
 * comes from the user data file, else from a claimed legacy file, else a new GUID. It is written
 * back to the user data file when that file does not already hold it.
 */
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Diagnostics;
using System;
using Microsoft.Win32;

namespace Lormetra.ModelGuard.Core.Services;

public sealed class ClientIdentityService : IClientIdentityService
{
    private readonly IFileStorageService _fileStorage;
    private Guid? _sessionId;

    public ClientIdentityService(IFileStorageService fileStorage)
    {
        _fileStorage = fileStorage;
    }

    public Guid GetOrCreateClientId()
    {
        if (_sessionId.HasValue)
        {
            return _sessionId.Value;
        }

        // Order matters: the current file wins, a legacy ID is used only when its claim succeeds,
        // and a new GUID is the last resort.
        var id = TryRead(PathConstants.ClientIdFilePath)
            ?? ClaimLegacyId()
            ?? Guid.NewGuid();
        _sessionId = id;

        // The ID is cached before it is persisted, so a failed write is only logged and the same
        // ID is still returned for the session.
        try
        {
            _fileStorage.EnsureDirectory(PathConstants.UserDataRoot);

            var stored = TryRead(PathConstants.ClientIdFilePath);
            if (stored is not Guid storedId || storedId != id)
            {
                _fileStorage.WriteAllText(PathConstants.ClientIdFilePath, id.ToString());
            }
        }
        catch (Exception ex)
        {
            CoreLog.Report(ex, PathConstants.ClientIdFilePath);
        }

        return id;
    }

    private Guid? ClaimLegacyId()
    {
        var legacy = TryRead(PathConstants.LegacyClientIdFilePath);
        if (legacy is null)
        {
            return null;
        }

        // The legacy ID is used only when TryCreateNew returns true for the claim file, which
        // records the user name; otherwise a new GUID follows.
        return _fileStorage.TryCreateNew(PathConstants.LegacyClientIdClaimFilePath, Environment.UserName)
            ? legacy
            : null;
    }

    private Guid? TryRead(string path)
    {
        try
        {
            return _fileStorage.FileExists(path)
                   && Guid.TryParse(_fileStorage.ReadAllText(path).Trim(), out var id)
                ? id
                : null;
        }
        catch (Exception ex)
        {
            CoreLog.Report(ex, path);
            return null;
        }
    }
}
