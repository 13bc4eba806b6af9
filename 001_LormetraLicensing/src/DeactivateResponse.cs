/*
 * Server reply to freeing a device's activation slot, reporting the updated activation count and
 * the devices that still hold the license.
 */
namespace Lormetra.Licensing;

public sealed class DeactivateResponse
{
  public bool Success { get; set; }
  public bool Deactivated { get; set; }
  public string LicenseKey { get; set; } = string.Empty;
  public string? HardwareId { get; set; }
  public string? ActivationId { get; set; }
  public int ActivationsUsed { get; set; }
  public int MaxActivations { get; set; }
  public List<DeviceInfo> Devices { get; set; } = new();
  public string? Message { get; set; }
}
