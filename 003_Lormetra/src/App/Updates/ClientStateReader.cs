/*
 * Lists client state documents from the JSON files in the configured clients folder, marks the
 * ones idle too long as disconnected, and returns them newest activity first. Each file is read
 * through the file storage service and parsed on its own, so one file that throws is reported and
 * the loop goes on.
 */
using AccessPolicy;
using Lormetra.ModelGuard.Core.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Updates;

/// <summary>
/// Reads raw per-user client state files.
/// </summary>
public sealed class ClientStateReader
{
    /// <summary>
    /// The comparison below is strictly greater-than: activity 6 minutes ago gives Disconnected,
    /// but exactly 5 minutes does not.
    /// </summary>
    private static readonly TimeSpan InactiveThreshold = TimeSpan.FromMinutes(5);

    private readonly ConfigurationService _appSettings;
    private readonly IFileStorageService _fileStore;

    public ClientStateReader(ConfigurationService appSettings, IFileStorageService fileStore)
    {
        _appSettings = appSettings;
        _fileStore = fileStore;
    }

    public IReadOnlyList<ClientStateDocument> GetActiveClients()
    {
        var userStatePath = _appSettings.GetClientsFolderPath();

        // A blank setting or a missing folder gives an empty list rather than an error.
        if (string.IsNullOrWhiteSpace(userStatePath) || !_fileStore.DirectoryExists(userStatePath))
        {
            return Array.Empty<ClientStateDocument>();
        }

        // One timestamp is taken before the loop, so every file is judged against the same
        // instant.
        var utcNow = DateTime.UtcNow;

        var clients = new List<ClientStateDocument>();

        foreach (var file in _fileStore.GetFiles(userStatePath, "*.json"))
        {
            try
            {
                // Files that don't parse, or that parse to null, are skipped without being
                // reported.
                if (!ConfigurationJsonSerializer.TryDeserialize<ClientStateDocument>(_fileStore.ReadAllText(file), out var client) || client == null)
                {
                    continue;
                }

                // Clients idle past the threshold are shown as disconnected.
                if (utcNow - client.LastActivityUtc > InactiveThreshold)
                {
                    client.ConnectionState = "Disconnected";
                }

                clients.Add(client);
            }
            catch (Exception exception)
            {
                ErrorReporter.Report(exception);
            }
        }

        // The result still includes entries marked Disconnected, sorted with the rest.
        return clients
            .OrderByDescending(client => client.LastActivityUtc)
            .ToList();
    }
}
