namespace Lormetra.Mcp.Adapter.Registration;

/// <summary>
/// NotInstalled is the default member, so an unset state never claims a registration.
/// </summary>
internal enum RegistrationState
{
    NotInstalled,

    /// <summary>Installed, but no entry of our name in the chosen scope.</summary>
    NotRegistered,

    /// <summary>An entry of our name exists, pointing at our adapter.</summary>
    Registered,

    /// <summary>An entry of our name exists, but points elsewhere.</summary>
    RegisteredOther,

    /// <summary>Configuration unreadable, or the computer does not know where the client looks.</summary>
    Error,
}
