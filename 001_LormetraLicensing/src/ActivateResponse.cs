/*
 * Server reply to a license-key activation. LicenseManager.ActivateAsync stores its Token and
 * caches ActivationsUsed when it is positive. It then verifies the token, and
 * LicenseState.ApplyFromActivation copies these fields over the values taken from the token; dates
 * stay strings until they are parsed there.
 */
namespace Lormetra.Licensing;

public sealed class ActivateResponse
{
  public bool Success { get; set; }
  public string Type { get; set; } = string.Empty;
  public string Token { get; set; } = string.Empty;
  public string ProductId { get; set; } = string.Empty;
  public string LicenseKey { get; set; } = string.Empty;
  public string? CustomerEmail { get; set; }
  public string? Tier { get; set; }
  public string ExpiresAt { get; set; } = string.Empty;
  public string GraceUntil { get; set; } = string.Empty;
  public int ActivationsUsed { get; set; }
  public int MaxActivations { get; set; }
  public List<DeviceInfo> Devices { get; set; } = new();
  public string? Message { get; set; }
}
