/*
 * Coordinates client-side licensing for one product: it reads and verifies a locally stored signed
 * token offline, and it calls the licensing API to start a trial, activate a key, revalidate or
 * deactivate. Every successful server path follows the same route: save the returned token through
 * TokenStorage, verify it with Ed25519Verifier, then apply its payload to the shared State object.
 * The hardware id, machine name and OS info are captured once in the constructor and sent with
 * every request. Call Initialize first; the other methods read State.LicenseKey, which only a
 * token applied to State can fill.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using Lormetra.Licensing.Localization;

namespace Lormetra.Licensing
{
    /// <summary>
    /// Главный координатор клиентской логики лицензирования плагинов.
    ///
    /// Что делает:
    /// - читает сохранённый офлайн-токен без сетевого запроса;
    /// - активирует лицензию по ключу и запускает trial-режим;
    /// - проверяет лицензию в фоне и деактивирует устройство.
    /// </summary>
    public sealed class LicenseManager : IDisposable
    {
        /// <summary>
        /// Used as the API base address when the constructor receives no serverBaseUrl.
        /// </summary>
        public const string DefaultServerUrl = "https://licensing.vendor.example";

        /// <summary>
        /// Single mutable state object that every method writes to; callers read status, errors and
        /// IsBusy from it.
        /// </summary>
        public LicenseState State { get; } = new LicenseState();

        private readonly string _productId;
        private readonly LicenseApiClient _api;
        private readonly string _hardwareId;
        private readonly string _machineName;
        private readonly string _osInfo;

        public LicenseManager(string productId, string? serverBaseUrl = null, string? pluginVersion = null)
        {
            _productId = productId ?? throw new ArgumentNullException(nameof(productId));
            _api = new LicenseApiClient(serverBaseUrl ?? DefaultServerUrl);
            // Fingerprint computed once per instance, so every request and the offline match in
            // Initialize use the same value.
            _hardwareId = HardwareFingerprint.Generate();
            _machineName = HardwareFingerprint.GetMachineName();
            _osInfo = HardwareFingerprint.GetOsInfo();
            State.ProductId = productId;
        }

        /// <summary>
        /// Первичная инициализация. Читает сохранённый токен без сетевого запроса.
        /// </summary>
        public void Initialize()
        {
            // IsBusy is cleared in the finally block, so it is reset even on the early returns
            // below.
            State.IsBusy = true;
            try
            {
                var token = TokenStorage.LoadToken(_productId);
                if (token != null)
                {
                    var verifyResult = Ed25519Verifier.Verify(token);
                    if (verifyResult.Valid && verifyResult.Payload != null)
                    {
                        // The stored token is used only if its hardware id matches this machine
                        // according to IsMatch with the argument 3; on a mismatch, control falls
                        // through to SetNotActivated.
                        if (HardwareFingerprint.IsMatch(verifyResult.Payload.HardwareId, _hardwareId, 3))
                        {
                            // The cached activation count is applied only when it is positive,
                            // matching the writes in ActivateAsync and ValidateInBackgroundAsync,
                            // which also store only positive counts.
                            var cachedCount = TokenStorage.LoadCachedActivations(_productId);
                            if (cachedCount > 0)
                                State.ActivationsUsed = cachedCount;

                            State.ApplyFromToken(verifyResult.Payload);
                            return;
                        }
                    }
                    else if (verifyResult.Error?.AsSpan().Contains("grace period".AsSpan(), StringComparison.OrdinalIgnoreCase) == true ||
                             verifyResult.Error?.AsSpan().Contains("expired".AsSpan(),      StringComparison.OrdinalIgnoreCase) == true)
                    {
                        // A verification error containing "grace period" or "expired" in any
                        // letter case marks the license as expired rather than not activated, so
                        // the user is asked to go online instead of entering a key again.
                        State.SetExpired(
                            "Срок офлайн-токена истёк. Подключитесь к интернету для продления.");
                        return;
                    }
                }

                // Reached when no token is stored, when it fails verification for another reason,
                // or when the hardware does not match.
                State.SetNotActivated();
            }
            finally
            {
                State.IsBusy = false;
            }
        }

        /// <summary>
        /// Начинает trial-режим. Если уже есть ключ, сначала освобождает
        /// слот текущего устройства. Сервер выдаёт trial-токен.
        /// </summary>
        public async Task<bool> StartTrialAsync()
        {
            State.IsBusy = true;
            State.ClearError();

            try
            {
                if (!string.IsNullOrEmpty(State.LicenseKey))
                {
                    try
                    {
                        // Frees this device's slot on the current key before the trial; any
                        // exception here is swallowed.
                        await _api.DeactivateAsync(State.LicenseKey, _hardwareId);
                    }
                    catch
                    {
                        // Ошибка освобождения слота не мешает запуску trial.
                    }
                }

                // Exceptions from this call are not caught: they propagate to the caller, and only
                // the finally block runs.
                var response = await _api.StartTrialAsync(_productId, _hardwareId, _machineName, _osInfo);

                if (response.Success && response.Data != null)
                {
                    TokenStorage.SaveToken(_productId, response.Data.Token);
                    var verifyResult = Ed25519Verifier.Verify(response.Data.Token);
                    if (verifyResult.Valid && verifyResult.Payload != null)
                    {
                        State.ApplyFromToken(verifyResult.Payload);
                        return true;
                    }
                }

                // Covers both a failed response and a successful response whose token fails
                // verification; in the second case ErrorCode may be null, and then "TRIAL_FAILED"
                // is used.
                State.SetError(
                    response.ErrorCode ?? "TRIAL_FAILED",
                    response.ErrorMessage,
                    response.ErrorDetails);
                return false;
            }
            finally
            {
                State.IsBusy = false;
            }
        }

        /// <summary>
        /// Активирует лицензию по ключу.
        /// </summary>
        public async Task<bool> ActivateAsync(string licenseKey)
        {
            // A blank key returns here without setting IsBusy or calling the server.
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                State.SetError("EMPTY_KEY");
                return false;
            }

            State.IsBusy = true;
            State.ClearError();

            try
            {
                // The key is normalized before sending; for example, " abcd-1234 " becomes
                // "ABCD-1234".
                var response = await _api.ActivateAsync(
                    licenseKey.Trim().ToUpperInvariant(),
                    _productId,
                    _hardwareId,
                    _machineName,
                    _osInfo);

                if (response.Success && response.Data != null)
                {
                    TokenStorage.SaveToken(_productId, response.Data.Token);
                    if (response.Data.ActivationsUsed > 0)
                        TokenStorage.SaveCachedActivations(_productId, response.Data.ActivationsUsed);

                    var verifyResult = Ed25519Verifier.Verify(response.Data.Token);
                    if (verifyResult.Valid && verifyResult.Payload != null)
                    {
                        // Token payload is applied first, then the activation response data.
                        State.ApplyFromToken(verifyResult.Payload);
                        State.ApplyFromActivation(response.Data);
                        return true;
                    }
                }

                State.SetError(
                    response.ErrorCode ?? "ACTIVATE_FAILED",
                    response.ErrorMessage,
                    response.ErrorDetails);
                return false;
            }
            finally
            {
                State.IsBusy = false;
            }
        }

        /// <summary>
        /// Фоновая проверка с сервером для уже проинициализированной лицензии.
        ///
        /// Характер работы:
        /// - если ключа нет, метод только возвращает false;
        /// - если проверка прошла успешно, токен и состояние лицензии обновляются;
        /// - если произошёл сбой, текущая лицензия не сбрасывается, чтобы
        ///   плагин продолжил работу на последнем валидном токене.
        /// </summary>
        public async Task<bool> ValidateInBackgroundAsync()
        {
            // Only a null key is rejected here; this method never sets IsBusy or clears errors, so
            // it can run without affecting the UI busy state.
            if (State.LicenseKey == null) return false;

            try
            {
                var response = await _api.ValidateAsync(State.LicenseKey, _productId, _hardwareId);

                // A success response without a token is treated as a failure and leaves State
                // unchanged.
                if (response.Success && response.Data != null &&
                    !string.IsNullOrEmpty(response.Data.Token))
                {
                    TokenStorage.SaveToken(_productId, response.Data.Token);
                    if (response.Data.ActivationsUsed > 0)
                        TokenStorage.SaveCachedActivations(_productId, response.Data.ActivationsUsed);

                    var verifyResult = Ed25519Verifier.Verify(response.Data.Token);
                    if (verifyResult.Valid && verifyResult.Payload != null)
                    {
                        // Same order as in activation: payload from the token, then fields from
                        // the validation response.
                        State.ApplyFromToken(verifyResult.Payload);
                        State.ApplyFromValidation(response.Data);
                        return true;
                    }
                }
                // При ошибке сервера НЕ сбрасываем текущее состояние.
                // Plugin продолжает работать на основе последнего валидного токена.
                return false;
            }
            catch
            {
                // Аналогично: при любом сетевом сбое не сбрасываем, плагин работает с кэшем.
                return false;
            }
        }

        /// <summary>
        /// Деактивирует устройство.
        /// </summary>
        public async Task<bool> DeactivateAsync()
        {
            // Without a key there is nothing to release on the server, so an error is set and no
            // request is made.
            if (State.LicenseKey == null)
            {
                State.SetError("DEACTIVATE_NO_LICENSE");
                return false;
            }

            State.IsBusy = true;
            State.ClearError();

            try
            {
                var response = await _api.DeactivateAsync(State.LicenseKey, _hardwareId);

                // The local token is removed whether or not the server reports success; if the
                // request throws, this line is never reached and the token stays.
                TokenStorage.DeleteToken(_productId);

                if (response.Success)
                {
                    State.SetNotActivated();
                    State.StatusMessage = "Устройство деактивировано. Слот лицензии освобождён.";
                    return true;
                }

                // Unlike the trial and activation paths, ErrorDetails is not passed here.
                State.SetError(
                    response.ErrorCode ?? "DEACTIVATE_FAILED",
                    response.ErrorMessage);
                // Both outcomes leave State not activated, since the local token has already been
                // deleted.
                State.SetNotActivated();
                return false;
            }
            finally
            {
                State.IsBusy = false;
            }
        }

        /// <summary>
        /// Возвращает пользовательский текст по коду ошибки API.
        /// </summary>
        public static string MapErrorMessage(
            string? errorCode,
            string? serverMessage,
            bool useRussian = true)
        {
            // Only delegates to LicenseStrings, so callers can map error codes without a
            // LicenseManager instance.
            return LicenseStrings.FormatError(errorCode, serverMessage, useRussian);
        }

        /// <summary>
        /// Disposes the API client that the constructor created and that this instance owns.
        /// </summary>
        public void Dispose() => _api.Dispose();
    }
}
