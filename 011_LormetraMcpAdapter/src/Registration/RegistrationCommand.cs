namespace Lormetra.Mcp.Adapter.Registration;

/// <summary>What <c>register</c>/<c>unregister</c> do with a client.</summary>
internal enum RegistrationCommand
{
    /// <summary>Show, change nothing.</summary>
    Status,

    /// <summary>Write our entry (<c>--dry-run</c>: only show).</summary>
    Register,

    /// <summary>Take our entry out again.</summary>
    Unregister,
}
