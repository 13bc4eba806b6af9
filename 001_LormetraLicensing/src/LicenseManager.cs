using System.Text.Json;
using Lormetra.Licensing.Crypto;
using Lormetra.Licensing.Localization;

namespace Lormetra.Licensing;

/// <summary>
/// Main licensing facade for external/family plugins.
/// Implements the full flow: cache check → validate local → server validate → trial → activate.
/// Each plugin creates its own instance with its product ID.
/// </summary>
public sealed class LicenseManager : IDisposable
{
  private readonly string _productId;
  private readonly LicenseApiClient _api;
  private readonly string _hardwareId;
  private readonly string _machineName;
  private readonly string _osInfo;

  /// <summary>Default self-hosted server URL. Override via constructor parameter.</summary>
  public const string DefaultServerUrl = "https://licensing.vendor.example";

  public LicenseState State { get; } = new LicenseState();

  public LicenseManager(string productId, string? serverBaseUrl = null, string? pluginVersion = null)
  {
    _productId = productId ?? throw new ArgumentNullException(nameof(productId));
    _api = new LicenseApiClient(serverBaseUrl ?? DefaultServerUrl);
    // Fingerprint, machine name and OS info are captured once here and reused for every request,
    // so a hardware change mid-session is not seen until a new instance is made.
    _hardwareId = HardwareFingerprint.Generate();
    _machineName = HardwareFingerprint.GetMachineName();
    _osInfo = HardwareFingerprint.GetOsInfo();
    State.ProductId = productId;
  }

  /// <summary>
  /// Synchronous initialization: loads cached token from DPAPI storage and verifies locally.
  /// Call in plugin constructor. Does NOT need internet if cached token is valid.
  /// </summary>
  public void Initialize()
  {
    State.IsBusy = true;
    try
    {
      // Try to load cached token
      var cachedToken = TokenStorage.LoadToken(_productId);
      if (cachedToken != null)
      {
        // A cached token that fails signature or hardware checks falls through to SetNotActivated,
        // while an expired one shows Expired and keeps the license key in state.
        var verification = Ed25519Verifier.Verify(cachedToken);
        if (verification.Valid && verification.Payload != null)
        {
          // Check hardware fingerprint
          if (HardwareFingerprint.IsMatch(verification.Payload.HardwareId, _hardwareId, 3))
          {
            // Restore locally cached activation count
            var cached = TokenStorage.LoadCachedActivations(_productId);
            // Zero means nothing was cached; the restored count goes in before ApplyFromToken so
            // that method does not reset it to 1.
            if (cached > 0) State.ActivationsUsed = cached;
            State.ApplyFromToken(verification.Payload);
            return;
          }
        }
        else if (verification.Error?.Contains("grace period", StringComparison.OrdinalIgnoreCase) == true
                 || verification.Error?.Contains("expired", StringComparison.OrdinalIgnoreCase) == true)
        {
          State.SetExpired("Срок офлайн-токена истёк. Подключитесь к интернету для продления.");
          return;
        }
      }

      State.SetNotActivated();
    }
    finally
    {
      State.IsBusy = false;
    }
  }

  /// <summary>
  /// Start trial. Requires internet.
  /// Stores offline token on success.
  /// If an old device license exists, sends deactivate first to free the slot (race-safe).
  /// </summary>
  public async Task<bool> StartTrialAsync()
  {
    State.IsBusy = true;
    State.ClearError();

    try
    {
      // Free old device slot before starting trial (race-safe when called from multiple processes)
      if (!string.IsNullOrEmpty(State.LicenseKey))
      {
        try { await _api.DeactivateAsync(State.LicenseKey!, _hardwareId); }
        catch { /* best-effort, trial proceeds regardless */ }
      }

      var response = await _api.StartTrialAsync(_productId, _hardwareId, _machineName, _osInfo);

      if (response.Success && response.Data != null)
      {
        // Store offline token
        TokenStorage.SaveToken(_productId, response.Data.Token);

        // Verify and cache locally
        var verification = Ed25519Verifier.Verify(response.Data.Token);
        if (verification.Valid && verification.Payload != null)
        {
          State.ApplyFromToken(verification.Payload);
          return true;
        }
      }

      // Also reached when the server reports success but the token fails verification; the
      // server's error fields are then null and the generic code is used.
      State.SetError(response.ErrorCode ?? "TRIAL_FAILED", response.ErrorMessage, response.ErrorDetails);
      return false;
    }
    finally
    {
      State.IsBusy = false;
    }
  }

