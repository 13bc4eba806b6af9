/*
 * Request bodies for trial start, activation, validation and deactivation. Each one identifies the
 * caller by license key or product together with the hardware fingerprint, except
 * DeactivateDeviceRequest.
 */
namespace Lormetra.Licensing;

public sealed class TrialStartRequest
{
  public string ProductId { get; set; } = string.Empty;
  public string HardwareId { get; set; } = string.Empty;
  public string? MachineName { get; set; }
  public string? OsInfo { get; set; }
}

public sealed class ActivateRequest
{
  public string LicenseKey { get; set; } = string.Empty;
  public string ProductId { get; set; } = string.Empty;
  public string HardwareId { get; set; } = string.Empty;
  public string? MachineName { get; set; }
  public string? OsInfo { get; set; }
  public string? PluginVersion { get; set; }
}

public sealed class ValidateRequest
{
  public string LicenseKey { get; set; } = string.Empty;
  public string ProductId { get; set; } = string.Empty;
  public string HardwareId { get; set; } = string.Empty;
}

public sealed class DeactivateRequest
{
  public string LicenseKey { get; set; } = string.Empty;
  public string HardwareId { get; set; } = string.Empty;
}

/// <summary>
/// Targets one activation by its server id, so a slot held by another device can be freed without
/// knowing that device's hardware id.
/// </summary>
public sealed class DeactivateDeviceRequest
{
  public string LicenseKey { get; set; } = string.Empty;
  public string ActivationId { get; set; } = string.Empty;
}
