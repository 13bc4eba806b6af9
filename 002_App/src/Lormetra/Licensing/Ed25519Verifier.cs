/*
 * Checks offline license tokens of the form "payload.signature", where both parts are base64url.
 * It verifies an Ed25519 signature over the decoded payload bytes with BouncyCastle. Only after
 * that does it deserialize the JSON payload and check its two time limits. Verify(string) supplies
 * the embedded key and hands off to the two-argument overload. That overload turns every failure,
 * thrown exceptions included, into a TokenVerificationResult with Valid false and an error
 * message. HexToBytes converts the key and Base64UrlDecode decodes both token parts.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace Lormetra.Licensing
{
    public static class Ed25519Verifier
    {
        /// <summary>
        /// Snake-case lower naming maps properties such as GraceUntil and ExpiresAt to JSON keys
        /// grace_until and expires_at, and case-insensitive matching also accepts keys in other
        /// casings.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            PropertyNameCaseInsensitive = true
        };

        private const string ServerPublicKeyHex = "5f550ad24fdd97a52596ef24db057cda645f737929058a9c7151527820b79215";

        public static TokenVerificationResult Verify(string tokenString)
        {
            return Verify(tokenString, ServerPublicKeyHex);
        }

        /// <summary>
        /// The signature is checked before the payload is parsed, so no field of an unsigned
        /// payload is ever used. On the two expiry failures Payload is still returned so callers
        /// can inspect it.
        /// </summary>
        public static TokenVerificationResult Verify(string tokenString, string publicKeyHex)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tokenString))
                    return new TokenVerificationResult { Valid = false, Error = "Token string is empty" };

                // The token is trimmed and split on '.', and exactly two parts are required, so
                // "a.b.c" or a token with no dot is rejected.
                string[] parts = tokenString.Trim().Split('.');
                if (parts.Length != 2)
                    return new TokenVerificationResult { Valid = false, Error = "Invalid token structure" };

                string payloadB64 = parts[0];
                string signatureB64 = parts[1];

                // The signed bytes are the UTF-8 bytes of the decoded payload string, the same
                // string later handed to the JSON deserializer.
                string payloadJson = Encoding.UTF8.GetString(Base64UrlDecode(payloadB64));
                byte[] payloadBytes = Encoding.UTF8.GetBytes(payloadJson);
                byte[] signatureBytes = Base64UrlDecode(signatureB64);
                byte[] publicKeyBytes = HexToBytes(publicKeyHex);

                var publicKey = new Ed25519PublicKeyParameters(publicKeyBytes, 0);
                var verifier = new Ed25519Signer();
                // Passing false puts the signer into verification mode rather than signing mode.
                verifier.Init(false, publicKey);
                verifier.BlockUpdate(payloadBytes, 0, payloadBytes.Length);

                bool isValid = verifier.VerifySignature(signatureBytes);

                if (!isValid)
                    return new TokenVerificationResult { Valid = false, Error = "Invalid cryptographic signature" };

                var payload = JsonSerializer.Deserialize<OfflineTokenPayload>(payloadJson, JsonOptions);
                if (payload == null)
                    return new TokenVerificationResult { Valid = false, Error = "Failed to parse token payload" };

                var now = DateTimeOffset.UtcNow;

                // Check offline grace window
                if (DateTimeOffset.TryParse(payload.GraceUntil, out var graceUntil) && now > graceUntil)
                    return new TokenVerificationResult { Valid = false, Payload = payload, Error = "Offline grace period expired" };

                // Check inner subscription/trial expiration
                if (DateTimeOffset.TryParse(payload.ExpiresAt, out var expiresAt) && now > expiresAt)
                    return new TokenVerificationResult { Valid = false, Payload = payload, Error = "Subscription or trial expired" };

                return new TokenVerificationResult { Valid = true, Payload = payload };
            }
            catch (Exception ex)
            {
                return new TokenVerificationResult { Valid = false, Error = "Token verification failed: " + ex.Message };
            }
        }

        /// <summary>
        /// Accepts surrounding whitespace and an optional 0x prefix and parses each pair of
        /// characters in base 16, e.g. "0x0aFF" gives {0x0A, 0xFF}. A non-hex character makes
        /// Convert.ToByte throw.
        /// </summary>
        private static byte[] HexToBytes(string hex)
        {
            string cleanHex = hex.Trim();
            if (cleanHex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                cleanHex = cleanHex.Substring(2);

            byte[] bytes = new byte[cleanHex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(cleanHex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Maps the URL-safe alphabet back to standard base64 and restores padding. A 6-character
        /// input (length % 4 == 2) gets "==" and a 7-character one gets "=". A length with
        /// remainder 1 is left as is, and FromBase64String throws on it.
        /// </summary>
        private static byte[] Base64UrlDecode(string base64Url)
        {
            string padded = base64Url.Replace('-', '+').Replace('_', '/');
            switch (padded.Length % 4)
            {
                case 2: padded += "=="; break;
                case 3: padded += "="; break;
            }
            return Convert.FromBase64String(padded);
        }
    }
}
