using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Lormetra.UpdateManager.Core;

/// <summary>Result of an Authenticode signature check for an MSI package.</summary>
public enum AuthenticodeStatus
{
    /// <summary>
    /// Only Valid lets the package proceed; every other value blocks installation.
    /// </summary>
    Valid,
    FileNotFound,
    Unsigned,
    /// <summary>
    /// The package is signed, but by a certificate other than the expected publisher.
    /// </summary>
    WrongThumbprint,
    InvalidSignature,
}
