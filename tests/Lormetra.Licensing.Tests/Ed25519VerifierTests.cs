/*
 * Checks the token verifier against tokens this class signs itself: a JSON payload and an Ed25519
 * signature over its UTF-8 bytes, each base64url-encoded and joined by a dot. A random key pair is
 * made once per run. The one-argument Verify stops at the signature, while the two-argument
 * Verify, given this key's public half as hex, goes on to the date rules.
 */
using System.Text;
using System.Text.Json;
using Lormetra.Licensing;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace Lormetra.Licensing.Tests;

/// <summary>
/// Tokens here are signed with a throwaway key made by the test. The product's verifier (one-argument
/// Verify) refuses them all on the signature; the date rules are reached through the two-argument
/// overload the code already has, with the throwaway public key, and refuse the token as well.
/// </summary>
public sealed class Ed25519VerifierTests
{
    /// <summary>
    /// Static, so every test in the class signs with the same key, drawn afresh at each run.
    /// </summary>
    private static readonly Ed25519PrivateKeyParameters ThrowawayKey = NewKey();
    /// <summary>
    /// Convert.ToHexString gives uppercase hex of the 32-byte encoded public key, so 64 characters.
    /// </summary>
    private static readonly string ThrowawayPublicHex =
        Convert.ToHexString(ThrowawayKey.GeneratePublicKey().GetEncoded());

    [Fact]
    public void A_forged_or_tampered_token_is_refused()
    {
        var forged = Sign(Payload(expiresInDays: 30, graceInDays: 7));
        var forgedResult = Ed25519Verifier.Verify(forged);
        Assert.False(forgedResult.Valid);
        Assert.Null(forgedResult.Payload);
        Assert.Equal("Invalid cryptographic signature", forgedResult.Error);

        // Keeps the forged token's ".signature" tail but swaps in a ten-year payload, so even the
        // matching public key must refuse it on the signature.
        var tampered = Base64Url(Encoding.UTF8.GetBytes(Payload(3650, 3650))) + forged[forged.IndexOf('.')..];
        Assert.Equal("Invalid cryptographic signature", Ed25519Verifier.Verify(tampered, ThrowawayPublicHex).Error);
        // A third segment fails the shape check before any signature work.
        Assert.Equal("Invalid token structure", Ed25519Verifier.Verify(forged + ".x").Error);
        // Two segments that aren't base64url fail inside, and the error only starts with this
        // prefix.
        Assert.StartsWith("Token verification failed", Ed25519Verifier.Verify("%%.%%").Error);
    }

    [Theory]
    [InlineData(-1, 7, "Subscription or trial expired")]
    [InlineData(30, -1, "Offline grace period expired")]
    public void An_expired_or_grace_expired_token_is_refused(int expiresInDays, int graceInDays, string error)
    {
        var token = Sign(Payload(expiresInDays, graceInDays));

        // The product's own key refuses the token before its dates are read.
        Assert.Equal("Invalid cryptographic signature", Ed25519Verifier.Verify(token).Error);
        var result = Ed25519Verifier.Verify(token, ThrowawayPublicHex);
        Assert.False(result.Valid);
        Assert.Equal(error, result.Error);
        // LicenseManager.Initialize maps these two errors to Expired rather than NotActivated.
        Assert.NotNull(result.Payload);
    }

    /// <summary>
    /// hardware_id is this machine's fingerprint. The dates are round-trip ("O") ISO 8601 strings
    /// relative to now, so -1 days is already past.
    /// </summary>
    private static string Payload(int expiresInDays, int graceInDays) => JsonSerializer.Serialize(new
    {
        type = "subscription",
        product_id = "lormetra-tests",
        license_key = "KEY-1",
        hardware_id = HardwareFingerprint.Generate(),
        max_activations = 2,
        expires_at = DateTimeOffset.UtcNow.AddDays(expiresInDays).ToString("O"),
        grace_until = DateTimeOffset.UtcNow.AddDays(graceInDays).ToString("O"),
    });

    private static string Sign(string payloadJson)
    {
        var bytes = Encoding.UTF8.GetBytes(payloadJson);
        var signer = new Ed25519Signer();
        signer.Init(true, ThrowawayKey);
        signer.BlockUpdate(bytes, 0, bytes.Length);
        // The signature covers the raw JSON bytes, not their encoded text.
        return Base64Url(bytes) + "." + Base64Url(signer.GenerateSignature());
    }

    /// <summary>
    /// Base64url as in RFC 4648: no padding, and '-' and '_' in place of '+' and '/'.
    /// </summary>
    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static Ed25519PrivateKeyParameters NewKey()
    {
        var generator = new Ed25519KeyPairGenerator();
        generator.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
        return (Ed25519PrivateKeyParameters)generator.GenerateKeyPair().Private;
    }
}
