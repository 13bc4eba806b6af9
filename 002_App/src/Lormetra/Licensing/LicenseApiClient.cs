/*
 * Wraps the licensing server's JSON-over-HTTP API (trial start, activation, validation, and
 * deactivation) and turns every outcome into an ApiResponse instead of an exception. Each public
 * method fills a request model and hands it to PostAsync. PostAsync serializes the model with the
 * shared snake_case options, posts it to the base URL plus a fixed path, and parses either the
 * expected model or the server's error envelope. All calls share one HttpClient with a 15-second
 * timeout, so the instance should be disposed only after its last call.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lormetra.Licensing
{
    /// <summary>
    /// HTTP client for the licensing server API.
    /// Handles all license endpoints: trial, activate, validate, deactivate.
    /// </summary>
    public sealed class LicenseApiClient : IDisposable
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;
        /// <summary>
        /// Shared by serialization and parsing, so ProductId goes out as product_id and reads back
        /// from it. Parsing also ignores case, and properties that are null are left out of request
        /// bodies entirely.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        };

        public LicenseApiClient(string baseUrl = null)
        {
            _baseUrl = (baseUrl ?? "https://licensing.vendor.example").TrimEnd('/');
            // A request that exceeds the timeout raises TaskCanceledException, which PostAsync
            // reports as TIMEOUT.
            _http = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(15),
            };
            // Default headers apply to every request sent through this client.
            _http.DefaultRequestHeaders.Add("User-Agent", "Lormetra.Licensing/1.0");
        }

        /// <summary>Start a trial for the given product.</summary>
        public async Task<ApiResponse<TrialResponse>> StartTrialAsync(
            string productId, string hardwareId, string machineName = null, string osInfo = null)
        {
            var req = new TrialStartRequest
            {
                ProductId = productId,
                HardwareId = hardwareId,
                MachineName = machineName,
                OsInfo = osInfo,
            };
            // Null machineName or osInfo is omitted from the JSON body rather than sent as null.
            return await PostAsync<TrialResponse>("/api/v1/trial/start", req).ConfigureAwait(false);
        }

        /// <summary>Activate a license key on a device.</summary>
        public async Task<ApiResponse<ActivateResponse>> ActivateAsync(
            string licenseKey, string productId, string hardwareId,
            string machineName = null, string osInfo = null, string pluginVersion = null)
        {
            var req = new ActivateRequest
            {
                LicenseKey = licenseKey,
                ProductId = productId,
                HardwareId = hardwareId,
                MachineName = machineName,
                OsInfo = osInfo,
                PluginVersion = pluginVersion,
            };
            return await PostAsync<ActivateResponse>("/api/v1/license/activate", req).ConfigureAwait(false);
        }

        /// <summary>Validate an existing license.</summary>
        public async Task<ApiResponse<ValidateResponse>> ValidateAsync(
            string licenseKey, string productId, string hardwareId)
        {
            var req = new ValidateRequest
            {
                LicenseKey = licenseKey,
                ProductId = productId,
                HardwareId = hardwareId,
            };
            return await PostAsync<ValidateResponse>("/api/v1/license/validate", req).ConfigureAwait(false);
        }

        /// <summary>Deactivate the current device.</summary>
        public async Task<ApiResponse<DeactivateResponse>> DeactivateAsync(string licenseKey, string hardwareId)
        {
            var req = new DeactivateRequest { LicenseKey = licenseKey, HardwareId = hardwareId };
            return await PostAsync<DeactivateResponse>("/api/v1/license/deactivate", req).ConfigureAwait(false);
        }

        /// <summary>Deactivate a specific device by activation ID.</summary>
        public async Task<ApiResponse<DeactivateResponse>> DeactivateDeviceAsync(string licenseKey, string activationId)
        {
            var req = new DeactivateDeviceRequest { LicenseKey = licenseKey, ActivationId = activationId };
            return await PostAsync<DeactivateResponse>("/api/v1/license/deactivate-device", req).ConfigureAwait(false);
        }

        /// <summary>Check if the licensing server is reachable.</summary>
        public async Task<bool> IsServerAvailableAsync()
        {
            // Any failure gives false, whether a non-2xx status, an unreachable host, a timeout,
            // or use after Dispose. The caller cannot tell these cases apart.
            try
            {
                var resp = await _http.GetAsync(_baseUrl + "/api/v1/health").ConfigureAwait(false);
                return resp.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        // Internal helper

        private async Task<ApiResponse<T>> PostAsync<T>(string path, object body) where T : class
        {
            try
            {
                // Serializing through object uses the body's runtime type, so every property of
                // the concrete request model is written.
                var json = JsonSerializer.Serialize(body, JsonOptions);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // ConfigureAwait(false) here and in the public methods avoids resuming on a
                // captured context such as a UI thread.
                var httpResp = await _http.PostAsync(_baseUrl + path, content).ConfigureAwait(false);
                // The body is read before the status check so that error responses can be parsed
                // as well.
                var rawText = await httpResp.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (httpResp.IsSuccessStatusCode)
                {
                    // A body of literal null yields a null data value passed to Ok.
                    var data = JsonSerializer.Deserialize<T>(rawText, JsonOptions);
                    return ApiResponse<T>.Ok(data);
                }
                else
                {
                    // An empty or non-JSON error body makes this call throw, so the result comes
                    // from the CLIENT_ERROR branch with status 0 and the HTTP status is lost. A
                    // JSON body without error or message fields, on a 500 response, gives
                    // "UNKNOWN_ERROR", "HTTP 500", and 500.
                    var err = JsonSerializer.Deserialize<ApiErrorEnvelope>(rawText, JsonOptions);
                    return ApiResponse<T>.Fail(
                        err?.Error ?? "UNKNOWN_ERROR",
                        err?.Message ?? $"HTTP {(int)httpResp.StatusCode}",
                        (int)httpResp.StatusCode,
                        err?.Details);
                }
            }
            catch (TaskCanceledException)
            {
                // Status 0 in this branch and the two below marks that no HTTP response was
                // obtained.
                return ApiResponse<T>.Fail("TIMEOUT", "Request timed out. Please check your internet connection.", 0, null);
            }
            catch (HttpRequestException ex)
            {
                return ApiResponse<T>.Fail("NETWORK_ERROR", $"Network error: {ex.Message}", 0, null);
            }
            catch (Exception ex)
            {
                // This branch also catches serialization failures and calls made after Dispose. It
                // must stay last so the more specific handlers above are reached first.
                return ApiResponse<T>.Fail("CLIENT_ERROR", $"Client error: {ex.Message}", 0, null);
            }
        }

        /// <summary>
        /// Calls made after this point no longer reach the network.
        /// </summary>
        public void Dispose() => _http.Dispose();
    }

    // Server error envelope (for parsing)
    public sealed class ApiErrorEnvelope
    {
        /// <summary>
        /// Parsed from non-2xx responses only. PostAsync reads Error, Message, and Details and
        /// ignores Success.
        /// </summary>
        public bool Success { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }
        public ApiErrorDetails Details { get; set; }
    }

    /// <summary>
    /// Sent with some error responses to report the activation count, the limit, and the registered
    /// devices. Int fields read as 0 when absent.
    /// </summary>
    public sealed class ApiErrorDetails
    {
        public int ActiveCount { get; set; }
        public int MaxActivations { get; set; }
        public List<DeviceInfo> Devices { get; set; }
    }

    public sealed class DeviceInfo
    {
        /// <summary>
        /// The empty-string defaults apply only when a key is missing. An explicit JSON null still
        /// sets the property to null.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string HardwareId { get; set; } = string.Empty;
        public string MachineName { get; set; } = string.Empty;
        /// <summary>
        /// Timestamps stay as the server's strings and are never parsed here.
        /// </summary>
        public string ActivatedAt { get; set; } = string.Empty;
        public string LastValidatedAt { get; set; } = string.Empty;
        public bool IsCurrent { get; set; }
    }

    // API response models

    public sealed class TrialResponse
    {
        /// <summary>
        /// Dates such as ExpiresAt are kept as strings, and Message may be null when the server
        /// sends none.
        /// </summary>
        public bool Success { get; set; }
        public string Type { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;
        public string ExpiresAt { get; set; } = string.Empty;
        public int DaysLeft { get; set; }
        public string Message { get; set; }
    }

    public sealed class ActivateResponse
    {
        public bool Success { get; set; }
        public string Type { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;
        public string LicenseKey { get; set; } = string.Empty;
        public string CustomerEmail { get; set; }
        public string Tier { get; set; }
        public int ActivationsUsed { get; set; }
        public int MaxActivations { get; set; }
        public string ExpiresAt { get; set; } = string.Empty;
        public string GraceUntil { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty list, so a response without a devices key still gives a non-null
        /// list.
        /// </summary>
        public List<DeviceInfo> Devices { get; set; } = new List<DeviceInfo>();
        public string Message { get; set; }
    }

    public sealed class ValidateResponse
    {
        public bool Success { get; set; }
        public bool Valid { get; set; }
        public string LicenseKey { get; set; }
        public string Token { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;
        public string CustomerEmail { get; set; }
        public string Tier { get; set; }
        public string ExpiresAt { get; set; } = string.Empty;
        public string GraceUntil { get; set; } = string.Empty;
        public int ActivationsUsed { get; set; }
        public int MaxActivations { get; set; }
        /// <summary>
        /// Valid is a separate flag from Success and is passed through without interpretation.
        /// </summary>
        public List<DeviceInfo> Devices { get; set; } = new List<DeviceInfo>();
    }

    public sealed class DeactivateResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// ActivationId and HardwareId are nullable, matching whichever deactivation call produced
        /// the response.
        /// </summary>
        public bool Deactivated { get; set; }
        public string LicenseKey { get; set; } = string.Empty;
        public string HardwareId { get; set; }
        public string ActivationId { get; set; }
        public int ActivationsUsed { get; set; }
        public int MaxActivations { get; set; }
        public List<DeviceInfo> Devices { get; set; } = new List<DeviceInfo>();
        public string Message { get; set; }
    }

    // API request models
    public sealed class TrialStartRequest
    {
        /// <summary>
        /// Defaults to an empty string so the key is still sent when unset, while a null passed by
        /// StartTrialAsync is omitted instead.
        /// </summary>
        public string ProductId { get; set; } = string.Empty;
        public string HardwareId { get; set; } = string.Empty;
        /// <summary>
        /// Optional. It is left out of the body when null.
        /// </summary>
        public string MachineName { get; set; }
        public string OsInfo { get; set; }
    }
}
