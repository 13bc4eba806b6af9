/*
 * Server reply to a validation. LicenseState.ApplyFromValidation applies only non-empty strings
 * and positive counts from it, so fields the server leaves out keep their earlier values instead
 * of being cleared.
 */
namespace Lormetra.Licensing;

public sealed class ValidateResponse
{
  public bool Success { get; set; }
  public bool Valid { get; set; }
  public string Token { get; set; } = string.Empty;
  public string ProductId { get; set; } = string.Empty;
  public string? LicenseKey { get; set; }
  public string? CustomerEmail { get; set; }
  public string ExpiresAt { get; set; } = string.Empty;
  public string GraceUntil { get; set; } = string.Empty;
  public string? Tier { get; set; }
  public int ActivationsUsed { get; set; }
  public int MaxActivations { get; set; }
  public List<DeviceInfo> Devices { get; set; } = new();
}