  /// <summary>
  /// Activate with license key. Requires internet.
  /// Stores offline token on success.
  /// </summary>
  public async Task<bool> ActivateAsync(string licenseKey)
  {
    if (string.IsNullOrWhiteSpace(licenseKey))
    {
      State.SetError("EMPTY_KEY", null);
      return false;
    }

    State.IsBusy = true;
    State.ClearError();

    try
    {
      // Keys are trimmed and upper-cased so that case and stray whitespace in user input do not
      // cause a mismatch on the server.
      var response = await _api.ActivateAsync(
        licenseKey.Trim().ToUpperInvariant(),
        _productId, _hardwareId, _machineName, _osInfo);

      if (response.Success && response.Data != null)
      {
        // Store offline token
        TokenStorage.SaveToken(_productId, response.Data.Token);

        // Cache activation count locally
        if (response.Data.ActivationsUsed > 0)
          TokenStorage.SaveCachedActivations(_productId, response.Data.ActivationsUsed);

        // Verify and cache locally
        var verification = Ed25519Verifier.Verify(response.Data.Token);
        if (verification.Valid && verification.Payload != null)
        {
          State.ApplyFromToken(verification.Payload);
          // Runs after ApplyFromToken so the server's counts and device list override the token's
          // values; it does not change Status.
          State.ApplyFromActivation(response.Data);
          return true;
        }
      }

      State.SetError(response.ErrorCode ?? "ACTIVATE_FAILED", response.ErrorMessage, response.ErrorDetails);
      return false;
    }
    finally
    {
      State.IsBusy = false;
    }
  }

  /// <summary>
  /// Silent background validation. Does NOT block UI.
  /// If the server does not confirm the license, the current state and offline token are kept.
  /// </summary>
  public async Task<bool> ValidateInBackgroundAsync()
  {
    // Without a key from a token there is nothing to validate, so no request is made.
    if (State.LicenseKey == null) return false;

    try
    {
      var response = await _api.ValidateAsync(State.LicenseKey, _productId, _hardwareId);
      // An empty token is treated as a failure, because saving it would replace a working offline
      // token.
      if (response.Success && response.Data != null && !string.IsNullOrEmpty(response.Data.Token))
      {
        // Update offline token
        TokenStorage.SaveToken(_productId, response.Data.Token);

        // Cache activation count locally
        if (response.Data.ActivationsUsed > 0)
          TokenStorage.SaveCachedActivations(_productId, response.Data.ActivationsUsed);

        var verification = Ed25519Verifier.Verify(response.Data.Token);
        if (verification.Valid && verification.Payload != null)
        {
          State.ApplyFromToken(verification.Payload);
          State.ApplyFromValidation(response.Data);
          return true;
        }
      }

      // Server said invalid — but if we have a valid offline token, stay offline-licensed
      return false;
    }
    catch
    {
      // Network error — stay with cached/offline state, no error shown to user
      return false;
    }
  }

  /// <summary>
  /// Deactivate current machine. Removes activation from server.
  /// </summary>
  public async Task<bool> DeactivateAsync()
  {
    if (State.LicenseKey == null)
    {
      State.SetError("DEACTIVATE_NO_LICENSE", null);
      return false;
    }

    State.IsBusy = true;
    State.ClearError();

    try
    {
      var response = await _api.DeactivateAsync(State.LicenseKey, _hardwareId);
      // The local token is deleted whatever the server answers, so a failed deactivation still
      // leaves this machine unlicensed.
      TokenStorage.DeleteToken(_productId);

      if (response.Success)
      {
        State.SetNotActivated();
        State.StatusMessage = "Устройство деактивировано. Слот лицензии освобождён.";
        return true;
      }

      // The error is set before SetNotActivated because that method clears the key and devices but
      // not the error fields.
      State.SetError(response.ErrorCode ?? "DEACTIVATE_FAILED", response.ErrorMessage);
      State.SetNotActivated();
      return false;
    }
    finally
    {
      State.IsBusy = false;
    }
  }

  /// <summary>
  /// Maps a server error code to a user-friendly message.
  /// </summary>
  public static string MapErrorMessage(string? errorCode, string? serverMessage, bool useRussian = true)
  {
    return LicenseStrings.FormatError(errorCode, serverMessage, useRussian);
  }

  public void Dispose()
  {
    _api.Dispose();
  }
}
