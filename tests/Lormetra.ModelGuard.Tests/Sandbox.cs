using System.Runtime.CompilerServices;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Services;

namespace Lormetra.ModelGuard.Tests;

/// <summary>
/// A try's file system: a shared configuration folder with a settings file, and the machine's
/// install root (connection.json) and the per-user root (cached settings) moved into this sandbox
/// through the real FileStorageService. Code that writes the per-user root itself (the UI
/// preferences) gets a temp $XDG_DATA_HOME for the whole test run.
/// </summary>
internal sealed class Sandbox : SandboxStorage
{
    [ModuleInitializer]
    internal static void MoveUserDataRoot() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "lormetra-modelguard-user-" + Guid.NewGuid().ToString("N")));

    public Sandbox(string settingsJson = DefaultSettings)
    {
        Directory.CreateDirectory(PathConstants.GetReadOnlyConfigFolderPath(Share));
        File.WriteAllText(SettingsPath, settingsJson);
        Connection = new ConnectionService(this);
        Connection.SaveConfigurationPath(SettingsPath);
        Configuration = new ConfigurationService(this, Connection);
    }

    public const string DefaultSettings = """
        {"schemaVersion":2,"configurationId":"5d0f3c1e-8a44-4a61-9a3e-0c6f1b2a7e10","version":3,
         "updatedAtUtc":"2026-12-01T10:00:00Z","administrators":["OFFICE\\bim.manager"],
         "policies":[{"id":"explode-cad","mode":"StrictBlock"},{"id":"import-cad","mode":"Justify","parameters":{"minJustificationLength":15}}]}
        """;

    public string SettingsPath => PathConstants.GetSettingsFilePath(Share);
    public ConnectionService Connection { get; }
    public ConfigurationService Configuration { get; }
}

/// <summary>The administrator check with the user name given (WindowsIdentity does not run here).</summary>
internal sealed class NamedUser(string name) : IAuthorizationService
{
    public string CurrentUserName => name;
    public bool IsAdministrator(IReadOnlyList<string> administrators) =>
        administrators.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
}
