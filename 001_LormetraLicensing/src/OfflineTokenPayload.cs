namespace Lormetra.Licensing;

/// <summary>
/// The signed part of an offline token (snake_case JSON, read by Ed25519Verifier only after the
/// signature passes). Dates are kept as the server's text; callers parse them.
/// </summary>
public sealed class OfflineTokenPayload
{
    public string Type { get; set; } = string.Empty;
    public string ProductId { get; set; } = string.Empty;
    public string? LicenseKey { get; set; }
    public string HardwareId { get; set; } = string.Empty;
    public string? CustomerEmail { get; set; }
    public string? Tier { get; set; }
    public int MaxActivations { get; set; }
    public string? ExpiresAt { get; set; }
    public string? GraceUntil { get; set; }
}
