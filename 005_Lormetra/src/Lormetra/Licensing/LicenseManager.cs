using System;
using System.Net.Http;
using System.Threading.Tasks;
using Lormetra.Licensing.Localization;
using Lormetra.Licensing.Models;

namespace Lormetra.Licensing
{
    /// <summary>
    /// Central orchestrator for the licensing lifecycle.
    /// Drop this class into any Lormetra plugin — it handles activation,
    /// offline validation, grace-period counting, and server refresh.
    /// </summary>
    public sealed class LicenseManager : IDisposable
    {
        // ── Configuration ──────────────────────────────────────────

        /// <summary>Default licensing server URL. Override in constructor for dev.</summary>
        public const string DefaultServerUrl = "https://licensing.plugin-vendor.example";

        // ── Fields ─────────────────────────────────────────────────

        private readonly string _productId;
        private readonly LicenseApiClient _api;
        private readonly string _hardwareId;
        private readonly string _machineName;
        private readonly string _osInfo;

        /// <summary>Current license state — bind WPF views to this.</summary>
        public LicenseState State { get; } = new LicenseState();

        // ── Constructor ────────────────────────────────────────────

        /// <summary>
        /// Create a new LicenseManager.
        /// </summary>
        /// <param name="productId">Product identifier (e.g. "hidden_family_ai"). Must match DB seed.</param>
        /// <param name="serverBaseUrl">Licensing server URL. Defaults to <see cref="DefaultServerUrl"/>.</param>
        /// <param name="pluginVersion">Plugin version string, e.g. "1.2.11.0".</param>
        public LicenseManager(string productId, string serverBaseUrl = null, string pluginVersion = null)
        {
            // Product ID is the key for token storage and every server call, so null is rejected
            // here rather than failing later inside storage or the API client.
            _productId = productId ?? throw new ArgumentNullException(nameof(productId));
            _api = new LicenseApiClient(serverBaseUrl ?? DefaultServerUrl);

            // Pre-compute hardware identity (fast, no network)
            _hardwareId = HardwareFingerprint.Generate();
            _machineName = HardwareFingerprint.GetMachineName();
            _osInfo = HardwareFingerprint.GetOsInfo();

            State.ProductId = productId;
        }

        // ── Public API ─────────────────────────────────────────────

        /// <summary>
        /// Called on plugin init. Loads the stored offline token from DPAPI,
        /// verifies signature, checks HWID, and populates <see cref="State"/>.
        /// No network call — works completely offline.
        /// </summary>
        public void Initialize()
        {
            // IsBusy is reset in finally on every path, including the early returns, so bound
            // views never stay stuck in a busy state.
            State.IsBusy = true;
            try
            {
                // Try to load stored token
                var token = TokenStorage.LoadToken(_productId);
                if (token == null)
                {
                    State.SetNotActivated();
                    return;
                }

                // Verify Ed25519 signature
                var result = Ed25519Verifier.Verify(token);
                if (!result.Valid || result.Payload == null)
                {
                    // Only these two phrases in the verifier's error text mark an expired token;
                    // any other failure, including a bad signature, counts as never activated, so
                    // changing the verifier's wording moves users between these two states.
                    if (result.Error?.IndexOf("grace period", StringComparison.OrdinalIgnoreCase) >= 0
                        || result.Error?.IndexOf("expired", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        State.SetExpired("Срок офлайн-токена истёк. Подключитесь к интернету для продления.");
                    }
                    else
                    {
                        State.SetNotActivated();
                    }
                    return;
                }

                // Check hardware match (fuzzy, at least 3 matching components)
                if (!HardwareFingerprint.IsMatch(result.Payload.HardwareId, _hardwareId, 3))
                {
                    State.SetNotActivated();
                    return;
                }

                // Success — apply token data
                State.ApplyFromToken(result.Payload);
            }
            finally
            {
                State.IsBusy = false;
            }
        }

        /// <summary>
        /// Start a trial license. Calls the server to create a trial with limited token count.
        /// Stores the trial token and populates <see cref="State"/>.
        /// </summary>
        /// <returns>True if trial started successfully.</returns>
        public async Task<bool> StartTrialAsync()
        {
            State.IsBusy = true;
            State.ClearError();

            try
            {
                var response = await _api.StartTrialAsync(
                    _productId, _hardwareId, _machineName, _osInfo);

                if (response.Success && response.Data != null)
                {
                    // The token is saved before it is verified, so a token that fails verification
                    // is still stored and will be rejected again by Initialize on the next start.
                    TokenStorage.SaveToken(_productId, response.Data.Token);

                    var result = Ed25519Verifier.Verify(response.Data.Token);
                    if (result.Valid && result.Payload != null)
                    {
                        State.ApplyFromToken(result.Payload);
                        return true;
                    }
                }

                // Reached both when the server refuses and when the returned token fails
                // verification; in the second case the response may carry no error code, so the
                // fallback code is used.
                State.SetError(response.ErrorCode ?? "TRIAL_FAILED", response.ErrorMessage);
                return false;
            }
            finally
            {
                State.IsBusy = false;
            }
        }

        /// <summary>
        /// Activate the plugin with a license key. Calls server, stores offline token,
        /// verifies signature, populates <see cref="State"/>.
        /// </summary>
        /// <param name="licenseKey">Human-readable key from email.</param>
        /// <returns>True if activation succeeded, false with error populated in State.</returns>
        public async Task<bool> ActivateAsync(string licenseKey)
        {
            // Null, empty or whitespace keys are refused before any network call and without
            // touching IsBusy.
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                State.SetError("EMPTY_KEY", null);
                return false;
            }

            State.IsBusy = true;
            State.ClearError();

            try
            {
                // The key is trimmed and upper-cased, so " abcd-1234 " and "ABCD-1234" activate
                // the same licence.
                var response = await _api.ActivateAsync(
                    licenseKey.Trim().ToUpperInvariant(),
                    _productId,
                    _hardwareId,
                    _machineName,
                    _osInfo);

                if (response.Success && response.Data != null)
                {
                    // Store token received from server
                    TokenStorage.SaveToken(_productId, response.Data.Token);

                    // Verify the stored token
                    var result = Ed25519Verifier.Verify(response.Data.Token);
                    if (result.Valid && result.Payload != null)
                    {
                        State.ApplyFromToken(result.Payload);
                        // Also store server response data
                        State.ApplyFromActivation(response.Data);
                        return true;
                    }
                }

                State.SetError(response.ErrorCode ?? "ACTIVATE_FAILED", response.ErrorMessage);
                return false;
            }
            finally
            {
                State.IsBusy = false;
            }
        }

