/*
 * Holds the outcome of checking an offline token: a validity flag, its payload, and error text.
 */
using System.Security.Cryptography;

namespace Lormetra.Licensing
{
    public sealed class TokenVerificationResult
    {
        public bool Valid { get; set; }
        public OfflineTokenPayload Payload { get; set; }
        public string Error { get; set; }
    }
}
