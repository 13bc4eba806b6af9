/*
 * Server reply to a trial start. It carries a signed token, an expiry and a day count, but no
 * license key, activation counts or device list.
 */
namespace Lormetra.Licensing;

public sealed class TrialResponse
{
  public bool Success { get; set; }
  public string Type { get; set; } = string.Empty;
  public string ProductId { get; set; } = string.Empty;
  public string Token { get; set; } = string.Empty;
  public string ExpiresAt { get; set; } = string.Empty;
  public int DaysLeft { get; set; }
  public string? Message { get; set; }
}