        /// <summary>
        /// Background refresh — validate with the server to update grace-period counter.
        /// Call this periodically (e.g. every 5-7 days, or on "Reset Grace" button click).
        /// Silently falls back to existing token if offline.
        /// </summary>
        /// <returns>True if server validation succeeded.</returns>
        public async Task<bool> ValidateInBackgroundAsync()
        {
            // Without a known licence key there is nothing to validate, so this also returns false
            // for trials or states without a key.
            if (State.LicenseKey == null)
                return false;

            // Unlike the other calls, this method does not set IsBusy or clear errors, so a
            // background refresh does not disturb the UI.
            try
            {
                var response = await _api.ValidateAsync(State.LicenseKey, _productId, _hardwareId);

                // A successful response with an empty token keeps the stored token unchanged
                // rather than overwriting it.
                if (response.Success && response.Data != null && !string.IsNullOrEmpty(response.Data.Token))
                {
                    TokenStorage.SaveToken(_productId, response.Data.Token);
                    var result = Ed25519Verifier.Verify(response.Data.Token);
                    if (result.Valid && result.Payload != null)
                    {
                        State.ApplyFromToken(result.Payload);
                        State.ApplyFromValidation(response.Data);
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                // Offline — silently continue with existing token
                return false;
            }
        }

        /// <summary>
        /// Deactivate the current license binding from this machine.
        /// Clears stored token and resets state.
        /// </summary>
        /// <returns>True if deactivation succeeded.</returns>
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
                // If this call throws, the local token is not deleted and the exception reaches
                // the caller, with IsBusy still reset in finally.
                var response = await _api.DeactivateAsync(State.LicenseKey, _hardwareId);

                // Always clear local state regardless of server response
                TokenStorage.DeleteToken(_productId);

                if (response.Success)
                {
                    State.SetNotActivated();
                    State.StatusMessage = "Устройство деактивировано. Слот лицензии освобождён.";
                    return true;
                }

                // The error is set before SetNotActivated; if SetNotActivated clears errors, the
                // order decides whether the message survives.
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
        /// Maps an API error code to a user-facing message (Russian or English).
        /// Thin wrapper around <see cref="LicenseStrings.FormatError"/> kept for API compatibility.
        /// </summary>
        public static string MapErrorMessage(string errorCode, string serverMessage, bool useRussian = true)
            => LicenseStrings.FormatError(errorCode, serverMessage, useRussian);

        // ── Dispose ────────────────────────────────────────────────

        public void Dispose()
        {
            _api.Dispose();
        }
    }
}
