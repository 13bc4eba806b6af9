/*
 * Bindable license state. The [ObservableProperty] fields generate properties that raise change
 * notifications. LicenseManager fills it from a verified token with ApplyFromToken, then overlays
 * server data with ApplyFromActivation or ApplyFromValidation, or resets it with SetExpired or
 * SetNotActivated.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lormetra.Licensing;

/// <summary>
/// Observable state container for license UI bindings.
/// UI never parses JSON — only reads this state.
/// </summary>
public sealed partial class LicenseState : ObservableObject
{
  /// <summary>
  /// Stays Unknown until LicenseManager.Initialize sets Expired, NotActivated or a licensed status.
  /// </summary>
  [ObservableProperty] private LicenseStatus _status = LicenseStatus.Unknown;
  [ObservableProperty] private string _productId = string.Empty;
  [ObservableProperty] private string? _licenseKey;
  [ObservableProperty] private string? _customerEmail;
  [ObservableProperty] private string? _tier;
  [ObservableProperty] private DateTimeOffset? _expiresAt;
  [ObservableProperty] private DateTimeOffset? _graceUntil;
  [ObservableProperty] private int _activationsUsed;
  [ObservableProperty] private int _maxActivations;
  [ObservableProperty] private int _daysLeft;
  [ObservableProperty] private string _statusMessage = string.Empty;
  [ObservableProperty] private bool _isBusy;
  [ObservableProperty] private string? _errorMessage;
  [ObservableProperty] private string? _errorCode;
  [ObservableProperty] private ApiErrorDetails? _errorDetails;
  [ObservableProperty] private ObservableCollection<DeviceInfo> _devices = new();

  public void SetError(string errorCode, string? message, ApiErrorDetails? details = null)
  {
    ErrorCode = errorCode;
    ErrorMessage = message;
    ErrorDetails = details;
    // The device list is replaced only when the error carries one, so a plain error keeps the
    // previous list.
    if (details?.Devices != null)
    {
      Devices = new ObservableCollection<DeviceInfo>(details.Devices);
    }
  }

  public void ClearError()
  {
    ErrorCode = null;
    ErrorMessage = null;
    ErrorDetails = null;
  }

  /// <summary>
  /// These computed flags have no backing field, so OnStatusChanged raises their notifications by
  /// hand.
  /// </summary>
  public bool IsLicensed => Status is LicenseStatus.Trial or LicenseStatus.Active;
  public bool IsTrial => Status == LicenseStatus.Trial;
  public bool IsSubscription => Status == LicenseStatus.Active;

  /// <summary>Apply state from a verified offline token.</summary>
  internal void ApplyFromToken(OfflineTokenPayload payload)
  {
    ProductId = payload.ProductId;
    LicenseKey = payload.LicenseKey;
    CustomerEmail = payload.CustomerEmail;
    Tier = payload.Tier;
    // A zero MaxActivations in the token leaves both counts unchanged. Otherwise the used count is
    // raised to at least 1, this device. A count that Initialize restored beforehand is kept.
    if (payload.MaxActivations > 0)
    {
      MaxActivations = payload.MaxActivations;
      if (ActivationsUsed <= 0) ActivationsUsed = 1;
    }

    // An unparsable or empty date leaves the previous value in place.
    if (DateTimeOffset.TryParse(payload.ExpiresAt, out var expires))
      ExpiresAt = expires;

    if (DateTimeOffset.TryParse(payload.GraceUntil, out var grace))
      GraceUntil = grace;

    // Example: grace ending 3.2 days from now gives ceiling 4; a past date gives 0; 30 days is
    // capped at 14. With no grace date, the result is 0.
    DaysLeft = GraceUntil.HasValue
      ? Math.Min(14, Math.Max(0, (int)Math.Ceiling((GraceUntil.Value - DateTimeOffset.UtcNow).TotalDays)))
      : 0;

    // Any type other than exactly "trial" counts as a paid subscription.
    Status = payload.Type == "trial" ? LicenseStatus.Trial : LicenseStatus.Active;
    ClearError();
    StatusMessage = Status == LicenseStatus.Trial
      ? $"Триальный период. Осталось дней: {DaysLeft}"
      : $"Подписка активна до {ExpiresAt:dd.MM.yyyy}";
  }

  /// <summary>Apply state from an activation/trial server response.</summary>
  internal void ApplyFromActivation(ActivateResponse response)
  {
    // Overwrites without checks, so null or zero values from the server replace what the token
    // supplied.
    LicenseKey = response.LicenseKey;
    CustomerEmail = response.CustomerEmail;
    Tier = response.Tier;
    ActivationsUsed = response.ActivationsUsed;
    MaxActivations = response.MaxActivations;

    if (response.Devices != null) Devices = new ObservableCollection<DeviceInfo>(response.Devices);

    if (DateTimeOffset.TryParse(response.ExpiresAt, out var expires))
      ExpiresAt = expires;

    if (DateTimeOffset.TryParse(response.GraceUntil, out var grace))
      GraceUntil = grace;
  }

  /// <summary>Apply state from a validation response (license key field may be omitted by server).</summary>
  internal void ApplyFromValidation(ValidateResponse response)
  {
    // Only update license key if server returned one (don't clear it)
    if (!string.IsNullOrEmpty(response.LicenseKey)) LicenseKey = response.LicenseKey;
    if (!string.IsNullOrEmpty(response.CustomerEmail)) CustomerEmail = response.CustomerEmail;
    if (!string.IsNullOrEmpty(response.Tier)) Tier = response.Tier;
    if (response.MaxActivations > 0)
    {
      MaxActivations = response.MaxActivations;
      // When the server reports a limit, the used count is kept at 1 or more, the same as in
      // ApplyFromToken.
      ActivationsUsed = response.ActivationsUsed > 0 ? response.ActivationsUsed : 1;
    }
    if (response.Devices != null) Devices = new ObservableCollection<DeviceInfo>(response.Devices);

    if (DateTimeOffset.TryParse(response.ExpiresAt, out var expires))
      ExpiresAt = expires;

    if (DateTimeOffset.TryParse(response.GraceUntil, out var grace))
      GraceUntil = grace;
  }

  /// <summary>
  /// Only the status changes; the key, email and dates stay for display.
  /// </summary>
  internal void SetExpired(string message)
  {
    Status = LicenseStatus.Expired;
    StatusMessage = message;
    DaysLeft = 0;
  }

  /// <summary>
  /// Clearing LicenseKey makes ValidateInBackgroundAsync and DeactivateAsync return early. Error
  /// fields are not cleared, so an error set just before survives. Devices is emptied in place
  /// rather than replaced.
  /// </summary>
  internal void SetNotActivated()
  {
    Status = LicenseStatus.NotActivated;
    StatusMessage = "Лицензия не активирована. Введите ключ или начните триал.";
    LicenseKey = null;
    CustomerEmail = null;
    DaysLeft = 0;
    Devices.Clear();
  }

  partial void OnStatusChanged(LicenseStatus value)
  {
    OnPropertyChanged(nameof(IsLicensed));
    OnPropertyChanged(nameof(IsTrial));
    OnPropertyChanged(nameof(IsSubscription));
  }
}
