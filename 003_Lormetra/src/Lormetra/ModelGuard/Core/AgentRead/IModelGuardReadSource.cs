namespace Lormetra.ModelGuard.Core.AgentRead;

/// <summary>
/// The already-loaded state the read model answers from: connection state, a detached copy of the
/// configuration (null when none is loaded), the administrator check, licence and versions.
/// </summary>
public interface IModelGuardReadSource
{
    ConnectionState State { get; }

    ConfigurationSnapshot? Configuration { get; }

    bool IsAdministrator { get; }

    LicenseInfo License { get; }

    string PluginVersion { get; }

    string RevitVersion { get; }
}
