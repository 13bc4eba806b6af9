namespace Lormetra.Mcp.Adapter.Discovery;

/// <summary>How a failed pipe answer should be read.</summary>
internal enum PipeFailureKind
{
    /// <summary>Invalid wire protocol, unintelligible answer, or reply too large: a broken counterpart.</summary>
    IncompatibleProtocol,

    /// <summary>The plugin answered, but offers no protocol version this adapter speaks.</summary>
    IncompatibleVersion,

    /// <summary>No pipe under that name (anymore): the process is gone or not responding yet.</summary>
    Refused,

    /// <summary>Permission denied: a counterpart running under foreign permissions.</summary>
    AccessDenied,

    /// <summary>Connection up, but no reply within the timeout.</summary>
    NoAnswer,
}
